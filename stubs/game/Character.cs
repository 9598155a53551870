// Stand-in for the game's creatures (Character, Humanoid, ZSyncAnimation): the network view, body, collider,
// eye and head, the status effects, the look direction, attaching (virtual, done by Player), messages
// (shown for the local player only), the inventory and the equipped tool.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Transform m_eye;
    public Transform m_head;

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public Rigidbody m_body;
    [NonSerialized] public CapsuleCollider m_collider;
    [NonSerialized] public ZSyncAnimation m_zanim;
    [NonSerialized] protected SEMan m_seman;
    [NonSerialized] protected Vector3 m_lookDir = Vector3.forward;
    [NonSerialized] protected bool m_godMode;
    [NonSerialized] protected bool m_ghostMode;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_collider = GetComponent<CapsuleCollider>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_seman = new SEMan(this, m_nview);
        m_lookDir = transform.forward;
        s_characters.Add(this);
    }

    protected virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public SEMan GetSEMan() => m_seman;
    public virtual bool IsDead() => false;
    public virtual bool IsPlayer() => false;
    public string GetHoverName() => m_name;

    public Vector3 GetCenterPoint() => m_collider != null ? m_collider.bounds.center : transform.position + Vector3.up;
    public Vector3 GetEyePoint() => m_eye != null ? m_eye.position : transform.position + Vector3.up * 1.6f;

    /// <summary>Where the character looks (the host sets it for the player; the game camera follows the local player's).</summary>
    public void SetLookDir(Vector3 dir, float transitionTime = 0f)
    {
        if (dir.sqrMagnitude < 1e-8f) return;
        m_lookDir = dir.normalized;
        if (this == Player.m_localPlayer && GameCamera.instance != null) GameCamera.instance.Follow(Player.m_localPlayer);
    }

    public Vector3 GetLookDir() => m_lookDir;

    public void SetGodMode(bool godMode) => m_godMode = godMode;
    public bool InGodMode() => m_godMode;
    public void SetGhostMode(bool ghostmode) => m_ghostMode = ghostmode;
    public bool InGhostMode() => m_ghostMode;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }

    public virtual bool IsAttached() => false;
    public virtual void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip,
        string attachAnimation, Vector3 detachOffset, Transform cameraPos = null) { }
    public virtual void AttachStop() { }
}

public class Humanoid : Character
{
    [NonSerialized] protected Inventory m_inventory;
    [NonSerialized] protected ItemDrop.ItemData m_rightItem;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory();
    }

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    /// <summary>Takes the item in hand; a build tool opens its piece table.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // In this stub, triggerEquipEffects is ignored and every item goes into the single
        // right-hand slot, replacing what was there; the game places each item by its type across
        // several slots and can play equip effects.
        if (item == null) return false;
        if (m_rightItem != null) UnequipItem(m_rightItem, false);
        m_rightItem = item;
        item.m_equipped = true;
        if (item.m_shared.m_buildPieces != null) SetPlaceMode(item.m_shared.m_buildPieces);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || m_rightItem != item) return;
        item.m_equipped = false;
        m_rightItem = null;
        if (item.m_shared.m_buildPieces != null) SetPlaceMode(null);
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && m_rightItem == item;

    protected virtual void SetPlaceMode(PieceTable buildPieces) { }
}

/// <summary>The animator's synced parameters (the values only).</summary>
public class ZSyncAnimation : MonoBehaviour
{
    private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

    public void SetBool(string name, bool value) => m_bools[name] = value;
    public bool GetBool(string name) => m_bools.TryGetValue(name, out bool v) && v;
    /// <summary>
    /// This method does nothing in this stub, so no trigger is set or synced, unlike the game,
    /// where SetTrigger fires the animator trigger and shares it with the other clients.
    /// </summary>
    public void SetTrigger(string name) { }
}
