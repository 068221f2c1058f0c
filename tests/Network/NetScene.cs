// Scene helpers for the matchmaking and match tests: a stand-in for the web API's answers, the game's ship registry,
// lobby/client/game-server objects on loopback ports, and frames run while sockets deliver.
using System.Collections.Generic;
using System.Linq;
using QuavaVoAPIModels;
using UnityEngine;

// Answers the EndAPI queries the lobby and client make, from a small in-memory store (the web API is outside the game).
public class NetApi : MonoBehaviour
{
    public Dictionary<int, Option> Options = new Dictionary<int, Option>();
    public Dictionary<long, UserRecord> Users = new Dictionary<long, UserRecord>();
    public UserRecord Me;

    void OnEnable()
    {
        // A lambda cannot capture a ref parameter, so the type is copied into k first. The answer
        // is a new dictionary holding only options of that type.
        Messenger<string, Dictionary<int, Option>>.AddListener(gameObject, "EndAPI:GetOptionsByType", (ref string t, ref Dictionary<int, Option> d) => { string k = t; d = Options.Values.Where(o => o.Type == k).ToDictionary(o => o.OptionID); });
        Messenger<int, Option>.AddListener(gameObject, "EndAPI:GetOption", (ref int id, ref Option o) => Options.TryGetValue(id, out o));
        Messenger<Dictionary<int, Option>>.AddListener(gameObject, "EndAPI:GetAllOptions", (ref Dictionary<int, Option> d) => d = Options);
        Messenger<UserRecord>.AddListener(gameObject, "EndAPI:GetUserInfo", (ref UserRecord u) => u = Me);
        // PlatformSettings is filled so readers of the game record find it non-null.
        Messenger<GameRecord>.AddListener(gameObject, "EndAPI:GetGameInfo", (ref GameRecord g) => g = new GameRecord { PlatformSettings = new GameRecord.PlatformRecord() });
        // Loading succeeds at once: completion is announced for the same id before the call
        // returns.
        Messenger<long, LoadAccountFlags>.AddListener(gameObject, "EndAPI:LoadAccount", (ref long id, ref LoadAccountFlags f) => { long u = id; Messenger<long>.BroadcastToAllListeners("EndAPI:LoadUserInfoCompleteForUser", ref u); });
        Messenger<long, UserRecord>.AddListener(gameObject, "EndAPI:GetSpecificUserInfo", (ref long id, ref UserRecord u) => Users.TryGetValue(id, out u));
    }

    public Option Add(int id, string type, string metricKey = null)
    {
        // Name is type plus id, e.g. "ship100". Adding an existing id replaces its option.
        return Options[id] = new Option { OptionID = id, Type = type, Name = type + id, MetricKey = metricKey, AutoSet = true, Visible = true };
    }
}

