// Stand-in for Unity's renderers (UnityEngine): settings are stored, nothing is drawn. As in Unity,
// reading material or materials first gives the renderer its own copy of a material it shares.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        /// <summary>A renderer starts with one blank material, as a renderer of a loaded prefab has.</summary>
        private Material[] m_Materials;

        public Renderer()
        {
            m_Materials = new[] { Claim(new Material()) };
        }

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public Material material
        {
            get { return m_Materials.Length > 0 ? Own(0) : null; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = Claim(value);
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    Own(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                foreach (Material m in m_Materials)
                    Claim(m);
            }
        }

        /// <summary>The material in that slot, first copied if another renderer (or a clone's source) has it.</summary>
        private Material Own(int index)
        {
            Material m = m_Materials[index];
            if (m != null && m.owner != this)
                m_Materials[index] = m = Claim(new Material(m));
            return m;
        }

        private Material Claim(Material m)
        {
            if (m != null)
                m.owner = this;
            return m;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        /// <summary>Resizing keeps the positions that fit and adds zero ones.</summary>
        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
