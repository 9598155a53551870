/*
 * Registers each double bed and keeps its recipe, station and comfort in step with the config.
 * Init hooks Add to Jotunn's vanilla-prefabs event and hooks ApplyConfig to server sync and to
 * every change of a kind's entries. Add runs once: for each kind it builds the model, renders an
 * icon, clones the vanilla bed through CustomPiece, replaces its looks and colliders in Reskin,
 * attaches DoubleBed and records the prefab in Registered. ApplyConfig then rewrites those prefabs
 * and beds already built, and it runs again on Game.Start through a Harmony postfix. Recipes are
 * "Item:amount" strings parsed by ParseRecipe, with each kind's default string used when nothing
 * valid remains.
 */
using System.Collections.Generic;
using DoubleBeds.Gameplay;
using DoubleBeds.Visual;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace DoubleBeds;

/// <summary>
/// Registers the double beds by cloning Valheim's <c>bed</c> and replacing everything
/// visible, so the single bed's sleep and spawn logic does the work. Icons are rendered per model.
/// </summary>
public static class Pieces
{
    private const string BasePrefab = "bed";
    private const string Category = "Furniture";

    /// <summary>
    /// Keyed by the kind's prefab name. A value is null on a headless server or when icon rendering
    /// failed.
    /// </summary>
    public static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();

    /// <summary>
    /// Holds only kinds whose clone succeeded, so ApplyConfig and PrefabOf never see a failed kind.
    /// </summary>
    private static readonly Dictionary<BedKind, GameObject> Registered = new Dictionary<BedKind, GameObject>();

    public static void Init()
    {
        PrefabManager.OnVanillaPrefabsAvailable += Add;

        // Server sync can overrule the admin-only values, so the synced values are applied to the
        // prefabs again.
        SynchronizationManager.OnConfigurationSynchronized += (_, _) => ApplyConfig();
        foreach (var kind in BedKind.All)
        {
            // Any single change re-applies every kind, not only the one whose setting changed.
            kind.Recipe.SettingChanged += (_, _) => ApplyConfig();
            kind.Station.SettingChanged += (_, _) => ApplyConfig();
            kind.Comfort.SettingChanged += (_, _) => ApplyConfig();
        }
    }

    /// <summary>The registered prefab of a model, may be null while prefabs load.</summary>
    public static GameObject PrefabOf(BedKind k) => Registered.TryGetValue(k, out var p) ? p : null;

    /// <summary>Re-applies the recipe, station and comfort settings to the registered beds.</summary>
    public static void ApplyConfig()
    {
        // Item prefabs can only be resolved once ObjectDB is filled. Until then this returns, and
        // the Game.Start postfix applies the settings later.
        if (ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0) return;

        foreach (var kv in Registered)
        {
            var kind = kv.Key;
            try
            {
                var piece = kv.Value != null ? kv.Value.GetComponent<Piece>() : null;
                if (piece == null) continue;

                var reqs = new List<Piece.Requirement>();
                foreach (var req in RecipeOf(kind))
                {
                    // Looks up the item by prefab name and needs its ItemDrop. A name that is not
                    // an item is skipped with a warning, and the rest of the recipe still applies.
                    var item = ObjectDB.instance.GetItemPrefab(req.Item)?.GetComponent<ItemDrop>();
                    if (item == null) { DoubleBedsPlugin.Log.LogWarning(kind.Prefab + " recipe: unknown item '" + req.Item + "'."); continue; }
                    reqs.Add(new Piece.Requirement { m_resItem = item, m_amount = req.Amount, m_recover = true });
                }
                // If no item resolved, the piece keeps its previous resources rather than becoming
                // free to build.
                if (reqs.Count > 0) piece.m_resources = reqs.ToArray();

                var stationName = (kind.Station.Value ?? "").Trim();
                // An empty or whitespace setting removes the station, so the bed can be built
                // without one.
                if (stationName.Length == 0) piece.m_craftingStation = null;
                else
                {
                    // An unknown station name leaves the previously set station in place and only
                    // logs a warning.
                    var station = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(stationName)?.GetComponent<CraftingStation>() : null;
                    if (station != null) piece.m_craftingStation = station;
                    else DoubleBedsPlugin.Log.LogWarning(kind.Prefab + ": unknown crafting station '" + stationName + "'.");
                }

                // For example, a configured 7 becomes 5 and -1 becomes 0.
                piece.m_comfort = Mathf.Clamp(kind.Comfort.Value, 0, 5);
                // Putting the piece in the Bed comfort group means that, for comfort, only the
                // best bed nearby counts, as the config text describes.
                piece.m_comfortGroup = Piece.ComfortGroup.Bed;

                // Beds already built take the new comfort too.
                foreach (var bed in DoubleBed.All)
                {
                    // Skips beds of other kinds, destroyed entries and placement ghosts, which are
                    // not real built beds.
                    if (bed == null || bed.Kind != kind || bed.IsGhost) continue;
                    var built = bed.GetComponent<Piece>();
                    if (built == null) continue;
                    built.m_comfort = piece.m_comfort;
                    // The comfort list is kept in step with the new value: a bed set to 0 leaves
                    // it, one above 0 is in it once.
                    if (built.m_comfort <= 0) Piece.s_allComfortPieces.Remove(built);
                    else if (!Piece.s_allComfortPieces.Contains(built)) Piece.s_allComfortPieces.Add(built);
                }
            }
            catch (System.Exception ex)
            {
                DoubleBedsPlugin.Log.LogWarning("Could not apply the recipe of " + kind.Prefab + ": " + ex.Message);
            }
        }

        // Also covers the "everything needed" flag of the hammer.
        if (Player.m_localPlayer != null) Player.m_localPlayer.UpdateAvailablePiecesList();
    }

