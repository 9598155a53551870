using UnityEngine;

namespace DoubleBeds.Visual
{
    /// <summary>
    /// Soft goods built procedurally from quads. Cushions are superellipsoids. Blankets lie flat on the bed and fall over its chosen
    /// sides and foot in a circular bend followed by a straight drop. Curtains are pleated panels.
    /// </summary>
    internal static class SoftKit
    {
        /// <summary>
        /// Returns 1 for zero, so a zero cosine or sine still yields a definite side instead of
        /// collapsing to 0.
        /// </summary>
        private static float Sgn(float v) => v < 0f ? -1f : 1f;
        /// <summary>
        /// Signed power keeps the sign of v while bending its magnitude, so negative cosines stay
        /// negative after raising to e.
        /// </summary>
        private static float Pw(float v, float e) => Sgn(v) * Mathf.Pow(Mathf.Abs(v), e);

        /// <summary>Superellipsoid cushion. roundSide and roundPlan are the exponents along the height and across the footprint (1 = ellipsoid, lower = boxier).</summary>
        public static void Cushion(MeshBuilder mb, Vector3 c, Vector3 size, float roundSide, float roundPlan, int seg, float uvPerMeter)
        {
            Vector3 half = size * 0.5f;
            // n latitude rings span pole to pole with seg / 2 steps; each ring holds seg + 1
            // vertices because the seam vertex is duplicated for clean UVs.
            int n = seg / 2, s = seg + 1;
            int b = mb.Vertices.Count;
            for (int i = 0; i <= n; i++)
            {
                // v runs from -π/2 (bottom pole) to +π/2 (top pole); with seg = 16, n = 8 and each
                // ring is π/8 apart.
                float v = -Mathf.PI * 0.5f + Mathf.PI * i / n;
                float cv = Mathf.Cos(v), sv = Mathf.Sin(v);
                for (int j = 0; j <= seg; j++)
                {
                    float u = -Mathf.PI + Mathf.PI * 2f * j / seg;
                    float cu = Mathf.Cos(u), su = Mathf.Sin(u);
                    var d = new Vector3(half.x * Pw(cv, roundSide) * Pw(cu, roundPlan), half.y * Pw(sv, roundSide), half.z * Pw(cv, roundSide) * Pw(su, roundPlan));
                    // Normal of a superellipsoid uses the complementary exponents 2 - e and
                    // divides by the half extents; with exponents of 1 it reduces to the ellipsoid
                    // normal.
                    var q = new Vector3(Pw(cv, 2f - roundSide) * Pw(cu, 2f - roundPlan) / half.x, Pw(sv, 2f - roundSide) / half.y, Pw(cv, 2f - roundSide) * Pw(su, 2f - roundPlan) / half.z);
                    // At the poles the normal formula goes to zero length, so it falls back to
                    // straight up or down by the sign of sin v.
                    if (q.sqrMagnitude < 1e-10f) q = new Vector3(0f, Sgn(sv), 0f);
                    q.Normalize();
                    mb.Add(c + d, q, BoxUV(d, q, uvPerMeter));
                }
            }
            for (int i = 0; i < n; i++)
                for (int j = 0; j < seg; j++)
                {
                    // Ring stride is s = seg + 1 because of the duplicated seam vertex; q/r are on
                    // one ring and g/h are the same columns on the next.
                    int q = b + i * s + j, r = q + 1, g = q + s, h = g + 1;
                    mb.Quad(q, g, h, r);
                }
        }

        /// <summary>
        /// Projects the point onto the plane facing its dominant normal axis, so tops use x/z and
        /// sides use z/y or x/y, scaled by k.
        /// </summary>
        private static Vector2 BoxUV(Vector3 p, Vector3 n, float k)
        {
            float ax = Mathf.Abs(n.x), ay = Mathf.Abs(n.y), az = Mathf.Abs(n.z);
            if (ay >= ax && ay >= az) return new Vector2(p.x, p.z) * k;
            return ax >= az ? new Vector2(p.z, p.y) * k : new Vector2(p.x, p.y) * k;
        }

