/*
 * Builds eight bed models in code. Build picks a builder by the kind's key and returns a BuiltBed
 * that holds a root GameObject, collider and roof bounds, sleeping-spot children and any moving
 * parts. Each builder adds boxes, lathed posts, cylinders and soft bedding to one PartSet, which
 * Build emits under the root in a single step after the builder returns. Doors and curtains are
 * built into their own PartSet under their own child transform by Movable. A static counter, reset
 * from the prefab name at the start of Build, gives every box a texture offset in call order. All
 * positions are local to a root at the bed centre, with negative Z as the head.
 */
using System.Collections.Generic;
using DoubleBeds.Gameplay;
using Jotunn.Managers;
using UnityEngine;

namespace DoubleBeds.Visual
{
    /// <summary>
    /// Eight procedural bed shapes, each built around the bed centre at local origin.
    /// </summary>
    internal static class BedModels
    {
        // Deterministic per-shape texture offsets, seeded from the prefab name so the
        // build is reproducible.
        private static int _uvSeed;

        /// <summary>
        /// Settings for one set of bedding passed to Bed. X and Z shift its centre off the origin.
        /// Bottom is the height of the mattress underside and Thick is its thickness, so the
        /// mattress top is Bottom plus Thick. A null Pelt skips the pelt, and a null PeltTop skips
        /// its extra layers.
        /// </summary>
        private struct Bedding
        {
            public float X, Z, Width, Length, Bottom, Thick;
            /// <summary>
            /// A value of 1 gives one wide pillow; any other value draws two pillows side by side.
            /// </summary>
            public int Pillows;
            public Material Mattress, Wool, Sheet, Pillow, Pelt, PeltTop;
            /// <summary>
            /// Passed on as the drape seed for the cover, sheet and pelt; each builder uses a
            /// different value.
            /// </summary>
            public float Seed;
            /// <summary>
            /// When set, the cover's foot drop is 0.75 of the mattress thickness and the pelt's is
            /// 0.5; otherwise both foot drops are zero.
            /// </summary>
            public bool FootHang;  // cover and pelt hang over the foot edge
        }

        /// <summary>
        /// Width along X, height and length along Z for each kind, keyed the same way as Build. An
        /// unknown key gets 2.2 by 1.0 by 2.7. The X and Z values equal the ground colliders the
        /// builders add, for example 2.2 by 2.6 for straw and 2.4 by 2.8 for box.
        /// </summary>
        public static Vector3 Size(BedKind k)
        {
            switch (k.Key)
            {
                case "straw":  return new Vector3(2.2f, 0.45f, 2.6f);
                case "plank":  return new Vector3(2.2f, 1.12f, 2.7f);
                case "bunk":   return new Vector3(1.4f, 1.9f, 2.62f);
                case "box":    return new Vector3(2.4f, 1.95f, 2.8f);
                case "jarl":   return new Vector3(2.5f, 1.62f, 3.0f);
                case "canopy": return new Vector3(2.4f, 2.25f, 2.9f);
                case "dvergr": return new Vector3(2.4f, 1.62f, 2.9f);
                case "ember":  return new Vector3(2.5f, 1.4f, 3.0f);
                default:       return new Vector3(2.2f, 1.0f, 2.7f);
            }
        }

        /// <summary>
        /// Advances the shared counter and turns it into a texture offset. The fractional part of
        /// each scaled sine lies in [0,1), and multiplying by 4 puts both coordinates in [0,4).
        /// Each call advances the counter, so the offset a box gets depends on how many boxes came
        /// before it in the same Build.
        /// </summary>
        private static Vector2 Off()
        {
            _uvSeed++;
            float u = Mathf.Sin(_uvSeed * 12.9898f) * 43758.547f;
            float v = Mathf.Sin(_uvSeed * 78.233f) * 12345.678f;
            return new Vector2(u - Mathf.Floor(u), v - Mathf.Floor(v)) * 4f;
        }

        /// <summary>
        /// Mats.Init runs before any material is read, including the wool lookup below. A key with
        /// no case adds no parts, colliders or sleeping spots, so the root gets only the BedLook
        /// component.
        /// </summary>
        public static BuiltBed Build(BedKind k)
        {
            Mats.Init();
            // Masking keeps the seed in 0..255. The same prefab name therefore restarts the
            // counter at the same value, and a rebuild repeats its texture offsets.
            _uvSeed = k.Prefab.GetStableHashCode() & 255;
            BuiltBed bed = new BuiltBed { Root = new GameObject(k.Prefab + "_model") };
            PartSet ps = new PartSet();
            // The kind's default colour picks the wool used for the covers and, in the canopy bed,
            // for the roof cloth, valances and curtains.
            Material wool = Mats.Wool(k.DefaultColor);
            switch (k.Key)
            {
                case "straw":  Straw(ps, bed, wool); break;
                case "plank":  Plank(ps, bed, wool); break;
                case "bunk":   Bunk(ps, bed, wool); break;
                case "box":    Box(ps, bed, wool); break;
                case "jarl":   Jarl(ps, bed, wool); break;
                case "canopy": Canopy(ps, bed, wool); break;
                case "dvergr": Dvergr(ps, bed, wool); break;
                case "ember":  Ember(ps, bed, wool); break;
            }
            // Emits all static parts collected by the builder in one pass. Parts made by Movable
            // are not in ps; they were already emitted under their own children while the builder
            // ran.
            ps.Emit(bed.Root.transform, "bed");
            bed.Root.AddComponent<BedLook>();
            return bed;
        }

        // ------------------------------------------------------------------
        #region Straw

        private static void Straw(PartSet ps, BuiltBed bed, Material wool)
        {
            // Poles stay inside the fill so the bundle hides them.
            for (int s = -1; s <= 1; s += 2)
            {
                // The loop runs for s = -1 and s = 1, so each side gets one long pole at x ±0.98
                // and one slightly thinner, lower cross pole at z ±1.18.
                MeshKit.Cylinder(ps[Mats.Bark], new Vector3(s * 0.98f, 0.11f, -1.3f), new Vector3(s * 0.98f, 0.11f, 1.3f), 0.11f, 10, true, 2.0f, 0.8f);
                MeshKit.Cylinder(ps[Mats.Bark], new Vector3(-1.1f, 0.0935f, s * 1.18f), new Vector3(1.1f, 0.0935f, s * 1.18f), 0.099f, 10, true, 2.0f, 0.8f);
            }

            // The mattress top is 0.03 + 0.26 = 0.29, and the collider and sleeping spots below
            // build on it. Z 0.02 shifts the bedding slightly toward the foot.
            float ty = Bed(ps, new Bedding { Z = 0.02f, Width = 1.84f, Length = 2.24f, Bottom = 0.03f, Thick = 0.26f,
                Pillows = 2, Mattress = Mats.Sacking, Wool = wool, Sheet = Mats.Ticking, Pillow = Mats.Sacking, Pelt = Mats.Deer, Seed = 1.3f });

            // Scattered straw rugs around the floor bed.
            Transform root = bed.Root.transform;
            // The child name is null, so the first mesh found in the stock rug prefab is used,
            // textured with straw. If the prefab cannot be found, Borrow returns null and the rug
            // is left out.
            Borrow(root, "rug_straw", null, Mats.Straw, new Vector3(-0.55f, 0.02f, 1.0f),  Quaternion.Euler(0f, 25f, 0f),  new Vector3(0.5f, 0.8f, 0.4f));
            Borrow(root, "rug_straw", null, Mats.Straw, new Vector3( 0.75f, 0.02f, -0.6f), Quaternion.Euler(0f, 110f, 0f), new Vector3(0.45f, 0.7f, 0.35f));
            Borrow(root, "rug_straw", null, Mats.Straw, new Vector3( 0.2f, 0.02f, 1.1f),   Quaternion.Euler(0f, 200f, 0f), new Vector3(0.4f, 0.6f, 0.3f));

            // A single block from the ground to the mattress top: with ty 0.29 it is centred at
            // 0.145 and is 0.29 tall.
            Col(bed, new Vector3(0f, ty * 0.5f, 0f), new Vector3(2.2f, ty, 2.6f));
            // Lie moves the point 0.3 m toward the head, so this spot ends at (-0.46, 0.30,
            // -0.28). Side 1 mirrors it at x 0.46.
            Lie(bed, 0, new Vector3(-0.46f, ty + 0.01f, 0.02f));
            Lie(bed, 1, new Vector3(0.46f,  ty + 0.01f, 0.02f));
        }