    private static List<RequirementConfig> RecipeOf(BedKind kind)
    {
        // For example, "Wood:abc" yields no valid entry. The default string is then parsed
        // instead, and a malformed default would log its warnings too.
        var list = ParseRecipe(kind.Recipe.Value, kind.Prefab);
        if (list.Count > 0) return list;
        DoubleBedsPlugin.Log.LogWarning("No valid entry in the recipe of " + kind.Prefab + "; using the default.");
        return ParseRecipe(kind.DefaultRecipe, kind.Prefab);
    }

    // --- registration -------------------------------------------------------------------------

    private static void Add()
    {
        try
        {
            // Materials are initialised before any model is built or any icon is rendered.
            Visual.Mats.Init();
            foreach (var kind in BedKind.All)
            {
                // Each kind has its own try, so one failing model leaves the others registered.
                try { AddOne(kind); }
                catch (System.Exception ex) { DoubleBedsPlugin.Log.LogError("Could not register " + kind.Prefab + ": " + ex); }
            }
        }
        finally
        {
            // One-shot: OnVanillaPrefabsAvailable re-fires on every prefab rebuild (e.g. joining
            // another server), which would register the beds again.
            PrefabManager.OnVanillaPrefabsAvailable -= Add;
        }
    }

    private static void AddOne(BedKind kind)
    {
        var built = Visual.BedModels.Build(kind);
        // The icon is rendered from the built model while it is still a free object, before Reskin
        // moves it into the prefab.
        Icons[kind.Prefab] = RenderIcon(built.Root, 128);

        var cfg = new PieceConfig
        {
            Name = "$" + kind.Token,
            Description = "$" + kind.Token + "_desc",
            PieceTable = "Hammer",
            Category = Category,
            CraftingStation = (kind.Station.Value ?? "").Trim(),
            Icon = Icons[kind.Prefab],
        };
        foreach (var req in RecipeOf(kind)) cfg.AddRequirement(req);

        var piece = new CustomPiece(kind.Prefab, BasePrefab, cfg);
        // When cloning fails, the built model is destroyed so it does not remain in the scene, and
        // the kind is not recorded.
        if (piece.PiecePrefab == null)
        {
            DoubleBedsPlugin.Log.LogError("Cloning bed failed; no " + kind.Prefab + ".");
            Object.Destroy(built.Root);
            return;
        }

        Reskin(piece.PiecePrefab, built, kind);

        // Clears the station on the cloned piece when the setting is blank, so the clone is left
        // without a station.
        if (string.IsNullOrWhiteSpace(kind.Station.Value)) piece.Piece.m_craftingStation = null;
        // Written unclamped here; ApplyConfig clamps the value when it runs.
        piece.Piece.m_comfort = kind.Comfort.Value;
        piece.Piece.m_comfortGroup = Piece.ComfortGroup.Bed;

        PieceManager.Instance.AddPiece(piece);
        // Recording the kind here is what lets ApplyConfig and PrefabOf find it later.
        Registered[kind] = piece.PiecePrefab;
    }

