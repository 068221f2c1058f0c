// Stand-in for UnityEngine's effect components (Unity 4 engine): legacy particles, ParticleSystem, LineRenderer, TrailRenderer, MeshFilter — values kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Particle
    {
        public Vector3 position { get; set; }
        public float energy { get; set; }
        public float startEnergy { get; set; }
        public float size { get; set; }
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
        public float minEmission { get; } = 50f;
        public float maxEmission { get; } = 50f;
        public Vector3 rndVelocity { get; set; }
        public int particleCount => m_Particles.Count;
        public void Emit() => Emit((int)Mathf.Max(1f, (minEmission + maxEmission) * 0.5f));
        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                m_Particles.Add(new Particle { position = transform.position, energy = maxEnergy, startEnergy = maxEnergy, size = maxSize, color = Color.white });
        }
        public void ClearParticles() => m_Particles.Clear();
    }

    public class ParticleAnimator : Component
    {
        public bool autodestruct { get; set; }
    }

    public class ParticleRenderer : Renderer
    {
        public float maxParticleSize { get; set; } = 0.25f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; ForChildren(withChildren, p => p.Play(false)); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { isPlaying = false; ForChildren(withChildren, p => p.Stop(false)); }
        void ForChildren(bool withChildren, System.Action<ParticleSystem> a)
        {
            if (!withChildren) return;
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) a(p);
        }
    }

    public class LineRenderer : Renderer
    {
        public Color startColor { get; private set; } = Color.white;
        public Color endColor { get; private set; } = Color.white;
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
}
