using System.Collections.Generic;
using DoubleBeds.Audio;
using DoubleBeds.Core;
using DoubleBeds.Visual;
using UnityEngine;

namespace DoubleBeds.Gameplay
{
    /// <summary>
    /// A bed with two owners. The first side's owner lives in the vanilla ZDO keys, the second in
    /// its own; the side nearer the aimed point is the one acted on, and each press of
    /// <see cref="Interact"/> steps through claim → set spawn → sleep for that side.
    /// </summary>
    public class DoubleBed : MonoBehaviour
    {
        public string KindPrefab;
        public BedKind Kind { get; private set; }

        /// <summary>Colour of the bundle over the sheets: the current selection while placing,
        /// the stored one once built.</summary>
        public int ColorId
        {
            // On the ghost the colour follows the placement selection, so changing the selection
            // repaints it; a built bed without a ZDO reads the palette's default, and one whose ZDO
            // has no colour reads its kind's default.
            get { return IsGhost ? Selection.ColorFor(Kind)
                      : (_nview != null && _nview.GetZDO() != null)
                          ? _nview.GetZDO().GetInt(Keys.Color, Kind?.DefaultColor ?? Palette.Default) : Palette.Default; }
        }

        /// <summary>
        /// Index 0 is the first side and 1 the second; LiePoint clamps any other index into this
        /// range.
        /// </summary>
        private readonly Transform[] _lie = new Transform[Sides.Count];
        private ZNetView _nview;
        private Bed _bed;
        private Transform _probe;
        private GameObject _heat;
        private Mover[] _movers = new Mover[0];
        private BedLook _look;
        private int _shownColor = -1;
        /// <summary>
        /// Eased position of the curtains, from 0 to 1, while _closedTarget is the state they are
        /// heading for.
        /// </summary>
        private float _closed;
        private bool _closedTarget;
        /// <summary>
        /// Time of the next occupancy check, so the player scan runs about four times a second
        /// rather than every frame.
        /// </summary>
        private float _nextOccupancy;

        // Key hints in the style of the game's other prompts.
        private const string Use = "[<color=yellow><b>$KEY_Use</b></color>]";
        private const string AltUse = "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>]";

        /// <summary>True on the translucent ghost that shows where the piece will go, false once built.</summary>
        public bool IsGhost { get { return _nview == null || _nview.GetZDO() == null; } }

        /// <summary>World transform of one owner's resting point.</summary>
        public Transform LiePoint(int side) { return _lie[Mathf.Clamp(side, 0, 1)]; }

        /// <summary>How far the curtains are drawn: 0 when open, 1 when shut.</summary>
        public float Closedness { get { return _closed; } }

        // ---------------------------------------------------------------- setup

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _bed = GetComponent<Bed>();
            Kind = BedKind.ByPrefab(KindPrefab);

            // Children named "lie_0" and "lie_1" may sit anywhere under the bed, hence the
            // recursive search; if one is missing, LiePoint returns null for that side.
            for (int side = 0; side < Sides.Count; side++) _lie[side] = FindDeep(transform, "lie_" + side);
            _probe = FindDeep(transform, "shelter_probe");
            Transform heat = FindDeep(transform, "heat");
            _heat = heat ? heat.gameObject : null;
            _movers = GetComponentsInChildren<Mover>(true);
            _look = GetComponentInChildren<BedLook>(true);

            // On the ghost the ZDO is absent, so it registers no RPCs and keeps following the
            // placement selection.
            if (_nview != null && _nview.GetZDO() != null)
            {
                // Registered on every client, since the caller looks the method up locally as well.
                _nview.Register<int, long, string>("DB_Claim", RPC_Claim);
                _nview.Register<int, long>("DB_Release", RPC_Release);
                _nview.Register<int>("DB_Color", RPC_Color);

                // A piece being placed takes the colour selected while placing; one loaded from the
                // world already carries its own.
                if (Selection.Placing && _nview.IsOwner() && !HasStoredColor())
                    _nview.GetZDO().Set(Keys.Color, Selection.ColorFor(Kind), persistent: false);
            }

            Instances.Add(this);
        }

        /// <summary>Paints the bundle for the current colour. Called again if the colour is changed.</summary>
        public void RefreshLook()
        {
            _shownColor = ColorId;
            if (_look != null) _look.ApplyColor(_shownColor);
        }

