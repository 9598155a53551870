/*
 * Sorts geometry by material: the indexer finds or creates a MeshBuilder and stamps it with the
 * current matrix of this set's own Push/Pop stack. Emit turns every non-empty builder into a child
 * object, then resets all state.
 */
using System.Collections.Generic;
using UnityEngine;

// Passive buffer of the frame's pieces: every material gets a MeshBuilder on first
// use and materialises as a child of the part parent.
namespace DoubleBeds.Visual
{
    // One mesh builder per material.
    internal sealed class PartSet
    {
        /// <summary>
        /// The base is set only on this access, so a builder held across a Push or Pop keeps the
        /// old transform; fetch it again after each change. Lookup is a linear scan by reference,
        /// so a null material also shares one builder.
        /// </summary>
        public MeshBuilder this[Material mat]
        {
            get
            {
                MeshBuilder b = null;
                for (int i = 0; i < _mats.Count; i++) if (ReferenceEquals(_mats[i], mat)) { b = _builders[i]; break; }
                if (b == null) { b = new MeshBuilder(); _mats.Add(mat); _builders.Add(b); }
                b.SetBase(_current);
                return b;
            }
        }

        public void Push(Matrix4x4 m) { _stack.Push(_current); _current = _current * m; }
        public void Push(Vector3 pos, Quaternion rot) { Push(Matrix4x4.TRS(pos, rot, Vector3.one)); }
        public void Push(Vector3 pos, Quaternion rot, Vector3 scale) { Push(Matrix4x4.TRS(pos, rot, scale)); }
        public void Pop() { _current = _stack.Count > 0 ? _stack.Pop() : Matrix4x4.identity; }

        // Materialise one MeshFilter child per material under parent, then reset the working set.
        public void Emit(Transform parent, string name)
        {
            for (int i = 0; i < _builders.Count; i++)
            {
                MeshBuilder b = _builders[i];
                Material mat = _mats[i];
                if (b.IsEmpty) continue;
                // Child names join name and the material name without the DoubleBeds_ prefix:
                // Emit(parent, "Bed") with DoubleBeds_Plank yields "Bed_Plank", and a null
                // material gives "Bed_Mat".
                string tag = mat != null ? mat.name.Replace("DoubleBeds_", "") : "Mat";
                GameObject go = new GameObject(name + "_" + tag);
                go.transform.SetParent(parent, false);
                MeshFilter mf = go.AddComponent<MeshFilter>(); mf.sharedMesh = b.ToMesh(go.name);
                MeshRenderer mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = mat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                mr.receiveShadows = true;
            }
            // Empty builders are dropped in this reset too, and the matrix returns to identity.
            _mats.Clear(); _builders.Clear(); _stack.Clear(); _current = Matrix4x4.identity;
        }

        private readonly List<Material> _mats = new List<Material>();
        private readonly List<MeshBuilder> _builders = new List<MeshBuilder>();
        private readonly Stack<Matrix4x4> _stack = new Stack<Matrix4x4>();
        private Matrix4x4 _current = Matrix4x4.identity;
    }
}
