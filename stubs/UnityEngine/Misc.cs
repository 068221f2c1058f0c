// Stand-in for small UnityEngine services (Unity 4 engine): Gizmos, Graphics, RenderSettings, lightmaps, SystemInfo, Security, Caching, Android bridge, UnityException.
using System;

namespace UnityEngine
{
    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>The lines drawn since the host last cleared them: what the editor's scene view shows of OnDrawGizmos.</summary>
        public static readonly System.Collections.Generic.List<(Vector3 from, Vector3 to)> Lines = new System.Collections.Generic.List<(Vector3, Vector3)>();
        public static void DrawLine(Vector3 from, Vector3 to) => Lines.Add((from, to));
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public sealed class Graphics
    {
        /// <summary>The textures drawn this frame (cleared as the frame's OnGUI begins): what the screen shows of them.</summary>
        public static readonly System.Collections.Generic.List<(Rect rect, Texture texture)> Drawn = new System.Collections.Generic.List<(Rect, Texture)>();
        public static void DrawTexture(Rect screenRect, Texture texture) => Drawn.Add((screenRect, texture));
    }

    public sealed class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float haloStrength { get; set; } = 0.5f;
        public static float flareStrength { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapFar { get; set; }
        public Texture2D lightmapNear { get; set; }
    }

    public sealed class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public sealed class SystemInfo
    {
        static string s_Id;
        /// <summary>A per-machine id (kept in the player preferences file so it stays the same between runs).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id != null) return s_Id;
                s_Id = PlayerPrefs.GetString("__deviceUniqueIdentifier", "");
                if (s_Id.Length == 0) { s_Id = Guid.NewGuid().ToString("N"); PlayerPrefs.SetString("__deviceUniqueIdentifier", s_Id); }
                return s_Id;
            }
        }
        public static bool supportsImageEffects => true;
    }

    public sealed class Security
    {
        public static bool PrefetchSocketPolicy(string ip, int atPort) => true;
    }

    public sealed class Caching
    {
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
        public static bool MarkAsUsed(string url, int version) => false;
    }

    /// <summary>Android's Java bridge: there is no Java VM here, so every call fails as it does off Android.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject() { }
        public T Call<T>(string methodName, params object[] args) => throw new Exception("No Java VM");
        public T GetStatic<T>(string fieldName) => throw new Exception("No Java VM");
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }

    public class UnityException : SystemException
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
    }
}