        #endregion
        // ------------------------------------------------------------------
        #region Plank

        private static void Plank(PartSet ps, BuiltBed bed, Material wool)
        {
            Material m = Mats.Plank;
            // Four posts, taller at the head.
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
            {
                // Negative Z is the head, so sz < 0 gives the 1.05 m head posts and the foot posts
                // are 0.78 m. Centring each box at h/2 stands it on the ground.
                float h = sz < 0 ? 1.05f : 0.78f;
                Bx(ps, m, new Vector3(sx * 1.04f, h * 0.5f, sz * 1.29f), new Vector3(0.12f, h, 0.12f));
                // Rounded caps on the posts.
                Cap(ps, m, new Vector3(sx * 1.04f, h, sz * 1.29f), 0.07f);
            }
            // Side and end rails.
            for (int s = -1; s <= 1; s += 2)
            {
                // Rails at height 0.30 fit exactly between the posts. The 2.46 side rails end at z
                // ±1.23, where the posts at ±1.29 begin. The 1.96 end rails end at x ±0.98, the
                // posts' inner faces.
                Bx(ps, m, new Vector3(s * 1.04f, 0.30f, 0f), new Vector3(0.08f, 0.22f, 2.46f));
                Bx(ps, m, new Vector3(0f, 0.30f, s * 1.29f), new Vector3(1.96f, 0.22f, 0.08f));
            }
            // Head board: three evenly spaced bars.
            for (int i = 0; i < 3; i++)
                Bx(ps, m, new Vector3(0f, 0.55f + i * 0.19f, -1.29f), new Vector3(1.96f, 0.17f, 0.06f));
            // Low footboard, two bars.
            for (int i = 0; i < 2; i++)
                Bx(ps, m, new Vector3(0f, 0.50f + i * 0.16f, 1.29f), new Vector3(1.96f, 0.14f, 0.06f));

            // The top here is 0.30 + 0.20 = 0.50. With two pillows on a width of 1.96, each pillow
            // is 0.86 wide and centred at x ±0.47, the same x as the sleeping spots.
            float ty = Bed(ps, new Bedding { Width = 1.96f, Length = 2.44f, Bottom = 0.30f, Thick = 0.20f,
                Pillows = 2, Mattress = Mats.Ticking, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Pelt = Mats.Deer, Seed = 2.1f });
            Col(bed, new Vector3(0f, ty * 0.5f, 0f), new Vector3(2.2f, ty, 2.7f));
            // A second block covers the head board from y 0.45 to 1.05, so the head end is solid
            // above the mattress as well.
            Col(bed, new Vector3(0f, 0.75f, -1.29f), new Vector3(2.2f, 0.6f, 0.14f));
            Lie(bed, 0, new Vector3(-0.47f, ty + 0.01f, 0.05f));
            Lie(bed, 1, new Vector3(0.47f,  ty + 0.01f, 0.05f));
        }

        /// <summary>A rounded cap lathed on top of a post.</summary>
        private static void Cap(PartSet ps, Material m, Vector3 at, float r)
        {
            // Profile points are (radius, height) pairs. They go out from the axis to r, bulge to
            // 1.05 r, then close back to the axis at 1.22 r high. For the plank bed's r of 0.07,
            // the cap rises about 0.085 above the post top.
            List<Vector2> pr = new List<Vector2> { new Vector2(0f, 0f), new Vector2(r, 0f), new Vector2(r * 1.05f, r * 0.25f),
                new Vector2(r * 0.8f, r * 0.8f), new Vector2(r * 0.35f, r * 1.15f), new Vector2(0f, r * 1.22f) };
            MeshBuilder b = ps[m];
            // Push sets the frame the lathe is drawn in to the post top. Every Push in this file
            // is closed by a Pop before the builder is used again.
            b.Push(at, Quaternion.identity);
            MeshKit.Lathe(b, pr, 10, 1f, 2f, null, true);
            b.Pop();
        }

        #endregion
        // ------------------------------------------------------------------
        #region Bunk

        private static void Bunk(PartSet ps, BuiltBed bed, Material wool)
        {
            Material wood = Mats.Brown;
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
            {
                // Each post runs the full 1.9 m at x ±0.64, z ±1.25. Unlike the plank bed, each
                // post also gets its own collider of the same size.
                Bx(ps, wood, new Vector3(sx * 0.64f, 0.95f, sz * 1.25f), new Vector3(0.11f, 1.9f, 0.11f));
                Cap(ps, wood, new Vector3(sx * 0.64f, 1.9f, sz * 1.25f), 0.065f);
                Col(bed, new Vector3(sx * 0.64f, 0.95f, sz * 1.25f), new Vector3(0.11f, 1.9f, 0.11f));
            }
            // Frames for the lower and upper bunk.
            foreach (float y in new float[] { 0.30f, 1.20f })
            {
                // Both frames are the same rails: at 0.30 under the lower mattress (bottom 0.32)
                // and at 1.20 under the upper one (bottom 1.24).
                for (int sx = -1; sx <= 1; sx += 2)
                {
                    Bx(ps, wood, new Vector3(sx * 0.64f, y, 0f), new Vector3(0.07f, 0.16f, 2.4f));
                    Bx(ps, wood, new Vector3(0f, y, sx * 1.25f), new Vector3(1.2f, 0.16f, 0.07f));
                }
            }
            // Guard rails along both long sides of the upper bunk.
            for (int sx = -1; sx <= 1; sx += 2) Bx(ps, wood, new Vector3(sx * 0.64f, 1.6f, 0f), new Vector3(0.05f, 0.07f, 2.4f));

            // Head board.
            Bx(ps, Mats.Plank, new Vector3(0f, 0.64f, -1.25f), new Vector3(1.2f, 0.5f, 0.05f));
            // The upper panel spans y 1.37 to 1.79, starting just below the upper mattress top of
            // 1.38.
            Bx(ps, Mats.Plank, new Vector3(0f, 1.58f, -1.25f), new Vector3(1.2f, 0.42f, 0.05f));

            // Round rungs across the foot end.
            foreach (float y in new float[] { 0.62f, 0.92f, 1.52f })
            MeshKit.Cylinder(ps[wood], new Vector3(-0.64f, y, 1.27f), new Vector3(0.64f, y, 1.27f), 0.025f, 8, true, 1f, 1f);

            // The lower mattress top is 0.32 + 0.14 = 0.46 and the upper one is 1.24 + 0.14 =
            // 1.38. Each has one pillow and no pelt, since Pelt is left null.
            float lowerT = Bed(ps, new Bedding { Width = 1.16f, Length = 2.38f, Bottom = 0.32f, Thick = 0.14f, Pillows = 1, Mattress = Mats.Ticking, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Seed = 0.7f });
            float upperT = Bed(ps, new Bedding { Width = 1.16f, Length = 2.38f, Bottom = 1.24f, Thick = 0.14f, Pillows = 1, Mattress = Mats.Ticking, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Seed = 3.9f });

            Col(bed, new Vector3(0f, lowerT * 0.5f, 0f), new Vector3(1.4f, lowerT, 2.62f));
            // This block spans only 1.12 to 1.38 (centre 1.25, height 0.26), covering the upper
            // frame and mattress. The space between the lower mattress top and 1.12 stays open.
            Col(bed, new Vector3(0f, (1.12f + upperT) * 0.5f, 0f), new Vector3(1.4f, upperT - 1.12f, 2.62f));
            // The head board block runs from y 0.30 to 1.90, the full height of the posts above
            // the lower frame.
            Col(bed, new Vector3(0f, 1.10f, -1.25f), new Vector3(1.4f, 1.6f, 0.1f));
            // Both spots sit at x 0. Side index 0 is the lower bunk and 1 is the upper bunk, not
            // left and right.
            Lie(bed, 0, new Vector3( 0f, lowerT + 0.01f, 0.05f));
            Lie(bed, 1, new Vector3( 0f, upperT + 0.01f, 0.05f));
        }

        #endregion
        // ------------------------------------------------------------------
        #region Box house

