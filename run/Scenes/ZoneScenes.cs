// Start program: the zones a match is played in (the game mode and the match's managers) and the in-match HUD scene they add.
using UnityEngine;
using static SceneKit;

public static class ZoneScenes
{
    public const string Hud = "UI - InGame";

    public static void Register()
    {
        Scene("Zone-MOBA", () => Match<GameModeDOTA>(false));
        Scene("Zone-Tutorial", () => Match<GameModeDOTA>(true));
        Scene("Zone-MOBA-3v3_Tutorial", () => Match<GameModeDOTA>(true));
        Scene("Zone-Forge", Forge);
        Scene("Zone-Forge - Mobile", Forge);
        Scene(Hud, () => Add<UIInGame>("UIInGame"));
    }

    // A zone: its game mode, the online (NetworkObject) and offline (OfflineNetworkObject) match drivers, the POI manager and the HUD loader.
    static void Match<T>(bool tutorial) where T : GameMode
    {
        Add<T>("GameMode");
        var net = Obj("NetworkObject");
        Add<uLink.NetworkView>(net);
        Add<NetworkObject>(net);
        Add<OfflineNetworkObject>("OfflineNetworkObject");
        Add<POIManager>("POIManager");
        Add<UIInGameLoader>("UIInGameLoader", l => l.m_UIInGameScene = l.m_UIInGameMobileScene = Hud);
        if (tutorial) Add<TutorialManager>("TutorialManager");
    }

    static void Forge()
    {
        Add<ForgeManager>("ForgeManager");
        BootScenes.LobbyPeer<NetworkLobby_Client>(l => { l.m_currentState = NetworkLobbyBase.PlayerState.InForge; l.m_AutoConnect = true; });
    }
}
