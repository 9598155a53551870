// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter (UnityEngine): materials
// (material / materials give per-renderer instance copies as Unity does), world bounds from the mesh bounds
// and the transform, enabled and shadow settings. Nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_enabled = true;
        Material[] m_materials = Array.Empty<Material>();
        [NonSerialized] Material[] m_instances = Array.Empty<Material>();
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder, sortingLayerID;
        public uint renderingLayerMask = 1;
        public bool forceRenderingOff;

        public bool enabled { get => m_enabled; set => m_enabled = value; }
        /// <summary>
        /// Always false here, as nothing is drawn; in Unity it is true while any camera sees the
        /// renderer.
        /// </summary>
        public bool isVisible => false;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set
            {
                if (m_materials.Length == 0) m_materials = new[] { value };
                else { m_materials = (Material[])m_materials.Clone(); m_materials[0] = value; }
            }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])(value ?? Array.Empty<Material>()).Clone();
        }
        public Material material
        {
            get => m_materials.Length > 0 ? Instance(0) : null;
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_materials.Length; i++) Instance(i); return (Material[])m_materials.Clone(); }
            set => sharedMaterials = value;
        }
        Material Instance(int i)
        {
            if (m_instances.Length != m_materials.Length) Array.Resize(ref m_instances, m_materials.Length);
            Material m = m_materials[i];
            if (m == null || ReferenceEquals(m_instances[i], m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            m_materials[i] = m_instances[i] = copy;
            return copy;
        }
        public void GetSharedMaterials(System.Collections.Generic.List<Material> into) { into.Clear(); into.AddRange(m_materials); }

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
        /// <summary>
        /// Setting localBounds does nothing here; in Unity it overrides the bounds used for
        /// culling.
        /// </summary>
        public virtual Bounds localBounds { get { Mesh m = BoundsMesh; return m != null ? m.bounds : default; } set { } }
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                return m != null ? BoundsMath.ToWorld(transform.localToWorldMatrix, m.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform rootBone;
        public Transform[] bones = Array.Empty<Transform>();
        public bool updateWhenOffscreen;
        internal override Mesh BoundsMesh => sharedMesh;
        /// <summary>
        /// Copies the shared mesh without posing it; Unity bakes the current skinned pose from the
        /// bones.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null || mesh == null) return;
            mesh.Clear();
            mesh.vertices = sharedMesh.vertices;
            mesh.normals = sharedMesh.normals;
            mesh.uv = sharedMesh.uv;
            mesh.triangles = sharedMesh.triangles;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_mesh;
        [NonSerialized] Mesh m_instance;
        public Mesh sharedMesh { get => m_mesh; set => m_mesh = value; }
        // Like Unity: the first access makes a copy for this filter.
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null || ReferenceEquals(m_mesh, m_instance)) return m_mesh;
                var copy = (Mesh)Object.Instantiate(m_mesh);
                copy.name = m_mesh.name + " Instance";
                return m_mesh = m_instance = copy;
            }
            set => m_mesh = value;
        }
    }

    internal static class BoundsMath
    {
        // The world-axis box around a local box under a matrix.
        internal static Bounds ToWorld(Matrix4x4 m, Bounds local)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
            Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0, 0)), ay = m.MultiplyVector(new Vector3(0, e.y, 0)), az = m.MultiplyVector(new Vector3(0, 0, e.z));
            var ext = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(c, ext * 2f);
        }
    }
}
