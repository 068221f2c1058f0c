// The start program: does what Unity does at launch — registers the scenes, loads the first one for the role, and runs paced frames.
using System;
using UnityEngine;

public static class Program
{
    const string Usage = "usage: run [client|lobby|server|parts] [--api URL] [--secret KEY] [--frames N] [--steam-user ID] [--steam-name NAME] [--steam-friend ID[:NAME] ...] [--steam-friend-away ID[:NAME] ...] [--no-tutorial] [--press OBJECT.METHOD|key:NAME|type:TEXT|pad:AXIS=VALUE|pad:BUTTON|press:OBJECT|slide:OBJECT=VALUE ...] [--hold KEY[:SECONDS] ...] [--graph Grid|AGrid|Line] [--click X,Z ...] [--auto-cam] [game args: -configPath DIR -configName FILE ...]";

    public static int Main(string[] args)
    {
        string role = "client";
        int frames = 0;
        var boot = new BootScenes.Options();
        ulong steamUser = 0;
        string steamName = null;
        var presses = new System.Collections.Generic.Queue<string>();
        bool instance = false;
        var held = new System.Collections.Generic.List<KeyCode>();
        var turns = new System.Collections.Generic.Queue<(KeyCode key, float seconds)>();
        float turn = 0f;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i], next = i + 1 < args.Length ? args[i + 1] : null;
            if (a == "client" || a == "lobby" || a == "server" || a == "parts") role = a;
            else if (a == "--api" && next != null) { boot.ApiUrl = next.EndsWith("/") ? next : next + "/"; i++; }
            else if (a == "--secret" && next != null) { boot.Secret = next; i++; }
            else if (a == "--frames" && next != null) { frames = int.Parse(next); i++; }
            else if (a == "--steam-user" && next != null) { steamUser = ulong.Parse(next); i++; }
            else if (a == "--steam-name" && next != null) { steamName = next; i++; }
            else if (a == "--steam-friend" && next != null) { SocialScenes.SteamFriend(next); i++; }
            else if (a == "--steam-friend-away" && next != null) { SocialScenes.SteamFriend(next, false); i++; }
            else if (a == "--no-tutorial") boot.CheckTutorial = false;
            else if (a == "--instance") instance = true;
            else if (a == "--press" && next != null) { presses.Enqueue(next); i++; }
            else if (a == "--hold" && next != null && next.Contains(':')) { turns.Enqueue(((KeyCode)Enum.Parse(typeof(KeyCode), next.Split(':')[0]), float.Parse(next.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture))); i++; }
            else if (a == "--hold" && next != null) { held.Add((KeyCode)Enum.Parse(typeof(KeyCode), next)); i++; }
            else if (a == "--graph" && next != null && Enum.IsDefined(typeof(_GraphType), next)) { PartsScenes.Graph = (_GraphType)Enum.Parse(typeof(_GraphType), next); i++; }
            else if (a == "--click" && next != null) { PartsScenes.Click(next); i++; }
            else if (a == "--auto-cam") PartsScenes.AutoCam = true;
            else if (a == "--help") { Console.WriteLine(Usage); return 0; }
            else if (a.StartsWith("-") && !a.StartsWith("--")) { if (next != null && !next.StartsWith("-")) i++; }   // the game's own arguments
            else { Console.Error.WriteLine(Usage); return 2; }
        }

        // The Steam sign-in stand-in gives no account by itself: only the one who starts the client names a user.
        ManagedSteam.SteamUser.LoggedOnUser = steamUser;
        if (steamName != null) ManagedSteam.SteamFriends.PersonaNames[steamUser] = steamName;
        BootScenes.Register(boot);
        ServerScenes.Register(boot);
        ZoneScenes.Register();
        AdventureScenes.Register();
        ModeScenes.Register();
        ObjectiveScenes.Listen();
        PartsScenes.Register();

        PlayerLoop.Paced = true;
        Application.LoadLevel(role == "client" ? "Zone-Startup" : role == "lobby" ? ServerScenes.Lobby : role == "parts" ? PartsScenes.Parts : ServerScenes.Server);
        for (int n = 0, idle = 0; (frames == 0 || n < frames) && !PlayerLoop.QuitRequested; n++)
        {
            PlayerLoop.RunFrames(1);
            // The player's presses: once the menu (or a box, the tutorial's welcome, an adventure stage's death panel, the match's HUD, the forge zone, the parts scene) is up, one a second, each the method a button invokes on its script's object (once that object is in view).
            if (presses.Count > 0 && (MenuUp() || BoxUp() || AdventureScenes.PanelUp() || UnityEngine.Object.FindObjectOfType<UIInGame>() != null || UnityEngine.Object.FindObjectOfType<ForgeManager>() != null || PartsScenes.Up()) && ++idle >= 60 && InView(presses.Peek())) { idle = 0; Press(presses.Dequeue()); }
            // The keys the player holds down while in a match (any mode's: the match HUD is up) or in the parts scene; in a match the hand moves the mouse onto the nearest
            // enemy once a second, not each frame, as a player re-aims (the game takes each move of the mouse as the player's switch to mouse control).
            bool inMatch = held.Count + turns.Count > 0 && UnityEngine.Object.FindObjectOfType<UIInGame>() != null;
            foreach (KeyCode key in held) Input.SetKey(key, inMatch || PartsScenes.Up());
            // A timed hold (KEY:SECONDS) is held for its seconds of match time, then the next timed hold in turn.
            if (turns.Count > 0 && inMatch && (turn += Time.deltaTime) >= turns.Peek().seconds) { Input.SetKey(turns.Dequeue().key, false); turn = 0f; }
            if (turns.Count > 0) Input.SetKey(turns.Peek().key, inMatch);
            if (inMatch && n % 60 == 0) Aim();
            if (n % 300 == 299) Watch();
            SocialScenes.Show();
            Loading();
            if (role == "parts") PartsScenes.Frame(n);
        }
        foreach (string p in presses) Console.WriteLine("[press] " + p + " (no such object)");
        PlayerLoop.Quit();
        // A game server quits after its match; the machine's instance service starts a fresh one, which logs in to the lobby for the next match.
        if (role == "server" && frames == 0 && PlayerLoop.QuitRequested && !instance) Relaunch(args);
        return 0;
    }

    static void Relaunch(string[] args)
    {
        var psi = new System.Diagnostics.ProcessStartInfo(Environment.ProcessPath);
        psi.ArgumentList.Add(typeof(Program).Assembly.Location);
        foreach (string a in args) psi.ArgumentList.Add(a);
        psi.ArgumentList.Add("--instance");
        for (int exit = 0; exit == 0; )
            using (var server = System.Diagnostics.Process.Start(psi)) { server.WaitForExit(); exit = server.ExitCode; }
    }

    static bool MenuUp()
    {
        var startup = UnityEngine.Object.FindObjectOfType<QuavaVoStartup>();
        return UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null && (startup == null || !startup.m_loadingPanel.gameObject.activeSelf);   // no start-up after a match
    }

    // A message box or the tutorial's welcome panel waiting for the player (no menu there: the sign-in's error box, the tutorial).
    static bool BoxUp() => System.Array.Exists(UnityEngine.Object.FindObjectsOfType<PanelUtility>(), p => (p is PanelMessageBox || p is PanelTutorialWelcome) && p.gameObject.activeInHierarchy);

    // What the loading screens show: the start-up's percent, and the battle loading panel's players (friendly and enemy rows).
    static string s_Loading;
    static void Loading()
    {
        var startup = UnityEngine.Object.FindObjectOfType<QuavaVoStartup>();
        var battle = UnityEngine.Object.FindObjectOfType<PanelLoading>();
        string line = (startup?.m_loadingPercent != null && startup.m_loadingPanel.gameObject.activeSelf ? " boot " + startup.m_loadingPercent.Text : "")
            + (battle != null && battle._friendlies != null && battle._friendlies.Count + battle._enemies.Count > 0 ? " battle " + battle._friendlies.Count + " friendly, " + battle._enemies.Count + " enemy players" : "");
        if (line != s_Loading && line.Length > 0) Console.WriteLine("[loading]" + line);
        s_Loading = line;
    }

    // What the editor's scene view would show in a match: the clock, each player of the game's list with team, ship position and
    // health, damage dealt and the objectives' status, and the creeps alive.
    static void Watch()
    {
        var mode = UnityEngine.Object.FindObjectOfType<GameMode>();
        if (mode == null || mode.m_MatchTimer == null) return;
        var line = new System.Text.StringBuilder("[watch] clock " + mode.GetRemainingGameTime().ToString("0") + "s left;");
        System.Collections.ArrayList players = null;
        Messenger<System.Collections.ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
        foreach (PlayerNode p in players ?? new System.Collections.ArrayList())
        {
            Spawnable ship = p.m_SpawnedObject?.m_ShipInstance;
            line.Append(" " + (p.m_IsMe ? "me" : p.m_IsBot ? "bot" : "player") + p.Metrics.EndAccountID + "/t" + p.Metrics.Team + (ship == null ? " -" : " (" + ship.transform.position.x.ToString("0") + "," + ship.transform.position.y.ToString("0") + ") hp" + Health(ship.gameObject))
                + " dmg" + p.Metrics.Totals.DamageDealt + ObjectiveScenes.Status(p, ship));
        }
        line.Append(" creeps " + ShipPrefabs.CreepsAlive() + ModeScenes.Watch());
        Console.WriteLine(line.Append(HudScenes.Watch()));
    }

    static bool InView(string target)
    {
        if (target.StartsWith("key:") || target.StartsWith("type:") || target.StartsWith("pad:")) return true;
        bool drag = target.StartsWith("press:") || target.StartsWith("slide:");
        string name = target.StartsWith("press:") ? target.Substring(6) : target.StartsWith("slide:") ? target.Substring(6, target.IndexOf('=') - 6) : target.Substring(0, target.LastIndexOf('.'));
        GameObject go = SceneKit.Find(name);
        return HudScenes.InView(go) && AdventureScenes.InView(name) && SocialScenes.InView(name) && (drag || Shown(go, target.Substring(name.Length + 1)));
    }

    // A method the object's buttons invoke is pressed once one of them shows (the end panel's Continue shows once the server has saved the match; an act stage's Play while it can be played; a disabled one, as the evolve under three copies, waits);
    // a tap once its control takes it (a scoreboard row's report button is disabled on the player's own row and bots').
    static bool Shown(GameObject go, string method)
    {
        AutoSpriteControlBase[] controls = method == "Tap" ? go.GetComponents<AutoSpriteControlBase>() : Array.FindAll(go.GetComponentsInChildren<UIButton>(true), b => b.methodToInvoke == method);
        return controls.Length == 0 || Array.Exists(controls, c => c.gameObject.activeInHierarchy && c.controlIsEnabled && !c.IsHidden());
    }

    static void Aim()
    {
        InputHandler hand = UnityEngine.Object.FindObjectOfType<InputHandler>();
        if (hand == null || Camera.main == null) return;
        Spawnable me = hand.m_GameObjectToControl.GetComponent<Spawnable>(), target = null;
        foreach (Spawnable s in UnityEngine.Object.FindObjectsOfType<Spawnable>())
            if (s.m_Team != me.m_Team && s.m_Team >= 0 && s.GetComponent<EnergyPool>() != null
                && (target == null || (s.transform.position - me.transform.position).sqrMagnitude < (target.transform.position - me.transform.position).sqrMagnitude))
                target = s;
        if (target != null) Input.SetMousePosition(Camera.main.WorldToScreenPoint(target.transform.position));
    }

    static float Health(GameObject ship)
    {
        EnergyPool.Type type = EnergyPool.Type.HEALTH;
        float health = 0f;
        Messenger<EnergyPool.Type, float>.Broadcast(ship, "GetCurrentEnergy", ref type, ref health, true);
        return Mathf.Round(health);
    }

    static void Press(string target)
    {
        // "key:NAME" is a key of the keyboard, pressed for one frame (e.g. the next key a rebinding waits for).
        if (target.StartsWith("key:")) { Console.WriteLine("[press] " + target); SceneKit.Key(target.Substring(4)); return; }
        // "type:TEXT" types TEXT on the keyboard and then Enter: the focused text field (EZ GUI's focus) takes it and commits it.
        if (target.StartsWith("type:")) { Console.WriteLine("[press] " + target); Input.TypeText(target.Substring(5) + "\n"); PlayerLoop.RunFrames(1); return; }
        // "pad:AXIS=VALUE" flicks a gamepad stick, "pad:BUTTON" presses a gamepad button.
        if (target.StartsWith("pad:")) { Console.WriteLine("[press] " + target); SocialScenes.Pad(target.Substring(4)); return; }
        // "press:OBJECT" is the player's pointer pressed down on an EZ GUI control or panel where the mouse is (the minimap pings so while the ping key is held).
        if (target.StartsWith("press:"))
        {
            Console.WriteLine("[press] " + target);
            SceneKit.Find(target.Substring(6)).GetComponent<IUIObject>().OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS, devicePos = Input.mousePosition });
            return;
        }
        // "slide:OBJECT=VALUE" is an EZ GUI slider dragged to VALUE (0 to 1): its value-changed delegate and method run as on a drag.
        if (target.StartsWith("slide:"))
        {
            Console.WriteLine("[press] " + target);
            SceneKit.Find(target.Substring(6, target.IndexOf('=') - 6)).GetComponent<UISlider>().Value = float.Parse(target.Substring(target.IndexOf('=') + 1), System.Globalization.CultureInfo.InvariantCulture);
            return;
        }
        int dot = target.LastIndexOf('.');
        GameObject go = SceneKit.Find(target.Substring(0, dot));
        Console.WriteLine("[press] " + target + (go == null ? " (no such object)" : ""));
        // "Tap" is the finger on an EZ GUI control (a toggle row has no method of its own to call).
        if (go != null && target.EndsWith(".Tap") && go.GetComponent<AutoSpriteControlBase>() is AutoSpriteControlBase control)
            control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
        else if (go != null) go.SendMessage(target.Substring(dot + 1));
    }
}
