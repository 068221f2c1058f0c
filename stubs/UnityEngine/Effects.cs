// Stand-in for UnityEngine's effect components (Unity 4 engine): Light, legacy particles, ParticleSystem, LineRenderer, TrailRenderer, GUIText, MeshFilter — values kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
    }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public struct Particle
    {
        public Vector3 position { get; set; }
        public Vector3 velocity { get; set; }
        public float energy { get; set; }
        public float startEnergy { get; set; }
        public float size { get; set; }
        public float rotation { get; set; }
        public Color color { get; set; }
    }

    public class ParticleEmitter : Component
    {
        readonly List<Particle> m_Particles = new List<Particle>();
        public bool enabled { get; set; } = true;
        public bool emit { get; set; } = true;
        public float maxSize { get; set; } = 0.1f;
        public float minEnergy { get; set; } = 3f;
        public float maxEnergy { get; set; } = 3f;
        public float minEmission { get; set; } = 50f;
        public float maxEmission { get; set; } = 50f;
        public Vector3 rndVelocity { get; set; }
        public int particleCount => m_Particles.Count;
        public Particle[] particles { get => m_Particles.ToArray(); set { m_Particles.Clear(); if (value != null) m_Particles.AddRange(value); } }
        public void Emit() => Emit((int)Mathf.Max(1f, (minEmission + maxEmission) * 0.5f));
        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                m_Particles.Add(new Particle { position = transform.position, energy = maxEnergy, startEnergy = maxEnergy, size = maxSize, color = Color.white });
        }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
            => m_Particles.Add(new Particle { position = pos, velocity = velocity, size = size, energy = energy, startEnergy = energy, color = color });
        public void ClearParticles() => m_Particles.Clear();
    }

    public class ParticleAnimator : Component
    {
        public bool autodestruct { get; set; }
        public Vector3 force { get; set; }
        public float damping { get; set; } = 1f;
    }

    public class ParticleRenderer : Renderer
    {
        public float maxParticleSize { get; set; } = 0.25f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float time { get; set; }
        public int particleCount { get; private set; }
        public int maxParticles { get; set; } = 1000;
        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; ForChildren(withChildren, p => p.Play(false)); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { isPlaying = false; ForChildren(withChildren, p => p.Stop(false)); }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { isPlaying = false; ForChildren(withChildren, p => p.Pause(false)); }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { particleCount = 0; ForChildren(withChildren, p => p.Clear(false)); }
        public void Emit(int count) => particleCount = Mathf.Min(maxParticles, particleCount + count);
        void ForChildren(bool withChildren, System.Action<ParticleSystem> a)
        {
            if (!withChildren) return;
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) a(p);
        }
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        public Color startColor { get; private set; } = Color.white;
        public Color endColor { get; private set; } = Color.white;
        public float startWidth { get; private set; } = 1f;
        public float endWidth { get; private set; } = 1f;
        public void SetVertexCount(int count)
        {
            while (m_Positions.Count < count) m_Positions.Add(Vector3.zero);
            if (m_Positions.Count > count) m_Positions.RemoveRange(count, m_Positions.Count - count);
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool autodestruct { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh ?? (sharedMesh = new Mesh()); set => sharedMesh = value; }
    }

    public class GUIElement : Behaviour
    {
    }

    public class GUIText : GUIElement
    {
        public string text { get; set; } = "";
        public Material material { get; set; }
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool richText { get; set; } = true;
    }

    public class GUITexture : GUIElement
    {
        public Texture texture { get; set; }
        public Color color { get; set; } = Color.gray;
    }

    public class Font : Object
    {
        public Material material { get; set; }
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
}