        private static void Box(PartSet ps, BuiltBed bed, Material wool)
        {
            Material dark = Mats.Tarred;
            Material wood = Mats.Brown;

            // Raised floor.
            Bx(ps, dark, new Vector3(0f, 0.16f, 0f), new Vector3(2.4f, 0.32f, 2.8f));

            // Corner posts.
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
                Bx(ps, dark, new Vector3(sx * 1.13f, 1.1f, sz * 1.33f), new Vector3(0.14f, 1.56f, 0.14f));

            // Right, head and foot walls.
            Boards(ps, wood, new Vector3( 1.15f, 1.06f, 0f),     new Vector3(0.06f, 1.48f, 2.6f), true);
            // The head and foot walls run along X, so their boards divide the 2.2 m width:
            // round(2.2 / 0.24) = 9 boards about 0.244 wide.
            Boards(ps, wood, new Vector3(0f, 1.06f, -1.35f), new Vector3(2.2f, 1.48f, 0.06f),  false);
            Boards(ps, wood, new Vector3(0f, 1.06f, 1.35f), new Vector3(2.2f, 1.48f, 0.06f),  false);

            // Roof: slightly oversized slab on a light purlin.
            Bx(ps, dark, new Vector3(0f, 1.84f, 0f), new Vector3(2.52f, 0.08f, 2.92f), 1.6f);
            // The slab spans y 1.80 to 1.88 and the narrower purlin sits on top of it, up to 1.94.
            Bx(ps, dark, new Vector3(0f, 1.91f, 0f), new Vector3(2.30f, 0.06f, 2.70f));

            // Window on the left side: rails below and above.
            Bx(ps, dark, new Vector3(-1.15f, 0.47f, 0f), new Vector3(0.08f, 0.30f, 2.6f));
            // The lower rail covers 0.32 to 0.62 and the upper rail 1.54 to 1.80. The opening
            // between them holds the shutters and the two sliding leaves.
            Bx(ps, dark, new Vector3(-1.15f, 1.67f, 0f), new Vector3(0.08f, 0.26f, 2.6f));
            // Shutter panels at either end of the window, each with a post on its inner edge.
            for (int s = -1; s <= 1; s += 2)
            {
                // The shutter panels, centred at z ±1.01 and 0.58 wide, cover 0.72 to 1.30 at each
                // end. The posts at ±0.73 mark the inner edge of each panel.
                Boards(ps, wood, new Vector3(-1.15f, 1.085f, s * 1.01f), new Vector3(0.06f, 0.95f, 0.58f), true);
                Bx(ps, dark, new Vector3(-1.15f, 1.085f, s * 0.73f), new Vector3(0.10f, 0.95f, 0.08f));
            }
            // Slanted slats along the top rail.
            for (int i = -5; i <= 5; i++)
                BxR(ps, Mats.Pine, new Vector3(-1.2f, 1.67f, i * 0.22f), new Vector3(0.03f, 0.10f, 0.10f), Quaternion.Euler(45f, 0f, 0f));
            // Sill and lintel.
            Bx(ps, dark, new Vector3(-1.245f, 0.60f, 0f), new Vector3(0.05f, 0.05f, 2.7f));
            Bx(ps, dark, new Vector3(-1.245f, 1.565f, 0f), new Vector3(0.05f, 0.05f, 2.7f));

            // Two door leaves on the window side, sliding from the middle out to the ends.
            for (int s = -1; s <= 1; s += 2)
                Movable(bed, s < 0 ? "door_head" : "door_foot", new Vector3(-1.215f, 1.083f, s * 0.36f), new Vector3(-1.215f, 1.083f, s * 1.0f),
                    Vector3.one, Vector3.one, Quaternion.identity,
                    dp => Door(dp, s), new Bounds(Vector3.zero, new Vector3(0.05f, 0.96f, 0.74f)));

            // Bedding.
            float ty = Bed(ps, new Bedding { Width = 2.16f, Length = 2.56f, Bottom = 0.32f, Thick = 0.20f,
                Pillows = 2, Mattress = Mats.Ticking, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Pelt = Mats.Deer, Seed = 4.4f });

            // ty = 0.32 + 0.20 = 0.52, so the raised floor and the mattress form one block 0.52
            // tall.
            Col(bed, new Vector3(0f, ty * 0.5f, 0f), new Vector3(2.4f, ty, 2.8f));          // floor
            Col(bed, new Vector3(1.15f, 1.1f, 0f), new Vector3(0.1f, 1.6f, 2.8f));            // right wall
            Col(bed, new Vector3(0f, 1.1f, -1.35f), new Vector3(2.4f, 1.6f, 0.1f));          // head
            Col(bed, new Vector3(0f, 1.1f, 1.35f), new Vector3(2.4f, 1.6f, 0.1f));           // foot
            // The roof goes into the separate Roof list, not into Colliders.
            RoofCol(bed, new Vector3(0f, 1.87f, 0f), new Vector3(2.52f, 0.16f, 2.92f));      // roof
            // Window rails and shutters.
            Col(bed, new Vector3(-1.15f, 0.47f, 0f), new Vector3(0.10f, 0.3f, 2.6f));
            Col(bed, new Vector3(-1.15f, 1.67f, 0f), new Vector3(0.10f, 0.26f, 2.6f));
            // Only the fixed shutters get blocks here; each door leaf carries its own BoxCollider
            // from Movable, which moves with it.
            for (int s = -1; s <= 1; s += 2)
                Col(bed, new Vector3(-1.15f, 1.085f, s * 1.01f), new Vector3(0.10f, 0.95f, 0.6f));

            Lie(bed, 0, new Vector3(-0.48f, ty + 0.01f, 0.05f));
            Lie(bed, 1, new Vector3( 0.48f, ty + 0.01f, 0.05f));
            // A bare child named shelter_probe at 1.05 m, inside the walls and under the roof; it
            // has no mesh or component.
            MeshKit.Child(bed.Root.transform, "shelter_probe", new Vector3(0f, 1.05f, 0f), Quaternion.identity);
        }

        /// <summary>Tongue-and-groove panel: boards run along <paramref name="alongZ"/>.</summary>
        private static void Boards(PartSet ps, Material m, Vector3 c, Vector3 size, bool alongZ)
        {
            float run = alongZ ? size.z : size.x;
            // The board count is run / 0.24 rounded, with a minimum of 1. The 2.6 m side wall gets
            // round(10.83) = 11 boards about 0.236 wide. A run under 0.12 still gets one
            // full-width board.
            int n = Mathf.Max(1, Mathf.RoundToInt(run / 0.24f));
            float w = run / n;
            for (int i = 0; i < n; i++)
            {
                // Board centres are measured from the middle of the panel. With 11 boards over
                // 2.6, board 0 sits at -1.3 + 0.118 = -1.182.
                float p = -run * 0.5f + w * (i + 0.5f);
                // Boards are cut one at a time, so neighbouring boards sit at slightly different
                // depths: the seams are the only regular pattern left on the wall.
                float jitter = ((i * 37) % 5 - 2) * 0.003f;
                // The jitter moves each board only in depth, across the panel. For i = 0..4 it is
                // -6, 0, +6, -3 and +3 mm, and because 37i mod 5 equals 2i mod 5 the pattern
                // repeats every five boards.
                Vector3 at = alongZ ? new Vector3(c.x + jitter, c.y, c.z + p) : new Vector3(c.x + p, c.y, c.z + jitter);
                // Each board is 8 mm narrower than its slot; that gap shows as the seam.
                Vector3 s = alongZ ? new Vector3(size.x, size.y, w - 0.008f) : new Vector3(w - 0.008f, size.y, size.z);
                // Boards use a uv scale of 1.2 instead of the default 1.6, and each one still
                // draws its own offset.
                Bx(ps, m, at, s, 1.2f);
            }
        }

