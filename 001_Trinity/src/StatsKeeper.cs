/*
 * Drives the local player's HUD gauges for kills, deaths, level, upgrade points and score, and
 * builds the player list used by the scoreboard. Gauge values arrive as LocalPlayer...Altered
 * messages. Score is polled every second in single player and refreshed online whenever a new
 * serialized stats string arrives. GetPlayerStats picks its source by player mode: the
 * GetPlayerList listeners offline, or the stored string parsed by UnserializePlayers online. The
 * result is kept in m_PlayerStats and handed to the scoreboard messages.
 */
using System.Collections;
using UnityEngine;

public class StatsKeeper : MonoBehaviour
{
	public UIGaugeNumber m_NumKillsUITextGauge;

	public UIGaugeNumber m_NumDeathsUITextGauge;

	public UIGaugeNumber m_ScoreUITextGauge;

	public UIGaugeNumber m_LevelUITextGauge;

	public UIGaugeNumber m_UpgradesUITextGauge;

	public UIGaugeTime m_RespawnTimeGauge;

	public UIPanel m_PanelRespawn;

	public PackedSprite m_UpgradesUIFrame;

	/// <summary>
	/// A list of PlayerNode entries, replaced on every GetPlayerStats call rather than updated in
	/// place.
	/// </summary>
	private ArrayList m_PlayerStats;

	/// <summary>
	/// Last serialized stats received; while it is empty, online parsing yields an empty list.
	/// </summary>
	private string m_OnlineStatsString = string.Empty;

	public void OnEnable()
	{
		Messenger<int>.AddListener(base.gameObject, "LocalPlayerNumKillsAltered", OnPlayerNumKillsAltered);
		Messenger<int>.AddListener(base.gameObject, "LocalPlayerNumDeathsAltered", OnPlayerNumDeathsAltered);
		Messenger<int>.AddListener(base.gameObject, "LocalPlayerLevelAltered", OnPlayerLevelAltered);
		Messenger<int>.AddListener(base.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
		Messenger<string>.AddListener(base.gameObject, "UpdatedStatsString", OnUpdatedStatsString);
		Messenger<ArrayList>.AddListener(base.gameObject, "RefreshPlayersStats", OnRefreshPlayersStats);
	}

	public void OnDisable()
	{
		Messenger<int>.RemoveListener(base.gameObject, "LocalPlayerNumKillsAltered", OnPlayerNumKillsAltered);
		Messenger<int>.RemoveListener(base.gameObject, "LocalPlayerNumDeathsAltered", OnPlayerNumDeathsAltered);
		Messenger<int>.RemoveListener(base.gameObject, "LocalPlayerLevelAltered", OnPlayerLevelAltered);
		Messenger<int>.RemoveListener(base.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
		Messenger<string>.RemoveListener(base.gameObject, "UpdatedStatsString", OnUpdatedStatsString);
		Messenger<ArrayList>.RemoveListener(base.gameObject, "RefreshPlayersStats", OnRefreshPlayersStats);
	}

	/// <summary>
	/// The mode is asked for once and defaults to Singleplayer if no listener answers, so polling
	/// starts only in that case.
	/// </summary>
	private void Start()
	{
		Arbiter.PlayerMode playerMode = Arbiter.PlayerMode.Singleplayer;
		Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref playerMode);
		if (playerMode == Arbiter.PlayerMode.Singleplayer)
		{
			InvokeRepeating("UpdateScore", 1f, 1f);
		}
	}

	private void UpdateScore()
	{
		// Starts as a fresh node so that a reply is optional; a listener may replace it or set it
		// to null.
		PlayerNode offlinePlayerNode = new PlayerNode();
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref offlinePlayerNode);
		if (offlinePlayerNode != null)
		{
			UpdateScoreDisplay(offlinePlayerNode.Metrics.Score);
		}
	}

	public void OnUpdatedStatsString(ref string Stats)
	{
		// Stored before GetPlayerStats because, online, that call parses this string.
		m_OnlineStatsString = Stats;
		GetPlayerStats();
		QuavaVoAPIModels.UserRecord userRecord = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
		if (userRecord != null)
		{
			// The local user's row is found by matching EndAccountID.
			PlayerNode playerNode = GetPlayerNode(userRecord.EndAccountID, m_PlayerStats);
			if (playerNode != null)
			{
				UpdateScoreDisplay(playerNode.Metrics.Score);
			}
		}
		Messenger<ArrayList>.BroadcastToAllListeners("ProcessedUpdatedStatsString", ref m_PlayerStats);
	}

	private void OnRefreshPlayersStats(ref ArrayList PlayerStats)
	{
		GetPlayerStats();
		// The freshly built list is returned to the caller through the ref parameter.
		PlayerStats = m_PlayerStats;
	}

