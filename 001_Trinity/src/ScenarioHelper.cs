/*
 * Shows the scenario's objectives as entries in a scroll list and lights a notifier for changes
 * made while the panel is closed. OnEnable subscribes to the objective messages Scenario
 * broadcasts, announces the helper online, anchors the panel to the minimap or the orthographic
 * camera and brings it in. A NewScenario message fills the title and one entry per unlocked
 * objective. Later AddObjective, UpdateObjective and RemoveObjective messages find entries by
 * objective name.
 */
using UnityEngine;

public class ScenarioHelper : MonoBehaviour {
	public UIScrollList m_HelperScrollList;
	/// <summary>
	/// Cloned for each objective; the clone must carry a ScenarioHelperEntry or nothing is added to
	/// the list.
	/// </summary>
	public GameObject m_HelperEntryContainer;
    public GameObject m_HelperScenarioTitleContainer;
    public GameObject m_Notifierlight;
    public bool m_Opened = false; //default off-screen
    public bool m_Notifications = false; //if notifications occur while closed we'll set this
    private UIPanel m_MyPanel;
	
    /// <summary>
    /// The entry is initialised from name, description and maximum.
    /// </summary>
    public void OnAddObjective( ref string Name, ref string Desc, ref int CurrentValue, ref int MaxValue )
    {
       GameObject GoContainer = Instantiate(m_HelperEntryContainer) as GameObject;
       if ( null != GoContainer )
       {
          ScenarioHelperEntry sHelperScript = GoContainer.GetComponent<ScenarioHelperEntry>();
          if ( sHelperScript != null )
          {
            sHelperScript.InitializeHelperEntry(ref Name, ref Desc, ref MaxValue);
            m_HelperScrollList.AddItem(GoContainer);
            if( !m_Opened )
            {
                m_Notifications = true;
                m_Notifierlight.SetActive(true);
            }
          }
       }
    }
    
    /// <summary>
    /// Marks the first entry with this name as finished by broadcasting CompleteObjective; the
    /// entry stays in the list, which is only repositioned.
    /// </summary>
    public void OnRemoveObjective( ref string Name, ref int MaxValue )
    {
        for ( int index = 0; index < m_HelperScrollList.Count; ++index )
        {
            IUIListObject Go = m_HelperScrollList.GetItem(index);
            ScenarioHelperEntry sHelperScript = Go.gameObject.GetComponent<ScenarioHelperEntry>();
            if ( null != sHelperScript && sHelperScript.m_HelperObjectiveName == Name )
            {
                Messenger<string, int>.BroadcastToAllListeners(
		            "CompleteObjective", ref Name, ref MaxValue);
                m_HelperScrollList.RepositionItems();
                if( !m_Opened )
				{
					m_Notifications = true;
					m_Notifierlight.SetActive(true);
				}
                break;
            }
        }
    }
    
    /// <summary>
    /// Rewrites the first unfinished entry with this name; entries with m_Complete set are skipped.
    /// The bracketed hex tags switch text colour, so description Kill drones, current 2 and max 5
    /// read as * - Kill drones [2/5] with the numbers coloured.
    /// </summary>
    public void OnUpdateObjective( ref string Name, ref int CurrentValue, ref int MaxValue )
    {
        for ( int index = 0; index < m_HelperScrollList.Count; ++index )
        {
            IUIListObject Go = m_HelperScrollList.GetItem(index);
            ScenarioHelperEntry sHelperScript = Go.gameObject.GetComponent<ScenarioHelperEntry>();
            if ( null != sHelperScript && sHelperScript.m_HelperObjectiveName == Name && sHelperScript.m_Complete != true )
            {
                sHelperScript.m_HelperValue.Text = "* - " + sHelperScript.m_HelperDesc + " [[#FE2E2E#]" + CurrentValue.ToString() + "[#FFFFFF#]/[#04B404#]" + MaxValue.ToString() + "[#FFFFFF#]]";
                m_HelperScrollList.RepositionItems();
                if ( !m_Opened )
				{
					m_Notifications = true;
					m_Notifierlight.SetActive(true);
				}
                break;
            }
        }
    }
    
    void OnEnable()
	{
		Messenger<string, string, int, int>.AddListener(gameObject, "AddObjective", OnAddObjective);
		Messenger<string, int>.AddListener(gameObject, "RemoveObjective", OnRemoveObjective);
		Messenger<string, int, int>.AddListener(gameObject, "UpdateObjective", OnUpdateObjective);
		Messenger<Scenario>.AddListener(gameObject, "NewScenario", OnNewScenario);
		//initialize ourselves with the current status of the scenario
		GameObject helper = gameObject;
		Messenger<GameObject>.BroadcastToAllListeners("ScenarioHelperOnline", ref helper);
        
        //find the proper references!
        GameObject OrthoCamera = GameObject.Find("OrthographicCamera");
        // Placement is set up only if a GameObject named OrthographicCamera exists; otherwise the
        // panel is not brought in and m_Opened stays false.
        if ( null != OrthoCamera )
        {
            Camera CameraReference = OrthoCamera.gameObject.GetComponent<Camera>();
            if ( null != OrthoCamera )
            {
                EZScreenPlacement PanelPlacement = gameObject.GetComponent<EZScreenPlacement>();
                if( null != PanelPlacement )
                {
                    PanelPlacement.renderCamera = CameraReference;
                    GameObject radarPanel = GameObject.Find("UI_Panel_Minimap");
                    if( radarPanel != null )
                    {
                        PanelPlacement.relativeObject = radarPanel.transform;
                        // Besides being placed relative to it, the helper also becomes a child of
                        // the minimap panel.
                        transform.parent = radarPanel.transform;
                    }
                    else
                    {
                        PanelPlacement.relativeObject = CameraReference.transform;
                    }
                    
                    m_MyPanel = gameObject.GetComponent<UIPanel>();
                    if ( null == m_MyPanel )
                    {
                        Debug.Log("No Scenario Helper Panel Found!");
                    }
                    else
                    {
                        // From here m_Opened is true, so changes that arrive while the panel shows
                        // do not light the notifier.
                        m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
                        m_Opened = true;
                    }
                }
            }
        }
	}
	
	void OnDisable()
	{
		Messenger<string, string, int, int>.RemoveListener(gameObject, "AddObjective", OnAddObjective);
		Messenger<string, int>.RemoveListener(gameObject, "RemoveObjective", OnRemoveObjective);
		Messenger<string, int, int>.RemoveListener(gameObject, "UpdateObjective", OnUpdateObjective);
		// Only the listeners are removed; nothing is broadcast on disable.
		Messenger<Scenario>.RemoveListener(gameObject, "NewScenario", OnNewScenario);
	}
	
	/// <summary>
	/// When OnEnable brought the panel in, m_Opened is already true, so these initial entries do
	/// not light the notifier. Locked objectives are added later through AddObjective when Scenario
	/// unlocks them.
	/// </summary>
	void OnNewScenario( ref Scenario Scenario )
	{
		if ( null != Scenario )
		{
            SpriteText text = m_HelperScenarioTitleContainer.GetComponentInChildren<SpriteText>();
            if ( null != text )
            {
                text.Text = Scenario.m_ScenarioName;
            }
				
			foreach( ScenarioObjective objective in Scenario.m_Objectives)
			{
				 if ( !objective.m_Locked )
				 {
					
					OnAddObjective(ref objective.m_ObjectiveName, ref objective.m_Description, 
						ref objective.m_CurrentCount, ref objective.m_RequiredCount);
						
				 }
			}
		}
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
