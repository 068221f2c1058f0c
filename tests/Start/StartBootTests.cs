// From the start: the start program's own scenes boot the client against the backend stand-in (a child process on a free port; the online queue with the lobby and game server as the network tests start them).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StartBootTests : IClassFixture<StartBootTests.Backend>, IDisposable
{
    /// <summary>
    /// A class fixture: xUnit creates it once and shares it across every test in this class. It
    /// runs the stubs/Backend project with dotnet run on a free port.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        public readonly int Port;
        readonly Process m_Process;

        public Backend()
        {
            // Port 0 asks the OS for a free loopback port. The listener is stopped at once, so the
            // backend can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // Arguments after "--" go to the backend program, not to dotnet run.
            m_Process = Process.Start(new ProcessStartInfo("dotnet", $"run --project \"{Path.Combine(Repo(), "stubs", "Backend")}\" -- {Port}") { RedirectStandardOutput = true });
            string line;
            // Blocks until the backend prints a line containing "listening". The loop also ends
            // when output closes, so a backend that exits early does not hang here.
            while ((line = m_Process.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
        }

        /// <summary>
        /// Kills the whole process tree, since dotnet run starts the backend as a child process.
        /// </summary>
        public void Dispose() => m_Process.Kill(true);
    }

    readonly Backend m_Backend;
    /// <summary>
    /// Field initializers run before the constructor body, so this keeps the path from before the
    /// temp folder replaces it; Dispose puts it back.
    /// </summary>
    readonly string m_DataPath = Application.persistentDataPath;

    // The client's own data folder (the web API's disk cache), as a client started with its own TMPDIR has.
    public StartBootTests(Backend backend)
    {
        m_Backend = backend;
        Application.persistentDataPath = Directory.CreateTempSubdirectory("start-boot").FullName;
    }

    static string Repo([CallerFilePath] string f = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f), "..", ".."));

    /// <summary>
    /// Undoes each test's global changes: pacing, the temp data folder, the Steam user, loaded
    /// singletons and the boot scene's state.
    /// </summary>
    public void Dispose()
    {
        PlayerLoop.Paced = false;
        Directory.Delete(Application.persistentDataPath, true);
        Application.persistentDataPath = m_DataPath;
        ManagedSteam.SteamUser.LoggedOnUser = 0;
        MakeSingleton._LoadedSingletons.Clear();
        BootScene.Cleanup();
    }

    // A start of the client as run/Program does it (a new process: the game's once-per-process statics cleared), run until done.
    bool Start(ulong steamUser, Func<bool> done, bool checkTutorial = true, bool samePrefs = false)
    {
        // Saving first makes the prefs file hold what the last start changed, and it is read
        // before BootScene.Reset can clear it.
        PlayerPrefs.Save();
        string prefs = samePrefs ? File.ReadAllText(PlayerPrefs.FilePath) : null;
        BootScene.Reset();
        if (prefs != null)   // the same machine: the player's preferences stay
        {
            File.WriteAllText(PlayerPrefs.FilePath, prefs);
            // The file is written back, and the cached values are set to null so the new start
            // reads them from the file.
            BootScene.Static(typeof(PlayerPrefs), "s_Values", null);
        }
        // These statics are set back to the values a new process starts with, so the boot runs its
        // one-time setup again.
        BootScene.Static(typeof(cInputInitializer), "sm_This", null);
        BootScene.Static(typeof(InputAdapter), "sm_This", null);
        BootScene.Static(typeof(QuavaVoStartup), "m_Init", false);
        BootScene.Static(typeof(QuavaVoStartup), "m_LoadedGlobalSettings", false);
        BootScene.Static(typeof(PlatformExtraInfo), "s_Init", false);
        MakeSingleton._LoadedSingletons.Clear();
        ManagedSteam.SteamUser.LoggedOnUser = steamUser;
        BootScenes.Register(new BootScenes.Options { ApiUrl = $"http://127.0.0.1:{m_Backend.Port}/", CheckTutorial = checkTutorial });
        ZoneScenes.Register();
        Application.LoadLevel("Zone-Startup");
        PlayerLoop.Paced = true;   // web requests take wall-clock time; game-time timeouts must not outrun them
        // True only if done() holds within 900 frames.
        return PlayerLoop.RunUntil(done, 900);
    }

    /// <summary>
    /// A missing start-up object also counts as menu up: null != true is true.
    /// </summary>
    static bool MenuUp() => UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null && UnityEngine.Object.FindObjectOfType<QuavaVoStartup>()?.m_loadingPanel.gameObject.activeSelf != true;

    static PanelMessageBox Box(string id) => GameObject.Find(id)?.GetComponent<PanelMessageBox>();

    static bool Shown(string id) => Box(id) != null && Box(id).gameObject.activeInHierarchy;

    // The tutorial zone plays offline; the menu it leaves for is online again: the same session's co-op room is queued by the lobby (its match on the game server: the match cycle test).
    [Fact]
    public void NewUserGetsTheTutorialOnceAndThenTheMenu_WhichQueuesOnlineInTheSameSession()
    {
        // The whole online setup: a backend child process, plus a lobby, a server and clients,
        // each in its own world.
        using (var host = new RunHost())
        {
            host.Start("lobby");
            host.Start("server");
            RunWorld client = host.Start("client", 77, tutorial: true);
            // Press returns false until the button is found and in view, so Until retries it every
            // frame.
            Assert.True(host.Until(() => (bool)client.Call("Press", "TutorialWelcome.Skip")), "a new user's first start did not reach the tutorial");
            Assert.True(host.Until(() => (bool)client.Call("Press", "MessageBox_TutorialSkip.OnAccept")));
            Assert.True(host.Press("MainMenu.ConfirmedTeamWithAICoop", client), "skipping the tutorial did not reach the menu");
            Assert.True(host.Press("MainMenu.OnReady", client));
            Assert.True(host.UntilLogged("Received 'Add To Queue' From Lobby"), "the menu after the tutorial is not online");

            // A second start by the same user 77. The backend now knows this user, so it goes to
            // the menu, and the log shows the tutorial scene loaded once in all.
            RunWorld again = host.Start("client", 77, tutorial: true);
            Assert.True(host.Until(() => (bool)again.Call("MenuUp")), "the second start did not reach the menu");
            Assert.Equal(1, host.Count("[scene] Zone-Tutorial"));
        }
    }

    [Fact]
    public void WithoutASteamUserTheLoginBoxShowsAndClosingItQuits()
    {
        // Steam user 0 means nobody is signed in.
        Assert.True(Start(0, () => Shown("MessageBox_Login")), "no login box");
        PanelMessageBox box = Box("MessageBox_Login");
        Assert.Contains("(Steam Error)", box.m_MessageText.Text);
        // The accept button is hidden, so cancel is the only way out.
        Assert.False(box.m_AcceptButton.gameObject.activeSelf);
        bool open = false;
        string id = "MessageBox_Login";
        // The listener writes its answer into open through the ref argument.
        Messenger<string, bool>.BroadcastToAllListeners("IsMessageBoxOpen", ref id, ref open);
        Assert.True(open);
        BootScene.Tap(box.m_CancelButton);
        Assert.True(PlayerLoop.RunUntil(() => PlayerLoop.QuitRequested, 30));
    }

    [Fact]
    public void TheMenuSpeaksTheLanguageFileTheBackendNames()
    {
        Assert.True(Start(78, MenuUp, checkTutorial: false));
        GameObject.Find("MainMenu").SendMessage("ShowMultiplayerMenu");   // no lobby here: the menu says so in a box
        Assert.True(Shown("MessageBox_YesNo"));
        Assert.Equal("There is no connection with the server right now. Please try again later.", Box("MessageBox_YesNo").m_MessageText.Text);
        // Both texts come from the language file the backend names.
        Assert.Equal("OK", Box("MessageBox_YesNo").m_CancelButton.Text);
    }

    [Fact]
    public void AKeyReboundFromTheOptionsReadsBackOnTheNextStart()
    {
        Assert.True(Start(79, MenuUp, checkTutorial: false));
        GameObject.Find("MainMenu").SendMessage("ShowOptionsMenu");
        PlayerLoop.RunFrames(1);
        BootScene.Tap(UnityEngine.Object.FindObjectOfType<PanelOptions>().m_KeyBindButton);
        PlayerLoop.RunFrames(2);
        var row = GameObject.Find("RebindRow(Clone)").GetComponent<RebindControlsItemContainer>();   // the first row, as the player's press finds it
        Assert.False(string.IsNullOrEmpty(row.m_KeyNameText.Text));
        BootScene.Tap(row.m_PrimaryButton);
        PlayerLoop.RunFrames(1);
        Input.SetKey(KeyCode.F, true);
        PlayerLoop.RunFrames(2);
        Assert.True(InputAdapter.GetKey(Constants.KeyBindID.KeyFireDragonPrimary));   // the key the match's scheme (click-to-move on desktop) fires with
        Input.SetKey(KeyCode.F, false);
        Assert.Equal("F", row.m_PrimaryKeyNameText.Text);
        // Finds the entry whose column 1 reads "F" and keeps its column 0 text as the key to look
        // it up by after the restart.
        string binding = cInput.GetText(Enumerable.Range(0, cInput.length).First(i => cInput.GetText(i, 1) == "F"), 0);

        Assert.True(Start(79, MenuUp, checkTutorial: false, samePrefs: true));
        // The same entry, found by its column 0 text, still reads "F" after a start that kept the
        // prefs file.
        Assert.Equal("F", cInput.GetText(Enumerable.Range(0, cInput.length).First(i => cInput.GetText(i, 0) == binding), 1));
    }

    [Fact]
    public void LoadingShowsTheBootProgressAndEachPlayerOfTheBattle()
    {
        Assert.True(Start(80, MenuUp, checkTutorial: false));
        QuavaVoStartup startup = UnityEngine.Object.FindObjectOfType<QuavaVoStartup>();
        // By the time the menu is up, the boot bar reads at least 0.9, shows the same text as the
        // percent label, and is hidden.
        Assert.True(startup.m_LoadProgressBar.Value >= 0.9f);
        Assert.Equal(startup.m_LoadProgressBar.Text, startup.m_loadingPercent.Text);
        Assert.EndsWith("%", startup.m_loadingPercent.Text);
        Assert.False(startup.m_LoadProgressBar.gameObject.activeSelf);

        GameObject.Find("MainMenu").SendMessage("JoinGameBox_SinglePlayer");
        PlayerLoop.RunFrames(2);
        GameObject.Find("MainMenu").SendMessage("OnReady");
        PanelLoading loading = UnityEngine.Object.FindObjectOfType<PanelLoading>();
        // Five friendlies and five enemies: the ten players of the single-player battle.
        Assert.True(PlayerLoop.RunUntil(() => loading._friendlies.Count == 5 && loading._enemies.Count == 5, 300), "the loading panel did not list the ten players");
        // Unity's == counts a destroyed object as null, so this waits for the panel to be
        // destroyed.
        Assert.True(PlayerLoop.RunUntil(() => loading == null, 900), "the loading panel was not dismissed once the match began");
    }
}
