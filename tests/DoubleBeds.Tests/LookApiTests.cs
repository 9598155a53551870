/*
 * Checks how double beds look and how their colour and public API behave, each test on a freshly
 * started host. The tests cover the registered prefabs and models, the colour key with its
 * shift-reverse, recolouring an aimed bed, the pipette, and ward refusal. They also cover the
 * palette HUD and its hiding rules, the API's bed, side, owner and sleeper queries, and palette id
 * wrapping and clamping. The Select, Press and Look helpers each advance engine frames after their
 * input, so the mod's per-frame code has run before anything is asserted. Messages and played
 * sounds are read back from the host's recording lists.
 */
using System.Linq;
using DoubleBeds.Api;
using DoubleBeds.Core;
using DoubleBeds.Gameplay;
using DoubleBeds.UI;
using DoubleBeds.Visual;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DoubleBeds.Tests
{
    public class LookApiTests
    {
        /// <summary>
        /// Beds are placed here, and the Look targets below are offsets from it: x -0.5 aims at the
        /// left half and x 0.5 at the right half.
        /// </summary>
        private static readonly Vector3 BedAt = new Vector3(0f, 0f, 3f);

        [Fact]
        public void Registered_beds_have_their_icon_and_model_on_a_clone_of_the_vanilla_bed()
        {
            Host.Start();
            foreach (BedKind kind in BedKind.All)
            {
                GameObject prefab = Pieces.PrefabOf(kind);
                Assert.NotNull(prefab);
                Piece piece = prefab.GetComponent<Piece>();
                Assert.NotNull(piece.m_icon);
                // The icon must be the sprite cached in Pieces.Icons under the kind's prefab name,
                // at 128 pixels wide.
                Assert.Same(Pieces.Icons[kind.Prefab], piece.m_icon);
                Assert.Equal(128f, piece.m_icon.rect.width);

                Assert.NotNull(prefab.GetComponent<ZNetView>());
                Assert.Equal(kind.Prefab, prefab.GetComponent<DoubleBed>().KindPrefab);
                WearNTear wnt = prefab.GetComponent<WearNTear>();
                // The visible model hangs under WearNTear.m_new as "<prefab>_model" and carries
                // the BedLook component.
                Assert.Equal(kind.Prefab + "_model", wnt.m_new.name);
                Assert.NotNull(wnt.m_new.GetComponent<BedLook>());
                // The game's spawn point must be the first lie point, and no child named "spawn"
                // may remain directly under the root.
                Assert.Equal("lie_0", prefab.GetComponent<Bed>().m_spawnPoint.name);
                Assert.Null(prefab.transform.Find("spawn"));
                // Passing true includes inactive children, so a disabled PlayerBase area still
                // counts.
                Assert.Contains(prefab.GetComponentsInChildren<EffectArea>(true), a => a.m_type == EffectArea.Type.PlayerBase);

            }
        }

        [Fact]
        public void Colour_key_sets_the_colour_the_placed_bed_keeps_and_recolour_and_pipette_follow()
        {
            Player ada = Host.Start();
            // Clearing the shared record makes the later Last() checks see only messages from this
            // test.
            MessageHud.Record.Clear();
            Assert.NotNull(HostStart.Place(ada, "piece_workbench", new Vector3(3f, 0f, 0f)));
            Select(ada, "doublebed_canopy");
            // Straw's colour is kept to prove that the colour key changes only the selected kind.
            int c0 = Selection.ColorFor(BedKind.Canopy), straw = Selection.ColorFor(BedKind.Straw);

            Press(Cfg.KeyColor.Value);
            int c1 = Palette.Next(c0);
            Assert.Equal(c1, Selection.ColorFor(BedKind.Canopy));
            Assert.Equal(straw, Selection.ColorFor(BedKind.Straw));
            // Holding shift reverses the step, taking the canopy from c1 back to c0; releasing in
            // finally keeps a failed press from leaving shift held for the rest of the test.
            ZInput.Hold(KeyCode.LeftShift);
            try { Press(Cfg.KeyColor.Value); }
            finally { ZInput.Release(KeyCode.LeftShift); }
            Assert.Equal(c0, Selection.ColorFor(BedKind.Canopy));
            // This press brings the selection forward to c1 again, so the bed is placed in c1.
            Press(Cfg.KeyColor.Value);

            GameObject bed = HostStart.Place(ada, "doublebed_canopy", BedAt);
            EngineLoop.RunFrame(HostStart.FrameTime);
            // The -1 default tells a missing colour value apart from colour id 0.
            Assert.Equal(c1, bed.GetComponent<ZNetView>().GetZDO().GetInt(Keys.Color, -1));

            // Recolour the aimed bed with the next colour, then the same colour again.
            Press(Cfg.KeyColor.Value);
            // The press above moved the selection to c2, but the placed bed must keep c1 until it
            // is recoloured.
            int c2 = Palette.Next(c1);
            Assert.Equal(c1, bed.GetComponent<DoubleBed>().ColorId);
            // The player stands to the right of the bed and aims at its left half, so the recolour
            // key hits this bed.
            Look(ada, new Vector3(1.5f, 0f, 1f), new Vector3(-0.5f, 0.5f, 3f));
            Press(Cfg.KeyRecolor.Value);
            Assert.Equal(c2, bed.GetComponent<ZNetView>().GetZDO().GetInt(Keys.Color, -1));
            // The wool material's name must end with the new colour's key, for example "Wool_"
            // followed by the key of c2.
            Assert.Contains(bed.GetComponentsInChildren<Renderer>(true), r => r.sharedMaterial != null && r.sharedMaterial.name.EndsWith("Wool_" + Palette.Get(c2).Key));
            Assert.Equal((MessageHud.MessageType.TopLeft, Lang.T("db_msg_recolored", Lang.T("db_color_" + Palette.Get(c2).Key))), MessageHud.Record.Last());
            Press(Cfg.KeyRecolor.Value);
            // Recolouring with the colour the bed already has gives a centre message and leaves
            // the bed unchanged.
            Assert.Equal((MessageHud.MessageType.Center, Lang.T("db_msg_samecolor")), MessageHud.Record.Last());
            Assert.Equal(c2, bed.GetComponent<DoubleBed>().ColorId);

            // The pipette takes the bed's colour over.
            Press(Cfg.KeyColor.Value);
            // The press above moved the selection past c2, so finding c2 afterwards shows that the
            // pipette copied it from the aimed bed.
            Assert.True(ada.CopyPiece());
            Assert.Equal(c2, Selection.ColorFor(BedKind.Canopy));

            // Ada's ward refuses Bo's recolour.
            Assert.NotNull(HostStart.Place(ada, "guard_stone", new Vector3(-3f, 0f, 0f)));
            Player bo = HostStart.UsePlayer("Bo");
            Select(bo, "doublebed_canopy");
            // Bo's selection is one step past c2, so a recolour that got through would change the
            // bed.
            Press(Cfg.KeyColor.Value);
            Look(bo, new Vector3(-1.5f, 0f, 1f), new Vector3(0.5f, 0.5f, 3f));
            Press(Cfg.KeyRecolor.Value);
            // The ward's centre message is the last one shown, and the bed still has c2.
            Assert.Equal((MessageHud.MessageType.Center, "A ward is protecting this area"), MessageHud.Record.Last());
            Assert.Equal(c2, bed.GetComponent<DoubleBed>().ColorId);
        }

        [Fact]
        public void Palette_hud_shows_swatches_name_and_keys_while_a_double_bed_is_selected()
        {
            Player ada = Host.Start();
            Select(ada, "doublebed_canopy");
            int color = Selection.ColorFor(BedKind.Canopy);
            string title = Lang.T("db_hud_title", Lang.T("db_color_" + Palette.Get(color).Key));
            // The HUD text is the title naming the current colour, then " | ", then the key help
            // built from both configured keys.
            Assert.Equal(title + " | " + Lang.T("db_hud_keys", Cfg.KeyColor.Value, Cfg.KeyRecolor.Value), PaletteHud.Shown);
            Assert.Contains("[N]", PaletteHud.Shown);

            // Swatches are found by their "swatch_" prefix under the HUD root, and the test
            // expects exactly one per palette entry, in palette order.
            Image[] swatches = GameObject.Find("DB_PaletteRoot").GetComponentsInChildren<Image>()
                .Where(i => i.name.StartsWith("swatch_")).ToArray();
            Assert.Equal(Palette.All.Length, swatches.Length);
            for (int i = 0; i < swatches.Length; i++)
            {
                Assert.Equal("swatch_" + Palette.All[i].Key, swatches[i].name);
                Assert.Equal((float)Palette.All[i].G, swatches[i].color.g, 3);
                // The swatch index is compared with the colour id, so ids must equal palette
                // positions. The selected swatch is 32 wide and the rest are 30; with colour 2,
                // swatch 2 is 32.
                Assert.Equal(i == color ? 32f : 30f, ((RectTransform)swatches[i].transform).sizeDelta.x);
            }

            Press(Cfg.KeyColor.Value);
            Assert.StartsWith(Lang.T("db_hud_title", Lang.T("db_color_" + Palette.Get(Palette.Next(color)).Key)) + " | ", PaletteHud.Shown);

            // Turning the setting off empties the shown text within one frame, and turning it back
            // on restores it.
            Cfg.ShowPalette.Value = false;
            EngineLoop.RunFrame(HostStart.FrameTime);
            Assert.Equal("", PaletteHud.Shown);
            Cfg.ShowPalette.Value = true;
            EngineLoop.RunFrame(HostStart.FrameTime);
            Assert.NotEqual("", PaletteHud.Shown);

            // While the piece selection panel is open, the HUD shows nothing; finally resets the
            // static flag for later tests.
            Hud.PieceSelectionOpen = true;
            try
            {
                EngineLoop.RunFrame(HostStart.FrameTime);
                Assert.Equal("", PaletteHud.Shown);
            }
            finally { Hud.PieceSelectionOpen = false; }

            // Selecting a piece that is not a double bed hides the HUD.
            Select(ada, "piece_workbench");
            Assert.Equal("", PaletteHud.Shown);
        }

        [Fact]
        public void Api_reports_the_bed_its_halves_owners_and_sleepers()
        {
            Player ada = Host.Start();
            // UsePlayer switches the active player. Bo's id is taken first and his Player object
            // is found among all players, then Ada is made active again.
            long boId = HostStart.UsePlayer("Bo").GetPlayerID();
            Player bo = Player.GetAllPlayers().Single(p => p.GetPlayerID() == boId);
            ada = HostStart.UsePlayer("Ada");
            GameObject cutter = HostStart.Place(ada, "piece_stonecutter", new Vector3(3f, 0f, 0f));
            GameObject bench = HostStart.Place(ada, "piece_workbench", new Vector3(3f, 0f, 8f));
            GameObject bed = HostStart.Place(ada, "doublebed_ember", BedAt);
            GameObject bunk = HostStart.Place(ada, "doublebed_bunk", new Vector3(0f, 0f, 9f));
            // A renderer child stands in for the bed, so the API calls below must resolve a child
            // object to its bed.
            GameObject child = bed.GetComponentInChildren<MeshRenderer>().gameObject;

            Assert.True(DoubleBedsApi.IsDoubleBed(child));
            Assert.False(DoubleBedsApi.IsDoubleBed(cutter));
            Assert.False(DoubleBedsApi.IsDoubleBed(null));
            Assert.Equal("lie_1", DoubleBedsApi.LiePoint(child, 1).name);
            // A piece that is not a double bed has no lie point, so the call returns null.
            Assert.Null(DoubleBedsApi.LiePoint(bench, 0));
            Assert.True(DoubleBedsApi.IsStacked(bunk));
            Assert.False(DoubleBedsApi.IsStacked(bed));

            // Bo reserves side 1. A second id cannot take that side, Bo cannot also take side 0,
            // and a placement ghost cannot be reserved.
            Assert.True(DoubleBedsApi.Reserve(bed, 1, boId, "Bo"));
            Assert.Equal(boId, DoubleBedsApi.Owner(bed, 1));
            Assert.False(DoubleBedsApi.Reserve(bed, 1, 42L, "Cy"));
            Assert.False(DoubleBedsApi.Reserve(bed, 0, boId, "Bo"));
            Assert.False(DoubleBedsApi.Reserve(ada.m_placementGhost, 0, 42L, "Cy"));
            // Only the owner's id can release a side; after release, the owner reads back as 0.
            Assert.False(DoubleBedsApi.Release(bed, 1, 42L));
            Assert.True(DoubleBedsApi.Release(bed, 1, boId));
            Assert.Equal(0L, DoubleBedsApi.Owner(bed, 1));

            // Ada claims the left half and lies down in it at night, under a roof.
            HostStart.Roof(BedAt, true);
            // A time of day of 0.9 is night, when the second use lets Ada lie down.
            EnvMan.instance.SetTimeOfDay(0.9f);
            Look(ada, new Vector3(-0.6f, 0f, 0.5f), new Vector3(-0.5f, 0.5f, 3f));
            // The first use claims the aimed left half for Ada; the second use lies her down, and
            // its return value is ignored.
            Assert.True(ada.Interact(ada.GetHoverObject(), false, false));
            Assert.Equal(ada.GetPlayerID(), DoubleBedsApi.Owner(bed, 0));
            ada.Interact(ada.GetHoverObject(), false, false);
            EngineLoop.RunFrame(HostStart.FrameTime);

            Assert.Same(bed, DoubleBedsApi.BedOf(ada, out int side));
            Assert.Equal(0, side);
            Assert.Same(ada, DoubleBedsApi.Sleeper(bed, 0));
            Assert.Null(DoubleBedsApi.Sleeper(bed, 1));
            Assert.Null(DoubleBedsApi.PartnerOf(ada));
            // For a player in no bed, BedOf returns null and sets side to -1.
            Assert.Null(DoubleBedsApi.BedOf(bo, out int none));
            Assert.Equal(-1, none);

            // Setting a sleeper on side 1 makes that player Ada's partner, and clearing it with
            // null removes the partner again.
            DoubleBedsApi.SetSleeper(bed, 1, bo);
            Assert.Same(bo, DoubleBedsApi.Sleeper(bed, 1));
            Assert.Same(bo, DoubleBedsApi.PartnerOf(ada));
            DoubleBedsApi.SetSleeper(bed, 1, null);
            Assert.Null(DoubleBedsApi.PartnerOf(ada));
        }

        [Fact]
        public void Palette_get_and_next_wrap_around_and_clamp_stray_ids()
        {
            Host.Start();
            int n = Palette.All.Length;
            // Id 5 is in range and kept, while -1 and n clamp to 0.
            Assert.Equal(5, Palette.Get(5).Id);
            Assert.Equal(0, Palette.Get(-1).Id);
            Assert.Equal(0, Palette.Get(n).Id);
            // Stepping forward from the last id wraps to 0, and stepping back from 0 wraps to n -
            // 1.
            Assert.Equal(0, Palette.Next(n - 1));
            Assert.Equal(n - 1, Palette.Next(0, -1));
            Assert.Equal(2, Palette.Next(3, -1));
            // A stray 99 is clamped to 0 first, then stepped to 1.
            Assert.Equal(1, Palette.Next(99));

            Selection.SetColorFor(BedKind.Jarl, 3);
            // An out-of-range id is stored as 0, replacing the 3 set just before.
            Selection.SetColorFor(BedKind.Jarl, 99);
            Assert.Equal(0, Selection.ColorFor(BedKind.Jarl));
            // A null kind reads as colour 2.
            Assert.Equal(2, Selection.ColorFor(null));
        }

        [Fact]
        public void Every_model_has_two_lie_points_on_its_colliders_and_meshes_with_vertices()
        {
            Host.Start();
            foreach (BedKind kind in BedKind.All)
            {
                Transform root = Pieces.PrefabOf(kind).transform;
                Transform[] all = root.GetComponentsInChildren<Transform>(true);
                Transform lie0 = all.Single(t => t.name == "lie_0"), lie1 = all.Single(t => t.name == "lie_1");
                // Both lie points are measured in the root's local space, so the bed's placement
                // does not affect the checks.
                Vector3 a = root.InverseTransformPoint(lie0.position), b = root.InverseTransformPoint(lie1.position);
                // Stacked kinds need the upper lie point more than 0.5 above the lower one.
                // Side-by-side kinds need lie_0 left of centre, lie_1 at or right of it, and both
                // within 0.01 in height.
                if (kind.Stacked) Assert.True(b.y > a.y + 0.5f, kind.Key);
                else Assert.True(a.x < 0f && b.x >= 0f && Mathf.Abs(a.y - b.y) < 0.01f, kind.Key);

                BoxCollider[] boxes = root.Find("colliders").GetComponents<BoxCollider>();
                Assert.NotEmpty(boxes);
                Assert.All(boxes, c => Assert.True(c.size.x > 0f && c.size.y > 0f && c.size.z > 0f, kind.Key));
                foreach (Vector3 lie in new[] { a, b })
                    Assert.Contains(boxes, c => Mathf.Abs(lie.x - c.center.x) <= c.size.x / 2f && Mathf.Abs(lie.z - c.center.z) <= c.size.z / 2f);

                MeshFilter[] meshes = root.GetComponentsInChildren<MeshFilter>(true);
                Assert.NotEmpty(meshes);
                // Every mesh, including inactive ones, must exist and have at least one vertex.
                Assert.All(meshes, f => Assert.True(f.sharedMesh != null && f.sharedMesh.vertexCount > 0, f.name));
            }
        }

        private static void Select(Player player, string prefab)
        {
            Assert.True(HostStart.Select(player, prefab));
            EngineLoop.RunFrame(HostStart.FrameTime);
        }

        private static void Press(KeyCode key)
        {
            ZInput.Press(key);
            // Two frames run after the press before the caller asserts.
            EngineLoop.RunFrames(2, HostStart.FrameTime);
        }

        private static void Look(Player player, Vector3 stand, Vector3 at)
        {
            HostStart.StandAndLook(player, stand, at);
            // One frame after moving the camera updates what the player is hovering.
            EngineLoop.RunFrame(HostStart.FrameTime);
        }
    }
}
