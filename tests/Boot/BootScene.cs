// Shared helpers for the Boot tests: a fresh world, message ears, button taps, and a tiny web server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

// Base of the Boot test classes: each test leaves the shared state as it found it.
public abstract class BootTest : IDisposable
{
    public void Dispose() => BootScene.Cleanup();
}

static class BootScene
{
    // A fresh world; the game's "first instance" statics are cleared so singletons start again.
    public static void Reset()
    {
        UnityEngine.PlayerLoop.Reset();
        Handle = "Bob";
        Static(typeof(QuavaVoAPI), "m_Init", false);
        QuavaVoAPICache.Reset();
        Static(typeof(LocalizationManager), "s_Init", false);
        Static(typeof(LocalizationManager), "s_LocalizedStrings", null);
        LocalizationManager.SetLocale(QuavaVo.Localization.Locale.en);
        LocalizationManager.CurrentChatLocale = QuavaVo.Localization.Locale.xx;
        QuavaVoAPICache.DiskCacheEnabled = false;
        Static(typeof(PanelLoading), "m_Init", false);
        Static(typeof(MissionManager), "m_Init", false);
        Static(typeof(TitanPassExcluder), "s_TitanPassExists", null);
        Static(typeof(MissionManager), "m_CurrentMission", null);
        Static(typeof(MissionManager), "m_PreviousMissionID", 0);
        Static(typeof(MainMenuManager), "m_FirstTimeThisSession", true);
        Static(typeof(JavaScriptCommunicator), "m_Init", false);
        PlayerPrefs.DeleteAll();
        Static(typeof(PlatformExtraInfo), "s_PlatformOverride", PlatformExtraInfo.Platform.AUTO);
        PlatformExtraInfo.SetPlatformOverride(PlatformExtraInfo.Platform.STANDALONE_WIN);
        Static(typeof(GlobalSettings), "s_Init", false);
        Static(typeof(GlobalSettings), "s_LoadedFromApi", false);
        Static(typeof(GlobalSettings), "m_PlayerSettings", new GlobalSettings.PlayerSettings());
    }

    // A text label as a scene holds it (serialized arrays are empty, not null).
    public static SpriteText Label(string key, Transform parent = null)
    {
        var go = new GameObject(key);
        go.transform.parent = parent;
        var text = go.AddComponent<SpriteText>();
        if (key != null) { var l = go.AddComponent<Localized>(); l.m_LocaleOverrides = new LocaleOverrides[0]; l.m_LocalizationStringCode = key; }
        return text;
    }

    // The web API signed in as user 42 (Bob, level 5, 100 crystals) against a local server that also serves the
    // given options and answers other paths with more(path, query, body) (404 when it gives null).
    public static string Handle = "Bob";
    public static BootWebServer SignIn(string options, Func<string, string, string, string> more = null, string user = "\"Lvl\":5,\"IgcBalance\":100")
    {
        var server = new BootWebServer((path, q, b) =>
        {
            if (path == "account") return (200, "{\"success\":true,\"UserInfo\":{\"EndAccountID\":42,\"Handle\":\"" + Handle + "\"," + user + "}}");
            if (path == "options") return (200, "{\"success\":true,\"Options\":[" + options + "]}");
            string reply = more?.Invoke(path, q, b);
            return reply == null ? (404, "") : (200, reply);
        });
        var heard = Hear("EndAPI:LoadOptionsComplete");
        Messenger<string>.AddListener(new GameObject("ears"), "EndAPI:LoadOptionsError", (ref string e) => heard.Add(e));
        BootApiTests.StartApi(server.Url, 42, api => api.m_OptionsLoading = QuavaVoAPI.LoadStyle.PRELOAD);
        RunUntil(() => heard.Count > 0);
        return server;
    }

