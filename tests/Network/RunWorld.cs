// The start program's roles in one test: the backend stand-in as a child process, and each of the lobby, game server and
// clients a copy of the game loaded beside the test's own (its own engine, network and messenger state) that loads the run/
// scenes for its role as the start does; frames run in turn. What the roles log is what the test reads.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;

sealed class RunWorld : NetOtherWorld
{
    public RunWorld(string role, string api, string dir, long steamUser, bool tutorial) : base(role, typeof(RunSide))
    {
        Call(nameof(RunSide.Start), role, api, dir, steamUser, tutorial);
    }
}

/// <summary>The backend (its own port; it names the lobby at a free port), and the worlds started against them.</summary>
sealed class RunHost : IDisposable
{
    readonly Process m_Backend;
    readonly TextWriter m_Out = Console.Out;
    readonly StringWriter m_Log = new StringWriter();
    readonly string m_Dir = Path.Combine(Path.GetTempPath(), "run-host-" + Guid.NewGuid().ToString("N"));
    readonly List<RunWorld> m_Worlds = new List<RunWorld>();
    public readonly string Api;
    public readonly int LobbyPort = NetScene.FreePort();

    public RunHost(params string[] backendArgs)
    {
        int port = NetScene.FreePort();
        Api = "http://127.0.0.1:" + port + "/";
        string args = $"\"{typeof(Backend.Program).Assembly.Location}\" {port} --lobby 127.0.0.1:{LobbyPort} " + string.Join(" ", backendArgs);   // as built beside the tests
        m_Backend = Process.Start(new ProcessStartInfo("dotnet", args) { RedirectStandardOutput = true });
        var listening = new System.Threading.ManualResetEventSlim();
        m_Backend.OutputDataReceived += (s, e) => { lock (m_Log) m_Log.WriteLine(e.Data); if (e.Data?.Contains("listening") == true) listening.Set(); };
        m_Backend.BeginOutputReadLine();
        listening.Wait(120000);
        Console.SetOut(TextWriter.Synchronized(m_Log));
    }

    /// <summary>A role (lobby, server or client; a client signs in as steamUser, a new user's first start with tutorial) with its own data folder holding the servers' config.</summary>
    public RunWorld Start(string role, long steamUser = 0, bool tutorial = false)
    {
        string dir = Path.Combine(m_Dir, role + m_Worlds.Count);
        Directory.CreateDirectory(dir);
        File.WriteAllLines(Path.Combine(dir, "lobbyconfig.txt"), new[] { "LobbyPort=" + LobbyPort, "ImminentLaunchDelay=1", "FullRoomStartDelay=1" });
        File.WriteAllLines(Path.Combine(dir, "serverconfig.txt"), new[] { "Lobby=true", "LobbyIP=127.0.0.1", "LobbyPort=" + LobbyPort });
        var world = new RunWorld(role, Api, dir, steamUser, tutorial);
        m_Worlds.Add(world);
        return world;
    }

    /// <summary>The online jobs' opening: the lobby, a game server and a client (Steam user 4242) that joins a co-op room.</summary>
    public RunWorld Coop(out RunWorld server)
    {
        Start("lobby");
        server = Start("server");
        RunWorld client = Start("client", 4242);
        Xunit.Assert.True(Press("MainMenu.ConfirmedTeamWithAICoop", client));
        return client;
    }

    public string Log { get { lock (m_Log) return m_Log.ToString(); } }

    public int Count(string text) => Log.Split('\n').Count(l => l.Contains(text));

    /// <summary>Runs a frame of every running world in turn until the condition holds (at most maxFrames, or 60 s).</summary>
    public bool Until(Func<bool> cond, int maxFrames = 3600)
    {
        var clock = Stopwatch.StartNew();
        for (int i = 0; i < maxFrames && clock.ElapsedMilliseconds < 60000; i++)
        {
            foreach (RunWorld w in m_Worlds.ToArray()) if (!(bool)w.Call(nameof(RunSide.Quit))) w.Call(nameof(RunSide.Frame));
            if (cond()) return true;
        }
        return false;
    }

