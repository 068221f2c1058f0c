// Stand-in for UnityEngine.Renderer and its kinds (Unity 4 engine): keep materials and flags, draw nothing.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here only enabled and active; Unity's isVisible means some camera actually renders it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int lightmapIndex { get; set; } = -1;
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Own = false; }
        }
        // Like Unity, material/materials give this renderer its own copies on first use.
        [NonSerialized] bool m_Own;
        void Own()
        {
            if (m_Own) return;
            m_Own = true;
            m_Materials = Array.ConvertAll(m_Materials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
        }
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) };
                Own();
                return m_Materials[0];
            }
            set { sharedMaterial = value; m_Own = true; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = value ?? new Material[0]; m_Own = false; } }
        public Material[] materials { get { Own(); return (Material[])m_Materials.Clone(); } set { m_Materials = value ?? new Material[0]; m_Own = true; } }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }
}
