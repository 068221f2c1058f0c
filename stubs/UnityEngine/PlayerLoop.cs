// Part of the UnityEngine stand-in: the host's player loop. PlayerLoop.RunFrames(n) is the one entry for the start program and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        static readonly List<(string name, bool additive, AsyncOperation op)> s_Loads = new List<(string, bool, AsyncOperation)>();
        internal static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        internal static bool s_MakingAsset;
        static int s_Phase;
        const int PhaseUpdate = 1, PhaseEnd = 3;

        class InvokeEntry { public MonoBehaviour mb; public string name; public float at, repeat; public bool dead; }

        /// <summary>Seconds of game time each frame lasts (before Time.timeScale).</summary>
        public static float FrameTime = 1f / 60f;
        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>When true, each frame waits until FrameTime of wall-clock time has passed (for the start program).</summary>
        public static bool Paced;
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        static double s_LastFrame;

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                if (Paced)
                {
                    double wait = s_LastFrame + FrameTime - s_Clock.Elapsed.TotalSeconds;
                    if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                    s_LastFrame = Math.Max(s_LastFrame + FrameTime, s_Clock.Elapsed.TotalSeconds - FrameTime);
                }
                Frame();
            }
        }

        /// <summary>Runs frames until the condition holds (checked after each frame) or maxFrames ran; true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++) { RunFrames(1); if (condition()) return true; }
            return false;
        }

        /// <summary>Registers a scene: Application.LoadLevel(name) runs build, which creates the scene's objects.</summary>
        public static void RegisterScene(string name, Action build)
        {
            s_Scenes.RemoveAll(s => s.Key == name);
            s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Makes a prefab (an asset outside the scene that gets no messages); GameObjects made inside build are part of it.</summary>
        public static GameObject MakePrefab(string name, Action<GameObject> build = null)
        {
            bool was = s_MakingAsset;
            s_MakingAsset = true;
            try
            {
                var go = new GameObject(name, true);
                build?.Invoke(go);
                return go;
            }
            finally { s_MakingAsset = was; }
        }

        /// <summary>Sends a message (e.g. OnApplicationPause) to every active script.</summary>
        public static void SendToAll(string message, object arg = null)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Messages.Call(mb, message, arg);
        }

        /// <summary>Does what Unity does on quitting: OnApplicationQuit to every script.</summary>
        public static void Quit()
        {
            if (s_QuitSent) return;
            s_QuitSent = true;
            SendToAll("OnApplicationQuit");
        }
        static bool s_QuitSent;

        /// <summary>Forgets every object, timer and coroutine and restarts time (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            s_Objects.Clear(); s_Behaviours.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear();
            s_Invokes.Clear(); s_Destroys.Clear(); s_Loads.Clear();
            QuitRequested = s_QuitSent = false;
            Time.ResetClock();
            Input.ResetState();
            Application.s_LoadedLevel = 0; Application.s_LoadedLevelName = "";
        }

        static void Frame()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            ProcessLoads();
            RunStarts();
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time && Time.fixedDeltaTime > 0f)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                CallAll("FixedUpdate");
                Rigidbody.StepAll(Time.fixedDeltaTime);
                Physics.Contacts();
                Time.s_InFixed = false;
            }
            RunStarts();
            CallAll("Update");
            RunInvokes();
            RunCoroutines(PhaseUpdate);
            CallAll("LateUpdate");
            Graphics.Drawn.Clear();
            CallAll("OnGUI");
            RunCoroutines(PhaseEnd);
            ProcessDestroys();
            Input.EndFrame();
            if (QuitRequested) Quit();
        }

        static void CallAll(string message)
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = s_Behaviours[i];
                if (mb.m_Destroyed || !mb.m_Live || !mb.m_Started) continue;
                MethodInfo m = Messages.FindNoArg(mb.GetType(), message);
                if (m != null) Messages.Invoke(mb, m, null);
            }
        }

        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started) continue;
                    if (!mb.m_Live) continue;   // queued again when enabled
                    mb.m_Started = true;
                    Messages.Lifecycle(mb, "Start");
                }
            }
        }

        // ---- objects and lifecycle ----
        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject go in s_Objects.ToArray()) if (!go.m_Destroyed) yield return go;
        }
        internal static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject go in AllObjects()) if (go.transform.m_Parent == null) yield return go;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (GameObject go in AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        // An array whose runtime type is the asked type (as Unity returns), so "as X[]" works.
        internal static T[] Typed<T>(IList<T> items, Type type)
        {
            Type el = typeof(T).IsAssignableFrom(type) && !type.IsInterface ? type : typeof(T);
            var a = Array.CreateInstance(el, items.Count);
            for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
            return (T[])a;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent with invalid type " + type);
                return null;
            }
            if (type == typeof(Transform)) return go.transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type != null && go.GetComponent(rc.m_Type) == null && !rc.m_Type.IsAbstract) AddComponent(go, rc.m_Type);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour) Cloner.FillDefaults(c);
            Attach(go, c);
            if (c is MonoBehaviour mb && !go.m_IsAsset && !go.m_Building && go.activeInHierarchy) Awaken(mb);
            return c;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
        }

        // Awake (once), then OnEnable when enabled, then queue Start.
        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                Messages.Lifecycle(mb, "Awake");
            }
            if (mb.m_Destroyed || !mb.m_Enabled || mb.m_Live || !mb.m_GameObject.activeInHierarchy) return;
            mb.m_Live = true;
            Messages.Lifecycle(mb, "OnEnable");
            QueueStart(mb);
        }

        static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_PendingStart.Add(mb);
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_Live) return;
            mb.m_Live = false;
            Messages.Lifecycle(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.m_Awoken || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) Awaken(mb); else Disable(mb);
        }

        static void Subtree(Transform t, List<GameObject> into)
        {
            into.Add(t.m_GameObject);
            foreach (Transform c in t.m_Children.ToArray()) Subtree(c, into);
        }

        internal static void ActiveChanged(GameObject root, bool nowActive)
        {
            if (root.m_IsAsset || root.m_Building) return;
            var gos = new List<GameObject>();
            Subtree(root.transform, gos);
            foreach (GameObject go in gos)
            {
                if (go.m_Destroyed || go.activeInHierarchy != nowActive) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    if (nowActive) Awaken(mb);
                    else
                    {
                        Disable(mb);
                        StopCoroutines(mb, x => true);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add((obj, Time.s_Time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var gos = new List<GameObject>();
                Subtree(go.transform, gos);
                foreach (GameObject g in gos)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb) Disable(mb);
                foreach (GameObject g in gos)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Messages.Lifecycle(mb, "OnDestroy");
                foreach (GameObject g in gos)
                {
                    g.m_Destroyed = true;
                    foreach (Component c in g.m_Components) c.m_Destroyed = true;
                }
                Transform p = go.transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.transform);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    Disable(mb);
                    if (mb.m_Awoken) Messages.Lifecycle(mb, "OnDestroy");
                }
                comp.m_Destroyed = true;
                comp.m_GameObject?.m_Components.Remove(comp);
            }
            else obj.m_Destroyed = true;
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < s_Destroys.Count; i++)
            {
                var d = s_Destroys[i];
                if (d.at > Time.s_Time) continue;
                s_Destroys.RemoveAt(i--);
                DestroyNow(d.obj);
            }
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Invokes.RemoveAll(e => e.dead || e.mb.m_Destroyed);
        }

        // ---- scenes ----
        internal static AsyncOperation QueueLoad(string name, bool additive)
        {
            var op = new AsyncOperation();
            s_Loads.Add((name, additive, op));
            return op;
        }

        // A load asked for while a scene loads (an Awake's) waits for the next frame, as Unity's does.
        static void ProcessLoads()
        {
            for (int n = s_Loads.Count; n > 0 && s_Loads.Count > 0; n--)
            {
                var l = s_Loads[0];
                if (!l.op.allowSceneActivation) { l.op.m_Progress = 0.9f; return; }
                s_Loads.RemoveAt(0);
                LoadNow(l.name, l.additive);
                l.op.m_Done = true;
            }
        }

        static void LoadNow(string name, bool additive)
        {
            int index = s_Scenes.FindIndex(s => s.Key == name);
            if (index < 0)
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.\nTo add a level to the build settings use the menu File->Build Settings...");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in new List<GameObject>(Roots()))
                    if (!go.m_DontDestroy) DestroyNow(go);
                Application.s_LoadedLevel = index;   // additive loads keep the level's name, as in Unity 4
                Application.s_LoadedLevelName = name;
            }
            try { s_Scenes[index].Value(); }
            catch (Exception e) { Debug.LogException(e); }
            if (!additive) SendToAll("OnLevelWasLoaded", index);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string name, float delay, float repeat)
            => s_Invokes.Add(new InvokeEntry { mb = mb, name = name, at = Time.s_Time + delay, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (e.mb == (object)mb && (name == null || e.name == name)) e.dead = true;
        }

        internal static bool IsInvoking(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (!e.dead && e.mb == (object)mb && (name == null || e.name == name)) return true;
            return false;
        }

        static void RunInvokes()
        {
            int n = s_Invokes.Count;
            for (int i = 0; i < n; i++)
            {
                InvokeEntry e = s_Invokes[i];
                if (e.dead || e.mb.m_Destroyed) { e.dead = true; continue; }
                if (e.at > Time.s_Time) continue;
                if (e.repeat >= 0f) e.at = Mathf.Max(e.at + e.repeat, e.repeat > 0f ? e.at : Time.s_Time + 1E-6f);
                else e.dead = true;
                MethodInfo m = Messages.FindNoArg(e.mb.GetType(), e.name);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.mb.GetType().Name + "." + e.name + " couldn't be called.");
                else Messages.Invoke(e.mb, m, null);
            }
            s_Invokes.RemoveAll(x => x.dead);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started!"); return null; }
            if (mb.m_Destroyed || mb.m_GameObject == null || (!mb.m_GameObject.activeInHierarchy))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = mb, m_MethodName = name };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.m_Owner == (object)mb && !c.m_Done && which(c)) c.m_Done = true;
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { c.m_Done = true; return; }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.m_Done = true; return; }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator inner) { c.m_Stack.Push(inner); continue; }
                if (y is Coroutine sub && sub.m_Done) continue;
                c.m_Wait = y;
                c.m_YieldFrame = Time.frameCount;
                c.m_YieldPhase = s_Phase;
                if (y is WaitForSeconds w) c.m_WaitUntil = Time.s_Time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, int phase)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return phase == PhaseEnd && c.m_YieldPhase != s_Phase;
            if (phase != PhaseUpdate || c.m_YieldFrame >= Time.frameCount) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.s_Time >= c.m_WaitUntil;
                case Coroutine sub: return sub.m_Done;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                default: return true;
            }
        }

        static int s_PhaseSerial;
        static void RunCoroutines(int phase)
        {
            s_Phase = ++s_PhaseSerial;
            int n = s_Coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = s_Coroutines[i];
                if (c.m_Done) continue;
                MonoBehaviour mb = c.m_Owner;
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) { c.m_Done = true; continue; }
                if (Ready(c, phase)) Step(c);
            }
        }
    }
}
