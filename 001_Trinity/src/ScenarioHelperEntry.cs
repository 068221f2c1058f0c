/*
 * Shows one scenario objective as a line of colored sprite text. InitializeHelperEntry fills it
 * with the description and a count of zero out of the maximum. While the object is enabled it
 * listens for "CompleteObjective" messages on its own game object, and a message naming this
 * objective rewrites the line once as done.
 */
using UnityEngine;

public class ScenarioHelperEntry : MonoBehaviour 
{
    public string m_HelperObjectiveName = "new!";

    public string m_HelperDesc;
    public SpriteText m_HelperValue;
    public bool m_Complete;
	
	public bool InitializeHelperEntry( ref string Name, ref string Desc, ref int MaxValue )
	{
		bool bRet = false;
		
		m_HelperObjectiveName = Name;
		m_HelperDesc = Desc;
		// The count starts at 0 against MaxValue, so MaxValue 3 shows 0/3 inside the colored tags.
		m_HelperValue.Text = "* - " + Desc + " [#FFFFFF#][[#FE2E2E#]0[#FFFFFF#]/[#04B404#]" + MaxValue.ToString() + "[#FFFFFF#]]";
		
		bRet = true;
		
		return( bRet );
	}
	
	void OnCompleteObjective( ref string Name, ref int MaxValue )
	{
		if( Name == m_HelperObjectiveName )
		{
			// m_Complete keeps repeated messages for the same objective from rewriting the text
			// again.
			if( !m_Complete )
			{
				// call it out!
				m_HelperValue.Text = "[#04B404#](Done!) [#585858#] * - " + m_HelperDesc + " [[#04B404#]" + MaxValue.ToString() + "[#585858#]/[#04B404#]"+ MaxValue.ToString() +"[#585858#]]";
				m_Complete = true;
			}
		}
	}
	
	#region Unity extension methods
	void OnEnable()
	{
        Messenger<string, int>.AddListener(this.gameObject, "CompleteObjective", OnCompleteObjective);
	}
	
	void OnDisable () 
	{
        Messenger<string, int>.RemoveListener(this.gameObject, "CompleteObjective", OnCompleteObjective);

	}
	
	// Use this for initialization
	void Start () 
	{
        Messenger<string, int>.AddListener(this.gameObject, "CompleteObjective", OnCompleteObjective);

	}
	// Update is called once per frame
	void Update () 
	{
	}
	#endregion
}
