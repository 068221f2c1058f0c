// Start program: the zones a match is played in (game mode, match drivers, the two bases with their spawn grids, player and bot spawners), the in-match HUD scene, and the ship registry with its placeholder prefabs.
using UnityEngine;
using static SceneKit;

public static class ZoneScenes
{
    public const string Hud = "UI - InGame";

    public static void Register()
    {
        Scene("Zone-MOBA", () => Match<GameModeDOTA>(false));
        Scene("Zone-MOBA-3v3", () => Match<GameModeDOTA>(false));
        Scene("Zone-Tutorial", () => Match<GameModeDOTA>(true));
        Scene("Zone-MOBA-3v3_Tutorial", () => Match<GameModeDOTA>(true));
        Scene("Zone-Forge", Forge);
        Scene("Zone-Forge - Mobile", Forge);
        HudScenes.Register();
    }

    /// <summary>The bot presets (ship and weapon indices of the ship registry), for the lobby's bot fill and the zone's bot spawners.</summary>
    public static AIPlayerDefinitions Bots(GameObject go) => Add<AIPlayerDefinitions>(go, d => d.m_Definitions = new[]
    {
        new AIPlayerDefinitions.Def { ShipType = 0, WeaponType = 0 }, new AIPlayerDefinitions.Def { ShipType = 1, WeaponType = 0 },
    });

    /// <summary>The persistent ship registry: a placeholder prefab per ship, weapon and avatar option of the catalogue (backend options 1, 3, 1301-1303, 1102-1103 ships;
    /// 2, 1310-1313 weapons; 1300 avatar).</summary>
    public static PlayerShipList Ships() => Add<PlayerShipList>("PlayerShipList", l =>
    {
        l.m_ShipPrefabs = ShipPrefabs;
        l.m_WeaponPrefabs = new[] { Prefab("Weapon2", 2), Prefab("Weapon1310", 1310), Prefab("Weapon1311", 1311), Prefab("Weapon1312", 1312), Prefab("Weapon1313", 1313) };
        l.m_AvatarPrefabs = new[] { Prefab("Avatar1300", 1300) };
    });

    static GameObject[] s_Ships;
    static GameObject[] ShipPrefabs => s_Ships != null && s_Ships[0] != null ? s_Ships : s_Ships = new[] { Ship("Dragon1", 1), Ship("Dragon3", 3), Ship("Dragon1301", 1301), Ship("Dragon1302", 1302), Ship("Dragon1303", 1303), Ship("Dragon1102", 1102), Ship("Dragon1103", 1103) };   // made again after a world reset

    // A prefab also registered under Resources by its name (uLink instantiates a server's spawns by prefab name).
    static GameObject Prefab(string name, int optionId, System.Action<GameObject> build = null)
    {
        GameObject prefab = PlayerLoop.MakePrefab(name, go =>
        {
            Add<SkinList>(go, s => s.m_ShipOptionID = optionId);
            build?.Invoke(go);
        });
        Resources.Add(name, prefab);
        return prefab;
    }

    // A ship: body and collider, flight, health, the spawn/stats parts the spawners call, the local player's control, and its replication (the login data it is instantiated with).
    static GameObject Ship(string name, int optionId) => Prefab(name, optionId, go =>
    {
        Add<Rigidbody>(go, r => r.drag = 2f);
        Add<SphereCollider>(go, c => c.radius = 10f);
        Add<Ship>(go, s => s.botsCanSelect = true);
        Add<Spawnable>(go);
        Add<Stats>(go);
        Add<EnergyPool>(go);
        Add<Thruster>(go, t => t.m_MaxNormalSpeed = 80f);
        Add<Player>(go);
        HudScenes.Ship(go);
        Add<uLink.NetworkView>(go);
        Add<NetworkHints>(go, h => { h.useInitialPlayerData = true; h.useInitialSpawnableData = false; });
        ObjectiveScenes.Ship(go);
    });

    // A zone: its game mode, the online match driver (NetworkObject, with the prefabs it spawns), the main camera, the POI manager, the HUD loader,
    // and per team a base (its area the spawn grid and, but in the basic tutorials, the bot spawner's) whose bots head for the other base; the local player's spawner.
    public static void Match<T>(bool tutorial) where T : GameMode
    {
        // Woken first: it sets a tutorial's offline mode (the start loads a tutorial straight, with no lobby) before the match driver reads it.
        var listener = Obj("OfflineListener");
        var mode = Add<T>("GameMode");
        var net = Obj("NetworkObject");
        Add<uLink.NetworkView>(net, v => v.viewID = new uLink.NetworkViewID(1));   // a scene view's fixed id, the same in server and client
        Add<NetworkObject>(net, n => { n.m_GameMode = mode; n.m_PrefabList = ShipPrefabs; });
        HudScenes.Camera(Add<Camera>("Main Camera", c => { c.tag = "MainCamera"; c.transform.position = new Vector3(0f, 0f, -50f); }));
        Add<POIManager>("POIManager");
        SocialScenes.Zone();
        Add<PerformanceManager>("PerformanceManager");
        Add<UIInGameLoader>("UIInGameLoader", l => l.m_UIInGameScene = l.m_UIInGameMobileScene = Hud);
        if (tutorial) TutorialScenes.Steps();
        ObjectiveScenes.Zone(mode);
        var bases = new[] { Obj("Base0"), Obj("Base1") };
        for (int team = 0; team < 2; team++)
        {
            int t = team;
            bases[t].transform.position = new Vector3(t == 0 ? -400f : 400f, 0f, 0f);
            Add<BoxCollider>(bases[t], c => { c.isTrigger = true; c.size = new Vector3(100f, 100f, 10f); });
            Add<ZoneGrid>(bases[t], g => g.m_Team = t);
            if (!tutorial) Add<AIPlayerSpawner>(bases[t], s =>
            {
                s.m_Team = t;
                s.m_PlayerSpawns = System.Array.ConvertAll(new int[5], i => new AIPlayerSpawner.SSpawnable());
                s.m_SpawnTimeInterval = 1f;
                s.m_PlayerDefinitionsPrefab = Bots(bases[t]);
                s.m_Targets = new[] { bases[1 - t].transform };
            });
            ObjectiveScenes.Base(bases[t], t);
        }
        // The offline match driver and the local player's spawner play only offline (online the match server spawns every ship): the offline listener turns them on.
        var offline = new[] { Obj("OfflineNetworkObject", listener), Obj("PlayerSpawner", listener) };
        Add<OfflineNetworkObject>(offline[0], n => { if (tutorial) n.m_RegisterOfflineMatch = OfflineNetworkObject.RegisterOffline.ONLY_TUTORIAL_FIRST_TIME; });   // a first tutorial is a match with rewards
        Add<LivesSpawner>(offline[1], s => s.m_MaxNumberAlive = 1);
        foreach (GameObject go in offline) go.SetActive(false);
        Add<OfflineListener>(listener, l => { l.m_ForceOfflineMode = tutorial; l.m_EnableIfOffline = System.Array.ConvertAll(offline, go => new OfflineListener.ToggleObject { Obj = go }); });
    }

    static void Forge()
    {
        Add<ForgeManager>("ForgeManager", f => f.m_ForgeDefinition = ForgeScenes.Definition(f.gameObject));
        BootScenes.LobbyPeer<NetworkLobby_Client>(l => { l.m_currentState = NetworkLobbyBase.PlayerState.InForge; l.m_AutoConnect = true; });
    }
}
