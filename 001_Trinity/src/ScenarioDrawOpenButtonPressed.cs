/*
 * Toggles the parent scenario helper panel in or out when pressed, and clears the helper's
 * notification light and flag either way.
 */
using UnityEngine;

public class ScenarioDrawOpenButtonPressed : MonoBehaviour {
    UIPanel m_ParentPanel;
    ScenarioHelper m_ParentScenarioHelper;
    /// <summary>
    /// Set only when both parent components were found; presses are ignored otherwise.
    /// </summary>
    bool m_Ready = false;
	
    // Use this for initialization
    void Start () {
        if ( null != transform.parent as Transform )
        {
            m_ParentPanel = transform.parent.GetComponent<UIPanel>();
            m_ParentScenarioHelper = transform.parent.GetComponent<ScenarioHelper>();
            if ( m_ParentPanel != null && m_ParentScenarioHelper != null )
            {
                m_Ready = true;
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    
    void OnButtonPressed()
    {
        if ( m_Ready )
        {
            // The helper's m_Opened flag alone decides the direction, so it must match the panel's
            // real state.
            if ( m_ParentScenarioHelper.m_Opened )
            {
                m_ParentPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissBack);
                m_ParentScenarioHelper.m_Opened = false;
                m_ParentScenarioHelper.m_Notifierlight.SetActive(false);
                m_ParentScenarioHelper.m_Notifications = false;
            }
            else
            {
                m_ParentPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
                m_ParentScenarioHelper.m_Opened = true;
                m_ParentScenarioHelper.m_Notifierlight.SetActive(false);
                m_ParentScenarioHelper.m_Notifications = false;
            }
        }
    }
}
