// Stand-in for the game's item database and items (ObjectDB, ItemDrop with ItemData/SharedData, Inventory):
// ObjectDB holds the item prefabs and status effects by name; an inventory is a plain list of items.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    private static ObjectDB m_instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public static ObjectDB instance => m_instance;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    public GameObject GetItemPrefab(string name)
    {
        foreach (GameObject item in m_items) if (item != null && item.name == name) return item;
        return null;
    }

    public GameObject GetItemPrefab(int hash)
    {
        foreach (GameObject item in m_items) if (item != null && item.name.GetStableHashCode() == hash) return item;
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects) if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(ZNetView.GetPrefabName(gameObject));
    }

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public bool m_equipped;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        /// <summary>A copy sharing the item's SharedData, as the game's.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public string m_description = "";
        public ItemType m_itemType = ItemType.Material;
        public int m_maxStackSize = 1;
        public float m_weight = 1f;
        public Sprite[] m_icons = new Sprite[0];
        public PieceTable m_buildPieces;
    }

    public enum ItemType { None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Tool = 19, Misc = 16 }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        // Every call appends a new entry, so this never fails for lack of room and never merges
        // into a stack that is already held, unlike the game's inventory, which lays items out on
        // a grid of fixed width and height and can refuse them.
        m_inventory.Add(item);
        return true;
    }

    /// <summary>Adds amount of the item of a prefab (one stack).</summary>
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0) return false;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_stack = amount;
        item.m_dropPrefab = prefab;
        return AddItem(item);
    }

    public int CountItems(string name)
    {
        int n = 0;
        foreach (var item in m_inventory) if (item.m_shared.m_name == name) n += item.m_stack;
        return n;
    }

    public void RemoveItem(string name, int amount)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            var item = m_inventory[i];
            if (item.m_shared.m_name != name) continue;
            int take = Math.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.RemoveAt(i);
        }
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
}
