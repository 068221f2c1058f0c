/*
 * Keeps a UI panel shown while one team's capital shields are at or below zero. The team is
 * m_TeamID, or, with m_TeamIsRelative set, 0 stands for the local team and 1 for the other team.
 * Start asks for the local team, then GetCore finds that team's base, hands it to MonitorObject
 * and sets the panel from a shield query. After that, shield-change messages keep the panel
 * current.
 */
using UnityEngine;

/// <summary>
/// This class monitors a team's core and shows a panel while its capital shields are down.
/// </summary>
public class CoreEnergyKeeper : EnergyKeeper
{
	public int m_TeamID;
	public bool m_TeamIsRelative;
	public UIPanel m_UIPanel;
	public bool m_PanelEnabled;
	
	protected int	m_LocalTeamID = -1;
	
    public override void OnEnable()
    {
		// The inherited m_Enabled flag stops the listeners being added twice.
		if(!m_Enabled)
		{
			Messenger<int, float, float>.AddListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
			Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
			
	        base.OnEnable();
		}
    }
	
    public override void OnDisable()
    {
		if(m_Enabled)
		{
			Messenger<int, float, float>.RemoveListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
			Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
			
        	base.OnDisable();
		}
    }

    // Start Override.
    public override void Start()
    {
        base.Start();
		// If nobody answers, this stays -1, and relative team 1 then resolves to team 0.
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
		
		GetCore();
    }
	
	private void OnCapitalShieldsAltered(ref int teamID, ref float Current, ref float Max)
	{
		// Example: relative m_TeamID 1 with local team 0 reacts to changes for any team except
		// team 0.
		if(!m_TeamIsRelative && m_TeamID == teamID ||
			m_TeamIsRelative && m_TeamID == 0 && m_LocalTeamID == teamID ||
			m_TeamIsRelative && m_TeamID == 1 && m_LocalTeamID != teamID)
		{
			UpdatePanel(Current);
		}
	}
	
	private void OnSetLocalTeam(ref int LocalTeam)
	{
		if(m_LocalTeamID != LocalTeam)
		{
			m_LocalTeamID = LocalTeam;
			
			// Only relative keepers depend on the local team, so only they have to look for a new
			// core.
			if(m_TeamIsRelative)
			{
				GetCore();
			}
		}
	}
	
	private void UpdatePanel(float Current)
	{
		if(null != m_UIPanel)
		{
			if(Current <= 0)
			{
				// The flag avoids repeated BringIn or Dismiss calls while the panel is already in
				// that state.
				if(!m_PanelEnabled)
				{
					m_UIPanel.BringIn();
					m_PanelEnabled = true;
				}
			}
			else if(m_PanelEnabled)
			{
				m_UIPanel.Dismiss();
				m_PanelEnabled = false;
			}
		}
	}
	
	private void GetCapitalShieldValues(out float Current, out float Max)
	{
		int	TempTeamID = m_TeamID;
		
		if(m_TeamIsRelative)
		{
			if(m_TeamID == 0)
			{
				TempTeamID = m_LocalTeamID;
			}
			else
			{
				TempTeamID = (m_LocalTeamID == 0 ? 1 : 0);
			}
		}
		
		Current = 0;
		// Listeners fill Current and Max by reference. If nobody replies, Current stays 0 and the
		// panel is shown.
		Max = (null != m_UIGaugeNumber ? m_UIGaugeNumber.m_MaxValue : 1500);
		
		Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref TempTeamID, ref Current, ref Max);
	}
	
	private void GetCore()
	{
		int	TempTeamID = m_TeamID;
		
		if(m_TeamIsRelative)
		{
			if(m_TeamID == 0)
			{
				TempTeamID = m_LocalTeamID;
			}
			else
			{
				TempTeamID = (m_LocalTeamID == 0 ? 1 : 0);
			}
		}
		
		bool	Found = false;
		// This lookup matches the base's team id to the wanted team id.
		KillTag[] ktArray = FindObjectsOfType(typeof(KillTag)) as KillTag[];
		
		foreach( KillTag kt in ktArray )
		{
			if( kt.m_KillTagType != KillTag.KillTagType.DotaBase )
			{
				continue;
			}
			
			int TickedTeamID = -1;
			Messenger<int>.Broadcast(kt.gameObject, "GetTeam", ref TickedTeamID, true);
			
			if(TickedTeamID == TempTeamID)
			{
				Found = true;
				MonitorObject( kt.gameObject );
				break;
			}
		}
		
		if(!Found)
		{
			// No matching base was found yet, so this tries again 0.01 seconds later.
			Invoke("GetCore", 0.01f);
		}
		else
		{
			float Current;
			float Max;
			
			GetCapitalShieldValues(out Current, out Max);
			UpdatePanel(Current);
		}
	}
}
