/*
 * Shows the local team's kill and death totals on the HUD, summing player kills or total deaths
 * depending on two CountMethod settings. The team ID comes from a query at Start and from
 * SetLocalTeam messages; either one triggers a full recount from the list returned by
 * "GetPlayerList". Stats-string messages recount from the list they carry. Kill or death change
 * events recount only in offline mode, only for local-team players, and only when a setting
 * depends on that stat.
 */
using UnityEngine;
using System.Collections;

public class PanelHUDTeam : MonoBehaviour
{
	public enum CountMethod
	{
		PLAYER_ON_PLAYER,
		ALL
	}

	public SpriteText m_TeamDeathCount;
	public SpriteText m_TeamKillCount;
	public CountMethod m_KillCountMethod = CountMethod.PLAYER_ON_PLAYER;
	public string m_FormatSpecifier = "D2";
	public CountMethod m_DeathCountMethod = CountMethod.ALL;
	
	/// <summary>
	/// -1 means no team is known yet; Start skips the first recount in that case.
	/// </summary>
	protected int m_LocalTeamID = -1;

	private void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
		Messenger<PlayerNode>.AddListener(gameObject, "PlayerNumKillsAltered", OnPlayerNumKillsAltered);
		Messenger<PlayerNode>.AddListener(gameObject, "PlayerNumDeathsAltered", OnPlayerNumDeathsAltered);
		Messenger<System.Collections.ArrayList>.AddListener(gameObject, MsgKeys.ProcessedUpdatedStatsString, OnProcessedUpdatedStatsString);
	}
	
	private void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
		Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerNumKillsAltered", OnPlayerNumKillsAltered);
		Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerNumDeathsAltered", OnPlayerNumDeathsAltered);
		Messenger<System.Collections.ArrayList>.RemoveListener(gameObject, MsgKeys.ProcessedUpdatedStatsString, OnProcessedUpdatedStatsString);
	}
	
	// Use this for initialization
	private void Start ()
	{
		// A listener fills the ref value; if none answers, it stays -1.
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
		if (m_LocalTeamID != -1)
		{
			RefreshScoreFromScratch();
		}
	}
	
	private void OnSetLocalTeam(ref int localTeam)
	{
		// Recounts only when the team actually changes.
		if (m_LocalTeamID != localTeam)
		{
			m_LocalTeamID = localTeam;
			RefreshScoreFromScratch();
		}
	}
	
	private void RefreshScoreFromScratch()
	{
		System.Collections.ArrayList PlayerStats = null;
		Messenger<System.Collections.ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerStats);
		
		if (null != PlayerStats)
		{
			RefreshScoreFromList(PlayerStats);
		}
	}
	
	private void RefreshScoreFromList(System.Collections.ArrayList PlayerStats)
	{
		if (null != PlayerStats)
		{
			// With the default settings, opponents add nothing. For example, local players with 3
			// and 1 player kills and 2 and 4 deaths give kills 4 and deaths 6.
			int killCount = 0;
			int deathCount = 0;
	
			// Local-team players add their player kills under kill PLAYER_ON_PLAYER and their
			// total deaths under death ALL. Other players add their total deaths to kills under
			// ALL and their player kills to deaths under PLAYER_ON_PLAYER.
			foreach (PlayerNode currPlayer in PlayerStats)
			{
				if (currPlayer.Metrics.Team == m_LocalTeamID)
				{
					// Is local team
					if (m_KillCountMethod == CountMethod.PLAYER_ON_PLAYER)
					{
						killCount += currPlayer.Metrics.Totals.GetKills(Stats.OpponentType.Player);
					}
					if (m_DeathCountMethod == CountMethod.ALL)
					{
						deathCount += currPlayer.Metrics.Totals.TotalDeaths;
					}
				}
				else
				{
					if (m_KillCountMethod == CountMethod.ALL)
					{
						killCount += currPlayer.Metrics.Totals.TotalDeaths;
					}
					if (m_DeathCountMethod == CountMethod.PLAYER_ON_PLAYER)
					{
						deathCount += currPlayer.Metrics.Totals.GetKills(Stats.OpponentType.Player);
					}
				}
			}
	
			if (null != m_TeamKillCount && m_TeamKillCount.Text != killCount.ToString())
			{
				// The count is written with m_FormatSpecifier; "D2" pads to two digits, so 7 shows
				// as 07.
				Utilities.UpdateTextOnParentAndChildren(m_TeamKillCount, killCount.ToString(m_FormatSpecifier), false);
			}
			
			if (null != m_TeamDeathCount && m_TeamDeathCount.Text != deathCount.ToString())
			{
				Utilities.UpdateTextOnParentAndChildren(m_TeamDeathCount, deathCount.ToString(m_FormatSpecifier), false);
			}
		}
	}
	
	// Event received when a kill is awarded
	private void OnPlayerNumKillsAltered(ref PlayerNode node)
	{
		// Outside offline mode this event is ignored here, and only the stats-string message
		// refreshes the totals.
		if (OfflineManager.IsOfflineMode())
		{
			if (node.Metrics.Team == m_LocalTeamID)
			{
				// Kill changes only matter when a setting sums player kills, which is the
				// PLAYER_ON_PLAYER method.
				if (m_KillCountMethod == CountMethod.PLAYER_ON_PLAYER || m_DeathCountMethod == CountMethod.PLAYER_ON_PLAYER)
				{
					RefreshScoreFromScratch();
				}
			}
		}
	}
	
	private void OnPlayerNumDeathsAltered(ref PlayerNode node)
	{
		if (OfflineManager.IsOfflineMode())
		{
			if (node.Metrics.Team == m_LocalTeamID)
			{
				// Death changes only matter when a setting sums total deaths, which is the ALL
				// method.
				if (m_KillCountMethod == CountMethod.ALL || m_DeathCountMethod == CountMethod.ALL)
				{
					RefreshScoreFromScratch();
				}
			}
		}
	}

	private void OnProcessedUpdatedStatsString(ref System.Collections.ArrayList PlayerStats)
	{
		RefreshScoreFromList(PlayerStats);
	}
}
