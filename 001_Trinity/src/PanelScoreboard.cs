/*
 * Drives the scoreboard both during a match and at match end. During a match,
 * ToggleInProgressScoreboard opens and closes it with the live stats. At match end,
 * DisplayMatchEndScoreboard unpacks the serialized stats and shows the board after a delay.
 * OnToggle is the hub: after the base toggle it fills the stats, achievement and leaderboard
 * tables when visible and empties them when hidden. m_IsOpenWhileMatchInProgress links the two
 * paths so the match-end display does not close a board the player already has open, and Continue
 * steps through the tabs before loading the startup scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelScoreboard : PanelUtility
{
	/// <summary>
	/// Destroyed as soon as the match-end message arrives.
	/// </summary>
	public GameObject[] m_ObjectsToDestroyOnMatchEnd;

	/// <summary>
	/// Hidden when the board is opened mid-match and shown again by DisplayNow.
	/// </summary>
	public GameObject[] m_ObjectsToHideMatchInProgress;

	public StatsTable m_StatsTable;

	public AchievementTable m_AchievementTable;

	public StatsTableLeaderboard m_LeaderboardTable;

	public UIPanelTab[] m_PanelTabs;

	/// <summary>
	/// Seconds before DisplayNow runs after the match-end message; zero or less displays at once.
	/// </summary>
	public float m_DelayDisplayAtMatchEnd = 2f;

	/// <summary>
	/// Flipped on every in-progress toggle, so it tracks whether the mid-match board is open.
	/// </summary>
	private bool m_IsOpenWhileMatchInProgress;

	private ArrayList m_PlayerStats;

	private string m_Gamedata;

	private QuavaVoAPIModels.UserRecord m_LocalPlayer;

	private int m_MultiAchievementWallPostID = 30;

	public override void OnEnable()
	{
		Messenger<string, string>.AddListener(base.gameObject, MsgKeys.DisplayMatchEndScoreboard, new Callback<string, string>(this.OnDisplayMatchEnd));
		Messenger<ArrayList>.AddListener(base.gameObject, "ToggleInProgressScoreboard", new Callback<ArrayList>(this.OnToggleMatchInProgress));
		Messenger.AddListener(base.gameObject, "RebuildAchievementTable", new Callback(this.OnRebuildAchievementTable));
		Messenger<bool>.AddListener(base.gameObject, "IsScoreboardVisible", new Callback<bool>(this.OnIsScoreboardVisible));
		base.OnEnable();
	}

	public override void OnDisable()
	{
		Messenger<string, string>.RemoveListener(base.gameObject, MsgKeys.DisplayMatchEndScoreboard, new Callback<string, string>(this.OnDisplayMatchEnd));
		Messenger<ArrayList>.RemoveListener(base.gameObject, "ToggleInProgressScoreboard", new Callback<ArrayList>(this.OnToggleMatchInProgress));
		Messenger.RemoveListener(base.gameObject, "RebuildAchievementTable", new Callback(this.OnRebuildAchievementTable));
		Messenger<bool>.RemoveListener(base.gameObject, "IsScoreboardVisible", new Callback<bool>(this.OnIsScoreboardVisible));
		base.OnDisable();
	}

	public void OnToggleMatchInProgress(ref ArrayList PlayerStats)
	{
		this.m_PlayerStats = PlayerStats;
		this.ShowGUINotNeededForMatchInProgress(false);
		this.OnToggle();
		this.m_IsOpenWhileMatchInProgress = !this.m_IsOpenWhileMatchInProgress;
	}

	public void OnDisplayMatchEnd(ref string PlayerStatsString, ref string Gamedata)
	{
		this.m_PlayerStats = StatsKeeper.UnserializePlayers(PlayerStatsString);
		this.m_Gamedata = Gamedata;
		if (this.m_DelayDisplayAtMatchEnd > 0f)
		{
			// DisplayNow is invoked by name, so renaming it means changing this string; the
			// unneeded objects are destroyed right away, before the delayed display.
			base.Invoke("DisplayNow", this.m_DelayDisplayAtMatchEnd);
		}
		else
		{
			this.DisplayNow();
		}
		this.DestroyGUINotNeededForMatchEnd();
	}

	public override void OnToggle()
	{
		// The local user is fetched once and cached for the achievement table.
		if (this.m_LocalPlayer == null)
		{
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref this.m_LocalPlayer);
		}
		base.OnToggle();
		// m_IsVisible is read after base.OnToggle, so each table follows the state the panel has
		// just switched to.
		if (null != this.m_StatsTable && this.m_PlayerStats != null)
		{
			if (this.m_IsVisible)
			{
				this.m_StatsTable.CreateRows(this.m_PlayerStats, this.m_Gamedata);
			}
			else
			{
				this.m_StatsTable.DestroyRows();
			}
		}
		if (null != this.m_AchievementTable)
		{
			if (this.m_IsVisible && this.m_LocalPlayer != null)
			{
				this.PopulateAchievementTable();
			}
			else
			{
				this.EmptyAchievementTable();
			}
		}
		if (null != this.m_LeaderboardTable)
		{
			if (this.m_IsVisible)
			{
				this.m_LeaderboardTable.DownloadLeaderboard();
			}
			else
			{
				this.m_LeaderboardTable.DestroyRows();
			}
		}
	}

	/// <summary>
	/// Keeps the list's scroll position across the rebuild so the player is not thrown back to the
	/// top.
	/// </summary>
	private void OnRebuildAchievementTable()
	{
		float scrollPosition = 0f;
		if (null != this.m_AchievementTable)
		{
			scrollPosition = this.m_AchievementTable.GetScrollListPosition();
		}
		this.EmptyAchievementTable();
		this.PopulateAchievementTable();
		if (null != this.m_AchievementTable)
		{
			this.m_AchievementTable.ScrollListToPosition(scrollPosition);
		}
	}

	private void OnIsScoreboardVisible(ref bool isVisible)
	{
		isVisible = this.m_IsVisible;
	}

	protected void DisplayNow()
	{
		this.ShowGUINotNeededForMatchInProgress(true);
		// If the player already opened the board mid-match, toggling here would close it, so only
		// a closed board is toggled open.
		if (!this.m_IsOpenWhileMatchInProgress)
		{
			this.OnToggle();
		}
	}

	private void ShowGUINotNeededForMatchInProgress(bool bShow)
	{
		GameObject[] objectsToHideMatchInProgress = this.m_ObjectsToHideMatchInProgress;
		for (int i = 0; i < objectsToHideMatchInProgress.Length; i++)
		{
			GameObject gameObject = objectsToHideMatchInProgress[i];
			if (null != gameObject)
			{
				gameObject.SetActive(bShow);
			}
		}
	}

	private void DestroyGUINotNeededForMatchEnd()
	{
		GameObject[] objectsToDestroyOnMatchEnd = this.m_ObjectsToDestroyOnMatchEnd;
		for (int i = 0; i < objectsToDestroyOnMatchEnd.Length; i++)
		{
			GameObject gameObject = objectsToDestroyOnMatchEnd[i];
			if (null != gameObject)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}

	private void ShowAcheivementsPostPrompt()
	{
		List<int> list = null;
		if (list == null || list.Count == 0)
		{
			return;
		}
		int wallPostID = 0;
		List<int> list2 = new List<int>();
		foreach (int current in list)
		{
			list2.Add(current);
		}
		wallPostID = this.m_MultiAchievementWallPostID;
		if (wallPostID > 0)
		{
			FBPostToWall fBPostToWall = base.gameObject.GetComponent<FBPostToWall>();
			if (!fBPostToWall)
			{
				fBPostToWall = base.gameObject.AddComponent<FBPostToWall>();
			}
			fBPostToWall.SetWallPostID(wallPostID);
			if (list2.Count > 1)
			{
				string[] value = Array.ConvertAll<int, string>(list2.ToArray(), new Converter<int, string>(Convert.ToString));
				fBPostToWall.SetData(string.Join(",", value));
			}
			fBPostToWall.DoPost();
		}
	}

	private void PopulateAchievementTable()
	{
		if (!(null != this.m_AchievementTable) || !m_IsVisible)
		{
			return;
		}
		if (this.m_LocalPlayer == null)
		{
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref this.m_LocalPlayer);
		}
		if (this.m_LocalPlayer == null)
		{
			return;
		}
		// Stats are refreshed before looking up the local player's node, so the table shows the
		// latest unlocked achievements.
		Messenger<ArrayList>.BroadcastToAllListeners("RefreshPlayersStats", ref this.m_PlayerStats);
		PlayerNode playerNode = StatsKeeper.GetPlayerNode(this.m_LocalPlayer.EndAccountID, this.m_PlayerStats);
		if (playerNode != null)
		{
			this.m_AchievementTable.CreateRows(playerNode.Metrics.UnlockedAchievements, playerNode.Metrics.ShipOptionID);
		}
	}

	private void EmptyAchievementTable()
	{
		if (null != this.m_AchievementTable)
		{
			this.m_AchievementTable.DestroyRows();
		}
	}

	/// <summary>
	/// Moves to the tab after the first selected tab that has a successor. Only when no such tab
	/// exists, such as when the last tab is selected, does it leave, showing a gameplay
	/// interstitial first when a MobileSdkManager instance exists.
	/// </summary>
	private void Continue()
	{
		for (int i = 0; i < this.m_PanelTabs.Length - 1; i++)
		{
			if (null != this.m_PanelTabs[i] && this.m_PanelTabs[i].Value && null != this.m_PanelTabs[i + 1])
			{
				this.m_PanelTabs[i + 1].Value = true;
				return;
			}
		}
		if (null != MobileSdkManager.Instance)
		{
			MobileSdkManager.Instance.ShowGameplayInterstitial(new Action(this.Continue_Startup));
		}
		else
		{
			this.Continue_Startup();
		}
	}

	private void Continue_Startup()
	{
		base.StartCoroutine("GoToStart");
	}

	private IEnumerator GoToStart()
	{
		// Waits one frame before loading the startup scene.
		yield return null;
		Debug.Log("Player Feedback Finished - Loading Main Menu");
		UserPressedExit.LoadScene("Zone-Startup");
		yield break;
	}
}
