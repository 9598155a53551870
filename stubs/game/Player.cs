// Stand-in for the game's Player: the local player and all players; its id and name in its ZDO; placement
// mode with the hammer's table, the selected piece and its ghost, placing and the pipette; what it looks at and
// using it; lying in a bed (attach and detach); sleep and the Rested comfort; cover and shelter; messages.
// Host-only entries (not in the game): PlacePieceAt, and SetLookDir (the game's) to aim.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxPlaceDistance = 5f;
    public float m_maxInteractDistance = 5f;
    public bool m_noPlacementCost;

    [NonSerialized] public int m_interactMask;
    [NonSerialized] public int m_removeRayMask;
    [NonSerialized] public int m_placeRayMask;
    [NonSerialized] public PieceTable m_buildPieces;
    [NonSerialized] public GameObject m_placementGhost;
    [NonSerialized] public bool m_sleeping;
    [NonSerialized] public float m_coverPercentage;
    [NonSerialized] public bool m_underRoof;
    [NonSerialized] public float m_updateCoverTimer;
    [NonSerialized] public bool m_sensed;

    [NonSerialized] private GameObject m_hovering;
    [NonSerialized] private float m_lastHoverInteractTime = -1f;
    [NonSerialized] private bool m_attached;
    [NonSerialized] private bool m_attachedToShip;
    [NonSerialized] private Transform m_attachPoint;
    [NonSerialized] private Vector3 m_detachOffset;
    [NonSerialized] private string m_attachAnimation = "";
    [NonSerialized] private readonly Dictionary<string, int> m_knownStations = new Dictionary<string, int>();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        m_interactMask = LayerMask.GetMask("item", "piece", "piece_nonsolid", "Default", "static_solid", "Default_small", "character", "character_net", "terrain", "vehicle");
        m_removeRayMask = LayerMask.GetMask("item", "piece", "piece_nonsolid", "Default", "static_solid", "Default_small", "terrain", "vehicle");
        m_placeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
        if (m_placementGhost != null) Destroy(m_placementGhost);
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        float dt = Time.deltaTime;
        m_seman.Update(dt);
        UpdateAttach();
        UpdateCover(dt);
        if (this == m_localPlayer) UpdatePlacementGhost();
    }

    public static List<Player> GetAllPlayers() => s_players;
    public override bool IsPlayer() => true;
    /// <summary>
    /// Always false in this stub, unlike the game, where it reports whether the player is in the
    /// middle of a teleport.
    /// </summary>
    public bool IsTeleporting() => false;
    public bool IsSensed() => m_sensed;

    public void SetLocalPlayer() => m_localPlayer = this;

    public void SetPlayerID(long playerID, string name)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.GetZDO().Set(ZDOVars.s_playerID, playerID);
        m_nview.GetZDO().Set(ZDOVars.s_playerName, name);
    }

    public long GetPlayerID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_playerID, 0L) : 0L;
    public string GetPlayerName() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_playerName, "...") : "";

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public void AddKnownStation(CraftingStation station)
    {
        if (station == null) return;
        m_knownStations.TryGetValue(station.m_name, out int level);
        m_knownStations[station.m_name] = Math.Max(level, 1);
    }

    public bool KnowStationLevel(string name, int level) => m_knownStations.TryGetValue(name, out int l) && l >= level;

    // ------------------------------------------------------------------ placement

    public bool InPlaceMode() => m_buildPieces != null;

    protected override void SetPlaceMode(PieceTable buildPieces)
    {
        m_buildPieces = buildPieces;
        UpdateAvailablePiecesList();
    }

    public void UpdateAvailablePiecesList()
    {
        if (m_buildPieces != null) m_buildPieces.UpdateAvailable(this);
        SetupPlacementGhost();
    }

    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;

    public void SetBuildCategory(Piece.PieceCategory category)
    {
        if (m_buildPieces == null) return;
        m_buildPieces.SetCategory(category);
        SetupPlacementGhost();
    }

    public void SetSelectedPiece(Vector2Int p)
    {
        if (m_buildPieces == null) return;
        m_buildPieces.SetSelected(p);
        SetupPlacementGhost();
    }

    /// <summary>Selects a piece of the table (its category, then its slot).</summary>
    public bool SetSelectedPiece(Piece p)
    {
        if (m_buildPieces == null || !m_buildPieces.GetPieceIndex(p, out Vector2Int index, out Piece.PieceCategory category)) return false;
        m_buildPieces.SetCategory(category);
        SetSelectedPiece(index);
        return true;
    }

    private void SetupPlacementGhost()
    {
        if (m_placementGhost != null) { Destroy(m_placementGhost); m_placementGhost = null; }
        Piece selected = GetSelectedPiece();
        if (selected == null) return;
        Vector3 at = transform.position + transform.forward * 2f;
        ZNetView.m_forceDisableInit = true;
        try { m_placementGhost = Instantiate(selected.gameObject, at, transform.rotation); }
        finally { ZNetView.m_forceDisableInit = false; }
        m_placementGhost.name = selected.gameObject.name;
        // The ghost must not block rays nor count as an area.
        foreach (Collider c in m_placementGhost.GetComponentsInChildren<Collider>(true)) c.enabled = false;
    }

    private void UpdatePlacementGhost()
    {
        if (m_placementGhost == null || m_eye == null) return;
        if (Physics.Raycast(m_eye.position, m_lookDir, out RaycastHit hit, 50f, m_placeRayMask, QueryTriggerInteraction.Ignore)
            && hit.distance < m_maxPlaceDistance)
            m_placementGhost.transform.position = hit.point;
    }

    /// <summary>Host entry (not in the game): puts the ghost at the point and places the selected piece there.</summary>
    public bool PlacePieceAt(Vector3 pos, Quaternion rot)
    {
        Piece piece = GetSelectedPiece();
        if (piece == null) return false;
        if (m_placementGhost != null) m_placementGhost.transform.SetPositionAndRotation(pos, rot);
        return PlacePiece(piece, pos, rot, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        if (piece == null) return false;
        if (!m_noPlacementCost)
        {
            if (piece.m_craftingStation != null && CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, pos) == null)
            {
                Message(MessageHud.MessageType.Center, "$msg_missingstation");
                return false;
            }
            if (!HaveRequirements(piece))
            {
                Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
                return false;
            }
        }
        if (!PrivateArea.CheckAccess(pos))
        {
            Message(MessageHud.MessageType.Center, "$msg_privatezone");
            return false;
        }
        GameObject placed = Instantiate(piece.gameObject, pos, rot);
        Piece placedPiece = placed.GetComponent<Piece>();
        if (placedPiece != null) placedPiece.SetCreator(GetPlayerID());
        if (!m_noPlacementCost) ConsumeResources(piece.m_resources);
        piece.m_placeEffect.Create(pos, rot, placed.transform);
        return true;
    }

    public bool HaveRequirements(Piece piece)
    {
        foreach (Piece.Requirement req in piece.m_resources)
            if (req?.m_resItem != null && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.m_amount) return false;
        return true;
    }

    private void ConsumeResources(Piece.Requirement[] requirements)
    {
        foreach (Piece.Requirement req in requirements)
            if (req?.m_resItem != null) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.m_amount);
    }

    /// <summary>The pipette: selects the kind of the piece looked at, if the table has it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CopyPiece()
    {
        if (m_buildPieces == null || m_eye == null) return false;
        if (!Physics.Raycast(m_eye.position, m_lookDir, out RaycastHit hit, 50f, m_removeRayMask, QueryTriggerInteraction.Ignore)) return false;
        if (Vector3.Distance(hit.point, m_eye.position) >= m_maxPlaceDistance) return false;
        Piece piece = hit.collider.GetComponentInParent<Piece>();
        return piece != null && SetSelectedPiece(piece);
    }

    // ------------------------------------------------------------------ looking and using

    /// <summary>What the player looks at within reach: the first collider on the interact mask along the look direction.</summary>
    public GameObject GetHoverObject()
    {
        UpdateHover();
        return m_hovering;
    }

    private void UpdateHover()
    {
        m_hovering = null;
        if (m_eye == null) return;
        RaycastHit[] hits = Physics.RaycastAll(m_eye.position, m_lookDir, 50f, m_interactMask, QueryTriggerInteraction.Ignore);
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (RaycastHit h in hits)
        {
            if (h.collider == null || h.collider.GetComponentInParent<Player>() == this) continue;
            if (Vector3.Distance(m_eye.position, h.point) < m_maxInteractDistance) m_hovering = h.collider.gameObject;
            break;
        }
    }

    /// <summary>Uses the object (the game's interact key, with alt for the alternative use); true when it reacted.</summary>
    public bool Interact(GameObject go, bool hold, bool alt)
    {
        if (go == null || IsDead()) return false;
        if (hold && Time.time - m_lastHoverInteractTime < 0.2f) return false;
        Interactable interactable = go.GetComponentInParent<Interactable>();
        if (interactable == null) return false;
        m_lastHoverInteractTime = Time.time;
        return interactable.Interact(this, hold, alt);
    }

    // ------------------------------------------------------------------ attach, bed and sleep

    public override bool IsAttached() => m_attached;
    public bool IsAttachedToShip() => m_attached && m_attachedToShip;
    public Transform GetAttachPoint() => m_attachPoint;
    public bool InBed() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_inBed);

    public override void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip,
        string attachAnimation, Vector3 detachOffset, Transform cameraPos = null)
    {
        if (m_attached || attachPoint == null) return;
        m_attached = true;
        m_attachedToShip = onShip;
        m_attachPoint = attachPoint;
        m_detachOffset = detachOffset;
        m_attachAnimation = attachAnimation ?? "";
        if (m_zanim != null && m_attachAnimation.Length > 0) m_zanim.SetBool(m_attachAnimation, true);
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_inBed, isBed);
        if (m_body != null) { m_body.useGravity = false; m_body.linearVelocity = Vector3.zero; }
        UpdateAttach();
    }

    private void UpdateAttach()
    {
        if (!m_attached) return;
        if (m_attachPoint == null) { AttachStop(); return; }
        transform.SetPositionAndRotation(m_attachPoint.position, m_attachPoint.rotation);
        if (m_body != null) { m_body.position = m_attachPoint.position; m_body.linearVelocity = Vector3.zero; }
    }

    /// <summary>Gets up (not while asleep), at the attach point's detach offset.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void AttachStop()
    {
        if (m_sleeping || !m_attached) return;
        if (m_attachPoint != null) transform.position = m_attachPoint.TransformPoint(m_detachOffset);
        if (m_body != null) m_body.useGravity = true;
        m_attached = false;
        m_attachPoint = null;
        if (m_zanim != null && m_attachAnimation.Length > 0) m_zanim.SetBool(m_attachAnimation, false);
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_inBed, false);
    }

    /// <summary>Falls asleep or wakes up; waking gives Rested for the comfort at that moment.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSleeping(bool sleep)
    {
        if (m_sleeping == sleep) return;
        if (m_nview == null || !m_nview.IsOwner()) return;
        if (!sleep)
        {
            Message(MessageHud.MessageType.Center, "$msg_goodmorning");
            m_seman.AddStatusEffect(SEMan.s_statusEffectRested, true);
        }
        m_sleeping = sleep;
        m_nview.GetZDO().Set(ZDOVars.s_wakeup, !sleep);
    }

    /// <summary>1, +1 in shelter, and in shelter the best comfort piece of each group within 10 m.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetComfortLevel()
    {
        if (m_nview == null) return 0;
        return SE_Rested.CalculateComfortLevel(InShelter(), transform.position);
    }

    public bool InShelter() => m_coverPercentage >= 0.8f && m_underRoof;

    /// <summary>Once a second: the cover and roof at the body's centre.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCover(float dt)
    {
        m_updateCoverTimer += dt;
        if (m_updateCoverTimer <= 1f) return;
        m_updateCoverTimer = 0f;
        Cover.GetCoverForPoint(GetCenterPoint(), out m_coverPercentage, out m_underRoof, 0.5f);
    }
}