        /// <summary>Door leaf; <paramref name="side"/> picks the brace slant and the ring's end.</summary>
        private static void Door(PartSet ps, int side)
        {
            // The leaf is 0.74 wide. Box places the leaves closed at z ±0.36, so they meet in the
            // middle and reach the shutter posts at ±0.73. Open, they sit at ±1.0, over the
            // shutter panels. The battens and ring sit at local x below zero, the outer face of
            // the left wall. The ring at z -side * 0.30 lands near the meeting edge: -0.36 + 0.30
            // = -0.06 for the head leaf.
            Boards(ps, Mats.Brown, Vector3.zero, new Vector3(0.04f, 0.96f, 0.74f), true);
            for (int s = -1; s <= 1; s += 2)
                Bx(ps, Mats.Tarred, new Vector3(-0.03f, s * 0.36f, 0f), new Vector3(0.025f, 0.09f, 0.74f));
            // The brace is 0.86 long, longer than the 0.74 leaf, and tilted 52 degrees about X.
            // Its ends reach about ±0.34 in height, close to the battens at ±0.36. Side flips the
            // slant so the two leaves mirror each other.
            BxR(ps, Mats.Tarred, new Vector3(-0.03f, 0f, 0f), new Vector3(0.025f, 0.08f, 0.86f), Quaternion.Euler(side * 52f, 0f, 0f));
            // Iron ring pull.
            MeshKit.Torus(ps[Mats.Iron], new Vector3(-0.06f, 0f, -side * 0.30f), Quaternion.Euler(0f, 0f, 90f), 0.045f, 0.008f, 12, 6, 1f, 1f);
        }

        #endregion
        // ------------------------------------------------------------------
        #region Jarl

        private static void Jarl(PartSet ps, BuiltBed bed, Material wool)
        {
            Material pine = Mats.Pine;

            // Four turned corner posts with silver knobs, taller at the head.
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
            {
                // Negative Z is the head, so the head posts are 1.5 m and the foot posts 1.0 m.
                float h = sz < 0 ? 1.5f : 1.0f;
                // Posts have radius 0.10, and each is topped with a silver sphere of radius 0.075.
                Turned(ps, pine, new Vector3(sx * 1.16f, 0f, sz * 1.41f), h, 0.10f, Mats.Silver, 0.075f);
            }
            // Side and end rails.
            for (int s = -1; s <= 1; s += 2)
            {
                // Rails are 0.30 deep at height 0.36, on the same lines as the posts (x ±1.16, z
                // ±1.41).
                Bx(ps, pine, new Vector3(s * 1.16f, 0.36f, 0f), new Vector3(0.12f, 0.30f, 2.7f));
                Bx(ps, pine, new Vector3(0f, 0.36f, s * 1.41f), new Vector3(2.2f, 0.30f, 0.12f));
            }
            // Paneled head board with a ledge on top.
            Bx(ps, Mats.Brown, new Vector3(0f, 0.97f, -1.41f), new Vector3(2.2f, 0.9f, 0.08f));
            // A full-width ledge at 1.44 with a 1.1 m crest block on top of it at 1.52.
            Bx(ps, pine, new Vector3(0f, 1.44f, -1.41f), new Vector3(2.24f, 0.08f, 0.12f));
            Bx(ps, pine, new Vector3(0f, 1.52f, -1.41f), new Vector3(1.1f, 0.10f, 0.10f));
            // Low footboard panel with its top rail.
            Bx(ps, Mats.Brown, new Vector3(0f, 0.70f, 1.41f), new Vector3(2.2f, 0.42f, 0.08f));
            Bx(ps, pine, new Vector3(0f, 0.93f, 1.41f), new Vector3(2.24f, 0.06f, 0.12f));

            // Carved crest: a pine disc with a silver rim and boss, flanked by carved rings,
            // and a row of silver studs along the footboard.
            Vector3 c = new Vector3(0f, 1.0f, -1.36f);
            // The disc spans z -1.38 to -1.33, just in front of the head board's front face at
            // -1.37. The silver rim and boss are placed on its front.
            MeshKit.Cylinder(ps[pine], c - new Vector3(0f, 0f, 0.02f), c + new Vector3(0f, 0f, 0.03f), 0.33f, 24, true, 1f, 1f);
            MeshKit.Torus(ps[Mats.Silver], c + new Vector3(0f, 0f, 0.03f), Quaternion.Euler(90f, 0f, 0f), 0.33f, 0.018f, 28, 6, 1f, 1f);
            MeshKit.Ellipsoid(ps[Mats.Silver], c + new Vector3(0f, 0f, 0.04f), new Vector3(0.09f, 0.09f, 0.06f), Quaternion.identity, 14, 8);
            for (int s = -1; s <= 1; s += 2)
            {
                // Each side gets two concentric pine rings at x ±0.72, with radii 0.14 and 0.06.
                MeshKit.Torus(ps[pine], new Vector3(s * 0.72f, 1.05f, -1.36f), Quaternion.Euler(90f, 0f, 0f), 0.14f, 0.028f, 20, 6, 1f, 1f);
                MeshKit.Torus(ps[pine], new Vector3(s * 0.72f, 1.05f, -1.36f), Quaternion.Euler(90f, 0f, 0f), 0.06f, 0.022f, 14, 6, 1f, 1f);
            }
            // Seven studs for i = -3..3, 0.28 apart from x -0.84 to 0.84. They sit at z 1.46, just
            // past the footboard's front face at 1.45.
            for (int i = -3; i <= 3; i++)
                MeshKit.Sphere(ps[Mats.Silver], new Vector3(i * 0.28f, 0.70f, 1.46f), 0.025f, 8, 6);

            // The top is 0.42 + 0.22 = 0.64. Setting PeltTop adds two more pelt layers above the
            // wolf pelt.
            float ty = Bed(ps, new Bedding { Width = 2.22f, Length = 2.72f, Bottom = 0.42f, Thick = 0.22f,
                Pillows = 2, FootHang = true, Mattress = Mats.Ticking, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Pelt = Mats.Wolf, PeltTop = Mats.WolfTop, Seed = 5.2f });

            Col(bed, new Vector3(0f, ty * 0.5f, 0f), new Vector3(2.5f, ty, 3.0f));
            // The head board block covers y 0.45 to 1.55; the footboard block below covers 0.55 to
            // 0.95.
            Col(bed, new Vector3(0f, 1.0f, -1.41f), new Vector3(2.5f, 1.1f, 0.18f));
            Col(bed, new Vector3(0f, 0.75f, 1.41f), new Vector3(2.5f, 0.4f, 0.16f));
            Lie(bed, 0, new Vector3(-0.50f, ty + 0.01f, 0.05f));
            Lie(bed, 1, new Vector3( 0.50f, ty + 0.01f, 0.05f));
        }

        #endregion
        // ------------------------------------------------------------------
        #region Canopy

