/*
 * Adds scored kills to a tally for each of two teams and shows each team's total on that team's
 * gauge.
 */
using UnityEngine;

public class KillsKeeper : MonoBehaviour
{
    public UIGaugeNumber[] m_GaugesByTeam;
    
    private int[] kills = new int[2];

    public void OnEnable()
    {
        Messenger<int, int>.AddListener(this.gameObject, MsgKeys.KillsScored, OnKillsScored);   
    }
    
    public void OnDisable()
    {
        Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.KillsScored, OnKillsScored);  
    }
    
    private void OnKillsScored(ref int teamID, ref int newKillsToAdd)
    {
        // Team IDs outside 0 to 1 are ignored; UpdateDisplay repeats the check and also skips
        // teams without a gauge.
        if(teamID >= 0 && teamID < kills.Length)
        {
            kills[teamID] += newKillsToAdd;
        }
        
        UpdateDisplay(teamID);
    }

    private void UpdateDisplay(int teamID)
    {
        if(null != m_GaugesByTeam && teamID >= 0 && teamID < kills.Length && teamID < m_GaugesByTeam.Length)
        {
            m_GaugesByTeam[teamID].SetValue((float)kills[teamID]);
        }
    }
}