        /// <summary>True once a colour has been stored on the piece.</summary>
        private bool HasStoredColor()
        {
            // A missing key reads as -1, which no palette id can be, so only a colour actually
            // written counts as stored.
            return _nview.GetZDO().GetInt(Keys.Color, -1) >= 0;
        }

        private void OnDestroy()
        {
            // Without this the static list would keep destroyed beds, and All would hand them out.
            Instances.Remove(this);
        }

        private void OnEnable()
        {
            RefreshLook();
        }

        private void Update()
        {
            // Colour changes arrive through the ZDO, so they are picked up by polling.
            int color = ColorId;
            if (color != _shownColor)
            {
                _shownColor = color;
                if (_look != null) _look.ApplyColor(color);
            }

            if (Time.time >= _nextOccupancy)
            {
                _nextOccupancy = Time.time + 0.25f;
                // The ghost never closes. Either side being occupied closes the whole bed, so the
                // curtains open only when both sides are empty.
                bool closed = !IsGhost && (Occupied(0) != null || Occupied(1) != null);
                if (closed != _closedTarget)
                {
                    _closedTarget = closed;
                    // Only beds with moving curtains make a sound.
                    if (_movers.Length > 0) BedSounds.Play(Kind, closed, transform.position);
                }

                // The ember glow follows its setting.
                if (_heat != null && _heat.activeSelf != Cfg.EmberHeat.Value) _heat.SetActive(Cfg.EmberHeat.Value);
            }

            // Eased both ways.
            float target = _closedTarget ? 1f : 0f;
            if (!Mathf.Approximately(_closed, target))
            {
                // Moves at 1/1.4 per second, so a full open or close takes about 1.4 seconds
                // whatever the frame rate.
                _closed = Mathf.MoveTowards(_closed, target, Time.deltaTime / Tuning.MoverSeconds);
                // The curtains follow the eased value, so they start and stop gently while _closed
                // itself changes linearly.
                if (_movers.Length > 0) SetMovers(Mathf.SmoothStep(0f, 1f, _closed));
            }
        }

        private void SetMovers(float t)
        {
            foreach (Mover m in _movers)
                if (m != null) m.Set(t);
        }

        // ------------------------------------------------------------ ownership

        public long Owner(int side)
        {
            ZDO zdo = _nview != null ? _nview.GetZDO() : null;
            if (zdo == null) return 0L;
            // The first side uses the vanilla owner key, so the game's own bed code still sees
            // that owner; any side other than 1 reads as the first.
            return side == 1 ? zdo.GetLong(Keys.Owner2, 0L) : zdo.GetLong(ZDOVars.s_owner, 0L);
        }

        /// <summary>Other players' names are filtered for the viewer; the own name is shown as stored.</summary>
        public string OwnerName(int side)
        {
            ZDO zdo = _nview != null ? _nview.GetZDO() : null;
            if (zdo == null) return "";
            string raw = side == 1 ? zdo.GetString(Keys.OwnerName2, "") : zdo.GetString(ZDOVars.s_ownerName, "");

            long who = Owner(side);
            // A free side has owner 0, so its empty name also passes through the filter whenever
            // the local id is non-zero.
            return who != LocalId ? CensorShittyWords.FilterUGC(raw, UGCType.Text, who) : raw;
        }

        private static long LocalId
        {
            get
            {
                return Game.instance != null && Game.instance.GetPlayerProfile() != null
                    ? Game.instance.GetPlayerProfile().GetPlayerID() : 0L;
            }
        }

        /// <summary>Which side belongs to the local player, or −1.</summary>
        public int MySide()
        {
            long id = LocalId;
            // An id of 0 means no profile; checking it first stops it matching the 0 of a free
            // side.
            if (id == 0L) return -1;
            if (Owner(0) == id) return 0;
            if (Owner(1) == id) return 1;
            return -1;
        }

        private void RPC_Claim(long sender, int side, long uid, string name)
        {
            // Only the ZDO holder writes, so two claims racing for the same side settle on
            // whichever reaches the holder first.
            if (!_nview.IsOwner() || side < 0 || side >= Sides.Count) return;
            ZDO zdo = _nview.GetZDO();
            // A side already taken stays taken, and one player cannot hold both sides of the same
            // bed.
            if (Owner(side) != 0L || Owner(1 - side) == uid) return; // taken, or already theirs
            zdo.Set(side == 1 ? Keys.Owner2 : ZDOVars.s_owner, uid);
            zdo.Set(side == 1 ? Keys.OwnerName2 : ZDOVars.s_ownerName, name);
        }