        /// <summary>A draped cloth over a rectangle, hanging over the chosen sides and the foot, emitted with an offset back face.</summary>
        public static void Cover(MeshBuilder mb, Drape d, int segS, int segT, float uvPerMeter, bool fullUV, float thick)
        {
            // Length along the cloth of the quarter circle bend of radius Edge; with Edge 0.1 it
            // is about 0.157.
            float arc = d.Edge * Mathf.PI * 0.5f;
            // The cloth parameter range grows past each hanging side by the bend length plus the
            // straight drop, so the grid covers the whole hang.
            float s0 = -d.HalfWidth - (d.HangLeft ? arc + d.DropSides : 0f), s1 = d.HalfWidth + (d.HangRight ? arc + d.DropSides : 0f);
            // The foot only extends when DropFoot is positive, which matches DrapePoint treating a
            // non-positive DropFoot as no foot drape.
            float t0 = d.Z0, t1 = d.Z1 + (d.DropFoot > 0f ? arc + d.DropFoot : 0f);
            var pos = new Vector3[segS + 1, segT + 1];
            var uv = new Vector2[segS + 1, segT + 1];
            for (int i = 0; i <= segS; i++)
            {
                float s = Mathf.Lerp(s0, s1, (float)i / segS);
                for (int j = 0; j <= segT; j++)
                {
                    float t = Mathf.Lerp(t0, t1, (float)j / segT);
                    pos[i, j] = DrapePoint(d, s, t, arc);
                    // fullUV stretches one texture over the whole cloth in 0..1; otherwise UVs
                    // tile by meters of unfolded cloth.
                    uv[i, j] = fullUV ? new Vector2((s - s0) / (s1 - s0), (t - t0) / (t1 - t0)) : new Vector2(s, t) * uvPerMeter;
                }
            }
            Emit(mb, pos, uv, segS, segT, thick);
        }

        /// <summary>Piecewise drape: the rest plane, then a circular bend of radius Edge, then a straight drop. The wave noise eases off where the cloth hangs, and folds gather there instead.</summary>
        private static Vector3 DrapePoint(Drape d, float s, float t, float arc)
        {
            // b is how far past the rest edge this point lies in cloth length; zero or less means
            // it is still on the top.
            float b = Mathf.Abs(s) - d.HalfWidth, x; float h = 0f, hs = 0f;
            // Inside the bend the angle is arc length over radius, so at b = arc the angle is π/2
            // and the cloth points straight down.
            if (b <= 0f) x = s;
            else if (b <= arc) { float th = b / d.Edge; x = Sgn(s) * (d.HalfWidth + d.Edge * Mathf.Sin(th)); h = -d.Edge * (1f - Mathf.Cos(th)); hs = b / arc * 0.3f; }
            else { x = Sgn(s) * (d.HalfWidth + d.Edge); h = -d.Edge - (b - arc); hs = 0.3f + 0.7f * Mathf.Clamp01((b - arc) / Mathf.Max(0.01f, d.DropSides)); }
            float z; float hf = 0f, hz = 0f;
            float f = t - d.Z1;
            // The foot is handled the same way along t, using Z1 as the edge where the bend
            // starts.
            if (f <= 0f || d.DropFoot <= 0f) z = t;
            else if (f <= arc) { float th = f / d.Edge; z = d.Z1 + d.Edge * Mathf.Sin(th); hf = -d.Edge * (1f - Mathf.Cos(th)); hz = f / arc * 0.3f; }
            else { z = d.Z1 + d.Edge; hf = -d.Edge - (f - arc); hz = 0.3f + 0.7f * Mathf.Clamp01((f - arc) / Mathf.Max(0.01f, d.DropFoot)); }
            // e fades the surface waves toward 0 as the cloth bends and hangs, since hs and hz
            // rise from 0 to 1 there.
            float seed = d.Seed, e = (1f - hs) * (1f - hz);
            float wav = d.Wave * e * (0.55f * Mathf.Sin(s * 4.1f + t * 1.7f + seed) + 0.30f * Mathf.Sin(t * 5.3f - s * 2.2f + 2.1f * seed) + 0.15f * Mathf.Sin(s * 9.7f + t * 7.9f + seed * 0.7f));
            // Side folds grow with hs, so they only appear where the cloth turns down and are
            // strongest on the straight drop.
            float foldS = d.Folds * hs * Mathf.Sin(t * 11f + seed) * (0.7f + 0.3f * Mathf.Sin(t * 3.1f + seed));
            float foldT = d.Folds * hz * Mathf.Sin(s * 11f + 1.3f * seed) * (0.7f + 0.3f * Mathf.Sin(s * 2.9f + seed));
            float y = d.Top + h + hf + wav;
            // Clamping at Floor stops a long drop from passing through the ground.
            if (y < d.Floor) y = d.Floor;
            // Folds are applied only past the top edge (b > 0, f > 0) so the flat top keeps its
            // shape.
            return new Vector3(d.CenterX + x + Sgn(s) * foldS * (b > 0f ? 1f : 0f), y, z + foldT * (f > 0f ? 1f : 0f));
        }