	/// <summary>
	/// Expects a JSON array of strings, each holding one player's serialized stats; null or empty
	/// input gives an empty list. The entry matching the local account ID is flagged m_IsMe, and
	/// negative account IDs are flagged as bots.
	/// </summary>
	public static ArrayList UnserializePlayers(string stats)
	{
		ArrayList arrayList = new ArrayList();
		if (!string.IsNullOrEmpty(stats))
		{
			long localAccountID = 0L;
			Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref localAccountID);
			string[] serializedPlayers = JsonWrapper.Deserialize<string[]>(stats);
			foreach (string serializedPlayer in serializedPlayers)
			{
				PlayerNode playerNode = new PlayerNode();
				playerNode.UnSerializeStats(serializedPlayer);
				if (playerNode.Metrics.EndAccountID == localAccountID)
				{
					playerNode.m_IsMe = true;
				}
				if (playerNode.Metrics.EndAccountID < 0)
				{
					playerNode.m_IsBot = true;
				}
				arrayList.Add(playerNode);
			}
		}
		return arrayList;
	}

	/// <summary>
	/// Returns the first entry with a matching account ID, or null for a null list or no match.
	/// Every element must be a PlayerNode, or the foreach cast throws.
	/// </summary>
	public static PlayerNode GetPlayerNode(long endAccountID, ArrayList players)
	{
		if (players != null)
		{
			foreach (PlayerNode player in players)
			{
				if (player.Metrics.EndAccountID == endAccountID)
				{
					return player;
				}
			}
		}
		return null;
	}

	public void OnTAPButtonScoreboard()
	{
		// The list is rebuilt first so that the scoreboard opens with current data.
		GetPlayerStats();
		Messenger<ArrayList>.BroadcastToAllListeners("ToggleInProgressScoreboard", ref m_PlayerStats);
	}

	public void GetPlayerStats()
	{
		Arbiter.PlayerMode playerMode = Arbiter.PlayerMode.Singleplayer;
		Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref playerMode);
		if (playerMode == Arbiter.PlayerMode.Singleplayer)
		{
			m_PlayerStats = new ArrayList();
			Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref m_PlayerStats);
		}
		else
		{
			m_PlayerStats = UnserializePlayers(m_OnlineStatsString);
		}
	}

	public void ShowRespawnPanel(bool Show)
	{
		if (null != m_PanelRespawn)
		{
			if (Show)
			{
				((UIPanelBase)m_PanelRespawn).BringIn();
			}
			else
			{
				((UIPanelBase)m_PanelRespawn).Dismiss();
			}
		}
	}

	private void OnPlayerNumKillsAltered(ref int NumKills)
	{
		UpdateNumKillsDisplay(NumKills);
	}

	private void OnPlayerNumDeathsAltered(ref int NumDeaths)
	{
		UpdateNumDeathsDisplay(NumDeaths);
	}

	private void OnPlayerLevelAltered(ref int Level)
	{
		UpdateLevelDisplay(Level);
	}

	private void OnPlayerUpgradePointsAltered(ref int Upgrades)
	{
		UpdateUpgradesDisplay(Upgrades);
	}

	private void UpdateNumKillsDisplay(int NumKills)
	{
		if (null != m_NumKillsUITextGauge)
		{
			m_NumKillsUITextGauge.SetValue(NumKills);
		}
	}

	private void UpdateNumDeathsDisplay(int NumDeaths)
	{
		if (null != m_NumDeathsUITextGauge)
		{
			m_NumDeathsUITextGauge.SetValue(NumDeaths);
		}
	}

	private void UpdateScoreDisplay(int score)
	{
		if (null != m_ScoreUITextGauge)
		{
			m_ScoreUITextGauge.SetValue(score);
		}
	}

	private void UpdateLevelDisplay(int Level)
	{
		if (null != m_LevelUITextGauge)
		{
			m_LevelUITextGauge.SetValue(Level);
		}
	}

	private void UpdateUpgradesDisplay(int UpgradePoints)
	{
		bool autoSpend = false;
		Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref autoSpend);
		// The frame shows only when points are positive and auto-spend is off: 2 points with
		// auto-spend off shows it, while 0 points or auto-spend on hides it. The number gauge is
		// set either way.
		bool hideFrame = UpgradePoints <= 0 || autoSpend;
		if (null != m_UpgradesUIFrame)
		{
			((Component)m_UpgradesUIFrame).gameObject.SetActive(!hideFrame);
		}
		if (null != m_UpgradesUITextGauge)
		{
			m_UpgradesUITextGauge.SetValue(UpgradePoints);
		}
	}
}
