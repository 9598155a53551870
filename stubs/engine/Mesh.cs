// Stand-in for Unity's Mesh (UnityEngine): holds its vertex arrays, sub-mesh triangles, colours and bounds;
// RecalculateBounds / RecalculateNormals / RecalculateTangents compute real values.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = Array.Empty<Vector3>();
        Vector3[] m_normals = Array.Empty<Vector3>();
        Vector4[] m_tangents = Array.Empty<Vector4>();
        Vector2[][] m_uvs = new Vector2[8][];
        Color32[] m_colors = Array.Empty<Color32>();
        List<int[]> m_subMeshes = new List<int[]> { Array.Empty<int>() };
        Bounds m_bounds;
        IndexFormat m_indexFormat = IndexFormat.UInt16;

        public Mesh() { }

        internal override void AfterClone()
        {
            m_vertices = (Vector3[])m_vertices.Clone();
            m_normals = (Vector3[])m_normals.Clone();
            m_tangents = (Vector4[])m_tangents.Clone();
            m_uvs = Array.ConvertAll(m_uvs, u => (Vector2[])u?.Clone());
            m_colors = (Color32[])m_colors.Clone();
            m_subMeshes = m_subMeshes.ConvertAll(t => (int[])t.Clone());
        }

        /// <summary>
        /// Always true here; in Unity it turns false once UploadMeshData(true) has released the CPU
        /// copy of the mesh data.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_vertices.Length;
        public IndexFormat indexFormat { get => m_indexFormat; set => m_indexFormat = value; }
        public Bounds bounds { get => m_bounds; set => m_bounds = value; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set
            {
                m_vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone();
                RecalculateBounds();
            }
        }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = Checked(value); }
        public Vector4[] tangents { get => (Vector4[])m_tangents.Clone(); set => m_tangents = Checked(value); }
        public Vector2[] uv { get => GetUV(0); set => m_uvs[0] = Checked(value); }
        public Vector2[] uv2 { get => GetUV(1); set => m_uvs[1] = Checked(value); }
        public Color32[] colors32 { get => (Color32[])m_colors.Clone(); set => m_colors = Checked(value); }
        public Color[] colors
        {
            get => Array.ConvertAll(m_colors, c => (Color)c);
            set => m_colors = Checked(value == null ? null : Array.ConvertAll(value, c => (Color32)c));
        }
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] t in m_subMeshes) all.AddRange(t);
                return all.ToArray();
            }
            set
            {
                int[] t = (int[])(value ?? Array.Empty<int>()).Clone();
                CheckIndices(t);
                m_subMeshes = new List<int[]> { t };
                RecalculateBounds();
            }
        }
        public int subMeshCount
        {
            get => m_subMeshes.Count;
            set
            {
                while (m_subMeshes.Count < value) m_subMeshes.Add(Array.Empty<int>());
                if (value >= 0 && m_subMeshes.Count > value) m_subMeshes.RemoveRange(value, m_subMeshes.Count - value);
            }
        }

        // Per-vertex arrays must match the vertex count (Unity rejects others with an error).
        T[] Checked<T>(T[] a)
        {
            if (a == null || a.Length == 0) return Array.Empty<T>();
            if (a.Length != m_vertices.Length)
            {
                Debug.LogError("Mesh.SetVertexData: the supplied array needs to be the same size as the Mesh.vertices array.");
                return Array.Empty<T>();
            }
            return (T[])a.Clone();
        }
        void CheckIndices(int[] t)
        {
            foreach (int i in t)
                if (i < 0 || i >= m_vertices.Length)
                    throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices.");
            if (t.Length % 3 != 0) throw new ArgumentException("Mesh.triangles: the number of supplied triangle indices must be a multiple of 3.");
        }
        Vector2[] GetUV(int ch) => m_uvs[ch] == null ? Array.Empty<Vector2>() : (Vector2[])m_uvs[ch].Clone();

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetVertices(Vector3[] v) => vertices = v;
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetNormals(Vector3[] n) => normals = n;
        public void SetTangents(List<Vector4> t) => tangents = t.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();
        public void SetColors(List<Color32> c) => colors32 = c.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => m_uvs[channel] = Checked(uvs.ToArray());
        public void SetUVs(int channel, Vector2[] uvs) => m_uvs[channel] = Checked(uvs);
        public void GetVertices(List<Vector3> into) { into.Clear(); into.AddRange(m_vertices); }
        public void GetNormals(List<Vector3> into) { into.Clear(); into.AddRange(m_normals); }
        public void GetUVs(int channel, List<Vector2> into) { into.Clear(); if (m_uvs[channel] != null) into.AddRange(m_uvs[channel]); }

        public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Count)
            {
                Debug.LogError($"Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[] t = (int[])(tris ?? Array.Empty<int>()).Clone();
            CheckIndices(t);
            m_subMeshes[submesh] = t;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh, true);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) => SetTriangles(tris.ToArray(), submesh, calculateBounds);
        public int[] GetTriangles(int submesh) => (int[])m_subMeshes[submesh].Clone();

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored here; in Unity it decides whether the vertex attribute
        /// layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_vertices = Array.Empty<Vector3>();
            m_normals = Array.Empty<Vector3>();
            m_tangents = Array.Empty<Vector4>();
            m_uvs = new Vector2[8][];
            m_colors = Array.Empty<Color32>();
            m_subMeshes = new List<int[]> { Array.Empty<int>() };
            m_bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { m_bounds = default; return; }
            Vector3 mn = m_vertices[0], mx = m_vertices[0];
            foreach (Vector3 v in m_vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            m_bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        // Area-weighted face normals summed per vertex (vertices are not merged, as in Unity).
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            foreach (int[] t in m_subMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(m_vertices[t[i + 1]] - m_vertices[t[i]], m_vertices[t[i + 2]] - m_vertices[t[i]]);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }

        public void RecalculateTangents()
        {
            Vector2[] uv0 = m_uvs[0];
            var tan = new Vector3[m_vertices.Length];
            var bit = new Vector3[m_vertices.Length];
            if (uv0 != null && uv0.Length == m_vertices.Length)
                foreach (int[] t in m_subMeshes)
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        int a = t[i], b = t[i + 1], c = t[i + 2];
                        Vector3 e1 = m_vertices[b] - m_vertices[a], e2 = m_vertices[c] - m_vertices[a];
                        Vector2 d1 = uv0[b] - uv0[a], d2 = uv0[c] - uv0[a];
                        float r = d1.x * d2.y - d2.x * d1.y;
                        if (MathF.Abs(r) < 1e-12f) continue;
                        r = 1f / r;
                        Vector3 s = (e1 * d2.y - e2 * d1.y) * r, u = (e2 * d1.x - e1 * d2.x) * r;
                        tan[a] += s; tan[b] += s; tan[c] += s;
                        bit[a] += u; bit[b] += u; bit[c] += u;
                    }
            var result = new Vector4[m_vertices.Length];
            for (int i = 0; i < result.Length; i++)
            {
                Vector3 n = i < m_normals.Length ? m_normals[i] : Vector3.up;
                Vector3 t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                if (t.sqrMagnitude == 0f) t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_tangents = result;
        }

        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing here, so the arrays stay readable; in Unity, passing true frees the
        /// CPU-side copy and scripts may no longer read the mesh arrays.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>
        /// Leaves the arrays untouched; in Unity it may reorder vertices and indices for the GPU,
        /// so index order read back can differ there.
        /// </summary>
        public void Optimize() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
