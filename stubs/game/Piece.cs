// Stand-in for the game's building pieces (Piece, PieceTable, CraftingStation, WearNTear, EffectList): a piece's
// name, cost, station and comfort; the build menu's table of pieces by category; stations with their build
// range; wear with its health and removal (dropping the recoverable cost).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, Feasts = 5, Food = 6, Meads = 7, Max = 8, All = 100 }
    public enum ComfortGroup { None, Fire, Bed, Banner, Chair, Table, Carpet }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    /// <summary>The built pieces that give comfort.</summary>
    public static readonly List<Piece> s_allComfortPieces = new List<Piece>();
    private static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category = PieceCategory.Misc;
    public int m_comfort;
    public ComfortGroup m_comfortGroup;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new EffectList();
    public bool m_canBeRemoved = true;
    public bool m_canRotate = true;
    public bool m_groundPiece;
    public long m_creator;

    [NonSerialized] public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;    // a ghost is no piece of the world
        s_allPieces.Add(this);
        m_creator = m_nview.GetZDO().GetLong(ZDOVars.s_creator, m_creator);
        if (m_comfort > 0) s_allComfortPieces.Add(this);
    }

    private void OnDestroy()
    {
        s_allPieces.Remove(this);
        s_allComfortPieces.Remove(this);
    }

    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public long GetCreator() => m_creator;
    public bool IsPlacedByPlayer() => m_creator != 0L;
    public bool IsCreator() => Game.instance != null && m_creator == Game.instance.GetPlayerProfile().GetPlayerID();

    /// <summary>Children tagged "snappoint".</summary>
    public void GetSnapPoints(List<Transform> points)
    {
        foreach (Transform t in GetComponentsInChildren<Transform>(true))
            if (t != transform && t.CompareTag("snappoint")) points.Add(t);
    }

    public static List<Piece> GetAllComfortPiecesInRadius(Vector3 point, float radius)
    {
        var list = new List<Piece>();
        foreach (Piece p in s_allComfortPieces)
            if (p != null && p.gameObject.activeInHierarchy && Vector3.Distance(p.transform.position, point) < radius) list.Add(p);
        return list;
    }

    public static List<Piece> GetAllPieces() => s_allPieces;
}

/// <summary>The pieces of one build tool (the hammer's), by category, with the selected one.</summary>
public class PieceTable : MonoBehaviour
{
    public const int GridWidth = 15;

    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_useCategories = true;
    public Piece.PieceCategory m_selectedCategory = Piece.PieceCategory.Misc;

    [NonSerialized] private readonly Dictionary<Piece.PieceCategory, List<Piece>> m_availablePieces = new Dictionary<Piece.PieceCategory, List<Piece>>();
    [NonSerialized] private readonly Dictionary<Piece.PieceCategory, Vector2Int> m_selectedPiece = new Dictionary<Piece.PieceCategory, Vector2Int>();

    /// <summary>Every piece of the table counts as available (the stand-in knows all recipes).</summary>
    public void UpdateAvailable(Player player)
    {
        m_availablePieces.Clear();
        foreach (GameObject go in m_pieces)
        {
            Piece p = go != null ? go.GetComponent<Piece>() : null;
            if (p == null) continue;
            Piece.PieceCategory cat = m_useCategories ? p.m_category : Piece.PieceCategory.Misc;
            if (!m_availablePieces.TryGetValue(cat, out var list)) m_availablePieces[cat] = list = new List<Piece>();
            list.Add(p);
        }
    }

    public List<Piece> GetPiecesInCategory(Piece.PieceCategory category) =>
        m_availablePieces.TryGetValue(category, out var list) ? list : new List<Piece>();

    public void SetCategory(Piece.PieceCategory category) => m_selectedCategory = category;

    public void SetSelected(Vector2Int p) => m_selectedPiece[m_selectedCategory] = p;

    public Vector2Int GetSelectedIndex() => m_selectedPiece.TryGetValue(m_selectedCategory, out var v) ? v : new Vector2Int(0, 0);

    public Piece GetSelectedPiece()
    {
        if (m_availablePieces.Count == 0) UpdateAvailable(null);
        List<Piece> list = GetPiecesInCategory(m_selectedCategory);
        Vector2Int i = GetSelectedIndex();
        int index = i.y * GridWidth + i.x;
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    public bool GetPieceIndex(Piece p, out Vector2Int index, out Piece.PieceCategory category)
    {
        if (m_availablePieces.Count == 0) UpdateAvailable(null);
        foreach (var kv in m_availablePieces)
        {
            int i = kv.Value.IndexOf(p);
            if (i < 0) i = kv.Value.FindIndex(x => x != null && p != null && x.name == ZNetView.GetPrefabName(p.gameObject));
            if (i < 0) continue;
            index = new Vector2Int(i % GridWidth, i / GridWidth);
            category = kv.Key;
            return true;
        }
        index = new Vector2Int(0, 0);
        category = Piece.PieceCategory.Misc;
        return false;
    }
}

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_rangeBuild = 20f;
    public bool m_craftRequireRoof = true;

    private void Awake()
    {
        ZNetView nview = GetComponent<ZNetView>();
        if (nview != null && nview.GetZDO() != null) s_allStations.Add(this);
    }

    private void OnDestroy() => s_allStations.Remove(this);

    /// <summary>A built station of that name whose build range reaches the point, or null.</summary>
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation s in s_allStations)
            if (s != null && s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild) return s;
        return null;
    }
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient }

    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public GameObject[] m_fragmentRoots;
    public float m_health = 100f;
    public MaterialType m_materialType = MaterialType.Wood;
    public bool m_supports = true;
    public bool m_noSupportWear;
    public bool m_noRoofWear;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
    }

    public float GetHealthPercentage() =>
        m_nview != null && m_nview.IsValid() ? Mathf.Clamp01(m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) / m_health) : 1f;

    /// <summary>Removes the piece as the hammer does: its recoverable cost drops beside it (unless blocked).</summary>
    public void Remove(bool blockDrop = false)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_destroyedEffect.Create(transform.position, transform.rotation, null);
        if (!blockDrop && m_piece != null)
        {
            foreach (Piece.Requirement req in m_piece.m_resources)
            {
                if (req?.m_resItem == null || !req.m_recover || req.m_amount <= 0) continue;
                GameObject drop = Instantiate(req.m_resItem.gameObject, transform.position + Vector3.up * 0.5f, Quaternion.identity);
                drop.GetComponent<ItemDrop>().m_itemData.m_stack = req.m_amount;
            }
        }
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}

/// <summary>Effects (sounds, particles) spawned at a point.</summary>
[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public bool m_attach;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        // The scale and variant arguments are ignored in this stub, so every enabled entry spawns
        // at its prefab's own size; in the game the variant chooses among the effect entries and
        // the scale is applied to what is spawned.
        var made = new List<GameObject>();
        foreach (EffectData e in m_effectPrefabs)
        {
            if (e == null || !e.m_enabled || e.m_prefab == null) continue;
            GameObject go = UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot);
            if (e.m_attach && baseParent != null) go.transform.SetParent(baseParent, true);
            made.Add(go);
        }
        return made.ToArray();
    }

    public bool HasEffects() => Array.Exists(m_effectPrefabs, e => e != null && e.m_enabled && e.m_prefab != null);
}