        private void RPC_Release(long sender, int side, long uid)
        {
            // A release only clears a side when the uid sent matches its owner, so nobody can free
            // someone else's side.
            if (!_nview.IsOwner() || side < 0 || side >= Sides.Count || Owner(side) != uid) return;
            ZDO zdo = _nview.GetZDO();
            zdo.Set(side == 1 ? Keys.Owner2 : ZDOVars.s_owner, 0L);
            zdo.Set(side == 1 ? Keys.OwnerName2 : ZDOVars.s_ownerName, "");
        }

        private void RPC_Color(long sender, int color)
        {
            // Whoever holds the ZDO writes it; the id is clamped to the palette.
            if (_nview.IsOwner()) _nview.GetZDO().Set(Keys.Color, Palette.Get(color).Id, persistent: false);
        }

        /// <summary>Asks whoever holds this piece to change its bundle. No-op on the unbuilt ghost.</summary>
        public void RequestColor(int color)
        {
            if (_nview != null && _nview.IsValid()) _nview.InvokeRPC("DB_Color", color);
        }

        // ------------------------------------------------------------- spawning

        public Vector3 SpawnPoint(int side) { return LiePoint(side).position; }

        /// <summary>Where the local player would stand if the world spawned them at this bed.</summary>
        public Vector3 SpawnPointForLocal()
        {
            int side = MySide();
            // A player with no side is answered with the first side's point.
            return SpawnPoint(side >= 0 ? side : 0);
        }

        /// <summary>True when the local player's spawn point is this bed's stored one for the local side.</summary>
        public bool IsCurrent()
        {
            int side = MySide();
            if (side < 0 || Game.instance == null) return false;
            PlayerProfile profile = Game.instance.GetPlayerProfile();
            // Within 1 unit counts as the same point, so small float drift in the stored position
            // still matches.
            return profile.HaveCustomSpawnPoint()
                && Vector3.Distance(SpawnPoint(side), profile.GetCustomSpawnPoint()) < 1f;
        }

        // ---------------------------------------------------------- interaction

        /// <summary>Who lies in this side: a sleeper set by another mod, else the first player in bed
        /// near its lie point; null for none.</summary>
        public Character Occupied(int side)
        {
            // A sleeper set by another mod (a thrall, say) holds the side until cleared or destroyed.
            Character sleeper = _sleeper[Mathf.Clamp(side, 0, 1)];
            if (sleeper != null) return sleeper;
            Transform point = LiePoint(side);
            if (point == null) return null;
            foreach (Player p in Player.GetAllPlayers())
            {
                if (p == null || !p.InBed()) continue;
                // Anyone in bed within 0.45 of the lie point counts, whichever bed they are
                // attached to.
                if (Vector3.Distance(p.transform.position, point.position) < Tuning.OccupiedRadius) return p;
            }
            return null;
        }

        internal void SetSleeper(int side, Character c) { _sleeper[Mathf.Clamp(side, 0, 1)] = c; }
        private readonly Character[] _sleeper = new Character[Sides.Count];

        /// <summary>A player's name, another character's in the selected language, "" for none.</summary>
        public static string NameOf(Character c)
        {
            if (c == null) return "";
            Player p = c as Player;
            return p != null ? p.GetPlayerName() : Lang.L(c.m_name);
        }

        /// <summary>
        /// The double bed whose lie the player is attached to, and which of its sides that is.
        /// The search goes up the hierarchy from the attach point rather than down from the bed.
        /// </summary>
        public static DoubleBed AttachedTo(Player p, out int side)
        {
            side = -1;
            if (p == null || !p.IsAttached()) return null;
            Transform point = p.GetAttachPoint();
            if (point == null) return null;

            // Searching upward finds the bed that owns the attach point; the loop then confirms it
            // is one of the two lie transforms, not some other child.
            DoubleBed bed = point.GetComponentInParent<DoubleBed>();
            if (bed == null) return null;
            for (int i = 0; i < Sides.Count; i++)
                if (bed._lie[i] == point) side = i;
            return side < 0 ? null : bed;
        }