    private static void Reskin(GameObject prefab, Visual.BuiltBed built, BedKind kind)
    {
        var prefabTransform = prefab.transform;

        // Every child goes but those holding an EffectArea; the root's colliders go too.
        for (int i = prefabTransform.childCount - 1; i >= 0; i--)
        {
            var child = prefabTransform.GetChild(i).gameObject;
            if (child.GetComponent<EffectArea>() != null) continue;
            Object.DestroyImmediate(child);
        }
        // The root's own colliders are removed too, so only the boxes from the built model remain
        // solid.
        foreach (var col in prefab.GetComponents<Collider>()) Object.DestroyImmediate(col);

        var root = built.Root;
        // Reparents the model without keeping its world transform, then zeroes its local offset so
        // it sits exactly at the prefab's origin.
        root.transform.SetParent(prefabTransform, false);
        root.transform.localPosition = Vector3.zero;
        root.transform.localRotation = Quaternion.identity;

        var colliders = ColliderSet(prefabTransform, "colliders", built.Colliders);
        // The wall and floor boxes are tagged "leaky", while the roof boxes live on a separate
        // untagged object, so the game can tell the two sets apart.
        colliders.tag = "leaky";
        var roof = ColliderSet(prefabTransform, "roof", built.Roof);

        // Every new object takes the prefab's layer. SetLayer skips any child named heat together
        // with everything below it.
        SetLayer(root, prefab.layer);
        SetLayer(colliders, prefab.layer);
        SetLayer(roof, prefab.layer);

        // The vanilla bed's spawn point moves to the first sleeping place.
        var bed = prefab.GetComponent<Bed>();
        // The spawn point is the model's lie_0 node. FindDeep may return null if the model has no
        // such node.
        if (bed != null) bed.m_spawnPoint = DoubleBeds.Gameplay.DoubleBed.FindDeep(prefabTransform, "lie_0");

        // The ember bed is its own warmth: a heat EffectArea on the plinth.
        var heat = DoubleBeds.Gameplay.DoubleBed.FindDeep(prefabTransform, "heat");
        // Only models that contain a heat node get the heat area. It uses the character_trigger
        // layer and a trigger sphere, so characters pass through it.
        if (heat != null)
        {
            heat.gameObject.layer = LayerMask.NameToLayer("character_trigger");
            var col = heat.gameObject.AddComponent<SphereCollider>();
            col.isTrigger = true;
            col.radius = 3f;
            heat.gameObject.AddComponent<EffectArea>().m_type = EffectArea.Type.Heat;
        }

        // New, worn and broken all show the same model.
        var wnt = prefab.GetComponent<WearNTear>();
        if (wnt != null)
        {
            // Pointing all three damage states at the same root means the bed looks the same at
            // any health.
            wnt.m_new = root;
            wnt.m_worn = root;
            wnt.m_broken = root;
            // Health is 1000 for the Dvergr and ember beds, 400 for the box, jarl and canopy beds,
            // and 150 for the others.
            wnt.m_health = Health(kind);
            wnt.m_materialType = WearNTear.MaterialType.Wood;
            wnt.m_fragmentRoots = null;

            CopyEffects(wnt, prefab.GetComponent<Piece>(), kind);
        }

        // DoubleBed is added last, after the model, colliders and spawn point are in place, and it
        // learns its kind by prefab name.
        prefab.AddComponent<DoubleBeds.Gameplay.DoubleBed>().KindPrefab = kind.Prefab;
    }

