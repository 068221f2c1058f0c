/*
 * Shows or hides this object's renderer by whether a team has enough shield batteries, or by
 * whether a battery answers the ID lookup. The team is either absolute or relative to the local
 * team: 0 means the local team and 1 the other one. Start asks for the local team first, then
 * refreshes. Battery created, destroyed and updated broadcasts, and changes of local team, trigger
 * a refresh only when they concern the watched team.
 */
using UnityEngine;

public class ShieldBatteryKeeper : MonoBehaviour
{
    public int m_TeamID;
    public bool m_TeamIsRelative;
    public bool m_CorrespondsToSpecificBattery;
    public int m_RequiredBatteriesForVisible = 1;
    /// <summary>
    /// Stays at -1 until GetLocalTeam or SetLocalTeam supplies a team.
    /// </summary>
    protected int m_LocalTeamID = -1;

    public void OnEnable()
    {
        Messenger<int, float>.AddListener(gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
        Messenger<int>.AddListener(gameObject, MsgKeys.ShieldBatteryCreated, OnShieldBatteryCreated);
        Messenger<int>.AddListener(gameObject, MsgKeys.ShieldBatteryUpdated, OnShieldBatteryUpdated);
        Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
    }

    public void OnDisable()
    {
        Messenger<int, float>.RemoveListener(gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.ShieldBatteryCreated, OnShieldBatteryCreated);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.ShieldBatteryUpdated, OnShieldBatteryUpdated);
        Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
    }

    public void Start()
    {
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
        UpdateDisplay();
    }

    private void OnShieldBatteryDestroyed(ref int teamID, ref float change)
    {
        if (TeamIsApplicable(teamID))
        {
            UpdateDisplay();
        }
    }

    private void OnShieldBatteryCreated(ref int teamID)
    {
        if (TeamIsApplicable(teamID))
        {
            UpdateDisplay();
        }
    }

    private void OnShieldBatteryUpdated(ref int teamID)
    {
        if (TeamIsApplicable(teamID))
        {
            UpdateDisplay();
        }
    }

    private void OnSetLocalTeam(ref int LocalTeam)
    {
        if (m_LocalTeamID != LocalTeam)
        {
            m_LocalTeamID = LocalTeam;
            // only if relative do we need to do anything
            if (m_TeamIsRelative)
            {
                UpdateDisplay();
            }
        }
    }

    private bool TeamIsApplicable(int teamID)
    {
        // Matches the absolute team directly; relative 0 matches the local team, and relative 1
        // matches every team except the local one. With the local team 0, relative 1 reacts to
        // team 1 and to any other team number.
        return (((!m_TeamIsRelative) && (m_TeamID == teamID)) ||
            ((m_TeamIsRelative) && (m_TeamID == 0) && (m_LocalTeamID == teamID)) ||
            ((m_TeamIsRelative) && (m_TeamID == 1) && (m_LocalTeamID != teamID)));
    }

    private void UpdateDisplay()
    {
        // Without a renderer there is nothing to toggle, so no queries are made.
        if (null != renderer)
        {
            int actualTeamID = m_TeamID;
            if (m_TeamIsRelative)
            {
                if (m_TeamID == 0)
                {
                    actualTeamID = m_LocalTeamID;
                }
                else
                {
                    // The other team is 1 when the local team is 0; otherwise it is 0, which
                    // includes the unset -1 case.
                    actualTeamID = (m_LocalTeamID == 0) ? 1 : 0;
                }
            }
            if (m_CorrespondsToSpecificBattery)
            {
                ShieldBattery battery = null;
                Messenger<int, int, ShieldBattery>.BroadcastToAllListeners(MsgKeys.GetShieldBatteryByID, ref actualTeamID, ref m_RequiredBatteriesForVisible, ref battery);
                ShowKeeper(null != battery);
            }
            else
            {
                int shieldBatteryCount = 0;
                // Every battery on the team adds one, so the keeper shows once the count reaches
                // m_RequiredBatteriesForVisible.
                Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShieldBatteryCount, ref actualTeamID, ref shieldBatteryCount);
                ShowKeeper(shieldBatteryCount >= m_RequiredBatteriesForVisible);
            }
        }
    }

    private void ShowKeeper(bool show)
    {
        renderer.enabled = show;
    }
}
