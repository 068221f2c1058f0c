// Jobs 8-13: the client boots the start program's scenes against the backend stand-in (run in this process on a free port) and the player presses menu buttons.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

static class MenuBoot
{
    static int s_Port;
    static ulong s_User = 9000;

    static void StartBackend()
    {
        if (s_Port != 0) return;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        new Thread(() => Backend.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
        for (int i = 0; i < 200; i++, Thread.Sleep(20))
            try { using (new TcpClient("127.0.0.1", port)) { s_Port = port; return; } } catch (SocketException) { }
        throw new Exception("backend stand-in did not start");
    }

    /// <summary>A new player (a new backend account) signs in and reaches the main menu, as the start program's client does.</summary>
    public static void SignIn()
    {
        StartBackend();
        PlayerLoop.Reset();
        BootScene.Static(typeof(MissionManager), "m_Init", false);
        BootScene.Static(typeof(MissionManager), "m_CurrentMission", null);
        ManagedSteam.SteamUser.LoggedOnUser = ++s_User;
        BootScenes.Register(new BootScenes.Options { ApiUrl = "http://127.0.0.1:" + s_Port + "/" });
        Application.LoadLevel("Zone-Startup");
        PlayerLoop.Paced = true;   // web requests take wall-clock time
        QuavaVoStartup startup = null;
        bool up = RunUntil(() =>
        {
            startup = startup ?? UnityEngine.Object.FindObjectOfType<QuavaVoStartup>();
            return UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null && !startup.m_loadingPanel.gameObject.activeSelf && QuavaVoAPIUtilities.GetOption(4344, out _);
        });
        if (!up) throw new Exception("main menu not reached: " + (UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null) + " " + (startup != null && !startup.m_loadingPanel.gameObject.activeSelf) + " " + QuavaVoAPIUtilities.GetOption(4344, out _));
    }

    /// <summary>The press the start program's --press makes (the method a menu button invokes on its object), then a few frames.</summary>
    public static void Press(string target)
    {
        int dot = target.LastIndexOf('.');
        GameObject.Find(target.Substring(0, dot)).SendMessage(target.Substring(dot + 1));
        PlayerLoop.RunFrames(3);
    }

    public static T Find<T>(string name) where T : Component => GameObject.Find(name)?.GetComponent<T>();

    public static bool RunUntil(Func<bool> cond, int frames = 900) => PlayerLoop.RunUntil(cond, frames);

    public static QuavaVoAPIModels.UserRecord User => QuavaVoAPIUtilities.GetCurrentUser();

    public static void Cleanup()
    {
        PlayerLoop.Paced = false;
        ManagedSteam.SteamUser.LoggedOnUser = 0;
        PlayerLoop.Reset();
    }
}

public abstract class MenuTest : IDisposable
{
    public void Dispose() => MenuBoot.Cleanup();
}
