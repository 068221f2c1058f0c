/*
 * Holds the settings and runtime state of a single persistent backend-API object, which game code
 * reaches only through string-named Messenger events with the "EndAPI:" prefix. Awake keeps the
 * first instance alive across scene loads and destroys any later copy, using a static flag.
 * OnEnable binds each event name to a handler method once per instance, then always requests a
 * local-first account refresh and marks a scene-change refresh as pending. Start publishes the IAP
 * prefix to a static and may broadcast test account details on "EndAPI:SetExternalInfo". Those
 * details go to the SetExternalInfo listener, which OnEnable registered earlier. Resuming from
 * pause flushes expired cache entries and runs the refresh handler again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using QuavaVo.Localization;
using Random = UnityEngine.Random;
using QuavaVo.Localization.Yaml;
using ControlFreak2;

public partial class QuavaVoAPI : MonoBehaviour 
{
	/// <summary>
	/// Threshold for ApiLog: a message is dropped when its level compares greater than this value,
	/// so the order of the LogLevel members decides what gets through.
	/// </summary>
	public LogLevel m_LogLevel = LogLevel.NOTIFICATION;
	
	/// <summary>
	/// Base URL for each Environment. The constructor argument 3 is only a starting capacity, and
	/// the dictionary grows to hold all five entries. Because the initializer calls Add, a repeated
	/// key would throw when the component is constructed.
	/// </summary>
	public Dictionary<Environment, string> m_ApiUrls = new Dictionary<Environment, string>( 3 )
	{
		{ Environment.LIVE, "https://www.game-api.example/api/" },
		{ Environment.PTS, "https://pts.game-api.example/api/" },
		{ Environment.DEV, "http://dev.game-api.example/api/" },
		{ Environment.MOBILE, "http://api.mobile.game-api.example/" },
		{ Environment.SYLELIX_LOCAL, "http://localhost:37748/" },
	};
	
	public string m_ApiKey = string.Empty;
	public string m_SecretKey = string.Empty;
	
	/// <summary>
	/// Chooses which environment the component targets.
	/// </summary>
	public Environment m_Environment;
	
	public Agent m_Agent;
	
	public ResponseFormat m_ResponseFormat;
	public RequestEncryption m_RequestEncryption;
	
	/// <summary>
	/// Each LoadStyle field sets how one category of data (options, game info, user) is loaded.
	/// </summary>
	public LoadStyle m_OptionsLoading;
	public LoadStyle m_GameInfoLoading;
	public LoadStyle m_UserLoading;
	
	/// <summary>
	/// These flags choose whether the optional level, mastery-level and forge-loadout data are
	/// loaded. m_LoadForgeLoadouts is also passed as doForgeLoadoutLoad to every refresh that
	/// OnEnable requests.
	/// </summary>
	public bool m_LoadGameLevels = false;
	public bool m_LoadMasteryLevels = false;
	public bool m_LoadForgeLoadouts = false;
	
	public bool m_CacheOptions = true;
	public bool m_CacheNews = false;
	/// <summary>
	/// 3600 seconds is one hour.
	/// </summary>
	public float m_CacheMaxSeconds = 3600f;
	/// <summary>
	/// Permits the cache to persist entries on disk.
	/// </summary>
	public bool m_AllowDiskCache = true;
	
	/// <summary>
	/// 30 seconds for each web request.
	/// </summary>
	public float m_WebTimeoutSeconds = 30f;
	
	/// <summary>
	/// Start picks one of these IDs with the int overload of Random.Range, which excludes its upper
	/// bound. With the one-element default, Range(0, 1) always returns index 0, so account 2448 is
	/// used. The array must hold at least one ID, because Range(0, 0) returns 0 and indexing an
	/// empty array throws.
	/// </summary>
	public int[] m_TestEndAccountIDs = new int[1]{ 2448 };
	/// <summary>
	/// Passed by ref in the Start broadcast, so a listener can overwrite this field directly.
	/// </summary>
	public string m_TestUserToken = string.Empty;
	
	public bool m_SaveUserOptionsLocally = false;
	public bool m_SaveUserOptionsRemotely = false;
	/// <summary>
	/// Interval between user-option saves, 10 seconds by default.
	/// </summary>
	public float m_SaveUserOptionsInterval = 10f;
	public bool m_ReloadAfterSaveUserOptions = true;
	
	/// <summary>
	/// When false, Start broadcasts the test account details itself. When true, that happens only
	/// if PlatformExtraInfo.IsTestMode() is true.
	/// </summary>
	public bool m_WaitForExternalSettings = false;
	
	public QuavaVoAPIWWW.Type m_RequestType;
	
	/// <summary>
	/// Start copies this into the static sIAPPrefix. GetIAPPrefix therefore returns null until
	/// Start has run, and reflects the inspector value of the surviving instance only.
	/// </summary>
	public string m_IapIdPrefix;
	
	public bool m_CompressResponses = true;

    public float m_ApiVersion = 1.1f;

    public bool m_UseBatching = true;

	public NetworkLobbySettings m_NetworkLobbySettings;
	
	/// <summary>
	/// Two negative sentinel account IDs, distinct from each other: one for an anonymous user and
	/// one for an account still being set up.
	/// </summary>
	public const long AnonymousAccountID = -999;
	public const long PendingAccountID = -998;

    public static string m_Url = null;
	
	public static QuavaVoAPIModels.GameRecord m_GameInfo = null;
	public static string sIAPPrefix;
    /// <summary>
    /// Set only by the first Awake. Destroyed duplicates never overwrite it.
    /// </summary>
    public static QuavaVoAPI s_Instance;

	public static string GetIAPPrefix()
	{
		return sIAPPrefix;
	}
	
    /// <summary>
    /// Static, so it is shared by every instance. Once the first Awake sets it, each later instance
    /// destroys its own GameObject. Nothing here resets it.
    /// </summary>
    static bool m_Init = false;
    /// <summary>
    /// Per-instance guard so listener registration in OnEnable happens only on the first enable.
    /// Later disable/enable cycles skip registration but still refresh.
    /// </summary>
    bool m_Enabled = false;
    /// <summary>
    /// Readiness flag for this instance.
    /// </summary>
    bool m_Ready = false;
    /// <summary>
    /// Level tables keyed by short level number.
    /// </summary>
    Dictionary<short, QuavaVoAPIModels.GameLevel> m_GameLevels;
    Dictionary<short, QuavaVoAPIModels.GameLevel> m_MasteryLevels;
    Dictionary<int, QuavaVoAPIModels.Option> m_Options;
    Dictionary<int, QuavaVoAPIModels.DragonShopDetail> m_ShopDetails;
    /// <summary>
    /// DateTime.MinValue serves as the "load not yet finished" value.
    /// </summary>
    DateTime m_ServerTimeAtLoadFinished = DateTime.MinValue;

    /// <summary>
    /// Default 1 lets only one URL request run at a time. The setter accepts any value without a
    /// check.
    /// </summary>
    private static int m_MaxRequests = 1;
    public static int MaxSimultaneousUrlRequests
    {
        get { return m_MaxRequests; }
        set { m_MaxRequests = value; }
    }
    /// <summary>
    /// Counts keyed by achievement ID, kept for batching.
    /// </summary>
    Dictionary<int, int> m_BatchedAchievements;
	
	// BEGIN locale stuff
	public static Dictionary<Locale, Dictionary<int, QuavaVoAPIModels.Option>> m_OptionsLocal;
	
	// END locale stuff
    Dictionary<string, Dictionary<int, QuavaVoAPIModels.Option>> m_OptionsByType = null;

    /// <summary>
    /// Filters by m_LogLevel and then routes the message to the matching Unity console channel. For
    /// example, with the default NOTIFICATION, a DEBUG message is logged only if DEBUG compares no
    /// greater than NOTIFICATION.
    /// </summary>
    private void ApiLog(LogLevel lvl, object message)
    {
        if (lvl > m_LogLevel)
        {
            return;
        }

        // IMPORTANT, NOTIFICATION and DEBUG all share Debug.Log. Any LogLevel value not named in a
        // case passes the filter but prints nothing.
        switch (lvl)
        {
            case LogLevel.IMPORTANT:
            case LogLevel.NOTIFICATION:
            case LogLevel.DEBUG:
                Debug.Log(message);
                break;
            case LogLevel.WARNING:
                Debug.LogWarning(message);
                break;
            case LogLevel.ERROR:
                Debug.LogError(message);
                break;
        }
    }
	
	/// <summary>
	/// Singleton setup. It runs before Start and before any other instance can register as the
	/// shared one.
	/// </summary>
	void Awake()
	{
		if ( !m_Init )
		{
			// DontDestroyOnLoad takes effect only on root GameObjects, so the object is detached
			// from its parent first.
			transform.parent = null;
			DontDestroyOnLoad( this.gameObject );
			m_Init = true;
            s_Instance = this;
		}
		else
		{
			// Destroys the duplicate in the same frame. Its Start never runs, and s_Instance and
			// sIAPPrefix stay those of the first instance.
			DestroyImmediate( this.gameObject );
		}
	}
	
	void Start()
	{
		// Published before the broadcast below, so any handler that reads the prefix already sees
		// it.
		sIAPPrefix = m_IapIdPrefix;
		
		// Test mode forces this path even when m_WaitForExternalSettings is true.
		if( PlatformExtraInfo.IsTestMode() || !m_WaitForExternalSettings ){
			// All four values are passed by ref, so listeners may rewrite them. Only
			// m_TestUserToken is a field, and changes to the other three are lost after the call.
			string webSource = "default";
			long userId = m_TestEndAccountIDs[Random.Range( 0, m_TestEndAccountIDs.Length )];
			string userHandle = null;
			// OnEnable runs before Start, so this component's own OnSetApiSettings listener is
			// already registered and receives the broadcast.
			Messenger<String, Int64, String, String>.BroadcastToAllListeners( "EndAPI:SetExternalInfo", ref webSource, ref userId, ref m_TestUserToken, ref userHandle ); 
		}
	}
	
	/// <summary>
	/// Runs only when the app resumes (paused is false). Nothing happens on pause itself.
	/// </summary>
	void OnApplicationPause( bool paused )
	{
		if ( !paused )
		{
			// Clears expired cache entries before the refresh, so the refresh does not read stale
			// data.
			QuavaVoAPICache.FlushExpired();
			
			// Passed by ref with the value false, so this resume refresh is not forced offline.
			bool forceOffline = false;
			OnRefresh( ref forceOffline );
		}
	}
	
	/// <summary>
	/// Registration is tied to this GameObject and guarded by m_Enabled. The refresh and the scene
	/// flag below run on every enable.
	/// </summary>
	void OnEnable()
	{
		if ( !m_Enabled )
		{
			// Each listener is keyed by the exact event string. A sender must use the same name
			// and the same generic parameter types, or the handler is not reached.
			Messenger<bool>.AddListener( base.gameObject, "EndAPI:Refresh", OnRefresh );
			Messenger.AddListener( base.gameObject, "EndAPI:RefreshLocalAccount", OnRefreshLocalAccount );
			Messenger<long>.AddListener( base.gameObject, "EndAPI:GetLocalAccountID", OnGetLocalAccountID );
			Messenger<bool>.AddListener( base.gameObject, "EndAPI:IsUserLoaded", OnIsUserLoaded );
			Messenger<bool>.AddListener( base.gameObject, "EndAPI:IsAwaitingSceneChangeRefresh", OnIsAwaitingSceneChangeRefresh );
			Messenger<String, Int64, String, String>.AddListener( base.gameObject, "EndAPI:SetExternalInfo", OnSetApiSettings );
			Messenger.AddListener( base.gameObject, "EndAPI:LoadFriends", OnLoadFriends );
			Messenger<long>.AddListener( base.gameObject, "EndAPI:LoadFriendsForUser", OnLoadFriendsForUser );
			Messenger<QuavaVoAPIModels.FriendList>.AddListener( base.gameObject, "EndAPI:GetFriends", OnGetFriends );
			Messenger<long, QuavaVoAPIModels.FriendList>.AddListener( base.gameObject, "EndAPI:GetFriendsForUser", OnGetFriendsForUser );
			Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.AddListener( base.gameObject, "EndAPI:LoadAccount", OnLoadAccount );
			Messenger<QuavaVoAPIModels.GameRecord>.AddListener( base.gameObject, "EndAPI:GetGameInfo", OnGetGameInfo );
			Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.AddListener( base.gameObject, "EndAPI:GetGameLevels", OnGetGameLevels );
            Messenger<short, QuavaVoAPIModels.GameLevel>.AddListener(base.gameObject, "EndAPI:GetGameLevel", OnGetGameLevel);
			Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.AddListener( base.gameObject, "EndAPI:GetMasteryLevels", OnGetMasteryLevels );
			Messenger<short, QuavaVoAPIModels.GameLevel>.AddListener( base.gameObject, "EndAPI:GetMasteryLevel", OnGetMasteryLevel );
			Messenger<QuavaVoAPIModels.UserRecord>.AddListener( base.gameObject, "EndAPI:GetUserInfo", OnGetUserInfo );
			Messenger<long, QuavaVoAPIModels.UserRecord>.AddListener( base.gameObject, "EndAPI:GetSpecificUserInfo", OnGetSpecificUserInfo );
			Messenger<int, QuavaVoAPIModels.UserMastery>.AddListener( base.gameObject, "EndAPI:GetUserMastery", OnGetUserMastery );
			Messenger<long, int, QuavaVoAPIModels.UserMastery>.AddListener( base.gameObject, "EndAPI:GetSpecificUserMastery", OnGetSpecificUserMastery );
			Messenger<Dictionary<int, QuavaVoAPIModels.UserMastery>>.AddListener( base.gameObject, "EndAPI:GetUserMasteries", OnGetUserMasteries );
			Messenger<long, Dictionary<int, QuavaVoAPIModels.UserMastery>>.AddListener( base.gameObject, "EndAPI:GetSpecificUserMasteries", OnGetSpecificUserMasteries );
			Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.AddListener( base.gameObject, "EndAPI:GetUserAppointments", OnGetUserAppointments );
			Messenger<long, List<QuavaVoAPIModels.UserAppointment>, int>.AddListener( base.gameObject, "EndAPI:GetSpecificUserAppointments", OnGetSpecificUserAppointments );
			Messenger<long, QuavaVoAPIModels.UserRecentRequests>.AddListener( base.gameObject, "EndAPI:GetUserRecentRequests", OnGetUserRecentRequests );
			Messenger<long, string, string[]>.AddListener( base.gameObject, "EndAPI:SetUserRecentRequests", OnSetUserRecentRequests );
			Messenger<long, QuavaVoAPIModels.UserStreamLockouts>.AddListener( base.gameObject, "EndAPI:GetUserStreamLockouts", OnGetUserStreamLockouts );
			Messenger<long, List<QuavaVoAPIModels.UserDiscipline>>.AddListener( base.gameObject, "EndAPI:GetUserDisciplines", OnGetUserDisciplines );
			Messenger<long, Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>>.AddListener( base.gameObject, "EndAPI:GetUserForgeLoadouts", OnGetUserForgeLoadouts );
			Messenger<long, int, string>.AddListener( base.gameObject, "EndAPI:GetUserForgeLoadout", OnGetUserForgeLoadout );
			Messenger<int, QuavaVoAPIModels.Option>.AddListener( base.gameObject, "EndAPI:GetOption", OnGetOption );
			Messenger<int, QuavaVoAPIModels.UserOption>.AddListener( base.gameObject, "EndAPI:GetUserOption", OnGetUserOption );
			Messenger<long, int, QuavaVoAPIModels.UserOption>.AddListener( base.gameObject, "EndAPI:GetSpecificUserOption", OnGetSpecificUserOption );
			Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.AddListener( base.gameObject, "EndAPI:GetOptionsByType", OnGetOptionsByType );
			Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.AddListener( base.gameObject, "EndAPI:GetAllOptions", OnGetAllOptions );
			Messenger<int, int, float, string>.AddListener( base.gameObject, "EndAPI:SetOption", OnSetOption );
			Messenger<int, int, float, string>.AddListener( base.gameObject, "EndAPI:SaveOption", OnSaveOption );
			Messenger<long, int, int, float, string>.AddListener( base.gameObject, "EndAPI:SetOptionForUser", OnSetOptionForUser );
			Messenger<int, int, CurrencyType>.AddListener( base.gameObject, "EndAPI:PurchaseOption", OnPurchaseOption );
			Messenger<int, int>.AddListener( base.gameObject, "EndAPI:SellbackOption", OnSellbackOption );
			Messenger<int, int>.AddListener( base.gameObject, "EndAPI:UseOption", OnUseOption );
			Messenger<int, int, bool>.AddListener( base.gameObject, "EndAPI:HasOption", OnHasOption );
			Messenger<long, int, int, bool>.AddListener( base.gameObject, "EndAPI:UserHasOption", OnUserHasOption );
			Messenger<Dictionary<int, QuavaVoAPIModels.UserOption>>.AddListener( base.gameObject, "EndAPI:GetUserOptions", OnGetUserOptions );
			Messenger<long, Dictionary<int, QuavaVoAPIModels.UserOption>>.AddListener( base.gameObject, "EndAPI:GetSpecificUserOptions", OnGetSpecificUserOptions );
			// The three save events call the save methods directly with no extra wrapper.
			Messenger.AddListener( base.gameObject, "EndAPI:SaveUserOptions", SaveUserOptions );
			Messenger.AddListener( base.gameObject, "EndAPI:SaveAllUserOptions", SaveAllUserOptions );
			Messenger<long>.AddListener( base.gameObject, "EndAPI:SaveSpecificUserOptions", SaveSpecificUserOptions );
			Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:GetNewsByCategory", OnGetNewsByCategory );
			Messenger<int>.AddListener( base.gameObject, "EndAPI:InitPurchase", OnInitPurchase );
			Messenger<QuavaVoAPIModels.IapFinalizeRequest>.AddListener( base.gameObject, "EndAPI:FinalizePurchase", OnFinalizePurchase );
			Messenger<int, string>.AddListener( base.gameObject, "EndAPI:VerifyPurchase", OnVerifyPurchase );
			Messenger.AddListener( base.gameObject, "EndAPI:RefreshPurchase", OnRefreshPurchases );
			Messenger<string>.AddListener( base.gameObject, "EndAPI:RedeemPromoCode", OnUsePromoCode );
			Messenger<long>.AddListener( base.gameObject, "EndAPI:UnloadUser", OnUnloadUser );
			Messenger<string>.AddListener( base.gameObject, "EndAPI:SetAppSettings", OnSetAppSettings );
			Messenger<string>.AddListener( base.gameObject, "EndAPI:SetUserHandle", OnSetUserHandle );
			Messenger<long, QueuedRequest>.AddListener( base.gameObject, "EndAPI:SafeSaveUser", OnSafeSaveUser );
			Messenger<QuavaVoAPIModels.PlayerReportData>.AddListener( base.gameObject, "EndAPI:PlayerReport", OnPlayerReport );
			Messenger<int, int, bool>.AddListener( base.gameObject, "EndAPI:RequestOfflineAchievement", OnRequestOfflineAchievement );
			Messenger.AddListener( base.gameObject, "EndAPI:RequestOfflineMatchStart", OnRequestOfflineMatchStart );
			Messenger<bool, int, int, float, int, int>.AddListener( base.gameObject, "EndAPI:RequestOfflineMatchFinish", OnRequestOfflineMatchFinish );
			Messenger<long, int>.AddListener( base.gameObject, "EndAPI:RequestOnlineMatchFinish", OnRequestOnlineMatchFinish );
            Messenger<long, long, int>.AddListener(base.gameObject, "EndAPI:RequestHonorPlayer", OnRequestHonorPlayer);
			Messenger.AddListener( base.gameObject, "EndAPI:RequestDailyGame", OnRequestDailyGame );
			Messenger<int>.AddListener( base.gameObject, "EndAPI:RequestNewDailyGame", OnRequestNewDailyGame );
			Messenger<int[]>.AddListener( base.gameObject, "EndAPI:RequestCombineTech", OnRequestCombineTech );
			Messenger<long>.AddListener( base.gameObject, "EndAPI:RequestFinishTechCombine", OnRequestFinishTechCombine );
			Messenger<int>.AddListener( base.gameObject, "EndAPI:RequestCollectForgeElement", OnRequestCollectForgeElement );
			Messenger<int, int, int, int, int, int>.AddListener( base.gameObject, "EndAPI:RequestStageComplete", OnRequestStageComplete );
			Messenger<int, int, int, int>.AddListener( base.gameObject, "EndAPI:RequestStageContinue", OnRequestStageContinue );
			Messenger<int, int, int, int>.AddListener( base.gameObject, "EndAPI:RequestStageChest", OnRequestStageChest );
			Messenger<long, int, string>.AddListener( base.gameObject, "EndAPI:UpdateForgeLoadout", OnUpdateForgeLoadout );
			Messenger<long, int, string>.AddListener( base.gameObject, "EndAPI:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal );
			Messenger<long, int, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:GetForgeLoadout", OnGetForgeLoadout );
			Messenger<long, int, int, string>.AddListener( base.gameObject, "EndAPI:ForgeOption", OnForgeOption );
			Messenger<long, int, int>.AddListener( base.gameObject, "EndAPI:ForgeCombineOption", OnForgeCombineOption );
			Messenger<long, int>.AddListener( base.gameObject, "EndAPI:ForgeSmeltOption", OnForgeSmeltOption );
			Messenger<string, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:GetSocialRequests", OnGetSocialRequests );
			Messenger<string, SocialRequestAction, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:AcceptSocialRequest", OnAcceptSocialRequest );
			Messenger<JavaScriptCommunicator.SocialRequest, Dictionary<string, string>, SocialRequestSource>.AddListener( base.gameObject, "EndAPI:LogSocialRequest", OnLogSocialRequest );
			Messenger<QuavaVoAPIModels.CreateAccountRequest, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:CreateAccount", CreateAccount );
			Messenger<string, short>.AddListener( base.gameObject, "EndAPI:MetricsStartMatch", StartMetricsMatch );
			Messenger<QuavaVoAPIModels.SaveMatch, QueuedRequest>.AddListener( base.gameObject, "EndAPI:MetricsSaveMatch", SaveMetricsMatch );
    		Messenger<int, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDragonShopDetail", DragonLoadShopDetail );
			Messenger<int, QuavaVoAPIModels.DragonShopDetail>.AddListener( base.gameObject, "EndAPI:GetDragonShopDetail", OnGetShopDetail );
    		Messenger<long, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDragonPlayerStats", DragonLoadPlayerStats );
    		Messenger<long, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDragonPlayerMatches", DragonLoadPlayerMatches );
    		Messenger<long, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDragonPlayerAchievements", DragonLoadPlayerAchievements );
    		Messenger<long, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDragonMatch", DragonLoadMatch );
    		Messenger<QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDragonLeaderboard", DragonLoadLeaderboard );
    		Messenger<QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDragonRotations", DragonLoadRotations );
			Messenger<int, bool>.AddListener( base.gameObject, "EndAPI:WakeUpRestingOption", OnRequestWakeUpRestingOption );
			Messenger<int, bool>.AddListener( base.gameObject, "EndAPI:RequestWakeUpRestingOption", OnRequestWakeUpRestingOptionElapsed );
			Messenger<long, int, int, string, PlatformExtraInfo.Platform>.AddListener( base.gameObject, "EndAPI:BanPlayer", OnBanPlayer );
			Messenger<int, int>.AddListener( base.gameObject, "EndAPI:FavoriteOptionChanged", OnFavoriteOptionChanged );
			Messenger<int, int>.AddListener( base.gameObject, "EndAPI:GetFavoriteOptions", OnGetFavoriteOptions );
			Messenger<string, Locale>.AddListener( base.gameObject, "EndAPI:LoadLocalOptions", LoadOptionsLocal );
			Messenger<string, ResponseFormat, int, QuavaVoAPIModels.ResponseDelegate>.AddListener( base.gameObject, "EndAPI:LoadDataFile", OnLoadDataFile );
			Messenger<DateTime>.AddListener( base.gameObject, "EndAPI:GetGameInfoTimeStamp", OnGetGameInfoTimeStamp );
			Messenger<long, int, int>.AddListener( base.gameObject, "EndAPI:RequestTierCombineOption", OnRequestTierCombineOption );
			Messenger.AddListener( base.gameObject, "EndAPI:ReconcileAdventureRewards", OnReconcileAdventureRewards );
			// Set only after every listener is added, so a later enable does not register them
			// twice.
			m_Enabled = true;
		}

		// forceLocal requests a local load first on every enable, including when the component is
		// re-enabled later.
		Refresh( new QuavaVoAPIModels.LoadAccountFlags( forceLocal: true, doForgeLoadoutLoad: m_LoadForgeLoadouts ) );
		
		// Marks that a refresh is still due after a scene change. The IsAwaitingSceneChangeRefresh
		// event reports this field.
		m_SceneChangeAwaitingRefresh = true;
    }
    /// <summary>
    /// URL requests wait here when they cannot start at once. The 10 is only a starting capacity.
    /// </summary>
    Queue<QueuedURLRequest> m_QueuedRequests = new Queue<QueuedURLRequest>( 10 );
    /// <summary>
    /// Count of requests in flight, meant to be compared with MaxSimultaneousUrlRequests.
    /// </summary>
    int m_CurrentRequests = 0;

	bool m_PolicySuccess = false;
	
    /// <summary>
    /// Per-user data keyed by account ID. The local user is tracked separately by m_LocalUserID,
    /// m_LocalUser and m_LocalUserToken.
    /// </summary>
    Dictionary<long, UserInfo> m_Users = new Dictionary<long, UserInfo>();
    long m_LocalUserID;
    UserInfo m_LocalUser;
    string m_LocalUserToken;
	bool m_SceneChangeAwaitingRefresh = false;
	/// <summary>
	/// Load categories still being preloaded, with an error message recorded per category in
	/// m_PreloadError.
	/// </summary>
	List<LoadType> m_Preloading = new List<LoadType>();
	Dictionary<LoadType, string> m_PreloadError = new Dictionary<LoadType, string>();

	/// <summary>
	/// Option ID of the payment currently in progress.
	/// </summary>
	int m_PendingPaymentOptionID;
}