        /// <summary>A pleated curtain panel hanging down from its top edge, the pleats deepening toward the hem.</summary>
        public static void Curtain(MeshBuilder mb, float width, float height, float pleatWidth, float depth, float uvPerMeter, float seed)
        {
            // About six columns per pleat, never fewer than 8; a width of 1 with pleats 0.25 gives
            // 24 columns.
            int nx = Mathf.Max(8, Mathf.RoundToInt(width / pleatWidth * 6f)), ny = 8;
            var pos = new Vector3[nx + 1, ny + 1];
            var uv = new Vector2[nx + 1, ny + 1];
            for (int i = 0; i <= nx; i++)
            {
                float x = width * i / nx;
                for (int j = 0; j <= ny; j++)
                {
                    float yn = (float)j / ny;
                    float y = -height * yn;
                    // Pleat depth grows from 75% at the top to 100% at the hem, with a small extra
                    // ripple only toward the hem.
                    float z = depth * (0.75f + 0.25f * yn) * Mathf.Sin(x / pleatWidth * Mathf.PI * 2f + seed) + 0.02f * yn * Mathf.Sin(x * 3f + seed);
                    pos[i, j] = new Vector3(x, y, z);
                    uv[i, j] = new Vector2(x, y) * uvPerMeter;
                }
            }
            // Curtains use a fixed back offset of 8 mm.
            Emit(mb, pos, uv, nx, ny, 0.008f);
        }

        /// <summary>Emits a quad grid (ni × nj quads) twice: the front, and a back set thick behind it along the normals with flipped normals and winding.</summary>
        private static void Emit(MeshBuilder mb, Vector3[,] pos, Vector2[,] uv, int ni, int nj, float thick)
        {
            var nrm = new Vector3[ni + 1, nj + 1];
            for (int i = 0; i <= ni; i++)
                for (int j = 0; j <= nj; j++)
                {
                    // Central differences, clamped to one-sided at the grid border, so edge
                    // vertices still get a usable tangent.
                    var du = pos[Mathf.Min(i + 1, ni), j] - pos[Mathf.Max(i - 1, 0), j];
                    var dv = pos[i, Mathf.Min(j + 1, nj)] - pos[i, Mathf.Max(j - 1, 0)];
                    // Cross order dv × du sets which way the front faces; changing it flips both
                    // sides and the winding below must follow.
                    var n = Vector3.Cross(dv, du);
                    // Degenerate spots, where both tangents vanish, fall back to up rather than a
                    // NaN normal.
                    nrm[i, j] = n.sqrMagnitude > 1e-12f ? n.normalized : Vector3.up;
                }
            for (int side = 0; side < 2; side++)
            {
                int b = mb.Vertices.Count;
                float f = side == 0 ? 1f : -1f;
                for (int i = 0; i <= ni; i++)
                    for (int j = 0; j <= nj; j++)
                        mb.Add(pos[i, j] - (side == 0 ? Vector3.zero : nrm[i, j] * thick), nrm[i, j] * f, uv[i, j]);
                for (int i = 0; i < ni; i++)
                    for (int j = 0; j < nj; j++)
                    {
                        int q = b + i * (nj + 1) + j, r = q + 1, g = q + (nj + 1), h = g + 1;
                        // Winding is reversed on the back so its triangles face the opposite way
                        // to the front.
                        if (side == 0) mb.Quad(q, r, h, g);
                        else mb.Quad(q, g, h, r);
                    }
            }
        }
    }
}
