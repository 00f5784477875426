// Stand-in for UnityEngine's Renderer and MeshRenderer: materials, property blocks and render settings kept as values; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        [SerializeField] private uint m_RenderingLayerMask = 1;
        [SerializeField] private MotionVectorGenerationMode m_MotionVectors = MotionVectorGenerationMode.Object;
        [NonSerialized] private Material[] m_Instances;
        private ShaderPropertySheet m_Block;
        private Dictionary<int, ShaderPropertySheet> m_IndexedBlocks;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public ShadowCastingMode shadowCastingMode { get => m_ShadowCastingMode; set => m_ShadowCastingMode = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }
        public uint renderingLayerMask { get => m_RenderingLayerMask; set => m_RenderingLayerMask = value; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get => m_MotionVectors; set => m_MotionVectors = value; }
        public bool forceRenderingOff { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>
        /// This is always false here, while in Unity it is true while any camera sees the renderer.
        /// </summary>
        public bool isVisible => false;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;

        private Material[] Slots => m_Materials ??= new Material[0];

        public Material sharedMaterial
        {
            get => Slots.Length > 0 ? Slots[0] : null;
            set { if (Slots.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])Slots.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Like the engine: the first access copies the shared material into one owned by this renderer.
        public Material material
        {
            get => Slots.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; Owned()[0] = value; }
        }

        public Material[] materials
        {
            get { var a = new Material[Slots.Length]; for (int i = 0; i < a.Length; i++) a[i] = Instance(i); return a; }
            set { sharedMaterials = value; m_Instances = (Material[])Slots.Clone(); }
        }

        private Material[] Owned()
        {
            if (m_Instances == null || m_Instances.Length != Slots.Length)
            {
                var old = m_Instances;
                m_Instances = new Material[Slots.Length];
                if (old != null) Array.Copy(old, m_Instances, Math.Min(old.Length, m_Instances.Length));
            }
            return m_Instances;
        }

        private Material Instance(int i)
        {
            var shared = Slots[i];
            if (shared == null) return null;
            var owned = Owned();
            if (ReferenceEquals(owned[i], shared)) return shared;
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            m_Materials[i] = copy;
            owned[i] = copy;
            return copy;
        }

        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(Slots); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        internal virtual Bounds LocalMeshBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds localBounds => LocalMeshBounds;

        public Bounds bounds
        {
            get
            {
                var local = LocalMeshBounds;
                var m = transform.localToWorldMatrix;
                var world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return world;
            }
        }

        public bool HasPropertyBlock() => (m_Block != null && m_Block.Count > 0) || (m_IndexedBlocks != null && m_IndexedBlocks.Count > 0);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            (m_Block ??= new ShaderPropertySheet()).CopyFrom(properties.sheet);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            m_IndexedBlocks ??= new Dictionary<int, ShaderPropertySheet>();
            if (properties == null) { m_IndexedBlocks.Remove(materialIndex); return; }
            if (!m_IndexedBlocks.TryGetValue(materialIndex, out var s)) m_IndexedBlocks[materialIndex] = s = new ShaderPropertySheet();
            s.CopyFrom(properties.sheet);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.sheet.CopyFrom(m_Block);

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            ShaderPropertySheet s = null;
            m_IndexedBlocks?.TryGetValue(materialIndex, out s);
            dest.sheet.CopyFrom(s);
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }

        internal override Bounds LocalMeshBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalMeshBounds;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        [NonSerialized] private Mesh m_Owned;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        // Like the engine: reading `mesh` copies the shared mesh once into one owned by this filter.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) return null;
                if (ReferenceEquals(m_Owned, m_Mesh)) return m_Mesh;
                var copy = Mesh.CopyOf(m_Mesh);
                copy.name = m_Mesh.name + " Instance";
                return m_Mesh = m_Owned = copy;
            }
            set { m_Mesh = value; m_Owned = value; }
        }
    }
}
