// Part of the UnityEngine stand-in: finds and calls script messages by name (any visibility, base classes too), as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] All(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var found)) return found;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                            && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                            list.Add(m);
                found = list.ToArray();
                s_Cache[(type, name)] = found;
                return found;
            }
        }

        // The method a message of this name with this argument would call (null when none).
        internal static MethodInfo Find(Type type, string name, object arg)
        {
            MethodInfo none = null, one = null;
            foreach (MethodInfo m in All(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) { if (none == null) none = m; }
                else if (one == null && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg))) one = m;
            }
            return arg != null ? one ?? none : none ?? one;
        }

        // The parameterless method of that name (engine messages, Invoke).
        internal static MethodInfo FindNoArg(Type type, string name)
        {
            foreach (MethodInfo m in All(type, name)) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        internal static void Lifecycle(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindNoArg(mb.GetType(), name);
            if (m != null) Invoke(mb, m, null);
        }

        // Calls the message on one script; a returned IEnumerator is started as a coroutine.
        internal static bool Call(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Find(mb.GetType(), name, arg);
            if (m == null) return false;
            Invoke(mb, m, arg);
            return true;
        }

        internal static void Invoke(MonoBehaviour mb, MethodInfo m, object arg)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
                args = new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                object r = m.Invoke(mb, args);
                if (r is IEnumerator e && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
        }

        // SendMessage to every script on the object (disabled ones too); false when none has the method.
        internal static bool SendTo(GameObject go, string name, object arg)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool got = false;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && Call(mb, name, arg)) got = true;
            return got;
        }
    }
}
