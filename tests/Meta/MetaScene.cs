// Scene helpers for the meta-game tests: an "api" object answers the EndAPI queries (as QuavaVoAPI would) and records broadcasts.
using System;
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;

/// <summary>
/// Every listener hangs on Api, and Reset makes a new one. Answers read Options and User at query
/// time, so tests may change them after Reset.
/// </summary>
static class MetaScene
{
    public static GameObject Api;
    public static Dictionary<int, Option> Options;
    public static UserRecord User;

    public static void Reset()
    {
        UnityEngine.PlayerLoop.Reset();
        Api = new GameObject("api");
        Options = new Dictionary<int, Option>();
        User = new UserRecord();
        // An unknown id leaves the caller's value as it was.
        Messenger<int, Option>.AddListener(Api, "EndAPI:GetOption", (ref int id, ref Option o) => { if (Options.TryGetValue(id, out Option f)) o = f; });
        Messenger<UserRecord>.AddListener(Api, "EndAPI:GetUserInfo", (ref UserRecord u) => u = User);
        Messenger<bool>.AddListener(Api, "EndAPI:IsUserLoaded", (ref bool b) => b = true);
        // An unknown id leaves the caller's value as it was.
        Messenger<int, UserOption>.AddListener(Api, "EndAPI:GetUserOption", (ref int id, ref UserOption u) => { if (Options.TryGetValue(id, out Option o)) u = o.UserValues; });
        Messenger<string, Dictionary<int, Option>>.AddListener(Api, "EndAPI:GetOptionsByType", (ref string t, ref Dictionary<int, Option> d) =>
        {
            // A new dictionary is built per query, so callers can change it without touching
            // Options.
            d = new Dictionary<int, Option>();
            foreach (Option o in Options.Values) if (o.Type == t) d[o.OptionID] = o;
        });
        // The second argument is ignored. has is true only for a known, unlocked option.
        Messenger<int, int, bool>.AddListener(Api, "EndAPI:HasOption", (ref int id, ref int p, ref bool has) => has = Options.TryGetValue(id, out Option o) && o.UserValues.Unlocked);
    }

    // Sets a static field of the game (for state that tests must set up or clean up).
    public static object Static(Type t, string field, object value)
    {
        // A misspelled field makes GetField return null, so the next line throws. The old value is
        // returned so the caller can restore it.
        var f = t.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        object old = f.GetValue(null);
        f.SetValue(null, value);
        return old;
    }

    public static Option Opt(int id, string type, int igc = 0, int pc = 0, bool owned = false, int count = 0)
    {
        var o = new Option { OptionID = id, Type = type, Name = type + id, IgcCost = igc, PcCost = pc, Extras = new Dictionary<string, string>(),
            UserValues = new UserOption(id) { Unlocked = owned, Count = count } };
        // This replaces any option with the same id. Name is type plus id, e.g. "stage120".
        return Options[id] = o;
    }

    public static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    // A GameObject that wakes (Awake/OnEnable) only when Wake is called, so fields read in Awake can be set first.
    public static GameObject Asleep(string name) { var go = new GameObject(name); go.SetActive(false); return go; }
    /// <summary>
    /// One frame after activation, so the component's start-up has run before the test goes on.
    /// </summary>
    public static void Wake(GameObject go) { go.SetActive(true); UnityEngine.PlayerLoop.RunFrames(1); }

    /// <summary>
    /// Recorder lists fill as broadcasts arrive, so an assertion sees everything sent up to that
    /// point. They listen on the current Api only.
    /// </summary>
    public static List<object[]> Record(string key) { var l = new List<object[]>(); Messenger.AddListener(Api, key, () => l.Add(new object[0])); return l; }
    public static List<T1> Record<T1>(string key) { var l = new List<T1>(); Messenger<T1>.AddListener(Api, key, (ref T1 a) => l.Add(a)); return l; }
    public static List<(T1, T2)> Record<T1, T2>(string key) { var l = new List<(T1, T2)>(); Messenger<T1, T2>.AddListener(Api, key, (ref T1 a, ref T2 b) => l.Add((a, b))); return l; }
    public static List<(T1, T2, T3)> Record<T1, T2, T3>(string key) { var l = new List<(T1, T2, T3)>(); Messenger<T1, T2, T3>.AddListener(Api, key, (ref T1 a, ref T2 b, ref T3 c) => l.Add((a, b, c))); return l; }
    public static List<(T1, T2, T3, T4)> Record<T1, T2, T3, T4>(string key) { var l = new List<(T1, T2, T3, T4)>(); Messenger<T1, T2, T3, T4>.AddListener(Api, key, (ref T1 a, ref T2 b, ref T3 c, ref T4 d) => l.Add((a, b, c, d))); return l; }
    public static List<(T1, T2, T3, T4, T5)> Record<T1, T2, T3, T4, T5>(string key) { var l = new List<(T1, T2, T3, T4, T5)>(); Messenger<T1, T2, T3, T4, T5>.AddListener(Api, key, (ref T1 a, ref T2 b, ref T3 c, ref T4 d, ref T5 e) => l.Add((a, b, c, d, e))); return l; }

    // The message boxes asked for (MessageBoxCustom: type, script, accept, cancel, text, buttons): who to call back on accept.
    public static List<(MonoBehaviour script, string accept)> Boxes()
    {
        var l = new List<(MonoBehaviour, string)>();
        Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(Api, "MessageBoxCustom",
            (ref string t, ref MonoBehaviour s, ref string a, ref string c, ref string m, ref string b) => l.Add((s, a)));
        return l;
    }

    // A tap on a button, then a frame so that its method runs.
    public static void Tap(UIButton b)
    {
        var p = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
        b.OnInput(ref p);
        UnityEngine.PlayerLoop.RunFrames(1);
    }

    public static UIButton Button(MonoBehaviour script, string method, GameObject parent = null)
    {
        UIButton b = Add<UIButton>(method, parent);
        b.scriptWithMethodToInvoke = script;
        b.methodToInvoke = method;
        return b;
    }
}
