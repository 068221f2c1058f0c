// Job 1 (start-up): the start program's own scenes boot the client against the backend stand-in (a child process on a free port).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StartBootTests
{
    static string Repo([CallerFilePath] string f = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f), "..", ".."));

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void ClientSignsUpWithTheBackendAndReachesTheMainMenu()
    {
        int port = FreePort();
        var psi = new ProcessStartInfo("dotnet", $"run --project \"{Path.Combine(Repo(), "stubs", "Backend")}\" -- {port}") { RedirectStandardOutput = true };
        using Process backend = Process.Start(psi);
        try
        {
            string line;
            while ((line = backend.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
            Assert.NotNull(line);

            UnityEngine.PlayerLoop.Reset();
            ManagedSteam.SteamUser.LoggedOnUser = 77;
            BootScenes.Register(new BootScenes.Options { ApiUrl = $"http://127.0.0.1:{port}/" });
            Application.LoadLevel("Zone-Startup");
            PlayerLoop.Paced = true;   // web requests take wall-clock time; game-time timeouts must not outrun them
            var startup = (QuavaVoStartup)null;
            bool menu = PlayerLoop.RunUntil(() =>
            {
                startup = startup ?? UnityEngine.Object.FindObjectOfType<QuavaVoStartup>();
                return UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null && !startup.m_loadingPanel.gameObject.activeSelf;
            }, 900);

            long id = 0;
            Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref id);
            QuavaVoAPIModels.UserRecord record = null;
            Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref record);
            Assert.True(menu, "main menu not reached");
            Assert.True(id > 0);
            Assert.Equal(id, record.EndAccountID);
        }
        finally
        {
            PlayerLoop.Paced = false;
            ManagedSteam.SteamUser.LoggedOnUser = 0;
            UnityEngine.PlayerLoop.Reset();
            backend.Kill(true);
        }
    }
}
