// Start program: the zones a match is played in (game mode with its visibility trigger, match drivers, the local ship's input, the two bases with their spawn grids, bot spawners and creep lanes, the player's spawner), the in-match HUD scene, and the ship registry (its prefabs in ShipPrefabs.cs).
using UnityEngine;
using static SceneKit;

public static class ZoneScenes
{
    public const string Hud = "UI - InGame";

    public static void Register()
    {
        Scene("Zone-MOBA", () => Match<GameModeDOTA>(false, mapID: 1321, players: 10));
        Scene("Zone-MOBA-3v3", () => Match<GameModeDOTA>(false, mapID: 1320, players: 6));
        Scene("Zone-Tutorial", () => Match<GameModeDOTA>(true));
        Scene("Zone-MOBA-3v3_Tutorial", () => Match<GameModeDOTA>(true));
        Scene("Zone-Forge", Forge);
        Scene("Zone-Forge - Mobile", Forge);
        HudScenes.Register();
    }

    /// <summary>The bot presets (ship and weapon indices of the ship registry), for the zone's bot spawners.</summary>
    public static AIPlayerDefinitions Bots(GameObject go) => Add<AIPlayerDefinitions>(go, d => d.m_Definitions = new[]
    {
        new AIPlayerDefinitions.Def { ShipType = 0, WeaponType = 0 }, new AIPlayerDefinitions.Def { ShipType = 1, WeaponType = 0 },
    });

    /// <summary>The room fill's bot presets (the lobby server's, and offline the menu's lobby client's): every ship with every weapon,
    /// since a team takes no ship or weapon twice, so a team of players with distinct picks is always filled.</summary>
    public static AIPlayerDefinitions RoomBots(GameObject go) => Add<AIPlayerDefinitions>(go, d =>
    {
        int weapons = WeaponPrefabs.Length;
        d.m_Definitions = System.Array.ConvertAll(new int[ShipPrefabList.Length * weapons], i => new AIPlayerDefinitions.Def());
        for (int i = 0; i < d.m_Definitions.Length; i++) { d.m_Definitions[i].ShipType = i / weapons; d.m_Definitions[i].WeaponType = i % weapons; }
    });

    /// <summary>The persistent ship registry: a placeholder prefab per ship, weapon and avatar option of the catalogue (backend options 1, 3, 1301-1303, 1102-1103 ships;
    /// 6, 1310-1313 weapons; 1300 and 1107 avatars).</summary>
    public static PlayerShipList Ships() => Add<PlayerShipList>("PlayerShipList", l =>
    {
        l.m_ShipPrefabs = ShipPrefabList;
        l.m_WeaponPrefabs = WeaponPrefabs;
        l.m_AvatarPrefabs = System.Array.ConvertAll(new[] { 1300, 1107 }, id => ShipPrefabs.Prefab("Avatar" + id, id));
    });

    static GameObject[] s_Ships, s_Weapons;   // made once: prefabs outlive a world reset (the reset forgets the scene's objects only)
    static GameObject[] WeaponPrefabs => s_Weapons != null && s_Weapons[0] != null ? s_Weapons
        : s_Weapons = System.Array.ConvertAll(new[] { 6, 1310, 1311, 1312, 1313 }, id => ShipPrefabs.Weapon("Weapon" + id, id));
    static GameObject[] ShipPrefabList => s_Ships != null && s_Ships[0] != null ? s_Ships
        : s_Ships = System.Array.ConvertAll(new[] { 1, 3, 1301, 1302, 1303, 1102, 1103 }, id => ShipPrefabs.Ship("Dragon" + id, id, WeaponPrefabs[0]));

