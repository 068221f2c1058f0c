using UnityEngine;

public class ContentTriggerCollider : MonoBehaviour {

	public ContentTrigger m_myContentTrigger;

	/// <summary>
	/// Forwards volume entries to the owning trigger. With no trigger assigned, entries are
	/// ignored.
	/// </summary>
	void OnTriggerEnter (Collider other)
	{
		
		if ( null != m_myContentTrigger )
		{
			m_myContentTrigger.OnTriggered(ref other);
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