    public bool UntilLogged(string text, int maxFrames = 3600) => Until(() => Log.Contains(text), maxFrames);

    /// <summary>The player's press, as the start program makes it: a second after the last one, once the menu is up.</summary>
    public bool Press(string target, params RunWorld[] clients)
    {
        if (!Until(() => clients.All(c => (bool)c.Call(nameof(RunSide.MenuUp))))) return false;
        Until(() => false, 60);
        var pressed = new HashSet<RunWorld>();
        return Until(() => clients.All(c => pressed.Contains(c) || (bool)c.Call(nameof(RunSide.Press), target) && pressed.Add(c)));
    }

    public void Dispose()
    {
        Console.SetOut(m_Out);
        foreach (RunWorld w in m_Worlds) w.Dispose();
        m_Backend.Kill(true);
        m_Backend.Dispose();
        try { Directory.Delete(m_Dir, true); } catch (IOException) { }
    }
}

/// <summary>Runs inside a world: the start program's part for its role, and what a test reads or does there.</summary>
public static class RunSide
{
    public static void Start(string role, string api, string dir, long steamUser, bool tutorial)
    {
        PlayerLoop.Reset();
        Application.dataPath = dir;
        Application.persistentDataPath = Path.Combine(dir, "persistent");
        ManagedSteam.SteamUser.LoggedOnUser = (ulong)steamUser;
        var boot = new BootScenes.Options { ApiUrl = api, CheckTutorial = tutorial };   // else as --no-tutorial: a user that goes to the menu
        BootScenes.Register(boot);
        ServerScenes.Register(boot);
        ZoneScenes.Register();
        ModeScenes.Register();
        ObjectiveScenes.Listen();
        PlayerLoop.Paced = true;
        Application.LoadLevel(role == "client" ? "Zone-Startup" : role == "lobby" ? ServerScenes.Lobby : ServerScenes.Server);
    }

    public static void Frame() { PlayerLoop.RunFrames(1); SocialScenes.Show(); }

    public static bool Quit() => PlayerLoop.QuitRequested;

    public static bool MenuUp()
    {
        var startup = UnityEngine.Object.FindObjectOfType<QuavaVoStartup>();
        return UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null && (startup == null || !startup.m_loadingPanel.gameObject.activeSelf);   // no start-up after a match
    }

    /// <summary>The player's hand, as the start program's --press: a menu button's method, a tap on a control, a typed line or a key; but of the start
    /// program's in-view checks only the social panels' is made (not the HUD's, the adventure's, nor that a button of the method shows).</summary>
    public static bool Press(string target)
    {
        if (target.StartsWith("type:")) { Input.TypeText(target.Substring(5) + "\n"); return true; }
        if (target.StartsWith("key:")) { SceneKit.Key(target.Substring(4)); return true; }
        int dot = target.LastIndexOf('.');
        GameObject go = SceneKit.Find(target.Substring(0, dot));
        if (go == null || !SocialScenes.InView(go.name)) return false;
        if (target.EndsWith(".Tap")) go.GetComponent<AutoSpriteControlBase>().OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
        else go.SendMessage(target.Substring(dot + 1));
        return true;
    }

    /// <summary>As --steam-name and --steam-friend: the signed-in user's persona name and a Steam friend in the game.</summary>
    public static void Steam(string name, string friend)
    {
        ManagedSteam.SteamFriends.PersonaNames[ManagedSteam.SteamUser.LoggedOnUser] = name;
        SocialScenes.SteamFriend(friend);
    }

    public static void Say(string key) => Messenger.BroadcastToAllListeners(key);

    public static void SayInt(string key, int value) => Messenger<int>.BroadcastToAllListeners(key, ref value);

    static Spawnable Ship(long uid)
    {
        PlayerNode node = NetworkObject.sm_Self == null ? null : NetworkObject.sm_Self.GetPlayerNodeFromUserID(uid);
        return node?.m_SpawnedObject?.m_ShipInstance;
    }