        private static void Canopy(PartSet ps, BuiltBed bed, Material wool)
        {
            Material wood = Mats.Tarred;

            // Four tall posts, rails at the bottom, beams at the top and a cloth roof.
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
            {
                // Posts are 2.18 tall at x ±1.12, z ±1.37, and reach the cloth roof.
                MeshKit.Cylinder(ps[wood], new Vector3(sx * 1.12f, 0f, sz * 1.37f), new Vector3(sx * 1.12f, 2.18f, sz * 1.37f), 0.075f, 8, true, 1f, 1.2f);
                // Flared foot at the base of each post.
                MeshKit.Cylinder(ps[wood], new Vector3(sx * 1.12f, 0f, sz * 1.37f), new Vector3(sx * 1.12f, 0.12f, sz * 1.37f), 0.10f, 0.085f, 8, true, true, 1f, 1f, false);
                // The post blocks are 0.16 square, a little wider than the 0.075-radius posts, and
                // stop at 2.12.
                Col(bed, new Vector3(sx * 1.12f, 1.06f, sz * 1.37f), new Vector3(0.16f, 2.12f, 0.16f));
            }
            for (int s = -1; s <= 1; s += 2)
            {
                // The bottom rails at 0.36 sit just under the mattress bottom of 0.38.
                Bx(ps, wood, new Vector3(s * 1.12f, 0.36f, 0f), new Vector3(0.09f, 0.24f, 2.66f));
                Bx(ps, wood, new Vector3(0f, 0.36f, s * 1.37f), new Vector3(2.16f, 0.24f, 0.09f));
                Bx(ps, wood, new Vector3(s * 1.12f, 2.12f, 0f), new Vector3(0.08f, 0.10f, 2.86f));   // top side beams
                Bx(ps, wood, new Vector3(0f, 2.12f, s * 1.37f), new Vector3(2.34f, 0.10f, 0.08f));   // top end beams
            }
            // Head board.
            Boards(ps, Mats.Brown, new Vector3(0f, 0.86f, -1.37f), new Vector3(2.15f, 1.0f, 0.06f), false);
            // A ledge at 1.38 caps the head board, whose boards span 0.36 to 1.36.
            Bx(ps, wood, new Vector3(0f, 1.38f, -1.37f), new Vector3(2.2f, 0.07f, 0.10f));

            // Cloth roof and a valance along every edge.
            Bx(ps, wool, new Vector3(0f, 2.185f, 0f), new Vector3(2.30f, 0.03f, 2.82f));
            // Each valance starts at a corner and is turned so it runs along one edge: 2.82 m on
            // the long sides and 2.30 m on the ends. For example, -90 degrees of yaw turns local
            // +X toward +Z, so this one runs from z -1.41 to 1.41. Each valance gets its own seed,
            // so their folds differ.
            Valance(ps, wool, new Vector3(-1.17f, 2.15f, -1.41f), Quaternion.Euler(0f, -90f, 0f), 2.82f, 1.1f);
            Valance(ps, wool, new Vector3( 1.17f, 2.15f,  1.41f), Quaternion.Euler(0f,  90f, 0f), 2.82f, 2.3f);
            Valance(ps, wool, new Vector3( 1.16f, 2.15f, -1.42f), Quaternion.Euler(0f, 180f, 0f), 2.30f, 3.7f);
            Valance(ps, wool, new Vector3(-1.16f, 2.15f,  1.42f), Quaternion.identity,            2.30f, 4.6f);
            // A fixed drape over the head end.
            MeshBuilder wb = ps[wool];
            // The fixed drape hangs from just inside the head-left corner, 2.08 wide along X. It
            // goes into the same wool builder as the roof, so it is part of the static mesh.
            wb.Push(new Vector3(-1.04f, 2.07f, -1.32f), Quaternion.identity);
            SoftKit.Curtain(wb, 2.08f, 0.67f, 0.16f, 0.035f, 1.6f, 0.4f);
            wb.Pop();

            // Head board collider.
            Col(bed, new Vector3(0f, 1.20f, -1.37f), new Vector3(2.30f, 1.80f, 0.10f));
            // Roof collider.
            RoofCol(bed, new Vector3(0f, 2.18f, 0f), new Vector3(2.34f, 0.06f, 2.86f));

            // Drawable curtains on both long sides and the foot, each gathering toward its post.
            float height = 1.73f;
            // Each long side has two 1.37 m curtains, one from the head post and one from the foot
            // post. Yaw of -90 turns their local +X toward +Z and +90 toward -Z, so each pair
            // meets at z 0. The foot pair, 1.12 m each from x ±1.12, meets at x 0. A height of
            // 1.73 hangs the cloth from 2.07 down to 0.34.
            Curtain(bed, wool, "curtain_lh", new Vector3(-1.15f, 2.07f, -1.37f), Quaternion.Euler(0f, -90f, 0f), 1.37f, height, 0.1f);
            Curtain(bed, wool, "curtain_lf", new Vector3(-1.15f, 2.07f, 1.37f), Quaternion.Euler(0f, 90f, 0f), 1.37f, height, 1.7f);
            Curtain(bed, wool, "curtain_rh", new Vector3( 1.15f, 2.07f, -1.37f), Quaternion.Euler(0f, -90f, 0f), 1.37f, height, 2.9f);
            Curtain(bed, wool, "curtain_rf", new Vector3( 1.15f, 2.07f, 1.37f), Quaternion.Euler(0f, 90f, 0f), 1.37f, height, 0.9f);
            Curtain(bed, wool, "curtain_fl", new Vector3(-1.12f, 2.07f, 1.4f), Quaternion.identity, 1.12f, height, 2.2f);
            Curtain(bed, wool, "curtain_fr", new Vector3( 1.12f, 2.07f, 1.4f), Quaternion.Euler(0f, 180f, 0f), 1.12f, height, 3.3f);
            // Carved dragon heads on the foot posts.
            Transform root = bed.Root.transform;
            // The child name "head" picks only the mesh object with that exact name. The heads go
            // only on the foot posts (z 1.37), turned ±40 degrees and scaled to 0.13. If the
            // prefab or child is missing, nothing is added.
            for (int s = -1; s <= 1; s += 2)
                Borrow(root, "wood_dragon1", "head", Mats.Tarred, new Vector3(s * 1.12f, 2.14f, 1.37f), Quaternion.Euler(0f, s * 40f, 0f), Vector3.one * 0.13f);

            // The top is 0.38 + 0.22 = 0.60, with the lox pelt and its top layers over the foot.
            float ty = Bed(ps, new Bedding { Width = 2.10f, Length = 2.60f, Bottom = 0.38f, Thick = 0.22f,
                Pillows = 2, FootHang = true, Mattress = Mats.Ticking, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Pelt = Mats.Lox, PeltTop = Mats.LoxTop, Seed = 6.6f });

            Col(bed, new Vector3(0f, ty * 0.5f, 0f), new Vector3(2.30f, ty, 2.80f));
            Lie(bed, 0, new Vector3(-0.48f, ty + 0.01f, 0.05f));
            Lie(bed, 1, new Vector3( 0.48f, ty + 0.01f, 0.05f));
            // The same kind of bare marker as in the box bed, here at 1.15 m under the cloth roof.
            MeshKit.Child(root, "shelter_probe", new Vector3(0f, 1.15f, 0f), Quaternion.identity);
        }

        private static void Valance(PartSet ps, Material m, Vector3 at, Quaternion rot, float width, float seed)
        {
            // Uses the shared wool builder with a fixed 0.26 drop, so valances become part of the
            // static mesh. Curtain, by contrast, goes through Movable.
            MeshBuilder b = ps[m];
            b.Push(at, rot);
            SoftKit.Curtain(b, width, 0.26f, 0.12f, 0.025f, 1.6f, seed);
            b.Pop();
        }

        /// <summary>
        /// A curtain hanging from a post: full width when shut, squeezed toward the post when open.
        /// </summary>
        private static void Curtain(BuiltBed b, Material m, string name, Vector3 post, Quaternion rot, float width, float height, float seed)
        {
            // The closed and open positions are both the post, so only the scale changes: local X
            // goes from 1 to 0.13. The cloth and its collider extend from the post along +X, so
            // opening squeezes them toward the post; a 1.37 m curtain narrows to about 0.18 m. The
            // collider box starts at x 0, reaches the full width and hangs the full height below
            // the rail.
            Movable(b, name, post, post, Vector3.one, new Vector3(0.13f, 1f, 1f), rot,
                ps => SoftKit.Curtain(ps[m], width, height, 0.15f, 0.045f, 1.6f, seed),
                new Bounds(new Vector3(width * 0.5f, -height * 0.5f, 0), new Vector3(width, height, 0.08f)));
        }
        #endregion
        // ------------------------------------------------------------------
        #region Dvergr

