/*
 * Runs the lobby server that game clients and game servers connect to over uLink, holding
 * per-state client tables, server pools, rooms, party invites and the chat groups. Awake reads the
 * lobby config file and keeps rereading it on a timer, and each read can change the frame rate or
 * start or cancel a shutdown. Start opens the network listener and schedules the periodic queue,
 * room, user-count, disconnect, maintenance and optional server-spawn checks. Connected peers are
 * first tagged as pending a version check in m_PeerIdentifiers, and disconnects are routed by that
 * tag. Account events from the API messenger feed the reward notices and rare-reward chat
 * announcements.
 */
using System;
using System.Collections.Generic;
using QuavaVo.Localization;
using uLink;
using UnityEngine;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
    public string m_ServerToken;

    public int m_MaxLobbyConnections = 1000;

    public bool debugModeNoGameServerConnection = false;

    public bool m_SendShipSelectionToEnemies = false;

    public bool debugModeAllowAllShips = false;

    public QuavaVoAPI m_QuavaVoAPI;

    public AIPlayerDefinitions m_BotDefinitions;

    public ForgeDefinition m_ForgeDefinition;

    public static int m_NewPlayerRatingAdjust = 100;

    public static int m_NewbQueueLvl = 0;

    /// <summary>
    /// The c_ selection tables are parallel arrays indexed by selection category: entry 0 belongs
    /// to ships, 1 to weapons and 2 to avatars, so all of them must keep the same order and length.
    /// </summary>
    protected static string[] c_GetSelectionIDFromIndex = new string[]
    {
        MsgKeys.GetShipIDFromIndex,
        MsgKeys.GetWeaponIDFromIndex,
        MsgKeys.GetAvatarIDFromIndex
    };

    protected static string[] c_GetSelectionCount = new string[]
    {
        MsgKeys.GetShipCount,
        MsgKeys.GetWeaponCount,
        MsgKeys.GetAvatarCount
    };

    protected static string[] c_GetInfoFromIndex = new string[]
    {
        MsgKeys.GetShipInfoFromIndex,
        MsgKeys.GetWeaponInfoFromIndex,
        MsgKeys.GetAvatarInfoFromIndex
    };

    protected static string[] c_RPCSendSelection = new string[]
    {
        "SelectShip",
        "SelectWeapon",
        "SelectAvatar"
    };

    protected static string[] c_RPCSendSelectionFail = new string[]
    {
        "SelectShipFail",
        "SelectWeaponFail",
        "SelectAvatarFail"
    };

    protected static string[] c_RPCSendSkinSelection = new string[]
    {
        "SelectSkin",
        "SelectWSkin",
        "SelectASkin"
    };

    protected static string[] c_RPCSendSkinSelectionFail = new string[]
    {
        "SelectSkinFail",
        "SelectWSkinFail",
        "SelectASkinFail"
    };

    /// <summary>
    /// Duplicate picks are allowed only in category 2 (avatars); ships and weapons at indices 0 and
    /// 1 are not.
    /// </summary>
    protected static bool[] c_AllowDuplicateSelections = new bool[]
    {
        false,
        false,
        true
    };

    protected int m_LobbyPort = -1;

    protected int m_MinClientsForRoomCreate = 1;

    protected List<KeyValuePair<int, int>> m_MinClientsForRoomCreateList = null;

    protected int m_MinClientsForMatchStart = 1;

    protected List<KeyValuePair<int, int>> m_MinClientsForMatchStartList = null;

    /// <summary>
    /// This and the other ByMatch arrays get one slot per value of NetworkLobbyBase.MatchTypes, so
    /// adding a match type grows them automatically.
    /// </summary>
    protected int[] m_MinClientsForRoomCreateByMatch = new int[Enum.GetValues(typeof(NetworkLobbyBase.MatchTypes)).Length];

    protected List<KeyValuePair<int, int>>[] m_MinClientsForRoomCreateListByMatch = new List<KeyValuePair<int, int>>[Enum.GetValues(typeof(NetworkLobbyBase.MatchTypes)).Length];

    protected int[] m_MinClientsForMatchStartByMatch = new int[Enum.GetValues(typeof(NetworkLobbyBase.MatchTypes)).Length];

    protected List<KeyValuePair<int, int>>[] m_MinClientsForMatchStartListByMatch = new List<KeyValuePair<int, int>>[Enum.GetValues(typeof(NetworkLobbyBase.MatchTypes)).Length];

    protected int m_MaxClientsForMatch = 10;

    protected int m_MaxServersPerMachine = 5;

    protected float m_QueueUpdatePeriod = 5f;

    protected float m_RoomUpdatePeriod = 1f;

    protected float m_ServerCheckPeriod = 5f;

    protected float m_SendUserCountPeriod = 3f;

    protected float m_CheckDisconnectedPlayersPeriod = 30f;

    protected int m_TargetFrameRate = 15;

    protected bool m_UseULinkFrameRateFix = true;

    protected bool m_UseFullRoomStartTimer = true;

    protected float m_FullRoomStartDelay = 60f;

    protected float m_ImminentLaunchDelay = 5f;

    protected float m_ServerInitialConnectWaitDelay = 30f;

    protected float m_NewServerConnectWaitDelay = 10f;

    protected bool m_LobbyCanSpawnServersDirectly = false;

    protected bool m_LobbyManagesServerSpawning = false;

    protected bool m_RequiresEvenTeams = false;

    protected int m_MinPartySizeForForcedMatchups = 3;

    protected float m_LargePartyWaitTimeThreshold = 600f;

    protected bool m_AllowDeveloperOnlyShips = true;

    protected bool m_AllowDeveloperOnlySkins = true;

    protected bool m_AllowDeveloperOnlyOps = true;

    protected bool m_RoomsInProgressRequireEvenJoins = true;

    protected float m_QueueMergeThreshold = 240f;

    /// <summary>
    /// Empty by default; Awake passes it to SetApiHost right after the first config read, so a
    /// config value reaches that first call.
    /// </summary>
    protected string m_ApiHost = string.Empty;

    protected string m_ApiLanguage;

    protected bool m_Shutdown;

    protected string m_ShutdownMessage = string.Empty;

    protected int m_ClientsInAvgWaitTime = 10;

    protected float m_OptionRefreshInterval;

    protected int m_RatingSlidePerInterval = 100;

    protected float m_RatingSlideInterval = 30f;

    protected int m_RatingInitialSlide = 100;

    protected int m_RoomRatingSlidePerInterval = 25;

    protected float m_RoomRatingSlideInterval = 15f;

    protected bool m_UseRoomCreateTimeForRating = false;

    protected List<int> m_RatingThresholdValues = new List<int>
    {
        1250
    };

    protected bool m_UseMetrics;

    protected int m_MaxPartySize = 2;

    protected int m_MaxDevPartySize = 5;

    protected int m_MinLevelForSoloPractice;

    protected bool m_MigratePartyLeaders = true;

    protected bool m_CreateBots = true;

    protected int m_OldChatMessageCount = 10;

    protected float m_OldChatMessageDuration = 300f;

    protected bool m_RequireValidSessionID = true;

    protected bool m_SkipCoopMatchFiltering = true;

    protected bool m_BanOnLeaveRoomEnabled;

    protected int m_BanRoomLeaverForMinutes = 5;

    protected float m_AllowableSecondsPerChat = 1f;

    protected int m_ChatSpamCountLimit = 5;

    protected int m_SpamMuteTimeInMinutes = 15;

    protected float m_SpamCountResetTimeSeconds = 15f;

    protected bool m_DevsCanSpamChat;

    protected bool m_ChatSplitByPlatform;

    protected int m_AnnounceTierRandomRewards = 3;

    protected float m_CheckMaintenanceInterval = 60f;

    /// <summary>
    /// Three sets, one for each entry of the three-category selection tables above.
    /// </summary>
    protected HashSet<int>[] m_GlobalAvailableShips = new HashSet<int>[]
    {
        new HashSet<int>(),
        new HashSet<int>(),
        new HashSet<int>()
    };

    protected bool m_OptionsLoaded;

    protected Dictionary<string, float> m_LastServerSpawnRequest = new Dictionary<string, float>();

    protected Queue<float> m_LastUserWaitTime = new Queue<float>();

    protected bool m_QueuedPlayersNeedUpdate;

    protected bool m_HasNotifiedShutdownComplete;

    protected bool m_WantToRefreshOptions;

    protected float m_LastPlayerLog;

    protected Queue<NetworkLobby_Lobby.ChatHistoryItem> m_RecentChatMessages = new Queue<NetworkLobby_Lobby.ChatHistoryItem>();

    protected GameObject m_ForgeUpdateParentObj;

    protected bool m_NeedToSendUserCountUpdate;

    protected Dictionary<int, List<int>> m_ChatGroups;

    protected string m_MaintenanceMessage = string.Empty;

    protected NetworkLobby_Lobby.LobbyMetrics m_LobbyMetrics = new NetworkLobby_Lobby.LobbyMetrics();

    protected float m_LastTimeMetricsSaved;

    /// <summary>
    /// Each client table is keyed by the client's NetworkPeer, so one peer has at most one
    /// ClientInfo per table.
    /// </summary>
    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_IdleClientList = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_QueuedClientList = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_QueuedClientListLevel1 = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_ClientsInRooms = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_ClientsInAdventure = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_ClientsInPreRoom = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_ClientsWaitingOnRejoin = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_ClientsWaitingOnUserInfo = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo> m_SoloClientList = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ClientInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ServerInfo> m_EmptyServerList = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ServerInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ServerInfo> m_AssignedServerList = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ServerInfo>();

    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.ServerInfo> m_ActiveServerList = new Dictionary<NetworkPeer, NetworkLobby_Lobby.ServerInfo>();

    protected List<NetworkLobby_Lobby.RoomInfo> m_RoomList = new List<NetworkLobby_Lobby.RoomInfo>();

    /// <summary>
    /// Every connected peer is tagged here: VersionPending on connect, then the tag is read on
    /// disconnect and by ConfirmPeerType.
    /// </summary>
    protected Dictionary<NetworkPeer, NetworkLobby_Lobby.NetworkPeerType> m_PeerIdentifiers = new Dictionary<NetworkPeer, NetworkLobby_Lobby.NetworkPeerType>();

    protected Dictionary<int, NetworkLobby_Lobby.PartyInvitation> m_PartyInvites = new Dictionary<int, NetworkLobby_Lobby.PartyInvitation>();

    protected int m_ClientIDCounter;

    protected int m_PartyRequestIDCounter;

    private Watchdog m_WatchDog;

    public static void HandleLog(string logString, string stackTrace, LogType type)
    {
    }

    protected static void LogChat(NetworkLobby_Lobby.ClientInfo chatSender, string chatMessage, string chatType, string locale)
    {
    }

    private static string GetLogPrefix()
    {
        return "Lobby-" + DateTime.Now.ToString("yyMMdd-HHmm-") + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
    }

    /// <summary>
    /// Registers the log callback and adds the watchdog before base.Awake, builds chat group 0 with
    /// every platform value, and then does the first config read.
    /// </summary>
    protected override void Awake()
    {
        Application.RegisterLogCallback(new Application.LogCallback(HandleLog));
        m_WatchDog = gameObject.AddComponent<Watchdog>();
        m_WatchDog.SetFilePrefix("Lobby-");
        base.Awake();
        m_ChatGroups = new Dictionary<int, List<int>>();
        // Chat group 0 holds the integer value of every PlatformExtraInfo.Platform member, so it
        // spans all platforms.
        Array platforms = Enum.GetValues(typeof(PlatformExtraInfo.Platform));
        List<int> allPlatforms = new List<int>();
        for (int i = 0; i < platforms.Length; i++)
        {
            allPlatforms.Add((int)platforms.GetValue(i));
        }
        m_ChatGroups.Add(0, allPlatforms);
        // The config is read before SetApiHost starts, so host and language values assigned while
        // processing the config are used by that coroutine.
        LoadConfigFile();
        StartCoroutine(SetApiHost(m_ApiHost, m_ApiLanguage));
        // The config is reread every 30 seconds, with the first reread 30 seconds after Awake, so
        // shutdown and other settings can change while the lobby runs.
        InvokeRepeating("LoadConfigFile", 30f, 30f);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected void OnEnable()
    {
        // User-info loads and user-info refreshes both lead to the same OnLoadUserInfo handler.
        Messenger<long>.AddListener(gameObject, "EndAPI:LoadUserInfoCompleteForUser", new Callback<long>(OnLoadUserInfo));
        Messenger<long>.AddListener(gameObject, "EndAPI:UserInfoRefreshedForUser", new Callback<long>(OnLoadUserInfo));
        Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", new Callback(OnLoadOptionsComplete));
        Messenger<long, QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdatedForUser", new Callback<long, QuavaVoAPIModels.UserOptionUpdateList>(OnUserOptionsUpdatedForUser));
        Messenger<long>.AddListener(gameObject, "ReloadUserOptions", new Callback<long>(OnReloadUserOptions));
    }

    protected void OnDisable()
    {
        // Each listener added in OnEnable is removed here with a callback for the same handler
        // method.
        Messenger<long>.RemoveListener(gameObject, "EndAPI:LoadUserInfoCompleteForUser", new Callback<long>(OnLoadUserInfo));
        Messenger<long>.RemoveListener(gameObject, "EndAPI:UserInfoRefreshedForUser", new Callback<long>(OnLoadUserInfo));
        Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", new Callback(OnLoadOptionsComplete));
        Messenger<long, QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdatedForUser", new Callback<long, QuavaVoAPIModels.UserOptionUpdateList>(OnUserOptionsUpdatedForUser));
        Messenger<long>.RemoveListener(gameObject, "ReloadUserOptions", new Callback<long>(OnReloadUserOptions));
    }

    protected void Start()
    {
        // Opens the network listener before any of the periodic jobs below are scheduled.
        InitializeLobby();
        if (!m_OptionsLoaded)
        {
            Dictionary<int, QuavaVoAPIModels.Option> allOptions = null;
            // The dictionary is passed by ref, so a listener can fill it; if it is still null,
            // m_OptionsLoaded stays false until OnLoadOptionsComplete sets it.
            Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetAllOptions", ref allOptions);
            m_OptionsLoaded = allOptions != null;
        }
        // Each job waits one full period before its first run, so for example UpdateQueues first
        // runs after 5 seconds at the default period.
        InvokeRepeating("UpdateQueues", m_QueueUpdatePeriod, m_QueueUpdatePeriod);
        InvokeRepeating("UpdateRooms", m_RoomUpdatePeriod, m_RoomUpdatePeriod);
        InvokeRepeating("CheckSendNumUsersInLobby", m_SendUserCountPeriod, m_SendUserCountPeriod);
        InvokeRepeating("CheckForDisconnectedPlayers", m_CheckDisconnectedPlayersPeriod, m_CheckDisconnectedPlayersPeriod);
        // The maintenance check first runs after a fixed 20 seconds and then repeats every
        // m_CheckMaintenanceInterval seconds (60 by default).
        InvokeRepeating("CheckForMaintenanceNews", 20f, m_CheckMaintenanceInterval);
        InvokeRepeating("UpdatePreRooms", m_RoomUpdatePeriod, m_RoomUpdatePeriod);
        m_WatchDog.StartWatchdog();
        // ServerCheck is scheduled only when the lobby manages server spawning, and its first run
        // waits m_ServerInitialConnectWaitDelay (30 seconds by default) instead of one check
        // period.
        if (m_LobbyManagesServerSpawning)
        {
            InvokeRepeating("ServerCheck", m_ServerInitialConnectWaitDelay, m_ServerCheckPeriod);
        }
    }

    private void OnLoadOptionsComplete()
    {
        m_OptionsLoaded = true;
    }

    /// <summary>
    /// Handles an options update for one account by doing two things: it checks for rare rewards to
    /// announce, and it sends a ForgeReward RPC to the account's client when any update raised a
    /// count.
    /// </summary>
    private void OnUserOptionsUpdatedForUser(ref long endAccountID, ref QuavaVoAPIModels.UserOptionUpdateList updateList)
    {
        NetworkLobby_Lobby.ClientInfo idleClient = null;
        // Only the idle client list is searched; if the account is not idle, idleClient stays null
        // and CheckForRareOptions announces nothing.
        GetClientByUid(m_IdleClientList, endAccountID, out idleClient);
        bool checkRareOptions = false;
        // Rare-option checks run only when some update in the batch has option ID 5622; in that
        // case every update in the batch is checked, not just that one.
        for (int i = 0; i < updateList.Updates.Count; i++)
        {
            if (updateList.Updates[i].UserOption.OptionID == 5622)
            {
                checkRareOptions = true;
            }
        }
        bool gainedOption = false;
        for (int i = 0; i < updateList.Updates.Count; i++)
        {
            QuavaVoAPIModels.UserOptionUpdate update = updateList.Updates[i];
            // A positive CountDelta in any single update is enough to send the reward notice.
            if (update.CountDelta > 0)
            {
                gainedOption = true;
            }
            if (checkRareOptions)
            {
                CheckForRareOptions(idleClient, update);
            }
        }
        List<NetworkLobby_Lobby.ClientInfo> clients;
        // Only the first matching ClientInfo is notified, and only if its peer is still connected.
        if (gainedOption && GetClientsInAnyList(endAccountID, out clients) && IsConnected(clients[0].Peer))
        {
            RPCtoPeer("ForgeReward", clients[0].Peer, new object[0]);
        }
    }

    /// <summary>
    /// Announces a rare reward to every idle client by sending a system chat line; nothing is sent
    /// when cInfo is null or neither option ID matches the tier setting.
    /// </summary>
    private void CheckForRareOptions(NetworkLobby_Lobby.ClientInfo cInfo, QuavaVoAPIModels.UserOptionUpdate update)
    {
        if (cInfo != null)
        {
            string announcement = null;
            // m_AnnounceTierRandomRewards selects which options get announced: 5611 needs a
            // setting of 2 or 3, and 5612 needs 1 to 3. With the default of 3 both are announced,
            // with 1 only 5612 is announced, and with 0 or 4 neither is.
            if (update.UserOption.OptionID == 5611 && m_AnnounceTierRandomRewards >= 2 && m_AnnounceTierRandomRewards <= 3)
            {
                announcement = LocalizationManager.Translate("Misc_DragonRewardGlobal", null, new object[] { cInfo.Username, QuavaVoAPIUtilities.GetTieredName(update.UserOption.ParentOptionID, 2, Locale.xx) });
            }
            else if (update.UserOption.OptionID == 5612 && m_AnnounceTierRandomRewards > 0 && m_AnnounceTierRandomRewards <= 3)
            {
                announcement = LocalizationManager.Translate("Misc_DragonRewardGlobal", null, new object[] { cInfo.Username, QuavaVoAPIUtilities.GetTieredName(update.UserOption.ParentOptionID, 3, Locale.xx) });
            }
            if (announcement != null)
            {
                // The announcement comes from a synthetic sender with an empty name, no flags and
                // Uid -999, so clients receive it through the normal IdleChat RPC shape.
                NetworkLobby_Lobby.ClientInfo systemSender = new NetworkLobby_Lobby.ClientInfo();
                systemSender.Username = string.Empty;
                systemSender.IsDeveloper = false;
                systemSender.IsPremium = false;
                systemSender.PlatformUserID = string.Empty;
                systemSender.IsAdmin = false;
                systemSender.Uid = -999L;
                foreach (NetworkLobby_Lobby.ClientInfo client in m_IdleClientList.Values)
                {
                    // The message goes to idle clients only; clients in queues, rooms or other
                    // lists do not receive it.
                    RPCtoPeer("IdleChat", client.Peer, new object[] { systemSender.Username, announcement, Locale.xx, systemSender.IsDeveloper, systemSender.IsPremium, systemSender.Uid, systemSender.PlatformUserID, false, systemSender.IsAdmin, systemSender.Platform });
                }
            }
        }
    }

    /// <summary>
    /// Asks the account's first matching client to reload its options, but only if that client is
    /// found in some list and is still connected.
    /// </summary>
    private void OnReloadUserOptions(ref long endAccountID)
    {
        List<NetworkLobby_Lobby.ClientInfo> clients;
        if (GetClientsInAnyList(endAccountID, out clients) && IsConnected(clients[0].Peer))
        {
            RPCtoPeer("ReloadUserOptions", clients[0].Peer, new object[0]);
        }
    }

    private void uLink_OnPeerConnected(NetworkPeer Player)
    {
        OnPeerConnected(Player);
    }

    private void uLink_OnPeerDisconnected(NetworkPeer Player)
    {
        OnPeerDisconnected(Player);
    }

    protected void InitializeLobby()
    {
        // A positive m_LobbyPort wins; otherwise the settings' default lobby port is used. For
        // example, the default m_LobbyPort of -1 falls through to m_Settings.m_DefaultLobbyPort.
        int port = m_LobbyPort > 0 ? m_LobbyPort : m_Settings.m_DefaultLobbyPort;
        Debug.Log(string.Concat(new object[] { "Initializing Lobby: Port ", port, ", Max Connections ", m_MaxLobbyConnections }));
        // Calls the overload that takes the connection limit and port; any result other than
        // NoError is reported through OnLobbyFailedToInitialize.
        uLink.NetworkConnectionError error = InitializeLobby(m_MaxLobbyConnections, port);
        if (error != uLink.NetworkConnectionError.NoError)
        {
            OnLobbyFailedToInitialize(error);
        }
    }

    protected void OnLobbyInitialized()
    {
        Debug.Log("Lobby Successfully Initialized");
    }

    protected void OnLobbyFailedToInitialize(uLink.NetworkConnectionError error)
    {
        Debug.LogError("Lobby Could Not Start: " + error);
    }

    protected void OnLobbyDisconnected()
    {
        Debug.Log("Lobby Terminated/Disconnected");
    }

    protected void OnPeerConnected(NetworkPeer peer)
    {
        Debug.Log(string.Concat(new object[] { "Lobby Received Peer Connection: ", peer.GetHashCode(), ",", HashPeer(peer) }));
        // Every new peer starts as VersionPending and is sent the lobby version in a VersionCheck
        // RPC; ConfirmPeerType rejects it for Client or Server checks while it keeps this tag.
        m_PeerIdentifiers[peer] = NetworkLobby_Lobby.NetworkPeerType.VersionPending;
        RPCtoPeer("VersionCheck", peer, new object[] { m_Settings.m_LobbyVersion });
    }

    protected void OnPeerDisconnected(NetworkPeer peer)
    {
        NetworkLobby_Lobby.NetworkPeerType peerType;
        // Servers and clients get their own cleanup, while pending or other tags are only logged;
        // the tag is removed only after the handler has run.
        if (m_PeerIdentifiers.TryGetValue(peer, out peerType))
        {
            if (peerType == NetworkLobby_Lobby.NetworkPeerType.Server)
            {
                OnServerDisconnected(peer);
            }
            else if (peerType == NetworkLobby_Lobby.NetworkPeerType.Client)
            {
                OnClientDisconnected(peer);
            }
            else if (peerType == NetworkLobby_Lobby.NetworkPeerType.VersionPending)
            {
                Debug.Log(string.Concat(new object[] { "Connection Pending Version Check Disconnected From Lobby: ", peer.GetHashCode(), ",", HashPeer(peer) }));
            }
            else
            {
                Debug.LogWarning(string.Concat(new object[] { "<UnknownType> Disconnected From Lobby: ", peer.GetHashCode(), ",", HashPeer(peer) }));
            }
            m_PeerIdentifiers.Remove(peer);
        }
        else
        {
            Debug.LogWarning(string.Concat(new object[] { "<Unknown> Disconnected From Lobby: ", peer.GetHashCode(), ",", HashPeer(peer) }));
            OnClientDisconnected(peer);
        }
    }

    /// <summary>
    /// True only when the peer is registered and its current tag equals the given type; an unknown
    /// peer always gives false.
    /// </summary>
    private bool ConfirmPeerType(NetworkPeer peer, NetworkLobby_Lobby.NetworkPeerType type)
    {
        NetworkLobby_Lobby.NetworkPeerType peerType;
        return m_PeerIdentifiers.TryGetValue(peer, out peerType) && peerType == type;
    }

    /// <summary>
    /// Reads the config as key=value lines and then applies the frame-rate and shutdown settings;
    /// UpdateDynamicSettings always runs last, even when the file could not be read.
    /// </summary>
    private void LoadConfigFile()
    {
        // Starts false on every read, so the lobby ends up not shutting down unless
        // ProcessConfigSetting sets this flag during the read. A missing file therefore cancels a
        // shutdown that is in progress.
        bool shutdown = false;
        string configPath = ConfigHelper.GetLobbyConfig();
        try
        {
            System.IO.StreamReader reader = System.IO.File.OpenText(configPath);
            if (reader != null)
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    // Only lines that split into exactly two parts are processed. For example,
                    // "a=b" is used, but "a" or "a=b=c" is skipped.
                    string[] parts = line.Split(new char[] { '=' });
                    if (parts.Length == 2)
                    {
                        ProcessConfigSetting(parts[0], parts[1], ref shutdown);
                    }
                }
                reader.Close();
            }
        }
        catch (Exception)
        {
            Debug.Log("No server config file found:" + configPath);
        }
        // With the uLink fix, only the fix's rate is set, and only when it differs. Without the
        // fix, a positive fix rate is reset to -1 and Application.targetFrameRate is used instead.
        if (m_UseULinkFrameRateFix)
        {
            if (m_TargetFrameRate != uLinkTargetFrameRateFix.targetFrameRate)
            {
                uLinkTargetFrameRateFix.SetTargetFrameRate(m_TargetFrameRate);
            }
        }
        else
        {
            if (uLinkTargetFrameRateFix.targetFrameRate > 0)
            {
                uLinkTargetFrameRateFix.SetTargetFrameRate(-1);
            }
            if (m_TargetFrameRate != Application.targetFrameRate)
            {
                Application.targetFrameRate = m_TargetFrameRate;
            }
        }
        // Shutdown is started or cancelled only when the newly read flag differs from the current
        // one, so repeated reads with the same value do nothing.
        if (m_Shutdown != shutdown)
        {
            m_Shutdown = shutdown;
            if (shutdown)
            {
                PrepareForShutdown();
            }
            else
            {
                CancelShutdown();
            }
        }
        UpdateDynamicSettings();
    }
}