    /// <summary>The x of a player's ship in this world (NaN while it has none).</summary>
    public static float ShipX(long uid) => Ship(uid) == null ? float.NaN : Ship(uid).transform.position.x;

    /// <summary>Flies the local player's ship dx further along x (as its input would); its account id.</summary>
    public static long FlyMine(float dx)
    {
        foreach (PlayerNode node in NetworkObject.sm_Self == null ? new System.Collections.ArrayList() : NetworkObject.sm_Self.m_PlayerList)
            if (node.m_IsMe && node.m_SpawnedObject?.m_ShipInstance != null)
            {
                node.m_SpawnedObject.m_ShipInstance.transform.position += new Vector3(dx, 0f, 0f);
                return node.Metrics.EndAccountID;
            }
        return 0;
    }

    /// <summary>A lethal hit on a player's ship in this world (on the game server, which decides deaths).</summary>
    public static void Hit(long uid)
    {
        var hit = new EnergyPool.AlterEnergyParams { EnergyType = EnergyPool.Type.HEALTH, EnergyDelta = -100000f, Instigator = Ship(uid).gameObject, Team = -1, DamageDisplay = "" };
        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(Ship(uid).gameObject, "AlterEnergy", ref hit, true);
    }

    /// <summary>The account id of a bot on the local player's team (the first; 0 before the match), whose ship the local ship is put on, so its data comes to this client.</summary>
    public static long MateBot()
    {
        var players = NetworkObject.sm_Self == null ? new System.Collections.ArrayList() : NetworkObject.sm_Self.m_PlayerList;
        PlayerNode me = null, bot = null;
        foreach (PlayerNode node in players) if (node.m_IsMe) me = node;
        foreach (PlayerNode node in players)
            if (!node.m_IsMe && me != null && node.Metrics.Team == me.Metrics.Team && node.m_SpawnedObject?.m_ShipInstance != null && (bot == null || node.Metrics.EndAccountID > bot.Metrics.EndAccountID)) bot = node;
        if (me?.m_SpawnedObject?.m_ShipInstance == null || bot == null) return 0;
        me.m_SpawnedObject.m_ShipInstance.transform.position = bot.m_SpawnedObject.m_ShipInstance.transform.position;
        return bot.Metrics.EndAccountID;
    }

    /// <summary>A player's gold deposited in this world (on the game server: set to total, levels gained as the depot fills).</summary>
    public static void SetDeposited(long uid, int total) => Messenger<int>.Broadcast(Ship(uid).gameObject, "SetDepositedScrap", ref total, true);

    public static int Deposited(long uid) => Ship(uid)?.GetComponent<ScrapPool>()?.GetDeposited() ?? int.MinValue;

    /// <summary>The count of an option the user holds, as this world's web API keeps it.</summary>
    public static int OptionCount(int optionId) => QuavaVoAPIUtilities.GetOptionCount(optionId);

    /// <summary>What the HUD shows (the start program's watch line's end) and the lanes' creeps alive in this world.</summary>
    public static string Hud() => HudScenes.Watch();

    public static int Creeps() => ShipPrefabs.CreepsAlive();

    /// <summary>A player's score in this world (the game server's, which its stats string sends the clients).</summary>
    public static int Score(long uid) => NetworkObject.sm_Self?.GetPlayerNodeFromUserID(uid)?.Metrics.Score ?? 0;

    public static int Players() => NetworkObject.sm_Self == null ? 0 : NetworkObject.sm_Self.m_PlayerList.Count;

    public static void End()
    {
        foreach (UnityEngine.Object p in UnityEngine.Object.FindObjectsOfType(typeof(uLink.NetworkP2P))) UnityEngine.Object.Destroy(((Component)p).gameObject);
        PlayerLoop.RunFrames(1);
        uLink.Network.Disconnect();
        PlayerLoop.Paced = false;
        PlayerLoop.Reset();
    }
}
