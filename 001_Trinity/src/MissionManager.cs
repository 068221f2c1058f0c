/*
 * Keeps one static current mission, chooses it, tracks its progress and persists it through
 * message broadcasts. Init builds the ordered and random mission pools from "missions" options and
 * their extras. SetNextMission then keeps or replaces the current mission. Game events such as
 * MatchEnd, MenuVisit, AdventureComplete and purchase responses add progress or complete the
 * mission. SaveCurrentMission writes the mission data out and, on a claim, advances to another
 * mission. A component instance listens for mission messages, toggles the HUD icons and opens the
 * mission dialog, retrying while another menu is showing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using System;
using QuavaVo.Localization;

public class MissionManager : MonoBehaviour 
{
	#region Types
	
	public enum MissionType
	{
		CUSTOM = 0,
		ADVENTURE,
		COLLECT,
		KILL,
		KILLWITH,
		PLAY,
		WIN,
		MENU,
		PURCHASE,
		ACHIEVE,
	}
	
	public class Mission
	{
		public Option Option;
		public MissionData Data;
		
		public int LevelReq;
		public int OptionReq;

		public MissionType Type;
		public bool OfflineOnly;
		public bool PvpOnly;
		public string MatchValue;
			
		public GameMode.GameModeEnum GMode = GameMode.GameModeEnum.All;
		public Stats.OpponentType OpponentType = Stats.OpponentType.Player;
		public Projectile.OriginatorType OriginatorType;
		public MainMenuManager.Menu Menu;
		
		public int Total = 1;
		public bool AutoOpen;
		public MainMenuManager.Menu OpenOnClaim;
	}
	
	[System.Serializable]
	public class MissionData
	{
		public bool Completed;
		public int Progress;
	}
	
	/// <summary>
	/// Sorts completed missions first, then missions with an option before those without, then by
	/// ascending OptionID. For example, a completed id 9 comes before an incomplete id 3. Data must
	/// be non-null, which Init ensures.
	/// </summary>
	protected class MissionSortComparer : IComparer<Mission>
	{
		public int Compare (Mission x, Mission y) 
		{
			if (x.Data.Completed == true && y.Data.Completed == false) return -1;
			if (y.Data.Completed == true && x.Data.Completed == false) return 1;
			
			if (x.Option != null && y.Option == null) return -1;
			if (x.Option == null && y.Option != null) return 1;
			
			if (x.Option != null && y.Option != null)
				return x.Option.OptionID.CompareTo(y.Option.OptionID);
			
			return 0;
		}
	}
	
	#endregion
	
	public GameObject m_Icon;
	public GameObject m_IconAttention;
	
	private static List<Mission> m_Missions = null;
	private static List<Mission> m_RandomMissions = null;
	private static Mission m_CurrentMission = null;
	/// <summary>
	/// Refreshed by a by-ref broadcast before selection, because IsMissionPlayable reads its Lvl.
	/// </summary>
	private static UserRecord m_UserInfo;
	/// <summary>
	/// Makes the next RefreshControls open the dialog once. RefreshControls clears it after each
	/// use.
	/// </summary>
	private static bool m_AutoOpenNext = false;
	
	#region Unity
	
	void Start()
	{
		if (null == m_Icon)
			return;
		
		UIButton button = m_Icon.GetComponent<UIButton>();
		button.scriptWithMethodToInvoke = this;
		button.methodToInvoke = "OpenMissionDialog";
		
		RefreshControls();
	}
	
	void OnEnable()
	{
		// Every registration here has a matching removal in OnDisable with the same key and
		// handler, so any change must be made in both.
		Messenger.AddListener(gameObject, MsgKeys.MissionAvailable, RefreshControls);
		Messenger<int>.AddListener(gameObject, MsgKeys.MissionUpdate, OnMissionUpdate);
		Messenger<int>.AddListener(gameObject, MsgKeys.MissionComplete, OnMissionUpdate);
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, TransactionResult>.AddListener
			(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse); 
		Messenger.AddListener(gameObject, MsgKeys.LoadingFinished, OnLoadingFinished);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<UserOptionUpdateList>.AddListener(this.gameObject, "EndAPI:UserOptionsUpdated", OnOptionsUpdated);
		Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.MissionAvailable, RefreshControls);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionUpdate, OnMissionUpdate);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionComplete, OnMissionUpdate);
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, TransactionResult>.RemoveListener
			(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse); 
		Messenger.RemoveListener(gameObject, MsgKeys.LoadingFinished, OnLoadingFinished);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<UserOptionUpdateList>.RemoveListener(this.gameObject, "EndAPI:UserOptionsUpdated", OnOptionsUpdated);
		Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed);
	}
	
	#endregion
	
	#region Messages
	
	void OnMissionUpdate(ref int optionID)
	{
		RefreshControls();
	}
	
	/// <summary>
	/// The id of the mission that was just claimed or bought out. IsMissionPlayable rejects it so
	/// that the next selection cannot pick the same mission again.
	/// </summary>
	private static int m_PreviousMissionID = 0;
	
	/// <summary>
	/// Set from the claimed mission's OpenOnClaim. OpenMissionDialog shows this menu once in place
	/// of the dialog and then resets it to None.
	/// </summary>
	private static MainMenuManager.Menu m_OpenNextMenu = MainMenuManager.Menu.None;
	
	void OnLoadingFinished()
	{
		if (null == m_CurrentMission)
			return;
		
		if (m_CurrentMission.Data.Completed)
		{
			// A mission completed while loading gets its dialog opened by the following refresh so
			// it can be claimed.
			m_AutoOpenNext = true;
		}
		
		RefreshControls();
	}
	
	void OnJoinedLobbyRoom(ref bool isInLobby)
	{
		bool missionExists = (null != m_CurrentMission);
		
		if (m_Icon != null)
		{
			// Both icons hide inside the lobby room and whenever no mission exists.
			m_Icon.SetActive(!isInLobby && missionExists);
		}
		
		if (m_IconAttention != null)
		{
			m_IconAttention.SetActive(!isInLobby && missionExists);
		}
	}
	
	void RefreshControls()
	{
		if (null == m_CurrentMission)
		{
			if (null != m_Icon)
				m_Icon.SetActive(false);

			if (null != m_IconAttention)
				m_IconAttention.SetActive(false);
		}
		else
		{
			if (null != m_Icon)
				m_Icon.SetActive(true);
	
			if (null != m_IconAttention)
				m_IconAttention.SetActive(m_CurrentMission.Data.Completed);
			
			if (m_CurrentMission.AutoOpen || m_AutoOpenNext)
			{
				OpenMissionDialog();
			}
			m_AutoOpenNext = false;
		}
	}
	
	void OpenMissionDialog()
	{
		if (null == m_CurrentMission)
			return;
		
		if (WaitForNoMenu())
			return;
		
		// After a claim, the menu named by the claimed mission's OpenOnClaim takes this turn
		// instead of the mission dialog.
		if (m_OpenNextMenu != MainMenuManager.Menu.None)
		{
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref m_OpenNextMenu);
			m_OpenNextMenu = MainMenuManager.Menu.None;
		}
		else
		{
			MainMenuManager.Menu menu = MainMenuManager.Menu.MissionDialog;
			
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
			
			// The "focus" extra is forwarded only while the mission is unfinished, to point the
			// menu at a spot of interest.
			if (!m_CurrentMission.Data.Completed && m_CurrentMission.Option.HasExtra("focus"))
			{
				string focus = m_CurrentMission.Option.GetExtra("focus");
				Messenger<string>.BroadcastToAllListeners(MsgKeys.FocusMenuPOI, ref focus);
			}
		}
	}
	
	bool WaitForNoMenu()
	{
		MenuState state = MenuState.None;
		
		// Listeners fill in the menu state by reference. If none answers, the state stays None and
		// the dialog opens at once.
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref state);
		
		if (state != MenuState.None)
		{
			// Cancelling first keeps a single pending retry. The retries repeat every 0.1 s until
			// no menu is open.
			CancelInvoke("OpenMissionDialog");
			Invoke("OpenMissionDialog", 0.1f);
			return true;
		}
		
		return false;
	}
		
	void OnPurchaseResponse(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, 
		ref string message, ref TransactionResult result)
	{
		if (QuavaVoAPI.PurchaseResponse.SUCCESS == response && null != m_CurrentMission)
		{
			// Buying the mission's own option is the skip path. It announces completion, records
			// the id so it is not chosen again, and selects another mission with auto-open.
			if (optionID == m_CurrentMission.Option.OptionID)
			{
				Messenger<int>.BroadcastToAllListeners(MsgKeys.MissionComplete, ref m_CurrentMission.Option.OptionID);

				m_PreviousMissionID = m_CurrentMission.Option.OptionID;
				
				SetNextMission(true);
			}
			else if (m_CurrentMission.Type == MissionType.PURCHASE)
			{
				bool match = false;
				
				int purchaseID = -1;
				// MatchValue holds either a numeric option id or a lowercase option type. A failed
				// parse leaves 0, which the purchaseID > 0 check ignores.
				int.TryParse(m_CurrentMission.MatchValue, out purchaseID);
				
				foreach (string sOptionID in result.Unlocks.Keys)
				{
					Option option = null;
					
					int optID = 0;
					
					if (int.TryParse(sOptionID, out optID))
					{
						if (purchaseID > 0 && optID == purchaseID)
						{
							match = true;
						}
						else if (QuavaVoAPIUtilities.GetOption(optID, out option, Locale.xx)
							&& option.Type.ToLower().Equals(m_CurrentMission.MatchValue))
						{
							match = true;
						}
					}
					
					// complete mission only if match. since purchase result is per unlocked item
					// we want to break the loop for this event as soon as a "complete" is triggered
					if (match)
					{
						CompleteMission(m_CurrentMission.Option.OptionID);
						break;
					}	
				}
			}
		}
	}
	
	void OnOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList updateList)
	{
		// Owned options decide playability, so an option update re-runs the selection.
		SetNextMission();
	}
	
	void OnUserInfoRefreshed()
	{
		if (null != m_CurrentMission && 
			!m_CurrentMission.Data.Completed &&
			ReconcileActiveMission(m_CurrentMission))
		{
			m_AutoOpenNext = true;		
			SaveCurrentMission(true);
		}
	}
	
	#endregion
	
	#region Public API
	
	public static void Init()
	{
		if (m_Init) return;
		
		Debug.Log("Initializing Mission Manager...");
		
		try
		{
			// The user record must be fetched before IsMissionPlayable runs, since that method
			// reads its level.
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref m_UserInfo);
			
			m_Missions = new List<Mission>();
			m_RandomMissions = new List<Mission>();
			
			Option[] missionOptions = QuavaVoAPIUtilities.GetOptionsByType("missions");
				
			int currentMissionID = GlobalSettings.GetCurrentMission();
				
			for (int i = 0, n = missionOptions.Length; i < n; ++i)
			{
				// Missions already unlocked are skipped unless repeatable.
				if (missionOptions[i].UserValues.Unlocked && !missionOptions[i].IsRepeatable)
					continue;
			
				Mission newMission = new Mission();
				newMission.Option = missionOptions[i];
				// Restores the saved completion and progress. A mission without saved data starts
				// from a fresh MissionData.
				newMission.Data = missionOptions[i].UserValues.DeserializeData<MissionData>();
			
				if (null == newMission.Data)
					newMission.Data = new MissionData();
			
				ParseRequirements(newMission);
				ParseMission(newMission);

				if (missionOptions[i].HasExtra("random"))
				{
					m_RandomMissions.Add(newMission);
				}
				else
				{
					m_Missions.Add(newMission);
				}

				// Restores the mission saved in GlobalSettings if it is still playable, and
				// SetNextMission keeps it.
				if (currentMissionID == newMission.Option.OptionID && IsMissionPlayable(newMission))
				{
					m_CurrentMission = newMission;
				}
			}
			
			m_Missions.Sort(new MissionSortComparer());
			
			SetNextMission();
			
			CheckFirstTimePlayer();
			
			// Set only after everything succeeds. If anything throws, the empty catch leaves the
			// flag false, so a later call rebuilds both lists.
			m_Init = true;
		}
		catch
		{	
		}
	}

	static bool m_Init = false;
	
	public static void CheckFirstTimePlayer()
	{
		// A player above level 1 who still holds the "first" mission has it dropped, and the fixed
		// option is saved as fully complete with no data.
		if (m_UserInfo.Lvl > 1 && null != m_CurrentMission && m_CurrentMission.Option.HasExtra("first"))
		{
			m_CurrentMission = null;
			
			int firstPlayeOID = 4570;
			float fullComplete = UserOption.s_ProgressCompleted;
			int complete = 0;
		
			string nullData = null;
			
			Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SaveOption", ref firstPlayeOID,
				ref complete, ref fullComplete, ref nullData);
		}
	}
	
	public static Mission GetCurrentMission()
	{
		return m_CurrentMission;
	}
	
	public static bool IsFirstMission()
	{
		if (null != m_CurrentMission 
			&& m_CurrentMission.Option.HasExtra("first")
			&& !m_CurrentMission.Data.Completed)
		{
			return true;
		}
		
		return false;
	}
	
	public static bool IsMissionComplete()
	{
		if (null == m_CurrentMission)
			return false;
		
		return m_CurrentMission.Data.Completed;
	}

	public static bool IsMissionComplete(int optionID)
	{
		// An owned option counts as complete. Otherwise the in-memory flag is used, but only for
		// the current mission.
		bool isComplete = QuavaVoAPIUtilities.GetHasOption(optionID);
		
		if (!isComplete && null != m_CurrentMission && m_CurrentMission.Option.OptionID == optionID)
			isComplete = m_CurrentMission.Data.Completed;
		
		return isComplete;
	}
	
	public static void CompleteMission(int optionID)
	{
		if (null == m_CurrentMission || m_CurrentMission.Option.OptionID != optionID)
			return;
		
		SaveCurrentMission(true);
	}
	
	public static void ClaimCurrentReward()
	{
		if (null != m_CurrentMission && m_CurrentMission.Data.Completed)
		{
			SaveCurrentMission(true, true);
		}
	}
	
	public static void AdventureComplete()
	{
		if (null == m_CurrentMission || m_CurrentMission.Type != MissionType.ADVENTURE)
			return;

		// MatchValue is stored lowercased as "act-stage", for example "2-3".
		string match = GlobalSettings.sAdventureAct + "-" + GlobalSettings.sAdventureStage;
		
		if (m_CurrentMission.MatchValue.Equals(match))
		{
			CompleteMission(m_CurrentMission.Option.OptionID);
		}
	}
	
	public static void MatchEnd(PlayerNode player, PanelSummary.MatchEndStorage data,
		bool victory, Dictionary<string, MetricsManager.UnlockedAchievement> achievements)
	{	
		if (null == m_CurrentMission)
			return;
		
		if (m_CurrentMission.OfflineOnly && !data.isOffline)
			return;
	
		if (m_CurrentMission.PvpOnly && !data.isPvp)
			return;
		
		if (null != m_CurrentMission.Data && m_CurrentMission.Data.Completed)
			return;
		
		GameMode.GameModeEnum roomGMode = GameMode.GameModeEnum.DOTA;
		// Stays DOTA unless a listener replies with the room's mode.
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref roomGMode);
		
		switch(m_CurrentMission.Type)
		{
		case MissionType.COLLECT:
			if (m_CurrentMission.MatchValue == "gold")
			{
				m_CurrentMission.Data.Progress += player.Metrics.Totals.AtomCollected;
			} else if (m_CurrentMission.MatchValue == "crystal")
			{	
				m_CurrentMission.Data.Progress += data.igcEarned;
			}
			break;
			
		case MissionType.KILL:
			m_CurrentMission.Data.Progress += player.Metrics.Totals.GetKills(m_CurrentMission.OpponentType);
			break;
			
		case MissionType.KILLWITH:		
			if (m_CurrentMission.OriginatorType == Projectile.OriginatorType.WEAPON)
			{
				m_CurrentMission.Data.Progress += player.Metrics.Totals.KillsWithWeapon;
			}
			else if (m_CurrentMission.OriginatorType == Projectile.OriginatorType.SHIP)
			{
				m_CurrentMission.Data.Progress += player.Metrics.Totals.KillsWithShip;
			}
			break;
			
		case MissionType.PLAY:
			if (m_CurrentMission.GMode == GameMode.GameModeEnum.All 
				|| roomGMode == m_CurrentMission.GMode)
			{
				m_CurrentMission.Data.Progress += 1;
			}
			break;
			
		case MissionType.WIN:
			if (victory)
			{
				if (m_CurrentMission.GMode == GameMode.GameModeEnum.All 
					|| roomGMode == m_CurrentMission.GMode)
				{	
					m_CurrentMission.Data.Progress += 1;
				}
			}
			break;
		
		case MissionType.ACHIEVE:
			
			int achieveOID = -1;
			
			// Progress counts if the achievement was unlocked this match or is already owned and
			// not repeatable.
			if (null != achievements && int.TryParse(m_CurrentMission.MatchValue, out achieveOID))
			{
				bool match = false;
				
				foreach (MetricsManager.UnlockedAchievement achievement in achievements.Values)
				{
					if (achievement.OptionID == achieveOID)
					{
						match = true;
						break;
					}
				}
				
				Option achieveOption;
				
				if (!match && QuavaVoAPIUtilities.GetHasOption(achieveOID, out achieveOption) && !achieveOption.IsRepeatable)
				{
					match = true;
				}
				
				if (match)
				{
					m_CurrentMission.Data.Progress += 1;
				}
			}
			break;
		}
		
		bool completed = false;
		
		// Progress is capped: Total 10 with Progress 7 plus 5 kills gives 12, which is clamped to
		// 10 and completes the mission.
		if (m_CurrentMission.Data.Progress >= m_CurrentMission.Total)
		{
			m_CurrentMission.Data.Progress = m_CurrentMission.Total;
			completed = true;
		}
		else if (m_CurrentMission.Option.HasExtra("matchReset"))
		{
			// With "matchReset", the whole Total must be reached within one match, because
			// unfinished progress returns to 0.
			m_CurrentMission.Data.Progress = 0;
		}
		
		// Saves even when the mission is incomplete, so the progress persists and a MissionUpdate
		// is broadcast.
		SaveCurrentMission(completed);
	}
	
	public static void MenuVisit(MainMenuManager.Menu menu)
	{
		if (null == m_CurrentMission || m_CurrentMission.Type != MissionType.MENU)
			return;
		
		if (m_CurrentMission.Menu == menu)
		{
			CompleteMission(m_CurrentMission.Option.OptionID);
		}
	}
	#endregion
	
	#region Private
	static void SetNextMission(bool autoOpen = false)
	{
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref m_UserInfo);
		
		if (null == m_UserInfo)
			return;
		
		// The current mission is kept while it is still playable. Otherwise the first playable one
		// in sorted order is chosen, then a uniformly random playable one from the random pool.
		if (!IsMissionPlayable(m_CurrentMission))
		{
			m_CurrentMission = null;
		}
		
		if (null == m_CurrentMission && null != m_Missions && m_Missions.Count > 0)
		{
			for (int i = 0, n = m_Missions.Count; i < n; ++i)
			{
				if (!IsMissionPlayable(m_Missions[i]))
					continue;

				m_CurrentMission = m_Missions[i];
				break;
			}
		}
		
		if (null == m_CurrentMission && null != m_RandomMissions && m_RandomMissions.Count > 0)
		{
	        List<int> available = new List<int>();
			
			for (int i = 0, n = m_RandomMissions.Count; i < n; ++i)
			{
				if (IsMissionPlayable(m_RandomMissions[i]))
				{
					available.Add(i);
				}
			}
			
			if (available.Count > 0)
			{
				m_CurrentMission = m_RandomMissions[available[UnityEngine.Random.Range(0, available.Count)]];
			}
		}
	
		if (null == m_CurrentMission)
		{
			Debug.LogWarning("No available missions found.");
		
			// 0 is stored when no mission is available.
			GlobalSettings.SetCurrentMission(0);
		}
		else
		{
			Debug.Log("Mission set: " + m_CurrentMission.Option.OptionID + ": " + m_CurrentMission.Option.Name);

			GlobalSettings.SetCurrentMission(m_CurrentMission.Option.OptionID);
		}
		
		if (null != m_CurrentMission && null != m_CurrentMission.Option && 
			m_CurrentMission.Option.HasExtra("autocomplete"))
		{
			m_AutoOpenNext = false;
			// An "autocomplete" mission is completed and claimed at once. That claim calls back
			// into SetNextMission, and m_PreviousMissionID keeps the same mission from being
			// chosen again.
			SaveCurrentMission(true, true); 
		}
		else if (null != m_CurrentMission && null != m_CurrentMission.Option && 
			!m_CurrentMission.Data.Completed && ReconcileActiveMission(m_CurrentMission))
		{
			m_AutoOpenNext = true;		
			SaveCurrentMission(true);
		}
		else
		{
			m_AutoOpenNext = autoOpen;
			// The MissionAvailable broadcast makes the component refresh its icons, opening the
			// dialog when autoOpen was requested.
			Messenger.BroadcastToAllListeners(MsgKeys.MissionAvailable);
		}
	}
	
	static bool IsMissionPlayable(Mission mission)
	{
		if (null == mission)
			return false;
		
		// The mission that was just finished or bought out cannot be picked next.
		if (mission.Option.OptionID == m_PreviousMissionID)
			return false;
		
		if (mission.LevelReq > m_UserInfo.Lvl)
			return false;
					
		// An OptionReq of 0 means there is no option requirement.
		if (mission.OptionReq > 0 && 
			!QuavaVoAPIUtilities.GetHasOption(mission.OptionReq))
			return false;
		
		if (QuavaVoAPIUtilities.GetHasOption(mission.Option.OptionID) && 
			!mission.Option.IsRepeatable )
			return false;
		
		return true;
	}
	
	static void SaveCurrentMission(bool completed, bool claim = false)
	{
		if (null != m_CurrentMission)
		{
			// Completion forces Progress to Total. A claim replaces the data with a fresh
			// MissionData, so a repeatable mission restarts at zero.
			m_CurrentMission.Data.Completed = completed;

			if (completed)
			{
				m_CurrentMission.Data.Progress = m_CurrentMission.Total;
			}
			
			if (claim)
			{
				m_CurrentMission.Data = new MissionData();
			}
			
			int complete = 0;
			// s_ProgressCompleted is sent only on a claim; otherwise 0 is sent.
			float fullComplete = claim ? UserOption.s_ProgressCompleted : 0;
			
			string serialData = JsonWrapper.Serialize<MissionData>(m_CurrentMission.Data);
		
			Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", 
			    ref m_CurrentMission.Option.OptionID, ref complete, ref fullComplete, ref serialData);
		
			Messenger.BroadcastToAllListeners("EndAPI:SaveUserOptions");
			
			if (claim)
			{
				Messenger<int>.BroadcastToAllListeners(MsgKeys.MissionComplete, ref m_CurrentMission.Option.OptionID);
			}
			else
			{
				Messenger<int>.BroadcastToAllListeners(MsgKeys.MissionUpdate, ref m_CurrentMission.Option.OptionID);
			}
			
			if (completed)
			{
				MetricsAPI.LogClientEvent("Mission:Complete:" + m_CurrentMission.Option.MetricKey);
			}
			else if (claim)
			{
				MetricsAPI.LogClientEvent("Mission:Claimed:" + m_CurrentMission.Option.MetricKey);
			}
		}
		
		// A claim records the mission's id and OpenOnClaim menu, then selects the next mission
		// with auto-open. With no current mission, a new selection is tried.
		if (null == m_CurrentMission || claim)
		{
			if (null != m_CurrentMission)
			{
				m_PreviousMissionID = m_CurrentMission.Option.OptionID;
				m_OpenNextMenu = m_CurrentMission.OpenOnClaim;
			}
			
			SetNextMission(claim);
		}
	}
	
	static void ParseRequirements(Mission mission)
	{		
		if (!mission.Option.HasExtra("req"))
			return;
		
		// The "req" extra is a comma list of key@value pairs: "oid@12,rank@5" sets OptionReq 12
		// and LevelReq 5. Unknown keys and pairs without "@" are ignored, and a non-numeric value
		// sets 0, which disables that requirement.
		string[] reqSets = mission.Option.GetExtra("req").Split(',');
		
		for (int i = 0, n = reqSets.Length; i < n; ++i)
		{
			string[] reqSet = reqSets[i].Split('@');
			
			if (reqSet.Length < 2)
				continue;
			
			if (reqSet[0] == "oid")
				int.TryParse(reqSet[1], out mission.OptionReq);
			else if (reqSet[0] == "rank")
				int.TryParse(reqSet[1], out mission.LevelReq);
		}
	}
	
	static void ParseMission(Mission mission)
	{	
		if (!mission.Option.HasExtra("mission"))
			return;
		
		try
		{
		// The "mission" extra has the form "type*rule@total": "kill*player@10" gives KILL,
		// OpponentType Player and Total 10. Without "*", no field is set.
		string[] missionSets = mission.Option.GetExtra("mission").Split('*');
		
		if (missionSets.Length < 2)
			return;
		
		mission.Type = (MissionType)Enum.Parse(typeof(MissionType), missionSets[0], true);
		mission.PvpOnly = mission.Option.HasExtra("pvp");
		mission.OfflineOnly = mission.Option.HasExtra("offline");
		mission.AutoOpen = mission.Option.HasExtra("autoOpen");
		
		if (mission.Option.HasExtra("openonclaim"))
		{
			mission.OpenOnClaim = (MainMenuManager.Menu)Enum.Parse(typeof(MainMenuManager.Menu), 
				mission.Option.GetExtra("openonclaim"), true);
		}
		
		string[] missionRule = missionSets[1].Split('@');
		
		// Without "@total", Total stays 1. A non-numeric total sets it to 0.
		if (missionRule.Length > 1)
			int.TryParse(missionRule[1], out mission.Total);
		
		switch(mission.Type)
		{
		case MissionType.ADVENTURE:
		case MissionType.COLLECT:
		case MissionType.PURCHASE:
		case MissionType.ACHIEVE:
			mission.MatchValue = missionRule[0].ToLower();
			break;
			
		case MissionType.MENU:
			mission.Menu = (MainMenuManager.Menu)Enum.Parse(typeof(MainMenuManager.Menu), missionRule[0], true);
			break;
			
		case MissionType.KILL:			
			mission.OpponentType = (Stats.OpponentType)Enum.Parse(typeof(Stats.OpponentType), missionRule[0], true);
			break;
			
		case MissionType.KILLWITH:
			mission.OriginatorType = (Projectile.OriginatorType)Enum.Parse(typeof(Projectile.OriginatorType), missionRule[0], true);
			break;

		case MissionType.PLAY:
		case MissionType.WIN:
			mission.GMode = (GameMode.GameModeEnum)Enum.Parse(typeof(GameMode.GameModeEnum), missionRule[0], true);
			break;	
		}
		}
		catch
		{
		}
	}
	
	static bool ReconcileActiveMission(Mission mission)
	{
		bool removeMission = false;
		
		// Only missions with the "reconcile" extra are checked. A true result means the goal is
		// already met outside mission tracking.
		if (null == mission || null == mission.Option || !mission.Option.HasExtra("reconcile"))
			return removeMission;
		
		if (mission.Type == MissionType.PURCHASE)
		{
			int purchaseID = -1;
			
			if (int.TryParse(mission.MatchValue, out purchaseID))
			{
				// A numeric MatchValue counts as met when at least one of that option is owned. A
				// type name counts as met when any option of that type has user values.
				if (QuavaVoAPIUtilities.GetOptionCount(purchaseID) > 0)
					removeMission = true;
			}
			else
			{
				Dictionary<int, Option> optionDic = null; 
	            Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", 
					ref mission.MatchValue, ref optionDic);
				
				if (null != optionDic)
				{
					foreach (Option option in optionDic.Values)
					{
						if (null != option && null != option.UserValues && option.UserValues.Count > 0)
						{	
							removeMission = true;
							break;
						}
					}
				}
			}
		}
		else if (mission.Type == MissionType.ADVENTURE)
		{
			// Adventure counts as met when the "act-stage" stage already has recorded progress.
			string[] matchParts = mission.MatchValue.Split('-');
			
			int act, sid;
			
			if (matchParts.Length > 1 
				&& int.TryParse(matchParts[0], out act) 
				&& int.TryParse(matchParts[1], out sid))
			{
				Option o = QuavaVoAPIUtilities.GetStageOption(act, sid);
				UserOption uo = (null == o) ? null : o.GetSiblingValues(o.OptionID);
				
				if (null != uo && !string.IsNullOrEmpty(uo.Data))
				{
					StageProgress progress = uo.DeserializeData<StageProgress>();
					
					if (null != progress && progress.TotalCount() > 0)
						removeMission = true;
				}
			}
		}
		else
		{
			int achieveOID;
			
			// An achievement counts as met when the owned count of that option reaches Total.
			if (mission.Type == MissionType.ACHIEVE
				&& int.TryParse(mission.MatchValue, out achieveOID) 
				&& QuavaVoAPIUtilities.GetOptionCount(achieveOID) >= mission.Total)
			{
				removeMission = true;
			}
		}
				
		return removeMission;
	}
	#endregion
}