static class NetScene
{
    /// <summary>
    /// Read once at type load, so End can restore it after World has redirected dataPath.
    /// </summary>
    static readonly string s_DataPath = Application.dataPath;
    /// <summary>
    /// The host page's static init flag, cleared so each test's JavaScriptCommunicator initialises
    /// again.
    /// </summary>
    static readonly System.Reflection.FieldInfo s_PageInit = typeof(JavaScriptCommunicator).GetField("m_Init", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

    // A fresh world with the API stand-in (3 ships, 3 weapons, 1 avatar, zones 900 "Zone-MOBA" and 901 "Zone-Arena")
    // and the game's ship registry.
    public static NetApi World(long me = 7)
    {
        // Clears what a previous test may have left: connection, frame loop, offline mode and
        // offline players.
        uLink.Network.Disconnect();
        UnityEngine.PlayerLoop.Reset();
        OfflineManager.SetOfflineMode(false);
        NetworkLobby_Client.sm_OfflinePlayerList = null;
        // A fresh directory per world, so config files written by one test are never read by
        // another. End deletes it.
        Application.dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "net-tests-" + System.Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(Application.dataPath);
        s_PageInit.SetValue(null, false);
        new GameObject("host page").AddComponent<JavaScriptCommunicator>();
        var api = new GameObject("api").AddComponent<NetApi>();
        // Kept across scene loads, e.g. the main menu the session test returns to.
        Object.DontDestroyOnLoad(api.gameObject);
        api.Me = new UserRecord { EndAccountID = me, Handle = "pilot" + me, Lvl = 5, Locale = "en" };
        // Stored under its own id too, so GetSpecificUserInfo finds the player's record.
        api.Users[me] = api.Me;
        var list = new GameObject("ships");
        var ships = list.AddComponent<PlayerShipList>();
        ships.m_ShipPrefabs = new[] { Ship(100), Ship(101), Ship(102) };
        ships.m_WeaponPrefabs = new[] { Prefab(200), Prefab(201), Prefab(202) };
        ships.m_AvatarPrefabs = new[] { Prefab(300) };
        // Option ids match the prefabs' m_ShipOptionID, linking each option to its prefab.
        foreach (int id in new[] { 100, 101, 102 }) api.Add(id, "ship");
        foreach (int id in new[] { 200, 201, 202 }) api.Add(id, "weapon");
        api.Add(300, "avatar");
        api.Add(900, "zone", "Zone-MOBA");
        api.Add(901, "zone", "Zone-Arena");
        return api;
    }

    static GameObject Prefab(int optionId)
    {
        // An empty skin array rather than null.
        return UnityEngine.PlayerLoop.MakePrefab("p" + optionId, go => { var s = go.AddComponent<SkinList>(); s.m_ShipOptionID = optionId; s.m_Skins = new SkinList.Skin[0]; });
    }

    // A ship the match server network-instantiates for a player; clients find it by name among their resources.
    static GameObject Ship(int optionId)
    {
        var ship = Prefab(optionId);
        ship.AddComponent<uLink.NetworkView>();
        ship.AddComponent<Spawnable>();
        var hints = ship.AddComponent<NetworkHints>();
        hints.useInitialSpawnableData = false;
        hints.useInitialPlayerData = true;
        // Registered under the prefab's name, which is how clients look it up.
        Resources.Add(ship.name, ship);
        return ship;
    }

    public static int FreePort()
    {
        // Port 0 lets the OS choose. The listener is stopped so the caller can bind the port.
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public static void Config(string file, params string[] lines)
    {
        System.IO.File.WriteAllLines(System.IO.Path.Combine(Application.dataPath, file), lines);
    }

    static NetworkLobbySettings Settings(GameObject go, int port)
    {
        var s = go.AddComponent<NetworkLobbySettings>();
        s.m_DefaultLobbyPort = port;
        return s;
    }

    // The matchmaker: listens on the port from lobbyconfig.txt; no game server needed unless one logs in.
    public static NetworkLobby_Lobby Lobby(int port, bool needServer)
    {
        Config("lobbyconfig.txt", "LobbyPort=" + port, "ImminentLaunchDelay=1");
        var go = new GameObject("lobby");
        // Inactive until its settings are set, so enable-time code sees them.
        go.SetActive(false);
        Object.DontDestroyOnLoad(go);
        var lobby = go.AddComponent<NetworkLobby_Lobby>();
        lobby.m_Settings = Settings(go, port);
        // With no game server needed, the lobby runs without one.
        lobby.debugModeNoGameServerConnection = !needServer;
        go.SetActive(true);
        return lobby;
    }

    public static NetworkLobby_Client Client(int port, bool connect)
    {
        var go = new GameObject("client");
        go.SetActive(false);
        Object.DontDestroyOnLoad(go);
        var client = go.AddComponent<NetworkLobby_Client>();
        client.m_Settings = Settings(go, port);
        client.m_AutoConnect = connect;
        client.m_AIDefinitions = go.AddComponent<AIPlayerDefinitions>();
        // Six AI definitions, with ship and weapon types 0 to 5 and spells 0 and 1.
        client.m_AIDefinitions.m_Definitions = Enumerable.Range(0, 6).Select(i => new AIPlayerDefinitions.Def { ShipType = i, WeaponType = i, FirstSpell = 0, SecondSpell = 1 }).ToArray();
        go.SetActive(true);
        return client;
    }

    // The game server's start objects: zone selector and lobby link (serverconfig.txt points it at the lobby).
    public static NetworkLobby_Server GameServer(int lobbyPort, string token)
    {
        Config("serverconfig.txt", "Lobby=true", "LobbyPort=" + lobbyPort);
        var go = new GameObject("game server");
        go.SetActive(false);
        go.AddComponent<ServerSelectZone>();
        var server = go.AddComponent<NetworkLobby_Server>();
        server.m_Settings = Settings(go, lobbyPort);
        server.m_ServerToken = token;
        server.m_AutoConnect = true;
        go.SetActive(true);
        return server;
    }

    // A zone's network object, listening for match clients on the given port.
    public static NetworkObject Zone(int gamePort)
    {
        var go = new GameObject("network");
        go.SetActive(false);
        go.AddComponent<uLink.NetworkView>().viewID = new uLink.NetworkViewID(1);
        var net = go.AddComponent<NetworkObject>();
        net.m_GameMode = go.AddComponent<GameModeSurvival>();
        // Needs World first: without a PlayerShipList the cast is null and this throws.
        net.m_PrefabList = ((PlayerShipList)Object.FindObjectOfType(typeof(PlayerShipList))).m_ShipPrefabs;
        net.m_ConnectPort = gamePort;
        go.SetActive(true);
        return net;
    }

    public static List<T> Hear<T>(string key)
    {
        var heard = new List<T>();
        // Listeners sit on one kept object, so they survive scene loads and keep recording.
        Messenger<T>.AddListener(Ear(), key, (ref T a) => heard.Add(a));
        return heard;
    }

    public static GameObject Keep(string name)
    {
        var go = new GameObject(name);
        Object.DontDestroyOnLoad(go);
        return go;
    }

    static GameObject s_Ear;
    static GameObject Ear()
    {
        // A destroyed GameObject compares equal to null, so a destroyed ear is made again.
        if (s_Ear == null) { s_Ear = new GameObject("ear"); Object.DontDestroyOnLoad(s_Ear); }
        return s_Ear;
    }

    public static void Say<T>(string key, T value) { Messenger<T>.BroadcastToAllListeners(key, ref value); }

    // Frames with a short pause each, so loopback sockets deliver between frames; a busy machine gets 10 s at least.
    public static bool Until(System.Func<bool> cond, int maxFrames = 600)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Keeps going while frames remain or under 10 s have passed. For example, 600 frames done
        // in 3 s still run on to 10 s. False only when both run out.
        for (int i = 0; i < maxFrames || clock.ElapsedMilliseconds < 10000; i++)
        {
            UnityEngine.PlayerLoop.RunFrames(1);
            if (cond()) return true;
            // The pause gives socket threads time to deliver between frames.
            System.Threading.Thread.Sleep(1);
        }
        return false;
    }

    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            UnityEngine.PlayerLoop.RunFrames(1);
            System.Threading.Thread.Sleep(1);
        }
    }

    public static T Field<T>(object o, string name)
    {
        // Searches up the base types, since DeclaredOnly limits each lookup to one type and a base
        // class's private field is not found from the derived type.
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new System.MissingFieldException(name);
    }

    public static void End()
    {
        // Peer-to-peer objects go before Disconnect, and a frame lets their destruction happen.
        foreach (Object p in Object.FindObjectsOfType(typeof(uLink.NetworkP2P))) Object.Destroy(((Component)p).gameObject);
        UnityEngine.PlayerLoop.RunFrames(1);
        uLink.Network.Disconnect();
        UnityEngine.PlayerLoop.RunFrames(1);   // a client still connected has its disconnection notice queued: it reaches this test's objects, not the next test's
        // A test may have paused the message queue; the next one expects it running.
        uLink.Network.isMessageQueueRunning = true;
        OfflineListener.sm_IsServer = false;
        NetworkObject.SetServerIPandPort(string.Empty, 0);
        s_PageInit.SetValue(null, false);
        // Only the per-test directory is deleted, never the real data path.
        if (Application.dataPath != s_DataPath) System.IO.Directory.Delete(Application.dataPath, true);
        Application.dataPath = s_DataPath;
        TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
        OfflineManager.SetOfflineMode(false);
        NetworkLobby_Client.sm_OfflinePlayerList = null;
        // The frame loop is reset last, after every step above that ran frames.
        UnityEngine.PlayerLoop.Reset();
    }
}