    private static GameObject ColliderSet(Transform root, string name, List<Bounds> boxes)
    {
        // Creates one BoxCollider per Bounds on a new child at the root's origin, so each box's
        // center is in the root's local space. An empty list gives an object with no colliders.
        var go = new GameObject(name);
        go.transform.SetParent(root, false);
        foreach (var b in boxes)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = b.center;
            box.size = b.size;
        }
        return go;
    }

    private static float Health(BedKind kind)
    {
        if (kind == BedKind.Dvergr || kind == BedKind.Ember) return 1000f;
        if (kind == BedKind.Box || kind == BedKind.Jarl || kind == BedKind.Canopy) return 400f;
        return 150f;
    }

    /// <summary>Dvergr and ember beds copy hit, destroy and place effects of vanilla pieces.</summary>
    private static void CopyEffects(WearNTear wnt, Piece piece, BedKind kind)
    {
        // Only the Dvergr and ember beds borrow effects, one from a black marble piece and one
        // from a grausten floor; every other kind returns here.
        var name = kind == BedKind.Dvergr ? "blackmarble_1x1"
            : kind == BedKind.Ember ? "Piece_grausten_floor_2x2"
            : null;
        if (name == null) return;

        var src = PrefabManager.Instance.GetPrefab(name);
        var srcWnt = src != null ? src.GetComponent<WearNTear>() : null;
        // If the source prefab or its components are missing, the bed keeps the effects it cloned
        // from the vanilla bed.
        if (srcWnt != null)
        {
            wnt.m_hitEffect = srcWnt.m_hitEffect;
            wnt.m_destroyedEffect = srcWnt.m_destroyedEffect;
        }
        var srcPiece = src != null ? src.GetComponent<Piece>() : null;
        if (srcPiece != null && piece != null) piece.m_placeEffect = srcPiece.m_placeEffect;
    }

    private static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            // Children named heat keep their own layer, and so does everything below them.
            if (child.name == "heat") continue;
            SetLayer(child.gameObject, layer);
        }
    }

    /// <summary>Renders one model for the hammer, seen from above at an angle.</summary>
    internal static Sprite RenderIcon(GameObject visual, int px, float yaw = 35f)
    {
        // On a headless server, no icon is made and callers get null.
        if (GUIManager.IsHeadless()) return null;

        GameObject copy = null;
        try
        {
            // Renders a copy so the original model keeps its lights and materials. The copy is
            // destroyed in the finally block even if rendering throws.
            copy = Object.Instantiate(visual);
            copy.transform.position = Vector3.zero;
            copy.transform.rotation = Quaternion.identity;

            // Lights are removed, moving parts reset and materials swapped for their icon twins.
            foreach (var light in copy.GetComponentsInChildren<Light>(true)) Object.DestroyImmediate(light.gameObject);
            foreach (var mover in copy.GetComponentsInChildren<Mover>(true)) mover.Set(0f);
            foreach (var r in copy.GetComponentsInChildren<Renderer>(true))
            {
                var materials = r.sharedMaterials;
                for (int i = 0; i < materials.Length; i++) materials[i] = Mats.IconTwin(materials[i]);
                r.sharedMaterials = materials;
            }

            var request = new RenderManager.RenderRequest(copy)
            {
                // Tilted down 24 degrees, turned by the yaw.
                Rotation = Quaternion.Euler(24f, 0f, 0f) * Quaternion.Euler(0f, yaw, 0f),
                Width = px,
                Height = px,
                ParticleSimulationTime = -1f,
                UseCache = false,
            };
            return RenderManager.Instance.Render(request);
        }
        catch (System.Exception ex)
        {
            DoubleBedsPlugin.Log.LogWarning("Icon rendering failed: " + ex.Message);
            return null;
        }
        finally
        {
            if (copy != null) Object.DestroyImmediate(copy);
        }
    }

    /// <summary>"Prefab:amount,Prefab:amount"; malformed entries are skipped with a warning.</summary>
    public static List<RequirementConfig> ParseRecipe(string recipe, string what)
    {
        var result = new List<RequirementConfig>();
        if (string.IsNullOrWhiteSpace(recipe)) return result;
        // Entries may be split by commas or semicolons, and empty pieces are dropped. For example,
        // "Wood:10; FineWood:4,Bad" yields Wood 10 and FineWood 4 and warns about Bad.
        foreach (var part in recipe.Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = part.Split(':');
            // An entry is valid only with exactly one colon, an integer amount above zero and a
            // non-blank name. A name listed twice produces two separate requirements.
            if (kv.Length == 2 && int.TryParse(kv[1].Trim(), out int amount) && amount > 0 && kv[0].Trim().Length > 0)
                result.Add(new RequirementConfig(kv[0].Trim(), amount, 0, true));
            else
                DoubleBedsPlugin.Log.LogWarning("Ignoring invalid recipe entry '" + part + "' for " + what + ".");
        }
        // The list is empty when the input is blank or every entry is invalid; RecipeOf treats
        // that case as a signal to use the default.
        return result;
    }

    /// <summary>
    /// Applies the configured recipe, station and comfort once the game starts.
    /// </summary>
    [HarmonyPatch(typeof(Game), "Start")]
    private static class ApplyOnWorldStart
    {
        /// <summary>
        /// Runs after Game.Start so the settings also reach prefabs once the item database is
        /// available.
        /// </summary>
        private static void Postfix() => ApplyConfig();
    }
}