    // A zone: its game mode, the online match driver (NetworkObject, with the prefabs it spawns), the main camera, the POI manager, the HUD loader,
    // and per team a base (its area the spawn grid and, but in the basic tutorials, the bot spawner's) whose bots head for the other base; the local player's spawner.
    // A tutorial zone holds its steps (the basic tutorial's unless others are given). A catalogue zone's game mode has its zone's option id and the
    // players its match holds (both teams; more than one makes an online client's match a multiplayer one); the tutorial's and the stages' zones, played offline, have neither.
    public static GameObject[] Match<T>(bool tutorial, System.Action steps = null, int mapID = -1, int players = 1) where T : GameMode
    {
        // Woken first: it sets a tutorial's offline mode (the start loads a tutorial straight, with no lobby) before the match driver reads it.
        var listener = Obj("OfflineListener");
        var mode = Add<T>("GameMode", m => { m.m_VisibilityTrigger = ShipPrefabs.VisibilityTrigger(); m.m_MapID = mapID; m.m_MaximumPlayers = players; });
        var net = Obj("NetworkObject");
        Add<uLink.NetworkView>(net, v => v.viewID = new uLink.NetworkViewID(1));   // a scene view's fixed id, the same in server and client
        Add<NetworkObject>(net, n => { n.m_GameMode = mode; n.m_PrefabList = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(ShipPrefabList, ShipPrefabs.Creep().gameObject)); });   // the ships and the lanes' creeps the game server spawns
        Add<ChatManager>(net);   // the match's chat and kill feed, relayed by the server through the NetworkObject's view
        HudScenes.Camera(Add<Camera>("Main Camera", c => { c.tag = "MainCamera"; c.transform.position = new Vector3(0f, 0f, -50f); }));
        Add<POIManager>("POIManager");
        SocialScenes.Zone();
        ShipPrefabs.Perks();
        Add<PerformanceManager>("PerformanceManager");
        Add<TechManager>("TechManager");   // the rune catalogue: a spawned ship's socketed runes are looked up by option (TechLoadout.GetTech), on the game server too
        Add<InputHandlerManager>("InputHandlerManager", m => m.m_InputHandlerPrefabToAttach = InputHandler());
        Add<UIInGameLoader>("UIInGameLoader", l => l.m_UIInGameScene = l.m_UIInGameMobileScene = Hud);
        if (tutorial) (steps ?? TutorialScenes.Steps)();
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
                s.m_SafetyZones = new[] { bases[t].transform };
            });
            if (!tutorial) Creeps(bases[t], t, bases[1 - t].transform);
            ObjectiveScenes.Base(bases[t], t);
        }
        // The offline match driver and the local player's spawner play only offline (online the match server spawns every ship): the offline listener turns them on.
        var offline = new[] { Obj("OfflineNetworkObject", listener), Obj("PlayerSpawner", listener) };
        Add<OfflineNetworkObject>(offline[0], n => { if (tutorial) n.m_RegisterOfflineMatch = OfflineNetworkObject.RegisterOffline.ONLY_TUTORIAL_FIRST_TIME; });   // a first tutorial is a match with rewards
        Add<ChatManager>(offline[0]);   // offline, the kill feed's lines stay local
        Add<LivesSpawner>(offline[1], s => { s.m_MaxNumberAlive = 1; s.m_PreRandomPosition = true; if (tutorial) s.m_TutorialTeam = 0; });   // a tutorial's or stage's player is team 0
        foreach (GameObject go in offline) go.SetActive(false);
        Add<OfflineListener>(listener, l => { l.m_ForceOfflineMode = tutorial; l.m_EnableIfOffline = System.Array.ConvertAll(offline, go => new OfflineListener.ToggleObject { Obj = go }); });
        return bases;
    }

    // The local ship's input handler: the four fire keys of the bindings fire the four hardpoint slots.
    static InputHandler InputHandler() => PlayerLoop.MakePrefab("InputHandler", go => Add<InputHandler>(go, h => h.m_FireLoadoutAxisNames = h.m_FireLoadoutMouseModeAxisNames = new[]
    {
        Constants.KeyBindID.KeyFireDragonPrimary, Constants.KeyBindID.KeyFireDragonSecondary, Constants.KeyBindID.KeyFireWeaponPrimary, Constants.KeyBindID.KeyFireWeaponSecondary,
    })).GetComponent<InputHandler>();

    // A base's creep lane: waves of two creeps every 30 s from a spawn area in front of the base, sent at the other base.
    static void Creeps(GameObject home, int team, Transform target)
    {
        var lane = Obj("Creeps", home);
        lane.tag = "PlayerSpawner";   // the tag a spawner hears the connected players' count by (the game server's BatchSpawner waits for it)
        lane.transform.position = home.transform.position * 0.8f;
        Add<BoxCollider>(lane, c => { c.isTrigger = true; c.size = new Vector3(40f, 40f, 10f); });
        Add<BatchSpawner>(lane, b =>
        {
            b.m_Team = team;
            b.m_SpawnablePrefabs = new[] { ShipPrefabs.Creep() };
            b.m_NumBatchesToSpawn = -1; b.m_BatchSize = 2; b.m_MaxNumberAlive = 6;
            b.m_InitialDelay = 5f; b.m_SpawnTimeInterval = 30f;
            b.m_SpawnsAI = true;
            b.m_Targets = new[] { target };
        });
    }

    static void Forge()
    {
        ForgeManager forge = Add<ForgeManager>("ForgeManager", f => f.m_ForgeDefinition = ForgeScenes.Definition(f.gameObject));
        ForgeScenes.Elements(Obj("Forge"), forge.m_ForgeDefinition);
        BoxScenes.SceneBox("MessageBox_YesNo");   // the forge's refusals (no ore, another weapon forging, not connected)
        BootScenes.LobbyPeer<NetworkLobby_Client>(l => { l.m_currentState = NetworkLobbyBase.PlayerState.InForge; l.m_AutoConnect = true; });
    }
}
