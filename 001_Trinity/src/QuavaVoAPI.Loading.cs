/*
 * Handles startup and load bookkeeping for the API component. Init sets up the cache and the
 * per-account records in m_Users. It may prefetch a socket policy for the server host, then starts
 * preloads or lazy loads and schedules periodic saving. Each m_Users entry tracks load progress in
 * three sets (queued, loading and loaded), which the helpers here read and update; the overloads
 * without an account ID use the shared entry 0. OnDisable detaches the message handlers listed in
 * it from the game object. DoUpdate runs on a timer to flush expired cache entries, send batched
 * requests and save options.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Security;
using System;
using System.Linq;
using QuavaVo.Localization;

public partial class QuavaVoAPI : MonoBehaviour
{
    /// <summary>
    /// Equals the key of the shared entry that Init puts in m_Users. Preload starts the options and
    /// shop-detail loads only when the local account ID equals it, so an ID of 0 loads them and a
    /// positive ID does not.
    /// </summary>
    private const long DragonAccountID = 0;

    /// <summary>
    /// Undoes the handler registrations only while m_Enabled is set, then clears it, so a second
    /// disable without re-enabling does nothing. Each call pairs a message name with its handler
    /// and that handler's parameter types.
    /// </summary>
    void OnDisable()
    {
        if (m_Enabled)
        {
            Messenger<bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.Refresh, OnRefresh);
            Messenger.RemoveListener(gameObject, QuavaVoAPI.Messages.RefreshLocalAccount, OnRefreshLocalAccount);
            Messenger<long>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetLocalAccountID, OnGetLocalAccountID);
            Messenger<bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.IsUserLoaded, OnIsUserLoaded);
            Messenger<bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.IsAwaitingSceneChangeRefresh, OnIsAwaitingSceneChangeRefresh);
            Messenger<string, long, string, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.SetExternalInfo, OnSetApiSettings);
            Messenger.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadFriends, OnLoadFriends);
            Messenger<long>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadFriendsForUser, OnLoadFriendsForUser);
            Messenger<QuavaVoAPIModels.FriendList>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetFriends, OnGetFriends);
            Messenger<long, QuavaVoAPIModels.FriendList>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetFriendsForUser, OnGetFriendsForUser);
            Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadAccount, OnLoadAccount);
            Messenger<QuavaVoAPIModels.GameRecord>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetGameInfo, OnGetGameInfo);
            Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetGameLevels, OnGetGameLevels);
            Messenger<short, QuavaVoAPIModels.GameLevel>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetGameLevel, OnGetGameLevel);
            Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetMasteryLevels, OnGetMasteryLevels);
            Messenger<short, QuavaVoAPIModels.GameLevel>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetMasteryLevel, OnGetMasteryLevel);
            Messenger<QuavaVoAPIModels.UserRecord>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserInfo, OnGetUserInfo);
            Messenger<long, QuavaVoAPIModels.UserRecord>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetSpecificUserInfo, OnGetSpecificUserInfo);
            Messenger<int, QuavaVoAPIModels.UserMastery>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserMastery, OnGetUserMastery);
            Messenger<long, int, QuavaVoAPIModels.UserMastery>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetSpecificUserMastery, OnGetSpecificUserMastery);
            Messenger<Dictionary<int, QuavaVoAPIModels.UserMastery>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserMasteries, OnGetUserMasteries);
            Messenger<long, Dictionary<int, QuavaVoAPIModels.UserMastery>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetSpecificUserMasteries, OnGetSpecificUserMasteries);
            Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserAppointments, OnGetUserAppointments);
            Messenger<long, List<QuavaVoAPIModels.UserAppointment>, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetSpecificUserAppointments, OnGetSpecificUserAppointments);
            Messenger<long, QuavaVoAPIModels.UserRecentRequests>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserRecentRequests, OnGetUserRecentRequests);
            Messenger<long, string, string[]>.RemoveListener(gameObject, QuavaVoAPI.Messages.SetUserRecentRequests, OnSetUserRecentRequests);
            Messenger<long, QuavaVoAPIModels.UserStreamLockouts>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserStreamLockouts, OnGetUserStreamLockouts);
            Messenger<long, List<QuavaVoAPIModels.UserDiscipline>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserDisciplines, OnGetUserDisciplines);
            Messenger<long, Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserForgeLoadouts, OnGetUserForgeLoadouts);
            Messenger<long, int, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserForgeLoadout, OnGetUserForgeLoadout);
            Messenger<int, QuavaVoAPIModels.Option>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetOption, OnGetOption);
            Messenger<int, QuavaVoAPIModels.UserOption>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserOption, OnGetUserOption);
            Messenger<long, int, QuavaVoAPIModels.UserOption>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetSpecificUserOption, OnGetSpecificUserOption);
            Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetOptionsByType, OnGetOptionsByType);
            Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetAllOptions, OnGetAllOptions);
            Messenger<int, int, float, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.SetOption, OnSetOption);
            Messenger<int, int, float, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.SaveOption, OnSaveOption);
            Messenger<long, int, int, float, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.SetOptionForUser, OnSetOptionForUser);
            Messenger<int, int, QuavaVoAPI.CurrencyType>.RemoveListener(gameObject, QuavaVoAPI.Messages.PurchaseOption, OnPurchaseOption);
            Messenger<int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.SellbackOption, OnSellbackOption);
            Messenger<int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.UseOption, OnUseOption);
            Messenger<int, int, bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.HasOption, OnHasOption);
            Messenger<long, int, int, bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.UserHasOption, OnUserHasOption);
            Messenger<Dictionary<int, QuavaVoAPIModels.UserOption>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetUserOptions, OnGetUserOptions);
            Messenger<long, Dictionary<int, QuavaVoAPIModels.UserOption>>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetSpecificUserOptions, OnGetSpecificUserOptions);
            Messenger.RemoveListener(gameObject, QuavaVoAPI.Messages.SaveUserOptions, SaveUserOptions);
            Messenger.RemoveListener(gameObject, QuavaVoAPI.Messages.SaveAllUserOptions, SaveAllUserOptions);
            Messenger<long>.RemoveListener(gameObject, QuavaVoAPI.Messages.SaveSpecificUserOptions, SaveSpecificUserOptions);

            //News
            Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetNewsByCategory, OnGetNewsByCategory);

            //Commerce
            Messenger<int>.RemoveListener(gameObject, QuavaVoAPI.Messages.InitPurchase, OnInitPurchase);
            Messenger<QuavaVoAPIModels.IapFinalizeRequest>.RemoveListener(gameObject, QuavaVoAPI.Messages.FinalizePurchase, OnFinalizePurchase);
            Messenger<int, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.VerifyPurchase, OnVerifyPurchase);
            Messenger.RemoveListener(gameObject, QuavaVoAPI.Messages.RefreshPurchase, OnRefreshPurchases);
            Messenger<string>.RemoveListener(gameObject, QuavaVoAPI.Messages.UsePromoCode, OnUsePromoCode);

            Messenger<long>.RemoveListener(gameObject, QuavaVoAPI.Messages.UnloadUser, OnUnloadUser);
            Messenger<string>.RemoveListener(gameObject, QuavaVoAPI.Messages.SetAppSettings, OnSetAppSettings);
            Messenger<string>.RemoveListener(gameObject, QuavaVoAPI.Messages.SetUserHandle, OnSetUserHandle);

            //Player Safe Save
            Messenger<long, QuavaVoAPI.QueuedRequest>.RemoveListener(gameObject, QuavaVoAPI.Messages.SafeSaveUser, OnSafeSaveUser);

            //Player reporting stats
            Messenger<QuavaVoAPIModels.PlayerReportData>.RemoveListener(gameObject, QuavaVoAPI.Messages.PlayerReport, OnPlayerReport);
            Messenger<int, int, bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestOfflineAchievement, OnRequestOfflineAchievement);
            Messenger.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestOfflineMatchStart, OnRequestOfflineMatchStart);
            Messenger<bool, int, int, float, int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestOfflineMatchFinish, OnRequestOfflineMatchFinish);
            Messenger<long, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestOnlineMatchFinish, OnRequestOnlineMatchFinish);
            Messenger<long, long, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestHonorPlayer, OnRequestHonorPlayer);

            Messenger.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestDailyGame, OnRequestDailyGame);
            Messenger<int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestNewDailyGame, OnRequestNewDailyGame);
            Messenger<int[]>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestCombineTech, OnRequestCombineTech);
            Messenger<long>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestFinishTechCombine, OnRequestFinishTechCombine);
            Messenger<int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestCollectForgeElement, OnRequestCollectForgeElement);
            Messenger<int, int, int, int, int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestStageComplete, OnRequestStageComplete);
            Messenger<int, int, int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestStageContinue, OnRequestStageContinue);
            Messenger<int, int, int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestStageChest, OnRequestStageChest);

            //Forge
            Messenger<long, int, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.UpdateForgeLoadout, OnUpdateForgeLoadout);
            Messenger<long, int, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.UpdateForgeLoadoutLocal, OnUpdateForgeLoadoutLocal);
            Messenger<long, int, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetForgeLoadout, OnGetForgeLoadout);
            Messenger<long, int, int, string>.RemoveListener(gameObject, QuavaVoAPI.Messages.ForgeOption, OnForgeOption);
            Messenger<long, int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.ForgeCombineOption, OnForgeCombineOption);
            Messenger<long, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.ForgeSmeltOption, OnForgeSmeltOption);

            //Social
            Messenger<string, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetSocialRequests, OnGetSocialRequests);
            Messenger<string, QuavaVoAPI.SocialRequestAction, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.AcceptSocialRequest, OnAcceptSocialRequest);
            Messenger<JavaScriptCommunicator.SocialRequest, Dictionary<string, string>, QuavaVoAPI.SocialRequestSource>.RemoveListener(gameObject, QuavaVoAPI.Messages.LogSocialRequest, OnLogSocialRequest);

            //Account Creation
            Messenger<QuavaVoAPIModels.CreateAccountRequest, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.CreateAccount, CreateAccount);

            //Metrics
            Messenger<string, short>.RemoveListener(gameObject, QuavaVoAPI.Messages.MetricsStartMatch, StartMetricsMatch);
            Messenger<QuavaVoAPIModels.SaveMatch, QuavaVoAPI.QueuedRequest>.RemoveListener(gameObject, QuavaVoAPI.Messages.MetricsSaveMatch, SaveMetricsMatch);

            Messenger<int, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDragonShopDetail, DragonLoadShopDetail);
            Messenger<int, QuavaVoAPIModels.DragonShopDetail>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetDragonShopDetail, OnGetShopDetail);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDragonPlayerStats, DragonLoadPlayerStats);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDragonPlayerMatches, DragonLoadPlayerMatches);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDragonPlayerAchievements, DragonLoadPlayerAchievements);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDragonMatch, DragonLoadMatch);
            Messenger<QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDragonLeaderboard, DragonLoadLeaderboard);
            Messenger<QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDragonRotations, DragonLoadRotations);

            Messenger<int, bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.WakeUpRestingOption, OnRequestWakeUpRestingOption);
            Messenger<int, bool>.RemoveListener(gameObject, QuavaVoAPI.Messages.RequestWakeUpRestingOption, OnRequestWakeUpRestingOptionElapsed);

            Messenger<long, int, int, string, PlatformExtraInfo.Platform>.RemoveListener(gameObject, QuavaVoAPI.Messages.BanPlayer, OnBanPlayer);

            Messenger<int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.FavoriteOptionChanged, OnFavoriteOptionChanged);
            Messenger<int, int>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetFavoriteOptions, OnGetFavoriteOptions);

            //Localization
            Messenger<string, Locale>.RemoveListener(gameObject, Messages.LoadLocalOptions, LoadOptionsLocal);

            Messenger<string, ResponseFormat, int, QuavaVoAPIModels.ResponseDelegate>.RemoveListener(gameObject, QuavaVoAPI.Messages.LoadDataFile, OnLoadDataFile);
            Messenger<DateTime>.RemoveListener(gameObject, QuavaVoAPI.Messages.GetGameInfoTimeStamp, OnGetGameInfoTimeStamp);

            Messenger<long, int, int>.RemoveListener(gameObject, Messages.RequestTierCombineOption, OnRequestTierCombineOption);

            Messenger.RemoveListener(gameObject, Messages.ReconcileAdventureRewards, OnReconcileAdventureRewards);

            // Cleared last, so the handlers count as detached only after every removal above has
            // run.
            m_Enabled = false;
        }
    }

    /// <summary>
    /// Runs once, because the m_Ready guard makes later calls return at once. The order matters:
    /// the cache is set up before any load, and m_Users exists before GetUserInfo is used. Preload
    /// runs before the anonymous user's load is marked finished, and before m_Ready is set and the
    /// ready message goes out.
    /// </summary>
    private void Init()
    {
        if (m_Ready)
            return;

        // Applied before Reset, so the reset already sees the configured disk-cache setting.
        QuavaVoAPICache.DiskCacheEnabled = m_AllowDiskCache;
        QuavaVoAPICache.Reset();

        // Replaced here, so any per-account entries that existed before Init are dropped.
        m_Users = new Dictionary<long, UserInfo>();
        // Entry 0 is the shared slot used by the load helpers' overloads that take no account ID.
        // It is added directly rather than through GetUserInfo, so its EndAccountID is not
        // assigned here.
        m_Users.Add(0L, new UserInfo());
        // When m_LocalUserID is 0 this returns the entry just added; for any other ID GetUserInfo
        // creates a new entry.
        m_LocalUser = GetUserInfo(m_LocalUserID);

        // An anonymous user gets a fixed handle and is marked as loaded locally, with no account
        // request. Its USER_INFO load is reported finished after Preload.
        if (m_LocalUserID == AnonymousAccountID)
        {
            ApiLog(LogLevel.WARNING, "Anonymous user");
            m_LocalUser = GetUserInfo(m_LocalUserID);
            m_LocalUser.m_UserInfo.Handle = "Dragonlord";
            m_LocalUser.AccountIsLoaded = true;
        }
        else if (m_LocalUserID > 0)
        {
            // The session token is copied onto the local user's entry only for a positive account
            // ID.
            m_LocalUser.m_UserToken = m_LocalUserToken;
        }
        
        if (!string.IsNullOrEmpty(m_Url))
        {
            if (Application.webSecurityEnabled && m_RequestType != QuavaVoAPIWWW.Type.WWW)
            {
                try
                {
                    Uri uri = new Uri(QuavaVoAPI.m_Url);
                    // The host name from m_Url is resolved to an IP address, and its string form
                    // is what the prefetch call and the log lines use.
                    System.Net.IPAddress address = uLink.NetworkUtility.ResolveAddress(uri.Host);
                    string s = address.ToString();

                    const int RETRY_COUNT = 5;
                    bool success = true;
                    // Makes up to RETRY_COUNT attempts. The loop stops at the first prefetch call
                    // that returns true, and that call sets success to false.
                    for (int rcount = 0; rcount < RETRY_COUNT; rcount++) {
                    	if (Security.PrefetchSocketPolicy(s, 843))
                    	{
                            success = false;
                            break;
                        }
                    }
                    if (success)
                    {
                        ApiLog(LogLevel.ERROR, "Socket Policy Prefetch Failure: " + s);
                    }
                    else
                    {
                        ApiLog(LogLevel.NOTIFICATION, "Socket Policy Prefetch Success: " + s);
                    }
                }
                catch (Exception e)
                {
                    ApiLog(LogLevel.ERROR, "URL Init Failure: " + e.ToString());
                }
            }
        }
        
        // Starts or records the first loads according to the three LoadStyle settings.
        Preload();

        // Reported only after Preload, so the anonymous account counts as a successful USER_INFO
        // load with an empty message and no request.
        if (m_LocalUserID == AnonymousAccountID)
        {
            LoadFinished(m_LocalUserID, LoadType.USER_INFO, true, string.Empty);
        }
        // In test mode a positive local account also has its friend list loaded at startup, using
        // the stored token.
        if (PlatformExtraInfo.IsTestMode() && m_LocalUserID > 0)
        {
            LoadFriends(m_LocalUserID, m_LocalUserToken);
        }

        // The timer starts only when options are saved remotely or locally. The interval is both
        // the first delay and the repeat period: 30 runs DoUpdate first at 30 seconds and then
        // every 30 seconds. InvokeRepeating finds DoUpdate by the string, so the string must stay
        // in step with the method name.
        if (m_SaveUserOptionsRemotely || m_SaveUserOptionsLocally)
        {
            InvokeRepeating("DoUpdate", m_SaveUserOptionsInterval, m_SaveUserOptionsInterval);
        }

        m_Ready = true;

        // m_Ready is set before this broadcast, so a listener that calls Init again in response
        // returns at once. The message name has to match what listeners register, letter case
        // included.
        Messenger.BroadcastToAllListeners("EndApi:Ready");
    }

    /// <summary>
    /// Each call flushes expired cache entries and sends batches unconditionally. It then saves
    /// only when remote or local option saving is configured.
    /// </summary>
    public void DoUpdate()
    {
        QuavaVoAPICache.FlushExpired();
        SendBatches();

        if (m_SaveUserOptionsRemotely || m_SaveUserOptionsLocally)
        {
            // A server agent saves options for all users. Any other agent saves just the local
            // user: it first writes the account info when that entry is dirty, then saves its
            // options.
            if (m_Agent == Agent.Server)
            {
                SaveAllUserOptions();
            }
            else
            {
                if (m_LocalUser.IsDirty)
                {
                    SaveUserInfo(m_LocalUser.m_UserInfo.EndAccountID, false);
                }

                SaveUserOptions();
            }
        }
    }

    /// <summary>
    /// Flushes the batched offline achievements, the only batch sent from here.
    /// </summary>
    public void SendBatches()
    {
        SendBatchedOfflineAchievements();
    }

    /// <summary>
    /// Get-or-create: an unknown ID gets a new UserInfo with EndAccountID filled in, and it is
    /// stored. So even read-only queries such as IsLoading or HasLoaded add an entry for an ID they
    /// have not seen.
    /// </summary>
    private UserInfo GetUserInfo(long EndAccountID)
    {
        UserInfo userInfo;
        if (!m_Users.TryGetValue(EndAccountID, out userInfo))
        {
            userInfo = new UserInfo();
            userInfo.m_UserInfo.EndAccountID = EndAccountID;
            m_Users.Add(EndAccountID, userInfo);
        }

        return userInfo;
    }

    /// <summary>
    /// Reloads the local account with the given flags only for a positive ID; 0 and negative IDs
    /// are skipped.
    /// </summary>
    private void Refresh(QuavaVoAPIModels.LoadAccountFlags loadFlags)
    {
        if (m_LocalUserID > 0)
        {
            LoadAccount(m_LocalUserID, loadFlags);
        }
    }

    /// <summary>
    /// forceWebLoad arrives by reference through the message. When it is set the whole cache is
    /// reset first, so the loads that follow start from an empty cache.
    /// </summary>
    private void OnRefresh(ref bool forceWebLoad)
    {
        if (forceWebLoad)
        {
            QuavaVoAPICache.Reset();
        }

        // Options are reloaded only if an earlier options load has finished, and never under
        // NONE.
        if (m_OptionsLoading != LoadStyle.NONE)
        {
            if (HasLoaded(LoadType.OPTIONS))
            {
                LoadOptions();
            }
        }

        // The local account is refreshed whether or not options were reloaded.
        OnRefreshLocalAccount();
    }

    /// <summary>
    /// Reloads the local account for positive IDs only, taking the forge-loadout flag from
    /// m_LoadForgeLoadouts.
    /// </summary>
    void OnRefreshLocalAccount()
    {
        if (m_LocalUserID > 0)
        {
            QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(true, m_LoadForgeLoadouts);
            flags.RecentRequests = false;   // Recent Requests ARE loaded, but as their own action, so don't load them here
            LoadAccount(m_LocalUserID, flags);
        }
    }

    /// <summary>
    /// Query handler: the caller's variable, passed by reference, receives the local account ID.
    /// </summary>
    void OnGetLocalAccountID(ref long ID)
    {
        ID = m_LocalUserID;
    }

    /// <summary>
    /// True when at least one of game info, options or user loading is set to PRELOAD.
    /// </summary>
    private bool NeedsToPreload()
    {
        return m_GameInfoLoading == LoadStyle.PRELOAD
            || m_OptionsLoading == LoadStyle.PRELOAD
            || LoadStyle.PRELOAD == m_UserLoading;
    }

    /// <summary>
    /// Takes one of two paths. With nothing set to PRELOAD, the preload-complete message goes out
    /// at once and only the LAZYLOAD sources start. Otherwise each PRELOAD source is recorded in
    /// m_Preloading and every source not set to NONE starts, LAZYLOAD ones included. Example: game
    /// info PRELOAD, options LAZYLOAD and user NONE give m_Preloading = {GAME_INFO}. LoadGameInfo
    /// is called, options load only if the local ID is 0, and no account loads.
    /// </summary>
    private void Preload()
    {
        if (!NeedsToPreload())
        {
            // Sent before the lazy loads begin, so listeners get it without waiting for any of
            // them.
            Messenger.BroadcastToAllListeners("EndAPI:PreloadComplete");

            if (m_GameInfoLoading == LoadStyle.LAZYLOAD)
            {
                LoadGameInfo();
            }
            if (m_OptionsLoading == LoadStyle.LAZYLOAD)
            {
                if (m_LocalUserID == DragonAccountID)
                {
                    LoadOptions();
                    LoadAllDragonShopDetails();
                }
            }
            if (m_UserLoading == LoadStyle.LAZYLOAD)
            {
                if (m_LocalUserID > 0)
                {
                    LoadAccount(m_LocalUserID, new QuavaVoAPIModels.LoadAccountFlags(true, m_LoadForgeLoadouts));
                }
            }
        }
        else
        {
            if (m_GameInfoLoading == LoadStyle.PRELOAD) m_Preloading.Add(LoadType.GAME_INFO);
            // Options preloading records two load types, OPTIONS and DRAGON_SHOP_DETAILS, matching
            // the two calls below. Both are recorded whatever the local account ID is.
            if (m_OptionsLoading == LoadStyle.PRELOAD) 
            {
                m_Preloading.Add(LoadType.OPTIONS);
                m_Preloading.Add(LoadType.DRAGON_SHOP_DETAILS);
            }
            if (m_UserLoading == LoadStyle.PRELOAD) m_Preloading.Add(LoadType.USER_INFO);

            if (m_GameInfoLoading != LoadStyle.NONE)
            {
                LoadGameInfo();
            }
            if (m_OptionsLoading != LoadStyle.NONE)
            {
                // Options and shop details load only for local account ID 0 (DragonAccountID); a
                // positive ID skips both.
                if (m_LocalUserID == DragonAccountID)
                {
                    LoadOptions();
                    LoadAllDragonShopDetails();
                }
            }
            // The account loads only for a positive local ID, with the same flags as the lazy
            // path.
            if (m_UserLoading != LoadStyle.NONE)
            {
                if (m_LocalUserID > 0)
                {
                    LoadAccount(m_LocalUserID, new QuavaVoAPIModels.LoadAccountFlags(true, m_LoadForgeLoadouts));
                }
            }
        }
    }

    /// <summary>
    /// Marks a load type as queued for an account at most once, so queueing it again keeps a single
    /// entry.
    /// </summary>
    private void QueueLoad(long EndAccountID, LoadType type)
    {
        UserInfo info = GetUserInfo(EndAccountID);
        if (!info.m_QueueLoading.Contains(type))
        {
            info.m_QueueLoading.Add(type);
        }
    }

    /// <summary>
    /// Reports whether the type is queued. With removeEntry set, a found entry is also consumed, so
    /// the next call returns false until the type is queued again.
    /// </summary>
    private bool IsLoadQueued(long EndAccountID, LoadType type, bool removeEntry)
    {
        UserInfo info = GetUserInfo(EndAccountID);

        bool found = info.m_QueueLoading.Contains(type);

        if (removeEntry && found)
        {
            info.m_QueueLoading.Remove(type);
        }

        return found;
    }

    /// <summary>
    /// Overload without an account ID; it checks the shared entry 0.
    /// </summary>
    private bool IsLoading(LoadType type)
    {
        return IsLoading(0L, type);
    }

    /// <summary>
    /// True once LoadStarted has added the type to this account's loading set and it is still
    /// there.
    /// </summary>
    private bool IsLoading(long EndAccountID, LoadType type)
    {
        UserInfo info = GetUserInfo(EndAccountID);
        return info.m_IsLoading.Contains(type);
    }

    /// <summary>
    /// Overload without an account ID; it checks the shared entry 0.
    /// </summary>
    private bool HasLoaded(LoadType type)
    {
        return HasLoaded(0L, type);
    }

    /// <summary>
    /// Looks in the account's loaded set. For an account not seen before it returns false after
    /// creating an empty entry.
    /// </summary>
    private bool HasLoaded(long EndAccountID, LoadType type)
    {
        UserInfo info = GetUserInfo(EndAccountID);
        return info.m_HasLoaded.Contains(type);
    }

    /// <summary>
    /// Overload without an account ID; it records the load on the shared entry 0.
    /// </summary>
    private void LoadStarted(LoadType type)
    {
        LoadStarted(0L, type);
    }

    /// <summary>
    /// Adds the type to the account's loading set, creating the account entry when needed.
    /// </summary>
    private void LoadStarted(long EndAccountID, LoadType type)
    {
        UserInfo info = GetUserInfo(EndAccountID);

        info.m_IsLoading.Add(type);
    }

    /// <summary>
    /// Shared-entry overload that forwards to the account-based LoadFinished with ID 0.
    /// </summary>
    private void LoadFinished(LoadType type, bool success, string msg)
    {
        LoadFinished(0L, type, success, msg);
    }
}
