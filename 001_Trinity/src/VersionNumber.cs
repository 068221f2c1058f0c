using UnityEngine;

//Include the build number.
//Keep build number separate so we can opt not to show it publicly (or so we can show it more prettily)

public class VersionNumber : MonoBehaviour {

	public string m_VersionNumber;
	public string m_BuildNumber;
	public string m_Connector = ".";
	public SpriteText m_Text;

	void Awake()
	{
		if(null == m_Text) 
		{
			m_Text = GetComponent<SpriteText>();
		}
	}

	// Use this for initialization
	void Start () 
	{
		if(null != m_Text)
		{
			// For example, version "1.2" and build "345" give "1.2.345"; an empty build number
			// shows just "1.2".
			m_Text.Text = 
				m_VersionNumber + (m_BuildNumber.Length>0? m_Connector + m_BuildNumber : string.Empty);
		}
	}
}
