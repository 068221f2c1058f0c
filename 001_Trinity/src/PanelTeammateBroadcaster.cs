/*
 * Once at Start, sends this object's teammate panels and team number to AddTeammatePanels
 * listeners, skipping the broadcast when the array is empty.
 */
using UnityEngine;

public class PanelTeammateBroadcaster : MonoBehaviour {

    public PanelTeammate[] m_teammatePanels;
    public int m_team;

	void Start () {
        SendTeamMatePanels();
	}

    public void OnEnable()
    {
    }

    public void OnDisable()
    {
        
    }
    private void SendTeamMatePanels()
    {
        if (m_teammatePanels.Length > 0)
        {
            Messenger<int, PanelTeammate[]>.BroadcastToAllListeners("AddTeammatePanels", ref m_team, ref m_teammatePanels);
        }
    }
}
