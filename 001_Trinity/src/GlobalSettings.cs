/*
 * Keeps the player's settings in one static PlayerSettings object, applies them to the Unity
 * engine and to other systems through Messenger broadcasts, and persists them two ways: most
 * setters write a local PlayerPrefs key, and Save sends the whole object as JSON through the
 * EndAPI:SetAppSettings message. Init runs lazily, from Awake or from any getter. It captures the
 * starting window size, reads the standalone config file and command line into LaunchConfig, then
 * reads local prefs unless Load has already supplied API settings. Both loading paths end in
 * RefreshSettings, which calls the setters with s_ForceRefresh set so values are re-applied, and
 * with s_RefreshingSettings set so Save stays silent.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuavaVo.Localization;


/// <summary>
/// The component itself does little. Awake keeps one instance across scenes and starts loading, and
/// Update handles the web player fullscreen prompt. All settings state is static and works without
/// an instance, because the getters run Init themselves.
/// </summary>
public class GlobalSettings : MonoBehaviour
{
    // ONLY store single properties of ANY type in the player prefs
    private const string sKeyIsUsingFullScreenInGame = "IsUsingFullScreenInGame";
    /// <summary>
    /// Each key names one local PlayerPrefs entry. Bool values are stored as int 1 or 0 through
    /// SetPlayerPref and read back with GetPlayerPref.
    /// </summary>
    private const string sKeyIsRightClickThrusts = "IsRightClickThrusts";
    private const string sKeyIsAudioMuted = "IsAudioMuted";
    private const string sKeyIsMusicMuted = "IsMusicMuted";
    private const string sKeyRenderQualityLevel = "QualityLevel"; // This is intentionally not the player pref key
    private const string sKeyVSyncEnabled = "VSyncEnabled"; // This is intentionally not the player pref key
    private const string sKeyTutorialTipsEnabled = "TutorialTipsEnabled";
    private const string sKeyIgnoreTeamInvites = "IgnoreTeamInvites";
    private const string sKeyProfanityFilter = "ProfanityFilter";
    private const string sKeyShowWelcomeOnStartup = "ShowWelcomeOnStartup";
    private const string sKeyMobileJoystick = "MobileJoystick";
    private const string sKeyMobileAutoFire = "MobileAutoFire";
    private const string sKeyUserLanguage = "UserLanguage";
    private const string sKeyChatLanguage = "ChatLanguage";
    private const string sKeyLastComboPack = "LastComboPack";
    private const string sKeyLastComboPackDay = "LastComboPackDay";
    private const string sKeyLastUsedAvatar = "LastUsedAvatar";
    private const string sKeyLastLoginDate = "LastLoginDate";
    private const string sKeyMapPreferences = "KeyMapPreferences";
    private const string sKeyLastNews = "KeyLastNews";
    private const string sKeyClickToMove = "ClickToMove";
    private const string sKeyAdventuringPopupShown = "AdventuringPopupShown";
    private const string sKeyRestingPopupShown = "RestingPopupShown";

    #region Instance
    /// <summary>
    /// Filled from the length of QualitySettings.names during RefreshSettings; it holds 1 until the
    /// first refresh runs.
    /// </summary>
    [HideInInspector]
    public static int sNumberOfQualityLevels = 1;
    /// <summary>
    /// True while a fullscreen prompt opened by Update is showing. It keeps Update from opening a
    /// second prompt and tells it when to dismiss the first.
    /// </summary>
    private bool m_PromptedForFullScreen;

    /// <summary>
    /// s_Init makes Init run once. s_LoadedFromApi makes local prefs loading skip after Load.
    /// s_ForceRefresh makes setters apply unchanged values. s_RefreshingSettings suppresses Save
    /// while RefreshSettings runs.
    /// </summary>
    static bool s_Init = false;
    static bool s_LoadedFromApi = false;
    static bool s_ForceRefresh = false;
    static bool s_RefreshingSettings = false;

    /// <summary>
    /// Fullscreen state from the previous web player frame, and the window size captured by Init.
    /// </summary>
    static bool sLastFrameWasFullScreen = false;
    private static int sInitialScreenWidth = 0, sInitialScreenHeight = 0;
    public static string sAdventureMapName = string.Empty;
    public static string sSubMapName = string.Empty;
    public static int sAdventureAct = 0;
    public static int sAdventureStage = 0;
    public static int sAdventureDifficulty = 0;
    public static int sAdventureChallenge = 0;
    public static int[] sAdventureRequiredOptions = null;
    public static QuavaVoAPIModels.StageCompleteResponse sAdventureRecentComplete = null;

    public static bool IsDev = false;
    public static bool IsAdmin = false;
    public static int PlayerLoginCount = 0;

    public static bool IsDevOrAdmin
    {
        get { return IsDev || IsAdmin; }
    }

    /// <summary>
    /// A PlayerLoginCount of 0 or 1 counts as a first play; 2 or more does not.
    /// </summary>
    public static bool IsFirstPlay
    {
        get { return PlayerLoginCount < 2; }
    }

    // We want to copy/paste this to save/load everything to api
    public class PlayerSettings
    {
        #region Player prefs in external api

        /// <summary>
        /// These public fields form the payload that Save serializes and Load deserializes. Their
        /// initializers are the defaults used when Load gets an empty string or a local key is
        /// missing.
        /// </summary>
        public bool sIsUsingFullScreenInGame = false;
        public bool sIsRightClickThrusts = true;
        public bool sIsAudioMuted = false;
        public bool sIsMusicMuted = false;
        public bool sTutorialTipsEnabled = false;
        public bool sIgnoreTeamInvites = false;
        public bool sProfanityFilter = true;
        public bool showWelcomeOnStartup = true;
        public bool sMobileJoystick = true;
        public bool sMobileAutoFire = false;

        /// <summary>
        /// Parallel lists indexed by tech page. SetTechPage and SetTechPageName pad them with empty
        /// strings, so a write at any non-negative index succeeds.
        /// </summary>
        public List<string> sTechPages = new List<string>();
        public List<string> sTechPageNames = new List<string>();
        /// <summary>
        /// Read and written only through GetOp and SetOp: index 0 selects sOp1, and any other index
        /// selects sOp2.
        /// </summary>
        public int sOp1 = 0;
        public int sOp2 = 1;

        public string sUserLanguage = string.Empty;
        public Locale sChatLanguage = Locale.xx;
        public int iLastShowedComboPack = -1;
        public int iLastComboPackDay = -1;
        public int sLastUsedAvatar = -1;
        public string sLastLoginDate = string.Empty;
        public string sMapPreferences = string.Empty;
        public int sLastNews = -1;
        public int sCurrentMission = -1;
        /// <summary>
        /// -1 means never set. GetClickToMove reads it as off on mobile and on elsewhere, while
        /// SetClickToMove(bool) only ever writes 0 or 1.
        /// </summary>
        public int sClickToMove = -1;
        public bool sAdventuringPopupShown = false;
        public bool sRestingPopupShown = false;

        /// <summary>
        /// GetTechPage updates this as a side effect and GetLastTechPage returns it, so reading a
        /// page marks it as the current one.
        /// </summary>
        public short currentTechPage = 0;
        #endregion

        #region Non api player prefs
        /// <summary>
        /// Unity's per-device identifier. It keys sGraphicsDict, so each device keeps its own
        /// graphics entry inside the one serialized payload.
        /// </summary>
        public static string DeviceIdentifier
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        public Dictionary<string, GraphicsSettings> sGraphicsDict = new Dictionary<string, GraphicsSettings>();
        /// <summary>
        /// Returns this device's entry, creating and storing one on first access. The defaults are
        /// quality 0 with vsync off, but on Steam a new entry starts at the engine's current
        /// quality level with vsync on. Because the entry lives in the dictionary, writes made
        /// through this property are part of the next Save.
        /// </summary>
        public GraphicsSettings sGraphics
        {
            get
            {
                string key = DeviceIdentifier;
                if (!sGraphicsDict.ContainsKey(key))
                {
                    GraphicsSettings newSettings = new GraphicsSettings();
                    if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM)
                    {
                        newSettings.sRenderQualityLevel = QualitySettings.GetQualityLevel();
                        newSettings.sVSyncEnabled = true;
                    }
                    sGraphicsDict.Add(key, newSettings);
                }
                return sGraphicsDict[key]; ;
            }
        }
        #endregion
    }
    /*
    * We pull all graphics settings out here
    */
    public class GraphicsSettings
    {
        /// <summary>
        /// An index into QualitySettings.names, passed directly to QualitySettings.SetQualityLevel.
        /// </summary>
        public int sRenderQualityLevel = 0;
        public bool sVSyncEnabled = false;

    }

    /// <summary>
    /// The one live settings object. Load replaces it wholesale, so callers should not hold
    /// references to it or to its sGraphics entry across a load.
    /// </summary>
    static PlayerSettings m_PlayerSettings = new PlayerSettings();
    /// <summary>
    /// On Steam this appends a suffix, so the quality and vsync prefs live under separate keys; for
    /// example, QualityLevel becomes QualityLevel_Steam_. On other platforms the key is returned
    /// unchanged.
    /// </summary>
    public static string DeviceSpecificKey(string key)
    {
        if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM)
        {
            return key + "_Steam_";
        }
        return key;
    }

    /// <summary>
    /// This holds various settings about the loader environment
    /// If someone wants to play in live through steam or some other launcher then you have to override this value
    /// You can do that either through argument loading, or by a configuration "bootstrap" file or something like that
    /// If you need to load configuration from a bootstrap file and do command line args, then just append this file
    ///     as command line args further down the line, that way command line args can override bootstrap file.
    ///     
    /// Ways to use command line args for overriding:
    ///     -environment [default, staging, live, uat, qa, custom]
    /// Ways to use configuration file for overriding:
    ///     You can actually use the exact same command line args, except only the command line argument needs to be
    ///     specified.  So:
    ///     [config file] 
    ///     environment=live
    /// </summary>
    public class LaunchConfig
    {
        public string Environment = "default";
    }
    /// <summary>
    /// Filled by ProcessConfigSetting during Init. Environment keeps "default" unless the config
    /// file or an -environment argument sets it.
    /// </summary>
    public static LaunchConfig m_LaunchConfig = new LaunchConfig();
    /// <summary>
    /// The surviving instance chosen in Awake; Update starts the EZGUI coroutine on it.
    /// </summary>
    private static GlobalSettings mySelf = null;

    public void Awake()
    {
        // The first instance to reach here survives scene loads, even if a getter already ran
        // Init. Any later instance is destroyed while playing.
        if (mySelf == null)
        {
            mySelf = this;
            DontDestroyOnLoad(gameObject);
            Init();
        }
        else if(Application.isPlaying)
        {
            DestroyImmediate(gameObject);
        }

    }

    public void Start()
    {
        CheckResolutionFix();
    }

    public void OnEnable()
    {
        // Resetting here lets a re-enabled object show the fullscreen prompt again.
        m_PromptedForFullScreen = false;
    }

    public void Update()
    {
        // All of Update's work happens only in the web player.
        if (Application.isWebPlayer)
        {
            // When fullscreen changes, EZGUI screen elements are re-placed one frame later, and
            // the new state is remembered so this fires once per change.
            if (Screen.fullScreen != sLastFrameWasFullScreen)
            {
                mySelf.StartCoroutine(EZGUIHandleScreenChange());

                sLastFrameWasFullScreen = Screen.fullScreen;
            }

            bool bWantsFullscreen = m_PlayerSettings.sIsUsingFullScreenInGame;
            // fsAllowed starts false and is true only if a listener sets it. With no listener, the
            // stored fullscreen wish is treated as not wanted.
            bool fsAllowed = false;
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsFullScreenAllowed, ref fsAllowed);
            if (bWantsFullscreen && fsAllowed == false)
            {
                bWantsFullscreen = false;
            }
            // Prompt once when the player wants fullscreen but the screen is windowed. The
            // broadcast carries this object and the names of the two button handlers below. The
            // flag is set only when the broadcast returns true; otherwise Update tries again next
            // frame.
            if (!m_PromptedForFullScreen && (Screen.fullScreen == false) && bWantsFullscreen)
            {
                MonoBehaviour refObj = this;
                string okFunc = "MessageBox_FullScreen";
                string canFunc = "MessageBox_Windowed";
                string promptKey = "MessageBox_FullScreenPrompt";
                if (Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref promptKey, ref refObj, ref okFunc, ref canFunc))
                {
                    m_PromptedForFullScreen = true;
                }
            }
            else if (m_PromptedForFullScreen && (Screen.fullScreen || !bWantsFullscreen))
            {
                string promptKey = "MessageBox_FullScreenPrompt";
                Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref promptKey);
                m_PromptedForFullScreen = false;
            }
        }
    }

    /// <summary>
    /// Button listener
    /// </summary>
    public void MessageBox_FullScreen()
    {
        // Reached by name through the okFunc string passed in Update, so renaming this method
        // breaks the prompt's OK button.
        m_PromptedForFullScreen = false;
        SetFullScreenInGame(true);
    }

    /// <summary>
    /// Button listener
    /// </summary>
    public void MessageBox_Windowed()
    {
        // Reached by name through the canFunc string passed in Update.
        m_PromptedForFullScreen = false;
        SetFullScreenInGame(false);
    }
    #endregion

    #region Setters of persistent values

    /// <summary>
    /// Stores the preference only when it changes, but always applies it, so the screen is brought
    /// in line with the stored choice even when nothing changed. It writes the local pref but does
    /// not call Save.
    /// </summary>
    public static void SetFullScreenInGame(bool DoFullScreenInGame)
    {
        if (DoFullScreenInGame != m_PlayerSettings.sIsUsingFullScreenInGame)
        {
            m_PlayerSettings.sIsUsingFullScreenInGame = DoFullScreenInGame;
            SetPlayerPref(sKeyIsUsingFullScreenInGame, m_PlayerSettings.sIsUsingFullScreenInGame);
        }

        SetFullScreenTemporarily(m_PlayerSettings.sIsUsingFullScreenInGame);
    }

    /// <summary>
    /// Changes the screen only and does not store a preference. It does nothing in the editor or
    /// when the screen already matches. Entering fullscreen uses the desktop resolution and needs a
    /// listener to allow it; leaving restores the size captured by Init, so a window that started
    /// at 1024x768 returns to 1024x768.
    /// </summary>
    public static void SetFullScreenTemporarily(bool DoFullScreen)
    {
        if (Application.isEditor) return;

        if (DoFullScreen != Screen.fullScreen)
        {
            bool fsAllowed = false;
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsFullScreenAllowed, ref fsAllowed);
            if (DoFullScreen && fsAllowed == false) return;

            int NewScreenWidth = 0;
            int NewScreenHeight = 0;
            if (DoFullScreen)
            {
                NewScreenWidth = Screen.currentResolution.width;
                NewScreenHeight = Screen.currentResolution.height;
            }
            else
            {
                NewScreenWidth = sInitialScreenWidth;
                NewScreenHeight = sInitialScreenHeight;
            }
            Debug.Log("SetResolution: " + NewScreenWidth + ", " + NewScreenHeight + ", " + DoFullScreen);
            Screen.SetResolution(NewScreenWidth, NewScreenHeight, DoFullScreen);
        }
    }

    /// <summary>
    /// Same pattern as the other flag setters: it acts when the value changes or a refresh forces
    /// it, writes the local pref, then broadcasts the stored field by ref.
    /// </summary>
    public static void SetRightClickThrusts(bool DoRightClickThrusts)
    {
        if (DoRightClickThrusts != m_PlayerSettings.sIsRightClickThrusts
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sIsRightClickThrusts = DoRightClickThrusts;
            SetPlayerPref(sKeyIsRightClickThrusts, m_PlayerSettings.sIsRightClickThrusts);
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetRightClickThrusts, ref m_PlayerSettings.sIsRightClickThrusts);
        }
    }

    public static void SetMuteAudio(bool DoMuteAudio)
    {
        if (DoMuteAudio != m_PlayerSettings.sIsAudioMuted
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sIsAudioMuted = DoMuteAudio;
            // Muting works through AudioListener.volume rather than stopping sources, and unmuting
            // always restores full volume 1 whatever the volume was before.
            if (m_PlayerSettings.sIsAudioMuted)
            {
                AudioListener.volume = 0.0001f;
            }
            else
            {
                AudioListener.volume = 1f;
            }
            SetPlayerPref(sKeyIsAudioMuted, m_PlayerSettings.sIsAudioMuted);
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetAudioMuted, ref m_PlayerSettings.sIsAudioMuted);
        }
    }

    public static void SetMuteMusic(bool DoMuteMusic)
    {
        if (DoMuteMusic != m_PlayerSettings.sIsMusicMuted
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sIsMusicMuted = DoMuteMusic;
            SetPlayerPref(sKeyIsMusicMuted, m_PlayerSettings.sIsMusicMuted);
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMusicMuted, ref m_PlayerSettings.sIsMusicMuted);
        }
    }

    /// <summary>
    /// Applies the level to the engine and stores it under the device-specific key. It then
    /// re-checks glow effects, because whether they are enabled depends on the quality level.
    /// </summary>
    public static void SetRenderQualityLevel(int NewQualityLevel)
    {
        if (NewQualityLevel != m_PlayerSettings.sGraphics.sRenderQualityLevel
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sGraphics.sRenderQualityLevel = NewQualityLevel;
            QualitySettings.SetQualityLevel(m_PlayerSettings.sGraphics.sRenderQualityLevel);
            PlayerPrefs.SetInt(DeviceSpecificKey(sKeyRenderQualityLevel), m_PlayerSettings.sGraphics.sRenderQualityLevel);
            Messenger<int>.BroadcastToAllListeners(MsgKeys.SetRenderQualityLevel, ref m_PlayerSettings.sGraphics.sRenderQualityLevel);
            CheckEffects();
        }
    }

    ///<summary>
    /// Sometimes effects are initialized before the quality level is set, leading to lots of fires not getting the bloom shader
    /// Then we can't resolve it anywhere else
    /// So we do this here and after quality level is changed
    /// This used to get stuck at all GlowEffects being disabled, now it goes the other way as well
    /// which shouldn't be a problem at all
    /// </summary>
    static void CheckEffects()
    {
        // ShouldDisable holds the negation of ShouldDisableDueToQuality. An effect is re-enabled
        // only if it is off, was turned off here for quality, and the quality no longer calls for
        // disabling. An enabled effect is turned off and marked when the quality calls for it.
        // Effects turned off for other reasons stay off.
        GlowEffect[] effects = FindObjectsOfType(typeof(GlowEffect)) as GlowEffect[];
        for (int i = 0; i < effects.Length; ++i)
        {
            GlowEffect effect = effects[i];
            bool ShouldDisable = !effect.ShouldDisableDueToQuality();
            if (!effect.enabled && effect.DisabledBecauseOfQualitySettings && ShouldDisable)
            {
                effect.DisabledBecauseOfQualitySettings = false;
                effect.enabled = true;
            }
            else if (effect.enabled && !ShouldDisable)
            {
                effect.DisabledBecauseOfQualitySettings = true;
                effect.enabled = false;
            }
        }
    }

    public static void SetVSyncEnabled(bool Enabled)
    {
        if (Enabled != m_PlayerSettings.sGraphics.sVSyncEnabled
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sGraphics.sVSyncEnabled = Enabled;
            // vSyncCount 1 waits for one vertical blank per frame and 0 turns vsync off. Unlike
            // most setters, this one sends no broadcast.
            QualitySettings.vSyncCount = Enabled ? 1 : 0;
            SetPlayerPref(DeviceSpecificKey(sKeyVSyncEnabled), m_PlayerSettings.sGraphics.sVSyncEnabled);
        }
    }

    public static void SetTutorialTipsEnabled(bool Enabled)
    {
        if (Enabled != m_PlayerSettings.sTutorialTipsEnabled
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sTutorialTipsEnabled = Enabled;
            SetPlayerPref(sKeyTutorialTipsEnabled, m_PlayerSettings.sTutorialTipsEnabled);
            // The pref key string doubles as the message name that listeners subscribe to. The
            // team-invite, joystick and auto-fire setters do the same.
            Messenger<bool>.BroadcastToAllListeners(sKeyTutorialTipsEnabled, ref Enabled);
        }
    }

    public static void SetIgnoreTeamInvites(bool Ignore)
    {
        if (Ignore != m_PlayerSettings.sIgnoreTeamInvites
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sIgnoreTeamInvites = Ignore;
            SetPlayerPref(sKeyIgnoreTeamInvites, m_PlayerSettings.sIgnoreTeamInvites);
            Messenger<bool>.BroadcastToAllListeners(sKeyIgnoreTeamInvites, ref Ignore);
        }
    }

    public static void SetProfanityFilterEnabled(bool Enabled)
    {
        if (Enabled != m_PlayerSettings.sProfanityFilter
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sProfanityFilter = Enabled;
            SetPlayerPref(sKeyProfanityFilter, m_PlayerSettings.sProfanityFilter);
            // This message name differs from the pref key ProfanityFilter.
            Messenger<bool>.BroadcastToAllListeners("ProfanityFilterEnabled", ref Enabled);
        }
    }

    public static void SetUserLanguage(string lang)
    {
        // Null or empty input is ignored even during a forced refresh, so with the default empty
        // language RefreshSettings leaves the language alone.
        if (string.IsNullOrEmpty(lang)) return;
        if (lang != m_PlayerSettings.sUserLanguage
            || s_ForceRefresh
            )
        {
            Debug.Log("Set User Language To '" + lang + "'");
            m_PlayerSettings.sUserLanguage = lang;
            PlayerPrefs.SetString(sKeyUserLanguage, m_PlayerSettings.sUserLanguage);
            Save();
        }
    }

    /// <summary>
    /// Do not call this unless you just want to specifically change the chat language without changing
    /// the user language. Remember that those will sync together.
    /// </summary>
    /// <param name="lang"></param>
    public static void SetChatLanguage(Locale lang)
    {
        if(lang != m_PlayerSettings.sChatLanguage
            || s_ForceRefresh)
        {
            Debug.Log("Set Chat Language To '" + lang.ToString() + "'");
            m_PlayerSettings.sChatLanguage = lang;
            // The enum is stored as an int. ReadSettingsFromPlayerPrefs casts it back and treats
            // -1 as absent.
            PlayerPrefs.SetInt(sKeyChatLanguage, (int)m_PlayerSettings.sChatLanguage);
            LocalizationManager.SetChatLocale(m_PlayerSettings.sChatLanguage);
            Save();
        }
    }

    public static void SetLastShowedComboPack(int optionID)
    {
        if (optionID != m_PlayerSettings.iLastShowedComboPack
            || s_ForceRefresh
            )
        {
            Debug.Log("Set Last Combo Pack to " + optionID);
            m_PlayerSettings.iLastShowedComboPack = optionID;
            PlayerPrefs.SetInt(sKeyLastComboPack, m_PlayerSettings.iLastShowedComboPack);
            Save();
        }
        // This broadcast runs on every call, even when the ID is unchanged, so listeners are told
        // each time.
        Messenger<int>.BroadcastToAllListeners("ComboPackIDChanged", ref m_PlayerSettings.iLastShowedComboPack);
    }

    public static void SetLastComboPackDay(int curDay)
    {
        if (curDay != m_PlayerSettings.iLastComboPackDay
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.iLastComboPackDay = curDay;
            PlayerPrefs.SetInt(sKeyLastComboPackDay, m_PlayerSettings.iLastComboPackDay);
            Save();
        }
    }

    public static void SetLastUsedAvatar(Int32 lastUsedAvatar)
    {
        if (lastUsedAvatar != m_PlayerSettings.sLastUsedAvatar
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.sLastUsedAvatar = lastUsedAvatar;
            PlayerPrefs.SetInt(sKeyLastUsedAvatar, m_PlayerSettings.sLastUsedAvatar);
            Save();
        }
    }

    public static void SetLastLoginDate(string lastLoginDate)
    {
        if (lastLoginDate != m_PlayerSettings.sLastLoginDate
            || s_ForceRefresh
            )
        {
            Debug.Log("SetLastLoginDate: " + lastLoginDate);
            m_PlayerSettings.sLastLoginDate = lastLoginDate;
            PlayerPrefs.SetString(sKeyLastLoginDate, m_PlayerSettings.sLastLoginDate.ToString());
            Save();
        }
    }

    public static void SetMapPreferences(string mapPrefs)
    {
        // mapPrefs must not be null, because Equals is called on it. The string is a
        // comma-separated list of ints, as produced by the List overload and by GetAllMaps.
        if (!mapPrefs.Equals(m_PlayerSettings.sMapPreferences)
            || s_ForceRefresh
            )
        {
            Debug.Log("SetMapPreferences: " + mapPrefs);
            m_PlayerSettings.sMapPreferences = mapPrefs;
            PlayerPrefs.SetString(sKeyMapPreferences, m_PlayerSettings.sMapPreferences);
            Save();
        }
    }

    /// <summary>
    /// Joins the IDs with commas and no trailing comma: [3, 7, 12] gives "3,7,12". An empty list
    /// gives an empty string, which GetMapPreferences reads back as an empty list.
    /// </summary>
    public static void SetMapPreferences(List<int> mapPrefsInts)
    {
        string mapPrefsString = string.Empty;
        for (int i = 0; i < mapPrefsInts.Count; i++)
        {
            if (i != mapPrefsInts.Count - 1)
            {
                mapPrefsString += mapPrefsInts[i].ToString() + ",";
            }
            else
            {
                mapPrefsString += mapPrefsInts[i].ToString();
            }
        }
        SetMapPreferences(mapPrefsString);

    }

    public static void SetLastNews(Int32 lastNews)
    {
        if ( lastNews != m_PlayerSettings.sLastNews
            || s_ForceRefresh
            )
        {
            Debug.Log("SetLastNews: " + lastNews);
            m_PlayerSettings.sLastNews = lastNews;
            PlayerPrefs.SetInt(sKeyLastNews, m_PlayerSettings.sLastNews);
            Save();
        }
    }

    /// <summary>
    /// This setting has no PlayerPrefs key, so the value lives only in the payload sent by Save.
    /// RefreshSettings and ReadSettingsFromPlayerPrefs do not touch it.
    /// </summary>
    public static void SetCurrentMission(Int32 currentMission)
    {
        if (currentMission != m_PlayerSettings.sCurrentMission
            || s_ForceRefresh
            )
        {
            Debug.Log("SetCurrentMission: " + currentMission);
            m_PlayerSettings.sCurrentMission = currentMission;
            Save();
        }
    }

    public static void SetShowWelcomeOnStartup(bool value)
    {
        if (value != m_PlayerSettings.showWelcomeOnStartup
            || s_ForceRefresh
            )
        {
            m_PlayerSettings.showWelcomeOnStartup = value;
            SetPlayerPref(sKeyShowWelcomeOnStartup, m_PlayerSettings.showWelcomeOnStartup);
            Save();
        }
    }

    public static void SetMobileJoystick(bool value)
    {
        if (value != m_PlayerSettings.sMobileJoystick
            || s_ForceRefresh
            )
        {
            Debug.Log("SetMobileJoystick: " + value);
            m_PlayerSettings.sMobileJoystick = value;
            SetPlayerPref(sKeyMobileJoystick, m_PlayerSettings.sMobileJoystick);
            Messenger<bool>.BroadcastToAllListeners(sKeyMobileJoystick, ref value);
            Save();
        }
    }

    public static void SetAdventuringPopupShown(bool value)
    {
        if (value != m_PlayerSettings.sAdventuringPopupShown
            || s_ForceRefresh
            )
        {
            Debug.Log("SetAdventuringPopupShown: " + value);
            m_PlayerSettings.sAdventuringPopupShown = value;
            SetPlayerPref(sKeyAdventuringPopupShown, m_PlayerSettings.sAdventuringPopupShown);
            Save();
        }
    }

    public static void SetRestingPopupShown(bool value)
    {
        if (value != m_PlayerSettings.sRestingPopupShown
            || s_ForceRefresh
            )
        {
            Debug.Log("SetRestingPopupShown: " + value);
            m_PlayerSettings.sRestingPopupShown = value;
            SetPlayerPref(sKeyRestingPopupShown, m_PlayerSettings.sRestingPopupShown);
            Save();
        }
    }

    public static void SetMobileAutoFire(bool value)
    {
        if (value != m_PlayerSettings.sMobileAutoFire
            || s_ForceRefresh
            )
        {
            Debug.Log("SetMobileAutoFire: " + value);
            m_PlayerSettings.sMobileAutoFire = value;
            SetPlayerPref(sKeyMobileAutoFire, m_PlayerSettings.sMobileAutoFire);
            Messenger<bool>.BroadcastToAllListeners(sKeyMobileAutoFire, ref value);
            Save();
        }
    }

    public static void SetClickToMove(bool bValue)
    {
        // Maps true to 1 and false to 0, values that GetClickToMove reads the same way on every
        // platform.
        SetClickToMove(bValue ? 1 : 0);
    }

    protected static void SetClickToMove(int value)
    {
        if (value != m_PlayerSettings.sClickToMove
            || s_ForceRefresh
            )
        {
            Debug.Log("SetClickToMove: " + value);

            m_PlayerSettings.sClickToMove = value;
            PlayerPrefs.SetInt(sKeyClickToMove, m_PlayerSettings.sClickToMove);
            // The broadcast carries the flag as each platform reads it, not the raw value: a raw
            // -1 broadcasts true on desktop and false on mobile. The Init inside GetClickToMove
            // returns at once, because s_Init is already set.
            bool bTempValue = GetClickToMove();
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMobileControls, ref bTempValue);
            Save();
        }
    }
    #endregion

    #region Getters
    /// <summary>
    /// Each getter calls Init first, so the first read of any setting triggers loading; after that
    /// Init returns at once.
    /// </summary>
    public static bool GetIsFullScreenInGame() { Init(); return m_PlayerSettings.sIsUsingFullScreenInGame; }
    public static bool GetIsRightClickThrusts() { Init(); return m_PlayerSettings.sIsRightClickThrusts; }
    public static bool GetIsAudioMuted() { Init(); return m_PlayerSettings.sIsAudioMuted; }
    public static bool GetIsMusicMuted() { Init(); return m_PlayerSettings.sIsMusicMuted; }
    public static bool GetShowWelcomeOnStartup() { Init(); return m_PlayerSettings.showWelcomeOnStartup; }
    public static bool GetMobileJoystick()
    { 
        Init();
        // Outside mobile, the joystick and auto-fire getters report false whatever is stored. The
        // toggles below therefore always pass true there: a stored false becomes true, and a
        // stored true stays true.
        if (!PlatformExtraInfo.IsMobile(true)) return false;
        else
            return m_PlayerSettings.sMobileJoystick; 
    }

    public static bool GetMobileAutoFire()
    {
        Init();
        if (!PlatformExtraInfo.IsMobile(true)) return false;
        else
            return m_PlayerSettings.sMobileAutoFire;
    }
    public static int GetRenderQualityLevel() { Init(); return m_PlayerSettings.sGraphics.sRenderQualityLevel; }
    public static bool GetVSyncEnabled() { Init(); return m_PlayerSettings.sGraphics.sVSyncEnabled; }
    public static bool GetTutorialTipsEnabled() { Init(); return m_PlayerSettings.sTutorialTipsEnabled; }
    public static bool GetIgnoreTeamInvites() { Init(); return m_PlayerSettings.sIgnoreTeamInvites; }
    public static bool GetProfanityFilterEnabled() { Init(); return m_PlayerSettings.sProfanityFilter; }
    public static string GetUserLanguage() { Init(); return m_PlayerSettings.sUserLanguage; }
    public static int GetLastComboPack()
    {
        Init();
        return m_PlayerSettings.iLastShowedComboPack;
    }

    public static int GetLastComboPackDay()
    {
        Init();
        return m_PlayerSettings.iLastComboPackDay;
    }

    public static string GetLastLoginDate()
    {
        Init();
        return m_PlayerSettings.sLastLoginDate;
    }

    /// <summary>
    /// Splits on commas and keeps only the pieces that parse as ints: "3,,x,5" yields [3, 5]. An
    /// empty string yields an empty list, because its single empty piece does not parse.
    /// </summary>
    public static List<int> GetMapPreferences()
    {
        Init();
        string mapPrefsString = m_PlayerSettings.sMapPreferences;
        string[] mapPrefsStringSplit = mapPrefsString.Split(',');
        List<int> mapPrefsInts = new List<int>(mapPrefsStringSplit.Length);
        for (int i = 0; i < mapPrefsStringSplit.Length; i++)
        {
            int result = -1;
            if (int.TryParse(mapPrefsStringSplit[i], out result))
            {
                mapPrefsInts.Add(result);
            }
        }
        return mapPrefsInts;
    }

    public static string GetMapPreferencesString()
    {
        Init();
        return m_PlayerSettings.sMapPreferences;
    }

    /// <summary>
    /// Asks a listener for the zone options and joins the OptionID of each visible option that
    /// lacks a random extra, using the same comma format; visible IDs 4 and 9 give "4,9". With no
    /// listener filling optDict, it returns an empty string. It does not call Init.
    /// </summary>
    public static string GetAllMaps()
    {
        string category = "zone";
        Dictionary<int, QuavaVoAPIModels.Option> optDict = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref category, ref optDict);
        string allMaps = string.Empty;
        if (optDict != null)
        {
            foreach (QuavaVoAPIModels.Option opt in optDict.Values)
            {
                if (!opt.Visible) continue;
                if (!opt.HasExtra("random"))
                {
                    allMaps += opt.OptionID + ",";
                }
            }
            allMaps = allMaps.TrimEnd(",".ToCharArray());
        }
        return allMaps;
    }

    public static int GetLastNews()
    {
        Init();
        return m_PlayerSettings.sLastNews;
    }

    public static int GetCurrentMission()
    {
        Init();
        return m_PlayerSettings.sCurrentMission;
    }

    public static int GetLastUsedAvatar()
    {
        Init();
        return m_PlayerSettings.sLastUsedAvatar;
    }

    /// <summary>
    /// Returns whatever GetTechPage last recorded, without calling Init.
    /// </summary>
    public static short GetLastTechPage()
    {
        return m_PlayerSettings.currentTechPage;
    }

    /// <summary>
    /// Records pageIndex as the current page even when it is out of range. pageIndex must be
    /// non-negative, because a negative index passes the bound check and reaches the list indexer.
    /// An index at or past the end returns an empty string.
    /// </summary>
    public static string GetTechPage(int pageIndex)
    {
        Init();
        m_PlayerSettings.currentTechPage = (short)pageIndex;
        if (pageIndex < m_PlayerSettings.sTechPages.Count)
            return m_PlayerSettings.sTechPages[pageIndex];
        else
            return string.Empty;
    }

    /// <summary>
    /// This is NOT phrased as SetLastTechPage because the techpage that got shown last
    ///     is updated so often (at least for now) that it wouldn't be a good idea to
    ///     do both read/writes to the db at the same time
    /// </summary>
    public static void SetTechPage(int pageIndex, string page)
    {
        // Writing index 3 into a one-entry list pads it to four entries, so indices 1 and 2 read
        // back as empty. Neither this nor SetTechPageName calls Save, so the change reaches the
        // API only with a later Save.
        Init();
        // Add empty entries until we have enough to reference pageIndex
        while (pageIndex >= m_PlayerSettings.sTechPages.Count) m_PlayerSettings.sTechPages.Add(string.Empty);

        if (pageIndex < m_PlayerSettings.sTechPages.Count)
        {
            if (s_ForceRefresh || page != m_PlayerSettings.sTechPages[pageIndex])
                m_PlayerSettings.sTechPages[pageIndex] = page;
        }
    }

    public static string GetTechPageName(int pageIndex)
    {
        Init();
        if (pageIndex < m_PlayerSettings.sTechPageNames.Count)
            return m_PlayerSettings.sTechPageNames[pageIndex];
        else
            return string.Empty;
    }

    public static void SetTechPageName(int pageIndex, string page)
    {
        Init();
        // Add empty entries until we have enough to reference pageIndex
        while (pageIndex >= m_PlayerSettings.sTechPageNames.Count) m_PlayerSettings.sTechPageNames.Add(string.Empty);

        if (pageIndex < m_PlayerSettings.sTechPageNames.Count)
        {
            if (s_ForceRefresh || page != m_PlayerSettings.sTechPageNames[pageIndex])
                m_PlayerSettings.sTechPageNames[pageIndex] = page;
        }
    }

    /// <summary>
    /// Index 0 selects sOp1, and any other index, negatives included, selects sOp2; the defaults
    /// are 0 and 1.
    /// </summary>
    public static int GetOp(int index)
    {
        Init();
        return (index == 0) ? m_PlayerSettings.sOp1 : m_PlayerSettings.sOp2;
    }

    /// <summary>
    /// Uses the same index mapping as GetOp, with no PlayerPrefs key and no Save.
    /// </summary>
    public static void SetOp(int index, int op)
    {
        Init();
        if (GetOp(index) != op || s_ForceRefresh)
        {
            if (index == 0)
                m_PlayerSettings.sOp1 = op;
            else
                m_PlayerSettings.sOp2 = op;
        }
    }

    /// <summary>
    /// Depending on value of the device, different modes could be returned, maybe need more modes in the future
    /// or at least redefine the meaning of each mode / called by the settings themselves though so
    /// </summary>
    public static bool GetClickToMove()
    { 
        // The raw -1 default splits by platform. On mobile only a positive value counts as on;
        // elsewhere any non-zero value does. An unset value therefore means off on mobile and on
        // on desktop.
        Init();
        if (PlatformExtraInfo.IsMobile(true))
            return m_PlayerSettings.sClickToMove > 0; 
        else
            return m_PlayerSettings.sClickToMove != 0;
    }

    public static bool GetAdventuringPopupShown()
    {
        Init();
        return m_PlayerSettings.sAdventuringPopupShown;
    }

    public static bool GetRestingPopupShown()
    {
        Init();
        return m_PlayerSettings.sRestingPopupShown;
    }

    /// <summary>
    /// Returns the stored int, including the -1 unset marker, without calling Init.
    /// </summary>
    public static int GetClickToMoveRaw()
    {
        return m_PlayerSettings.sClickToMove;
    }

    #endregion

    #region Utility Functions
    /// <summary>
    /// Each toggle reads the current value through its getter, which runs Init, and passes the
    /// inverse to the setter. ToggleFullScreenTemporarily uses the live screen state instead of the
    /// stored preference.
    /// </summary>
    public static void ToggleFullScreenInGame() { SetFullScreenInGame(!GetIsFullScreenInGame()); }
    public static void ToggleFullScreenTemporarily() { SetFullScreenTemporarily(!Screen.fullScreen); }
    public static void ToggleRightClickThrusts() { SetRightClickThrusts(!GetIsRightClickThrusts()); }
    public static void ToggleAudioMuted() { SetMuteAudio(!GetIsAudioMuted()); }
    public static void ToggleMusicMuted() { SetMuteMusic(!GetIsMusicMuted()); }
    public static void ToggleVSync() { SetVSyncEnabled(!GetVSyncEnabled()); }
    public static void ToggleTutorialTipsEnabled() { SetTutorialTipsEnabled(!GetTutorialTipsEnabled()); }
    public static void ToggleIgnoreTeamInvites() { SetIgnoreTeamInvites(!GetIgnoreTeamInvites()); }
    public static void ToggleProfanityFilterEnabled() { SetProfanityFilterEnabled(!GetProfanityFilterEnabled()); }
    public static void ToggleMobileJoystick() { SetMobileJoystick(!GetMobileJoystick()); }
    public static void ToggleMobileAutoFire() { SetMobileAutoFire(!GetMobileAutoFire()); }
    public static void ToggleClickToMove() { SetClickToMove(!GetClickToMove()); }
    #endregion

    #region Save/Load
    /// <summary>
    /// Takes the API's JSON for PlayerSettings; null or empty gives a fresh default object.
    /// s_LoadedFromApi is set before the refresh, so a later Init skips local prefs. The forced
    /// refresh writes each loaded value into local PlayerPrefs while Save is suppressed, so the
    /// load is not sent back. If deserialization throws, the exception is discarded, the previous
    /// settings stay and the flag stays false.
    /// </summary>
    public static void Load(string serializedSettings)
    {
        try
        {
            if (string.IsNullOrEmpty(serializedSettings))
            {
                Debug.Log("==== Player prefs loaded from api (empty).");
                m_PlayerSettings = new PlayerSettings();
            }
            else
            {
                Debug.Log("==== Player prefs loaded from api.");
                m_PlayerSettings = JsonWrapper.Deserialize<PlayerSettings>(serializedSettings);
            }
            s_LoadedFromApi = true;
            RefreshSettings(true);
        }
        catch { }
    }

    /// <summary>
    /// Sends the whole PlayerSettings object, not just the changed field, to whichever listener
    /// handles EndAPI:SetAppSettings. It returns early during RefreshSettings, so a refresh that
    /// touches many settings sends nothing.
    /// </summary>
    public static void Save()
    {
        if (s_RefreshingSettings) return;
        string serialized = JsonWrapper.Serialize<PlayerSettings>(m_PlayerSettings);
        Messenger<string>.BroadcastToAllListeners("EndAPI:SetAppSettings", ref serialized);
    }
    #endregion

    #region Private Functions

    private static void Init()
    {
        if (s_Init) return;
        // Set before the loading steps because those steps call setters that call getters, such as
        // GetClickToMove from SetClickToMove, and every getter calls Init. With the flag already
        // set, those calls return at once instead of loading again.
        s_Init = true;

        sLastFrameWasFullScreen = Screen.fullScreen;
        // The window size at this moment is what SetFullScreenTemporarily restores when leaving
        // fullscreen.
        sInitialScreenWidth = Screen.width;
        sInitialScreenHeight = Screen.height;

        // Lets the device's own sleep setting decide when the screen dims.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        ReportMemoryUsage();
        // The config is read before prefs, so LaunchConfig is filled even when
        // ReadSettingsFromPlayerPrefs returns early after an API load.
        LoadConfigFile();
        ReadSettingsFromPlayerPrefs();
    }

    public static void ReportMemoryUsage()
    {
    }

    /// <summary>
    /// True only in Android or iOS player builds; the editor always returns false.
    /// </summary>
    public static bool UseTouch()
    {
        return !Application.isEditor &&
                (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.IPhonePlayer);
        
    }
    private static void ReadSettingsFromPlayerPrefs()
    {
        // Skipped once Load has run, so API settings win over local prefs. Each read passes the
        // current field as the default, so a missing key leaves the PlayerSettings default in
        // place.
        if (s_LoadedFromApi) return;

        m_PlayerSettings.sIsUsingFullScreenInGame = GetPlayerPref(sKeyIsUsingFullScreenInGame, m_PlayerSettings.sIsUsingFullScreenInGame);
        m_PlayerSettings.sIsRightClickThrusts = GetPlayerPref(sKeyIsRightClickThrusts, m_PlayerSettings.sIsRightClickThrusts);
        m_PlayerSettings.sIsAudioMuted = GetPlayerPref(sKeyIsAudioMuted, m_PlayerSettings.sIsAudioMuted);
        m_PlayerSettings.sIsMusicMuted = GetPlayerPref(sKeyIsMusicMuted, m_PlayerSettings.sIsMusicMuted);
        // The first sGraphics access creates this device's entry. On Steam, a missing vsync key
        // therefore falls back to true, and a missing quality key falls back to the engine's
        // current level.
        m_PlayerSettings.sGraphics.sVSyncEnabled = GetPlayerPref(DeviceSpecificKey(sKeyVSyncEnabled), m_PlayerSettings.sGraphics.sVSyncEnabled);
        m_PlayerSettings.sTutorialTipsEnabled = GetPlayerPref(sKeyTutorialTipsEnabled, m_PlayerSettings.sTutorialTipsEnabled);
        m_PlayerSettings.sIgnoreTeamInvites = GetPlayerPref(sKeyIgnoreTeamInvites, m_PlayerSettings.sIgnoreTeamInvites);
        m_PlayerSettings.sProfanityFilter = GetPlayerPref(sKeyProfanityFilter, m_PlayerSettings.sProfanityFilter);
        m_PlayerSettings.sMobileJoystick = GetPlayerPref(sKeyMobileJoystick, m_PlayerSettings.sMobileJoystick);
        m_PlayerSettings.sMobileAutoFire = GetPlayerPref(sKeyMobileAutoFire, m_PlayerSettings.sMobileAutoFire);

        m_PlayerSettings.sUserLanguage = PlayerPrefs.GetString(sKeyUserLanguage, m_PlayerSettings.sUserLanguage);
        m_PlayerSettings.iLastShowedComboPack = PlayerPrefs.GetInt(sKeyLastComboPack, m_PlayerSettings.iLastShowedComboPack);
        m_PlayerSettings.iLastComboPackDay = PlayerPrefs.GetInt(sKeyLastComboPackDay, m_PlayerSettings.iLastComboPackDay); 
        m_PlayerSettings.sLastUsedAvatar = PlayerPrefs.GetInt(sKeyLastUsedAvatar, m_PlayerSettings.sLastUsedAvatar);
        m_PlayerSettings.sLastLoginDate = PlayerPrefs.GetString(sKeyLastLoginDate, m_PlayerSettings.sLastLoginDate);
        m_PlayerSettings.sLastNews = PlayerPrefs.GetInt(sKeyLastNews, m_PlayerSettings.sLastNews);
        m_PlayerSettings.sMapPreferences = PlayerPrefs.GetString(sKeyMapPreferences, m_PlayerSettings.sMapPreferences);
        m_PlayerSettings.sClickToMove = PlayerPrefs.GetInt(sKeyClickToMove, m_PlayerSettings.sClickToMove);

        int langTemp = -1;
        langTemp = PlayerPrefs.GetInt(sKeyChatLanguage, langTemp);
        // -1 marks a missing key and leaves Locale.xx. Any stored value, including 0, is cast to
        // Locale.
        if (langTemp > -1)
        {
            m_PlayerSettings.sChatLanguage = (Locale)langTemp;
        }

        m_PlayerSettings.sGraphics.sRenderQualityLevel = PlayerPrefs.GetInt(DeviceSpecificKey(sKeyRenderQualityLevel), m_PlayerSettings.sGraphics.sRenderQualityLevel);

        Debug.Log("==== Player prefs loaded from local.");

        // Refresh out here because we don't know where this is going to come from elsewhere yet
        RefreshSettings(true);
    }

    /// <summary>
    /// Re-applies stored values by calling each listed setter with its own current value. With
    /// forceUpdate true the change checks pass, so each setter reapplies engine state, rewrites its
    /// PlayerPrefs key and broadcasts. Save calls made by the setters during this time are dropped,
    /// not deferred.
    /// </summary>
    private static void RefreshSettings(bool forceUpdate)
    {
        s_ForceRefresh = forceUpdate;
        s_RefreshingSettings = true;

        SetFullScreenInGame(m_PlayerSettings.sIsUsingFullScreenInGame);
        SetRightClickThrusts(m_PlayerSettings.sIsRightClickThrusts);
        SetMuteAudio(m_PlayerSettings.sIsAudioMuted);
        SetMuteMusic(m_PlayerSettings.sIsMusicMuted);

        string[] QualityLevelNames = QualitySettings.names;
        // The count is set before the quality setter, so it is current by the time
        // SetRenderQualityLevel broadcasts.
        sNumberOfQualityLevels = QualityLevelNames.Length;
        SetRenderQualityLevel(m_PlayerSettings.sGraphics.sRenderQualityLevel);
        SetVSyncEnabled(m_PlayerSettings.sGraphics.sVSyncEnabled);
        SetTutorialTipsEnabled(m_PlayerSettings.sTutorialTipsEnabled);
        SetIgnoreTeamInvites(m_PlayerSettings.sIgnoreTeamInvites);
        SetProfanityFilterEnabled(m_PlayerSettings.sProfanityFilter);
        SetMobileJoystick(m_PlayerSettings.sMobileJoystick);
        SetMobileAutoFire(m_PlayerSettings.sMobileAutoFire);

        SetUserLanguage(m_PlayerSettings.sUserLanguage);
        SetChatLanguage(m_PlayerSettings.sChatLanguage);
        SetLastShowedComboPack(m_PlayerSettings.iLastShowedComboPack);
        SetLastComboPackDay(m_PlayerSettings.iLastComboPackDay);
        SetLastUsedAvatar(m_PlayerSettings.sLastUsedAvatar);
        SetLastLoginDate(m_PlayerSettings.sLastLoginDate);
        SetMapPreferences(m_PlayerSettings.sMapPreferences);
        SetLastNews(m_PlayerSettings.sLastNews);
        // Calls the int overload directly, so a raw -1 is kept instead of being turned into 0 or
        // 1.
        SetClickToMove(m_PlayerSettings.sClickToMove);
        SetAdventuringPopupShown(m_PlayerSettings.sAdventuringPopupShown);
        SetRestingPopupShown(m_PlayerSettings.sRestingPopupShown);

        s_RefreshingSettings = false;
        // I know it's silly, but I don't want to refactor a million usages to make the connection explicit.
        // This gets all refreshed upon load but after's it's only set if forceUpdate is used
        // Which used to mean all these wouldn't be refreshed even in the load. Might depend on the order of things.
        // However this way it ensures that the only time a person really does "force" an update is when they want to
        s_ForceRefresh = false; 
    }

    private static bool GetPlayerPref(string Key, bool Default)
    {
        // Only a stored 1 reads as true; a stored 2 or -1 reads as false, and a missing key yields
        // the default.
        return PlayerPrefs.GetInt(Key, Default ? 1 : 0) == 1 ? true : false;
    }

    private static void SetPlayerPref(string Key, bool Pref)
    {
        PlayerPrefs.SetInt(Key, Pref ? 1 : 0);
    }

    private static IEnumerator EZGUIHandleScreenChange()
    {
        // Started from Update on the surviving instance; the placements are updated on the frame
        // after the change was seen.
        yield return null;

        //This function is called to reset the EZGUI camera screen position
        //It is required when the dimensions of the screen change
        EZScreenPlacement[] EZScreenPlacements = FindObjectsOfType(typeof(EZScreenPlacement)) as EZScreenPlacement[];
        foreach (EZScreenPlacement CurrentEZScreenPlacement in EZScreenPlacements)
        {
            CurrentEZScreenPlacement.SetCamera();
        }
    }

    private static void LoadConfigFile()
    {
        // Only standalone clients read configuration. The file is read first and command line
        // arguments second, so an argument overrides the same key from the file. Each part has its
        // own try block, so a failure reading the file does not stop argument parsing.
        if (!PlatformExtraInfo.IsStandaloneClient()) return;

        string configPath = ConfigHelper.GetStandaloneClientConfig();

        try
        {
            if (File.Exists(configPath))
            {
                StreamReader FileRead = File.OpenText(configPath);
                if (FileRead != null)
                {
                    while (!FileRead.EndOfStream)
                    {
                        string temp = FileRead.ReadLine();
                        // Only lines with exactly one '=' are used, such as environment=live;
                        // a=b=c and lines with no '=' are skipped. Keys are not trimmed, so
                        // "environment = live" gives the key "environment " with a trailing space,
                        // which matches nothing.
                        string[] values = temp.Split('=');

                        if (values.Length == 2)
                        {
                            ProcessConfigSetting(values[0], values[1]);
                        }
                    }
                    FileRead.Close();
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("Error reading config file: " + e.Message);
        }

        try
        {
            // Add Command Line Args; we want them to overwrite any config file settings
            List<string> tempArgs = new List<string>(System.Environment.GetCommandLineArgs());

            // Unfortunately almost every command line arg just automatically gets thrown into our array because unity uses them too. So we need to construct our own protocol
            for (int i = 0, count = tempArgs.Count; i < count; ++i)
            {
                // An argument starting with '-' is a key, and the next argument is its value
                // unless it also starts with '-'. For example, -batch -environment live gives
                // batch with an empty value, then environment with live, and advancing i skips the
                // consumed value. Unity's own arguments pass through here too and fall to the
                // default case.
                if (tempArgs[i].StartsWith("-"))
                {
                    string key = tempArgs[i].TrimStart('-');
                    string value = string.Empty;
                    if (tempArgs.Count > i + 1 && !tempArgs[i + 1].StartsWith("-"))
                    {
                        value = tempArgs[++i];
                    }

                    ProcessConfigSetting(key, value);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("Error reading command line args:" + e.Message);
        }
    }

    private static void ProcessConfigSetting(string command, string setting)
    {
        Debug.Log("Config [" + command + "]:" + setting);

        // Keys match case-insensitively, so -Environment works; the value keeps its case, and
        // unknown keys are only logged.
        switch (command.ToLower())
        {
            case "environment":
                m_LaunchConfig.Environment = setting;
                break;
            default:
                break;
        }
    }

    #endregion

    private void CheckResolutionFix()
    {
    }
}
