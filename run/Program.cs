// The start program: does what Unity does at launch — registers the scenes, loads the first one for the role, and runs paced frames.
using System;
using UnityEngine;

public static class Program
{
    const string Usage = "usage: run [client|lobby|server] [--api URL] [--frames N] [--steam-user ID] [--no-tutorial] [game args: -configPath DIR -configName FILE ...]";

    public static int Main(string[] args)
    {
        string role = "client";
        int frames = 0;
        var boot = new BootScenes.Options();
        ulong steamUser = 0;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i], next = i + 1 < args.Length ? args[i + 1] : null;
            if (a == "client" || a == "lobby" || a == "server") role = a;
            else if (a == "--api" && next != null) { boot.ApiUrl = next.EndsWith("/") ? next : next + "/"; i++; }
            else if (a == "--frames" && next != null) { frames = int.Parse(next); i++; }
            else if (a == "--steam-user" && next != null) { steamUser = ulong.Parse(next); i++; }
            else if (a == "--no-tutorial") boot.CheckTutorial = false;
            else if (a == "--help") { Console.WriteLine(Usage); return 0; }
            else if (a.StartsWith("-") && !a.StartsWith("--")) { if (next != null && !next.StartsWith("-")) i++; }   // the game's own arguments
            else { Console.Error.WriteLine(Usage); return 2; }
        }

        // The Steam sign-in stand-in gives no account by itself: only the one who starts the client names a user.
        ManagedSteam.SteamUser.LoggedOnUser = steamUser;
        BootScenes.Register(boot);
        ServerScenes.Register(boot);
        ZoneScenes.Register();

        PlayerLoop.Paced = true;
        Application.LoadLevel(role == "client" ? "Zone-Startup" : role == "lobby" ? ServerScenes.Lobby : ServerScenes.Server);
        for (int n = 0; (frames == 0 || n < frames) && !PlayerLoop.QuitRequested; n++) PlayerLoop.RunFrames(1);
        PlayerLoop.Quit();
        return 0;
    }
}