    // Points the Resources folder at a folder holding the game's word list ("badwords") for the duration of run.
    public static void WithBadWords(string json, Action run)
    {
        string old = Resources.Folder, dir = Path.Combine(Path.GetTempPath(), "boot-res-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "badwords.json"), json);
        Resources.Folder = dir;
        Resources.Load<TextAsset>("badwords");   // read as text, in place of any blank stand-in an earlier load left
        Static(typeof(ProfanityFilter), "m_Init", false);   // a filter an earlier test started reads the list again
        try { run(); }
        finally
        {
            Resources.Folder = old;
            Static(typeof(ProfanityFilter), "m_Init", false);
            Static(typeof(ProfanityFilter), "m_Profanity", null);
        }
    }

    // Puts back the shared state the Boot tests change, so that later tests start as a fresh program would.
    static readonly int s_StartQuality = QualitySettings.GetQualityLevel();
    public static void Cleanup()
    {
        Reset();
        QualitySettings.SetQualityLevel(s_StartQuality);
        Static(typeof(PlatformExtraInfo), "s_PlatformOverride", PlatformExtraInfo.Platform.AUTO);
        Static(typeof(QuavaVoAPI), "s_Instance", null);
        Static(typeof(GlobalSettings), "mySelf", null);
        Static(typeof(InputAdapter), "sm_This", null);
        Static(typeof(cInputInitializer), "sm_This", null);
        foreach (string map in new[] { "sm_KeyCTMBindIDs", "sm_KeyLegacyBindIDs", "sm_KeyJoystickBindIDs" })
            Static(typeof(InputAdapter), map, new Dictionary<Constants.KeyBindID, string>());
        InputAdapter.SetCurrentInputMode(InputAdapter.InputType.Input_CTM);
        QuavaVoAPI.m_Url = null;
        JavaScriptCommunicator.m_UserInfo = null;
        QuavaVoAPICache.DiskCacheEnabled = true;
        Time.fixedDeltaTime = 0.02f;
        AudioListener.volume = 1f;
        UnityEngine.PlayerLoop.Reset();
    }

    public static void Static(Type t, string field, object value)
        => t.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);

    public static T Add<T>(string name = null) where T : Component
        => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

    // Records the no-argument broadcasts of the given keys, in order.
    public static List<string> Hear(params string[] keys)
    {
        var heard = new List<string>();
        var ears = new GameObject("ears");
        foreach (string k in keys) { string key = k; Messenger.AddListener(ears, key, () => heard.Add(key)); }
        return heard;
    }

    // The message boxes asked for (MessageBoxCustom): the box's ID, who its accept calls back and the method.
    public static List<(string id, MonoBehaviour who, string yes)> Boxes()
    {
        var boxes = new List<(string, MonoBehaviour, string)>();
        Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(new GameObject("boxes"), "MessageBoxCustom",
            (ref string id, ref MonoBehaviour who, ref string yes, ref string no, ref string text, ref string buttons) => boxes.Add((id, who, yes)));
        return boxes;
    }

    public static void Tap(AutoSpriteControlBase b)
    {
        var p = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
        b.OnInput(ref p);
        UnityEngine.PlayerLoop.RunFrames(1);
    }

    // Runs frames (about 2 ms of wall time each, so web replies can arrive) until cond holds.
    public static bool RunUntil(Func<bool> cond, int frames = 1500)
        => UnityEngine.PlayerLoop.RunUntil(() => { Thread.Sleep(2); return cond(); }, frames);
}

// A small HTTP server for the web API tests: answers each request with reply(path, query, body).
sealed class BootWebServer : IDisposable
{
    readonly HttpListener m_Listener = new HttpListener();
    public readonly List<string> Requests = new List<string>();
    public readonly string Url;
    public Func<string, string, string, (int, string)> Reply;

    public BootWebServer(Func<string, string, string, (int, string)> reply)
    {
        Reply = reply;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        m_Listener.Prefixes.Add(Url);
        m_Listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext c;
            try { c = m_Listener.GetContext(); } catch { return; }
            string body = new StreamReader(c.Request.InputStream).ReadToEnd();
            string path = c.Request.Url.AbsolutePath.TrimStart('/');
            string query = Uri.UnescapeDataString(c.Request.Url.Query);
            lock (Requests) Requests.Add(path + query);
            try
            {
                var (status, text) = Reply(path, query, body);
                byte[] data = Encoding.UTF8.GetBytes(text);
                c.Response.StatusCode = status;
                c.Response.OutputStream.Write(data, 0, data.Length);
                c.Response.Close();
            }
            catch (Exception) { }
        }
    }

    public int Count(string path) { lock (Requests) return Requests.FindAll(r => r == path || r.StartsWith(path + "?")).Count; }

    public void Dispose() { m_Listener.Stop(); m_Listener.Close(); }
}
