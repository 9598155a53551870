/*
 * Accumulates positions, normals, UVs and triangle indices for one mesh, then bakes them into a
 * Unity Mesh. Every added point is transformed by a base matrix times a local stack matrix.
 * SetBase, Push and Pop refresh that product, its normal matrix and a mirror flag that Tri reads.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using DoubleBeds.Core;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace DoubleBeds.Visual
{
    // A piece under construction: mesh scratch + transform stack.
    internal sealed class MeshBuilder
    {
        public readonly List<Vector3> Vertices = new List<Vector3>(256);
        public readonly List<Vector3> Normals = new List<Vector3>(256);
        public readonly List<Vector2> UVs = new List<Vector2>(256);
        public readonly List<int> Triangles = new List<int>(512);
        private readonly Stack<Matrix4x4> _stack = new Stack<Matrix4x4>();
        private Matrix4x4 _base = Matrix4x4.identity, _local = Matrix4x4.identity, _m = Matrix4x4.identity, _n = Matrix4x4.identity;
        private bool _flip;

        public bool IsEmpty { get { return Triangles.Count == 0; } }

        // Only recalculates when the base actually changes.
        public void SetBase(Matrix4x4 m) { if (m != _base) { _base = m; Recalc(); } }

        /// <summary>
        /// Multiplying on the right nests the new transform inside the current one; Pop on an empty
        /// stack resets to identity.
        /// </summary>
        public void Push(Matrix4x4 m) { _stack.Push(_local); _local = _local * m; Recalc(); }
        public void Push(Vector3 pos, Quaternion rot) { Push(Matrix4x4.TRS(pos, rot, Vector3.one)); }
        public void Pop() { _local = _stack.Count > 0 ? _stack.Pop() : Matrix4x4.identity; Recalc(); }

        private void Recalc()
        {
            _m = _base * _local;
            // The inverse transpose keeps normals perpendicular under non-uniform scale: scaling x
            // by 2 turns normal (1,1,0) into (0.5,1,0) before normalising.
            _n = _m.inverse.transpose;
            // A negative determinant means the transform mirrors geometry, which reverses triangle
            // winding.
            _flip = _m.determinant < 0f;
        }

        public int Add(Vector3 p, Vector3 n, Vector2 uv)
        {
            Vertices.Add(_m.MultiplyPoint3x4(p));
            Vector3 nn = _n.MultiplyVector(n);
            float len = nn.magnitude;
            Normals.Add(len > 1e-8f ? nn / len : Vector3.up); // degenerate normal: fall back to up
            UVs.Add(uv);
            return Vertices.Count - 1;
        }

        public void Tri(int a, int b, int c)
        {
            // Swapping b and c under a mirror keeps faces pointing the same way as in unmirrored
            // input.
            Triangles.Add(a); if (_flip) { Triangles.Add(c); Triangles.Add(b); } else { Triangles.Add(b); Triangles.Add(c); }
        }

        public void Quad(int a, int b, int c, int d) { Tri(a, b, c); Tri(a, c, d); }

        public Mesh ToMesh(string name)
        {
            Mesh mesh = new Mesh { name = name };
            // 16-bit indices stop at 65535, so past 65000 vertices the mesh switches to 32-bit
            // indices.
            if (Vertices.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(Vertices); mesh.SetNormals(Normals); mesh.SetUVs(0, UVs);
            Color32[] cols = new Color32[Vertices.Count];
            for (int i = 0; i < cols.Length; i++) cols[i] = new Color32(255, 255, 255, 255);
            mesh.colors32 = cols;
            mesh.SetTriangles(Triangles, 0, true);
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// Clears geometry only; the base and local transforms are kept.
        /// </summary>
        public void Clear() { Vertices.Clear(); Normals.Clear(); UVs.Clear(); Triangles.Clear(); }
    }
}
