/*
 * Shows one team's capital shield value on an optional gauge, progress bar and panel. The team is
 * either the fixed m_TeamID or, with m_TeamIsRelative, 0 for the local team and 1 for the other
 * one. Values are pulled with GetCapitalShields at Start, when shields are created and when the
 * local team changes, and are pushed in through CapitalShieldsAltered. The panel is dismissed when
 * the value reaches 0 and brought back when it rises.
 */
using UnityEngine;

public class CapitalShieldsKeeper : MonoBehaviour
{
    public int m_TeamID;
    public bool m_TeamIsRelative;
    public UIGaugeNumber m_UIGaugeNumber;
    public UIProgressBar m_UIProgressBar;
    public UIPanel m_UIPanel;

    /// <summary>
    /// Stays -1 until GetLocalTeam or SetLocalTeam supplies the real team.
    /// </summary>
    protected int m_LocalTeamID = -1;
    public bool m_PanelEnabled = true;

    public void OnEnable()
    {
        Messenger<int, float, float>.AddListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
        Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
        Messenger<int>.AddListener(gameObject, MsgKeys.CapitalShieldsCreated, OnCapitalShieldsCreated);
    }

    public void OnDisable()
    {
        Messenger<int, float, float>.RemoveListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
        Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.CapitalShieldsCreated, OnCapitalShieldsCreated);
    }

    public void Start()
    {
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
        float current, max;
        GetCapitalShieldValues(out current, out max);
        UpdateDisplay(current, max);
    }

    void OnCapitalShieldsAltered(ref int teamID, ref float Current, ref float Max)
    {
        // && binds tighter than ||, so this matches a fixed team ID, a relative 0 meaning the
        // local team, or a relative 1 meaning any team other than the local one.
        if (!m_TeamIsRelative && m_TeamID == teamID ||
            m_TeamIsRelative && m_TeamID == 0 && m_LocalTeamID == teamID ||
            m_TeamIsRelative && m_TeamID == 1 && m_LocalTeamID != teamID)
        {
            UpdateDisplay(Current, Max);
        }
    }

    void OnSetLocalTeam(ref int LocalTeam)
    {
        if (m_LocalTeamID != LocalTeam)
        {
            m_LocalTeamID = LocalTeam;
            if (m_TeamIsRelative)
            {
                float current, max;
                GetCapitalShieldValues(out current, out max);
                UpdateDisplay(current, max);
            }
        }
    }

    void OnCapitalShieldsCreated(ref int Team)
    {
        float current, max;
        GetCapitalShieldValues(out current, out max);
        UpdateDisplay(current, max);
    }

    void GetCapitalShieldValues(out float Current, out float Max)
    {
        int team = m_TeamID;
        if (m_TeamIsRelative)
        {
            if (m_TeamID == 0)
            {
                // player's team
                team = m_LocalTeamID;
            }
            else
            {
                // the other team
                team = (m_LocalTeamID == 0 ? 1 : 0);
            }
        }

        Current = 0;
        // These are only defaults: a GetCapitalShields listener overwrites them through the refs,
        // and without one the display shows 0 out of the gauge maximum or 1500.
        Max = null != m_UIGaugeNumber ? (float)m_UIGaugeNumber.m_MaxValue : 1500;

        Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref team, ref Current, ref Max);
    }

    void UpdateDisplay(float Current, float Max)
    {
        if (null != m_UIGaugeNumber)
        {
            m_UIGaugeNumber.SetValue((float)Current, 0.0f);
        }
        if (null != m_UIProgressBar)
        {
            m_UIProgressBar.Value = (float)Current / (float)Max;
        }
        if (null != m_UIPanel)
        {
            if (Current > 0)
            {
                if (!m_PanelEnabled)
                {
                    m_UIPanel.BringIn();
                    m_PanelEnabled = true;
                }
            }
            else
            {
                if (m_PanelEnabled)
                {
                    m_UIPanel.Dismiss();
                    m_PanelEnabled = false;
                }
            }
        }
    }
}
