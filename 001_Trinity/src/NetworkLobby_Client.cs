/*
 * Runs the client side of the game lobby: it connects to the lobby server, logs in once the
 * server's version check matches, and mirrors the room, pre-room, queue and party state that the
 * server pushes through [RPC] methods into m_PlayerInfoList and a set of flags. User interface
 * code never calls it directly. Requests arrive as Messenger messages registered in OnEnable, are
 * turned into RPCs to the lobby, and results go back out as Messenger broadcasts. In offline mode
 * the same outgoing helpers call the incoming RPC handlers directly, so single player, tutorial
 * and adventure play reuse the online bookkeeping before BeginOfflineMatch adds bots and loads a
 * scene. Most outgoing requests are sent only after ClientLogin has gone out (m_SentLogin) and
 * while the connection is up; m_OurID, m_OurTeam and the room flags are shared by nearly every
 * handler.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using QuavaVo.Localization;

/// <summary>
/// Derives from NetworkLobbyPeer, which supplies the connection calls used here (ConnectAsClient,
/// RPCtoLobby, Disconnect, IsConnected, IsConnecting), the retry counters and m_Settings.
/// </summary>
public class NetworkLobby_Client : NetworkLobbyPeer
{
	/// <summary>
	/// One lobby participant as this client knows it. A value of -1 in a selection field means
	/// nothing is chosen yet. Entries are keyed by player ID in m_PlayerInfoList, except pre-room
	/// entries from ATPR, which are keyed by the uid argument.
	/// </summary>
	public class PlayerInfo
	{
		public int ID = -1;
		public long Uid = -1;
		public string Username = "<Unknown>";
		public bool Ready;
		public int SelectedShip = -1;
		public int SelectedShipSkin = -1;
		public int SelectedWeapon = -1;
		public int SelectedWeaponSkin = -1;
		public int SelectedAvatar = -1;
		public int SelectedAvatarSkin = -1;
		/// <summary>
		/// Two slots each by default. SetOfflineOp and SetOfflineBoost write by slot index, so with
		/// these defaults only slots 0 and 1 exist; AddPlayer and the Select handlers replace the
		/// whole array with the one they receive.
		/// </summary>
		public int[] Ops = new int[] { -1, -1 };
		public int[] Boosts = new int[] { -1, -1 };
		public int Team = -1;
		/// <summary>
		/// 0 for the local player and anyone on m_OurTeam, 1 otherwise (see AddPlayer); party
		/// members get 0 in AddPlayerToTeam. CalculatePartySize counts the entries holding 0.
		/// </summary>
		public int TeamRelative = -1;
		public bool IsLocalPlayer = false;
		public int ShipMasteryLevel = 0;
		public int WeaponMasteryLevel = 0;
		public int ShipTier = 0;
		
		public bool IsPartyLeader = false;
	}
	
	/// <summary>
	/// Checked in Awake to decide whether menu-level globals are reset, and sent to the server as
	/// part of ClientLogin.
	/// </summary>
	public NetworkLobbyBase.PlayerState m_currentState = NetworkLobbyBase.PlayerState.InMenu;
	public SpriteText m_loadingPercentText;	//Text to update with the progress of the loading
	public GameObject m_loadingPercentObject;
	
	public BasicEffect m_MatchReadyFX;
	/// <summary>
	/// Indexed by team number in BeginOfflineMatch while a tutorial is active, so index 0 serves
	/// team 0 and index 1 serves team 1; a null slot falls back to m_AIDefinitions.
	/// </summary>
	public AIPlayerDefinitions[] m_AIDefinitionsAdvTutorial = new AIPlayerDefinitions[2];
	
	public AIPlayerDefinitions m_AIDefinitions;
	public ForgeDefinition m_ForgeDefinition;
	
	/// <summary>
	/// Replaced by OnMapSelected. BeginOfflineMatch uses this name as the scene to load and picks
	/// 3-a-side instead of 5-a-side when it contains "mobile" or "3v3", case-insensitively.
	/// </summary>
	public string m_SinglePlayerZoneName = "Zone-MOBA";
	
	/// <summary>
	/// Set to the same dictionary instance as m_PlayerInfoList when an offline match starts, not a
	/// copy, and reset to null by ClearLocalPlayerSettings.
	/// </summary>
	public static Dictionary<int, PlayerInfo> sm_OfflinePlayerList = null;
	
	/// <summary>
	/// In a room it holds the room's players, in a party it holds the party members, and offline it
	/// holds the local player at ID 0 and bots at negative IDs.
	/// </summary>
	protected Dictionary<int, PlayerInfo> m_PlayerInfoList = new Dictionary<int, PlayerInfo>();
	protected bool m_InRoom = false;
	protected bool m_InPreRoom = false;
	/// <summary>
	/// -1 while outside a room (RoomChange resets it), 0 for offline play, otherwise the ID handed
	/// out by EnterRoom, LocalPlayer or PartyCreate.
	/// </summary>
	protected int m_OurID = -1;
	/// <summary>
	/// Learned from the local player's AddPlayer call. All Send*Update broadcasts and the
	/// OnGet*Selection queries compare against it, so teammates are only reported once it is known.
	/// </summary>
	protected int m_OurTeam = -1;
	protected bool m_InQueue = false;
	protected bool m_InParty = false;
	/// <summary>
	/// Ships are kept as a list while weapons and avatars are sets. OnGetFreeShipList copies the
	/// list into a new set, whereas the weapon and avatar handlers hand out these very sets.
	/// </summary>
	protected List<int> m_AvailableShips = new List<int>();
	protected HashSet<int> m_AvailableWeapons = new HashSet<int>();
	protected HashSet<int> m_AvailableAvatars = new HashSet<int>();
	
	/// <summary>
	/// The party invitation waiting for a yes or no; -1 means none. PartyRequest uses the stored
	/// inviter name to decide whether a new invitation supersedes an older one.
	/// </summary>
	protected int m_CurrentPartyInviteID = -1;
	protected string m_CurrentPartyInvitePlayerName = string.Empty;
	protected int m_CurrentPartyLeaderID = -1;
	
	/// <summary>
	/// Set once ClientLogin has been sent and cleared on every disconnect. It gates most outgoing
	/// requests and makes GetIsConnectedToLobby report false before login.
	/// </summary>
	protected bool m_SentLogin = false;
	/// <summary>
	/// Set before the client deliberately disconnects (version mismatch, login error, ban,
	/// duplicate login). While set, OnLobbyDisconnected shows no error and does not auto-reconnect;
	/// OnLobbyConnected clears it.
	/// </summary>
	protected bool m_ExpectDisconnect = false;
	/// <summary>
	/// Stored on every tech selection, online or offline, because BeginOfflineMatch applies it to
	/// the offline player node.
	/// </summary>
	protected string m_TechSelection;
	
	protected float m_CurrentWaitTime = 0.0f;
	protected NetworkLobbyBase.MatchTypes m_CurrentQueueType;
	
	/// <summary>
	/// Toggled by the preselect buttons. OnRequestJoinQueue reads both flags to decide which
	/// favourite options to send, using -1 for any that is off.
	/// </summary>
	protected bool m_IsPreselectingWeapon = false;
	protected bool m_IsPreselectingDragon = false;
	
	protected bool m_TutorialIsBasic = false;
	
	/// <summary>
	/// Delay in seconds between the offline ready press and BeginOfflineMatch. At zero no
	/// imminent-launch timer is broadcast.
	/// </summary>
	protected float m_OfflineImminentTimer = 0.0f;
	
	/// <summary>
	/// A snapshot of the last server countdown. OnGetLobbyCountdownTimerStatus extrapolates from
	/// the remaining time and the Time.time at which it arrived, so no per-frame update is needed.
	/// </summary>
	protected bool m_RoomTimerActive = false;
	protected bool m_RoomTimerImminentLaunch = false;
	protected float m_RoomTimerRemainingAtLastUpdate = 0.0f;
	protected float m_RoomTimerLastUpdate = 0.0f;
	
	/// <summary>
	/// Name of the panel shown to party members who are not the leader. PartyCreate opens it and
	/// QueueChange dismisses it by this name when the party enters a queue.
	/// </summary>
	protected string m_JoinedPartyMessageBox = "Panel - In Party";
	
	protected NetworkLobbyBase.MatchTypes m_LobbyQueueType;
	
	/// <summary>
	/// Last invite time in UTC per invitee account, used for the ten-second throttle in
	/// OnRequestInviteToParty. Entries are overwritten, never removed.
	/// </summary>
	protected Dictionary<long, DateTime> m_TeamRequests = new Dictionary<long, DateTime>();
	
	/// <summary>
	/// Accounts whose chat lines SendChat drops; OnIgnorePlayerChat adds to it.
	/// </summary>
	protected HashSet<long> m_IgnoredPlayers = new HashSet<long>();
	
	/// <summary>
	/// Ship index last drawn by GetRandomShipIndex, or -1 if none yet. OnMapSelected reuses it, so
	/// later random-ship maps keep the same draw until a reroll changes it.
	/// </summary>
	protected int m_CurrentSinglePlayerARAMOptionIndex = -1;
	
	/// <summary>
	/// Last maintenance text broadcast; MaintStatusUpdt compares against it so that only changes
	/// are re-broadcast.
	/// </summary>
	protected string m_MaintenanceMessage = string.Empty;
	
	#region Unity Lifecycle
	/// <summary>
	/// Menu-level globals (time scale, tutorial mode, adventure map names) are reset only when the
	/// component wakes in the menu or forge state. The local player node's levels and the uLink log
	/// level are reset in every state.
	/// </summary>
	protected override void Awake()
    {
        base.Awake();

        if (m_currentState == NetworkLobbyBase.PlayerState.InMenu || m_currentState == NetworkLobbyBase.PlayerState.InForge)
        {
	        Time.timeScale = 1.0f;
	        
	        // Tutorial
	        m_TutorialIsBasic = false;
	        TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
	        
	        // Adventure
	        GlobalSettings.sAdventureMapName = string.Empty;
	        GlobalSettings.sSubMapName = string.Empty;
	        GlobalSettings.sAdventureRequiredOptions = null;
        }
        
        // Runs even outside the menu states, so every Awake starts the offline player node at
        // level 1 with empty metric totals.
        ResetLocalPlayerLevels();

        // Restricts uLink logging to warnings and above for all categories.
        uLink.NetworkLog.SetLevel(uLink.NetworkLogFlags.All, uLink.NetworkLogLevel.Warning);
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	/// <summary>
	/// Every listener is registered on this.gameObject with a delegate, and OnDisable removes
	/// exactly the same pairs. A handler added here must also be removed there, or it stays
	/// attached after the component is disabled.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		
		Messenger<NetworkLobbyBase.MatchTypes>.AddListener(this.gameObject, MsgKeys.RequestJoinQueue, this.OnRequestJoinQueue);
		Messenger<NetworkLobbyBase.MatchTypes>.AddListener(this.gameObject, MsgKeys.RequestJoinPreRoom, this.OnRequestJoinPreRoom);
		Messenger.AddListener(this.gameObject, MsgKeys.RequestLeavePreRoom, this.OnRequestLeavePreRoom);
		
		// Keys whose names start with Get are queries: the handler writes its answer into the ref
		// argument, which the sender reads back after the broadcast.
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.GetIsInPreRoom, this.OnGetIsInPreRoom);
		
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetLobbyShipType, this.OnSetLobbyShipType);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetLobbyShipSkin, this.OnSetLobbyShipSkin);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetLobbyWeaponType, this.OnSetLobbyWeaponType);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetLobbyWeaponSkin, this.OnSetLobbyWeaponSkin);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetLobbyAvatarType, this.OnSetLobbyAvatarType);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetLobbyAvatarSkin, this.OnSetLobbyAvatarSkin);
		
		Messenger<int>.AddListener(this.gameObject, MsgKeys.GetLobbyShipType, this.OnGetLobbyShipType);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.GetLobbyWeaponType, this.OnGetLobbyWeaponType);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.GetLobbyAvatarType, this.OnGetLobbyAvatarType);
		
		Messenger<int, int>.AddListener(this.gameObject, MsgKeys.SetUserOpType, this.OnSetUserOpType);
		Messenger<int, int>.AddListener(this.gameObject, MsgKeys.SetUserBoostType, this.OnSetUserBoostType);
		Messenger<string>.AddListener(this.gameObject, MsgKeys.SetUserTech, this.OnSetUserTech);
		
		Messenger<int, bool, bool>.AddListener(this.gameObject, MsgKeys.GetShipSelection, this.OnGetShipSelection);
		Messenger<int, bool, bool>.AddListener(this.gameObject, MsgKeys.GetWeaponSelection, this.OnGetWeaponSelection);
		Messenger<int, bool, bool>.AddListener(this.gameObject, MsgKeys.GetAvatarSelection, this.OnGetAvatarSelection);
		
		Messenger.AddListener(this.gameObject, MsgKeys.RequestDisconnectFromLobby, this.OnRequestDisconnectFromLobby);
		
		Messenger<string>.AddListener(this.gameObject, MsgKeys.ChatInputEntered, this.OnChatInputEntered);
		
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetReadyForMatch, this.OnSetReadyForMatch);
		
		Messenger<HashSet<int>>.AddListener(this.gameObject, MsgKeys.GetFreeShipList, this.OnGetFreeShipList);
		Messenger<HashSet<int>>.AddListener(this.gameObject, MsgKeys.GetFreeWeaponList, this.OnGetFreeWeaponList);
		Messenger<HashSet<int>>.AddListener(this.gameObject, MsgKeys.GetFreeAvatarList, this.OnGetFreeAvatarList);
		
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(this.gameObject, MsgKeys.EndAPI_PurchaseResponse, this.OnMadePurchase);
		
		Messenger<QuavaVoAPIModels.CombineTierResponse, long, int, int>.AddListener(this.gameObject, MsgKeys.EndAPI_CombineTierResponse, this.OnCombineTierResponse);
		
		Messenger.AddListener(this.gameObject, MsgKeys.RequestJoinOfflineQueue, this.OnRequestJoinOfflineQueue);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SinglePlayerMapSelected, this.OnMapSelected);
		
		Messenger<long>.AddListener(this.gameObject, MsgKeys.RequestInviteToParty, this.OnRequestInviteToParty);
		Messenger.AddListener(this.gameObject, MsgKeys.RequestLeaveParty, this.OnRequestLeaveParty);
		
		Messenger<long>.AddListener(this.gameObject, MsgKeys.RequestLobbyPlayerStatus, this.OnRequestLobbyPlayerStatus);
		// The same handler name is registered under two keys; the overload is chosen by parameter
		// type, a long account ID or a string platform user ID.
		Messenger<string>.AddListener(this.gameObject, MsgKeys.RequestLobbyPlayerStatusByPlatformID, this.OnRequestLobbyPlayerStatus);
		
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.GetIsInLobby, this.OnGetIsInLobby);
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.GetIsInQueue, this.OnGetIsInQueue);
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.GetIsInParty, this.OnGetIsInParty);
		Messenger<long, bool>.AddListener(this.gameObject, MsgKeys.GetIsPlayerInParty, this.OnGetIsPlayerInParty);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.GetPartySize, this.OnGetPartySize);
		Messenger<GameObject>.AddListener(this.gameObject, MsgKeys.RequestPartyInfo, this.OnRequestPartyInfo);
		
		Messenger.AddListener(this.gameObject, MsgKeys.LoadTutorial, this.OnLoadTutorial);
		
		Messenger<NetworkLobbyBase.MatchTypes>.AddListener(this.gameObject, MsgKeys.GetCurrentQueueType, this.OnGetCurrentQueueType);
		
		Messenger<string>.AddListener(this.gameObject, MsgKeys.EndAPI_SetUserHandle, this.OnNameChanged);
		
		Messenger.AddListener(this.gameObject, MsgKeys.JavascriptRequestedRefresh, this.OnJavascriptRequestedRefresh);
		
		Messenger.AddListener(this.gameObject, MsgKeys.SendLobbyPurchaseNotification, this.OnSendLobbyPurchaseNotification);
		
		Messenger<long>.AddListener(this.gameObject, MsgKeys.OnBannedPlayer, this.OnBanPlayer);
		Messenger<long>.AddListener(this.gameObject, MsgKeys.KickPlayer, this.OnKickPlayer);
		
		Messenger.AddListener(this.gameObject, MsgKeys.BeginOfflineMatchImmediate, this.OnBeginOfflineMatchImmediate);
		
		Messenger<bool, bool, float>.AddListener(this.gameObject, MsgKeys.GetLobbyCountdownTimerStatus, this.OnGetLobbyCountdownTimerStatus);
		
		Messenger.AddListener(this.gameObject, MsgKeys.ARAMRerollToServer, this.OnARAMRerollToServer);
		Messenger<int, int>.AddListener(this.gameObject, MsgKeys.ARAMRerollSinglePlayer, this.OnARAMRerollToSinglePlayer);
		
		Messenger.AddListener(this.gameObject, MsgKeys.MapPrefsChanged, this.OnMapPrefsChanged);
		Messenger.AddListener(this.gameObject, MsgKeys.OnPressedWeaponPreselect, this.OnPressedWeaponPreselect);
		Messenger.AddListener(this.gameObject, MsgKeys.OnPressedDragonPreselect, this.OnPressedDragonPreselect);
		
		Messenger<int>.AddListener(this.gameObject, MsgKeys.RequestCurrentForgeLoadout, this.OnRequestCurrentForgeLoadout);
		Messenger<int, string>.AddListener(this.gameObject, MsgKeys.RequestUpgradeForgeElement, this.OnRequestUpgradeForgeElement);
		Messenger<int, string>.AddListener(this.gameObject, MsgKeys.RequestFinishForgeElement, this.OnRequestFinishForgeElement);
		Messenger<int>.AddListener(this.gameObject, MsgKeys.RequestForgeCombine, this.OnRequestForgeCombine);
		
		Messenger<int, int>.AddListener(this.gameObject, MsgKeys.EndAPI_FavoriteOptionChanged, this.OnFavoriteOptionChanged);

		Messenger<long>.AddListener(this.gameObject, MsgKeys.IgnorePlayer, this.OnIgnorePlayerChat);
	}
	
	/// <summary>
	/// Mirrors OnEnable key for key. The order of removal does not matter, but the delegate must be
	/// the same method for the removal to match.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		
		Messenger<NetworkLobbyBase.MatchTypes>.RemoveListener(this.gameObject, MsgKeys.RequestJoinQueue, this.OnRequestJoinQueue);
		Messenger<NetworkLobbyBase.MatchTypes>.RemoveListener(this.gameObject, MsgKeys.RequestJoinPreRoom, this.OnRequestJoinPreRoom);
		Messenger.RemoveListener(this.gameObject, MsgKeys.RequestLeavePreRoom, this.OnRequestLeavePreRoom);
		
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.GetIsInPreRoom, this.OnGetIsInPreRoom);
		
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetLobbyShipType, this.OnSetLobbyShipType);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetLobbyShipSkin, this.OnSetLobbyShipSkin);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetLobbyWeaponType, this.OnSetLobbyWeaponType);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetLobbyWeaponSkin, this.OnSetLobbyWeaponSkin);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetLobbyAvatarType, this.OnSetLobbyAvatarType);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetLobbyAvatarSkin, this.OnSetLobbyAvatarSkin);
		
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetLobbyShipType, this.OnGetLobbyShipType);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetLobbyWeaponType, this.OnGetLobbyWeaponType);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetLobbyAvatarType, this.OnGetLobbyAvatarType);
		
		Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.SetUserOpType, this.OnSetUserOpType);
		Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.SetUserBoostType, this.OnSetUserBoostType);
		Messenger<string>.RemoveListener(this.gameObject, MsgKeys.SetUserTech, this.OnSetUserTech);
		
		Messenger<int, bool, bool>.RemoveListener(this.gameObject, MsgKeys.GetShipSelection, this.OnGetShipSelection);
		Messenger<int, bool, bool>.RemoveListener(this.gameObject, MsgKeys.GetWeaponSelection, this.OnGetWeaponSelection);
		Messenger<int, bool, bool>.RemoveListener(this.gameObject, MsgKeys.GetAvatarSelection, this.OnGetAvatarSelection);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.RequestDisconnectFromLobby, this.OnRequestDisconnectFromLobby);
		
		Messenger<string>.RemoveListener(this.gameObject, MsgKeys.ChatInputEntered, this.OnChatInputEntered);
		
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetReadyForMatch, this.OnSetReadyForMatch);
		
		Messenger<HashSet<int>>.RemoveListener(this.gameObject, MsgKeys.GetFreeShipList, this.OnGetFreeShipList);
		Messenger<HashSet<int>>.RemoveListener(this.gameObject, MsgKeys.GetFreeWeaponList, this.OnGetFreeWeaponList);
		Messenger<HashSet<int>>.RemoveListener(this.gameObject, MsgKeys.GetFreeAvatarList, this.OnGetFreeAvatarList);
		
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(this.gameObject, MsgKeys.EndAPI_PurchaseResponse, this.OnMadePurchase);
		
		Messenger<QuavaVoAPIModels.CombineTierResponse, long, int, int>.RemoveListener(this.gameObject, MsgKeys.EndAPI_CombineTierResponse, this.OnCombineTierResponse);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.RequestJoinOfflineQueue, this.OnRequestJoinOfflineQueue);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SinglePlayerMapSelected, this.OnMapSelected);
		
		Messenger<long>.RemoveListener(this.gameObject, MsgKeys.RequestInviteToParty, this.OnRequestInviteToParty);
		Messenger.RemoveListener(this.gameObject, MsgKeys.RequestLeaveParty, this.OnRequestLeaveParty);
		
		Messenger<long>.RemoveListener(this.gameObject, MsgKeys.RequestLobbyPlayerStatus, this.OnRequestLobbyPlayerStatus);
		Messenger<string>.RemoveListener(this.gameObject, MsgKeys.RequestLobbyPlayerStatusByPlatformID, this.OnRequestLobbyPlayerStatus);
		
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.GetIsInLobby, this.OnGetIsInLobby);
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.GetIsInQueue, this.OnGetIsInQueue);
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.GetIsInParty, this.OnGetIsInParty);
		Messenger<long, bool>.RemoveListener(this.gameObject, MsgKeys.GetIsPlayerInParty, this.OnGetIsPlayerInParty);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetPartySize, this.OnGetPartySize);
		Messenger<GameObject>.RemoveListener(this.gameObject, MsgKeys.RequestPartyInfo, this.OnRequestPartyInfo);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.LoadTutorial, this.OnLoadTutorial);
		
		Messenger<NetworkLobbyBase.MatchTypes>.RemoveListener(this.gameObject, MsgKeys.GetCurrentQueueType, this.OnGetCurrentQueueType);
		
		Messenger<string>.RemoveListener(this.gameObject, MsgKeys.EndAPI_SetUserHandle, this.OnNameChanged);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.JavascriptRequestedRefresh, this.OnJavascriptRequestedRefresh);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.SendLobbyPurchaseNotification, this.OnSendLobbyPurchaseNotification);
		
		Messenger<long>.RemoveListener(this.gameObject, MsgKeys.OnBannedPlayer, this.OnBanPlayer);
		Messenger<long>.RemoveListener(this.gameObject, MsgKeys.KickPlayer, this.OnKickPlayer);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.BeginOfflineMatchImmediate, this.OnBeginOfflineMatchImmediate);
		
		Messenger<bool, bool, float>.RemoveListener(this.gameObject, MsgKeys.GetLobbyCountdownTimerStatus, this.OnGetLobbyCountdownTimerStatus);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.ARAMRerollToServer, this.OnARAMRerollToServer);
		Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.ARAMRerollSinglePlayer, this.OnARAMRerollToSinglePlayer);
		
		Messenger.RemoveListener(this.gameObject, MsgKeys.MapPrefsChanged, this.OnMapPrefsChanged);
		
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.RequestCurrentForgeLoadout, this.OnRequestCurrentForgeLoadout);
		Messenger<int, string>.RemoveListener(this.gameObject, MsgKeys.RequestUpgradeForgeElement, this.OnRequestUpgradeForgeElement);
		Messenger<int, string>.RemoveListener(this.gameObject, MsgKeys.RequestFinishForgeElement, this.OnRequestFinishForgeElement);
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.RequestForgeCombine, this.OnRequestForgeCombine);
		
		Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.EndAPI_FavoriteOptionChanged, this.OnFavoriteOptionChanged);
		Messenger.RemoveListener(this.gameObject, MsgKeys.OnPressedWeaponPreselect, this.OnPressedWeaponPreselect);
		Messenger.RemoveListener(this.gameObject, MsgKeys.OnPressedDragonPreselect, this.OnPressedDragonPreselect);
		
		Messenger<long>.RemoveListener(this.gameObject, MsgKeys.IgnorePlayer, this.OnIgnorePlayerChat);
	}
	#endregion
	
	#region Lifecycle
	/// <summary>
	/// First asks listeners for the game record. Until one answers the record stays null, and the
	/// method reschedules itself by name every 0.01 s and returns false. Renaming the method would
	/// break this Invoke as well as the reconnect paths that call it.
	/// </summary>
	protected override bool ConnectToLobby()
	{
		QuavaVoAPIModels.GameRecord game = null;
		Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners(MsgKeys.EndAPI_GetGameInfo, ref game);
		if (game == null)
		{
			//try again after things are loaded
			Invoke("ConnectToLobby", 0.01f);
			return false;
		}
		
		// The base class may refuse, for example when already connecting, in which case nothing
		// below runs.
		if (!base.ConnectToLobby())
			return false;
		
		// Shows "Connecting to server..." after two seconds only if the attempt is still pending
		// (see DelayConnectingMessage).
		Invoke("DelayConnectingMessage",2f);
		
		// The page can supply the server address; otherwise the configured default is used. The
		// result may carry a port after a colon.
		string ip = JavaScriptCommunicator.GetServerIP();
		if (string.IsNullOrEmpty(ip))
		{
			ip = m_Settings.m_DefaultLobbyServerIP;
		}
		
		int port = m_Settings.m_DefaultLobbyPort;
		// For "host:7100", ip becomes "host" and port 7100. If the part after the colon is not a
		// number, int.TryParse leaves port at 0. Text after a second colon is ignored.
		if(ip.Contains(":"))
		{
			string[] ipAndPort = ip.Split(new char[] {':'});
			ip = ipAndPort[0];
			int.TryParse(ipAndPort[1], out port);
		}

		return ConnectAsClient(ip, port);
	}
	
	/// <summary>
	/// The socket being connected is not enough: the client counts as connected only after
	/// ClientLogin has been sent in VersionCheck.
	/// </summary>
	protected override bool GetIsConnectedToLobby()
	{
		return base.GetIsConnectedToLobby() && m_SentLogin;
	}
	
	/// <summary>
	/// Called two seconds after a connect attempt starts. It also broadcasts -1 for every lobby
	/// population count, so displays show unknown values while connecting.
	/// </summary>
	private void DelayConnectingMessage()
	{
		if(IsConnecting())
		{
			string status = "Connecting to server...";
			Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref status);

			UpdatedNumUsersInLobby(-1, -1, -1, -1, -1);
		}
	}
	
	/// <summary>
	/// Connects only when neither connected nor connecting, so extra calls cannot start a second
	/// attempt.
	/// </summary>
	private void DelayReconnectAttempt()
	{
		if (!IsConnected() && !IsConnecting())
			ConnectToLobby();
	}
	
	/// <summary>
	/// Clearing m_ExpectDisconnect here means a later drop is treated as unexpected again. The
	/// empty status string clears any error text shown while offline.
	/// </summary>
	protected override void OnLobbyConnected()
	{
		base.OnLobbyConnected();
		
		m_ExpectDisconnect = false;
		
		Messenger.BroadcastToAllListeners(MsgKeys.ConnectedToLobby);
		
		//Clear out any error messages
		string nullError = string.Empty;
		Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref nullError);
	}
	
	/// <summary>
	/// wasInRoom is captured first because RoomChange(false) clears m_InRoom. In offline mode the
	/// room state is left alone, so single-player play survives losing the lobby connection.
	/// </summary>
	protected override void OnLobbyDisconnected()
	{
		base.OnLobbyDisconnected();
		
		bool wasInRoom = m_InRoom;
		
		if (!OfflineManager.IsOfflineMode())	//Don't undo things if we are offline
		{
			RoomChange(false);
		}
		
		// Outside a room, QueueChange and PartyChange broadcast their changes. Inside a room the
		// flags are cleared directly without messages, because the room UI is what reacts to the
		// drop.
		if (!wasInRoom)
		{
			QueueChange(false);
			PartyChange(false);
		}
		else
		{
			m_InQueue = false;
			m_InParty = false;
		}
		
		m_SentLogin = false;
		
		Messenger.BroadcastToAllListeners(MsgKeys.DisconnectedFromLobby);
		
		// Only an unexpected drop shows errors and triggers auto-reconnect. The dialog appears
		// only when this disconnect took us out of a room; offline mode keeps m_InRoom true, so no
		// dialog appears there.
		if (m_ExpectDisconnect == false)
		{
			if (wasInRoom && m_InRoom == false)
			{
				DialogOK(LocalizationManager.Translate("Error_UnabletoconnecttotheLobbyServer"));	//Hit Unexpected Disconnect
			}
			
			string noConnectionError = LocalizationManager.Translate("Error_NoServerConnection");
			Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref noConnectionError);
			
			if (m_AutoConnect)
			{
				ConnectToLobby();
			}
		}
	}
	
	/// <summary>
	/// An incompatible version returns before the base class runs, so no retry is counted and the
	/// other error paths below are skipped; the dialog also needs localization to be ready.
	/// </summary>
	protected override void OnLobbyFailedToConnect(uLink.NetworkConnectionError error)
	{
		if (error == uLink.NetworkConnectionError.IncompatibleVersions)
		{
			Utilities.LogDateWarning("Lobby network version incompatible)");
			if (LocalizationManager.IsReady)
			{
				string errorText = LocalizationManager.Translate("Error_Gameisoutofdate");
				Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref errorText);
				DialogOK(errorText);
			}
			return;
		}
		
		base.OnLobbyFailedToConnect(error);
		
		string noConnectionError = LocalizationManager.Translate("Error_NoServerConnection");
		Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref noConnectionError);
		

		// A negative m_ConnectRetries never shows this dialog. Otherwise it appears once
		// m_RetryAttempts has passed the limit; for a limit of 3 that is on the fourth failed
		// attempt.
		if (m_ConnectRetries >= 0 && m_RetryAttempts > m_ConnectRetries)
		{
			Messenger.BroadcastToAllListeners(MsgKeys.DisconnectedFromLobby);
			DialogOK(LocalizationManager.Translate("Error_UnabletoconnecttotheLobbyServer"));
		}
	}


	/// <summary>
	/// Unity calls this on pause and resume; only resume (didPause false) schedules the connection
	/// check.
	/// </summary>
	public void OnApplicationPause(bool didPause)
	{
		// If application is resuming from a suspended state (from pause menu) then try to reconnect if the re-login was skipped
		if (didPause == false)
		{
            // Delayed this so that pause menu logic is allowed to run first.  If pause menu exits the game, delaying this code
            // should make sure this is skipped.

			this.Invoke("Delayed_CheckAndRetryConnection", 0.5f);
		}
	}

	/// <summary>
	/// m_RetryAttempts is reset so that CheckRetryConnect does not treat earlier failures as
	/// exhausting the retry budget.
	/// </summary>
	private void Delayed_CheckAndRetryConnection()
	{
		UnityEngine.Debug.Log("Application Unpaused, Checking Lobby Connection Status...");
		// If not connected, fire off a request to connect
		if (GetIsConnectedToLobby() == false)
		{
            UnityEngine.Debug.Log("Attempting lobby reconnect...");
		    m_RetryAttempts = 0;  // ensure connection retry logic will trigger a connection request
			CheckRetryConnect();
		}
	}

	/// <summary>
	/// Reuses the two-button box. buttonNames is "accept|OK", and with the default empty
	/// acceptButtonText it becomes "|OK", which leaves the first button without a label. acceptFunc
	/// is invoked by name on this component, and the fourth slot, which other calls here use for a
	/// cancel callback, is left empty.
	/// </summary>
	protected void DialogOK(string customMessage, string acceptFunc = "", string acceptButtonText = "")
	{
		MonoBehaviour caller = this;
		string messageBoxName = string.Empty;
		string messageBoxType = "MessageBox_YesNo";
		string buttonNames = acceptButtonText + "|" + LocalizationManager.Translate("UImainmenuassets_OK");

		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners(MsgKeys.MessageBoxCustom, ref messageBoxType, ref caller, ref acceptFunc, ref messageBoxName, ref customMessage, ref buttonNames);
	}
	
	/// <summary>
	/// Maps the ship index to its option ID through a listener; if none answers, the ID stays -1
	/// and that is what GetHighestTier receives.
	/// </summary>
	private int CalculateShipTier(int shipIndex)
	{
		int shipID = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref shipIndex, ref shipID);
		
		return QuavaVoAPIUtilities.GetHighestTier(shipID);
	}
	
	/// <summary>
	/// Named as the accept callback in VersionCheck's out-of-date dialog, so it is reached by
	/// string and has no direct callers.
	/// </summary>
	private void GetUpdatedClient()
	{
		JavaScriptCommunicator.GetUpdatedClient();
	}
	#endregion
	
	#region RPC from Lobby
	/// <summary>
	/// The server opens with its lobby version. A mismatch marks the disconnect as expected, drops
	/// the connection and shows a platform-specific message. Mobile offers an update button, the
	/// standalone client offers only OK because action stays empty, and other platforms offer a
	/// reload. A match sends ClientLogin with the account and metrics IDs, session ID, platform and
	/// current state.
	/// </summary>
	[RPC]
	private void VersionCheck(string LobbyVersion)
	{
		Utilities.LogDate("Received Version Check from Lobby (" + LobbyVersion + ")");
		if (LobbyVersion != m_Settings.m_LobbyVersion)
		{
			Utilities.LogDateWarning("Lobby version mismatch (ours: " + m_Settings.m_LobbyVersion + ") (theirs: " + LobbyVersion + ")");
			
			m_ExpectDisconnect = true;
			Disconnect();
			if (LocalizationManager.IsReady)
			{
				string errorText = string.Empty;
				string actionText = string.Empty;
				string action = string.Empty;
				if(PlatformExtraInfo.IsMobile(true))
				{
					errorText = LocalizationManager.Translate("Error_GameisoutofdateMobile");
					actionText = LocalizationManager.Translate("UI_btn_Update");
					action = "GetUpdatedClient";
				}
				else if(PlatformExtraInfo.IsStandaloneClient())
				{
					errorText = LocalizationManager.Translate("Error_Gameisoutofdate");
				}
				else
				{
					errorText = LocalizationManager.Translate("Error_Gameisoutofdate");
					actionText = LocalizationManager.Translate("UI_btn_Reload");
					action = "GetUpdatedClient";
				}
				Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref errorText);
				DialogOK(errorText, action, actionText);
			}
			return;
		}
		
		long endAccountID = 0;
		string metricsUserID = string.Empty;
		string endUserID = string.Empty;
		Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref endAccountID, ref metricsUserID, ref endUserID);
		RPCtoLobby("ClientLogin", endAccountID, metricsUserID, MetricsAPI.s_SessionID, PlatformExtraInfo.GetPlatform(true), m_currentState);
		// From here on the m_SentLogin-gated requests throughout this class can be sent.
		m_SentLogin = true;
	}
	
	/// <summary>
	/// The disconnect is marked as expected, so no "no server connection" status or auto-reconnect
	/// follows; the dialog is the only feedback.
	/// </summary>
	[RPC]
	private void LoginError(NetworkLobbyBase.LoginErrors error)
	{
		Utilities.LogDate("Received Login Error from Lobby (" + error + ")");
		
		m_ExpectDisconnect = true;
		Disconnect();
		DialogOK(LocalizationManager.Translate("Error_Therewasanerrorloggingin"));
	}
	
	/// <summary>
	/// The connection stays open; only room and queue state are dropped, which sends the matching
	/// leave broadcasts.
	/// </summary>
	[RPC]
	private void InvalidSession()
	{
		Utilities.LogDate("Received Invalid Session ID Notification");
		
		DialogOK(LocalizationManager.Translate("Error_Thereisaproblemwithyoursession"));
		
		RoomChange(false);
		QueueChange(false);
	}
	
	/// <summary>
	/// loginMessage suppresses the dialog but the status line and the room and queue reset still
	/// happen. A null or empty server message falls back to a localized apology.
	/// </summary>
	[RPC]
	private void LobbyShutdown(string shutdownMessage,bool loginMessage)
	{
		Utilities.LogDate("Received Lobby Shutdown");
		
		if(!loginMessage)
		{
			if (shutdownMessage == null || shutdownMessage.Length == 0)
				DialogOK(LocalizationManager.Translate("Error_Weresorry"));
			else
				DialogOK(shutdownMessage);
		}
		
		string noConnectionError = LocalizationManager.Translate("Error_ServersAreBeingUpdated");
		Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref noConnectionError);
		
		RoomChange(false);
		QueueChange(false);
	}
	
	[RPC]
	private void LobbyShutdownCancel()
	{
		string nullError = string.Empty;
		Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref nullError);
	}
	
	/// <summary>
	/// The server places us in a match room. The player list is rebuilt from scratch and the free
	/// ship, weapon and avatar sets are replaced with new collections. m_OurTeam stays -1 until our
	/// own AddPlayer arrives.
	/// </summary>
	[RPC]
	private void EnterRoom(int YourID, int[] AvailableShips, int[] AvailableWeapons, int[] AvailableAvatars,NetworkLobbyBase.MatchTypes matchType, int mapTypeID)
	{
		if (null != m_MatchReadyFX)
		{
			BasicEffect.PlayEffect(gameObject, m_MatchReadyFX);
		}
		
		Utilities.LogDate("Entered a " + matchType + " Lobby Room (Our ID: " + YourID + ") (Free Ships: " + AvailableShips.Length + ")(Map ID of Room: " + mapTypeID + ")");
		NetworkObject.SetMatchType(matchType);
		
		m_OurID = YourID;
		m_OurTeam = -1;
		m_PlayerInfoList.Clear();
		
		m_AvailableShips = new List<int>();
		for (int i = 0; i < AvailableShips.Length; i++)
			m_AvailableShips.Add(AvailableShips[i]);
		
		m_AvailableWeapons = new HashSet<int>();
		for (int i = 0; i < AvailableWeapons.Length; ++i)
			m_AvailableWeapons.Add(AvailableWeapons[i]);
		
		m_AvailableAvatars = new HashSet<int>();
		for (int i = 0; i < AvailableAvatars.Length; ++i)
			m_AvailableAvatars.Add(AvailableAvatars[i]);
		
		// Set directly because RoomChange only clears the queue flag when the room state actually
		// changes; entering a room while already flagged as in one would otherwise leave the queue
		// flag on.
		m_InQueue = false;
		RoomChange(true);
		
		// Asks the server for the remembered avatar now that room membership is established.
		SelectDefaultAvatar();
		
		Messenger<int>.BroadcastToAllListeners(MsgKeys.UpdateSelectionStages, ref mapTypeID);
		Messenger<int>.BroadcastToAllListeners(MsgKeys.NextMapUpdated, ref mapTypeID);
	}

	/// <summary>
	/// Pre-room join or leave for one player. PreRoomChange runs for every message, whether or not
	/// the uid is known. New entries are keyed by uid and keep ID -1, and an avatar of -1 is stored
	/// as avatar 0, the default.
	/// </summary>
	[RPC]
	private void ATPR(int uid, bool joined, int SelectedShip, int SelectedWeapon, int SelectedAvatar, NetworkLobbyBase.MatchTypes matchType)
	{
		PreRoomChange(joined);
		
		if (joined)
		{
			MainMenuManager.Menu menu = joined ? MainMenuManager.Menu.CharacterSelect : MainMenuManager.Menu.Main;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
		}
		
		// A duplicate join for the same uid keeps the existing entry; a leave for an unknown uid
		// is ignored.
		if (joined && !m_PlayerInfoList.ContainsKey(uid))
		{
			PlayerInfo playerInfo = new PlayerInfo();
			
			playerInfo.Uid = uid;
			playerInfo.IsLocalPlayer = uid == m_OurID;
			playerInfo.SelectedShip = SelectedShip;
			playerInfo.SelectedWeapon = SelectedWeapon;
			playerInfo.SelectedAvatar = SelectedAvatar == -1 ? 0 : SelectedAvatar;
			
			m_PlayerInfoList.Add(uid, playerInfo);
		}
		else if (!joined && m_PlayerInfoList.ContainsKey(uid))
		{
			m_PlayerInfoList.Remove(uid);
		}
	}
	
	[RPC]
	private void LocalPlayer(int ID)
	{
		//This RPC is only called when you rejoin a match in progress. You already know your ID from the RejoinPass
		m_OurID = ID;
	}
	
	/// <summary>
	/// Adds a room player, or a bot or the local player in offline play. TeamRelative uses
	/// m_OurTeam as it stands at the time of the call. With m_OurTeam 1, a remote player on team 1
	/// gets 0 and one on team 0 gets 1. A remote player that arrives before our own entry sees
	/// m_OurTeam -1 and gets 1 unless its Team is also -1.
	/// </summary>
	[RPC]
	private void AddPlayer(int ID, string Username, bool ReadyStatus, int SelectedShip, int SelectedShipSkin, int SelectedWeapon, int SelectedWeaponSkin, int SelectedAvatar, int SelectedAvatarSkin, int[] Ops, int[] Boosts, int Team, int ShipMasteryLevel, int WeaponMasteryLevel, int ShipTier)
	{
		Utilities.LogDate(Username + " (" + ID + ") has joined the room with Ready=" + ReadyStatus + ", Ship=" + SelectedShip + ", Skin=" + SelectedShipSkin + ", Team=" + Team);
		
		PlayerInfo playerInfo = new PlayerInfo();
		
		playerInfo.ID = ID;
		playerInfo.Ready = ReadyStatus;
		playerInfo.SelectedShip = SelectedShip;
		playerInfo.SelectedShipSkin = SelectedShipSkin;
		playerInfo.SelectedWeapon = SelectedWeapon;
		playerInfo.SelectedWeaponSkin = SelectedWeaponSkin;
		playerInfo.SelectedAvatar = SelectedAvatar;
		playerInfo.SelectedAvatarSkin = SelectedAvatarSkin;
		playerInfo.Ops = Ops;
		playerInfo.Boosts = Boosts;
		playerInfo.Team = Team;
		playerInfo.IsLocalPlayer = ID == m_OurID;
		playerInfo.TeamRelative = playerInfo.IsLocalPlayer ? 0 : (m_OurTeam == Team ? 0 : 1);
		playerInfo.ShipMasteryLevel = ShipMasteryLevel;
		playerInfo.WeaponMasteryLevel = WeaponMasteryLevel;
		playerInfo.ShipTier = ShipTier;
		playerInfo.Username = Username;
		
		// For an ID already present, the stored entry is kept. The new record is still used for
		// m_OurTeam and for the selection broadcasts below.
		if (!m_PlayerInfoList.ContainsKey(ID))
			m_PlayerInfoList.Add(ID, playerInfo);
		
		if (playerInfo.IsLocalPlayer)
		{
			m_OurTeam = Team;
		}
		
		// Each update broadcasts only if the player is on m_OurTeam; for the local player that is
		// true from the assignment just above.
		SendShipUpdate(playerInfo, true);
		SendWeaponUpdate(playerInfo, true);
		SendAvatarUpdate(playerInfo, true);
		SendOpsUpdate(playerInfo);
		SendBoostsUpdate(playerInfo);
	}
	
	/// <summary>
	/// Overwrites the stored fields in place but leaves IsLocalPlayer and TeamRelative as they were
	/// first computed. An unknown ID goes through AddPlayer instead, which does the full setup and
	/// broadcasts.
	/// </summary>
	[RPC]
	private void UpdatePlayer(int ID, string Username, bool ReadyStatus, int SelectedShip, int SelectedShipSkin, int SelectedWeapon, int SelectedWeaponSkin, int SelectedAvatar, int SelectedAvatarSkin, int[] Ops, int[] Boosts, int Team, int ShipMasteryLevel, int WeaponMasteryLevel, int ShipTier)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			playerInfo.Username = Username;
			playerInfo.Ready = ReadyStatus;
			playerInfo.SelectedShip = SelectedShip;
			playerInfo.SelectedShipSkin = SelectedShipSkin;
			playerInfo.SelectedWeapon = SelectedWeapon;
			playerInfo.SelectedWeaponSkin = SelectedWeaponSkin;
			playerInfo.SelectedAvatar = SelectedAvatar;
			playerInfo.SelectedAvatarSkin = SelectedAvatarSkin;
			playerInfo.Ops = Ops;
			playerInfo.Boosts = Boosts;
			playerInfo.Team = Team;
			playerInfo.ShipMasteryLevel = ShipMasteryLevel;
			playerInfo.WeaponMasteryLevel = WeaponMasteryLevel;
			playerInfo.ShipTier = ShipTier;
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
		}
		else
		{
			AddPlayer(ID, Username, ReadyStatus, SelectedShip, SelectedShipSkin, SelectedWeapon, SelectedWeaponSkin, SelectedAvatar, SelectedAvatarSkin, Ops, Boosts, Team, ShipMasteryLevel, WeaponMasteryLevel, ShipTier);
		}
	}
	
	/// <summary>
	/// Query handler; the answer is recomputed from the list on every call.
	/// </summary>
	private void OnGetPartySize(ref int size)
	{
		size = CalculatePartySize();
	}
	
	/// <summary>
	/// Counts every entry with TeamRelative 0, the local player included. Local player plus two
	/// teammates and three opponents gives 3.
	/// </summary>
	private int CalculatePartySize()
	{
		int count = 0;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
			if (playerInfo.TeamRelative == 0)
				count++;
		
		return count;
	}
	
	/// <summary>
	/// SendShipUpdate(false) releases the leaving player's ship in the selection UI before the
	/// entry is removed; the party size broadcast afterwards already excludes them.
	/// </summary>
	[RPC]
	private void RemovePlayer(int ID)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") has dropped from the room");
			SendShipUpdate(playerInfo, false);
			m_PlayerInfoList.Remove(ID);
			
			int partySize = CalculatePartySize();
			Messenger<PlayerInfo, int>.BroadcastToAllListeners(MsgKeys.PlayerRemovedFromTeam, ref playerInfo, ref partySize);
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") has dropped from the room");
		}
	}
	
	/// <summary>
	/// Replies only to the requesting object, not to all listeners, so a newly opened panel can
	/// rebuild its party view. Every entry is replayed with one size computed up front.
	/// </summary>
	private void OnRequestPartyInfo(ref GameObject requestObj)
	{
		bool isLeader = m_OurID == m_CurrentPartyLeaderID;
		Messenger<bool, bool>.Broadcast(requestObj, MsgKeys.PartyCreate, ref m_InParty, ref isLeader, true);
		
		if (m_InParty)
		{
			int partySize = CalculatePartySize();
			
			foreach (var eachPlayer in m_PlayerInfoList.Values)
			{
				PlayerInfo playerInfo = eachPlayer;
				Messenger<PlayerInfo, int>.Broadcast(requestObj, MsgKeys.PlayerAddedToTeam, ref playerInfo, ref partySize, true);
			}
		}
	}
	
	/// <summary>
	/// The game server address and match type are stored before the scene load starts, so that the
	/// loaded scene can read them.
	/// </summary>
	[RPC]
	private void BeginMatch(string Zone, string IP, int Port, NetworkLobbyBase.MatchTypes matchTypeStarting)
	{
		Utilities.LogDate("Match Has Started (IP: " + IP + ", Port: " + Port + ", Zone: " + Zone + ", Type: " + matchTypeStarting + ")");
		NetworkObject.SetServerIPandPort(IP, Port);
		NetworkObject.SetMatchType(matchTypeStarting);
		
		// Expect to receive the Zone Name to load
		LoadGameScene(Zone, NetworkLobbyBase.GameType.BATTLE);
	}
	
	/// <summary>
	/// Room chat carries no sender language, so Locale.xx is passed where IdleChat passes the
	/// sender's locale.
	/// </summary>
	[RPC]
	private void RoomChat(string Username, string Message, bool team, bool Developer, bool IsPremium, long endID, string platformUserID, bool IsAdmin, PlatformExtraInfo.Platform platform)
	{
		Utilities.LogDate("Room Chat Message - [" + Username + "]" + (Developer ? " {dev}" : string.Empty) + (IsAdmin ? " {admin}" : string.Empty) + ": " + Message);
		
		SendChat(Username, Message, team ? ChatManager.MessageType.CHAT_TEAM : ChatManager.MessageType.CHAT_GLOBAL, Developer, Locale.xx, IsPremium, endID, platformUserID, IsAdmin, platform);
	}
	
	[RPC]
	private void IdleChat(string Username, string Message, QuavaVo.Localization.Locale LanguageCode, bool Developer, bool IsPremium, long endID, string platformUserID, bool team, bool IsAdmin, PlatformExtraInfo.Platform platform)
	{
		Utilities.LogDate("Idle Chat Message - [" + Username + "]" + (Developer ? " {dev} " : " ") + "(" + LanguageCode.ToString() + "): " + Message);

		SendChat(Username, Message, team ? ChatManager.MessageType.CHAT_TEAM : ChatManager.MessageType.CHAT_GLOBAL, Developer, LanguageCode, IsPremium, endID, platformUserID, IsAdmin, platform);
	}
	
	/// <summary>
	/// The entry is built in full but only broadcast if the sender's account ID is not in
	/// m_IgnoredPlayers.
	/// </summary>
	private void SendChat(string Username, string Message, ChatManager.MessageType Type, bool Developer, QuavaVo.Localization.Locale LanguageCode, bool IsPremium, long endID, string platformUserID, bool IsAdmin, PlatformExtraInfo.Platform platform)
	{
		ChatEntry chatEntry = new ChatEntry();
		
		chatEntry.Name = Username;
		chatEntry.Text = Message;
		chatEntry.LanguageCode = LanguageCode;
		chatEntry.Type = Type;
		chatEntry.Developer = Developer;
		chatEntry.Admin = IsAdmin;
		chatEntry.Premium = IsPremium;
		chatEntry.EndID = endID;
		chatEntry.PlatformUserID = platformUserID;
		chatEntry.Platform = platform;
		
		if (!m_IgnoredPlayers.Contains(endID))
			Messenger<ChatEntry>.BroadcastToAllListeners(MsgKeys.LogChatEntryLine, ref chatEntry);
	}
	
	/// <summary>
	/// Also called locally for offline play by SendReady and CancelOfflineReadyStatus.
	/// </summary>
	[RPC]
	private void Ready(int ID, bool ReadyStatus)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Ready Status: " + ReadyStatus);
			playerInfo.Ready = ReadyStatus;
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Ready Status: " + ReadyStatus);
		}
	}
	
	[RPC]
	private void ReadyFail()
	{
		Utilities.LogDate("Unable To Toggle Ready Status");
	}
	
	/// <summary>
	/// Order matters: the old ship is released in the selection UI, then the record changes (skin
	/// reset to -1, tier recomputed from local data), then the new ship is claimed. Selecting
	/// another player previews them in the team preview slot; our own selection does not.
	/// </summary>
	[RPC]
	private void SelectShip(int ID, int SelectedShip, int MasteryLevel)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected Ship " + SelectedShip);
			SendShipUpdate(playerInfo, false);
			playerInfo.SelectedShip = SelectedShip;
			playerInfo.SelectedShipSkin = -1;
			playerInfo.ShipMasteryLevel = MasteryLevel;
			playerInfo.ShipTier = CalculateShipTier(SelectedShip);
			SendShipUpdate(playerInfo, true);
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
			
			if (ID != m_OurID)
			{
				string target = "TeamPlayerPreview";
				bool enable = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners(MsgKeys.ShowPlayerPreview, ref target, ref playerInfo);
				Messenger<string, bool>.BroadcastToAllListeners(MsgKeys.EnablePlayerPreview, ref target, ref enable);
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Ship " + SelectedShip);
		}
	}
	
	[RPC]
	private void SelectShipFail()
	{
		Utilities.LogDate("Unable To Select Ship");
	}
	
	/// <summary>
	/// Follows the same release, update and claim order as SelectShip; the weapon skin resets to -1
	/// because skins belong to a specific weapon.
	/// </summary>
	[RPC]
	private void SelectWeapon(int ID, int Selected, int MasteryLevel)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected Weapon " + Selected);
			SendWeaponUpdate(playerInfo, false);
			playerInfo.SelectedWeapon = Selected;
			playerInfo.SelectedWeaponSkin = -1;
			playerInfo.WeaponMasteryLevel = MasteryLevel;
			SendWeaponUpdate(playerInfo, true);
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
			
			if(ID != m_OurID)
			{
				string target = "TeamPlayerPreview";
				bool enable = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners(MsgKeys.ShowPlayerPreview, ref target, ref playerInfo);
				Messenger<string, bool>.BroadcastToAllListeners(MsgKeys.EnablePlayerPreview, ref target, ref enable);
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Weapon " + Selected);
		}
	}
	
	[RPC]
	private void SelectWeaponFail()
	{
		Utilities.LogDate("Unable To Select Weapon");
	}
	
	/// <summary>
	/// Same pattern as SelectShip. The MasteryLevel argument is accepted but not stored, since
	/// PlayerInfo has no avatar mastery field.
	/// </summary>
	[RPC]
	private void SelectAvatar(int ID, int Selected, int MasteryLevel)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected Avatar " + Selected);
			SendAvatarUpdate(playerInfo, false);
			playerInfo.SelectedAvatar = Selected;
			playerInfo.SelectedAvatarSkin = -1;
			SendAvatarUpdate(playerInfo, true);
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
			
			if (ID != m_OurID)
			{
				string target = "TeamPlayerPreview";
				bool enable = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners(MsgKeys.ShowPlayerPreview, ref target, ref playerInfo);
				Messenger<string, bool>.BroadcastToAllListeners(MsgKeys.EnablePlayerPreview, ref target, ref enable);
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Avatar " + Selected);
		}
	}
	
	/// <summary>
	/// When the server rejects an avatar, the client requests avatar 0, the same index
	/// SelectDefaultAvatar falls back to.
	/// </summary>
	[RPC]
	private void SelectAvatarFail()
	{
		Utilities.LogDate("Unable To Select Avatar");
		SendSelectAvatar(0);

	}
	
	/// <summary>
	/// Ship skin only; unlike the weapon and avatar skin handlers, a change by another player also
	/// refreshes the team preview.
	/// </summary>
	[RPC]
	private void SelectSkin(int ID, int SelectedSkin)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected ShipSkin " + SelectedSkin);
			playerInfo.SelectedShipSkin = SelectedSkin;
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
			
			if (ID != m_OurID)
			{
				string target = "TeamPlayerPreview";
				bool enable = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners(MsgKeys.ShowPlayerPreview, ref target, ref playerInfo);
				Messenger<string, bool>.BroadcastToAllListeners(MsgKeys.EnablePlayerPreview, ref target, ref enable);
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected ShipSkin " + SelectedSkin);
		}
	}
	
	[RPC]
	private void SelectSkinFail()
	{
		Utilities.LogDate("Unable To Select ShipSkin");
	}
	
	[RPC]
	private void SelectWSkin(int ID, int SelectedSkin)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected WeaponSkin " + SelectedSkin);
			playerInfo.SelectedWeaponSkin = SelectedSkin;
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected WeaponSkin " + SelectedSkin);
		}
	}
	
	[RPC]
	private void SelectWSkinFail()
	{
		Utilities.LogDate("Unable To Select WeaponSkin");
	}
	
	[RPC]
	private void SelectASkin(int ID, int SelectedSkin)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected AvatarSkin " + SelectedSkin);
			playerInfo.SelectedAvatarSkin = SelectedSkin;
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected AvatarSkin " + SelectedSkin);
		}
	}
	
	[RPC]
	private void SelectASkinFail()
	{
		Utilities.LogDate("Unable To Select AvatarSkin");
	}
	
	/// <summary>
	/// Stores the received array itself; later offline slot edits in SetOfflineOp mutate this same
	/// array.
	/// </summary>
	[RPC]
	private void SelectOps(int ID, int[] SelectedOps)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected Ops " + SelectedOps);
			playerInfo.Ops = SelectedOps;
			SendOpsUpdate(playerInfo);
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Ops " + SelectedOps);
		}
	}
	
	[RPC]
	private void SelectBoosts(int ID, int[] SelectedBoosts)
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			Utilities.LogDate(playerInfo.Username + " (" + ID + ") Selected Boosts " + SelectedBoosts);
			playerInfo.Boosts = SelectedBoosts;
			SendBoostsUpdate(playerInfo);
			Messenger<PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Boosts " + SelectedBoosts);
		}	
	}
	
	/// <summary>
	/// Re-broadcasts our current ops so the selection UI reverts to what the server still holds.
	/// </summary>
	[RPC]
	private void SelectOpFail(int Slot)
	{
		Utilities.LogDate("Unable To Select Op (Slot " + Slot + ")");
		
		PlayerInfo ourPlayerInfo;
		if (m_PlayerInfoList.TryGetValue(m_OurID, out ourPlayerInfo))
		{
			SendOpsUpdate(ourPlayerInfo);
		}
	}
	
	[RPC]
	private void SelectTechFail(string techLoadout)
	{
		Utilities.LogDate("Unable To Select Tech (" + techLoadout + ")");
	}
	
	[RPC]
	private void RejoinFail()
	{
		Utilities.LogDate("Unable To Rejoin Match");
		
		DialogOK(LocalizationManager.Translate("Error_Unabletorejoinmatch"));
	}
	
	/// <summary>
	/// The disconnect is marked as expected so no reconnect happens. The localized expiry is
	/// appended to the server's message, and the status line is cleared instead of showing an
	/// error.
	/// </summary>
	[RPC]
	private void Banned(Int64 durationTicks, string message, DateTime utcBanEndDate)
	{
		Utilities.LogDate("Received 'Banned' From Lobby");
		m_ExpectDisconnect = true;
		Disconnect();
		
		message += LocalizationManager.Translate("Error_Yourbanwillexpireontime", null, utcBanEndDate.ToLocalTime());
		if (!string.IsNullOrEmpty(message))
		{
			DialogOK(message);
		}
		else
		{
			DialogOK(LocalizationManager.Translate("Error_Youraccountisactively"));
		}
		
		string quietStatus = string.Empty;
		Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref quietStatus);
		
		// Stopping by name before starting by name guarantees only one ban watcher runs; Unity's
		// StopCoroutine with a string only stops coroutines started with a string.
		StopCoroutine("CheckBanStatus");
		StartCoroutine("CheckBanStatus", utcBanEndDate);
	}
	
	/// <summary>
	/// Waits 30 seconds, then checks every 5 seconds until the UTC end time passes, then reconnects
	/// if idle. For a ban ending 12 seconds from now the loop is skipped after the first wait and
	/// the reconnect follows at about 30 seconds.
	/// </summary>
	IEnumerator CheckBanStatus(DateTime utcBanEndDate)
	{
		yield return new WaitForSeconds(30.0f);
		
		while(DateTime.UtcNow < utcBanEndDate)
		{
			yield return new WaitForSeconds(5.0f);
		}
		
		if (!IsConnected() && !IsConnecting())
			ConnectToLobby();
	}
	
	[RPC]
	private void Muted(Int64 durationTicks, string message)
	{
		Utilities.LogDate("Received 'Muted' From Lobby");
		
		if (!string.IsNullOrEmpty(message))
		{
			DialogOK(LocalizationManager.Translate("Error_Youraccountiscurrentlymutedbecause", null, message));
		}
		else
		{
			DialogOK(LocalizationManager.Translate("Error_Youraccountiscurrentlymutedfor"));
		}
	}
	
	/// <summary>
	/// Another session took over the account. The disconnect is expected, so there is no
	/// auto-reconnect. The web build hands a kick message with two HTML paragraphs to the page;
	/// other builds show a dialog.
	/// </summary>
	[RPC]
	private void DuplicateLogin()
	{
		Utilities.LogDate("Received 'Duplicate Login' From Lobby");
		
		m_ExpectDisconnect = true;
		Disconnect();
		
		if (Application.isWebPlayer)
		{
			JavaScriptCommunicator.Kick(LocalizationManager.Translate("Error_DuplicateLogin"), string.Format("<p>{0}</p><p>{1}</p>", LocalizationManager.Translate("Error_Youraccounthasloggedin"), LocalizationManager.Translate("Error_Reloadyourbrowsertocontinue")));
		}
		else
		{
			DialogOK(LocalizationManager.Translate("Error_Youraccounthasloggedin"));
		}
		
		
		string logoutStatus = LocalizationManager.Translate("Error_DuplicateLogin") + " " + LocalizationManager.Translate("Error_ReloadToReconnect");
		Messenger<string>.BroadcastToAllListeners(MsgKeys.LobbyErrorStatus, ref logoutStatus);
	}
	
	/// <summary>
	/// The queue state is entered only when not in a room or when still in the pre-room. The
	/// pre-room flag is cleared directly, without the JoinedPreRoom broadcast that PreRoomChange
	/// would send.
	/// </summary>
	[RPC]
	private void AddToQueue(NetworkLobbyBase.MatchTypes queueType)
	{
		Utilities.LogDate("Received 'Add To Queue' From Lobby ("+queueType+")");
		
		m_CurrentQueueType = queueType;
		if (m_InRoom == false || m_InPreRoom == true)
		{
			m_InPreRoom = false;
			QueueChange(true);
		}
	}
	
	/// <summary>
	/// Offers to rejoin a match already in progress. The callback names are invoked on this
	/// component by string: Yes sends ClientRejoin and No broadcasts a disconnect request, which
	/// this object also listens for.
	/// </summary>
	[RPC]
	private void ExistingMatch()
	{
		Utilities.LogDate("Received 'Existing Match' From Lobby");
		
		MonoBehaviour caller = this;
		string acceptFunc = "RejoinExistingMatch_Yes";
		string cancelFunc = "RejoinExistingMatch_No";
		string messageBoxType = "MessageBox_YesNo";
		string messageText = LocalizationManager.Translate("TeamingMatches_Youhaveamatchinprogress");
		string buttonNames = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Rejoin"), LocalizationManager.Translate("UImainmenuassets_Cancel"));
		
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners(MsgKeys.MessageBoxCustom, ref messageBoxType, ref caller, ref acceptFunc, ref cancelFunc, ref messageText, ref buttonNames);
	}
	
	private void RejoinExistingMatch_Yes()
	{
		RPCtoLobby("ClientRejoin", true);
	}
	
	private void RejoinExistingMatch_No()
	{
		Messenger.BroadcastToAllListeners(MsgKeys.RequestDisconnectFromLobby);
	}
	
	/// <summary>
	/// Both timer RPCs store the same snapshot and differ only in the imminent flag, which
	/// listeners receive first in the broadcast.
	/// </summary>
	[RPC]
	private void FullRoomTimer(bool Active, float TimeRemaining)
	{
		Utilities.LogDate("Got 'Full Room' Timer Update: " + Active + ", " + TimeRemaining);
		
		m_RoomTimerActive = Active;
		m_RoomTimerImminentLaunch = false;
		m_RoomTimerRemainingAtLastUpdate = TimeRemaining;
		m_RoomTimerLastUpdate = Time.time;
		
		Messenger<bool, bool, float>.BroadcastToAllListeners(MsgKeys.LobbyCountdownTimer, ref m_RoomTimerImminentLaunch, ref Active, ref TimeRemaining);
	}
	
	[RPC]
	private void ImminentTimer(bool Active, float TimeRemaining)
	{
		Utilities.LogDate("Got 'Imminent Launch' Timer Update: " + Active + ", " + TimeRemaining);
		
		m_RoomTimerActive = Active;
		m_RoomTimerImminentLaunch = true;
		m_RoomTimerRemainingAtLastUpdate = TimeRemaining;
		m_RoomTimerLastUpdate = Time.time;

		Messenger<bool, bool, float>.BroadcastToAllListeners(MsgKeys.LobbyCountdownTimer, ref m_RoomTimerImminentLaunch, ref Active, ref TimeRemaining);
	}
	
	[RPC]
	private void UpdateQueue(NetworkLobbyBase.QueuedClientInfo queueInfo)
	{
		Utilities.LogDate("Got 'Update Queue' Message: " + queueInfo.YourWaitTime + ", " + queueInfo.LastWaitTime + ", " + queueInfo.YourQueuePosition + ", " + queueInfo.QueuedClientCount + ", " + queueInfo.RequiredClientsForRoom + ", " + queueInfo.MatchesInProgress + ", " + queueInfo.RoomsWaitingToStart + ", " + queueInfo.EmptyServers);
		
		// The wait time is cached; the full queue info is passed to listeners unchanged.
		m_CurrentWaitTime = queueInfo.YourWaitTime;
		Messenger<NetworkLobbyBase.QueuedClientInfo>.BroadcastToAllListeners(MsgKeys.LobbyQueueUpdated, ref queueInfo);
	}
	
	/// <summary>
	/// An empty player name is replaced by a localized "that player" before it is put into
	/// messages. An error code not listed below leaves errorText empty, and no box is shown.
	/// </summary>
	[RPC]
	private void PartyError(NetworkLobbyBase.PartyInviteErrors error, string playerName)
	{
		if (playerName == string.Empty)
			playerName = LocalizationManager.Translate("TeamingMatches_Thatplayer");
		
		Utilities.LogDate("Received 'Party Error' From Lobby: " + error + " (" + (null != playerName ? playerName : string.Empty) + ")");
		
		string errorText = string.Empty;
		
		switch (error)
		{
		case NetworkLobbyBase.PartyInviteErrors.PARTY_FULL:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Theteamisalreadyfull");
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.STILL_IN_MATCH:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Youstillhaveamatchpending");
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.INVALID_SESSION:
			{
				errorText = LocalizationManager.Translate("Error_Thereisaproblemwithyoursession");
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_NOT_ONLINE:
		case NetworkLobbyBase.PartyInviteErrors.INVITER_NOT_ONLINE:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Playerisunavailabletojoin", null, playerName);
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_IN_MATCH:
		case NetworkLobbyBase.PartyInviteErrors.INVITER_IN_MATCH:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Playerstillhasamatchpending", null, playerName);
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_TIMED_OUT_RESPONSE:
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_DECLINED:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Playerdeclinedyourinvitation", null, playerName);
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_ALREADY_IN_TEAM:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Playerisalreadyinateam", null, playerName);
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.ALREADY_IN_TEAM:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Youarealreadyinateam");
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_IS_SELF:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Youcantinviteyourselftoateam");
				break;
			}
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_INVALID_SESSION:
			{
				errorText = LocalizationManager.Translate("TeamingMatches_Therewasaprobleminviting", null, playerName);
				break;
			}
		}
		
		if (errorText.Length > 0)
		{
			MonoBehaviour caller = this;
			string acceptFunc = string.Empty;
			string cancelFunc = string.Empty;
			string messageBoxType = "MessageBox_YesNo";
			string buttonNames = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners(MsgKeys.MessageBoxCustom, ref messageBoxType, ref caller, ref acceptFunc, ref cancelFunc, ref errorText, ref buttonNames);
		}
	}
	
	/// <summary>
	/// Shows an incoming party invitation unless it must be declined automatically: online and
	/// already in a room, the player ignores team invites, or another yes/no box is open. The
	/// automatic decline is only sent while logged in, connected and not in a room.
	/// </summary>
	[RPC]
	private void PartyRequest(string InviterName, int RequestID)
	{
		Utilities.LogDate("Received 'Party Request' From Lobby: " + InviterName + ", " + RequestID);
		
		//check to see if we have a panel up already if so do not show this box.
		string messageBoxTest = "MessageBox_YesNo";
		bool messageBoxOpen = false;
		Messenger<string, bool>.BroadcastToAllListeners(MsgKeys.IsMessageBoxOpen, ref messageBoxTest, ref messageBoxOpen);
		
		// Decline party invitation if already in a room, ignoring team invites or a message box is already open
		if ((OfflineManager.IsOfflineMode() == false && m_InRoom == true) || (GlobalSettings.GetIgnoreTeamInvites() == true) || messageBoxOpen == true)
		{
			if (m_SentLogin && IsConnected() && m_InRoom == false)
			{
				RPCtoLobby("PartyResponse", RequestID, false);
			}
			return;
		}
		
		// A new invitation from a different inviter declines the pending one. A repeat invitation
		// from the same inviter just replaces the stored request ID without a decline. Example:
		// pending 7 from one name and new 9 from another declines 7 and keeps 9.
		if (m_CurrentPartyInviteID != -1 && InviterName != m_CurrentPartyInvitePlayerName)
		{
			// Decline previous request
			if (m_SentLogin && IsConnected())
			{
				RPCtoLobby("PartyResponse", m_CurrentPartyInviteID, false);
			}
		}
		m_CurrentPartyInviteID = RequestID;
		m_CurrentPartyInvitePlayerName = InviterName;
		
		MonoBehaviour caller = this;
		string acceptFunc = "PartyRequest_Accept";
		string cancelFunc = "PartyRequest_Cancel";
		string messageBoxType = "MessageBox_YesNo";
		string messageText = LocalizationManager.Translate("TeamingMatches_Playerhasinvitedyou", null, InviterName);
		string buttonNames = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
		
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners(MsgKeys.MessageBoxCustom, ref messageBoxType, ref caller, ref acceptFunc, ref cancelFunc, ref messageText, ref buttonNames);
	}
	
	/// <summary>
	/// In offline play inside a room, the single-player session is left first through the
	/// disconnect message, then the acceptance is sent. The pending invite is cleared either way.
	/// </summary>
	private void PartyRequest_Accept()
	{
		if (OfflineManager.IsOfflineMode() && m_InRoom == true)
		{
			//If we are offline mode, disconnect first before we accept the invite
			Messenger.BroadcastToAllListeners(MsgKeys.RequestDisconnectFromLobby);
		}
		
		if (m_SentLogin && IsConnected())
		{
			RPCtoLobby("PartyResponse", m_CurrentPartyInviteID, true);
		}
		m_CurrentPartyInviteID = -1;
		m_CurrentPartyInvitePlayerName = string.Empty;
	}
	
	private void PartyRequest_Cancel()
	{
		if (m_SentLogin && IsConnected())
		{
			RPCtoLobby("PartyResponse", m_CurrentPartyInviteID, false);
		}
		m_CurrentPartyInviteID = -1;
		m_CurrentPartyInvitePlayerName = string.Empty;
	}
	
	/// <summary>
	/// We became a member of a party. Everything in the list except our own entry, looked up under
	/// the new ID, is dropped before party members are added. Members who are not the leader get
	/// the waiting panel, whose cancel leaves the party.
	/// </summary>
	[RPC]
	private void PartyCreate(int ID, string username, long Uid, int PartyLeaderID)
	{
		Utilities.LogDate("Received 'Party Create' From Lobby: " + ID + ", " + username);
		if (m_InRoom)
			return;	// Ignore if already in a room
		
		m_OurID = ID;
		m_CurrentPartyLeaderID = PartyLeaderID;
		
		PlayerInfo playerInfo = null;
		m_PlayerInfoList.TryGetValue(m_OurID, out playerInfo);
		m_PlayerInfoList.Clear();
		if (playerInfo != null)
			m_PlayerInfoList.Add(m_OurID, playerInfo);
		
		PartyChange(true);
		
		AddPlayerToTeam(ID, username, Uid);
		
		if (ID != m_CurrentPartyLeaderID)
		{
			Messenger.BroadcastToAllListeners("DismissAllMessageBoxes");
			MonoBehaviour caller = this;
			string acceptFunc = "PartyWait_Accept";
			string cancelFunc = "PartyWait_Cancel";
			Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners(MsgKeys.MessageBox, ref m_JoinedPartyMessageBox, ref caller, ref acceptFunc, ref cancelFunc);
		}
	}
	
	/// <summary>
	/// Named as the accept callback for the party waiting panel. It does nothing, so accepting
	/// leaves party state unchanged.
	/// </summary>
	private void PartyWait_Accept()
	{
	}
	
	private void PartyWait_Cancel()
	{
		OnRequestLeaveParty();
	}
	
	[RPC]
	private void PartyJoin(int ID, string username, long Uid)
	{
		Utilities.LogDate("Received 'Party Join' From Lobby: " + ID + ", " + username);
		if (m_InRoom)
			return;	// Ignore if already in a room
		
		AddPlayerToTeam(ID, username, Uid);
	}
	
	/// <summary>
	/// Creates a minimal entry for an unknown ID, with avatar 0 and TeamRelative 0, and keeps
	/// existing entries. The local and leader flags are refreshed on every call, so a leader change
	/// shows up when members are re-sent.
	/// </summary>
	private void AddPlayerToTeam(int ID, string username, long Uid)
	{
		PlayerInfo playerInfo = null;
		if (!m_PlayerInfoList.TryGetValue(ID, out playerInfo))
		{
			playerInfo = new PlayerInfo();
			playerInfo.ID = ID;
			playerInfo.Uid = Uid;
			playerInfo.Username = username;
			playerInfo.TeamRelative = 0;
			playerInfo.SelectedAvatar = 0; // Default Avatar
			m_PlayerInfoList.Add(ID, playerInfo);
		}
		
		playerInfo.IsLocalPlayer = ID == m_OurID;
		
		playerInfo.IsPartyLeader = ID == m_CurrentPartyLeaderID;
		
		int partySize = CalculatePartySize();
		Messenger<PlayerInfo, int>.BroadcastToAllListeners(MsgKeys.PlayerAddedToTeam, ref playerInfo, ref partySize);
	}
	
	/// <summary>
	/// Ignored while in a room. If we are the one leaving, party state ends, a notice appears when
	/// the leader disbanded it and we are not the leader, every member is reported removed, and the
	/// list is emptied.
	/// </summary>
	[RPC]
	private void PartyLeave(int ID, string username, NetworkLobbyBase.PartyLeaveReasons reason)
	{
		Utilities.LogDate("Received 'Party Leave' From Lobby: " + ID + ", " + username);
		if (m_InRoom)
			return;	// Ignore if already in a room
		
		if (ID == m_OurID)
		{
			PartyChange(false);
			
			if (reason == NetworkLobbyBase.PartyLeaveReasons.LEADER_LEFT && ID != m_CurrentPartyLeaderID)
			{
				MonoBehaviour caller = this;
				string acceptFunc = string.Empty;
				string cancelFunc = string.Empty;
				string text = LocalizationManager.Translate("TeamingMatches_Thepartyhasdisbanded");
				string messageBoxType = "MessageBox_YesNo";
				string buttonNames = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
				Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners(MsgKeys.MessageBoxCustom, ref messageBoxType, ref caller, ref acceptFunc, ref cancelFunc, ref text, ref buttonNames);
			}

            // The list is not modified inside the loop, so every broadcast carries the full size:
            // three members produce three removals, each with size 3.
            foreach (var eachPlayer in m_PlayerInfoList)
            {
                int partySize = CalculatePartySize();
                var newPlayerInfo = eachPlayer.Value;
                Messenger<PlayerInfo, int>.BroadcastToAllListeners(MsgKeys.PlayerRemovedFromTeam, ref newPlayerInfo, ref partySize);
            }
			
			m_PlayerInfoList.Clear();
		}
		else
		{
			PlayerInfo playerInfo;
			if (m_PlayerInfoList.TryGetValue(ID, out playerInfo))
			{
				m_PlayerInfoList.Remove(ID);
				int partySize = CalculatePartySize();
				Messenger<PlayerInfo, int>.BroadcastToAllListeners(MsgKeys.PlayerRemovedFromTeam, ref playerInfo, ref partySize);
			}
		}
		
		// Whoever leaves, a departing leader leaves the party with no leader ID until a new
		// PartyCreate sets one.
		if (ID == m_CurrentPartyLeaderID)
		{
			m_CurrentPartyLeaderID = -1;
		}
	}

	[RPC]
	private void PlayerStatus(long AccountID, bool Online, bool CanBeInvited, string platformUserID, string handle)
	{
		Messenger<long, bool, bool, string, string>.BroadcastToAllListeners(MsgKeys.LobbyPlayerStatus, ref AccountID, ref Online, ref CanBeInvited, ref platformUserID, ref handle);		
	}
	
	[RPC]
	private void PartySize(int MaxPartySize)
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.ShowPartyInvite, ref MaxPartySize);		
	}
	[RPC]
	private void MinSoloLvl(int MinSoloLvl)
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.SetMinLevelForSoloPractice, ref MinSoloLvl);		
	}
	
	/// <summary>
	/// Also called locally by DelayConnectingMessage with all -1 values.
	/// </summary>
	[RPC]
	private void UpdatedNumUsersInLobby(int numUsersIdle, int numUsersQueued, int numUsersInRooms, int numUsersInMatches, int numUsersInSolo)
	{
		Messenger<int, int, int, int, int>.BroadcastToAllListeners("NumInLobbyUpdated", ref numUsersIdle, ref numUsersQueued, ref numUsersInRooms, ref numUsersInMatches, ref numUsersInSolo);
	}
	
	/// <summary>
	/// Reports a consumed option use. If no listener returns the user option, nothing is broadcast.
	/// </summary>
	[RPC]
	private void UsedOption(int optionID)
	{
		QuavaVoAPIModels.UserOptionUpdateList updateList = new QuavaVoAPIModels.UserOptionUpdateList();
		updateList.Updates = new List<QuavaVoAPIModels.UserOptionUpdate>();
		
		QuavaVoAPIModels.UserOptionUpdate update = new QuavaVoAPIModels.UserOptionUpdate();
		updateList.Updates.Add(update);
		
		update.CountDelta = -1;
		update.ProgressChanged = false;
		update.UnlockChanged = false;
		
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserOption, ref optionID, ref update.UserOption);
		
		if (update.UserOption != null)
		{
			// Listeners get a copy whose Count is decremented (never below zero), with CountDelta
			// -1; the cached user option is left as it is.
			update.UserOption = new QuavaVoAPIModels.UserOption(update.UserOption);
			if (update.UserOption.Count > 0)
				update.UserOption.Count--;
			
			//NOTE: We don't actually modify our user values here because it used to cause us to go out of sync if we used an ARAM reroll and didn't disconnect before joining a queue.

			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.BroadcastToAllListeners(MsgKeys.EndAPI_UserOptionsUpdated, ref updateList);
		}
	}
	
	[RPC]
	private void PartyLeaderHasLeftQueue()
	{
		//In this case we were booted from the queue because a party member had left beforethe queue finished its countdown timer
		//So we need to go back to the PartyLobbyPanel so we can select a new map and reset everyone's readyness and stuff
		
		RoomChange(false);	//	This makes us retvert back to the Lobby which is what happens in DirectConnect
		QueueChange(false);

	}
	
	
	
	[RPC]
	private void PlayerRerolled(int rerollsRemaining)
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.ARAMRerollsRemaining, ref rerollsRemaining);
	}
	
	/// <summary>
	/// Only changes are re-broadcast, so repeating the same text on every status tick does not
	/// re-notify listeners.
	/// </summary>
	[RPC]
	private void MaintStatusUpdt(string maintenanceString)
	{
		bool changed = !maintenanceString.Equals(m_MaintenanceMessage);
		if (changed)
		{
			Messenger<string>.BroadcastToAllListeners(MsgKeys.MaintenanceMessage, ref maintenanceString);
			m_MaintenanceMessage = maintenanceString;
		}
	}
	#endregion
	
	#region New RPCs to Lobby
	/// <summary>
	/// Room chat only in a full room. In the pre-room or outside rooms it falls back to idle chat
	/// with the player's chat locale, which needs only a connection, not m_SentLogin.
	/// </summary>
	private void SendRoomChat(string message)
	{
		if (string.IsNullOrEmpty(message))
			return;
		
		if (m_InRoom && !m_InPreRoom)
		{
			// Room Chat
			RPCtoLobby("ClientRoomChat", message);
		}
		else if(IsConnected())
		{
			// Idle Chat
			RPCtoLobby("ClientIdleChat", message, LocalizationManager.CurrentChatLocale);
		}
	}
	
	/// <summary>
	/// Offline, readiness is simulated locally: the ready flag is set, the imminent timer is shown
	/// if non-zero, and BeginOfflineMatch is scheduled by name. CancelOfflineReadyStatus cancels
	/// that schedule by the same name. Online, ClientReady goes out only from a room or pre-room.
	/// </summary>
	private void SendReady()
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			Ready(m_OurID, true);
			
			if (m_OfflineImminentTimer > 0.0f)
			{
				ImminentTimer(true, m_OfflineImminentTimer);
			}
			Invoke("BeginOfflineMatch", m_OfflineImminentTimer);
		}
		else if(m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientReady");
		}
	}
	
	/// <summary>
	/// The Send* selectors share one shape. Offline they call the matching RPC handler directly
	/// with locally computed mastery, so the UI sees the same updates as online; online they only
	/// send the request and wait for the server's echo.
	/// </summary>
	private void SendSelectShip(int shipID)
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			SelectShip(m_OurID, shipID, GetLocalMastery_Ship(shipID));
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectShip", shipID);
		}
	}

	private void SendSelectWeapon(int weaponID)
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			SelectWeapon(m_OurID, weaponID, GetLocalMastery_Weapon(weaponID));
			// Offline only: a weapon whose forge skin is complete gets that skin selected
			// automatically.
			AutoSelectWeaponSkin(weaponID);
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectWeapon", weaponID);
		}
	}

	private void SendSelectAvatar(int avatarID)
	{
		Debug.Log("Requesting Avatar: " + avatarID);
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			SelectAvatar(m_OurID, avatarID, GetLocalMastery_Avatar(avatarID));
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectAvatar", avatarID);
		}
	}
	
	private void SendSelectSkin(int skinIndex)
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			SelectSkin(m_OurID, skinIndex);
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectSkin", skinIndex);
		}
	}
	
	private void SendSelectWeaponSkin(int skinIndex)
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			SelectWSkin(m_OurID, skinIndex);
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectWSkin", skinIndex);
		}
		
	}

	private void SendSelectAvatarSkin(int skinIndex)
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			SelectASkin(m_OurID, skinIndex);
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectASkin", skinIndex);
		}
	}

	/// <summary>
	/// Changing ops or boosts offline first withdraws the ready state and its scheduled match
	/// start, so the match cannot begin with the old loadout.
	/// </summary>
	private void SendSelectOp(int opID, int slot)
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			CancelOfflineReadyStatus();
			
			SetOfflineOp(opID, slot);
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectOp", opID, slot);
		}
	}
	
	private void SendSelectBoost(int boostIndex, int slot)
	{
		if (OfflineManager.IsOfflineMode())	//Offline
		{
			CancelOfflineReadyStatus();
			
			SetOfflineBoost(boostIndex, slot);
		}
		else if (m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectBoost", boostIndex, slot);
		}
	}
	
	/// <summary>
	/// Stored before the branch, so the tech selection is kept even when neither offline nor in a
	/// room.
	/// </summary>
	private void SendSelectTech(string techLoadout)
	{
		m_TechSelection = techLoadout;
		if(OfflineManager.IsOfflineMode())
		{
			CancelOfflineReadyStatus();
		}
		else if(m_InRoom || m_InPreRoom)
		{
			RPCtoLobby("ClientSelectTech", techLoadout);
		}
	}
	
	/// <summary>
	/// Asks the lobby to refresh our account after purchases, combines, name changes and page
	/// refreshes. It is dropped silently when not logged in or not connected.
	/// </summary>
	private void SendLobbyPurchaseNotification()
	{
		if (m_SentLogin && IsConnected())
		{
			UnityEngine.Debug.Log("Sending Lobby Purchase Notification / Refresh Request");
			RPCtoLobby("ClientPurchase");
		}
	}
	
	/// <summary>
	/// Unlike most requests here it is not gated on login or connection.
	/// </summary>
	private void OnFavoriteOptionChanged(ref int favoriteWeapon, ref int favoriteDragon)
	{
		RPCtoLobby("FavoriteOptionsChanged", favoriteWeapon, favoriteDragon);
	}
	#endregion
	
	#region Private Methods
	/// <summary>
	/// Acts only on a real change. Both directions clear the queue and party flags without the
	/// QueueChange or PartyChange broadcasts, and reset the countdown snapshot. Leaving also
	/// forgets our ID and team, which later lookups by m_OurID depend on.
	/// </summary>
	private void RoomChange(bool JoinedRoom)
	{
		if (m_InRoom != JoinedRoom)
		{
			m_InRoom = JoinedRoom;
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.JoinedLobbyRoom, ref JoinedRoom);
			
			if (!m_InRoom)
			{
				//Reset local variables dependant on being inside of a room
				m_OurID = -1;
				m_OurTeam = -1;
			}
			
			m_InQueue = false;
			m_InParty = false;
			
			//Reset Timers
			m_RoomTimerActive = false;
			m_RoomTimerImminentLaunch = false;
			m_RoomTimerRemainingAtLastUpdate = 0.0f;
			m_RoomTimerLastUpdate = 0.0f;
		}
	}
	
	/// <summary>
	/// Broadcasts every time, even if the value did not change.
	/// </summary>
	private void PreRoomChange(bool joined)
	{
		m_InPreRoom = joined;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.JoinedPreRoom, ref joined);
	}
	
	/// <summary>
	/// Acts only on a change. Joining a queue also closes the party waiting panel by name.
	/// </summary>
	private void QueueChange(bool JoinedQueue)
	{
		if (m_InQueue != JoinedQueue)
		{
			m_InQueue = JoinedQueue;
			
			if (m_InQueue)
			{
				Messenger.BroadcastToAllListeners(MsgKeys.JoinedLobbyQueue);
				Messenger<string>.BroadcastToAllListeners(MsgKeys.DismissMessageBox, ref m_JoinedPartyMessageBox);
			}
			else
			{
				Messenger.BroadcastToAllListeners(MsgKeys.CancelledLobbyQueue);
			}
		}
	}
	
	/// <summary>
	/// Only joining broadcasts PartyCreate, with the leader flag computed from the current IDs;
	/// leaving sends nothing from here.
	/// </summary>
	private void PartyChange(bool JoinedParty)
	{
		if (m_InParty != JoinedParty)
		{
			m_InParty = JoinedParty;
			
			if (JoinedParty)
			{
				bool isLeader = m_OurID == m_CurrentPartyLeaderID;
				Messenger<bool, bool>.BroadcastToAllListeners(MsgKeys.PartyCreate, ref m_InParty, ref isLeader);
			}
		}
	}
	
	/// <summary>
	/// Reports a ship as taken or released for teammates only, and only once a ship is chosen. The
	/// ops and boosts versions below have no -1 check because they send whole arrays.
	/// </summary>
	private void SendShipUpdate(PlayerInfo playerInfo, bool isSelecting)
	{
		if (playerInfo.Team == m_OurTeam && playerInfo.SelectedShip != -1)
		{
			int type = playerInfo.SelectedShip;
			bool localPlayer = playerInfo.IsLocalPlayer;
			Messenger<int, bool, bool>.BroadcastToAllListeners(MsgKeys.SetShipSelection, ref type, ref isSelecting, ref localPlayer);
		}
	}
	
	private void SendWeaponUpdate(PlayerInfo playerInfo, bool isSelecting)
	{
		if (playerInfo.Team == m_OurTeam && playerInfo.SelectedWeapon != -1)
		{
			int type = playerInfo.SelectedWeapon;
			bool localPlayer = playerInfo.IsLocalPlayer;
			Messenger<int, bool, bool>.BroadcastToAllListeners(MsgKeys.SetWeaponSelection, ref type, ref isSelecting, ref localPlayer);
		}
	}
	
	private void SendAvatarUpdate(PlayerInfo playerInfo, bool isSelecting)
	{
		
		if (playerInfo.Team == m_OurTeam && playerInfo.SelectedAvatar != -1)
		{
			int type = playerInfo.SelectedAvatar;
			bool localPlayer = playerInfo.IsLocalPlayer;
			Messenger<int, bool, bool>.BroadcastToAllListeners(MsgKeys.SetAvatarSelection, ref type, ref isSelecting, ref localPlayer);
		}
	}
	
	private void SendOpsUpdate(PlayerInfo playerInfo)
	{
		if (playerInfo.Team == m_OurTeam)
		{
			int[] selectedOps = playerInfo.Ops;
			bool localPlayer = playerInfo.IsLocalPlayer;
			Messenger<int[], bool>.BroadcastToAllListeners(MsgKeys.SetOpsSelection, ref selectedOps, ref localPlayer);
		}
	}
	
	private void SendBoostsUpdate(PlayerInfo playerInfo)
	{
		if (playerInfo.Team == m_OurTeam)
		{
			int[] selectedBoosts = playerInfo.Boosts;
			bool localPlayer = playerInfo.IsLocalPlayer;
			Messenger<int[], bool>.BroadcastToAllListeners(MsgKeys.SetBoostsSelection, ref selectedBoosts, ref localPlayer);
		}
	}
	
	/// <summary>
	/// The name, refresh and purchase message handlers all funnel into
	/// SendLobbyPurchaseNotification so the server reloads the account.
	/// </summary>
	private void OnNameChanged(ref string newName)
	{
		SendLobbyPurchaseNotification();
	}
	
	private void OnJavascriptRequestedRefresh()
	{
		SendLobbyPurchaseNotification();
	}
	
	private void OnSendLobbyPurchaseNotification()
	{
		SendLobbyPurchaseNotification();
	}
	
	/// <summary>
	/// Starts an offline match from the local player's entry at m_OurID. It copies ops and boosts
	/// into the offline player node, only up to the shorter of each pair of arrays, then applies
	/// the tech and forge loadouts and pushes the chosen ship, weapon, avatar and skins to
	/// listeners before choosing a scene.
	/// </summary>
	private void BeginOfflineMatch()
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(m_OurID, out playerInfo))
		{
			PlayerNode pn = null;
			Messenger<PlayerNode>.BroadcastToAllListeners(MsgKeys.GetOfflinePlayerNode, ref pn);
			for (int perkSlot = 0; perkSlot < pn.m_Perks.Length && perkSlot < playerInfo.Ops.Length; ++perkSlot)
			{
				pn.m_Perks[perkSlot].Index = playerInfo.Ops[perkSlot];
			}
			for (int boostSlot = 0; boostSlot < pn.m_Boosts.Length && boostSlot < playerInfo.Boosts.Length; ++boostSlot)
			{
				pn.m_Boosts[boostSlot].Index = playerInfo.Boosts[boostSlot];
			}
			// Skins are captured before the type broadcasts and re-applied afterwards through the
			// offline select path, so the values pushed are the ones chosen in the lobby.
			int cachedSkin = playerInfo.SelectedShipSkin;
			int cachedAvatar = playerInfo.SelectedAvatarSkin;
			int cachedWeapon = playerInfo.SelectedWeaponSkin;
			pn.UpdateTechLoadout(m_TechSelection);
			int weaponID = -1;
			// The weapon index is mapped to an option ID; the forge loadout is looked up only if
			// that mapping succeeds.
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref playerInfo.SelectedWeapon, ref weaponID);
			if (weaponID >= 0)
			{
				long endAccountID = -1;
				string loadoutString = string.Empty;
				Messenger<long, int, string>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserForgeLoadout, ref endAccountID, ref weaponID, ref loadoutString);
				pn.UpdateForgeLoadout(loadoutString);
			}
			Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipType, ref playerInfo.SelectedShip);
			SendSelectSkin(cachedSkin);
			Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipSkinType, ref playerInfo.SelectedShipSkin);
			Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserAvatarType, ref playerInfo.SelectedAvatar);
			SendSelectAvatarSkin(cachedAvatar);
			Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserAvatarSkinType, ref playerInfo.SelectedAvatarSkin);
			Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserWeaponType, ref playerInfo.SelectedWeapon);
			SendSelectWeaponSkin(cachedWeapon);
			Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserWeaponSkinType, ref playerInfo.SelectedWeaponSkin);
			
			// An empty adventure map name means a standard offline match. Otherwise the adventure
			// branch at the end loads the adventure map without adding bots.
			if(string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))	//If we are not doing the adventure mode, carry on with the standard offline setup
			{
				if (null != m_AIDefinitions)
				{
					// Bots are added unless the basic tutorial is running.
					if (TutorialManager.IsTutorialActive() == false || TutorialManager.TutorialType() != TutorialManager.Type.BASIC)
					{
						int teamSize = 5;
						if (m_SinglePlayerZoneName.ToLower().Contains("mobile") || m_SinglePlayerZoneName.ToLower().Contains("3v3")) {
							teamSize = 3;
						}
						
						// Humans per team are counted first, then bots fill up to two full teams,
						// team 0 before team 1. With team size 3 and one human on team 1, five
						// bots are made: three go to team 0 and two to team 1, giving 3 and 3.
						int[] players = new int[2];
						foreach (PlayerInfo player in m_PlayerInfoList.Values)
						{
							players[player.Team] += 1;
						}
						// Bot IDs are -i, so for list counts 1 through 5 they are -1 to -5 and
						// never collide with the local ID 0.
						for (int i=m_PlayerInfoList.Count; i<teamSize*2; i++)
						{
							int team = (players[0] < teamSize) ? 0 : 1;
							players[team] += 1;
							
							AIPlayerDefinitions aiDefs = m_AIDefinitions;
							// During a tutorial each team can use its own bot set, as long as the
							// array has a non-null entry at that team index.
							if (TutorialManager.IsTutorialActive() && m_AIDefinitionsAdvTutorial.Length > team && m_AIDefinitionsAdvTutorial[team] != null) {
								aiDefs = m_AIDefinitionsAdvTutorial[team];
							}

							AIPlayerDefinitions.Def aiDef = GetNewBotDefinition(team, aiDefs);
							
							int[] botOps = new int[] { aiDef.FirstSpell, aiDef.SecondSpell };
							int[] botBoosts = new int[] { -1, -1 };


							// The bot's skin is drawn at random from the ship's skins whose
							// options exist and are visible; without any, the definition's own
							// skin is kept.
							int botSkin = aiDef.ShipSkin;
							PlayerShipListUI.SShipInfo shipInfo = null;
							Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref aiDef.ShipType, ref shipInfo);
							if (shipInfo != null)
							{
								List<int> availableSkins = new List<int>();
								for (int sharpy = 0; sharpy < shipInfo.skinInfo.Length; sharpy++)
								{
									PlayerShipListUI.SSkinInfo currSkin = shipInfo.skinInfo[sharpy];
									QuavaVoAPIModels.Option skinInfo;
									bool gotSkinInfo = QuavaVoAPIUtilities.GetOption(currSkin.optionID, out skinInfo, QuavaVo.Localization.Locale.xx);
									if (gotSkinInfo && skinInfo.Visible)
									{
										availableSkins.Add(sharpy);
									}
								}
								if (availableSkins.Count > 0)
								{
									botSkin = availableSkins[UnityEngine.Random.Range(0,availableSkins.Count)];
									
								}
							}
							// AddPlayer stores the bot, so GetNewBotDefinition sees it when the
							// next bot is chosen and avoids repeating its ship and weapon on that
							// team.
							AddPlayer(-i, aiDefs.GetFullBotName(aiDef.ShipType,aiDef.WeaponType), true, aiDef.ShipType, botSkin, aiDef.WeaponType, aiDef.WeaponSkin, aiDef.AvatarType, aiDef.AvatarSkin, botOps, botBoosts, team, aiDef.ShipMasteryLevel, aiDef.WeaponMasteryLevel, aiDef.ShipTier);
						}
					}
				}
				
				// Shares the dictionary itself with the next scene, so later changes to
				// m_PlayerInfoList are also visible through it.
				sm_OfflinePlayerList = m_PlayerInfoList;
				
				if(m_TutorialIsBasic)
				{
					LoadTutorialScene();
				}
				else
				{
					LoadGameScene(m_SinglePlayerZoneName, NetworkLobbyBase.GameType.BATTLE);
				}
			}
			else	//if we are in an adventure map then load that instead
			{
				TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVENTURE);
				LoadGameScene(GlobalSettings.sAdventureMapName, NetworkLobbyBase.GameType.ADVENTURE);
			}
		}
	}

	/// <summary>
	/// The order matters: settings are cleared and the basic tutorial is marked active before
	/// joining the offline queue, which puts the player on team 0 because a tutorial is active.
	/// </summary>
	public void OnLoadTutorial()
	{
		ClearLocalPlayerSettings();
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		m_TutorialIsBasic = true;
		OnRequestJoinOfflineQueue();
	}
	
	/// <summary>
	/// Mobile builds load a 3v3 tutorial scene; other platforms load the standard tutorial.
	/// </summary>
	public void LoadTutorialScene()
	{
		if(PlatformExtraInfo.IsMobile(true) == true)
		{
			LoadGameScene("Zone-MOBA-3v3_Tutorial", NetworkLobbyBase.GameType.TUTORIAL);
		}
		else
		{
			LoadGameScene("Zone-Tutorial", NetworkLobbyBase.GameType.TUTORIAL);
		}
	}
	
	/// <summary>
	/// Metrics and the loading panel entries are set up first. The load is requested with no
	/// additive scenes, a one-second minimum and LoadProgressUpdate as the progress callback.
	/// </summary>
	public void LoadGameScene(string sceneName, NetworkLobbyBase.GameType gameType)
	{
		DoSceneLoadMetrics(sceneName, gameType);
		DoPlayerLoading();
		
		string[] additive = null;
		float minLoadTime = 1;
		SceneLoadHelper.LoadCallbackDelegate cb = LoadProgressUpdate;
		Messenger<string, string[], float, SceneLoadHelper.LoadCallbackDelegate>.BroadcastToAllListeners(MsgKeys.LoadGameScene, ref sceneName, ref additive, ref minLoadTime, ref cb);
	}
	
	/// <summary>
	/// Records a pending game start only if the local player's entry exists. Battles are tagged
	/// with the queue type, or "SP" offline; adventures report the sub-map name instead of the
	/// scene name.
	/// </summary>
	private void DoSceneLoadMetrics(string sceneName, NetworkLobbyBase.GameType gameType)
	{
		PlayerInfo ourPlayerInfo;
		if (m_PlayerInfoList.TryGetValue(m_OurID, out ourPlayerInfo))
		{
			string queueType = string.Empty;
			if(gameType == NetworkLobbyBase.GameType.BATTLE)
			{
				if(OfflineManager.IsOfflineMode())
				{
					queueType = "SP";
				}
				else
				{
					queueType = m_CurrentQueueType.ToString();
				}
			}
			else if (gameType == NetworkLobbyBase.GameType.ADVENTURE)
			{
				// for better stats, use the full map name instead of the base level name.
				sceneName = GlobalSettings.sSubMapName;
			}
			
			MetricsAPI.SetPendingGameStart(sceneName, gameType, queueType, ourPlayerInfo);
		}
	}
	
	/// <summary>
	/// Adds one loading panel entry per player and starts any asset downloads their ship and weapon
	/// need.
	/// </summary>
	public void DoPlayerLoading()
	{
		foreach (var playerInfo in m_PlayerInfoList.Values)
		{
			PanelLoading.Parameters parameters = new PanelLoading.Parameters();
			parameters.name = playerInfo.Username;
			parameters.team = playerInfo.TeamRelative;
			parameters.playerID = playerInfo.ID;
			parameters.shipIndex = playerInfo.SelectedShip;
			parameters.shipSkinIndex = playerInfo.SelectedShipSkin;
			parameters.weaponIndex = playerInfo.SelectedWeapon;
			parameters.shipMasteryLevel = playerInfo.ShipMasteryLevel;
			parameters.weaponMasteryLevel = playerInfo.WeaponMasteryLevel;
			parameters.curStatus = PanelLoading.LoadingStatus.LOADING;
			Messenger<PanelLoading.Parameters>.BroadcastToAllListeners(MsgKeys.UpdateLoadingShip, ref parameters);
			
			DownloadPlayerDependencies(playerInfo);
		}
	}
	
	/// <summary>
	/// Shows the percent display on first use, then updates it only when the text changes. Progress
	/// 0.456 gives "46%", since N0 rounds to whole numbers; a complete load always reads "100%".
	/// </summary>
	private void LoadProgressUpdate(float progress, bool complete)
	{
		if(null != m_loadingPercentObject && !m_loadingPercentObject.activeSelf)
		{
			m_loadingPercentObject.SetActive(true);
		}
		
		if(null != m_loadingPercentText)
		{
			string text = complete ? "100%" : ((progress * 100.0f).ToString("N0") + "%");
			if (m_loadingPercentText.Text != text)
				m_loadingPercentText.Text = text;
		}
	}
	
	/// <summary>
	/// Does anything only if the local player is marked ready: it cancels the scheduled
	/// BeginOfflineMatch and clears the flag through the normal Ready handler so the UI updates.
	/// </summary>
	private void CancelOfflineReadyStatus()
	{
		PlayerInfo playerInfo;
		if (m_PlayerInfoList.TryGetValue(m_OurID, out playerInfo) && playerInfo.Ready)
		{
			CancelInvoke("BeginOfflineMatch");
			Ready(m_OurID, false);
		}
	}
	
	/// <summary>
	/// Edits the stored array in place and passes that same array to SelectOps, which re-broadcasts
	/// it; the slot must be within the array length.
	/// </summary>
	private void SetOfflineOp(int opID, int slot)
	{
		PlayerInfo playerInfo;
		if(m_PlayerInfoList.TryGetValue(m_OurID, out playerInfo))
		{
			playerInfo.Ops[slot] = opID;
			SelectOps(m_OurID, playerInfo.Ops);
		}
	}
	
	private void SetOfflineBoost(int boostIndex, int slot)
	{
		PlayerInfo playerInfo;
		if(m_PlayerInfoList.TryGetValue(m_OurID, out playerInfo))
		{
			playerInfo.Boosts[slot] = boostIndex;
			
			SelectBoosts(m_OurID, playerInfo.Boosts);
		}
	}
	
	/// <summary>
	/// For the selected ship and weapon, if the prefab reports broken asset bundle references, the
	/// bundle download runs as a coroutine on AssetBundleManager, so it does not depend on this
	/// component staying enabled.
	/// </summary>
	protected void DownloadPlayerDependencies(PlayerInfo playerInfo)
	{
		if(playerInfo.SelectedShip >= 0)
		{
			// Generate Assets if references are broken
			Ship ship = null;
			Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref playerInfo.SelectedShip, ref ship);
			if(null != ship)
			{
				UsesAssetBundle sharedAssets = ship.GetComponent<UsesAssetBundle>();
				if(null != sharedAssets && sharedAssets._referencesBroken)
				{
					AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(sharedAssets.GetAssetBundleDownloadPath(), sharedAssets.GetAssetBundleDownloadVersion()));
				}
			}
		}

		if(playerInfo.SelectedWeapon >= 0)
		{
			GameObject weapon = null;
			Messenger<int,GameObject>.BroadcastToAllListeners(MsgKeys.GetWeaponFromIndex, ref playerInfo.SelectedWeapon, ref weapon);
			if(null != weapon)
			{
				UsesAssetBundle sharedAssets = weapon.GetComponent<UsesAssetBundle>();
				if(null != sharedAssets && sharedAssets._referencesBroken)
				{
					AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(sharedAssets.GetAssetBundleDownloadPath(), sharedAssets.GetAssetBundleDownloadVersion()));
				}
			}
		}
	}
	
	/// <summary>
	/// Copies the definitions, removes any whose ship or weapon a player already on that team uses,
	/// and picks one at random. If nothing is left, or there are no definitions, a default Def is
	/// returned, so the caller never receives null.
	/// </summary>
	protected AIPlayerDefinitions.Def GetNewBotDefinition(int Team, AIPlayerDefinitions AIDefinitions)
	{
		AIPlayerDefinitions.Def currDef = null;
		
		if (null != AIDefinitions && AIDefinitions.m_Definitions.Length > 0)
		{
			List<AIPlayerDefinitions.Def> defs = new List<AIPlayerDefinitions.Def>();
			foreach (AIPlayerDefinitions.Def def in AIDefinitions.m_Definitions) {
				defs.Add(def);
			}
			

			
			foreach (var player in m_PlayerInfoList.Values)
			{
				if (player.Team == Team)
				{
					AIPlayerSpawner.RemoveEntriesByShipType(defs, player.SelectedShip);
					AIPlayerSpawner.RemoveEntriesByWeaponType(defs, player.SelectedWeapon);
				}
			}
			
			if (defs.Count > 0)
			{
				int t = UnityEngine.Random.Range(0, defs.Count);
				currDef = defs[t];
			}
		}
		
		if (currDef == null)
		{
			currDef = new AIPlayerDefinitions.Def();
		}
		
		return currDef;
	}
	
	/// <summary>
	/// Only while logged in, connected and outside a room. Favourite weapon and dragon are sent
	/// according to the two preselect toggles, with -1 for any toggle that is off, then map
	/// preferences, then the join request. The queue state is set before the server confirms.
	/// </summary>
	private void OnRequestJoinQueue(ref NetworkLobbyBase.MatchTypes type)
	{
		if (m_SentLogin && IsConnected() && m_InRoom == false)
		{
			// Send Map Preferences if they exist
			int favoriteWeapon = -1;
			int favoriteDragon = -1;
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.EndAPI_GetFavoriteOptions, ref favoriteWeapon, ref favoriteDragon);
			int null_ = -1;
			if (!m_IsPreselectingDragon && !m_IsPreselectingWeapon)
				OnFavoriteOptionChanged(ref null_, ref null_);
			else if (!m_IsPreselectingDragon && m_IsPreselectingWeapon)
				OnFavoriteOptionChanged(ref favoriteWeapon, ref null_);
			else if (m_IsPreselectingDragon && !m_IsPreselectingWeapon)
				OnFavoriteOptionChanged(ref null_, ref favoriteDragon);
			else if (m_IsPreselectingDragon && m_IsPreselectingWeapon)
				OnFavoriteOptionChanged(ref favoriteWeapon, ref favoriteDragon);
			RPCtoLobby("MapPreferencesChanged", GlobalSettings.GetMapPreferencesString());
			RPCtoLobby("ClientJoinQueue", type);
			m_CurrentQueueType = type;
			QueueChange(true);
		}
	}
	
	/// <summary>
	/// Joining sends the request, sets the match type and enters the pre-room state right away.
	/// Developers also get the map vote panel and resend map preferences. Being disconnected or
	/// already in a pre-room both lead to the same "no connection" box.
	/// </summary>
	private void OnRequestJoinPreRoom(ref NetworkLobbyBase.MatchTypes preRoomMatchType)
	{
		if (m_SentLogin && IsConnected() && !m_InPreRoom)
		{
			RPCtoLobby("JPR", preRoomMatchType);
			NetworkObject.SetMatchType(preRoomMatchType);
			PreRoomChange(true);
			
			m_LobbyQueueType = preRoomMatchType;
			
			//Determine visibility of Map Vote slot
			
			QuavaVoAPIModels.UserRecord userInfo = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserInfo, ref userInfo);
			bool isDev = userInfo != null ? userInfo.IsDeveloper : false;
			
			if (isDev)
			{
				UIPanel voteMapPanel = null;
				MainMenuManager.Menu selectMapMenu = MainMenuManager.Menu.MapVote;
				Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners(MsgKeys.GetPanelFromMainMenu, ref selectMapMenu, ref voteMapPanel);
				bool allowed = true;
				string preCheck = string.Empty;
				Messenger<bool, string>.BroadcastToAllListeners(MsgKeys.ShowMapVotePanel, ref allowed, ref preCheck);
				RPCtoLobby("MapPreferencesChanged", GlobalSettings.GetMapPreferencesString());
			}
		}
		else
		{
			MonoBehaviour caller = this;
			string acceptFunc = string.Empty;
			string cancelFunc = string.Empty;
			string messageBoxType = "MessageBox_YesNo";
			string text = LocalizationManager.Translate("Error_Thereisnoconnectionwiththeserverrightnow");
			string buttonNames = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners(MsgKeys.MessageBoxCustom, ref messageBoxType, ref caller, ref acceptFunc, ref cancelFunc, ref text, ref buttonNames);
		}
	}
	
	/// <summary>
	/// Leaving resets room, pre-room and party state and hides the team preview. The removal tries
	/// key 0, the offline local ID, before m_OurID, and offline mode is always switched off
	/// afterwards.
	/// </summary>
	private void OnRequestLeavePreRoom()
	{
		if (m_SentLogin && IsConnected())
		{
			RPCtoLobby("LPR");
		}
		
		RoomChange(false);
		PreRoomChange(false);
		PartyChange(false);
		
		string target = "TeamPlayerPreview";
		bool enable = false;
		Messenger<string, bool>.BroadcastToAllListeners(MsgKeys.EnablePlayerPreview, ref target, ref enable);
		
		if (m_PlayerInfoList.ContainsKey(0))
		{
			m_PlayerInfoList.Remove(0);
		}
		else if (m_PlayerInfoList.ContainsKey(m_OurID))
		{
			m_PlayerInfoList.Remove(m_OurID);
		}
		OfflineManager.SetOfflineMode(false);
	}
	
	private void OnGetIsInPreRoom(ref bool isInPreRoom)
	{
		isInPreRoom = m_InPreRoom;
	}
	
	/// <summary>
	/// Negative indices are ignored, so OnMapSelected's -1 for maps without a random ship changes
	/// nothing.
	/// </summary>
	private void OnSetLobbyShipType(ref int shipType)
	{
		if (shipType >= 0)
		{
			SendSelectShip(shipType);
		}
		else
			return;
	}
	
	private void OnSetLobbyShipSkin(ref int skinType)
	{
		SendSelectSkin(skinType);
	}
	
	private void OnSetLobbyWeaponType(ref int weaponType)
	{
		if (weaponType >= 0)
		{
			SendSelectWeapon(weaponType);
		}
		else
			return;
	}
	
	private void OnSetLobbyWeaponSkin(ref int skinType)
	{
		SendSelectWeaponSkin(skinType);
	}
	
	private void OnSetLobbyAvatarType(ref int avatarType)
	{
		if (avatarType >= 0)
		{
			SendSelectAvatar(avatarType);
		}
		else
			return;
	}
	
	private void OnSetLobbyAvatarSkin(ref int skinType)
	{
		SendSelectAvatarSkin(skinType);
	}
	
	/// <summary>
	/// Returns the local player's selection, or -1 when there is no local entry; the loop runs over
	/// a copy of the values.
	/// </summary>
	private void OnGetLobbyShipType(ref int shipType)
	{
		shipType = -1;
		foreach(PlayerInfo playerInfo in new List<PlayerInfo>(m_PlayerInfoList.Values))
		{
			if (playerInfo.IsLocalPlayer == true)
			{
				shipType = playerInfo.SelectedShip;
				break;
			}
		}
	}
	
	private void OnGetLobbyWeaponType(ref int weaponType)
	{
		weaponType = -1;
		foreach(PlayerInfo playerInfo in new List<PlayerInfo>(m_PlayerInfoList.Values))
		{
			if (playerInfo.IsLocalPlayer == true)
			{
				weaponType = playerInfo.SelectedWeapon;
				break;
			}
		}
	}
	
	private void OnGetLobbyAvatarType(ref int avatarType)
	{
		avatarType = -1;
		foreach(PlayerInfo playerInfo in new List<PlayerInfo>(m_PlayerInfoList.Values))
		{
			if (playerInfo.IsLocalPlayer == true)
			{
				avatarType = playerInfo.SelectedAvatar;
				break;
			}
		}
	}
	
	private void OnSetUserOpType(ref int opType, ref int slot)
	{
		SendSelectOp(opType, slot);
	}

	private void OnSetUserBoostType(ref int boostType, ref int slot)
	{
		SendSelectBoost(boostType, slot);
	}
	
	private void OnSetUserTech(ref string techLoadout)
	{
		if (!string.IsNullOrEmpty(techLoadout))
		{
			SendSelectTech(techLoadout);
		}
        else
        {
            return;
        }
	}
	
	/// <summary>
	/// Reports whether any teammate has this item and whether the local player is among them. Both
	/// outputs start false, so an unknown team yields false.
	/// </summary>
	private void OnGetShipSelection(ref int type, ref bool selected, ref bool localPlayer)
	{
		selected = false;
		localPlayer = false;
		foreach (PlayerInfo playerInfo in new List<PlayerInfo>(m_PlayerInfoList.Values))
		{
			if (playerInfo.Team == m_OurTeam && playerInfo.SelectedShip == type)
			{
				selected = true;
				localPlayer = localPlayer || playerInfo.IsLocalPlayer;
			}
		}
	}
	
	private void OnGetWeaponSelection(ref int type, ref bool selected, ref bool localPlayer)
	{
		selected = false;
		localPlayer = false;
		foreach (PlayerInfo playerInfo in new List<PlayerInfo>(m_PlayerInfoList.Values))
		{
			if (playerInfo.Team == m_OurTeam && playerInfo.SelectedWeapon == type)
			{
				selected = true;
				localPlayer = localPlayer || playerInfo.IsLocalPlayer;
			}
		}
	}
	
	private void OnGetAvatarSelection(ref int type, ref bool selected, ref bool localPlayer)
	{
		selected = false;
		localPlayer = false;
		foreach (PlayerInfo playerInfo in new List<PlayerInfo>(m_PlayerInfoList.Values))
		{
			if (playerInfo.Team == m_OurTeam && playerInfo.SelectedAvatar == type)
			{
				selected = true;
				localPlayer = localPlayer || playerInfo.IsLocalPlayer;
			}
		}
	}
	
	/// <summary>
	/// Leaves the lobby's queue or room without closing the connection. Offline it also withdraws a
	/// pending ready and switches offline mode off; disconnected online clients do nothing.
	/// </summary>
	private void OnRequestDisconnectFromLobby()
	{
		if (OfflineManager.IsOfflineMode())
		{
			CancelOfflineReadyStatus();
			
			RoomChange(false);
			QueueChange(false);
			
			OfflineManager.SetOfflineMode(false);
		}
		else if (IsConnected())
		{
			RPCtoLobby("ClientLeaveQueue");
			
			RoomChange(false);
			QueueChange(false);
		}
	}
	
	private void OnChatInputEntered(ref string message)
	{
		SendRoomChat(message);
	}
	
	/// <summary>
	/// Only a true value acts; there is no un-ready request here.
	/// </summary>
	private void OnSetReadyForMatch(ref bool ready)
	{
		if (ready)
		{
			SendReady();
		}
	}
	
	/// <summary>
	/// The ship list is copied into a new set on each call, whereas weapons and avatars return the
	/// live set, which the caller then shares with this object.
	/// </summary>
	private void OnGetFreeShipList(ref HashSet<int> optionIDs)
	{
		optionIDs = new HashSet<int>();
		for (int i = 0; i < m_AvailableShips.Count; ++i)
			optionIDs.Add(m_AvailableShips[i]);
	}
	
	private void OnGetFreeWeaponList(ref HashSet<int> optionIDs)
	{
		optionIDs = m_AvailableWeapons;
	}
	
	private void OnGetFreeAvatarList(ref HashSet<int> optionIDs)
	{
		optionIDs = m_AvailableAvatars;
	}
	
	/// <summary>
	/// Both the purchase and the combine handlers ask the server to refresh the account only when
	/// the operation succeeded.
	/// </summary>
	private void OnMadePurchase(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		if (response == QuavaVoAPI.PurchaseResponse.SUCCESS)
		{
			SendLobbyPurchaseNotification();
		}
	}
	
	private void OnCombineTierResponse(ref QuavaVoAPIModels.CombineTierResponse response, ref long endAccountID, ref int optionID, ref int parentID)
	{
		if (response.success)
		{
			SendLobbyPurchaseNotification();
		}
	}
	#endregion
	
	#region Single Player
	/// <summary>
	/// Resets per-match single-player data: drops the shared offline list, tells listeners a new
	/// scene is loading, and gives the offline player node fresh perk and boost slots while keeping
	/// their counts.
	/// </summary>
	public static void ClearLocalPlayerSettings()
	{
		sm_OfflinePlayerList = null;
		Messenger.BroadcastToAllListeners(MsgKeys.NewSceneLoading);
		
		PlayerNode localNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners(MsgKeys.GetOfflinePlayerNode, ref localNode);
		for (int i=0; i<localNode.m_Perks.Length; ++i)
		{
			localNode.m_Perks[i] = new PlayerNode.PerkData();
		}
		for (int i=0; i<localNode.m_Boosts.Length; ++i)
		{
			localNode.m_Boosts[i] = new PlayerNode.BoostData();
		}
	}

	/// <summary>
	/// Only acts if a listener returns the offline player node. The loaded ship instance, if any,
	/// is told to restore its stats from the reset node.
	/// </summary>
	public static void ResetLocalPlayerLevels()
	{
		PlayerNode localNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners(MsgKeys.GetOfflinePlayerNode, ref localNode);
		if (localNode != null)
		{
			localNode.ResetLoadoutLevels();
			localNode.Metrics.Level = 1;
			localNode.Metrics.XpEarned = 0;
			localNode.Metrics.Totals = new MetricsManager.MetricsData();
			localNode.Metrics.CurrentLevelTotals = new MetricsManager.MetricsData();
			localNode.Metrics.UnlockedAchievements = new Dictionary<string, MetricsManager.UnlockedAchievement>();
			
			// Changes made via the Dev menu will be sent to the ship that is currently controlled, not the node we just reset... This comes down to a command in the DevPanel to apply changes to the ride.
			if ((localNode.m_SpawnedObject != null) && (null != localNode.m_SpawnedObject.m_ShipInstance))
			{
				Messenger<PlayerNode>.Broadcast(localNode.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.RestoreStats, ref localNode, true);
			}
		}
	}
	
	/// <summary>
	/// Enters single-player mode and builds a one-player room locally. Adventure acts 0 with at
	/// least two required options go straight to the tutorial flow without opening character
	/// select. The local player is ID 0 on team 0 in a tutorial, otherwise a random team 0 or 1,
	/// and the free selections come from the options marked AutoSet.
	/// </summary>
	private void OnRequestJoinOfflineQueue()
	{
		OfflineManager.SetOfflineMode(true);
		
		bool goadventure = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
		bool gototutorial = goadventure && GlobalSettings.sAdventureAct == 0 && GlobalSettings.sAdventureRequiredOptions != null && GlobalSettings.sAdventureRequiredOptions.Length >= 2;
		
		ClearLocalPlayerSettings();
		Messenger.BroadcastToAllListeners(MsgKeys.JoinedLobbyQueue);
		
		QuavaVoAPIModels.UserRecord userInfo = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserInfo, ref userInfo);
		
		m_OurID = 0;
		m_OurTeam = -1;
		
		m_PlayerInfoList.Clear();
		
		BuildAvailableSelectionList("ship", out m_AvailableShips);
		BuildAvailableSelectionList("weapon", out m_AvailableWeapons);
		BuildAvailableSelectionList("avatar", out m_AvailableAvatars);
		
		m_InQueue = false;
		
		if(!gototutorial)
		{
			MainMenuManager.Menu selectMapMenu = MainMenuManager.Menu.CharacterSelect;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref selectMapMenu);
			
			RoomChange(true);
			PreRoomChange(true);
		}
		
		int[] surpriseOps = new int[] { -1, -1 };
		int[] surpriseBoosts = new int[] { -1, -1 };
		int surpriseTeam = TutorialManager.IsTutorialActive() ? 0 : UnityEngine.Random.Range(0,2);
		AddPlayer(m_OurID, userInfo != null ? userInfo.Handle : "Anonymous", false, -1, -1, -1, -1, -1, -1, surpriseOps, surpriseBoosts, surpriseTeam, 0,0,0);
		
		SelectDefaultAvatar();
		
		// Required adventure ships and weapons are applied through the same SetLobby* messages the
		// UI uses, which this object handles through the offline select path.
		if(goadventure && GlobalSettings.sAdventureRequiredOptions != null && GlobalSettings.sAdventureRequiredOptions.Length > 0)
		{
			for (int i=0; i<GlobalSettings.sAdventureRequiredOptions.Length; ++i)
			{
				int avindex = 0;
				
				QuavaVoAPIModels.Option newOption;
				if (QuavaVoAPIUtilities.GetOption(GlobalSettings.sAdventureRequiredOptions[i], out newOption))
				{
					if (newOption.Type == "ship")
					{
						Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref newOption.OptionID, ref avindex);
						Messenger<int>.BroadcastToAllListeners(MsgKeys.SetLobbyShipType, ref avindex);
					}
					else if (newOption.Type == "weapon")
					{
						Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref newOption.OptionID, ref avindex);
						Messenger<int>.BroadcastToAllListeners(MsgKeys.SetLobbyWeaponType, ref avindex);
					}
				}
			}
		}
		
		// Adventures start at once, before the map selection step below.
		if(goadventure)
		{
			BeginOfflineMatch();
		}
		
		UIPanel voteMapPanel = null;
		MainMenuManager.Menu selectMapMenu2 = MainMenuManager.Menu.MapVote;
		Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners(MsgKeys.GetPanelFromMainMenu, ref selectMapMenu2, ref voteMapPanel);
		
		QuavaVoAPIModels.UserRecord userInfo2 = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserInfo, ref userInfo2);
		bool isDev = userInfo2 != null ? userInfo2.IsDeveloper || userInfo2.IsAdmin : false;
		
		bool offline = OfflineManager.IsOfflineMode();
		// For ordinary single player, a single available map is selected automatically; with more
		// maps only developers or admins get the map vote panel.
		if (offline && !TutorialManager.IsTutorialActive() && !goadventure)
		{
			QuavaVoAPIModels.Option[] maps = Utilities.GetMapList(false);
			if (maps.Length == 1)
			{
				int mapID = maps[0].OptionID;
				Messenger<int>.BroadcastToAllListeners(MsgKeys.SinglePlayerMapSelected, ref mapID);
			}
			else if (isDev)
			{
				string preCheck = "SinglePlayer";
				Messenger<bool, string>.BroadcastToAllListeners(MsgKeys.ShowMapVotePanel, ref offline, ref preCheck);
			}
		}
		
		// Lets the boost UI choose its defaults now that the local player exists.
		Messenger.BroadcastToAllListeners(MsgKeys.DoAutoSelectBoost);
	}
	
	/// <summary>
	/// Sets the zone to load and announces the map. Maps flagged "rndship" force a random ship,
	/// reusing the last draw if one exists; other maps send -1, which OnSetLobbyShipType ignores.
	/// </summary>
	private void OnMapSelected(ref int selectedMapID)
	{
		m_SinglePlayerZoneName = Utilities.GetZoneMapNameByID(selectedMapID);

		Messenger<int>.BroadcastToAllListeners(MsgKeys.NextMapUpdated, ref selectedMapID);
		
		int shipIndex = -1;
		QuavaVoAPIModels.Option mapOption;
		bool gotMapOption = QuavaVoAPIUtilities.GetOption(selectedMapID, out mapOption);
		if (gotMapOption && mapOption.HasExtra("rndship"))
		{
			shipIndex = m_CurrentSinglePlayerARAMOptionIndex == -1 ? GetRandomShipIndex() : m_CurrentSinglePlayerARAMOptionIndex;
		}
		Messenger<int>.BroadcastToAllListeners(MsgKeys.SetLobbyShipType, ref shipIndex);
	}
	
	/// <summary>
	/// Builds a weighted pool in which each unlocked ship appears once per unit of its Count plus
	/// the counts of two child options, then draws up to pool-size times for an index different
	/// from lastSelected. A pool of A,A,B gives A a 2/3 chance per draw. If every draw matches
	/// lastSelected, or the pool is empty, it returns -1.
	/// </summary>
	private int GetRandomShipIndex(int lastSelected = -1)
	{
		List<int> unlockedShips = new List<int>();
		AddUnlockedShips(ref unlockedShips);
		
		int numOptions = unlockedShips.Count;
		List<int> unlockedUnusedOptionIDs = new List<int>();
		for (int i=0; i<numOptions; ++i)
		{
			int shipOptionID = unlockedShips[i];
			QuavaVoAPIModels.UserOption shipUserOption = null;
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserOption, ref shipOptionID, ref shipUserOption);
			if (shipUserOption != null)
			{
				for (int j=0; j<shipUserOption.Count; ++j)
				{
					unlockedUnusedOptionIDs.Add(shipOptionID);
				}
				QuavaVoAPIModels.UserOption subOp = null;
				if (shipUserOption.Children != null)
				{
					if (shipUserOption.Children.TryGetValue(5611, out subOp))
					{
						for (int j=0; j<subOp.Count; ++j)
						{
							unlockedUnusedOptionIDs.Add(shipOptionID);
						}
					}
					subOp = null;
					if (shipUserOption.Children.TryGetValue(5612, out subOp))
					{
						for (int j=0; j<subOp.Count; ++j)
						{
							unlockedUnusedOptionIDs.Add(shipOptionID);
						}
					}
				}
			}
		}
		numOptions = unlockedUnusedOptionIDs.Count;
		for (int i=0; i<numOptions; ++i)
		{
			int index = UnityEngine.Random.Range(0, numOptions);
			int shipIndex = -1;
			int optionID = unlockedUnusedOptionIDs[index];
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref optionID, ref shipIndex);
			
			if (shipIndex != lastSelected)
			{
				// Remembered so that OnMapSelected reuses the same ship until a reroll replaces
				// it.
				m_CurrentSinglePlayerARAMOptionIndex = shipIndex;
				return shipIndex;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Both overloads collect the IDs of options of the given type that are marked AutoSet; they
	/// differ only in the collection type produced.
	/// </summary>
	private void BuildAvailableSelectionList(string type, out HashSet<int> list)
	{
		list = new HashSet<int>();
		Dictionary<int, QuavaVoAPIModels.Option> results = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners(MsgKeys.EndAPI_GetOptionsByType, ref type, ref results);
		foreach (QuavaVoAPIModels.Option option in results.Values)
		{
			if (option.AutoSet)
				list.Add(option.OptionID);
		}
	}
	
	private void BuildAvailableSelectionList(string type, out List<int> list)
	{
		list = new List<int>();
		Dictionary<int, QuavaVoAPIModels.Option> results = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners(MsgKeys.EndAPI_GetOptionsByType, ref type, ref results);
		foreach (QuavaVoAPIModels.Option option in results.Values)
		{
			if (option.AutoSet)
				list.Add(option.OptionID);
		}
	}
	
	/// <summary>
	/// Skips ships flagged "hideAlways" and adds those that are AutoSet, have any tier owned, or
	/// all ships when running as a developer.
	/// </summary>
	private void AddUnlockedShips(ref List<int> list)
	{
		string type = "ship";
		Dictionary<int, QuavaVoAPIModels.Option> results = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners(MsgKeys.EndAPI_GetOptionsByType, ref type, ref results);
		
		foreach (QuavaVoAPIModels.Option option in results.Values)
		{
			if (option.HasExtra("hideAlways"))
			{
				continue;
			}
			else if (option.AutoSet || QuavaVoAPIUtilities.HasAnyTier(option.UserValues) || GlobalSettings.IsDev)
			{
				list.Add(option.OptionID);
			}
		}
	}
	
	/// <summary>
	/// Index 0 is the fallback avatar. A remembered index above 0 is kept only if the account owns
	/// its option.
	/// </summary>
	private void SelectDefaultAvatar()
	{
		int lastUsed = GlobalSettings.GetLastUsedAvatar();
		
		if (lastUsed > 0)
		{
			int avatarID = -1;
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetAvatarIDFromIndex, ref lastUsed, ref avatarID);
			if (!QuavaVoAPIUtilities.GetHasOption(avatarID))
				lastUsed = 0;
		}
		
		SendSelectAvatar(lastUsed);
	}
	#endregion
	
	#region Parties
	/// <summary>
	/// The same invitee can be invited again only after ten seconds: a second invite 4 s after the
	/// first shows a wait dialog. The time is recorded only when an invite is actually sent.
	/// </summary>
	private void OnRequestInviteToParty(ref long invitee)
	{
		if (m_SentLogin && IsConnected())
		{
			DateTime lastRequest;
			if (m_TeamRequests.TryGetValue(invitee, out lastRequest))
			{
				if ((DateTime.UtcNow - lastRequest).TotalSeconds < 10)
				{
					DialogOK(LocalizationManager.Translate("Error_Youneedtowaitafewseconds"));
					return;
				}
			}
			
			RPCtoLobby("PartyInvite", invitee);
			m_TeamRequests[invitee] = DateTime.UtcNow;
		}
		else
		{
			DialogOK(LocalizationManager.Translate("Error_Thegamemustbeconnectedtotheserver"));
		}
	}
	
	/// <summary>
	/// Online, leaving waits for the server's PartyLeave echo to change state; without a connection
	/// the party state is dropped locally at once.
	/// </summary>
	private void OnRequestLeaveParty()
	{
		if (m_InParty)
		{
			if (m_SentLogin && IsConnected())
			{
				RPCtoLobby("PartyLeave");
			}
			else
			{
				PartyChange(false);
			}
		}
	}
	
	/// <summary>
	/// When the status cannot be asked for, because the ID is not positive or we are not logged in
	/// and connected, listeners get an immediate offline, not-invitable answer with null names.
	/// </summary>
	private void OnRequestLobbyPlayerStatus(ref long accountID)
	{
		if (accountID > 0 && m_SentLogin && IsConnected())
		{
			RPCtoLobby("PlayerStatus", accountID);
		}
		else
		{
			bool online = false;		// can't check if disconnected
			bool canInvite = false;	// can't check if disconnected
			string nullUserAndHandle = null;
			Messenger<long, bool, bool, string, string>.BroadcastToAllListeners(MsgKeys.LobbyPlayerStatus, ref accountID, ref online, ref canInvite, ref nullUserAndHandle, ref nullUserAndHandle);
		}
	}
	
	/// <summary>
	/// Same fallback as the account ID version, with account ID -1 and the platform ID passed back
	/// unchanged.
	/// </summary>
	private void OnRequestLobbyPlayerStatus(ref string platformUserID)
	{
		
		if (!string.IsNullOrEmpty(platformUserID) && m_SentLogin && IsConnected())
		{
			RPCtoLobby("PlayerStatusByPlatformID", platformUserID, PlatformExtraInfo.GetPlatform(true));
		}
		else
		{
			bool online = false;		// can't check if disconnected
			bool canInvite = false;	// can't check if disconnected
			long accountID = - 1 ;	// can't check if disconnected
			string nullHandle = null;
			Messenger<long, bool, bool, string, string>.BroadcastToAllListeners(MsgKeys.LobbyPlayerStatus, ref accountID, ref online, ref canInvite, ref platformUserID, ref nullHandle);
		}
	}
	
	private void OnGetIsInLobby(ref bool inLobby)
	{
		inLobby = m_InRoom;
	}
	
	private void OnGetIsInQueue(ref bool inQueue)
	{
		inQueue = m_InQueue;
	}
	
	private void OnGetIsInParty(ref bool inParty)
	{
		inParty = m_InParty;
	}
	
	/// <summary>
	/// Matches on Uid. Entries from AddPlayer keep Uid -1, so only pre-room and party entries can
	/// match.
	/// </summary>
	private void OnGetIsPlayerInParty(ref long accountID, ref bool inParty)
	{
		inParty = false;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if (playerInfo.Uid == accountID)
			{
				inParty = true;
				break;
			}
		}
	}
	#endregion
	
	#region Local Player Level Data
	/// <summary>
	/// Mastery is read from local account data for offline selections; an index that does not map
	/// to an option gives -1.
	/// </summary>
	private int GetLocalMastery_Ship(int type)
	{
		int shipID = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref type, ref shipID);
		return shipID < 0 ? -1 : QuavaVoAPIUtilities.GetMasteryLevel(shipID);
	}
	
	private int GetLocalMastery_Weapon(int type)
	{
		int weaponID = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref type, ref weaponID);
		return weaponID < 0 ? -1 : QuavaVoAPIUtilities.GetMasteryLevel(weaponID);
	}
	
	private int GetLocalMastery_Avatar(int type)
	{
		return 0;
	}
	#endregion
	
	#region Queuing
	private void OnGetCurrentQueueType(ref NetworkLobbyBase.MatchTypes queueType)
	{
		queueType = m_CurrentQueueType;
	}
	#endregion
	
	#region Kick/Ban
	/// <summary>
	/// Ban and kick both send the same KickByEndAccountID request.
	/// </summary>
	private void OnBanPlayer(ref long endAccountID)
	{
		RPCtoLobby("KickByEndAccountID", endAccountID);
	}
	
	private void OnKickPlayer(ref long endAccountID)
	{
		RPCtoLobby("KickByEndAccountID", endAccountID);
	}
	#endregion

	#region Offline Mode
	/// <summary>
	/// Invoke with zero delay defers the start instead of calling BeginOfflineMatch inside the
	/// message dispatch.
	/// </summary>
	private void OnBeginOfflineMatchImmediate()
	{
		if (OfflineManager.IsOfflineMode())
		{
			Invoke("BeginOfflineMatch", 0.0f);
		}
		else
		{
			Debug.LogWarning("Can't begin offline match without being in offline mode!");
		}
	}
	#endregion
	
	#region Countdown Timer
	/// <summary>
	/// Extrapolates from the last update: 10 s remaining at time 100 reads as 6.5 s at time 103.5,
	/// and never goes below 0. An inactive timer reports 0.
	/// </summary>
	private void OnGetLobbyCountdownTimerStatus(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		ImminentLaunch = m_RoomTimerImminentLaunch;
		Active = m_RoomTimerActive;
		if (Active)
			TimeRemaining = Mathf.Max(0, m_RoomTimerRemainingAtLastUpdate - (Time.time - m_RoomTimerLastUpdate));
		else
			TimeRemaining = 0;
	}
	#endregion
	
	#region Reroll
	private void OnARAMRerollToServer()
	{
		RPCtoLobby("PlayerRerolled");
	}
	
	private void OnARAMRerollToSinglePlayer(ref int shipIndex, ref int lastSelected)
	{
		shipIndex = GetRandomShipIndex(lastSelected);
	}
	#endregion
	
	#region Map Preferences
	/// <summary>
	/// Map preferences are re-sent only while in a pre-room; OnRequestJoinQueue and
	/// OnRequestJoinPreRoom send them on their own.
	/// </summary>
	private void OnMapPrefsChanged()
	{
		if (m_SentLogin && IsConnected() && m_InPreRoom)
		{
			RPCtoLobby("MapPreferencesChanged", GlobalSettings.GetMapPreferencesString());
		}
	}
	private void OnPressedDragonPreselect()
	{
		m_IsPreselectingDragon = !m_IsPreselectingDragon;
	}
	
	private void OnPressedWeaponPreselect()
	{
		m_IsPreselectingWeapon = !m_IsPreselectingWeapon;
	}
	#endregion

	/// <summary>
	/// Ignoring is local only: positive IDs other than our own account are added, and SendChat then
	/// drops their lines.
	/// </summary>
	private void OnIgnorePlayerChat(ref long endIDToIgnore)
	{
		long localEndID = -1;
		Messenger<long>.BroadcastToAllListeners(MsgKeys.EndAPI_GetLocalAccountID, ref localEndID);
		if (endIDToIgnore > 0 && endIDToIgnore != localEndID)
		{
			m_IgnoredPlayers.Add(endIDToIgnore);
		}
	}
	
	#region Forge
	/// <summary>
	/// The three forge requests are only sent while logged in and connected; the answers arrive
	/// through the ForgeLoadout and ForgeDelta RPCs.
	/// </summary>
	private void OnRequestCurrentForgeLoadout(ref int weaponID)
	{
		if (m_SentLogin && IsConnected())
		{
			Debug.Log("Requesting Current Forge Loadout (" + weaponID + ")");
			RPCtoLobby("RequestForgeLoadout", weaponID);
		}
	}
	
	private void OnRequestUpgradeForgeElement(ref int weaponID, ref string forgeElement)
	{
		if (m_SentLogin && IsConnected())
		{
			Debug.Log("Requesting Upgrade Forge Element (" + weaponID + "): " + forgeElement);
			RPCtoLobby("RequestUpgradeForgeElement", weaponID, forgeElement);
		}
	}
	
	private void OnRequestFinishForgeElement(ref int weaponID, ref string forgeElement)
	{
		if (m_SentLogin && IsConnected())
		{
			Debug.Log("Requesting Finish Forge Element (" + weaponID + "): " + forgeElement);
			RPCtoLobby("RequestFinishForgeElement", weaponID, forgeElement);
		}
	}
	
	/// <summary>
	/// Also requires a local account ID, which stays -1 when no listener answers.
	/// </summary>
	private void OnRequestForgeCombine(ref int weaponOptionID)
	{
		long localAccountID = -1;
		Messenger<long>.BroadcastToAllListeners(MsgKeys.EndAPI_GetLocalAccountID, ref localAccountID);
		
		if (m_SentLogin && IsConnected() && localAccountID != -1)
		{
			Debug.Log("Requesting Forge Combine Weapon (" + weaponOptionID + ")");
			RPCtoLobby("CompleteForgeByCombine", localAccountID, weaponOptionID);
		}
	}
	
	/// <summary>
	/// The server's format is parsed and re-serialised into the local format before being stored.
	/// The forge UI is updated only when the weapon is the one currently open.
	/// </summary>
	[RPC]
	private void ForgeLoadout(int weaponID, string loadout)
	{
		Debug.Log("Received Forge Loadout (" + weaponID + "): " + loadout);
		ForgeLoadout result = new ForgeLoadout();
		result.FromStringServer(loadout);
		loadout = result.ToString();
		long endAccountID = -1;
		Messenger<long, int, string>.BroadcastToAllListeners(MsgKeys.EndAPI_UpdateForgeLoadoutLocal, ref endAccountID, ref weaponID, ref loadout);
		if (weaponID == ForgeManager.ActiveWeaponID)
		{
			Messenger<ForgeLoadout>.BroadcastToAllListeners(MsgKeys.SetCurrentForgeLoadout, ref result);
		}
	}
	
	[RPC]
	private void ForgeRequiresVisit(int[] weaponsRequiringAttention)
	{
		for (int i=0; i<weaponsRequiringAttention.Length; ++i)
		{
			Debug.Log("Weapon (" + weaponsRequiringAttention[i] + ") requires Forge Attention!");
		}
		Messenger<int[]>.BroadcastToAllListeners(MsgKeys.SetForgeRequiresVisitList, ref weaponsRequiringAttention);
	}
	
	/// <summary>
	/// Applies changed forge entries, each "key:value", to the active weapon's stored loadout. A
	/// value starting with '1' has its text from the third character on read as a tick count and
	/// replaced by an absolute end time: "1/600" becomes "1/" plus the current UTC ticks plus 600.
	/// An entry without a colon stores an empty value.
	/// </summary>
	[RPC]
	private void ForgeDelta(string[] modifiedElements)
	{
		long endAccountID = -1;
		string loadoutString = string.Empty;
		Messenger<long, int, string>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserForgeLoadout, ref endAccountID, ref ForgeManager.ActiveWeaponID, ref loadoutString);
		ForgeLoadout currentLoadout = new ForgeLoadout(loadoutString);
		for (int i=0; i<modifiedElements.Length; ++i)
		{
			string[] keyAndValue = modifiedElements[i].Split(new char[] {':'});
			if (keyAndValue.Length > 0)
			{
				if (keyAndValue.Length > 1)
				{
					// Starts the completion timer for forge elements that are in progress
					if (!string.IsNullOrEmpty(keyAndValue[1]) && keyAndValue[1][0] == '1')
					{
						keyAndValue[1] = "1/" + (DateTime.UtcNow.Ticks + long.Parse(keyAndValue[1].Substring(2))).ToString();
						modifiedElements[i] = keyAndValue[0] + ":" + keyAndValue[1];
					}
					currentLoadout.Entries[keyAndValue[0]] = keyAndValue[1];
				}
				else
				{
					currentLoadout.Entries[keyAndValue[0]] = string.Empty;
				}
				// Each element is queued for the forge UI in its possibly rewritten form, so
				// listeners see the absolute end time.
				Messenger<string>.BroadcastToAllListeners("QueueForgeElementChange", ref modifiedElements[i]);
			}
		}
		loadoutString = currentLoadout.ToString();
		Messenger<long, int, string>.BroadcastToAllListeners(MsgKeys.EndAPI_UpdateForgeLoadoutLocal, ref endAccountID, ref ForgeManager.ActiveWeaponID, ref loadoutString);
	}
	
	/// <summary>
	/// Both the reward and option reload RPCs reload only the account's options after two seconds,
	/// looked up through the local account ID.
	/// </summary>
	[RPC]
	private void ForgeReward()
	{
		Invoke("DelayedReloadAccount", 2.0f);
	}
	
	[RPC]
	private void ReloadUserOptions()
	{
		Invoke("DelayedReloadAccount", 2.0f);
	}
	
	private void DelayedReloadAccount()
	{
		//Reload account info for endAccountID;
		long endAccountID = -1;
		Messenger<long>.BroadcastToAllListeners(MsgKeys.EndAPI_GetLocalAccountID, ref endAccountID);
		QuavaVoAPIModels.LoadAccountFlags loadFlags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
		loadFlags.Options = true;
		Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners(MsgKeys.EndAPI_LoadAccount, ref endAccountID, ref loadFlags);
	}
	
	/// <summary>
	/// Finds the weapon's skin slot whose option is the forge skin and selects it when the weapon's
	/// forge loadout is complete or the debug flag forces it. It goes through the local SelectWSkin
	/// handler, so no server request is made.
	/// </summary>
	private void AutoSelectWeaponSkin(int weaponID)
	{
		if (weaponID >= 0 && null != m_ForgeDefinition)
		{
			int forgedSkinIndex = -1;
			PlayerShipListUI.SShipInfo weaponInfo = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetWeaponInfoFromIndex, ref weaponID, ref weaponInfo);
			if (weaponInfo != null && weaponInfo.skinInfo != null && weaponInfo.skinInfo.Length > 0)
			{
				for (int i=0; i<weaponInfo.skinInfo.Length; ++i)
				{
					if (weaponInfo.skinInfo[i].optionID == Constants.s_ForgeSkinID)
					{
						forgedSkinIndex = i;
						break;
					}
				}
			}
			if (forgedSkinIndex >= 0)
			{	
				long endID = -1;
				string forgingString = string.Empty;
				Messenger<long, int, string>.BroadcastToAllListeners(MsgKeys.EndAPI_GetUserForgeLoadout, ref endID, ref weaponInfo.optionID, ref forgingString);
				if (m_ForgeDefinition.m_DebugForceForgeSkins || m_ForgeDefinition.IsCompletelyForged(forgingString))
	            {
	                SelectWSkin(m_OurID, forgedSkinIndex);
	            }
			}
		}
	}
	#endregion
}
