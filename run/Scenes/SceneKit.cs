// Start program: how a scene is made — its objects are built inactive with their serialized values, then woken together as Unity loads a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class SceneKit
{
    static List<GameObject> s_Roots;

    /// <summary>Registers a scene: build makes its objects; they get Awake/OnEnable once all exist.</summary>
    public static void Scene(string name, Action build) => PlayerLoop.RegisterScene(name, () =>
    {
        Console.WriteLine("[scene] " + name);
        var outer = s_Roots;
        var roots = s_Roots = new List<GameObject>();
        try { build(); }
        finally { s_Roots = outer; }
        foreach (GameObject go in roots) go.SetActive(true);
    });

    /// <summary>A scene object by name, as a press names it: "NAME#N" is the Nth object of that name (a list's rows are clones of one
    /// prefab: the map vote's third row is "MapRow(Clone)#3").</summary>
    public static GameObject Find(string name)
    {
        int hash = name.LastIndexOf('#');
        if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out int n)) return GameObject.Find(name);
        Transform[] all = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == name.Substring(0, hash));
        return n >= 1 && n <= all.Length ? all[n - 1].gameObject : null;
    }

    /// <summary>A key of the keyboard pressed for one frame, as a press's "key:NAME" (e.g. the next key a rebinding waits for).</summary>
    public static void Key(string name)
    {
        var key = (KeyCode)Enum.Parse(typeof(KeyCode), name);
        Input.SetKey(key, true);
        PlayerLoop.RunFrames(1);
        Input.SetKey(key, false);
    }

    /// <summary>A scene object (a root unless a parent is given).</summary>
    public static GameObject Obj(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        else if (s_Roots != null) { go.SetActive(false); s_Roots.Add(go); }
        return go;
    }

    /// <summary>Adds a component with what Unity's serializer gives it (no null arrays, strings or serializable members), then the scene's values.</summary>
    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        Serialized(c, 0);
        set?.Invoke(c);
        return c;
    }

    public static T Add<T>(string name, Action<T> set = null) where T : Component => Add(Obj(name), set);

    /// <summary>A serialized plain value (an array element of a component, say) as Unity's serializer makes it, then the scene's values.</summary>
    public static T Value<T>(Action<T> set) where T : class
    {
        var v = (T)New(typeof(T), 0);
        set(v);
        return v;
    }

    static void Serialized(object o, int depth)
    {
        for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsLiteral || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(o);
                if (v is Array a && a.Rank == 1)
                {
                    for (int i = 0; i < a.Length; i++) if (a.GetValue(i) == null) a.SetValue(New(ft.GetElementType(), depth), i);
                    continue;
                }
                if (v != null) continue;
                if (ft == typeof(string)) f.SetValue(o, "");
                else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                else f.SetValue(o, New(ft, depth));
            }
    }

    // A value of a plain serializable class (what Unity makes for a serialized member), else null.
    static object New(Type t, int depth)
    {
        if (t == typeof(string)) return "";
        if (depth >= 3 || !t.IsClass || typeof(UnityEngine.Object).IsAssignableFrom(t) || !t.IsSerializable
            || typeof(Delegate).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null) return null;
        object v = Activator.CreateInstance(t);
        Serialized(v, depth + 1);
        return v;
    }
}