        /// <summary>
        /// Which side the player is aiming at. The ray runs on the interact mask, which also carries
        /// other pieces and the ground, so anything outside the bed is skipped by hand.
        /// </summary>
        public int AimedSide(Player p)
        {
            Vector3 fallback = p != null ? p.transform.position : transform.position;
            Vector3 aimed = fallback;

            if (GameCamera.instance != null && p != null)
            {
                Transform cam = GameCamera.instance.transform;
                // Only hits on this bed count, and of those the nearest wins; with none, the
                // player's own position decides.
                RaycastHit[] hits = Physics.RaycastAll(cam.position, cam.forward, 50f, p.m_interactMask);
                float best = float.MaxValue;
                foreach (RaycastHit h in hits)
                {
                    if (h.distance >= best || h.collider == null) continue;
                    if (h.collider.GetComponentInParent<DoubleBed>() != this) continue;
                    best = h.distance;
                    aimed = h.point;
                }
            }

            Vector3 local = transform.InverseTransformPoint(aimed);
            // Stacked beds split at the height halfway between the two lies, side-by-side ones at
            // local height 0.
            float split = Kind != null && Kind.Stacked
                ? (transform.InverseTransformPoint(LiePoint(0).position).y
                   + transform.InverseTransformPoint(LiePoint(1).position).y) * 0.5f : 0f;
            return Sides.Aimed(Kind != null && Kind.Stacked, local.x, local.y, split);
        }

        public string HoverName()
        {
            if (Kind == null) return Lang.L("$piece_bed");
            return Lang.T(Kind.Token);
        }

        public string HoverText()
        {
            Player p = Player.m_localPlayer;
            long me = LocalId;
            long first = Owner(0);
            long second = Owner(1);
            // Sides.Pick chooses between the aimed side and the sides already owned, so the prompt
            // and Interact act on the same side.
            int side = Sides.Pick(me, first, second, AimedSide(p));
            bool current = IsCurrent();

            string text = HoverName();
            text = text + "\n" + SideLabel(0) + ": " + Who(0) + "   " + SideLabel(1) + ": " + Who(1);
            switch (Sides.ActionOn(side, me, first, second, current))
            {
                case SideAction.Claim:
                    text = text + "\n" + Use + " " + Lang.T("db_claim", SideLabel(side));
                    break;
                case SideAction.SetSpawn:
                    text += "\n" + Use + " $piece_bed_setspawn";
                    break;
                case SideAction.Sleep:
                    text += "\n" + Use + " $piece_bed_sleep";
                    break;
                default:
                    text = text + "\n" + Lang.T("db_full");
                    break;
            }
            if (MySide() >= 0) text = text + "\n" + AltUse + " " + Lang.T("db_release");
            return Localization.instance.Localize(text);
        }

        private string Who(int side)
        {
            long who = Owner(side);
            if (who == 0L) return Lang.T("db_free");
            string name = OwnerName(side);
            return who == LocalId ? "<color=orange>" + name + "</color>" : name;
        }

        public string SideLabel(int side)
        {
            if (Kind != null && Kind.Stacked)
                return Lang.T(side == 1 ? "db_side_upper" : "db_side_lower");
            return Lang.T(side == 1 ? "db_side_right" : "db_side_left");
        }

        public bool Interact(Humanoid human, bool repeat, bool alt)
        {
            // Holding the key repeats the call, and ignoring repeats keeps one press from
            // claiming, setting the spawn and sleeping all at once.
            if (repeat || IsGhost) return false;
            Player p = human as Player;
            if (p == null || p != Player.m_localPlayer || Game.instance == null) return false;

            PlayerProfile profile = Game.instance.GetPlayerProfile();
            long id = profile.GetPlayerID();

            if (alt)
            {
                int mine = MySide();
                if (mine < 0) return false;
                // A spawn point set at this bed is cleared before the side is given up, so the
                // player does not respawn at a side they no longer own.
                if (IsCurrent()) profile.ClearCustomSpawnPoint();
                _nview.InvokeRPC("DB_Release", mine, id);
                p.Message(MessageHud.MessageType.Center, Lang.T("db_msg_released", SideLabel(mine)));
                return true;
            }

            long first = Owner(0);
            long second = Owner(1);
            int side = Sides.Pick(id, first, second, AimedSide(p));
            switch (Sides.ActionOn(side, id, first, second, IsCurrent()))
            {
                case SideAction.Claim:
                    if (!ExposureOk(p, side)) return false;
                    _nview.InvokeRPC("DB_Claim", side, id, profile.GetName());
                    // The spawn is set locally straight away, before the claim RPC reaches the ZDO
                    // holder; if the claim is refused there, the spawn point still stays set.
                    profile.SetCustomSpawnPoint(SpawnPoint(side));
                    p.Message(MessageHud.MessageType.Center, "$msg_spawnpointset");
                    return true;

                case SideAction.SetSpawn:
                    if (!ExposureOk(p, side)) return false;
                    profile.SetCustomSpawnPoint(SpawnPoint(side));
                    p.Message(MessageHud.MessageType.Center, "$msg_spawnpointset");
                    return true;

                case SideAction.Sleep:
                    if (!EnvMan.CanSleep())
                    {
                        p.Message(MessageHud.MessageType.Center, "$msg_cantsleep");
                        return false;
                    }
                    if (Occupied(side) != null) return false;
                    // The order follows the vanilla bed: enemies, exposure, fire, wet. Each check
                    // shows its own message on failure.
                    if (!_bed.CheckEnemies(p) || !ExposureOk(p, side) || !_bed.CheckFire(p) || !_bed.CheckWet(p))
                        return false;
                    p.AttachStart(LiePoint(side), gameObject, true, true, false, "attach_bed", DetachOffset(side), null);
                    // Returns false even after lying down, as the sleep branch does elsewhere.
                    return false;

                default:
                    p.Message(MessageHud.MessageType.Center, Lang.T("db_full"));
                    return false;
            }
        }

