// Stand-in for Unity's Transform (UnityEngine): the hierarchy (parent, children, sibling order) with local
// position/rotation/scale and the world pose derived from the parents; point and direction transforms; Find.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        [NonSerialized] internal Vector3 m_localPosition;
        [NonSerialized] internal Quaternion m_localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        /// <summary>
        /// Returns 0 for a transform with no parent, whereas Unity gives a root object its index
        /// among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => m_parent != null ? m_parent.m_children.IndexOf(this) : 0;
        public void SetSiblingIndex(int index)
        {
            // With no parent this does nothing, whereas Unity reorders a root object among the
            // scene's root objects.
            if (m_parent == null) return;
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set the parent: the new parent is a child of this transform"); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Lifecycle.RefreshTree(m_gameObject);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;
        internal void SetParentRaw(Transform p)
        {
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
        }
        public void DetachChildren() { foreach (Transform c in m_children.ToArray()) c.SetParent(null, true); }

        // Direct children by name; "a/b" goes down the path.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = Quaternion.Normalize(value); }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent != null ? m_parent.localToWorldMatrix * m : m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => m_parent != null ? m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition) : m_localPosition;
            set => m_localPosition = m_parent != null ? m_parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
        }
        public Quaternion rotation
        {
            get => m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation;
            set => m_localRotation = Quaternion.Normalize(m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        // The scale of the world matrix with the world rotation taken out (exact without skew, as Unity's).
        public Vector3 lossyScale
        {
            get
            {
                if (m_parent == null) return m_localScale;
                Matrix4x4 m = localToWorldMatrix;
                Quaternion inv = Quaternion.Inverse(rotation);
                return new Vector3((inv * (Vector3)m.GetColumn(0)).x, (inv * (Vector3)m.GetColumn(1)).y, (inv * (Vector3)m.GetColumn(2)).z);
            }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPosition = p; localRotation = r; }
        public void GetPositionAndRotation(out Vector3 p, out Quaternion r) { p = position; r = rotation; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public void Translate(Vector3 t, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
        public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
    }
}
