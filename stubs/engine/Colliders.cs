// Stand-in for Unity's colliders (UnityEngine): BoxCollider, SphereCollider, CapsuleCollider and MeshCollider
// (its mesh bounds as a box) with their world shapes from the transform's world pose and scale; isTrigger,
// enabled, world bounds, ray tests and point distances used by Physics.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> s_all = new List<Collider>();

        bool m_enabled = true;
        public bool isTrigger;
        public float contactOffset = 0.01f;

        protected Collider() => s_all.Add(this);

        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        /// <summary>
        /// Unity returns an empty box here when the collider is disabled or its GameObject is
        /// inactive, but this stub computes the world bounds regardless of enabled or active state.
        /// </summary>
        public Bounds bounds => WorldBounds();

        internal abstract Bounds WorldBounds();
        // Entry distance along a unit ray from outside the shape (a ray starting inside hits nothing).
        internal abstract bool RayShape(Vector3 o, Vector3 d, out float t, out Vector3 normal);
        // Distance from a world point to the shape (0 inside).
        internal abstract float Distance(Vector3 p);
        internal abstract Vector3 Closest(Vector3 p);

        public Vector3 ClosestPoint(Vector3 position) => Closest(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!RayShape(ray.origin, ray.direction, out float t, out Vector3 n) || t > maxDistance) return false;
            hitInfo = new RaycastHit(ray.origin + ray.direction * t, n, t, this);
            return true;
        }

        internal static IEnumerable<Collider> LiveColliders()
        {
            s_all.RemoveAll(c => c.m_destroyed);
            return s_all.ToArray();
        }
    }

    // A box in the local space of a transform: the shared code of BoxCollider and MeshCollider.
    internal static class BoxShape
    {
        internal static Bounds WorldBounds(Transform tr, Vector3 center, Vector3 size) => BoundsMath.ToWorld(tr.localToWorldMatrix, new Bounds(center, size));

        internal static bool Ray(Transform tr, Vector3 center, Vector3 size, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Matrix4x4 w2l = tr.worldToLocalMatrix;
            Vector3 lo = w2l.MultiplyPoint3x4(o), ld = w2l.MultiplyVector(d);
            Vector3 mn = center - size * 0.5f, mx = center + size * 0.5f;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < mn[i] || lo[i] > mx[i]) return false;
                    continue;
                }
                float a = (mn[i] - lo[i]) / ld[i], b = (mx[i] - lo[i]) / ld[i];
                float s = -1f;
                if (a > b) { (a, b) = (b, a); s = 1f; }
                if (a > t0) { t0 = a; axis = i; sign = s; }
                t1 = MathF.Min(t1, b);
                if (t0 > t1) return false;
            }
            if (axis < 0 || t0 < 0f) return false;   // behind, or starting inside
            t = t0;
            var ln = Vector3.zero;
            ln[axis] = sign;
            // normals go through the inverse transpose
            normal = new Vector3(
                w2l.m00 * ln.x + w2l.m10 * ln.y + w2l.m20 * ln.z,
                w2l.m01 * ln.x + w2l.m11 * ln.y + w2l.m21 * ln.z,
                w2l.m02 * ln.x + w2l.m12 * ln.y + w2l.m22 * ln.z).normalized;
            return true;
        }

        internal static Vector3 Closest(Transform tr, Vector3 center, Vector3 size, Vector3 p)
        {
            Vector3 lp = tr.InverseTransformPoint(p);
            return tr.TransformPoint(Vector3.Min(Vector3.Max(lp, center - size * 0.5f), center + size * 0.5f));
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_center, m_size = Vector3.one;
        public Vector3 center { get => m_center; set => m_center = value; }
        public Vector3 size { get => m_size; set => m_size = value; }
        internal override Bounds WorldBounds() => BoxShape.WorldBounds(transform, m_center, m_size);
        internal override bool RayShape(Vector3 o, Vector3 d, out float t, out Vector3 normal) => BoxShape.Ray(transform, m_center, m_size, o, d, out t, out normal);
        internal override Vector3 Closest(Vector3 p) => BoxShape.Closest(transform, m_center, m_size, p);
        internal override float Distance(Vector3 p) => (Closest(p) - p).magnitude;
    }

    // The mesh is stood in for by its bounds box.
    public class MeshCollider : Collider
    {
        Mesh m_mesh;
        bool m_convex;
        public Mesh sharedMesh { get => m_mesh; set => m_mesh = value; }
        /// <summary>
        /// The convex flag is stored but never changes the shape in this stub, so every
        /// MeshCollider acts as its mesh's bounds box, unlike Unity, where a convex MeshCollider
        /// uses the mesh's convex hull and a non-convex one uses its triangles.
        /// </summary>
        public bool convex { get => m_convex; set => m_convex = value; }
        Vector3 C => m_mesh != null ? m_mesh.bounds.center : Vector3.zero;
        Vector3 S => m_mesh != null ? m_mesh.bounds.size : Vector3.zero;
        internal override Bounds WorldBounds() => m_mesh != null ? BoxShape.WorldBounds(transform, C, S) : new Bounds(transform.position, Vector3.zero);
        internal override bool RayShape(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            return m_mesh != null && BoxShape.Ray(transform, C, S, o, d, out t, out normal);
        }
        internal override Vector3 Closest(Vector3 p) => m_mesh != null ? BoxShape.Closest(transform, C, S, p) : transform.position;
        internal override float Distance(Vector3 p) => m_mesh != null ? (Closest(p) - p).magnitude : float.PositiveInfinity;
    }

    public class SphereCollider : Collider
    {
        Vector3 m_center;
        float m_radius = 0.5f;
        public Vector3 center { get => m_center; set => m_center = value; }
        public float radius { get => m_radius; set => m_radius = value; }

        internal Vector3 WorldCenter => transform.TransformPoint(m_center);
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return m_radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z))); }
        }
        internal override Bounds WorldBounds() => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));
        internal override bool RayShape(Vector3 o, Vector3 d, out float t, out Vector3 normal) =>
            Shapes.RaySphere(o, d, WorldCenter, WorldRadius, out t, out normal);
        internal override float Distance(Vector3 p) => MathF.Max(0f, (p - WorldCenter).magnitude - WorldRadius);
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = WorldCenter, v = p - c;
            float r = WorldRadius;
            return v.magnitude <= r ? p : c + v.normalized * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_center;
        float m_radius = 0.5f, m_height = 2f;
        int m_direction = 1;
        public Vector3 center { get => m_center; set => m_center = value; }
        public float radius { get => m_radius; set => m_radius = value; }
        public float height { get => m_height; set => m_height = value; }
        public int direction { get => m_direction; set => m_direction = value; }

        // the world segment and radius
        internal void World(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            int d = Math.Clamp(m_direction, 0, 2);
            float axisScale = MathF.Abs(s[d]);
            float other = d == 0 ? MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)) : d == 1 ? MathF.Max(MathF.Abs(s.x), MathF.Abs(s.z)) : MathF.Max(MathF.Abs(s.x), MathF.Abs(s.y));
            r = m_radius * other;
            var axis = Vector3.zero;
            axis[d] = 1f;
            Vector3 c = transform.TransformPoint(m_center), dir = transform.TransformDirection(axis);
            float half = MathF.Max(0f, m_height * axisScale * 0.5f - r);
            a = c - dir * half;
            b = c + dir * half;
        }
        internal override Bounds WorldBounds()
        {
            World(out Vector3 a, out Vector3 b, out float r);
            var bd = new Bounds(a, Vector3.one * 2f * r);
            bd.Encapsulate(new Bounds(b, Vector3.one * 2f * r));
            return bd;
        }
        internal override bool RayShape(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            return Shapes.RayCapsule(o, d, a, b, r, out t, out normal);
        }
        internal override float Distance(Vector3 p)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            return MathF.Max(0f, (p - Shapes.ClosestOnSegment(p, a, b)).magnitude - r);
        }
        internal override Vector3 Closest(Vector3 p)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            Vector3 q = Shapes.ClosestOnSegment(p, a, b), v = p - q;
            return v.magnitude <= r ? p : q + v.normalized * r;
        }
    }

    internal static class Shapes
    {
        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 m = o - c;
            float cc = m.sqrMagnitude - r * r;
            if (cc <= 0f) return false;          // starts inside
            float b = Vector3.Dot(m, d);
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - MathF.Sqrt(disc);
            normal = (o + d * t - c).normalized;
            return true;
        }

        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity; normal = Vector3.zero;
            if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;   // starts inside
            bool hit = false;
            if (RaySphere(o, d, a, r, out float ta, out Vector3 na)) { t = ta; normal = na; hit = true; }
            if (RaySphere(o, d, b, r, out float tb, out Vector3 nb) && tb < t) { t = tb; normal = nb; hit = true; }
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = axis / len;
                Vector3 dp = d - u * Vector3.Dot(d, u), op = (o - a) - u * Vector3.Dot(o - a, u);
                float qa = dp.sqrMagnitude, qb = 2f * Vector3.Dot(dp, op), qc = op.sqrMagnitude - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - MathF.Sqrt(disc)) / (2f * qa);
                    float s = Vector3.Dot(o + d * tc - a, u);
                    if (tc >= 0f && s >= 0f && s <= len && tc < t)
                    {
                        t = tc;
                        Vector3 p = o + d * tc;
                        normal = (p - (a + u * s)).normalized;
                        hit = true;
                    }
                }
            }
            return hit;
        }
    }
}
