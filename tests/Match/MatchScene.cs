// Scene helpers for the match tests: a fresh offline world, objects with components, and ears that record broadcasts.
using System;
using System.Collections.Generic;
using UnityEngine;

static class MatchScene
{
    public static GameObject Ears;
    public static List<string> Errors;

    // A fresh world, offline (uLink not started) with the match statics the tests touch back at their defaults; exceptions logged by the engine are kept in Errors.
    public static void Reset()
    {
        UnityEngine.PlayerLoop.Reset();
        Time.timeScale = 1f;
        OfflineManager.SetOfflineMode(false);
        TutorialManager.SetTutorialActive(false);
        TutorialManager.sm_TutorialManagers.Clear();
        BasicEffect.m_BasicEffectVolumeScalar = 1f;
        LoadLevelUtility.isLoadingLevel = false;
        GameMode.GameOverCounter = 0;
        GlobalSettings.sAdventureMapName = string.Empty;   // not an adventure map
        Listen();
    }

    // The ears and the exceptions' record, in the world as it is (Reset clears it first).
    public static void Listen()
    {
        Ears = new GameObject("ears");
        UnityEngine.Object.DontDestroyOnLoad(Ears);
        var errors = Errors = new List<string>();
        Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) errors.Add(text + "\n" + stack); });
    }

    public static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    public static GameObject Inactive(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.SetActive(false);
        return go;
    }

    // An object built inactive (fields set before Awake), woken by Wake.
    public static T Off<T>(string name, GameObject parent = null) where T : Component => Inactive(name, parent).AddComponent<T>();

    public static T Wake<T>(T c) where T : Component { c.gameObject.SetActive(true); return c; }

    public static void Run(float seconds) => UnityEngine.PlayerLoop.RunFrames(Mathf.CeilToInt(seconds / PlayerLoop.FrameTime));

    // Records the broadcasts of a key (sent to all listeners, or to the given object).
    public static List<int> Count(string key) { var l = new List<int>(); Messenger.AddListener(Ears, key, () => l.Add(1)); return l; }
    public static List<T1> Record<T1>(string key) { var l = new List<T1>(); Messenger<T1>.AddListener(Ears, key, (ref T1 a) => l.Add(a)); return l; }
    public static List<(T1, T2)> Record<T1, T2>(string key) { var l = new List<(T1, T2)>(); Messenger<T1, T2>.AddListener(Ears, key, (ref T1 a, ref T2 b) => l.Add((a, b))); return l; }

    public static List<(T1, T2, T3, T4)> Record<T1, T2, T3, T4>(string key) { var l = new List<(T1, T2, T3, T4)>(); Messenger<T1, T2, T3, T4>.AddListener(Ears, key, (ref T1 a, ref T2 b, ref T3 c, ref T4 d) => l.Add((a, b, c, d))); return l; }

    // Answers a one-argument query (a broadcast whose listener fills the ref).
    public static void Answer<T1>(string key, T1 value, GameObject owner = null) => Messenger<T1>.AddListener(owner ?? Ears, key, (ref T1 a) => a = value);

    // Damage (negative) or healing sent to a unit's health, as a hit from the instigator would.
    public static void Hit(GameObject target, float delta, GameObject by = null)
    {
        var p = new EnergyPool.AlterEnergyParams { EnergyType = EnergyPool.Type.HEALTH, EnergyDelta = delta, Instigator = by, Team = 0, DamageDisplay = "" };
        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(target, "AlterEnergy", ref p, true);
    }

    public static void Tap(UIButton b, int frames = 1)
    {
        var p = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
        b.OnInput(ref p);
        UnityEngine.PlayerLoop.RunFrames(frames);
    }

    // A player of the match (its account and team), that may have left at a time, or a bot.
    public static PlayerNode Pilot(long id, int team, float leftAt = 0f, bool bot = false)
    {
        var p = new PlayerNode { m_IsBot = bot };
        p.Metrics.EndAccountID = id; p.Metrics.Team = team;
        if (leftAt > 0f) { p.SetDisconnected(true); p.Metrics.DisconnectTime = leftAt; }
        return p;
    }
}
