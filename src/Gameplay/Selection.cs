using System.Collections.Generic;
using DoubleBeds.Core;
using HarmonyLib;
using UnityEngine;

namespace DoubleBeds.Gameplay
{
    /// <summary>
    /// The bundle colour for the next bed to be placed, kept per kind and picked with the pipette
    /// or the colour key.
    /// </summary>
    public static class Selection
    {
        public static event System.Action Changed;

        /// <summary>True while a placement is being committed.</summary>
        public static bool Placing { get; private set; }

        private static readonly Dictionary<string, int> ByKind = new Dictionary<string, int>();

        /// <summary>Colour of the kind selected in the build menu.</summary>
        public static int Color { get { return ColorFor(SelectedKind()); } }
        public static int ColorFor(BedKind kind)
        {
            if (kind == null) return Palette.Default;
            int value;
            return ByKind.TryGetValue(kind.Prefab, out value) ? value : kind.DefaultColor;
        }

        // Taken from the bed on the selected build entry, or else from its prefab name.
        private static BedKind SelectedKind()
        {
            Piece selected;
            if (!Active(out selected)) return null;
            DoubleBed bed = selected.GetComponent<DoubleBed>();
            return bed != null && bed.Kind != null ? bed.Kind : BedKind.ByPrefab(selected.name);
        }

        public static bool Active(out Piece selected)
        {
            selected = null;
            Player p = Player.m_localPlayer;
            if (p == null || !p.InPlaceMode() || p.IsDead() || p.m_buildPieces == null) return false;

            selected = p.m_buildPieces.GetSelectedPiece();
            return selected != null && selected.GetComponent<DoubleBed>() != null;
        }

        public static void SetColor(int id)
        {
            SetColorFor(SelectedKind(), id);
        }

        /// <summary>Sets the bundle colour of a kind, and repaints the placement ghost of that kind.</summary>
        public static void SetColorFor(BedKind kind, int id)
        {
            if (kind == null) return;
            // Palette.Get maps any id onto a valid palette entry, so the id stored per kind is
            // always a real colour.
            id = Palette.Get(id).Id;            // outside the range, or a stale id from an older world
            // Setting the same colour again does nothing, so the ghost is not repainted and
            // Changed does not fire.
            if (id == ColorFor(kind)) return;

            // Keyed by prefab name, so each kind keeps its own choice; the choice lives only in
            // memory.
            ByKind[kind.Prefab] = id;

            // The ghost painted its bundle before the colour changed and is not spawned again, so it is
            // repainted here.
            Player p = Player.m_localPlayer;
            DoubleBed ghost = p != null && p.m_placementGhost != null
                ? p.m_placementGhost.GetComponent<DoubleBed>() : null;
            if (ghost != null && ghost.Kind == kind) ghost.RefreshLook();
            if (Changed != null) Changed();
        }

        public static void Update()
        {
            Piece selected;
            if (!Active(out selected)) return;

            // Ignore the keys while a menu, the chat or a text input is open.
            if (Hud.IsPieceSelectionVisible() || Console.IsVisible()
                || (Chat.instance != null && Chat.instance.HasFocus())
                || Menu.IsVisible() || InventoryGui.IsVisible()
                || Minimap.IsOpen() || TextInput.IsVisible())
                return;

            // Holding Shift steps backwards through the palette.
            bool back = ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetKey(KeyCode.RightShift, true);
            if (ZInput.GetKeyDown(Cfg.KeyColor.Value, true))
                SetColor(Palette.Next(Color, back ? -1 : 1));

            if (ZInput.GetKeyDown(Cfg.KeyRecolor.Value, true)) Recolor(Player.m_localPlayer);
        }

        /// <summary>
        /// Repaints the aimed bed with the selected colour. Refused where a ward denies access.
        /// </summary>
        public static bool Recolor(Player player)
        {
            DoubleBed bed = Aimed(player);
            if (bed == null) return false;

            // Asking for the colour the bed already has is refused with a message rather than
            // sending a pointless RPC.
            if (bed.ColorId == Color)
            {
                player.Message(MessageHud.MessageType.Center, Lang.T("db_msg_samecolor"));
                return false;
            }
            // The access check runs locally, before the request goes out; the RPC handler itself
            // never looks at wards.
            if (!PrivateArea.CheckAccess(bed.transform.position, 0f, true, false))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
                return false;
            }

            bed.RequestColor(Color);
            player.Message(MessageHud.MessageType.TopLeft,
                Lang.T("db_msg_recolored", Lang.T("db_color_" + Palette.Get(Color).Key)));
            return true;
        }

        // The bed under the crosshair, within placing reach.
        public static DoubleBed Aimed(Player player)
        {
            if (player == null || GameCamera.instance == null) return null;

            Transform cam = GameCamera.instance.transform;
            RaycastHit hit;
            if (!Physics.Raycast(cam.position, cam.forward, out hit, 50f, player.m_removeRayMask)) return null;
            // Reach is measured from the eye to the hit point, against the player's placement
            // distance.
            if (Vector3.Distance(hit.point, player.m_eye.position) >= player.m_maxPlaceDistance) return null;
            return hit.collider.GetComponentInParent<DoubleBed>();
        }

        /// <summary>
        /// After the pipette picks up a built bed, its bundle colour is taken over too, so the
        /// ghost that follows is painted the same.
        /// </summary>
        [HarmonyPatch(typeof(Player), "CopyPiece")]
        private static class Pipette
        {
            private static void Postfix(Player __instance, bool __result)
            {
                // Only a successful pickup copies the colour. The bed is found again by raycast,
                // because the patch does not get the piece that was copied.
                if (!__result) return;
                try
                {
                    DoubleBed bed = Aimed(__instance);
                    if (bed != null) SetColor(bed.ColorId);
                }
                catch (System.Exception e) { DoubleBedsPlugin.Log.LogWarning("Pipette: " + e.Message); }
            }
        }

        // Marks the span of a placement, so the piece it creates can take the selected colour.
        [HarmonyPatch(typeof(Player), "PlacePiece")]
        private static class MarkPlacing
        {
            private static void Prefix() { Placing = true; }
            /// <summary>
            /// A finalizer clears the flag even if placing throws, so a later bed loaded from the
            /// world does not take the selected colour.
            /// </summary>
            private static void Finalizer() { Placing = false; }
        }
    }
}
