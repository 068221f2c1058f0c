// Start program: the server roles' scenes — the lobby server, and the game server's start scene (it logs in to the lobby, then loads the zone the lobby asks for, whose NetworkObject hosts the match).
using UnityEngine;
using static SceneKit;

public static class ServerScenes
{
    public const string Lobby = "Lobby", Server = "Server";

    public static void Register(BootScenes.Options o)
    {
        Scene(Lobby, () =>
        {
            var api = Common(o);
            LobbyScenes.Lobby(BootScenes.LobbyPeer<NetworkLobby_Lobby>(l => { l.m_QuavaVoAPI = api; l.m_ForgeDefinition = ForgeScenes.Definition(l.gameObject); }));
        });
        Scene(Server, () =>
        {
            Common(o);
            Add<ServerSelectZone>("ServerSelectZone");
            ZoneScenes.Ships();
            BootScenes.LobbyPeer<NetworkLobby_Server>(l => l.m_AutoConnect = true);   // no match is hosted until the zone loads, so it joins the lobby at once
            var cam = Obj("ServerCamera");
            Add<Camera>(cam);
            Add<ServerStartup>(cam);
        });
    }

    // What every server holds: platform info, localization and the web API client as the server agent (its host comes from the server's config).
    static QuavaVoAPI Common(BootScenes.Options o)
    {
        // A desktop server build (not a phone's: its forge timers are the desktop ones).
        Add<PlatformExtraInfo>("PlatformExtraInfo", p => p.m_PlatformOverride = PlatformExtraInfo.Platform.STANDALONE_WIN);
        Add<LocalizationManager>("LocalizationManager");
        LobbyScenes.Server();
        return BootScenes.Api(o, a => { a.m_Agent = QuavaVoAPI.Agent.Server; a.m_WaitForExternalSettings = true; });
    }
}
