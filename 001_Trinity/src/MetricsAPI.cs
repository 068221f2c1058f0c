/*
 * Routes game telemetry to up to three analytics SDKs (the GA, FlurryInterface and Localytics
 * classes), and on the server hands match start and finish data to other listeners through
 * Messenger broadcasts. One instance survives scene loads; the SDKs start only when the
 * "EndAPI:SetExternalInfo" message arrives, and that sets the static tracking flags every static
 * logger checks. Server-only calls cover match data; client-only calls cover kills, deaths, levels
 * and upgrades. Client events can be queued with waitForNextArea and are flushed on the next scene
 * load, after the new area has been set. Static calls made before this component's Start are
 * ignored, because s_MetricsEnabled stays false until then.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using QuavaVo.Localization;
using QuavaVo.Achievements;
using QuavaVo.GameEvents;
using QuavaVo.Events.Holidays;

public class MetricsAPI : MonoBehaviour
{
    /// <summary>
    /// Set only by the Init methods. While a flag is false, the static loggers skip that SDK
    /// entirely.
    /// </summary>
    private static bool s_GameAnalyticsTracking = false;
    private static bool s_FlurryTracking = false;
    private static bool s_LocalyticsTracking = false;

    /// <summary>
    /// Session ID used by the two-argument LogEvent overload; it starts at 1 and nothing shown
    /// changes it.
    /// </summary>
    public static long s_SessionID = 1;
    /// <summary>
    /// Written by SetMatchID and copied into the SaveMatch built by FinishMatch, so it must be set
    /// before FinishMatch runs.
    /// </summary>
    public static long s_MatchID = 0;
    /// <summary>
    /// Area name stored by SetPendingGameStart; OnLevelWasLoaded uses it instead of the scene name
    /// and then clears it.
    /// </summary>
    public static string s_PendingArea = null;
    /// <summary>
    /// Static copy of m_MetricsEnabled, made in Start.
    /// </summary>
    public static bool s_MetricsEnabled;

    /// <summary>
    /// Events queued with waitForNextArea; LogPendingEvents sends them and empties the list.
    /// </summary>
    private static List<PendingEvent> s_PendingEvents = new List<PendingEvent>();

    public bool m_GameAnalyticsEnabled = false;
    /// <summary>
    /// Platforms on which the GameAnalytics tracker prefab gets instantiated.
    /// </summary>
    public PlatformExtraInfo.Platform[] m_GameAnalyticsPlatforms;
    public GameObject m_GameAnalyticsTracker;

    public bool m_FlurryEnabled = false;
    public MetricsApiSettings[] m_FlurryPlatforms;

    public bool m_LocalyticsEnabled = false;
    public MetricsApiSettings[] m_LocalyticsPlatforms;

    public bool m_MetricsEnabled = true;
    public float m_SaveMetricsInterval = 30.0f;

    /// <summary>
    /// Keeps OnEnable and OnDisable paired, so the listener is added once and removed once per
    /// enable cycle.
    /// </summary>
    private bool m_RegisteredMessages = false;
    /// <summary>
    /// Static so every later instance sees it; it is never reset, so only the first instance is
    /// ever kept.
    /// </summary>
    private static bool s_Init = false;

    #region [Types]

    /// <summary>
    /// One candidate SDK key per platform and environment, picked by
    /// GetApiSettingsForCurrentPlatform. LogEvents only controls the tracking flag; the SDK session
    /// starts either way.
    /// </summary>
    [Serializable]
    public class MetricsApiSettings
    {
        public PlatformExtraInfo.Platform Platform;
        public bool ForIpad;
        public QuavaVoAPI.Environment Environment;
        public string ApiKey = string.Empty;
        public bool LogEvents = true;
    }

    /// <summary>
    /// Reset assigns new lists rather than clearing the old ones, so any reference taken to a
    /// previous list keeps its contents.
    /// </summary>
    private class MetricsStore
    {
        public List<MatchPlayer> MatchPlayers;
        public List<PlayerUpdate> PlayerUpdates;
        public List<MetricsEvent> Events;
        public List<MetricsKillOrDeath> Kills;
        public List<MetricsKillOrDeath> Deaths;
        public List<MetricsLevel> Levels;
        public List<MetricsUpgrade> Upgrades;

        public MetricsStore()
        {
            Reset();
        }

        /// <summary>
        /// True when at least one of the seven lists has an entry.
        /// </summary>
        public bool HasData
        {
            get
            {
                return (this.PlayerUpdates.Count > 0
                    || this.MatchPlayers.Count > 0
                    || this.Events.Count > 0
                    || this.Kills.Count > 0
                    || this.Deaths.Count > 0
                    || this.Levels.Count > 0
                    || this.Upgrades.Count > 0);
            }
        }

        public void Reset()
        {
            this.MatchPlayers = new List<MatchPlayer>();
            this.PlayerUpdates = new List<PlayerUpdate>();
            this.Events = new List<MetricsEvent>();
            this.Kills = new List<MetricsKillOrDeath>();
            this.Deaths = new List<MetricsKillOrDeath>();
            this.Levels = new List<MetricsLevel>();
            this.Upgrades = new List<MetricsUpgrade>();
        }
    }

    private class MatchPlayer
    {
        public long MatchID { get; set; }
        public long SessionID { get; set; }
        public int ShipOptionID { get; set; }
        public int WeaponOptionID { get; set; }
        public short Team { get; set; }
        public byte ShipMasteryLevel { get; set; }
        public byte WeaponMasteryLevel { get; set; }
    }

    private class PlayerUpdate
    {
        public long MatchID { get; set; }
        public long SessionID { get; set; }
        public short Score { get; set; }
        public short Afk { get; set; }
        public short SpeedHacks { get; set; }
        public short AvgLatency { get; set; }
        public float IgcEarned { get; set; }
        public int XpEarned { get; set; }
    }

    private class MetricsEvent
    {
        public long MatchID;
        public string Name { get; set; }
        public string Value { get; set; }
        public long SessionID { get; set; }
    }

    public class MetricsKillOrDeath
    {
        public long SessionID { get; set; }
        public long MatchID { get; set; }
        public byte Lvl { get; set; }
        public string EnemyType { get; set; }
        public string LoadoutOriginator { get; set; }
        public string Loadout { get; set; }
        public byte LoadoutLvl { get; set; }
        public float GameTime { get; set; }
        public float Lifespan { get; set; }
        public float LocX { get; set; }
        public float LocY { get; set; }
        public long EnemySessionID { get; set; }
        public byte EnemyLvl { get; set; }
        public bool WasAssist { get; set; }
    }

    public class MetricsLevel
    {
        public long SessionID { get; set; }
        public long MatchID { get; set; }
        public byte Lvl { get; set; }
        public float GameTime { get; set; }
        public float LocX { get; set; }
        public float LocY { get; set; }
    }

    public class MetricsUpgrade
    {
        public long SessionID { get; set; }
        public long MatchID { get; set; }
        public byte Loadout { get; set; }
        public byte Lvl { get; set; }
        public byte LoadoutLvl { get; set; }
        public float GameTime { get; set; }
        public float LocX { get; set; }
        public float LocY { get; set; }
    }

    /// <summary>
    /// A client event held back until the next area is set, with its optional key/value fields.
    /// </summary>
    public class PendingEvent
    {
        public string Name { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }

    #endregion

    #region [MonoBehaviour events]

    /// <summary>
    /// Only the first instance survives. It is moved to the scene root because DontDestroyOnLoad
    /// applies to root objects. Any later copy, such as one placed in a scene that loads again, is
    /// destroyed at once.
    /// </summary>
    void Awake()
    {
        if (!s_Init)
        {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            s_Init = true;
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Copies the inspector value into the static flag.
        s_MetricsEnabled = this.m_MetricsEnabled;
    }

    void OnEnable()
    {
        if (!m_RegisteredMessages)
        {
            // InitMetrics runs when this message arrives, so no SDK starts until an external
            // sender broadcasts it.
            Messenger<string, long, string, string>.AddListener(this.gameObject, "EndAPI:SetExternalInfo", OnSetApiSettings);
            m_RegisteredMessages = true;
        }
    }

    void OnDisable()
    {
        if (m_RegisteredMessages)
        {
            Messenger<string, long, string, string>.RemoveListener(this.gameObject, "EndAPI:SetExternalInfo", OnSetApiSettings);
            m_RegisteredMessages = false;
        }
    }

    /// <summary>
    /// A pending area such as "Map1" with mode "CTF" becomes "Map1-CTF"; otherwise the loaded scene
    /// name is used. SetArea runs before LogPendingEvents so queued events are recorded under the
    /// new area. On an empty name it returns early, and the queue and s_PendingArea stay as they
    /// are.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        string sceneName = (s_PendingArea != null ? s_PendingArea : Application.loadedLevelName);
        if (string.IsNullOrEmpty(sceneName)) return;

        SetArea(sceneName);
        LogPendingEvents();
        s_PendingArea = null;
    }

    #endregion

    /// <summary>
    /// The ref values passed in are not read. Each time the message arrives, InitMetrics runs.
    /// </summary>
    void OnSetApiSettings(ref string host, ref long endAccountID, ref string userToken, ref string lang)
    {
        this.InitMetrics();
    }

    #region [Analytics APIs]

    /// <summary>
    /// When metrics are disabled on the component, all three tracking flags stay false, so every
    /// SDK call below is skipped.
    /// </summary>
    private void InitMetrics()
    {
        if (!this.m_MetricsEnabled) return;

        this.InitGameAnalytics();
        this.InitFlurry();
        this.InitLocalytics();
    }

    /// <summary>
    /// The break stops after the first matching platform, so duplicate entries in the list still
    /// create only one tracker instance.
    /// </summary>
    private void InitGameAnalytics()
    {
        if (!this.m_GameAnalyticsEnabled || null == this.m_GameAnalyticsTracker) return;

        PlatformExtraInfo.Platform platform = PlatformExtraInfo.GetPlatform(true);
        if (null != m_GameAnalyticsPlatforms)
            foreach (PlatformExtraInfo.Platform p in m_GameAnalyticsPlatforms)
                if (p == platform)
                {
                    Instantiate(this.m_GameAnalyticsTracker);
                    s_GameAnalyticsTracking = true;
                    break;
                }
    }

    /// <summary>
    /// If no settings entry matches this platform and environment, no session starts and the Flurry
    /// flag stays false.
    /// </summary>
    private void InitFlurry()
    {
        if (!this.m_FlurryEnabled) return;

        MetricsApiSettings settings = GetApiSettingsForCurrentPlatform(m_FlurryPlatforms);
        if (null != settings)
        {
            FlurryInterface.StartSession(settings.ApiKey);
            s_FlurryTracking = settings.LogEvents;
        }
    }

    /// <summary>
    /// Works like InitFlurry, but with the Localytics settings list and flag.
    /// </summary>
    private void InitLocalytics()
    {
        if (!this.m_LocalyticsEnabled) return;

        MetricsApiSettings settings = GetApiSettingsForCurrentPlatform(m_LocalyticsPlatforms);
        if (null != settings)
        {
            Localytics.startSession(settings.ApiKey, null);
            s_LocalyticsTracking = settings.LogEvents;
        }
    }

    /// <summary>
    /// The event is keyed by the game type with the area name as its value. The MetricKey of each
    /// selected ship, skin, weapon and avatar is added when its option can be found. The event is
    /// queued until the next scene load, so it is reported under the new area.
    /// </summary>
    public static void SetPendingGameStart(string sceneName, NetworkLobbyBase.GameType gameType, string gameMode, NetworkLobby_Client.PlayerInfo playerInfo)
    {
        if (playerInfo == null) return;

        s_PendingArea = sceneName;
        if (!String.IsNullOrEmpty(gameMode)) s_PendingArea += ('-' + gameMode);

        Dictionary<string, string> customFields = new Dictionary<string, string>();
        QuavaVoAPIModels.Option option = null;
        customFields.Add(gameType.ToString(), s_PendingArea);
        // When GetOption fails for a selection, that key is left out of the event and the others
        // are still sent.
        if (QuavaVoAPIUtilities.GetOption(playerInfo.SelectedShip, out option, Locale.xx)) customFields.Add("Dragon", option.MetricKey);
        if (QuavaVoAPIUtilities.GetOption(playerInfo.SelectedShipSkin, out option, Locale.xx)) customFields.Add("DragonSkin", option.MetricKey);
        if (QuavaVoAPIUtilities.GetOption(playerInfo.SelectedWeapon, out option, Locale.xx)) customFields.Add("Weapon", option.MetricKey);
        if (QuavaVoAPIUtilities.GetOption(playerInfo.SelectedAvatar, out option, Locale.xx)) customFields.Add("Avatar", option.MetricKey);
        if (customFields.Count > 0)
            LogClientEvent("Player", customFields, true);
    }

    /// <summary>
    /// Only GameAnalytics receives the area; the other SDKs ignore it.
    /// </summary>
    public static void SetArea(string area)
    {
        if (!s_MetricsEnabled) return;
        if (s_GameAnalyticsTracking)
        {
            GA.SettingsGA.SetCustomArea(area);
        }
    }

    /// <summary>
    /// Runs on the server only. The match is not recorded here; the values are broadcast to the
    /// listeners of "EndAPI:MetricsStartMatch".
    /// </summary>
    public static void StartMatch(string gameType, short mapID)
    {
        if (!s_MetricsEnabled || !uLink.Network.isServerOrCellServer) return;
        Messenger<string, short>.BroadcastToAllListeners("EndAPI:MetricsStartMatch", ref gameType, ref mapID);
    }

    /// <summary>
    /// Builds one SaveMatchPlayer per entry in players, and every entry is cast to PlayerNode by
    /// the foreach. The finished SaveMatch and the queued request are then broadcast to
    /// "EndAPI:MetricsSaveMatch" listeners.
    /// </summary>
    public static void FinishMatch(float matchLength, int winningTeam, bool conceded, ArrayList players, QuavaVoAPI.QueuedRequest request)
    {
        if (!s_MetricsEnabled || !uLink.Network.isServerOrCellServer) return;
        QuavaVoAPIModels.SaveMatch match = new QuavaVoAPIModels.SaveMatch()
        {
            MatchID = s_MatchID,
            Conceded = conceded,
            Length = (int)matchLength,
            WinningTeam = winningTeam,
            Players = new List<QuavaVoAPIModels.SaveMatchPlayer>(players.Count)
        };

        foreach (PlayerNode n in players)
        {
            // Earned currency is truncated to an int, then passed through CalculateMinimumRewards
            // with the match length before it is stored.
            int igc = (int)n.Metrics.IgcEarned;
            PanelRewardSelect.CalculateMinimumRewards(ref igc, matchLength);
            // Speedhacks adds direct triggers to bans times the allowed triggers per ban, capped
            // at short.MaxValue. For example, 3 triggers plus 2 bans at 5 allowed gives 13.
            // AvgLatency is capped the same way, but the other casts simply truncate.
            match.Players.Add(
                new QuavaVoAPIModels.SaveMatchPlayer()
                {
                    ID = n.Metrics.EndAccountID,
                    Handle = n.Metrics.Handle,
                    Team = (short)n.Metrics.Team,
                    IsBot = n.m_IsBot,
                    Ship = n.Metrics.ShipOptionID,
                    Weapon = n.Metrics.WeaponOptionID,
                    ShipMastery = (byte)n.Metrics.ShipMasteryLevel,
                    WeaponMastery = (byte)n.Metrics.WeaponMasteryLevel,
                    Rank = (short)n.Metrics.AccountLevel,
                    Lvl = (byte)n.Metrics.Level,
                    Rating = (short)n.Metrics.Rating,
                    RatingDelta = (short)n.Metrics.RatingDelta,
                    Score = n.Metrics.Score,
                    Afk = n.Metrics.AfkVal,
                    Speedhacks = (short)Math.Min(short.MaxValue, n.Metrics.SpeedHackTriggers + (n.Metrics.SpeedHackBans * NetworkHints.m_AllowedTriggersBeforeBan)),
                    AvgLatency = (short)Math.Min(short.MaxValue, n.Metrics.AvgLatency),
                    Igc = igc,
                    Xp = n.Metrics.XpEarned,
                    Metrics = n.Metrics.Totals
                });
        }

        Messenger<QuavaVoAPIModels.SaveMatch, QuavaVoAPI.QueuedRequest>.BroadcastToAllListeners("EndAPI:MetricsSaveMatch", ref match, ref request);
    }

    public static void SetMatchID(long matchID)
    {
        s_MatchID = matchID;
    }

    /// <summary>
    /// Uses s_SessionID as the session.
    /// </summary>
    public static void LogEvent(string name, string value)
    {
        LogEvent(name, value, s_SessionID);
    }

    public static void LogEvent(string name, string value, long sessionID)
    {
        if (!s_MetricsEnabled || !uLink.Network.isServerOrCellServer) return;
    }

    /// <summary>
    /// With waitForNextArea the event is only queued, and the tracking flags are checked later,
    /// when it is flushed. Otherwise it goes at once to each SDK whose flag is set. A null values
    /// dictionary is allowed.
    /// </summary>
    public static void LogClientEvent(string name, Dictionary<string, string> values = null, bool waitForNextArea = false)
    {
        if (!s_MetricsEnabled) return;

        if (waitForNextArea)
        {
            s_PendingEvents.Add(new PendingEvent { Name = name, Values = values });
        }
        else
        {
            if (s_GameAnalyticsTracking)
            {
                LogGaEvent(name, values);
            }
            if (s_FlurryTracking)
            {
                FlurryInterface.LogEvent(name, values, false);
            }
            if (s_LocalyticsTracking)
            {
                Localytics.tagEvent(name, values);
            }
        }
    }

    /// <summary>
    /// With no values, the bare name is sent. Otherwise each pair becomes its own design event:
    /// {"Score":"12"} gives "Name:Score" with value 12, while {"Map":"Arena"} gives
    /// "Name:Map:Arena" with no value. Parsing uses the current culture.
    /// </summary>
    private static void LogGaEvent(string name, Dictionary<string, string> values)
    {
        if (null == values)
        {
            GA.API.Design.NewEvent(name);
        }
        else
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                string eventName = name + ":" + pair.Key;
                
                float val = 0;
                if (float.TryParse(pair.Value, out val))
                {
                    GA.API.Design.NewEvent(eventName, val);
                }
                else
                {
                    GA.API.Design.NewEvent(eventName + ":" + pair.Value);
                }
            }
        }
    }

    /// <summary>
    /// The price and currency depend on the platform. VK multiplies IapCost by 7, both VK and OK
    /// report RUB, and other platforms use the option's currency or USD when it is empty. The GA
    /// business event gets the price in hundredths, truncated, so 4.99 becomes about 499. The GA
    /// design event gets the raw IapCost, without the VK factor.
    /// </summary>
    public static void LogIapPurchase(int optionID)
    {
        if (!s_MetricsEnabled) return;

        QuavaVoAPIModels.Option option = null;
        if (!QuavaVoAPIUtilities.GetOption(optionID, out option, Locale.xx)) return;

        double iap = 0;
        string currency = null;
        switch (PlatformExtraInfo.GetPlatform(true))
        {
            case PlatformExtraInfo.Platform.VK:
                iap = option.IapCost * 7;
                currency = "RUB";
                break;
            case PlatformExtraInfo.Platform.OK:
                iap = option.IapCost;
                currency = "RUB";
                break;
            default:
                iap = option.IapCost;
                currency = (String.IsNullOrEmpty(option.Currency) ? "USD" : option.Currency);
                break;
        }

        if (s_GameAnalyticsTracking)
        {
            GA.API.Business.NewEvent(option.Type + ":" + option.MetricKey, currency, (int)(iap * (double)100f));
            float cost = (float)option.IapCost;
            GA.API.Design.NewEvent("Purchase:IAP:" + option.Type + ":" + option.MetricKey, cost);
        }
        if (s_LocalyticsTracking)
        {
            Dictionary<string, string> attrs = new Dictionary<string, string>();
            attrs.Add("Currency", currency);
            attrs.Add("Item", option.MetricKey);
            attrs.Add("Type", option.Type);
            // ToString here uses the current culture.
            attrs.Add("Amount", iap.ToString());
            // The fourth argument gets the same hundredths figure sent to GameAnalytics.
            Localytics.tagEvent("Purchase:IAP", attrs, null, (long)(int)(iap * 100.0));
        }
    }

    /// <summary>
    /// IAP purchases return early because LogIapPurchase reports them. PC purchases use PcCost, and
    /// every other currency uses IgcCost.
    /// </summary>
    public static void LogInGamePurchase(int optionID, QuavaVoAPI.CurrencyType currency)
    {
        if (!s_MetricsEnabled || currency == QuavaVoAPI.CurrencyType.IAP) return;

        QuavaVoAPIModels.Option option = null;
        if (!QuavaVoAPIUtilities.GetOption(optionID, out option, Locale.xx)) return;

        float amount = 0;
        if (currency == QuavaVoAPI.CurrencyType.PC)
        {
            amount = (float)option.PcCost;
        }
        else
        {
            amount = (float)option.IgcCost;
        }

        if (s_GameAnalyticsTracking)
        {
            GA.API.Design.NewEvent("Purchase:" + currency.ToString() + ":" + option.Type + ":" + option.MetricKey, amount);
        }
        if (s_LocalyticsTracking)
        {
            Dictionary<string, string> attrs = new Dictionary<string, string>();
            attrs.Add("Currency", currency.ToString());
            attrs.Add("Item", option.MetricKey);
            attrs.Add("Type", option.Type);
            attrs.Add("Amount", amount.ToString());
            Localytics.tagEvent("Purchase", attrs);
        }
    }

    /// <summary>
    /// Each queued event is replayed without waitForNextArea, so it goes straight to the SDKs. This
    /// also means nothing is added to the list while the foreach runs over it, which would
    /// otherwise throw. The list is cleared after the loop.
    /// </summary>
    private static void LogPendingEvents()
    {
        if (null == s_PendingEvents || s_PendingEvents.Count == 0) return;

        foreach (PendingEvent pending in s_PendingEvents)
        {
            LogClientEvent(pending.Name, pending.Values);
        }
        s_PendingEvents.Clear();
    }

    /// <summary>
    /// A kill has no lifespan, so 0 is passed.
    /// </summary>
    public static void AddKill(
        long sessionID, byte lvl,
        string enemyType, string loadoutOriginator, string loadout, byte loadoutLvl,
        float gameTime, Vector3 location,
        long enemySessionID, byte enemyLvl, bool wasAssist)
    {
        AddKillOrDeath(true,
            sessionID, lvl,
            enemyType, loadoutOriginator, loadout, loadoutLvl,
            gameTime, 0, location,
            enemySessionID, enemyLvl, wasAssist);
    }

    public static void AddDeath(
        long sessionID, byte lvl,
        string enemyType, string loadoutOriginator, string loadout, byte loadoutLvl,
        float gameTime, float lifespan, Vector3 location,
        long enemySessionID, byte enemyLvl)
    {
        AddKillOrDeath(false,
            sessionID, lvl,
            enemyType, loadoutOriginator, loadout, loadoutLvl,
            gameTime, lifespan, location,
            enemySessionID, enemyLvl, false);
    }

    /// <summary>
    /// Runs on clients only and skips assists. GameAnalytics receives just a name like
    /// "Kill:A:B:C", built from the kind, enemy type, loadout originator and loadout, together with
    /// the location.
    /// </summary>
    private static void AddKillOrDeath(
        bool isKill,
        long sessionID, byte lvl,
        string enemyType, string loadoutOriginator, string loadout, byte loadoutLvl,
        float gameTime, float lifespan, Vector3 location,
        long enemySessionID, byte enemyLvl, bool wasAssist)
    {
        if (!s_MetricsEnabled) return;
        if (uLink.Network.isServerOrCellServer) return;

        if (!wasAssist)
        {
            string eventName = String.Format("{0}:{1}:{2}:{3}", (isKill ? "Kill" : "Death"), enemyType, loadoutOriginator, loadout);
            if (s_GameAnalyticsTracking)
            {
                GA.API.Design.NewEvent(eventName, location);
            }
        }
    }

    /// <summary>
    /// Client only. The new level is sent as the event value, along with the location.
    /// </summary>
    public static void AddLevel(
        long sessionID, byte lvl,
        float gameTime, Vector3 location)
    {
        if (!s_MetricsEnabled) return;
        if (uLink.Network.isServerOrCellServer) return;

        string eventName = "LevelUp";
        if (s_GameAnalyticsTracking)
        {
            GA.API.Design.NewEvent(eventName, (float)lvl, location);
        }
    }

    public static void AddUpgrade(
        long sessionID,
        byte loadout, byte lvl, byte loadoutLvl,
        float gameTime, Vector3 location)
    {
        if (!s_MetricsEnabled) return;
        if (uLink.Network.isServerOrCellServer) return;

        // Loadout 2 gives "Upgrade:Slot2", and the loadout level is sent as the value.
        string eventName = "Upgrade:Slot" + loadout;
        if (s_GameAnalyticsTracking)
        {
            GA.API.Design.NewEvent(eventName, (float)loadoutLvl, location);
        }
    }

    /// <summary>
    /// An entry matches when its platform matches and its environment is DEFAULT or the current
    /// one. On other devices the first match is kept. On an iPad, each later matching ForIpad entry
    /// replaces the choice, so the last such entry wins. Returns null when the list is null or
    /// nothing matches.
    /// </summary>
    private MetricsApiSettings GetApiSettingsForCurrentPlatform(MetricsApiSettings[] settingsList)
    {
        MetricsApiSettings settings = null;

        if (null != settingsList)
        {
            PlatformExtraInfo.Platform platform = PlatformExtraInfo.GetPlatform(true);
            QuavaVoAPI.Environment env = QuavaVoAPI.s_Instance.m_Environment;
            bool bIpad = PlatformExtraInfo.IsIpad();

            foreach (MetricsApiSettings s in settingsList)
            {
                // QuavaVoAPI.s_Instance must already exist when this runs.
                if (s.Platform == platform &&
                   (QuavaVoAPI.Environment.DEFAULT == s.Environment || s.Environment == env) &&
                   (null == settings || (bIpad && s.ForIpad)))
                {
                    settings = s;
                }
            }
        }

        return settings;
    }

    #endregion
}
