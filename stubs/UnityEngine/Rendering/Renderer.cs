// Stand-in for UnityEngine.Renderer (Unity engine): keeps its materials and settings; .material(s) gives the renderer its own copies on first use, as Unity does; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_OwnMaterials;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity sets this only when some camera renders the object; here it is just enabled and
        /// active in the hierarchy, with no culling.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public int sortingOrder { get; set; }

        MaterialPropertyBlock m_PropertyBlock;

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_PropertyBlock = null; return; }
            (m_PropertyBlock ??= new MaterialPropertyBlock()).CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (m_PropertyBlock == null) dest.Clear(); else dest.CopyFrom(m_PropertyBlock);
        }

        public bool HasPropertyBlock() { return m_PropertyBlock != null; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_OwnMaterials = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_OwnMaterials = false; }
        }

        public Material material
        {
            get { MakeOwnMaterials(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            // A material set here is not yet the renderer's own: the next read copies it, as Unity does.
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { MakeOwnMaterials(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; }
        }

        /// <summary>The world-space box of what is drawn; subclasses give it from their mesh.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>World box of a local box under this object's transform.</summary>
        protected Bounds WorldBoundsOf(Bounds local)
        {
            var m = transform.localToWorldMatrix;
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                b.Encapsulate(m.MultiplyPoint3x4(corner));
            }
            return b;
        }

        void MakeOwnMaterials()
        {
            if (m_OwnMaterials) return;
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                {
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                }
            }
            m_OwnMaterials = true;
        }
    }
}