        private static void Dvergr(PartSet ps, BuiltBed bed, Material wool)
        {
            Material marble = Mats.Marble;
            // Marble plinth with a copper trim.
            Bx(ps, marble, new Vector3(0f, 0.06f, 0f), new Vector3(2.4f, 0.12f, 2.9f));
            // A 0.12 base, a body from 0.12 to 0.42 and copper trim around 0.39 to 0.42. The
            // mattress bottom of 0.42 rests at the top of this stack.
            Bx(ps, marble, new Vector3(0f, 0.27f, 0f), new Vector3(2.28f, 0.30f, 2.78f));
            Bx(ps, Mats.Copper, new Vector3(0f, 0.405f, 0f), new Vector3(2.32f, 0.035f, 2.82f));

            // Four copper corner strips.
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
                Bx(ps, Mats.Copper, new Vector3(sx * 1.15f, 0.27f, sz * 1.4f), new Vector3(0.05f, 0.30f, 0.05f));

            // Head columns: marble with copper bands and a copper finial.
            for (int s = -1; s <= 1; s += 2)
            {
                // Columns are 1.6 tall at x ±1.05, z -1.36. The bands at 1.63 and 0.45 are
                // slightly wider than the 0.22 column.
                Bx(ps, marble, new Vector3(s * 1.05f, 0.8f, -1.36f), new Vector3(0.22f, 1.6f, 0.22f));
                // Bands at the top and low on the column.
                Bx(ps, Mats.Copper, new Vector3(s * 1.05f, 1.63f, -1.36f), new Vector3(0.27f, 0.06f, 0.27f));
                Bx(ps, Mats.Copper, new Vector3(s * 1.05f, 0.45f, -1.36f), new Vector3(0.25f, 0.04f, 0.25f));
                // Finial: a tapered copper cone.
                MeshKit.Cylinder(ps[Mats.Copper], new Vector3(s * 1.05f, 1.66f, -1.36f), new Vector3(s * 1.05f, 1.74f, -1.36f), 0.07f, 0.02f, 6, true, true, 1f, 1f, false);
            }
            // Head board between the columns, with a copper top strip.
            Boards(ps, Mats.Ygg, new Vector3(0f, 0.97f, -1.38f), new Vector3(1.88f, 1.06f, 0.08f), false);
            // A copper strip at 1.52 caps the head board, whose boards span 0.44 to 1.50.
            Bx(ps, Mats.Copper, new Vector3(0f, 1.52f, -1.38f), new Vector3(1.9f, 0.04f, 0.1f));

            // Round plate of copper and marble on the head board.
            Vector3 c = new Vector3(0f, 1.05f, -1.33f);
            // With 6 sides per cylinder, the plate's three layers are hexagonal: copper 0.24,
            // marble 0.18 and a copper boss 0.06. They step forward from z -1.34 to -1.28.
            MeshKit.Cylinder(ps[Mats.Copper], c - new Vector3(0f, 0f, 0.01f), c + new Vector3(0f, 0f, 0.02f), 0.24f, 6, true, 1f, 1f);
            MeshKit.Cylinder(ps[marble], c, c + new Vector3(0f, 0f, 0.035f), 0.18f, 6, true, 1f, 1f);
            MeshKit.Cylinder(ps[Mats.Copper], c, c + new Vector3(0f, 0f, 0.05f), 0.06f, 6, true, 1f, 1f);

            // Lanterns either side, one blue light each.
            Transform root = bed.Root.transform;
            for (int s = -1; s <= 1; s += 2)
            {
                // The child name "default" picks the lantern's mesh. Both lanterns sit on the
                // column lines at x ±1.16, scaled to 0.55, with the right one turned 180 degrees
                // about Y.
                Borrow(root, "piece_dvergr_lantern", "default", Mats.Lantern, new Vector3(s * 1.16f, 1.48f, -1.36f), Quaternion.Euler(0f, s < 0 ? 0f : 180f, 0f), Vector3.one * 0.55f);
                // The lights sit at x ±1.68, outside the 2.4 m plinth. Each is a blue point light
                // with range 5, intensity 1.1, a small flicker and no shadows.
                Lamp(root, new Vector3(s * 1.68f, 1.18f, -1.36f), new Color(0.55f, 0.78f, 1f), 5f, 1.1f, 0.05f, false);
            }

            // The top is 0.42 + 0.20 = 0.62. There is no pelt, since Pelt is left null.
            float ty = Bed(ps, new Bedding { Width = 2.20f, Length = 2.66f, Bottom = 0.42f, Thick = 0.20f,
                Pillows = 2, FootHang = true, Mattress = Mats.Linen, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Seed = 7.7f });

            Col(bed, new Vector3(0f, ty * 0.5f, 0f), new Vector3(2.4f, ty, 2.9f));
            // A single head block from the ground to 1.7 spans both columns and the head board.
            Col(bed, new Vector3(0f, 0.85f, -1.36f), new Vector3(2.36f, 1.7f, 0.24f));
            Lie(bed, 0, new Vector3(-0.48f, ty + 0.01f, 0.05f));
            Lie(bed, 1, new Vector3( 0.48f, ty + 0.01f, 0.05f));
        }

        #endregion
        // ------------------------------------------------------------------
        #region Ember

        private static void Ember(PartSet ps, BuiltBed bed, Material wool)
        {
            Material grausten = Mats.Grausten;
            // Consecutive pairs of edges make seven spans. Spans 0, 2, 4 and 6 are solid panels
            // and spans 1, 3 and 5 are grates; for example, span 1 runs from -1.01 to -0.59, a
            // 0.42 m grate. Both loops rely on the array having an even number of edges.
            float[] cells = { -1.50f, -1.01f, -0.59f, -0.21f, 0.21f, 0.59f, 1.01f, 1.50f };

            // Low side walls: solid panels alternating with grated cells.
            for (int sx = -1; sx <= 1; sx += 2)
            {
                float wx = sx * 1.19f;
                // The bottom rail (0 to 0.12) and top rail (0.36 to 0.50) frame the panels and
                // grates, which fill 0.12 to 0.36.
                Bx(ps, grausten, new Vector3(wx, 0.06f, 0f), new Vector3(0.12f, 0.12f, 3.0f));
                Bx(ps, grausten, new Vector3(wx, 0.43f, 0f), new Vector3(0.12f, 0.14f, 3.0f));
                for (int i = 0; i < cells.Length; i += 2)
                    Bx(ps, grausten, new Vector3(wx, 0.24f, (cells[i] + cells[i + 1]) * 0.5f), new Vector3(0.12f, 0.24f, cells[i + 1] - cells[i]));
                // The grates sit at x ±1.255, just outside the wall's outer face at ±1.25, in the
                // gaps left between the solid panels.
                for (int i = 1; i < cells.Length - 1; i += 2)
                    Grate(ps, new Vector3(sx * 1.255f, 0f, (cells[i] + cells[i + 1]) * 0.5f), true, cells[i + 1] - cells[i]);
            }

            // Foot wall, grated the same way, and the solid head wall.
            float[] strips = { -1.13f, -0.7f, -0.3f, 0.3f, 0.7f, 1.13f };
            // The foot edges give solid spans -1.13 to -0.7, -0.3 to 0.3 and 0.7 to 1.13, and
            // grates from -0.7 to -0.3 and 0.3 to 0.7.
            float gz = 1.44f;
            Bx(ps, grausten, new Vector3(0f, 0.06f, gz), new Vector3(2.26f, 0.12f, 0.12f));
            Bx(ps, grausten, new Vector3(0f, 0.43f, gz), new Vector3(2.26f, 0.14f, 0.12f));
            for (int i = 0; i < strips.Length; i += 2)
                Bx(ps, grausten, new Vector3((strips[i] + strips[i + 1]) * 0.5f, 0.24f, gz), new Vector3(strips[i + 1] - strips[i], 0.24f, 0.12f));
            for (int i = 1; i < strips.Length - 1; i += 2)
                Grate(ps, new Vector3((strips[i] + strips[i + 1]) * 0.5f, 0f, 1.505f), false, strips[i + 1] - strips[i]);
            // The head wall is one solid 0.5 m block with no grates.
            Bx(ps, grausten, new Vector3(0f, 0.25f, -gz), new Vector3(2.26f, 0.50f, 0.12f));

            // Grausten deck over the box and the glowing bed of coals beneath it.
            Bx(ps, grausten, new Vector3(0f, 0.54f, 0f), new Vector3(2.54f, 0.08f, 3.04f));
            // The deck spans 0.50 to 0.58 and the glowing slab 0.12 to 0.16, leaving a gap between
            // them for the embers and the light.
            Bx(ps, Mats.Glow, new Vector3(0f, 0.14f, 0f), new Vector3(2.24f, 0.04f, 2.74f));
            // Embers scattered across the coals.
            System.Random rnd = new System.Random(77);
            // The fixed seed of 77 gives the same 70 embers on every build. Limiting x to ±1.01
            // and z to ±1.26 keeps them roughly on the 2.24 by 2.74 slab. Radii run from 0.04 to
            // 0.09, flattened to 0.7 of that vertically.
            for (int i = 0; i < 70; i++)
            {
                Vector3 at = new Vector3((float)(rnd.NextDouble() * 2 - 1) * 1.01f, 0.17f, (float)(rnd.NextDouble() * 2 - 1) * 1.26f);
                float rr = 0.04f + (float)rnd.NextDouble() * 0.05f;
                MeshKit.Ellipsoid(ps[Mats.Embers], at, new Vector3(rr * 1.3f, rr * 0.7f, rr), Quaternion.Euler(0f, (float)rnd.NextDouble() * 180f, 0f), 8, 5);
            }
            // Flametal corner posts.
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Bx(ps, Mats.Flametal, new Vector3(sx * 1.26f, 0.30f, sz * 1.51f), new Vector3(0.10f, 0.6f, 0.10f), 2f);

            // Head board and its top lip.
            Bx(ps, grausten, new Vector3(0f, 1.0f, -1.43f), new Vector3(2.5f, 0.92f, 0.14f));
            // The lip is wider and deeper than the 2.5 by 0.14 head board it caps.
            Bx(ps, grausten, new Vector3(0f, 1.48f, -1.43f), new Vector3(2.6f, 0.07f, 0.22f));

            // Head badge: a flametal disc with a glowing centre, ringed by twelve bars
            // like the hours of a clock.
            Vector3 hc = new Vector3(0f, 1.02f, -1.35f);
            // The disc spans z -1.37 to -1.325, just in front of the head board's face at -1.36,
            // and the glow inset sits in front of it.
            MeshKit.Cylinder(ps[Mats.Flametal], hc - new Vector3(0f, 0f, 0.02f), hc + new Vector3(0f, 0f, 0.025f), 0.20f, 16, true, 1f, 1f);
            MeshKit.Cylinder(ps[Mats.Glow], hc, hc + new Vector3(0f, 0f, 0.03f), 0.09f, 16, true, 1f, 1f);
            // Twelve bars 30 degrees apart. qa both rotates the (0, 0.31) offset around the centre
            // and turns the bar, so each bar points outward from the centre. Even hours are 0.18
            // long and odd hours 0.12.
            for (int h = 0; h < 12; h++)
            {
                Quaternion qa = Quaternion.Euler(0f, 0f, h * 30f);
                BxR(ps, Mats.Flametal, hc + qa * new Vector3(0f, 0.31f, 0.005f), new Vector3(0.04f, h % 2 == 0 ? 0.18f : 0.12f, 0.03f), qa, 2f);
            }

            // The top is 0.58 + 0.20 = 0.78, on the deck. Z 0.06 shifts the bedding toward the
            // foot.
            float ty = Bed(ps, new Bedding { Width = 2.26f, Length = 2.70f, Bottom = 0.58f, Thick = 0.2f, Z = 0.06f,
                Pillows = 2, FootHang = true, Mattress = Mats.Ticking, Wool = wool, Sheet = Mats.Linen, Pillow = Mats.Linen, Pelt = Mats.Asksvin, Seed = 8.8f });

            // The heat: a warm light over the coals and a heat point above them.
            Transform root = bed.Root.transform;
            // Sits just above the deck; the light hangs under it, between the coals and the deck, so
            // both follow the heat setting.
            Transform heat = MeshKit.Child(root, "heat", new Vector3(0f, 0.6f, 0f), Quaternion.identity);
            // The light's local y of -0.30 puts it at 0.30 above the ground, between the coals
            // (top 0.16) and the deck underside (0.50), and 0.2 toward the foot. It is orange,
            // with range 3.4, intensity 1.7 and a stronger flicker of 0.25.
            Lamp(heat, new Vector3(0, -0.30f, 0.2f), new Color(1f, 0.45f, 0.15f), 3.4f, 1.7f, 0.25f, false);

            Col(bed, new Vector3(0f, ty * 0.5f, 0f), new Vector3(2.5f, ty, 3.0f));
            Col(bed, new Vector3(0f, 1.0f, -1.43f), new Vector3(2.6f, 1.0f, 0.22f));
            // Lie subtracts 0.3, so the spots end at z -0.20, 5 cm further toward the foot than
            // the other beds, matching the bedding's Z offset.
            Lie(bed, 0, new Vector3(-0.50f, ty + 0.01f, 0.10f));
            Lie(bed, 1, new Vector3( 0.50f, ty + 0.01f, 0.10f));
        }

