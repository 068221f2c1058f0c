// Part of the UnityEngine stand-in: Object.Instantiate, copying a GameObject with its children, components and their serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(src.transform, null, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)pair.Value, map);
                    if (c is MonoBehaviour) FillDefaults(pair.Value);
                }
            copy.name = src.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (Object o in map.Keys) if (map[o] is GameObject g) g.m_Building = false;
            if (copy.activeInHierarchy) PlayerLoop.ActiveChanged(copy, true);
            return map[original];
        }

        static GameObject CopyTree(Transform t, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject src = t.gameObject;
            var go = new GameObject(src.name, false) { layer = src.layer, m_Building = true };
            go.tag = src.tag;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[t] = go.transform;
            Transform nt = go.transform;
            nt.m_LocalPosition = t.m_LocalPosition; nt.m_LocalRotation = t.m_LocalRotation; nt.m_LocalScale = t.m_LocalScale;
            if (parent != null) { nt.m_Parent = parent; parent.m_Children.Add(nt); }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                PlayerLoop.Attach(go, nc);
                map[c] = nc;
            }
            foreach (Transform child in t.m_Children) CopyTree(child, nt, map);
            return go;
        }

        // Scripts: the fields Unity serializes (public or [SerializeField], not [NonSerialized]); engine parts: all their fields.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool script = from is MonoBehaviour;
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Namespace == "UnityEngine";
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly && !engine || f.IsNotSerialized) continue;
                    if (script && !engine && !Serialized(f)) continue;
                    if (engine && t == typeof(MonoBehaviour)) continue;
                    f.SetValue(to, Copy(f.GetValue(from), map, script && !engine, 0));
                }
            }
        }

        // What Unity's deserializer leaves in a scene or prefab script: no null arrays, lists, strings or [Serializable] objects.
        internal static void FillDefaults(object o, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine") continue;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || !Serialized(f)) continue;
                    Type ft = f.FieldType;
                    object v = f.GetValue(o);
                    if (v == null)
                    {
                        if (ft == typeof(string)) v = "";
                        else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (typeof(Object).IsAssignableFrom(ft)) continue;
                        else if (!ft.IsValueType && ft.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(ft);
                        else continue;
                        f.SetValue(o, v);
                    }
                    if (!ft.IsValueType && !(v is string) && !(v is IEnumerable) && !(v is Object)) FillDefaults(v, depth + 1);
                }
            }
        }

        static bool Serialized(FieldInfo f)
            => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsLiteral && UnityType(f.FieldType, 0);

        // The field types Unity serializes: primitives, enums, strings, engine values and objects, arrays and List<> of them, [Serializable] classes.
        static bool UnityType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            if (depth > 0) { if (t.IsArray || t.IsGenericType) return false; }
            if (t.IsArray) return t.GetArrayRank() == 1 && UnityType(t.GetElementType(), depth + 1);
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && UnityType(t.GetGenericArguments()[0], depth + 1);
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Copy(object v, Dictionary<Object, Object> map, bool deep, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType && t.Namespace == "UnityEngine") return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, deep, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) nl.Add(Copy(x, map, deep, depth + 1));
                return nl;
            }
            if (!deep || depth > 7 || !UnityType(t, 0)) return v;
            object n = RuntimeHelpers.GetUninitializedObject(t);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(Fields))
                    if (!f.IsNotSerialized && !f.IsLiteral) f.SetValue(n, Copy(f.GetValue(v), map, deep, depth + 1));
            return n;
        }

        // Materials, meshes and other assets: a member-wise copy.
        static Object CloneAsset(Object original)
        {
            var n = (Object)Activator.CreateInstance(original.GetType(), true);
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields)) f.SetValue(n, f.GetValue(original));
            n.name = original.name + "(Clone)";
            return n;
        }
    }
}
