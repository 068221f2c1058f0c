// Stand-in for UnityEngine.Resources (Unity 4 engine): assets from a folder (text files, registered prefabs); blank placeholders for missing art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> s_FromFolder = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static string s_Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The folder that stands for the game's Resources folders; a new folder forgets what was read from the old one.</summary>
        public static string Folder
        {
            get => s_Folder;
            set { if (value == s_Folder) return; foreach (string p in s_FromFolder) s_Assets.Remove(p); s_FromFolder.Clear(); s_Folder = value; }
        }

        /// <summary>Registers an asset (for example a prefab from PlayerLoop.MakePrefab) under a Resources path.</summary>
        public static void Add(string path, Object asset) => s_Assets[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Assets.TryGetValue(path, out Object found) && found != null && systemTypeInstance.IsInstanceOfType(found)) return found;
            Object fromFolder = FromFolder(path, systemTypeInstance), asset = fromFolder ?? Placeholder(path, systemTypeInstance);
            if (asset != null) s_Assets[path] = asset;
            if (fromFolder != null) s_FromFolder.Add(path);
            return asset;
        }



        static Object FromFolder(string path, Type type)
        {
            string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Array.Find(Directory.GetFiles(dir, Path.GetFileName(path) + ".*"), f => true);
            if (file == null) return null;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".png" || ext == ".jpg")
            {
                if (!type.IsAssignableFrom(typeof(Texture2D))) return null;
                var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                tex.LoadImage(File.ReadAllBytes(file));
                return tex;
            }
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
        }

        // Art, sounds and prefabs the project does not hold: blank stand-ins; text and data: null, as Unity gives for a missing asset.
        static Object Placeholder(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(Object) || type == typeof(GameObject)) return PlayerLoop.MakePrefab(name);
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(2, 2) { name = name };
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(AnimationClip)) return new AnimationClip { name = name };
            if (type == typeof(Mesh)) return new Mesh { name = name };
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { m_Done = true };
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var list = PlayerLoop.FindObjects(type, true);
            foreach (Object o in s_Assets.Values) if (type.IsInstanceOfType(o) && !list.Contains(o)) list.Add(o);
            return PlayerLoop.Typed<Object>(list, type);
        }
    }

}