        /// <summary>Grating: vertical iron bars at a regular pitch with a rail across their middle.</summary>
        private static void Grate(PartSet ps, Vector3 at, bool alongZ, float width)
        {
            // The minimum of 3 means even a narrow span gets two bars.
            int n = Mathf.Max(3, Mathf.RoundToInt(width / 0.10f));
            for (int i = 1; i < n; i++)
            {
                // Bars are placed for i = 1..n-1 only, so none sits on the end edges where the
                // solid panels are. A width of 0.42 gives n = 4 and bars at -0.105, 0 and 0.105.
                float p = -width * 0.5f + width * i / n;
                // at.y is not used; every bar stands from 0.11 to 0.37 above the ground.
                Vector3 bar = alongZ ? new Vector3(at.x, 0f, at.z + p) : new Vector3(at.x + p, 0f, at.z);
                MeshKit.Cylinder(ps[Mats.Iron], bar + Vector3.up * 0.11f, bar + Vector3.up * 0.37f, 0.014f, 6, true, 1f, 1f);
            }
            Vector3 along = alongZ ? Vector3.forward : Vector3.right;
            // One rail at 0.24 runs across the full span width, passing through all the bars.
            MeshKit.Cylinder(ps[Mats.Iron], at + Vector3.up * 0.24f - along * width * 0.5f, at + Vector3.up * 0.24f + along * width * 0.5f, 0.012f, 6, true, 1f, 1f);
        }

        #endregion
        #region Shared

        /// <summary>
        /// Each call draws the next Off() offset, so adding, removing or reordering any box changes
        /// the offsets of every later box in the same build.
        /// </summary>
        private static void Bx(PartSet ps, Material m, Vector3 c, Vector3 size, float uv = 1.6f)
        {
            MeshKit.Box(ps[m], c, size, Quaternion.identity, uv, Off());
        }

        private static void BxR(PartSet ps, Material m, Vector3 c, Vector3 size, Quaternion rot, float uv = 1.6f)
        {
            // The same as Bx, with a rotation for the slats, brace and badge bars; it draws from
            // the same offset sequence.
            MeshKit.Box(ps[m], c, size, rot, uv, Off());
        }

        private static void Col(BuiltBed b, Vector3 c, Vector3 size)
        {
            // Records an axis-aligned box in root-local space in the bed's Colliders list; no
            // collider component is created here.
            b.Colliders.Add(new Bounds(c, size));
        }

        private static void RoofCol(BuiltBed b, Vector3 c, Vector3 size)
        {
            // The same as Col, but the box goes into the Roof list.
            b.Roof.Add(new Bounds(c, size));
        }

        /// <summary>Sleeping spot for one side, set 0.3 m toward the head from the given point.</summary>
        private static Transform Lie(BuiltBed b, int side, Vector3 at)
        {
            // The child is named "lie_" plus the side index, so lie_0 and lie_1. A point at z 0.05
            // ends at -0.25.
            return MeshKit.Child(b.Root.transform, "lie_" + side, at - new Vector3(0f, 0f, 0.3f), Quaternion.identity);
        }

        /// <summary>Turned post lathed from a profile, optionally topped with a sphere cap.</summary>
        private static void Turned(PartSet ps, Material m, Vector3 foot, float height, float r, Material cap = null, float capR = 0f)
        {
            // The profile points are (radius, height) pairs: a 1.25 r foot 6 cm tall, a waist
            // thinning to 0.92 r at mid height, a 1.2 r collar from 12 to 7 cm below the top, and
            // a 0.95 r neck up to the top. The top points stay above the foot points only when
            // height is well over 0.16; here it is 1.0 or 1.5.
            List<Vector2> pr = new List<Vector2> { new Vector2(0f, 0f), new Vector2(r * 1.25f, 0f), new Vector2(r * 1.25f, 0.06f), new Vector2(r * 1.05f, 0.09f),
                new Vector2(r, 0.12f), new Vector2(r * 0.92f, height * 0.5f), new Vector2(r, height - 0.16f), new Vector2(r * 1.20f, height - 0.12f), new Vector2(r * 1.20f, height - 0.07f),
                new Vector2(r * 0.95f, height - 0.05f), new Vector2(r * 0.95f, height), new Vector2(0f, height) };
            MeshBuilder b = ps[m];
            b.Push(foot, Quaternion.identity);
            MeshKit.Lathe(b, pr, 12, 2f, 1.5f, null, true);
            b.Pop();
            // The cap's centre is at height + 0.8 capR, so the sphere sinks 0.2 capR into the post
            // top. For the 1.5 m Jarl head posts with capR 0.075, the centre is at 1.56.
            if (cap != null && capR > 0) MeshKit.Sphere(ps[cap], foot + Vector3.up * (height + capR * 0.8f), capR, 12, 8);
        }

