// Start program: the client's scenes — "Zone-Startup" (the persistent boot singletons) and "UI - Main Menu" (menu with its panels, lobby client, menu mode).
using UnityEngine;
using static SceneKit;

public static class BootScenes
{
    /// <summary>Where the game's web API is (the backend stand-in by default) and the boot choices the launch gives.</summary>
    public class Options
    {
        public string ApiUrl;              // null: the SYLELIX_LOCAL environment's address
        public string Secret;              // the backend's --secret: requests are signed with it and the sensitive ones encrypted
        public bool CheckTutorial = true;
    }

    public static void Register(Options o)
    {
        Scene("Zone-Startup", () => Startup(o));
        Scene("UI - Main Menu", Menu);
        Scene("UI - Main Menu - NEW", Menu);
    }

    static void Startup(Options o)
    {
        Add<GlobalSettings>("GlobalSettings");
        // A desktop build: the player signs in through Steam (the launcher's user), as the Steam path of the login code expects.
        Add<PlatformExtraInfo>("PlatformExtraInfo", p => p.m_PlatformOverride = PlatformExtraInfo.Platform.STEAM);
        Add<LocalizationManager>("LocalizationManager");
        Add<AudioAssetManager>("AudioAssetManager");
        Add<JavaScriptCommunicator>("JavaScriptCommunicator");
        HudScenes.Boot();
        Api(o, api =>
        {
            // The account is made by the sign-in after preload, so the start-up user is the pending one.
            api.m_TestEndAccountIDs = new[] { (int)QuavaVoAPI.PendingAccountID };
            api.m_OptionsLoading = QuavaVoAPI.LoadStyle.LAZYLOAD;
            api.m_UserLoading = QuavaVoAPI.LoadStyle.LAZYLOAD;
        });
        Add<MakeSingleton>(Add<SceneLoadHelper>("SceneLoadHelper").gameObject);   // kept across loads: a match after the first (or a rejoin) is loaded from the menu
        ZoneScenes.Ships();
        Add<GameModeStartup>("GameMode");
        Add<QuavaVoStartup>("Startup", s =>
        {
            s.m_ScenesToPreload = new[] { "UI - Main Menu" };
            s.m_CheckTutorial = o.CheckTutorial;
            s.m_loadingPanel = Add<UIPanel>(Obj("PanelInitialLoading", s.gameObject), p => p.deactivateAllOnDismiss = true);
            s.m_loadingPanel.gameObject.SetActive(false);
            LoadingScenes.Boot(s);
        });
        ControlScenes.Bindings();
        BoxScenes.SceneBox("MessageBox_Login");   // the sign-in's error box (no Steam user)
    }

    /// <summary>The web API client every role holds, pointed at the API address by its environment setting.</summary>
    public static QuavaVoAPI Api(Options o, System.Action<QuavaVoAPI> set) => Add<QuavaVoAPI>("QuavaVoAPI", api =>
    {
        api.m_Environment = QuavaVoAPI.Environment.SYLELIX_LOCAL;
        if (o.ApiUrl != null) api.m_ApiUrls[QuavaVoAPI.Environment.SYLELIX_LOCAL] = o.ApiUrl;
        if (o.Secret != null) { api.m_SecretKey = o.Secret; api.m_RequestEncryption = QuavaVoAPI.RequestEncryption.SENSITIVE_REQUESTS; }
        api.m_GameInfoLoading = api.m_OptionsLoading = QuavaVoAPI.LoadStyle.PRELOAD;
        api.m_SaveUserOptionsRemotely = true;
        set(api);
    });

    /// <summary>A lobby peer (client, lobby or game server side) with its uLink P2P link and the lobby settings' defaults.</summary>
    public static T LobbyPeer<T>(System.Action<T> set = null) where T : NetworkLobbyBase
    {
        var go = Obj(typeof(T).Name);
        var settings = Add<NetworkLobbySettings>(go);
        Add<uLinkNetworkP2P>(go);
        return Add<T>(go, l => { l.m_Settings = settings; set?.Invoke(l); });
    }

    static void Menu()
    {
        Add<OfflineManager>("OfflineManager");   // its Start puts the game back online (a tutorial or offline match left it offline)
        var ui = Obj("MainMenu");
        var panels = Add<UIPanelManager>(ui);
        var menu = Add<MainMenuManager>(ui, m => m.m_PanelManagerMainMenu = panels);
        menu.m_PlayerNameField = Add<SpriteText>(Obj("PlayerName", ui));
        MenuPanels.Build(menu, ui);
        LobbyScenes.Menus(menu, ui);
        HudScenes.Fanfare(ui);
        Add<GameModeMainMenu>("GameMode");
        LobbyPeer<NetworkLobby_Client>(l => { l.m_AutoConnect = true; l.m_AIDefinitions = ZoneScenes.RoomBots(l.gameObject); });
    }
}
