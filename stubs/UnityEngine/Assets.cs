// Stand-in for UnityEngine's asset types (Unity 4 engine): Material, Shader, Texture, Texture2D, RenderTexture, Mesh, TextAsset, AudioClip, ScriptableObject — values kept, nothing drawn.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Shader : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
            name = source.name;
        }
        public Shader shader { get; set; }

        T Get<T>(string n, T def) => m_Values.TryGetValue(n, out object v) && v is T t ? t : def;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); }
        public void SetColor(string propertyName, Color color) => m_Values[propertyName] = color;
        public Color GetColor(string propertyName) => Get(propertyName, Color.white);
        public void SetFloat(string propertyName, float value) => m_Values[propertyName] = value;
        public float GetFloat(string propertyName) => Get(propertyName, 0f);
        public void SetTexture(string propertyName, Texture texture) => m_Values[propertyName] = texture;
        public Texture GetTexture(string propertyName) => Get<Texture>(propertyName, null);
        public Vector2 GetTextureOffset(string propertyName) => Get(propertyName + "_ST_offset", Vector2.zero);
        public Vector2 GetTextureScale(string propertyName) => Get(propertyName + "_ST_scale", Vector2.one);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }
        public TextureFormat format { get; private set; }

        public void SetPixels32(Color32[] colors) { if (colors != null && colors.Length == m_Pixels.Length) m_Pixels = Array.ConvertAll(colors, c => (Color)c); }
        public void Apply() { }
        /// <summary>
        /// Copies no pixels, where Unity reads the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>No image coding in the stand-in: keeps the bytes and reports success.</summary>
        public bool LoadImage(byte[] data) { m_Data = data; return data != null; }
        byte[] m_Data;
        /// <summary>
        /// Gives back the bytes last passed to LoadImage, or none, rather than a PNG of the pixels
        /// as Unity does.
        /// </summary>
        public byte[] EncodeToPNG() => m_Data ?? new byte[0];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public int depth { get; set; }
        public static RenderTexture active { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public void RecalculateNormals() { }
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public TextAsset() { }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public override string ToString() => text;
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class ScriptableObject : Object
    {
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGB4 = 35, ATC_RGBA8 = 36, BGRA32 = 37
    }
}