        /// <summary>
        /// A cushioned mattress, a wool cover, an under-sheet at the head, pillows and an
        /// optional pelt with an optional top layer. Origin at bed centre; returns the
        /// mattress top.
        /// </summary>
        private static float Bed(PartSet ps, Bedding d)
        {
            float top = d.Bottom + d.Thick;

            // Stuffed mattress.
            SoftKit.Cushion(ps[d.Mattress], new Vector3(d.X, d.Bottom + d.Thick * 0.5f, d.Z), new Vector3(d.Width, d.Thick, d.Length), 0.35f, 0.12f, 28, 1.4f);

            // Negative Z is always the head in these models.
            float zHead = d.Z - d.Length * 0.5f, zFoot = d.Z + d.Length * 0.5f;
            // Wool cover from below the pillows to the foot, its sides hanging down
            // (and its foot edge too, where the bed asks for it).
            Drape cover = new Drape { Top = top + 0.025f, CenterX = d.X, HalfWidth = d.Width * 0.5f - 0.07f,
                Z0 = zHead + 0.62f, Z1 = zFoot - 0.07f, Edge = 0.08f, DropSides = d.Thick * 0.75f, DropFoot = d.FootHang ? d.Thick * 0.75f : 0f,
                Floor = d.Bottom + 0.01f, Wave = 0.018f, Folds = 0.02f, Seed = d.Seed, HangLeft = true, HangRight = true };
            // The cover runs from zHead + 0.62 to zFoot - 0.07, inset 0.07 from each side. For the
            // plank bed's length of 2.44, that is z -0.60 to 1.15.
            SoftKit.Cover(ps[d.Wool], cover, 40, 40, 1.6f, false, 0.03f);

            // Under-sheet under the pillows, drooping at the sides for tucks.
            Drape under = cover;
            // The under-sheet runs from 3 cm headward of the cover's head edge to 24 cm past it, so it
            // tucks under the cover's start.
            under.Top = top + 0.05f; under.Z0 = cover.Z0 - 0.03f; under.Z1 = cover.Z0 + 0.24f;
            // The sheet's sides drop half the thickness with no foot drop, and its Floor is set to
            // 0.45 of the thickness below the top.
            under.DropFoot = 0f; under.DropSides = d.Thick * 0.5f; under.Floor = top - d.Thick * 0.45f;
            // The sheet is 1 cm wider than the cover on each side, so its edges show beyond the
            // cover.
            under.HalfWidth = cover.HalfWidth + 0.01f;
            // It uses only 6 segments along Z because the sheet is a strip just 0.27 long.
            SoftKit.Cover(ps[d.Sheet], under, 36, 6, 2.0f, false, 0.02f);

            // Pillows: one wide or two side by side.
            float pz = zHead + 0.30f;
            // Pillows are centred 0.30 from the head edge and are 0.42 deep, so they end at zHead
            // + 0.51, before the cover starts at zHead + 0.62.
            if (d.Pillows == 1)
            {
                SoftKit.Cushion(ps[d.Pillow], new Vector3(d.X, top + 0.075f, pz), new Vector3(d.Width - 0.24f, 0.17f, 0.42f), 0.75f, 0.35f, 20, 2.0f);
            }
            else
            {
                // With two pillows on a width of 1.96, the centres are at ±0.47 and each pillow is
                // 0.86 wide, leaving an 8 cm gap between them.
                for (int s = -1; s <= 1; s += 2)
                    SoftKit.Cushion(ps[d.Pillow], new Vector3(d.X + s * d.Width * 0.24f, top + 0.075f, pz), new Vector3(d.Width * 0.5f - 0.12f, 0.17f, 0.42f), 0.75f, 0.35f, 20, 2.0f);
            }

            // Pelt lying on the lower half of the cover, hanging over the foot where the
            // bed asks for it, with optional top layers just above.
            if (d.Pelt != null)
            {
                Drape pelt = cover;
                // The pelt runs from d.Z + 0.05, just past the middle of the bed, to 8 cm short of
                // the foot. Its 2 cm inset is narrower than the cover's 7 cm, so it spreads wider
                // than the cover.
                pelt.Top = top + 0.06f; pelt.HalfWidth = d.Width * 0.5f - 0.02f; pelt.Z0 = d.Z + 0.05f;
                pelt.Z1 = zFoot - 0.08f; pelt.DropSides = d.Thick * 0.55f;
                pelt.DropFoot = d.FootHang ? d.Thick * 0.5f : 0f;
                pelt.Folds = 0.012f;
                SoftKit.Cover(ps[d.Pelt], pelt, 30, 24, 1.0f, true, 0.01f);
                if (d.PeltTop != null)
                    for (int k = 1; k <= 2; k++)
                    {
                        // The two layers sit 0.011 and 0.022 above the pelt.
                        Drape layer = pelt; layer.Top += 0.011f * k;
                        SoftKit.Cover(ps[d.PeltTop], layer, 30, 24, 1.0f, true, 0.004f);
                    }
            }
            // Callers use this mattress top for their ground colliders and sleeping spots.
            return top;
        }

        #endregion
        #region Moving parts, borrowing, lights
        /// <summary>Copies the first matching mesh of a stock prefab under <paramref name="parent"/>.</summary>
        private static Transform Borrow(Transform parent, string prefab, string child, Material mat, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            GameObject src = null;
            // Any exception from the lookup is swallowed, so a missing prefab and a failing lookup
            // both return null.
            try { src = PrefabManager.Instance.GetPrefab(prefab); } catch (System.Exception) { }
            if (src == null) return null;
            foreach (MeshFilter mf in src.GetComponentsInChildren<MeshFilter>(true))
            {
                // With a null child, the first mesh found is taken, searching inactive children
                // too; otherwise the object name must match exactly.
                if (mf.sharedMesh == null || (child != null && mf.name != child)) continue;
                MeshRenderer r = mf.GetComponent<MeshRenderer>();
                MeshRenderer part = MeshKit.Part(parent, "borrowed_" + prefab, mf.sharedMesh,
                    mat ?? (r ? r.sharedMaterial : null), true);
                part.transform.localPosition = pos;
                part.transform.localRotation = rot;
                part.transform.localScale = scale;
                // Only the first match is placed; if nothing matches, null is returned below.
                return part.transform;
            }
            return null;
        }

        /// <summary>
        /// The light goes on a child named "light", together with a Glow component set from
        /// intensity and flicker. The callers here ignore the returned Light.
        /// </summary>
        private static Light Lamp(Transform parent, Vector3 pos, Color c, float range, float intensity, float flicker, bool shadows)
        {
            Transform obj = MeshKit.Child(parent, "light", pos, Quaternion.identity);
            Light l = obj.gameObject.AddComponent<Light>();
            l.type = LightType.Point; l.color = c; l.range = range; l.intensity = intensity;
            l.shadows = shadows ? LightShadows.Soft : LightShadows.None;
            Glow g = obj.gameObject.AddComponent<Glow>();
            g.Base = intensity; g.Flicker = flicker;
            return l;
        }

        /// <summary>
        /// A part that moves between a closed and an open pose. <paramref name="build"/> draws
        /// the part under its own transform; the collider sits on that transform.
        /// </summary>
        private static Mover Movable(BuiltBed b, string name, Vector3 closedPos, Vector3 openPos, Vector3 closedScale, Vector3 openScale, Quaternion rot, System.Action<PartSet> build, Bounds collider)
        {
            // The child starts at the closed position and keeps rot throughout; the Mover changes
            // only its position and scale.
            Transform t = MeshKit.Child(b.Root.transform, name, closedPos, rot);
            PartSet ps = new PartSet();
            // build runs here, during the Movable call, so a lambda that captures a loop counter,
            // as the box bed's door leaves do, sees the value for the current leaf.
            build(ps);
            ps.Emit(t, name);
            // Every renderer under the part is switched to the Mats.Moving version of its own
            // material.
            foreach (MeshRenderer r in t.GetComponentsInChildren<MeshRenderer>(true)) r.sharedMaterial = Mats.Moving(r.sharedMaterial);
            // The collider is on the moving transform, so its local-space box follows the part's
            // position and scale.
            BoxCollider bc = t.gameObject.AddComponent<BoxCollider>();
            bc.center = collider.center;
            bc.size = collider.size;
            Mover m = t.gameObject.AddComponent<Mover>();
            m.ClosedPos = closedPos; m.OpenPos = openPos; m.ClosedScale = closedScale; m.OpenScale = openScale;
            // Set is called only after all four poses are assigned.
            m.Set(0f);
            return m;
        }
        #endregion
    }
}
