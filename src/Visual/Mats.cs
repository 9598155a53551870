/*
 * Builds and caches the mod's materials. It looks up game prefabs by name, takes a matching
 * renderer material, and copies it, recolours it or crops its main texture into a fresh texture.
 * Init must run first: it fills the public fields once, then replaces each that is still null with
 * a flat-colour fallback that borrows Plank's shader. Wool, Moving and IconTwin then derive
 * further materials on demand and cache them, so repeated calls return the same instance.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using DoubleBeds.Core;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace DoubleBeds.Visual
{
    // Every look in the mod is a copy or a cut of a material taken from a real game piece,
    // with a flat-colour fallback when the source can't be found.
    internal static class Mats
    {
        /// <summary>
        /// Filled by Init; before it runs every field here is null.
        /// </summary>
        public static Material Plank, Pine, Tarred, Brown, Bark;
        public static Material Ygg, Grausten, Marble, Iron, Silver, Copper, Bronze, Flametal;
        public static Material Linen, Ticking, Sacking, Straw;
        public static Material Embers, Lantern;
        public static Material Glow;                       // emissive duplicate, only ever lit
        /// <summary>
        /// Unlike the others, WolfTop and LoxTop get no fallback in Init and can stay null when
        /// their source material is not found.
        /// </summary>
        public static Material Wolf, WolfTop;
        public static Material Lox,  LoxTop;
        public static Material Deer;
        public static Material Asksvin;
        /// <summary>
        /// Keyed by the Id of the Dye that Palette.Get returns, not by the id passed in; WoolSet
        /// holds the same materials so IsWool can answer by membership.
        /// </summary>
        private static readonly Dictionary<int, Material> WoolByDye = new Dictionary<int, Material>();
        private static readonly HashSet<Material> WoolSet = new HashSet<Material>();
        private static Material _clothBase, _standardBase;
        private static Texture2D _woolTex, _linenTex;
        /// <summary>
        /// Both twin maps are keyed by the source material; MovingSet holds the twins themselves so
        /// Moving can hand one back without twinning it again.
        /// </summary>
        private static readonly Dictionary<Material, Material> IconTwins = new Dictionary<Material, Material>();
        private static readonly Dictionary<Material, Material> MovingTwins = new Dictionary<Material, Material>();
        private static readonly HashSet<Material> MovingSet = new HashSet<Material>();
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int BumpMap = Shader.PropertyToID("_BumpMap");
        private static readonly int Glossiness = Shader.PropertyToID("_Glossiness");
        private static readonly int Metallic = Shader.PropertyToID("_Metallic");
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int ValueNoise = Shader.PropertyToID("_ValueNoise");

        /// <summary>
        /// Set before the work begins, so an Init that throws partway still counts as done and
        /// later calls return at once.
        /// </summary>
        private static bool _done;

        public static void Init()
        {
            if (_done) return;
            _done = true;
            try
            {
                Material woodwall = Find("woodwall", "woodwall");
                Plank = Copy(woodwall, "Plank");
                // Rects are fractions of the source texture: this one keeps x from 0.02 to 0.52
                // and y from 0.02 to 0.98, about half the source's width.
                Pine = Cut(Find("wood_log_26", "logwall"), "Pine", new Rect(0.02f, 0.02f, 0.50f, 0.96f));
                // Find yields null for a missing prefab or an unmatched material name, so ?? moves
                // on to the next candidate.
                Material beam = Find("darkwood_beam", "DarkWood_mat") ?? Find("darkwood_arch", "DarkWood_mat");
                // Tarred and Brown are two strips of one beam texture, x 0.02 to 0.40 and x 0.52
                // to 0.98, each cropped into its own texture.
                Tarred = Cut(beam, "Tarred", new Rect(0.02f, 0f, 0.38f, 1f));
                Brown  = Cut(beam, "Brown",  new Rect(0.52f, 0f, 0.46f, 1f));
                // A full Rect still goes through Cut, so Bark gets its own copied texture and
                // loses the source's other maps.
                Bark = Cut(Find("raft", "raft_log") ?? Find("Raft", "raft_log"), "Bark", new Rect(0, 0, 1, 1));
                Ygg = Cut(Find("piece_dvergr_wood_wall", "DvergrTownPieces_Mat") ?? Find("dvergrprops_wood_beam", "DvergrTownPieces_Mat"), "Ygg", new Rect(0.02f, 0.02f, 0.44f, 0.96f));

                Grausten = Copy(Find("Piece_grausten_floor_2x2", "Grausten_mat") ?? Find("piece_grausten_roof_45", "Grausten_mat"), "Grausten");
                Marble   = Copy(Find("blackmarble_1x1", "blackmarble"), "Marble");
                Copper = Copy(Find("blackmarble_head01", "dvergr_copper"), "Copper");

                // Recoloured copies of the nail material.
                Material nails = Find("IronNails", "ironnails");
                Iron   = Metal(nails, "Iron",   new Color(0.30f, 0.30f, 0.31f), 0.70f, 0.35f);
                Silver = Metal(nails, "Silver", new Color(0.66f, 0.67f, 0.70f), 0.85f, 0.45f);
                Bronze = Metal(Find("BronzeNails", "bronzenails"), "Bronze", new Color(0.72f, 0.50f, 0.30f), 0.85f, 0.45f);
                Flametal = Cut(Find("flametal_gate", "flametalgate_mat"), "Flametal", new Rect(0.05f, 0.05f, 0.40f, 0.90f));

                // Bedroll material as the base for all cloth.
                _clothBase = Find("Morkhalla_Bedroll1", "bedrolls_mat") ?? Find("DvergrElderBedroll", "DvergrBedRoller_mat") ?? woodwall;
                Linen   = Cloth("Linen",   LinenTex(), new Color(0.80f, 0.78f, 0.72f));
                Ticking = Cloth("Ticking", LinenTex(), new Color(0.66f, 0.62f, 0.54f));
                Sacking = Cloth("Sacking", LinenTex(), new Color(0.60f, 0.49f, 0.33f));

                Straw = Copy(Find("rug_straw", "StrawFloor_mat"), "Straw");

                // Every rug is a copy of the real piece's material.
                Wolf = Copy(Find("rug_wolf", "rug_wolf"), "Wolf");
                WolfTop = Copy(Find("rug_wolf", "rug_wolf_l2"), "WolfTop");
                Lox     = Copy(Find("rug_fur",  "rug_fur"), "Lox");
                LoxTop  = Copy(Find("rug_fur",  "rug_fur_l2"), "LoxTop");
                Deer = Copy(Find("rug_deer", "deerhide_rug"), "Deer");
                Asksvin = Copy(Find("rug_asksvin", "asksvinrug_mat"), "Asksvin");

                Embers = Copy(Find("piece_brazierfloor01", "glowing_coal") ?? Find("CastleKit_brazier", "glowing_coal"), "Embers");
                // Emission components above 1 make the coals glow brighter than a plain white
                // emission would; a material without this property keeps its flat colour.
                if (Embers != null && Embers.HasProperty(EmissionColor)) Embers.SetColor(EmissionColor, new Color(2.4f, 0.9f, 0.25f));
                Lantern = Copy(Find("piece_dvergr_lantern", "DvergrTownLantern_mat"), "Lantern");

                // Base for the Standard-shader icon twins.
                _standardBase = Find("Cart", "cart_wood");
            }
            catch (Exception e) { DoubleBedsPlugin.Log?.LogWarning("Building materials failed: " + e); }

            // These lines also run after an exception above. Plank is filled first because
            // Fallback borrows Plank's shader: if woodwall was not found, Plank gets Standard or
            // Legacy Diffuse, and every later fallback uses that same shader.
            Plank    = Plank    ?? Fallback("Plank",   new Color(0.62f, 0.45f, 0.28f));
            Pine     = Pine     ?? Fallback("Pine",    new Color(0.70f, 0.45f, 0.25f));
            Tarred   = Tarred   ?? Fallback("Tarred",  new Color(0.20f, 0.14f, 0.10f));
            Brown    = Brown    ?? Fallback("Brown",   new Color(0.42f, 0.28f, 0.17f));
            Bark     = Bark     ?? Fallback("Bark",    new Color(0.35f, 0.26f, 0.18f));
            Ygg      = Ygg      ?? Fallback("Ygg",     new Color(0.45f, 0.32f, 0.22f));
            Grausten = Grausten ?? Fallback("Grausten",new Color(0.45f, 0.45f, 0.46f));
            Marble   = Marble   ?? Fallback("Marble",  new Color(0.08f, 0.08f, 0.09f));
            Copper   = Copper   ?? Fallback("Copper",  new Color(0.75f, 0.45f, 0.30f));
            Iron     = Iron     ?? Fallback("Iron",    new Color(0.30f, 0.30f, 0.31f));
            Silver   = Silver   ?? Fallback("Silver",  new Color(0.85f, 0.85f, 0.88f));
            Bronze   = Bronze   ?? Fallback("Bronze",  new Color(0.72f, 0.50f, 0.30f));
            Flametal = Flametal ?? Fallback("Flametal",new Color(0.25f, 0.30f, 0.38f));
            // Plank is non-null by now, so the cloth base is never null after Init and Wool always
            // has something to copy.
            _clothBase = _clothBase ?? Plank;
            Linen    = Linen    ?? Fallback("Linen",   new Color(0.90f, 0.88f, 0.80f));
            Ticking  = Ticking  ?? Fallback("Ticking", new Color(0.80f, 0.76f, 0.66f));
            Sacking  = Sacking  ?? Fallback("Sacking", new Color(0.60f, 0.49f, 0.33f));
            Straw    = Straw    ?? Fallback("Straw",   new Color(0.80f, 0.68f, 0.38f));
            Wolf     = Wolf     ?? Fallback("Wolf",    new Color(0.70f, 0.70f, 0.72f));
            Lox      = Lox      ?? Fallback("Lox",     new Color(0.45f, 0.33f, 0.22f));
            Deer     = Deer     ?? Fallback("Deer",    new Color(0.60f, 0.40f, 0.24f));
            Asksvin  = Asksvin  ?? Fallback("Asksvin", new Color(0.45f, 0.55f, 0.35f));
            Embers   = Embers   ?? Fallback("Embers",  new Color(1f, 0.40f, 0.10f));
            Lantern  = Lantern  ?? Fallback("Lantern", new Color(0.50f, 0.50f, 0.50f));
            Glow     = GlowMat();
        }

        // A wool cloth tinted to the given dye, one material per dye id.
        public static Material Wool(int dyeId)
        {
            // Palette.Get resolves the id to a Dye; the Dye's own Id is the cache key.
            Dye d = Palette.Get(dyeId);
            // A null entry is rebuilt rather than returned. So is a material Unity has destroyed,
            // because it compares equal to null.
            if (WoolByDye.TryGetValue(d.Id, out Material cached) && cached != null)
                return cached;
            // The dye's R, G and B are cast to float for the tint. The wool texture may be null;
            // Cloth then keeps the base's own texture.
            Material m = Cloth("Wool_" + d.Key, WoolTex(), new Color((float)d.R, (float)d.G, (float)d.B));
            WoolByDye[d.Id] = m;
            WoolSet.Add(m);
            return m;
        }

        public static bool IsWool(Material m) { return m != null && WoolSet.Contains(m); }

        // The twin of a material for parts that move: the value noise is switched off so the
        // surface does not swim as the part slides. Materials without it pass through unchanged.
        public static Material Moving(Material src)
        {
            // IsMoving is true both for a twin and for any material lacking _ValueNoise, so either
            // is returned as it is.
            if (src == null || IsMoving(src)) return src;
            if (MovingTwins.TryGetValue(src, out Material t) && t != null) return t;
            t = new Material(src) { name = src.name + "_moving", hideFlags = HideFlags.DontUnloadUnusedAsset };
            t.SetFloat(ValueNoise, 0f);
            MovingTwins[src] = t;
            MovingSet.Add(t);
            return t;
        }

        /// <summary>True for a moving twin and for a material that needs none.</summary>
        public static bool IsMoving(Material m) { return m != null && (MovingSet.Contains(m) || !m.HasProperty(ValueNoise)); }

        /// <summary>
        /// Copies the cloth base, or Plank when there is none, then swaps in the texture at 1:1
        /// tiling, drops the normal map, tints it and sets low gloss with no metal. It returns null
        /// only when both bases are null, as before Init.
        /// </summary>
        private static Material Cloth(string name, Texture2D tex, Color tint)
        {
            Material m = Copy(_clothBase ?? Plank, name);
            if (m == null) return null;
            if (tex != null) m.SetTexture(MainTex, tex);
            m.SetTextureScale(MainTex, Vector2.one); m.SetTextureOffset(MainTex, Vector2.zero);
            if (m.HasProperty(BumpMap)) m.SetTexture(BumpMap, null);
            m.DisableKeyword("_NORMALMAP");
            if (m.HasProperty("_Color")) m.color = tint;
            if (m.HasProperty(Glossiness)) m.SetFloat(Glossiness, 0.05f);
            if (m.HasProperty(Metallic)) m.SetFloat(Metallic, 0f);
            return m;
        }

        /// <summary>
        /// Loaded once on first use; a failed load leaves the field null, so the next call tries
        /// again.
        /// </summary>
        private static Texture2D WoolTex() { return _woolTex ?? (_woolTex = LoadTex("wool.png")); }
        private static Texture2D LinenTex() { return _linenTex ?? (_linenTex = LoadTex("linen.png")); }

        private static Texture2D LoadTex(string file)
        {
            try
            {
                Texture2D t = AssetUtils.LoadTexture(DoubleBedsPlugin.AssetPath(file), false);
                if (t == null) return null;
                t.wrapMode = TextureWrapMode.Repeat; t.filterMode = FilterMode.Bilinear; t.anisoLevel = 4;
                t.hideFlags = HideFlags.DontUnloadUnusedAsset;
                return t;
            }
            catch (Exception e) { DoubleBedsPlugin.Log?.LogWarning("Could not load " + file + ": " + e.Message); return null; }
        }

        /// <summary>
        /// Scans every renderer of the prefab, inactive children included. It returns the first
        /// shared material named exactly matName or matName followed by a space: for "woodwall",
        /// "woodwall (Instance)" matches but "woodwall_worn" does not. Exceptions from the prefab
        /// lookup count as not found.
        /// </summary>
        private static Material Find(string prefabName, string matName)
        {
            GameObject p = null; try { p = PrefabManager.Instance.GetPrefab(prefabName); } catch (Exception) { }
            if (p == null) return null;
            foreach (Renderer r in p.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null) continue;
                foreach (Material m in r.sharedMaterials)
                    if (m != null && (m.name == matName || m.name.StartsWith(matName + " ", StringComparison.Ordinal))) return m;
            }
            return null;
        }

        private static Material Copy(Material src, string name)
        {
            if (src == null) return null;
            // The DoubleBeds_ prefix is what PartSet.Emit strips when naming mesh children.
            Material m = new Material(src) { name = "DoubleBeds_" + name };
            m.hideFlags = HideFlags.DontUnloadUnusedAsset; // keep the live bed skins from being unloaded
            return m;
        }

        // Copies the material and crops its main texture to one region, clearing every other map of the source.
        private static Material Cut(Material src, string name, Rect region)
        {
            // When no crop comes back, because the source has no main texture or the game runs
            // headless, the copy keeps the full texture and all its maps.
            Material m = Copy(src, name);
            if (m == null) return null;
            Texture tex = m.mainTexture;
            Texture2D crop = tex != null ? Crop(tex, region, name) : null;
            if (crop != null)
            {
                m.SetTexture(MainTex, crop);
                m.SetTextureScale(MainTex, Vector2.one); m.SetTextureOffset(MainTex, Vector2.zero);
                string[] maps = { "_BumpMap", "_MetallicGlossMap", "_EmissionMap", "_OcclusionMap", "_ParallaxMap", "_DetailAlbedoMap" };
                foreach (string mp in maps) if (m.HasProperty(mp)) m.SetTexture(mp, null);
                string[] keys = { "_NORMALMAP", "_PARALLAXMAP", "_METALLICGLOSSMAP", "_EMISSION", "_DETAIL_MULX2" };
                foreach (string k in keys) m.DisableKeyword(k);
                if (m.HasProperty(Metallic)) m.SetFloat(Metallic, 0f); // with its map gone, don't shine a raw sheet
            }
            return m;
        }

        // Renders the region of the source into a fresh Texture2D; skipped on a headless server.
        private static Texture2D Crop(Texture src, Rect r, string name)
        {
            if (GUIManager.IsHeadless()) return null;
            // Pixel size follows the region, with a minimum of 16: a 1024-wide source cut to width
            // 0.38 gives round(389.12) = 389 pixels.
            int w = Mathf.Max(16, Mathf.RoundToInt(src.width * r.width));
            int h = Mathf.Max(16, Mathf.RoundToInt(src.height * r.height));
            RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            RenderTexture prev = RenderTexture.active;
            try
            {
                // Scale and offset make the blit sample only the region, stretched over the whole
                // target; ReadPixels below then copies from rt once it is active.
                Graphics.Blit(src, rt, new Vector2(r.width, r.height), new Vector2(r.x, r.y));
                RenderTexture.active = rt;
                Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, true, false) { name = "DoubleBeds_" + name };
                t.wrapMode = TextureWrapMode.Repeat; t.filterMode = FilterMode.Bilinear; t.anisoLevel = 4;
                t.hideFlags = HideFlags.DontUnloadUnusedAsset;
                t.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                t.Apply(true, false);
                return t;
            }
            finally { RenderTexture.active = prev; RenderTexture.ReleaseTemporary(rt); }
        }

        /// <summary>
        /// Copies the source and sets its main colour, then metallic and gloss where the shader has
        /// those properties; a null source gives null.
        /// </summary>
        private static Material Metal(Material src, string name, Color c, float metallic, float gloss)
        {
            Material m = Copy(src, name); if (m == null) return null;
            m.color = c;
            if (m.HasProperty(Metallic)) m.SetFloat(Metallic, metallic);
            if (m.HasProperty(Glossiness)) m.SetFloat(Glossiness, gloss);
            return m;
        }

        /// <summary>
        /// A dark base colour with strong emission, so the glow comes almost wholly from emission.
        /// If Embers is null, Embers itself is returned, but Init calls this only after Embers has
        /// its fallback.
        /// </summary>
        private static Material GlowMat()
        {
            Material m = Copy(Embers, "Glow"); if (m == null) return Embers;
            m.color = new Color(0.1f, 0.03f, 0.01f);
            if (m.HasProperty(EmissionColor)) m.SetColor(EmissionColor, new Color(3.2f, 1.1f, 0.25f));
            m.EnableKeyword("_EMISSION");
            return m;
        }

        private static Material Fallback(string name, Color c)
        {
            // Plank's shader keeps fallbacks consistent with real materials; Standard, then Legacy
            // Diffuse, are used only while Plank is null.
            Shader sh = Plank != null ? Plank.shader : (Shader.Find("Standard") ?? Shader.Find("Legacy Shaders/Diffuse"));
            return new Material(sh) { name = "DoubleBeds_" + name, hideFlags = HideFlags.DontUnloadUnusedAsset, color = c };
        }

        // A Standard-shader twin of a material, for icon rendering; Standard materials pass through.
        public static Material IconTwin(Material src)
        {
            // The cache lookup comes first. A Standard source is returned without being cached, as
            // is any source while the Standard base is null.
            if (src == null) return null;
            if (IconTwins.TryGetValue(src, out var t) && t != null) return t;
            if (src.shader != null && src.shader.name == "Standard") return src;
            if (_standardBase == null) return src;
            t = new Material(_standardBase) { name = src.name + "_icon", hideFlags = HideFlags.DontUnloadUnusedAsset };
            // Only the main texture with its tiling and offset carries over; the base's normal and
            // parallax settings are cleared.
            t.SetTexture(MainTex, src.mainTexture); t.SetTextureScale(MainTex, src.mainTextureScale); t.SetTextureOffset(MainTex, src.mainTextureOffset);
            if (t.HasProperty(BumpMap)) t.SetTexture(BumpMap, null);
            t.DisableKeyword("_NORMALMAP"); t.DisableKeyword("_PARALLAXMAP");
            t.color = src.HasProperty("_Color") ? src.color : Color.white;
            // Emission is copied only when the source actually has it switched on.
            if (src.HasProperty(EmissionColor) && src.IsKeywordEnabled("_EMISSION")) { t.EnableKeyword("_EMISSION"); t.SetColor(EmissionColor, src.GetColor(EmissionColor)); }
            if (src.HasProperty(Metallic) && t.HasProperty(Metallic)) t.SetFloat(Metallic, src.GetFloat(Metallic));
            // Gloss is capped at 0.5: a source at 0.8 gives 0.5, one at 0.3 keeps 0.3, and a
            // source without the property gets 0.2.
            if (t.HasProperty(Glossiness)) t.SetFloat(Glossiness, src.HasProperty(Glossiness) ? Mathf.Min(0.5f, src.GetFloat(Glossiness)) : 0.2f);
            if (src.shader != null && src.shader.name.Contains("Rug"))               // keep its cut pelt shape
            { t.SetFloat("_Mode", 1f); t.SetFloat("_Cutoff", 0.5f); t.EnableKeyword("_ALPHATEST_ON"); t.renderQueue = 2450; }
            IconTwins[src] = t;
            return t;
        }
    }
}