        // ------------------------------------------------------------- shelter

        /// <summary>Tells the player why the side cannot be used, the way the vanilla bed does.</summary>
        public bool ExposureOk(Player p, int side)
        {
            float cover;
            bool roof;
            Exposure(side, out cover, out roof);
            if (!roof)
            {
                p.Message(MessageHud.MessageType.Center, "$msg_bedneedroof");
                return false;
            }
            // Needs at least 80% cover as well as a roof, the same limits Exposure uses to decide
            // whether the bed's own shelter is worth measuring.
            if (cover < 0.8f)
            {
                p.Message(MessageHud.MessageType.Center, "$msg_bedtooexposed");
                return false;
            }
            return true;
        }

        /// <summary>Cover at the side's lie; a bed that shelters itself may add its own, measured shut.</summary>
        public void Exposure(int side, out float cover, out bool roof)
        {
            Cover.GetCoverForPoint(SpawnPoint(side), out cover, out roof, 0.5f);
            // The environment alone is enough, so the curtains are left as they are.
            if (cover >= 0.8f && roof) return;
            if (Kind == null || !Kind.Shelter || !Cfg.OwnShelter.Value || _probe == null) return;

            // Close the curtains for the measurement, then put them back where they were.
            float was = _closed;
            // The curtains are shut and transforms synced so the cover raycasts see the closed
            // curtain colliders this frame; the second sync puts them back before anything else
            // queries physics.
            SetMovers(1f);
            Physics.SyncTransforms();
            float ownCover;
            bool ownRoof;
            Cover.GetCoverForPoint(_probe.position, out ownCover, out ownRoof, 0.5f);
            SetMovers(Mathf.SmoothStep(0f, 1f, was));
            Physics.SyncTransforms();

            // The bed's own shelter can only add to the cover measured at the lie, never take it
            // away.
            if (ownCover > cover) cover = ownCover;
            roof |= ownRoof;
        }

        /// <summary>The sheltering bed the player lies in, once its curtains are fully shut.</summary>
        public static DoubleBed ShelterBedOf(Player p)
        {
            int side;
            DoubleBed bed = AttachedTo(p, out side);
            if (bed == null || bed.Kind == null || !bed.Kind.Shelter || !Cfg.OwnShelter.Value
                || !bed._closedTarget || !(bed._closed > 0.99f) || bed._probe == null)
                return null;
            return bed;
        }

        // ------------------------------------------------------------- getting up

