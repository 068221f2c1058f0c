/*
 * Connects the game to whatever hosts it: a web page reached through Application.ExternalCall and
 * ExternalEval, or platform wrappers for Steam, mobile Facebook, Wii U and Ouya logins, purchases
 * and social features. It also connects to the rest of the game through Messenger broadcasts. One
 * persistent instance, created in Awake, holds the current user identity in m_UserInfo and a few
 * per-session values that other code reads and writes through registered Get/Set messages. A login
 * handler, or user-info JSON from the page, fills m_UserInfo and announces it with
 * EndAPI:SetExternalInfo, then requests account creation. CreateAccountResponse stores the server
 * account ID, announces it again, and keeps any unlocks for OnEnteredMenu to show. Social requests
 * and feed posts are built from API options by GetSocialRequest and GetSocialStreamPost, then sent
 * through the page, the mobile wrapper or the API. Inbox results from both the page and the API
 * end in a MsgKeys.SocialInbox broadcast.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Only the first instance survives. Awake sets the static m_Init flag through DoInit and destroys
/// every later copy, so m_This and the static fields below belong to one object for the whole run.
/// </summary>
public class JavaScriptCommunicator : MonoBehaviour
{
    /// <summary>
    /// Assigned in DoInit. Instance returns null until the first Awake has run, and GetServerIP
    /// dereferences it.
    /// </summary>
    protected static JavaScriptCommunicator m_This = null;
    public static JavaScriptCommunicator Instance { get { return m_This; } }

    /// <summary>
    /// When true, GetServerIP replaces whatever address it resolved with m_LocalServerIP.
    /// </summary>
    public bool m_DEBUG_ConnectToLocalServer = false;
    /// <summary>
    /// When true, OnSteamLoggedIn returns at once and m_UserInfo keeps its previous contents.
    /// </summary>
    public bool m_DEBUG_SkipSteamLoad = false;

    /// <summary>
    /// Storage for the Set/Get message pairs registered in OnEnable. Each Set handler stores the
    /// value passed by ref, and each Get handler writes the stored value back into the caller's ref
    /// argument.
    /// </summary>
    protected int m_ShipType;
    protected int m_ShipSkinType;
    protected int m_WeaponType;
    protected int m_WeaponSkinType;
    protected int m_AvatarType;
    protected int m_AvatarSkinType;
    protected int m_CurrentBang;

    /// <summary>
    /// Replaced with a fresh node on every NewSceneLoading broadcast (OnResetStats). Its
    /// Metrics.EndAccountID is refreshed whenever a login supplies an account ID.
    /// </summary>
    protected PlayerNode m_LocalClientMetrics = null;

    /// <summary>
    /// Both textures exist only during a TakeScreenshot call, which creates and destroys them.
    /// </summary>
    private static UnityEngine.RenderTexture m_RenderTexture = null;
    private static UnityEngine.Texture2D m_Screenshot = null;

    /// <summary>
    /// Static so it survives scene loads. It is set once by DoInit, and from then on Awake treats
    /// every new copy as a duplicate.
    /// </summary>
    private static bool m_Init = false;
    /// <summary>
    /// Set by GetScreenshot and cleared at the end of TakeScreenshot. LateUpdate polls it, so a
    /// request made several times in one frame yields one shot.
    /// </summary>
    private static bool m_ScreenshotRequested = false;
    /// <summary>
    /// Written by SetVideosAvailable and reported by VideosAvailable.
    /// </summary>
    private static bool m_VideosAvailable = false;

    /// <summary>
    /// Unlocks that arrived with account creation. They are held here until OnEnteredMenu
    /// broadcasts them once and sets this back to null.
    /// </summary>
    private static Dictionary<string, int> m_LoginUnlocks = null;

    /// <summary>
    /// The current identity. DoInit replaces it as a whole object, as do SetUserInfo and every
    /// login handler, so code should not cache a reference to it across logins.
    /// </summary>
    public static UserInfo m_UserInfo = null;
    /// <summary>
    /// True after OnJoinedMatch or OnInGame, false after OnEnteredMenu or DoInit.
    /// </summary>
    public static bool m_InGame = false;

    /// <summary>
    /// Per instance. It keeps OnEnable and OnDisable paired, so enabling twice adds no second set
    /// of listeners and a disable removes only what was added.
    /// </summary>
    protected bool m_RegisteredMessages = false;

    /// <summary>
    /// Holds the context of one request at a time. ProcessRequest fills it and
    /// OnAcceptSocialRequest reads it, so a second ProcessRequest before the first response arrives
    /// replaces the earlier context.
    /// </summary>
    private static PendingRequest _pendingRequest = new PendingRequest();

    /// <summary>
    /// Host suffixes accepted by the domain-check script that Start runs in the page.
    /// </summary>
    public string[] m_EmbedSites = new string[] { "studio.example", "game.example" };
    /// <summary>
    /// Page the domain-check script navigates to when the host matches none of m_EmbedSites.
    /// </summary>
    public string m_EmbedRedirect = "http://www.game.example";
    /// <summary>
    /// Used only under m_DEBUG_ConnectToLocalServer. An empty value falls back to the loopback
    /// address.
    /// </summary>
    public string m_LocalServerIP = "127.0.0.1";

    /// <summary>
    /// Starts at All until a SetTargetGameMode message changes it.
    /// </summary>
    protected GameMode.GameModeEnum m_TargetGameMode = GameMode.GameModeEnum.All;

    /// <summary>
    /// Shape of the JSON that OnUserInfoRefreshed sends to the page. Field and property names
    /// become the JSON keys.
    /// </summary>
    private class PlayerProfile
    {
        public string Handle = "Anonymous";
        public bool FirstTime = true;
        public long EndAccountID = 0;
        public string ImageUrl { get; set; }
        public short Lvl { get; set; }
        public int XP { get; set; }
        public int CurrentLvlXP { get; set; }
        public int NextLvlXP { get; set; }
        public double IgcBalance = 0;
        public double PcBalance = 0;
        public short Rating { get; set; }
        public int BattleMarks { get; set; }
        public int WarMarks { get; set; }
        public int NextBattleMark = 0;
    }

    /// <summary>
    /// Requests keyed by request ID, as built by OnInboxFromApi or deserialized from page JSON in
    /// GetSocialInboxResponse.
    /// </summary>
    public class SocialInbox : Dictionary<string, SocialRequest>
    {
        /// <summary>
        /// Copies the matching entries into a new dictionary, so the inbox itself is not changed.
        /// The result is empty, not null, when nothing matches.
        /// </summary>
        public Dictionary<string, SocialRequest> GetRequestsByType(Constants.SocialRequestType type)
        {
            Dictionary<string, SocialRequest> requests = new Dictionary<string, SocialRequest>();
            foreach (KeyValuePair<string, SocialRequest> req in this)
            {
                if (req.Value.type == type)
                {
                    requests.Add(req.Key, req.Value);
                }
            }
            return requests;
        }
    }

    /// <summary>
    /// OptionID and the "id" entry in data both come from the API option in GetSocialRequest.
    /// SendRequest uses OptionID to rebuild the request in another locale.
    /// </summary>
    public class SocialRequest
    {
        public int OptionID = 0;
        public int timestamp = 0;
        public Constants.SocialRequestType type;
        public string fbRequestId = string.Empty;
        public string from = string.Empty;
        public string prompt = string.Empty;
        public string title = string.Empty;
        public string message = string.Empty;
        public string image = string.Empty;
        /// <summary>
        /// Filled with "id" plus the option's extras other than "type" in GetSocialRequest. For API
        /// inbox entries it is replaced by the deserialized raw data.
        /// </summary>
        public System.Collections.Hashtable data = new System.Collections.Hashtable();
        /// <summary>
        /// JSON of the tag replacements applied to title; messageReplacements does the same for
        /// message.
        /// </summary>
        public string titleReplacements = string.Empty;
        public string messageReplacements = string.Empty;
    }

    /// <summary>
    /// Built by GetSocialStreamPost. data carries a per-post "streamID" GUID and the option "id".
    /// </summary>
    public class SocialStreamPost
    {
        public string title = string.Empty;
        public string message = string.Empty;
        public string image = string.Empty;
        public string action = string.Empty;
        public bool frictionless = true;
        public bool everybodyActivity = true;
        public System.Collections.Hashtable data = new System.Collections.Hashtable();
    }

    /// <summary>
    /// Context kept between ProcessRequest and its API callback: who sent the request, what was
    /// done with it, and an optional reply to send back.
    /// </summary>
    private class PendingRequest
    {
        public string From;
        public QuavaVoAPI.SocialRequestAction Action;
        public QuavaVoAPI.SocialRequestSource Source;
        public SocialRequest Reply = null;
    }

    /// <summary>
    /// Filled either by deserializing page JSON in SetUserInfo or field by field in the login
    /// handlers. Fields absent from the JSON keep the defaults shown here.
    /// </summary>
    public class UserInfo
    {
        public long EndAccountID = 0;
        public string Token = null;
        public long SessionID = 0;
        public PlatformExtraInfo.Platform Platform;

        public string FirstName = null;
        public string LastName = null;
        public string Sex = null;
        public string SocialImageUrl = null;
        public string Locale = null;

        public string ServerIP = null;
        public string ApiHost = null;

        public string LoadingImage = null;
        public string LoadingTip = null;

        /// <summary>
        /// Lazy cache for Lang. It is computed on the first read and never recomputed, so changing
        /// Locale afterwards does not change Lang.
        /// </summary>
        private QuavaVo.Localization.Locale? _lang = null;
        public QuavaVo.Localization.Locale Lang
        {
            get
            {
                if (_lang == null)
                {
                    if (string.IsNullOrEmpty(Locale))
                        _lang = QuavaVo.Localization.Locale.en;
                    else
                    {
                        QuavaVo.Localization.Locale l = QuavaVo.Localization.Locale.en;
                        // Only the first two characters of Locale, lower-cased, are parsed, so
                        // "EN_us" is tried as "en". l starts as en and is passed both as the first
                        // argument and as the out target before being cached.
                        Utilities.TryParse<QuavaVo.Localization.Locale>(l, Locale.Substring(0, 2).ToLower(), out l);
                        _lang = l;
                    }
                }
                return (QuavaVo.Localization.Locale)_lang;
            }
        }
    }

    /// <summary>
    /// The first instance detaches itself, survives scene loads and initialises shared state. An
    /// instance arriving when m_Init is already set, such as the one in a reloaded scene, is
    /// destroyed before its other callbacks run.
    /// </summary>
    void Awake()
    {
        Debug.Log("JavascriptCommunicator starting");
        if (!m_Init)
        {
            // DontDestroyOnLoad only keeps root GameObjects, so the object is unparented first.
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            Application.targetFrameRate = 60;

            DoInit();
        }
        else
            DestroyImmediate(gameObject);
    }

    // Use this for initialization
    void Start()
    {
        // Builds a script that checks whether the page host ends with one of the allowed domains,
        // by searching from position host.length minus domain.length. For host "a.b.c" and domain
        // "b.c", the search starts at index 2 and finds it there. If no domain matches, the page
        // is sent to m_EmbedRedirect.
        string embedSites = "var allowedDomains = ['" + string.Join("','", m_EmbedSites) + "'],allowedDomain = false;for(var i = 0; i < allowedDomains.length; i++){if (document.location.host.indexOf(allowedDomains[i],document.location.host.length-allowedDomains[i].length) !== -1){allowedDomain = true;break;}}if(!allowedDomain){document.location='" + m_EmbedRedirect + "';}";

        // The domain check runs only inside the web player and only outside test mode.
        if (!PlatformExtraInfo.IsTestMode() && Application.isWebPlayer)
            Application.ExternalEval(embedSites);

        // Asks the page for the user's info. The JSON reply is what SetUserInfo parses.
        if (Application.isWebPlayer)
            Application.ExternalCall("WbCanvas.getUserInfo");
    }

    /// <summary>
    /// Every listener added here is removed in OnDisable with the same key and handler. Keep the
    /// two lists in step when adding messages.
    /// </summary>
    void OnEnable()
    {
        if (!m_RegisteredMessages)
        {
            // Listeners with ref arguments act as queries: a broadcaster passes a variable, and
            // the handler fills it in or reads it.
            Messenger<long, string, string>.AddListener(gameObject, MsgKeys.GetLoginInfo, OnGetLoginInfo);

            Messenger<int>.AddListener(gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
            Messenger<int>.AddListener(gameObject, MsgKeys.GetUserShipType, OnGetUserShipType);
            Messenger<int>.AddListener(gameObject, MsgKeys.SetUserShipSkinType, OnSetUserShipSkinType);
            Messenger<int>.AddListener(gameObject, MsgKeys.GetUserShipSkinType, OnGetUserShipSkinType);
            Messenger<int>.AddListener(gameObject, MsgKeys.SetUserAvatarType, OnSetUserAvatarType);
            Messenger<int>.AddListener(gameObject, MsgKeys.GetUserAvatarType, OnGetUserAvatarType);
            Messenger<int>.AddListener(gameObject, MsgKeys.SetUserAvatarSkinType, OnSetUserAvatarSkinType);
            Messenger<int>.AddListener(gameObject, MsgKeys.GetUserAvatarSkinType, OnGetUserAvatarSkinType);
            Messenger<int>.AddListener(gameObject, MsgKeys.SetUserWeaponType, OnSetUserWeaponType);
            Messenger<int>.AddListener(gameObject, MsgKeys.GetUserWeaponType, OnGetUserWeaponType);
            Messenger<int>.AddListener(gameObject, MsgKeys.SetUserWeaponSkinType, OnSetUserWeaponSkinType);
            Messenger<int>.AddListener(gameObject, MsgKeys.GetUserWeaponSkinType, OnGetUserWeaponSkinType);
            Messenger<int>.AddListener(gameObject, MsgKeys.GetCurrentBang, OnGetCurrentBang);

            Messenger<GameMode.GameModeEnum>.AddListener(gameObject, MsgKeys.SetTargetGameMode, OnSetTargetGameMode);
            Messenger<GameMode.GameModeEnum>.AddListener(gameObject, MsgKeys.GetTargetGameMode, OnGetTargetGameMode);
            Messenger<PlayerNode>.AddListener(gameObject, MsgKeys.GetOfflinePlayerNode, OnGetPlayerNode);

            // On each scene load the metrics node is replaced; see OnResetStats.
            Messenger.AddListener(gameObject, QuavaVoAPI.NewSceneLoading, OnResetStats);
            // The API's load-complete message and the generic refresh message both lead to the
            // same page update.
            Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed);
            Messenger.AddListener(gameObject, QuavaVoAPI.UserInfoRefreshed, OnUserInfoRefreshed);
            Messenger.AddListener(gameObject, MsgKeys.FacebookLoggedIn, OnFacebookLoggedIn);
            Messenger.AddListener(gameObject, MsgKeys.FacebookLoggedOut, OnFacebookLoggedOut);
            Messenger.AddListener(gameObject, MsgKeys.SteamLoggedIn, OnSteamLoggedIn);
            Messenger.AddListener(gameObject, MsgKeys.WiiULoggedIn, OnWiiULoggedIn);
            Messenger<string, string>.AddListener(gameObject, MsgKeys.OuyaLoggedIn, OnOuyaLoggedIn);

            m_RegisteredMessages = true;
        }
    }

    /// <summary>
    /// Mirrors OnEnable exactly and clears the flag so a later OnEnable registers again.
    /// </summary>
    void OnDisable()
    {
        if (m_RegisteredMessages)
        {
            Messenger<long, string, string>.RemoveListener(gameObject, MsgKeys.GetLoginInfo, OnGetLoginInfo);

            Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.GetUserShipType, OnGetUserShipType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserShipSkinType, OnSetUserShipSkinType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.GetUserShipSkinType, OnGetUserShipSkinType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserAvatarType, OnSetUserAvatarType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.GetUserAvatarType, OnGetUserAvatarType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserAvatarSkinType, OnSetUserAvatarSkinType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.GetUserAvatarSkinType, OnGetUserAvatarSkinType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserWeaponType, OnSetUserWeaponType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.GetUserWeaponType, OnGetUserWeaponType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserWeaponSkinType, OnSetUserWeaponSkinType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.GetUserWeaponSkinType, OnGetUserWeaponSkinType);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.GetCurrentBang, OnGetCurrentBang);

            Messenger<GameMode.GameModeEnum>.RemoveListener(gameObject, MsgKeys.SetTargetGameMode, OnSetTargetGameMode);
            Messenger<GameMode.GameModeEnum>.RemoveListener(gameObject, MsgKeys.GetTargetGameMode, OnGetTargetGameMode);
            Messenger<PlayerNode>.RemoveListener(gameObject, MsgKeys.GetOfflinePlayerNode, OnGetPlayerNode);

            Messenger.RemoveListener(gameObject, QuavaVoAPI.NewSceneLoading, OnResetStats);
            Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed);
            Messenger.RemoveListener(gameObject, QuavaVoAPI.UserInfoRefreshed, OnUserInfoRefreshed);
            Messenger.RemoveListener(gameObject, MsgKeys.FacebookLoggedIn, OnFacebookLoggedIn);
            Messenger.RemoveListener(gameObject, MsgKeys.FacebookLoggedOut, OnFacebookLoggedOut);
            Messenger.RemoveListener(gameObject, MsgKeys.SteamLoggedIn, OnSteamLoggedIn);
            Messenger.RemoveListener(gameObject, MsgKeys.WiiULoggedIn, OnWiiULoggedIn);
            Messenger<string, string>.RemoveListener(gameObject, MsgKeys.OuyaLoggedIn, OnOuyaLoggedIn);

            m_RegisteredMessages = false;
        }
    }

    /// <summary>
    /// Screenshots are taken after the frame's Update calls, at most once per frame, whenever
    /// GetScreenshot has raised the flag.
    /// </summary>
    void LateUpdate()
    {
        if (m_ScreenshotRequested)
            TakeScreenshot();
    }

    /// <summary>
    /// Resets shared state for the single surviving instance. EndAccountID starts at -1, so
    /// OnGetLoginInfo asks the API for the account ID until a login supplies one.
    /// </summary>
    private void DoInit()
    {
        m_Init = true;
        m_This = this;
        m_InGame = false;

        m_LocalClientMetrics = new PlayerNode();

        m_UserInfo = new UserInfo()
        {
            EndAccountID = -1,
            Token = string.Empty,
            ServerIP = string.Empty,
            LoadingImage = "http://static.studio.example/api-dev/game1/news/images/e3jhuph2myu.jpg",
            LoadingTip = "Use the Recall spell to get safely back to your hoard."
        };
    }


    /// <summary>
    /// Hands back the node currently held. After OnResetStats the caller receives the newer node.
    /// </summary>
    public void OnGetPlayerNode(ref PlayerNode Node)
    {
        Node = m_LocalClientMetrics;
    }

    private void OnGetCurrentBang(ref int CurrentBang)
    {
        CurrentBang = m_CurrentBang;
    }

    /// <summary>
    /// The twelve handlers below store or return one field each. Values are kept only in this
    /// object and start at zero.
    /// </summary>
    private void OnSetUserShipType(ref int ShipType)
    {
        m_ShipType = ShipType;
    }

    private void OnGetUserShipType(ref int ShipType)
    {
        ShipType = m_ShipType;
    }

    private void OnSetUserShipSkinType(ref int ShipSkinType)
    {
        m_ShipSkinType = ShipSkinType;
    }

    private void OnGetUserShipSkinType(ref int ShipSkinType)
    {
        ShipSkinType = m_ShipSkinType;
    }

    private void OnSetUserAvatarType(ref int AvatarType)
    {
        m_AvatarType = AvatarType;
    }

    private void OnGetUserAvatarType(ref int AvatarType)
    {
        AvatarType = m_AvatarType;
    }

    private void OnSetUserAvatarSkinType(ref int AvatarSkinType)
    {
        m_AvatarSkinType = AvatarSkinType;
    }

    private void OnGetUserAvatarSkinType(ref int AvatarSkinType)
    {
        AvatarSkinType = m_AvatarSkinType;
    }

    private void OnSetUserWeaponType(ref int WeaponType)
    {
        m_WeaponType = WeaponType;
    }

    private void OnGetUserWeaponType(ref int WeaponType)
    {
        WeaponType = m_WeaponType;
    }

    private void OnSetUserWeaponSkinType(ref int WeaponSkinType)
    {
        m_WeaponSkinType = WeaponSkinType;
    }

    private void OnGetUserWeaponSkinType(ref int WeaponSkinType)
    {
        WeaponSkinType = m_WeaponSkinType;
    }

    /// <summary>
    /// Fills the caller's three variables: account ID and token from m_UserInfo, and the address
    /// from GetServerIP.
    /// </summary>
    private void OnGetLoginInfo(ref long endAccountID, ref string Token, ref string IP)
    {
        endAccountID = m_UserInfo.EndAccountID;
        Token = m_UserInfo.Token;
        IP = GetServerIP();

        // Any ID of zero or below falls back to the API's user record, as with -1 from DoInit or
        // -998 from a login still waiting on CreateAccountResponse. If no listener answers, the ID
        // stays as it was.
        if (endAccountID <= 0)
        {
            QuavaVoAPIModels.UserRecord user = null;
            Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);

            if (user != null)
                endAccountID = user.EndAccountID;
        }
    }

    /// <summary>
    /// Builds a new node seeded from the old one through InitializeOfflineFromLast, then swaps it
    /// in.
    /// </summary>
    public void OnResetStats()
    {
        Debug.Log("Resetting stats");
        PlayerNode old = new PlayerNode();
        old.InitializeOfflineFromLast(m_LocalClientMetrics);
        m_LocalClientMetrics = old;
    }

    private void OnSetTargetGameMode(ref GameMode.GameModeEnum GameType)
    {
        m_TargetGameMode = GameType;
    }

    private void OnGetTargetGameMode(ref GameMode.GameModeEnum GameType)
    {
        GameType = m_TargetGameMode;
    }

    /// <summary>
    /// In the web player the page reloads itself; elsewhere the application exits.
    /// </summary>
    public static void ReloadPage()
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.reloadPage");
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Sends the user to a newer build. The web player simply reloads; mobile builds open their
    /// store page.
    /// </summary>
    public static void GetUpdatedClient()
    {
        PlatformExtraInfo.Platform platform = PlatformExtraInfo.GetPlatform(true);

        if (Application.isWebPlayer)
        {
            JavaScriptCommunicator.ReloadPage();
        }
        else
        {
            string url = null;

            // Only the three store platforms set a URL. Any other platform leaves url null, and
            // nothing is opened.
            switch (platform)
            {
                case PlatformExtraInfo.Platform.ANDROID:
                    url = "market://details?id=" + PlatformExtraInfo.GetBundleID();
                    break;

                case PlatformExtraInfo.Platform.AMAZON_ANDROID:
                    url = "http://www.amazon.com/gp/mas/dl/android?p=" + PlatformExtraInfo.GetBundleID();
                    break;

                case PlatformExtraInfo.Platform.IOS:
                    url = PlatformExtraInfo.GetAppStoreUrl();
                    break;
            }

            if (!string.IsNullOrEmpty(url))
            {
                Debug.Log("Update URL: " + url);
                Application.OpenURL(url);
            }
        }
    }

    /// <summary>
    /// Does nothing outside the web player.
    /// </summary>
    public static void PostToFeed(string content)
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.postToFeed", content);
        }
    }

    public static void OnPreloadComplete()
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.onPreloadComplete");
        }
    }

    public static void OnTutorialPreloadComplete()
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.onTutorialPreloadComplete");
        }
    }

    /// <summary>
    /// The page shows the error in the web player. Elsewhere the in-game message box is used, and
    /// its button calls DisplayError_Confirm on the singleton, which reloads or quits.
    /// </summary>
    public static void DisplayError(string error, string jsCallback = null)
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.displayError", error, jsCallback);
        }
        else
        {
            DisplayError(error, jsCallback, Instance, "DisplayError_Confirm", "Close");
        }
    }

    /// <summary>
    /// Elsewhere this broadcasts a MessageBoxCustom request with callbackScript and callbackFunc as
    /// the button handler.
    /// </summary>
    public static void DisplayError(string message, string jsCallback, MonoBehaviour callbackScript, string callbackFunc, string buttonText = "Close")
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.displayError", message, jsCallback);
        }
        else
        {
            // A button text without "|" is prefixed, so "Close" becomes "hide|Close", while
            // "OK|Cancel" passes through unchanged.
            string type = "MessageBox_Login";

            // if closeable button text was not presented, hide it
            if (!buttonText.Contains("|"))
                buttonText = "hide|" + buttonText;

            Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref type, ref callbackScript, ref callbackFunc, ref callbackFunc, ref message, ref buttonText);
        }
    }

    /// <summary>
    /// Referenced by name from DisplayError, so renaming it breaks the message box callback.
    /// </summary>
    private void DisplayError_Confirm()
    {
        ReloadPage();
    }

    /// <summary>
    /// Behaves the same as the confirm callback.
    /// </summary>
    private void DisplayError_Cancel()
    {
        ReloadPage();
    }

    /// <summary>
    /// Forwards title and message to the page's kick function.
    /// </summary>
    public static void Kick(string title, string message)
    {
        Application.ExternalCall("WbCanvas.kick", title, message);
    }

    public static void ReturnFriendStatus(Hashtable friendlist)
    {
    }

    /// <summary>
    /// Starts a purchase of option id on the current platform: through the page for the web player,
    /// the Steam wrapper for Steam, or the mobile IAP wrapper.
    /// </summary>
    public static void PromptIapPurchase(int id)
    {
        string target = id.ToString();

        // On the FACEBOOK platform the page receives a product URL instead of the bare ID string.
        if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.FACEBOOK)
            target = QuavaVoAPIUtilities.GetOpenGraphProductUrl(target);

        if (Application.isWebPlayer)
        {
            QuavaVoAPIModels.Option option = null;

            // The page purchase is sent with quantity 1 only when the option is found. An unknown
            // ID does nothing.
            if (QuavaVoAPIUtilities.GetOption(id, out option, QuavaVo.Localization.Locale.xx))
                Application.ExternalCall("WbSocialApi.purchase", target, 1, option.Name, option.Description, option.IapCost);
        }
        else if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM)
        {
            Steamworks.User.InitPayment(id);
        }
        else if (PlatformExtraInfo.IsMobile(true))
        {
            IAPInterface.Purchase(id);
        }
    }

    /// <summary>
    /// Passes the mode name in lower case, for example an enum member named Team reaches the page
    /// as "team".
    /// </summary>
    public static void OnJoinedMatch(GameMode.GameModeEnum Mode)
    {
        JavaScriptCommunicator.m_InGame = true;

        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.inGame", Mode.ToString().ToLower());
        }
    }

    public static void OnInGame()
    {
        JavaScriptCommunicator.m_InGame = true;

        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.inGame");
        }
    }

    /// <summary>
    /// Marks the player as out of a match and tells the host. Then any unlocks stored at account
    /// creation are shown once.
    /// </summary>
    public static void OnEnteredMenu()
    {
        JavaScriptCommunicator.m_InGame = false;

        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbCanvas.inMenu");
        }
        else if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM)
        {
            Steamworks.MenuLoaded();
        }

        // Broadcasting by ref and then clearing means later menu entries do not show the same
        // unlocks again.
        if (m_LoginUnlocks != null)
        {
            Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref m_LoginUnlocks);
            m_LoginUnlocks = null;
        }
    }

    /// <summary>
    /// Picks the first source that applies: the page, then Steam, then the mobile SDK, then the
    /// API.
    /// </summary>
    public static void GetFriends()
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbSocialApi.getFriends");
        }
        else if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM)
        {
            Steamworks.Utils.GetFriendsForApi();
        }
        else if(PlatformExtraInfo.IsMobile(true))
        {
            FacebookInterface.GetFriendsForApi();
        }
        else
        {
            Messenger.BroadcastToAllListeners("EndAPI:LoadFriends");
        }
    }

    /// <summary>
    /// Web player only. Listeners are asked whether fullscreen is allowed before the page opens its
    /// login prompt.
    /// </summary>
    public static void PromptSocialAuth()
    {
        if (Application.isWebPlayer)
        {
            bool fullscreen = false;
            // Starts false, so if no listener answers, fullscreen is turned off for the prompt.
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetIsFullScreenAllowed, ref fullscreen);
            GlobalSettings.SetFullScreenTemporarily(fullscreen);
            Application.ExternalCall("WbSocialApi.promptAuth");
        }
    }

    /// <summary>
    /// On the ZYNGA platform in the web player the page supplies the inbox, and
    /// GetSocialInboxResponse receives it. Every other case asks the API, which answers through
    /// OnInboxFromApi.
    /// </summary>
    public static void GetSocialInbox()
    {
        if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.ZYNGA && Application.isWebPlayer)
        {
            Application.ExternalCall("WbSocialApi.getRequests");
        }
        else
        {
            GetInboxFromApi();
        }
    }

    /// <summary>
    /// buffer goes out empty. The API listener is expected to call OnInboxFromApi with its
    /// response.
    /// </summary>
    private static void GetInboxFromApi()
    {
        string buffer = null;
        QuavaVoAPIModels.ResponseDelegate response = new QuavaVoAPIModels.ResponseDelegate(OnInboxFromApi);
        Messenger<string, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:GetSocialRequests", ref buffer, ref response);
    }

    /// <summary>
    /// Converts API requests into SocialRequest entries and broadcasts the inbox. A failed response
    /// or an empty list broadcasts nothing.
    /// </summary>
    private static void OnInboxFromApi(object response)
    {
        QuavaVoAPIModels.GetSocialRequestsResponse r = response as QuavaVoAPIModels.GetSocialRequestsResponse;
        if (r.success && r.SocialRequests.Length > 0)
        {
            SocialInbox inbox = new SocialInbox();
            foreach (QuavaVoAPIModels.SocialRequest raw in r.SocialRequests)
            {
                // The first entry for each request ID wins. Later entries with the same ID are
                // skipped.
                if (!inbox.ContainsKey(raw.requestID))
                {
                    SocialRequest req = new SocialRequest();
                    req.fbRequestId = raw.requestID;
                    req.from = raw.from;
                    req.title = raw.title;
                    req.message = raw.message;
                    req.type = (Constants.SocialRequestType)raw.type;
                    req.data = JsonWrapper.Deserialize<Hashtable>(raw.data);

                    // A JSON title or message holds tag values rather than text. These tags
                    // rebuild the localized text from the option whose ID is in data["id"].
                    if (JsonWrapper.IsJson(req.title) || JsonWrapper.IsJson(req.message))
                    {
                        int id = 0;
                        if (int.TryParse(req.data["id"].ToString(), out id))
                        {
                            Hashtable tags = new Hashtable();

                            try
                            {
                                Hashtable titleTags = JsonWrapper.Deserialize<Hashtable>(req.title);
                                foreach (DictionaryEntry replacement in titleTags)
                                    tags[replacement.Key] = replacement.Value;
                            }
                            catch { }

                            // Message tags are merged after title tags, so a shared key takes the
                            // message value. Title {"n":"1"} and message {"n":"2"} give n=2. A
                            // part that fails to parse adds no tags.
                            try
                            {
                                Hashtable msgTags = JsonWrapper.Deserialize<Hashtable>(req.message);
                                foreach (DictionaryEntry replacement in msgTags)
                                    tags[replacement.Key] = replacement.Value;
                            }
                            catch { }

                            // When the option is not found, the request keeps its raw JSON title
                            // and message.
                            SocialRequest r2 = GetSocialRequest(id, tags);
                            if (r2 != null)
                            {
                                req.title = r2.title;
                                req.message = r2.message;
                            }
                        }
                    }

                    inbox.Add(raw.requestID, req);
                }
            }

            Messenger<SocialInbox>.BroadcastToAllListeners(MsgKeys.SocialInbox, ref inbox);
        }
    }

    /// <summary>
    /// Sends a social request to the IDs in idList. In the web player and on mobile the text may
    /// first be regenerated in the locale most common among the recipients.
    /// </summary>
    public static void SendRequest(SocialRequest request, Dictionary<string, QuavaVo.Localization.Locale> idList, QuavaVoAPI.SocialRequestSource source)
    {
        if (Application.isWebPlayer || PlatformExtraInfo.IsMobile(true))
        {
            KeyValuePair<QuavaVo.Localization.Locale, int> locale = new KeyValuePair<QuavaVo.Localization.Locale, int>(LocalizationManager.CurrentLocale, 0);
            if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.VK || PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.OK)
            {
                locale = new KeyValuePair<QuavaVo.Localization.Locale, int>(QuavaVo.Localization.Locale.ru, 0);
            }
            else
            {
                // heavily hardcoded and a workaround for overriding the request locale...
                Dictionary<QuavaVo.Localization.Locale, int> languages = new Dictionary<QuavaVo.Localization.Locale, int>();
                // Counts recipients per locale. For {a:en, b:ru, c:ru}, the counts are en=1 and
                // ru=2, so the request is rebuilt in ru.
                foreach (QuavaVo.Localization.Locale lang in idList.Values)
                {
                    if (languages.ContainsKey(lang))
                        ++languages[lang];
                    else
                        languages[lang] = 1;
                }

                // The comparison is strict, so a later locale with the same count does not replace
                // the current pick. An empty idList keeps the current locale with count 0.
                foreach (KeyValuePair<QuavaVo.Localization.Locale, int> entry in languages)
                {
                    if (entry.Value > locale.Value)
                        locale = entry;
                }
            }

            // A rebuilt request uses no tags, so any tag values from the original request are not
            // carried over.
            if (locale.Key != LocalizationManager.CurrentLocale)
                request = GetSocialRequest(request.OptionID, null, locale.Key);

            // The page receives the recipient IDs joined by commas, for example "11,22".
            string[] requestIdList = new List<string>(idList.Keys).ToArray();

            if (Application.isWebPlayer)
            {
                Application.ExternalCall("WbSocialApi.sendRequest", SerializeForJavascript(request), string.Join(",", requestIdList), source.ToString());
            }
            else
            {
                FacebookInterface.SendRequests(request, requestIdList, source);
            }
        }
        else
        {
            // Elsewhere (Steam) the web API alone carries the request to each recipient's inbox.
            Dictionary<string, string> to = new Dictionary<string, string>();
            foreach (string id in idList.Keys)
                to[id] = id;
            // Each recipient ID is mapped to itself before being passed to the API logging
            // message.
            Messenger<SocialRequest, Dictionary<string, string>, QuavaVoAPI.SocialRequestSource>.BroadcastToAllListeners("EndAPI:LogSocialRequest", ref request, ref to, ref source);
        }
    }

    /// <summary>
    /// Records what the user did with a received request and removes it from the host's request
    /// list. It does nothing outside the web player and mobile.
    /// </summary>
    public static void ProcessRequest(string requestID, QuavaVoAPI.SocialRequestAction action, string from, QuavaVoAPI.SocialRequestSource source, SocialRequest reply = null)
    {
        if (Application.isWebPlayer || PlatformExtraInfo.IsMobile(true))
        {
            // Stored before the API call because OnAcceptSocialRequest receives only the response,
            // not these arguments.
            _pendingRequest.Action = action;
            _pendingRequest.From = from;
            _pendingRequest.Source = source;
            _pendingRequest.Reply = reply;

            QuavaVoAPIModels.ResponseDelegate response = new QuavaVoAPIModels.ResponseDelegate(OnAcceptSocialRequest);
            // The API is told the action first; the host's copy is deleted right after, without
            // waiting for the response.
            Messenger<string, QuavaVoAPI.SocialRequestAction, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:AcceptSocialRequest", ref requestID, ref action, ref response);

            if (Application.isWebPlayer)
            {
                Application.ExternalCall("WbSocialApi.deleteRequest", requestID);
            }
            else
            {
                FacebookInterface.DeleteRequest(requestID);
            }
        }
    }

    /// <summary>
    /// Replies to the original sender only when the API call succeeded, the action was not Ignore,
    /// and a reply was supplied.
    /// </summary>
    private static void OnAcceptSocialRequest(object response)
    {
        QuavaVoAPIModels.EndApiResponse r = response as QuavaVoAPIModels.EndApiResponse;
        if (r.success && _pendingRequest.Action != QuavaVoAPI.SocialRequestAction.Ignore && _pendingRequest.Reply != null)
        {
            Dictionary<string, QuavaVo.Localization.Locale> idList = new Dictionary<string, QuavaVo.Localization.Locale>();
            // The sender is the single recipient. The local user's Lang is used as that
            // recipient's locale, which SendRequest may use to pick the language.
            idList.Add(_pendingRequest.From, m_UserInfo.Lang);

            SendRequest(_pendingRequest.Reply, idList, _pendingRequest.Source);
        }
    }

    /// <summary>
    /// Posts the stream post for optionID. The VK platform builds it in ru; others use the option's
    /// default locale.
    /// </summary>
    public static void PostToFeed(int optionID, Hashtable tags = null)
    {
        QuavaVo.Localization.Locale lang = QuavaVo.Localization.Locale.xx;

        if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.VK)
            lang = QuavaVo.Localization.Locale.ru;

        // A null post, when posting is not allowed or the option is missing, means nothing is
        // posted. Platforms other than web and mobile also post nothing.
        SocialStreamPost post = GetSocialStreamPost(optionID, tags, lang);
        if (post != null)
        {
            if (Application.isWebPlayer)
            {
                string buffer = SerializeForJavascript(post);
                Application.ExternalCall("WbSocialApi.postToStream", buffer);
            }else if(PlatformExtraInfo.IsMobile(true))
            {
                FacebookInterface.PostToFeed(post);
            }
        }
    }

    public static void InviteFriends()
    {
        if (Application.isWebPlayer)
        {
            Application.ExternalCall("WbSocialApi.inviteFriends");
        }
    }

    /// <summary>
    /// Web player only. Gathers the API user record and a few option-derived values into a
    /// PlayerProfile and sends it to the page.
    /// </summary>
    public void OnUserInfoRefreshed()
    {
        if (!Application.isWebPlayer)
            return;

        QuavaVoAPIModels.UserRecord record = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref record);

        if (record == null)
            return;

        // NextBattleMark truncates minutes, so 90.7 minutes left becomes 90.
        PlayerProfile profile = new PlayerProfile()
        {
            EndAccountID = record.EndAccountID,
            Handle = record.Handle,
            ImageUrl = record.ImageUrl,
            Lvl = record.Lvl,
            XP = record.XP,
            CurrentLvlXP = record.CurrentLvlXP,
            NextLvlXP = record.NextLvlXP,
            IgcBalance = record.IgcBalance,
            PcBalance = record.PcBalance,
            Rating = record.Rating,
            BattleMarks = QuavaVoAPIUtilities.GetOptionCount(127),
            WarMarks = QuavaVoAPIUtilities.GetOptionCount(128),
            NextBattleMark = (int)QuavaVoAPIUtilities.GetTimeUntilAppointmentFinish(2).TotalMinutes
        };

        // FirstTime is true unless the user holds at least one of the two options checked here.
        profile.FirstTime = !(QuavaVoAPIUtilities.GetHasOption(172) || QuavaVoAPIUtilities.GetHasOption(94));

        // The profile is URL-escaped JSON; see SerializeForJavascript.
        string data = SerializeForJavascript(profile);
        Application.ExternalCall("WbCanvas.refreshPlayerData", data);
    }

    /// <summary>
    /// Builds m_UserInfo from the Facebook SDK profile and starts account creation. EndAccountID
    /// stays -998 until CreateAccountResponse stores the server's ID.
    /// </summary>
    private void OnFacebookLoggedIn()
    {
        if (FacebookInterface.s_Me == null)
            return;

        UserInfo info = new UserInfo();
        info.EndAccountID = -998;
        info.ApiHost = "default";
        info.FirstName = FacebookInterface.s_Me.first_name;
        info.LastName = FacebookInterface.s_Me.last_name;
        info.Locale = FacebookInterface.s_Me.locale;
        info.Sex = FacebookInterface.s_Me.gender;
        info.SocialImageUrl = FacebookInterface.s_Me.picture.data.url;
        info.Token = FB.AccessToken;

        m_UserInfo = info;

        string lang = info.Lang.ToString();
        // The API is given the provisional identity before account creation, so the CreateAccount
        // call that follows already has the host, token and language.
        Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref info.ApiHost, ref info.EndAccountID, ref info.Token, ref lang);

        QuavaVoAPIModels.CreateAccountRequest createAccount = new QuavaVoAPIModels.CreateAccountRequest();
        createAccount.Handle = info.FirstName;
        createAccount.PlatformUserID = FB.UserId;
        createAccount.ImageUrl = info.SocialImageUrl;
        createAccount.Locale = info.Locale;
        createAccount.GetRecord = false;
        createAccount.UserToken = info.Token;
        // Converts the SDK hour offset to minutes with the sign flipped, so a timezone of -5
        // becomes 300.
        createAccount.TimezoneOffset = ((FacebookInterface.s_Me.timezone * 60) * -1);

        // All four login handlers share CreateAccountResponse as the completion callback.
        QuavaVoAPIModels.ResponseDelegate onCreateAccount = new QuavaVoAPIModels.ResponseDelegate(CreateAccountResponse);
        Messenger<QuavaVoAPIModels.CreateAccountRequest, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:CreateAccount", ref createAccount, ref onCreateAccount);
    }

    private void OnFacebookLoggedOut()
    {
        ReloadPage();
    }

    /// <summary>
    /// Same sequence as the Facebook login, with identity from the Steam wrapper. The token is
    /// derived rather than issued by a service.
    /// </summary>
    private void OnSteamLoggedIn()
    {
        if (Steamworks.SteamInterface == null || m_DEBUG_SkipSteamLoad)
            return;

        ManagedSteam.SteamTypes.SteamID id = Steamworks.User.Me.GetSteamID();

        // The token is the MD5 of the Steam ID plus today's UTC long date string, so it is the
        // same for one ID throughout a UTC day.
        m_UserInfo = new UserInfo()
        {
            EndAccountID = -998,
            ApiHost = GlobalSettings.m_LaunchConfig.Environment,
            FirstName = Steamworks.Utils.GetHandleFromSteamID(id),
            LastName = string.Empty,
            SocialImageUrl = "steam:" + id.ToString(),
            Locale = Steamworks.GetCurrentLanguageCode(),
            Token = Utilities.Md5Sum(id.ToString() + System.DateTime.UtcNow.ToLongDateString())
        };

        // Lang is parsed from the language code that Steam reports.
        string lang = m_UserInfo.Lang.ToString();
        Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref m_UserInfo.ApiHost, ref m_UserInfo.EndAccountID, ref m_UserInfo.Token, ref lang);

        QuavaVoAPIModels.CreateAccountRequest createAccount = new QuavaVoAPIModels.CreateAccountRequest();
        createAccount.GetRecord = false;
        createAccount.PlatformUserID = id.ToString();
        createAccount.Handle = m_UserInfo.FirstName;
        createAccount.UserToken = m_UserInfo.Token;
        createAccount.ImageUrl = m_UserInfo.SocialImageUrl;
        // Minutes east of UTC from the local clock, so UTC+2 gives 120.
        createAccount.TimezoneOffset = (int)System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalMinutes;

        QuavaVoAPIModels.ResponseDelegate onCreateAccount = new QuavaVoAPIModels.ResponseDelegate(CreateAccountResponse);
        Messenger<QuavaVoAPIModels.CreateAccountRequest, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:CreateAccount", ref createAccount, ref onCreateAccount);
    }

    /// <summary>
    /// Same sequence for the Wii U main account. It does nothing when there is no main account.
    /// </summary>
    private void OnWiiULoggedIn()
    {
        if (WiiU.UseAccountSystem.MainAccount == null)
            return;

        // Locale is always "en_" plus the country, so Lang always resolves to en. For example,
        // country "DE" gives "en_DE" and then en.
        m_UserInfo = new UserInfo()
        {
            EndAccountID = -998,
            ApiHost = "default",
            FirstName = WiiU.UseAccountSystem.MainAccount.miiName,
            LastName = string.Empty,
            SocialImageUrl = "wiiu:" + WiiU.UseAccountSystem.MainAccount.principalId.ToString(),
            Locale = "en_" + WiiU.UseAccountSystem.MainAccount.country,
            Token = Utilities.Md5Sum(WiiU.UseAccountSystem.MainAccount.principalId.ToString() + System.DateTime.UtcNow.ToLongDateString())
        };

        string lang = m_UserInfo.Lang.ToString();
        Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref m_UserInfo.ApiHost, ref m_UserInfo.EndAccountID, ref m_UserInfo.Token, ref lang);

        QuavaVoAPIModels.CreateAccountRequest createAccount = new QuavaVoAPIModels.CreateAccountRequest();
        createAccount.GetRecord = false;
        createAccount.PlatformUserID = WiiU.UseAccountSystem.MainAccount.principalId.ToString();
        createAccount.Handle = m_UserInfo.FirstName;
        createAccount.UserToken = m_UserInfo.Token;
        createAccount.ImageUrl = m_UserInfo.SocialImageUrl;

        QuavaVoAPIModels.ResponseDelegate onCreateAccount = new QuavaVoAPIModels.ResponseDelegate(CreateAccountResponse);
        Messenger<QuavaVoAPIModels.CreateAccountRequest, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:CreateAccount", ref createAccount, ref onCreateAccount);
    }

    /// <summary>
    /// Same sequence for Ouya, with the UUID and user name passed by ref. The token is the MD5 of
    /// the UUID plus today's UTC date.
    /// </summary>
    private void OnOuyaLoggedIn(ref string uuid, ref string username)
    {
        m_UserInfo = new UserInfo()
        {
            EndAccountID = -998,
            ApiHost = "default",
            FirstName = username,
            LastName = string.Empty,
            Locale = "en",
            SocialImageUrl = string.Empty,
            Token = Utilities.Md5Sum(uuid + System.DateTime.UtcNow.ToLongDateString())
        };

        string lang = m_UserInfo.Lang.ToString();
        Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref m_UserInfo.ApiHost, ref m_UserInfo.EndAccountID, ref m_UserInfo.Token, ref lang);

        QuavaVoAPIModels.CreateAccountRequest createAccount = new QuavaVoAPIModels.CreateAccountRequest();
        createAccount.GetRecord = false;
        createAccount.PlatformUserID = uuid;
        createAccount.Handle = m_UserInfo.FirstName;
        createAccount.UserToken = m_UserInfo.Token;
        createAccount.ImageUrl = m_UserInfo.SocialImageUrl;

        QuavaVoAPIModels.ResponseDelegate onCreateAccount = new QuavaVoAPIModels.ResponseDelegate(CreateAccountResponse);
        Messenger<QuavaVoAPIModels.CreateAccountRequest, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:CreateAccount", ref createAccount, ref onCreateAccount);
    }

    /// <summary>
    /// Completion callback for every CreateAccount request. Each failure broadcasts
    /// EndAPI:CreateAccountError; success records the account ID and announces the updated
    /// identity.
    /// </summary>
    private void CreateAccountResponse(object responseGeneric)
    {
        string error = string.Empty;

        // A null or wrongly typed response reports an empty error string.
        if (responseGeneric == null)
        {
            Debug.LogWarning("CreateAccountResponse has null parameter!");
            Messenger<string>.BroadcastToAllListeners("EndAPI:CreateAccountError", ref error);
        }
        else
        {
            QuavaVoAPIModels.AccountCreateResponse response = responseGeneric as QuavaVoAPIModels.AccountCreateResponse;
            if (response == null)
            {
                Debug.LogWarning("CreateAccountResponse isn't of type AccountCreateResponse");
                Messenger<string>.BroadcastToAllListeners("EndAPI:CreateAccountError", ref error);
            }
            else
            {
                if (!response.success)
                {
                    // The error text joins both fields, for example "code: description".
                    error = response.error.ToString() + ": " + response.error_description.ToString();
                    Debug.LogWarning("Failed To Create Account: " + error);
                    Messenger<string>.BroadcastToAllListeners("EndAPI:CreateAccountError", ref error);
                }
                else
                {
                    try
                    {
                        // The server's ID replaces the provisional -998 in both m_UserInfo and the
                        // metrics node.
                        m_UserInfo.EndAccountID = response.EndAccountID;
                        Debug.Log("Getting User Info From API: " + m_UserInfo.EndAccountID);

                        m_LocalClientMetrics.Metrics.EndAccountID = m_UserInfo.EndAccountID;
                        string lang = m_UserInfo.Lang.ToString();

                        // Unlocks are not shown here. OnEnteredMenu broadcasts them once the menu
                        // is entered.
                        if (response.Transaction != null && response.Transaction.Unlocks.Count > 0)
                            m_LoginUnlocks = response.Transaction.Unlocked;

                        // The second SetExternalInfo carries the real account ID.
                        Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref m_UserInfo.ApiHost, ref m_UserInfo.EndAccountID, ref m_UserInfo.Token, ref lang);
                    }
                    catch (Exception ex)
                    {
                        // An exception after the ID was stored still reports an error, although
                        // m_UserInfo may already hold the new ID.
                        error = ex.Message;
                        Debug.Log("CreateAccountResponseException: " + error);
                        Messenger<string>.BroadcastToAllListeners("EndAPI:CreateAccountError", ref error);
                    }
                }
            }
        }
    }

    /// <summary>
    /// JSON text is URL-escaped before it is passed as a single argument to a page function.
    /// </summary>
    private static string SerializeForJavascript(object obj)
    {
        return WWW.EscapeURL(JsonWrapper.Serialize(obj));
    }

    /// <summary>
    /// Web player only.
    /// </summary>
    public static void ShowVideo()
    {
        if (Application.isWebPlayer)
            Application.ExternalCall("WbOffers.showVideo");
    }

    /// <summary>
    /// Replaces m_UserInfo with user info JSON and applies its platform override. Then it announces
    /// the identity to the API.
    /// </summary>
    private void SetUserInfo(string info)
    {
        try
        {
            // If deserialization throws, m_UserInfo is unchanged. A failure after this line leaves
            // the new object in place.
            m_UserInfo = JsonWrapper.Deserialize<UserInfo>(info);
            Debug.Log("Getting User Info From JavaScript: " + m_UserInfo.EndAccountID + ", " + m_UserInfo.SessionID);

            m_LocalClientMetrics.Metrics.EndAccountID = m_UserInfo.EndAccountID;
            string lang = m_UserInfo.Lang.ToString();

            // The platform named in the JSON overrides the detected one for later GetPlatform
            // checks.
            PlatformExtraInfo.SetPlatformOverride(m_UserInfo.Platform, true);

            Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref m_UserInfo.ApiHost, ref m_UserInfo.EndAccountID, ref m_UserInfo.Token, ref lang);
        }
        catch (Exception ex)
        {
            Debug.Log("SetUserInfoException: " + ex.Message);
        }
    }

    /// <summary>
    /// Only raises the flag; LateUpdate does the capture.
    /// </summary>
    private void GetScreenshot()
    {
        m_ScreenshotRequested = true;
    }

    /// <summary>
    /// Renders the main camera into an offscreen texture no larger than 400 by 400 and keeps the
    /// aspect ratio. In the web player the PNG goes to the page as base64.
    /// </summary>
    private void TakeScreenshot()
    {
        // base the screenshot scale based on window resolution
        Rect shotSize = new Rect(0, 0, Screen.width, Screen.height);

        // make sure we don't exceed article size either for width or height but keep base aspect ratio
        float scale = Math.Min(400f / shotSize.width, 400f / shotSize.height);

        // For a 1280x720 screen the scale is min(0.3125, 0.556) = 0.3125, giving a 400x225 shot.
        shotSize.width = (int)(shotSize.width * scale);
        shotSize.height = (int)(shotSize.height * scale);

        // The render texture has a 24-bit depth buffer. The readback texture is RGB24 without
        // mipmaps and matches it in size.
        m_RenderTexture = new UnityEngine.RenderTexture((int)shotSize.width, (int)shotSize.height, 24);
        m_Screenshot = new UnityEngine.Texture2D((int)shotSize.width, (int)shotSize.height, TextureFormat.RGB24, false);

        // Redirecting the camera and rendering it once leaves the frame in the render texture.
        UnityEngine.Camera.main.targetTexture = m_RenderTexture;
        UnityEngine.Camera.main.Render();

        // ReadPixels copies from the active render texture, so it must be made active first.
        UnityEngine.RenderTexture.active = m_RenderTexture;
        m_Screenshot.ReadPixels(new Rect(0, 0, shotSize.width, shotSize.height), 0, 0);

        // Both are reset so the main camera draws to the screen again.
        Camera.main.targetTexture = null;
        RenderTexture.active = null;

        UnityEngine.Object.Destroy(m_RenderTexture);

        // Outside the web player the capture is discarded.
        if (Application.isWebPlayer)
        {
            string b64value = System.Convert.ToBase64String(m_Screenshot.EncodeToPNG());
            Application.ExternalCall("WbCanvas.screenshotHandler", b64value);
        }

        UnityEngine.Object.Destroy(m_Screenshot);

        // Cleared last, so a call that throws earlier leaves the flag set and LateUpdate tries
        // again next frame.
        m_ScreenshotRequested = false;
    }

    /// <summary>
    /// Parses the menu name case-insensitively, so "MAIN" and "main" parse alike. Unknown names are
    /// ignored without a broadcast.
    /// </summary>
    private void DisplayMenu(string menuStr)
    {
        try
        {
            MainMenuManager.Menu menu = (MainMenuManager.Menu)System.Enum.Parse(typeof(MainMenuManager.Menu), menuStr, true);
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Defers the refresh by 1.5 seconds.
    /// </summary>
    private void RefreshUser()
    {
        // delay it a bit to give the javascript roundtrip a chance to start...
        Debug.Log("Got RefreshUser request from Javascript");
        // Invoke finds the method by its string name, so DelayedRefresh must keep this name.
        Invoke("DelayedRefresh", 1.5f);
    }

    /// <summary>
    /// Refreshes the local account from the API, then tells other listeners that a refresh was
    /// requested.
    /// </summary>
    private void DelayedRefresh()
    {
        Messenger.BroadcastToAllListeners("EndAPI:RefreshLocalAccount");
        Messenger.BroadcastToAllListeners("JavascriptRequestedRefresh");
    }

    /// <summary>
    /// A purchase result JSON with a non-empty "receipt" is sent for verification. Without one, the
    /// account is refreshed and the purchase is logged when "id" parses.
    /// </summary>
    private void PurchaseComplete(string data)
    {
        Dictionary<string, string> purchase = JsonWrapper.Deserialize<Dictionary<string, string>>(data);
        if (purchase.ContainsKey("receipt") && !string.IsNullOrEmpty(purchase["receipt"]))
        {
            int id = 0;
            string receipt = purchase["receipt"];
            // The option ID passed for verification is always 0 here; only the receipt carries the
            // purchase.
            Messenger<int, string>.BroadcastToAllListeners("EndAPI:VerifyPurchase", ref id, ref receipt);
        }
        else
        {
            // This takes the same 1.5 second delay as RefreshUser before the account reloads.
            RefreshUser();

            int optionId = 0;
            if (purchase.ContainsKey("id") && int.TryParse(purchase["id"], out optionId))
            {
                MetricsAPI.LogIapPurchase(optionId);
            }
        }
    }

    /// <summary>
    /// Parses a comma list of name or name:count items into counts and shows them. "gold:5,sword"
    /// gives gold=5 and sword=1.
    /// </summary>
    public void ItemUnlocked(string data)
    {
        if (string.IsNullOrEmpty(data))
            return;

        Dictionary<string, int> unlocked = new Dictionary<string, int>();

        string[] items = data.Split(',');
        foreach (string item in items)
        {
            string[] bits = item.Split(':');
            int count = 1;

            // count starts at 1 for a bare name. A present but non-numeric count is set to 0 by
            // TryParse.
            if (bits.Length > 1)
                int.TryParse(bits[1], out count);

            unlocked.Add(bits[0], count);
        }

        Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref unlocked);
    }

    /// <summary>
    /// These four handlers turn host notifications into game-wide broadcasts without arguments.
    /// </summary>
    private void HtmlDialogOpened()
    {
        Messenger.BroadcastToAllListeners(MsgKeys.HtmlDialogOpened);
    }

    private void HtmlDialogClosed()
    {
        Messenger.BroadcastToAllListeners(MsgKeys.HtmlDialogClosed);
    }

    private void OnBrowserBeforeClose()
    {
        Messenger.BroadcastToAllListeners(MsgKeys.BrowserBeforeClose);
    }

    private void OnBrowserClose()
    {
        Messenger.BroadcastToAllListeners(MsgKeys.BrowserClose);
    }

    /// <summary>
    /// Turns a comma list such as "12,34" into the IDs [12, 34]. Any entry that is not a number
    /// aborts the whole list, which is logged and not broadcast.
    /// </summary>
    private void RequestFriendStatus(string friendList)
    {
        try
        {
            long[] friendIds = Array.ConvertAll<string, long>(friendList.Split(','), Convert.ToInt64);
            if (friendIds.Length > 0)
                Messenger<long[]>.BroadcastToAllListeners(MsgKeys.RequestFriendStatus, ref friendIds);
        }
        catch (Exception ex)
        {
            Debug.Log("RequestFriendStatus Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Deserializes friend records from JSON and broadcasts them.
    /// </summary>
    private void SetFriends(string friendList)
    {
        QuavaVoAPIModels.FriendRecord[] friends = JsonWrapper.Deserialize<QuavaVoAPIModels.FriendRecord[]>(friendList);
        Messenger<QuavaVoAPIModels.FriendRecord[]>.BroadcastToAllListeners("SetFriendList", ref friends);
    }

    /// <summary>
    /// Starts fetching the inbox and announces the open straight away. The inbox itself arrives
    /// later through a MsgKeys.SocialInbox broadcast.
    /// </summary>
    private void OpenInbox()
    {
        GetSocialInbox();

        Messenger.BroadcastToAllListeners(MsgKeys.OpenInbox);
    }

    /// <summary>
    /// JSON that fails to parse still broadcasts an empty inbox, so listeners waiting for one get
    /// an answer.
    /// </summary>
    private void GetSocialInboxResponse(string data)
    {
        SocialInbox inbox = new SocialInbox();
        try
        {
            inbox = JsonWrapper.Deserialize<SocialInbox>(data);
        }
        catch
        {
        }

        Messenger<SocialInbox>.BroadcastToAllListeners(MsgKeys.SocialInbox, ref inbox);
    }

    /// <summary>
    /// Stores the flag that VideosAvailable reports.
    /// </summary>
    private void SetVideosAvailable(bool available)
    {
        m_VideosAvailable = available;
    }

    /// <summary>
    /// Resolves the multiplayer server address in order: the ServerIP from m_UserInfo, then the
    /// game record from the API, then the debug local override, which replaces either.
    /// </summary>
    public static string GetServerIP()
    {
        string ip = null;
        if(m_UserInfo != null)
            ip = m_UserInfo.ServerIP;

        if (string.IsNullOrEmpty(ip))
        {
            QuavaVoAPIModels.GameRecord game = null;
            Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("EndAPI:GetGameInfo", ref game);

            if (game != null)
                ip = game.PlatformSettings.MPServerIP;
        }

        // Instance is read here, so the debug check needs the singleton to exist.
        if (Instance.m_DEBUG_ConnectToLocalServer)
            ip = string.IsNullOrEmpty(Instance.m_LocalServerIP) ? "127.0.0.1" : Instance.m_LocalServerIP;

        return ip;
    }

    /// <summary>
    /// False until SetVideosAvailable reports otherwise.
    /// </summary>
    public static bool VideosAvailable()
    {
        return m_VideosAvailable;
    }

    /// <summary>
    /// Builds a SocialRequest from option optionID in the given locale, with tags substituted into
    /// the title and message. It returns null when the option is not found.
    /// </summary>
    public static SocialRequest GetSocialRequest(int optionID, Hashtable tags = null, QuavaVo.Localization.Locale locale = QuavaVo.Localization.Locale.xx)
    {
        QuavaVoAPIModels.Option option = null;

        if (QuavaVoAPIUtilities.GetOption(optionID, out option, locale))
        {
            SocialRequest req = new SocialRequest();
            req.OptionID = option.OptionID;
            // The request type comes from the option's "type" extra, which must name a member of
            // SocialRequestType or Enum.Parse throws.
            req.type = (Constants.SocialRequestType)Enum.Parse(typeof(Constants.SocialRequestType), option.GetExtra("type"));
            // The prompt is the option name with tag parsing but no tag values.
            req.prompt = QuavaVoAPIUtilities.ParseSocialTags(option.Name, (Hashtable)null);
            req.image = option.ImageUrl;

            Dictionary<string, string> repl;
            // repl is overwritten by the message parse below, so each replacement string is
            // serialized right after its own parse.
            req.title = QuavaVoAPIUtilities.ParseSocialTags(option.LongName, out repl, tags);
            req.titleReplacements = JsonWrapper.Serialize<Dictionary<string, string>>(repl);

            req.message = QuavaVoAPIUtilities.ParseSocialTags(option.Description, out repl, tags);
            req.messageReplacements = JsonWrapper.Serialize<Dictionary<string, string>>(repl);

            // "id" is added first. The "type" extra is skipped because it is already held in
            // req.type.
            req.data.Add("id", option.OptionID);

            if (option.Extras != null)
            {
                foreach (KeyValuePair<string, string> extra in option.Extras)
                {
                    if (extra.Key == "type")
                        continue;

                    req.data.Add(extra.Key, extra.Value);
                }
            }

            return req;
        }

        return null;
    }

    /// <summary>
    /// Builds a feed post for optionID. It returns null when posting that option is not allowed or
    /// the option is not found.
    /// </summary>
    public static SocialStreamPost GetSocialStreamPost(int optionID, Hashtable tags = null, QuavaVo.Localization.Locale locale = QuavaVo.Localization.Locale.xx)
    {
        QuavaVoAPIModels.Option option = null;

        // The permission check runs first, so a disallowed option is never looked up.
        if (QuavaVoAPIUtilities.GetCanPostStream(-1, optionID) && QuavaVoAPIUtilities.GetOption(optionID, out option, locale))
        {
            SocialStreamPost post = new SocialStreamPost();
            post.title = QuavaVoAPIUtilities.ParseSocialTags(option.Name, tags);
            post.message = QuavaVoAPIUtilities.ParseSocialTags(option.Description, tags);
            post.action = QuavaVoAPIUtilities.ParseSocialTags(option.LongName, tags);
            
            // The VK and OK platforms take their image from platform-specific extras; others use
            // the option's image URL.
            if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.VK)
                post.image = option.GetExtra("vkPic");
            else if(PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.OK)
                post.image = option.GetExtra("okPic");
            else
                post.image = option.ImageUrl;

            // A new GUID per call gives every post its own streamID, even for the same option.
            post.data.Add("streamID", System.Guid.NewGuid().ToString());
            post.data.Add("id", option.OptionID);

            return post;
        }

        return null;
    }
}
