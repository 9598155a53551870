using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DoubleBeds.Visual
{
    /// <summary>
    /// Solid primitives for the procedural beds, each added to a MeshBuilder under its current
    /// transform, plus the named children the beds hang their parts on. UVs are in metres times
    /// the given scale, so one texture keeps its size across parts.
    /// </summary>
    internal static class MeshKit
    {
        private static readonly Vector3[] Axes = { Vector3.right, Vector3.up, Vector3.forward };

        /// <summary>An empty named child at a local pose.</summary>
        public static Transform Child(Transform parent, string name, Vector3 pos, Quaternion rot)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = pos;
            t.localRotation = rot;
            return t;
        }

        /// <summary>A named child that draws one mesh with one material.</summary>
        public static MeshRenderer Part(Transform parent, string name, Mesh mesh, Material mat, bool shadows)
        {
            GameObject go = Child(parent, name, Vector3.zero, Quaternion.identity).gameObject;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = shadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            r.receiveShadows = true;
            return r;
        }

        /// <summary>
        /// A box of the given size centred on c. Each face is mapped flat: top and bottom by x and
        /// z, the sides by their horizontal axis and y, shifted by uvOffset.
        /// </summary>
        public static void Box(MeshBuilder b, Vector3 c, Vector3 size, Quaternion rot, float uvPerMeter, Vector2 uvOffset)
        {
            Vector3 h = size * 0.5f;
            b.Push(c, rot);
            for (int f = 0; f < 6; f++)
            {
                int a = f % 3;
                float s = f < 3 ? 1f : -1f;
                // u and v are chosen so that u x v points out of the face, which keeps the
                // corner order below wound outward.
                Vector3 n = Axes[a] * s;
                Vector3 u = s > 0f ? Axes[(a + 1) % 3] : Axes[(a + 2) % 3];
                Vector3 v = s > 0f ? Axes[(a + 2) % 3] : Axes[(a + 1) % 3];
                Vector3 nh = Vector3.Scale(n, h), uh = Vector3.Scale(u, h), vh = Vector3.Scale(v, h);
                Vector3 p0 = nh - uh - vh, p1 = nh + uh - vh, p2 = nh + uh + vh, p3 = nh - uh + vh;
                b.Quad(b.Add(p0, n, FaceUV(p0 + h, a, uvPerMeter, uvOffset)), b.Add(p1, n, FaceUV(p1 + h, a, uvPerMeter, uvOffset)),
                       b.Add(p2, n, FaceUV(p2 + h, a, uvPerMeter, uvOffset)), b.Add(p3, n, FaceUV(p3 + h, a, uvPerMeter, uvOffset)));
            }
            b.Pop();
        }

        private static Vector2 FaceUV(Vector3 p, int axis, float k, Vector2 off)
        {
            if (axis == 1) return new Vector2(p.x, p.z) * k + off;
            return (axis == 0 ? new Vector2(p.z, p.y) : new Vector2(p.x, p.y)) * k + off;
        }

        /// <summary>A round bar from one point to another, capped at both ends or at neither.</summary>
        public static void Cylinder(MeshBuilder b, Vector3 from, Vector3 to, float r, int seg, bool caps, float uvAround, float uvAlong)
        {
            Cylinder(b, from, to, r, r, seg, caps, caps, uvAround, uvAlong, true);
        }

        /// <summary>
        /// A bar that tapers from radius r0 at <paramref name="from"/> to r1 at <paramref name="to"/>,
        /// with a cap flag per end; smooth shades it round, otherwise each side is a flat facet.
        /// </summary>
        public static void Cylinder(MeshBuilder b, Vector3 from, Vector3 to, float r0, float r1, int seg, bool capFrom, bool capTo,
            float uvAround, float uvAlong, bool smooth)
        {
            Vector3 axis = to - from;
            float len = axis.magnitude;
            if (len < 1e-6f) return;
            List<Vector2> pr = new List<Vector2>(4);
            if (capFrom) pr.Add(new Vector2(0f, 0f));
            pr.Add(new Vector2(r0, 0f));
            pr.Add(new Vector2(r1, len));
            if (capTo) pr.Add(new Vector2(0f, len));
            b.Push(from, Quaternion.FromToRotation(Vector3.up, axis / len));
            Lathe(b, pr, seg, uvAround, uvAlong, null, smooth);
            b.Pop();
        }

        /// <summary>
        /// Turns a profile of (radius, height) points, listed from the bottom up, round the y axis.
        /// Each profile segment keeps its own edge; smooth shades round the axis, otherwise each of
        /// the seg sectors is flat. Flat rings (caps, ledges) are mapped by x and z.
        /// </summary>
        public static void Lathe(MeshBuilder b, List<Vector2> profile, int seg, float uvAround, float uvAlong, Vector2? uvOffset, bool smooth)
        {
            if (profile == null || profile.Count < 2 || seg < 3) return;
            Vector2 off = uvOffset ?? Vector2.zero;
            float maxR = 0f;
            foreach (Vector2 p in profile) maxR = Mathf.Max(maxR, p.x);
            float around = 2f * Mathf.PI * maxR * uvAround;
            float along = 0f;
            for (int k = 0; k + 1 < profile.Count; k++)
            {
                Vector2 p0 = profile[k], p1 = profile[k + 1];
                Vector2 d = p1 - p0;
                float len = d.magnitude;
                if (len < 1e-6f) continue;
                // Outward in the (radius, height) plane: right of the direction of travel.
                Vector2 n = new Vector2(d.y, -d.x) / len;
                bool flat = Mathf.Abs(n.y) > 0.99f;
                float v0 = along * uvAlong, v1 = (along + len) * uvAlong;
                along += len;
                if (smooth)
                {
                    int start = b.Vertices.Count;
                    for (int j = 0; j <= seg; j++)
                    {
                        float t = (float)j / seg;
                        Vector3 dir = Around(t), nm = new Vector3(n.x * dir.x, n.y, n.x * dir.z);
                        Vector3 a = Ring(p0, dir), c = Ring(p1, dir);
                        b.Add(a, nm, LatheUV(a, t, v0, flat, around, uvAround, uvAlong, off));
                        b.Add(c, nm, LatheUV(c, t, v1, flat, around, uvAround, uvAlong, off));
                    }
                    for (int j = 0; j < seg; j++)
                    {
                        int i = start + 2 * j;
                        b.Quad(i, i + 1, i + 3, i + 2);
                    }
                }
                else
                {
                    for (int j = 0; j < seg; j++)
                    {
                        float t0 = (float)j / seg, t1 = (float)(j + 1) / seg;
                        Vector3 d0 = Around(t0), d1 = Around(t1), mid = Around((t0 + t1) * 0.5f);
                        Vector3 nm = new Vector3(n.x * mid.x, n.y, n.x * mid.z);
                        Vector3 a = Ring(p0, d0), c = Ring(p1, d0), e = Ring(p1, d1), g = Ring(p0, d1);
                        b.Quad(b.Add(a, nm, LatheUV(a, t0, v0, flat, around, uvAround, uvAlong, off)),
                               b.Add(c, nm, LatheUV(c, t0, v1, flat, around, uvAround, uvAlong, off)),
                               b.Add(e, nm, LatheUV(e, t1, v1, flat, around, uvAround, uvAlong, off)),
                               b.Add(g, nm, LatheUV(g, t1, v0, flat, around, uvAround, uvAlong, off)));
                    }
                }
            }
        }

        private static Vector3 Around(float t)
        {
            float a = t * 2f * Mathf.PI;
            return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
        }

        private static Vector3 Ring(Vector2 p, Vector3 dir) { return new Vector3(dir.x * p.x, p.y, dir.z * p.x); }

        private static Vector2 LatheUV(Vector3 pos, float t, float v, bool flat, float around, float ku, float kv, Vector2 off)
        {
            return (flat ? new Vector2(pos.x * ku, pos.z * kv) : new Vector2(t * around, v)) + off;
        }

        /// <summary>A ring of tube radius r round a circle of radius R in the xz plane, turned by rot.</summary>
        public static void Torus(MeshBuilder b, Vector3 c, Quaternion rot, float R, float r, int segR, int segr, float uvAround, float uvTube)
        {
            if (segR < 3 || segr < 3) return;
            b.Push(c, rot);
            int start = b.Vertices.Count, s = segr + 1;
            for (int i = 0; i <= segR; i++)
            {
                Vector3 e = Around((float)i / segR);
                for (int j = 0; j <= segr; j++)
                {
                    float th = 2f * Mathf.PI * j / segr;
                    Vector3 n = e * Mathf.Cos(th) + Vector3.up * Mathf.Sin(th);
                    b.Add(e * R + n * r, n, new Vector2(2f * Mathf.PI * R * i / segR * uvAround, th * r * uvTube));
                }
            }
            for (int i = 0; i < segR; i++)
                for (int j = 0; j < segr; j++)
                {
                    int q = start + i * s + j;
                    b.Quad(q, q + 1, q + s + 1, q + s);
                }
            b.Pop();
        }

        /// <summary>An ellipsoid with the given semi-axes, turned by rot; seg columns round y, rings from pole to pole.</summary>
        public static void Ellipsoid(MeshBuilder b, Vector3 c, Vector3 radii, Quaternion rot, int seg, int rings)
        {
            if (seg < 3 || rings < 2) return;
            b.Push(c, rot);
            int start = b.Vertices.Count, s = seg + 1;
            float girth = Mathf.PI * (radii.x + radii.z);
            for (int i = 0; i <= rings; i++)
            {
                float v = -Mathf.PI * 0.5f + Mathf.PI * i / rings;
                float cv = Mathf.Cos(v), sv = Mathf.Sin(v);
                for (int j = 0; j <= seg; j++)
                {
                    float u = -Mathf.PI + 2f * Mathf.PI * j / seg;
                    float cu = Mathf.Cos(u), su = Mathf.Sin(u);
                    Vector3 p = new Vector3(radii.x * cv * cu, radii.y * sv, radii.z * cv * su);
                    // The surface normal of an ellipsoid divides by each semi-axis.
                    Vector3 n = new Vector3(cv * cu / radii.x, sv / radii.y, cv * su / radii.z);
                    b.Add(p, n, new Vector2(girth * j / seg, Mathf.PI * radii.y * i / rings));
                }
            }
            for (int i = 0; i < rings; i++)
                for (int j = 0; j < seg; j++)
                {
                    int q = start + i * s + j;
                    b.Quad(q, q + s, q + s + 1, q + 1);
                }
            b.Pop();
        }

        public static void Sphere(MeshBuilder b, Vector3 c, float r, int seg, int rings)
        {
            Ellipsoid(b, c, new Vector3(r, r, r), Quaternion.identity, seg, rings);
        }
    }
}
