// Scene helpers for the match-end, tutorial, HUD and menu tests: a fresh offline world, objects, ears that record broadcasts, answers to queries.
using System.Collections.Generic;
using UnityEngine;

static class EndScene
{
    public static GameObject Ears;

    // A fresh offline world (uLink not started) with the match statics the tests touch back at their defaults.
    public static void Reset()
    {
        PlayerLoop.Reset();
        Time.timeScale = 1f;
        OfflineManager.SetOfflineMode(false);
        TutorialManager.SetTutorialActive(false);
        TutorialManager.sm_TutorialManagers.Clear();
        BasicEffect.m_BasicEffectVolumeScalar = 1f;
        LoadLevelUtility.isLoadingLevel = false;
        GameMode.GameOverCounter = 0;
        GlobalSettings.sAdventureMapName = string.Empty;   // not an adventure map
        Ears = new GameObject("ears");
        Object.DontDestroyOnLoad(Ears);
    }

    public static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    // An object built inactive (fields set before Awake), woken by Wake.
    public static T Off<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    public static T Wake<T>(T c) where T : Component { c.gameObject.SetActive(true); return c; }

    public static void Run(float seconds) => PlayerLoop.RunFrames(Mathf.CeilToInt(seconds / PlayerLoop.FrameTime));

    public static List<int> Count(string key) { var l = new List<int>(); Messenger.AddListener(Ears, key, () => l.Add(1)); return l; }
    public static List<T1> Record<T1>(string key) { var l = new List<T1>(); Messenger<T1>.AddListener(Ears, key, (ref T1 a) => l.Add(a)); return l; }
    public static List<(T1, T2)> Record<T1, T2>(string key) { var l = new List<(T1, T2)>(); Messenger<T1, T2>.AddListener(Ears, key, (ref T1 a, ref T2 b) => l.Add((a, b))); return l; }

    // Answers a one-argument query (a broadcast whose listener fills the ref).
    public static void Answer<T1>(string key, T1 value, GameObject owner = null) => Messenger<T1>.AddListener(owner ?? Ears, key, (ref T1 a) => a = value);

    // The web API's option answers for the local user: the options that exist, and those the user has (with counts).
    public static void Options(Dictionary<int, QuavaVoAPIModels.Option> options, Dictionary<int, int> owned)
    {
        Messenger<int, QuavaVoAPIModels.Option>.AddListener(Ears, "EndAPI:GetOption", (ref int id, ref QuavaVoAPIModels.Option o) => options.TryGetValue(id, out o));
        Messenger<int, int, bool>.AddListener(Ears, "EndAPI:HasOption", (ref int id, ref int user, ref bool has) => has = owned.ContainsKey(id));
        Messenger<int, QuavaVoAPIModels.UserOption>.AddListener(Ears, "EndAPI:GetUserOption", (ref int id, ref QuavaVoAPIModels.UserOption u) =>
            u = owned.TryGetValue(id, out int n) ? new QuavaVoAPIModels.UserOption { OptionID = id, Count = n } : null);
    }

    public static void Tap(UIButton b, int frames = 1)
    {
        var p = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
        b.OnInput(ref p);
        PlayerLoop.RunFrames(frames);
    }
}
