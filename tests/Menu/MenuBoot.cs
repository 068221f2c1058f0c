// The client boots the start program's scenes against the backend stand-in (its own program on a free port) and the player presses menu buttons.
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using UnityEngine;

static class MenuBoot
{
    static int s_Port;
    static Process s_Backend;
    static ulong s_User = 9000;
    static string s_DataPath;

    // The backend stand-in as its own program (built beside the tests), on a free port; up once it says it listens.
    static void StartBackend(string secret, ulong developer)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        s_Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        s_Backend?.Kill(true);   // the one a test before started and left
        var psi = new ProcessStartInfo("dotnet", "\"" + typeof(Backend.Program).Assembly.Location + "\" " + s_Port + (secret != null ? " --secret " + secret : "") + (developer != 0 ? " --developer " + developer : "")) { RedirectStandardOutput = true };
        s_Backend = Process.Start(psi);
        string line;
        while ((line = s_Backend.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
        Process backend = s_Backend;
        System.Threading.Tasks.Task.Run(() => backend.StandardOutput.ReadToEnd());   // its request lines, read so that it never blocks
    }

    /// <summary>A new player (a new backend account; or the given Steam user, on the backend already running) signs in and reaches the main
    /// menu (or, with tutorial, a new player's tutorial), as the start program's client does (both given the secret: as --secret; a developer
    /// as the backend's --developer).</summary>
    public static void SignIn(ulong user = 0, bool sameBackend = false, bool tutorial = false, string secret = null, bool developer = false)
    {
        ulong steamUser = user != 0 ? user : ++s_User;
        if (!sameBackend) StartBackend(secret, developer ? steamUser : 0);
        BootScene.Cleanup();   // a new program on a new machine: the game's once-per-process statics cleared, no saved prefs or web cache
        s_DataPath ??= Application.persistentDataPath;
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "menu-test-" + Environment.ProcessId + "-" + steamUser);
        PlayerPrefs.DeleteAll();
        QuavaVoAPICache.Reset();
        foreach (var (type, field, value) in new (Type, string, object)[] { (typeof(MissionManager), "m_Init", false), (typeof(MissionManager), "m_CurrentMission", null),
            (typeof(QuavaVoStartup), "m_Init", false), (typeof(QuavaVoStartup), "m_LoadedGlobalSettings", false), (typeof(PlatformExtraInfo), "s_Init", false),
            (typeof(cInputInitializer), "sm_This", null), (typeof(InputAdapter), "sm_This", null) })
            BootScene.Static(type, field, value);
        MakeSingleton._LoadedSingletons.Clear();
        ManagedSteam.SteamUser.LoggedOnUser = steamUser;
        BootScenes.Register(new BootScenes.Options { ApiUrl = "http://127.0.0.1:" + s_Port + "/", CheckTutorial = tutorial, Secret = secret });   // else as --no-tutorial
        ZoneScenes.Register();
        Application.LoadLevel("Zone-Startup");
        PlayerLoop.Paced = true;   // web requests take wall-clock time
        QuavaVoStartup startup = null;
        bool up = RunUntil(() =>
        {
            startup = startup ?? UnityEngine.Object.FindObjectOfType<QuavaVoStartup>();
            if (tutorial) return Application.loadedLevelName == "Zone-Tutorial";
            return UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null && !startup.m_loadingPanel.gameObject.activeSelf && QuavaVoAPIUtilities.GetOption(4344, out _);
        });
        if (!up) throw new Exception("main menu not reached: " + (UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null) + " " + (startup != null && !startup.m_loadingPanel.gameObject.activeSelf) + " " + QuavaVoAPIUtilities.GetOption(4344, out _));
    }

    /// <summary>The press the start program's --press makes (the method a menu button invokes on its object), then a few frames.</summary>
    /// <summary>A press as the start program's: OBJECT.METHOD, OBJECT.Tap (the finger on a control), OBJECT#N for the Nth of that name.</summary>
    public static void Press(string target)
    {
        int dot = target.LastIndexOf('.');
        GameObject go = SceneKit.Find(target.Substring(0, dot));
        if (target.EndsWith(".Tap")) go.GetComponent<AutoSpriteControlBase>().OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
        else go.SendMessage(target.Substring(dot + 1));
        PlayerLoop.RunFrames(3);
    }

    public static T Find<T>(string name) where T : Component => GameObject.Find(name)?.GetComponent<T>();

    public static bool RunUntil(Func<bool> cond, int frames = 900) => PlayerLoop.RunUntil(cond, frames);

    public static QuavaVoAPIModels.UserRecord User => QuavaVoAPIUtilities.GetCurrentUser();

    public static void Cleanup()
    {
        PlayerLoop.Paced = false;
        if (s_DataPath != null) Application.persistentDataPath = s_DataPath;
        BootScene.Static(typeof(ProfanityFilter), "m_Init", false);   // the word list the rename read
        BootScene.Static(typeof(ProfanityFilter), "m_Profanity", null);
        s_Backend?.Kill(true);
        s_Backend = null;
        ManagedSteam.SteamUser.LoggedOnUser = 0;
        PlayerLoop.Reset();
    }
}

public abstract class MenuTest : IDisposable
{
    public void Dispose() => MenuBoot.Cleanup();
}