        /// <summary>
        /// Where the player stands up, relative to the lie: beside the bed on a floor near its own
        /// height, with room to stand and a clear way out. Falls back to just above the lie.
        /// </summary>
        private Vector3 DetachOffset(int side)
        {
            Vector3 lie = transform.InverseTransformPoint(LiePoint(side).position);
            float half = Kind != null ? BedLook.HalfWidth(Kind) : 1.1f;
            // The sheltering Box kind tries only the left (-1) side. Other kinds try their own
            // side first, then the far side, and stacked beds try left and then right.
            float[] directions = Kind != null && Kind.Shelter && Kind == BedKind.Box
                ? new float[] { -1f }
                : new float[] { side == 1 ? 1f : -1f, side == 1 ? -1f : 1f };
            if (Kind != null && Kind.Stacked) directions = new float[] { -1f, 1f };

            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
            foreach (float direction in directions)
            {
                // Candidate point: 0.55 beyond the bed's half width, 1 unit up, level with the lie
                // along the bed. With the fallback half width of 1.1 that is 1.65 out from the
                // centre.
                Vector3 probe = transform.TransformPoint(new Vector3(direction * (half + 0.55f), 1f, lie.z));
                float baseY = transform.position.y;
                float floor;
                // Looks down 1.7 from the probe; the floor found must be within 0.6 of the bed's
                // base height, so a lower terrace or the top of a wall is not used.
                if (!FloorBelow(probe, 1.7f, mask, out floor) || Mathf.Abs(floor - baseY) > 0.6f)
                {
                    LastDetach = "no floor at " + probe;
                    continue;
                }

                Vector3 stand = new Vector3(probe.x, floor + 0.05f, probe.z);
                // The capsule from 0.45 to 1.55 above the floor, radius 0.3, must be free for a
                // standing body, and the straight path from the lie to chest height must be open
                // too.
                Collider blocker = Blocked(stand + Vector3.up * 0.45f, stand + Vector3.up * 1.55f, 0.3f, mask)
                    ?? PathBlocked(LiePoint(side).position + Vector3.up * 0.3f, stand + Vector3.up * 1f, mask);
                if (blocker == null)
                {
                    LastDetach = "beside at " + stand;
                    // The result is relative to the lie transform, as AttachStart expects.
                    return LiePoint(side).InverseTransformPoint(stand);
                }
                LastDetach = "blocked by " + blocker.name + " (" + LayerMask.LayerToName(blocker.gameObject.layer) + ")";
            }
            // If no candidate works, the player stands up 0.5 above the lie.
            return new Vector3(0f, 0.5f, 0f);
        }

        private bool FloorBelow(Vector3 from, float depth, int mask, out float y)
        {
            y = 0f;
            float best = float.MaxValue;
            foreach (RaycastHit h in Physics.RaycastAll(from, Vector3.down, depth, mask, QueryTriggerInteraction.Ignore))
            {
                // Hits on this bed's own colliders are skipped, so its frame or mattress is not
                // taken for floor.
                if (h.distance < best && h.collider.GetComponentInParent<DoubleBed>() != this)
                {
                    best = h.distance;
                    y = h.point.y;
                }
            }
            return best < float.MaxValue;
        }

        private Collider Blocked(Vector3 a, Vector3 b, float r, int mask)
        {
            foreach (Collider c in Physics.OverlapCapsule(a, b, r, mask, QueryTriggerInteraction.Ignore))
                if (c.GetComponentInParent<DoubleBed>() != this) return c;
            return null;
        }

        private Collider PathBlocked(Vector3 from, Vector3 to, int mask)
        {
            Vector3 way = to - from;
            foreach (RaycastHit h in Physics.RaycastAll(from, way.normalized, way.magnitude, mask, QueryTriggerInteraction.Ignore))
                if (h.collider.GetComponentInParent<DoubleBed>() != this) return h.collider;
            return null;
        }

        internal static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                Transform f = FindDeep(c, name);
                if (f != null) return f;
            }
            return null;
        }

        // Narrow surface for the harmony patches.
        internal Bed VanillaBed { get { return _bed; } }
        internal ZNetView NView { get { return _nview; } }
        internal Transform Probe { get { return _probe; } }
        internal Mover[] Movers { get { return _movers; } }

        /// <summary>All two-sided beds in the world.</summary>
        public static IReadOnlyList<DoubleBed> All { get { return Instances; } }
        private static readonly List<DoubleBed> Instances = new List<DoubleBed>();

        /// <summary>How the last stand-up point was chosen, or why a candidate was refused.</summary>
        public static string LastDetach { get; private set; } = "";
    }

    /// <summary>ZDO keys used by the double bed.</summary>
    public static class Keys
    {
        public static readonly int Owner2 = "db_owner2".GetStableHashCode();
        public static readonly int OwnerName2 = "db_ownername2".GetStableHashCode();

        /// <summary>Which wool bundle overlays the sheets. Stored per piece rather than per kind.</summary>
        public static readonly int Color = "db_color".GetStableHashCode();
    }
}
