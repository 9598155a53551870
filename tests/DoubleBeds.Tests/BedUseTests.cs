/*
 * Starts a host game with the DoubleBeds plugin, places crafting stations and beds, and checks
 * four things: that bed settings (recipe, station, comfort) reach both the registered and the
 * built pieces, the hover text, claiming, sleeping in and giving up each side, and the spawn point
 * and the spot where the player gets up. The Sides tests call the pure rule helpers with plain
 * numbers and need no game. Aim, Hover and Use move the player to the foot of a bed at z 3, make
 * them look at one side, run a frame, and read the bed's hover text or the last recorded message.
 * UsePlayer switches the local player, so Id and the profile follow that switch.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using DoubleBeds.Api;
using DoubleBeds.Core;
using DoubleBeds.Gameplay;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace DoubleBeds.Tests
{
    public class BedUseTests
    {
        /// <summary>
        /// Prompt prefix for the Use key (E) as the hover text shows it before the action word.
        /// </summary>
        private const string Claim = "[<color=yellow><b>E</b></color>] ";
        /// <summary>
        /// Hint for the alternate use (L-Shift + E) that follows the action word on the side the
        /// player owns.
        /// </summary>
        private const string Release = "\n[<color=yellow><b>L-Shift + E</b></color>] Give up your place";

        [Fact]
        public void Edited_synchronized_and_restart_settings_apply_to_registered_and_built_beds()
        {
            Player player = Host.Start();
            Stations(player);
            // A bed is built before the settings change, so the asserts below show that edits
            // reach already-built beds and not only the registered prefab.
            Piece built = HostStart.Place(player, "doublebed_plank", new Vector3(0f, 0f, 3f)).GetComponent<Piece>();

            // Setting a config entry applies at once: no restart is needed for the costs, the
            // station or the comfort checked next.
            BedKind.Plank.Recipe.Value = "Wood:5,Tar:2";
            BedKind.Plank.Station.Value = "piece_stonecutter";
            BedKind.Plank.Comfort.Value = 3;
            Assert.Equal(new[] { "Wood:5", "Tar:2" }, Costs(player, "doublebed_plank"));
            Assert.Equal("piece_stonecutter", Registered(player, "doublebed_plank").m_craftingStation.name);
            Assert.Equal(3, Registered(player, "doublebed_plank").m_comfort);
            Assert.Equal(3, built.m_comfort);

            // Server values are keyed "section.key". Two are sent, and the applied count is 2. The
            // station is not sent, so the local piece_stonecutter stays.
            var server = new Dictionary<string, string> { ["1 - Building.RecipePlank"] = "Wood:7", ["1 - Building.ComfortPlank"] = "2" };
            Assert.Equal(2, SynchronizationManager.ApplyServerValues(BedKind.Plank.Recipe.ConfigFile, server));
            Assert.Equal(new[] { "Wood:7" }, Costs(player, "doublebed_plank"));
            Assert.Equal(2, built.m_comfort);

            // The next start reads the saved .cfg: the world starts with these values.
            player = HostStart.Run(Host.Root, "Ada", typeof(DoubleBedsPlugin));
            // After the restart the two server values and the locally set station all hold,
            // because they were saved.
            Assert.Equal(new[] { "Wood:7" }, Costs(player, "doublebed_plank"));
            Assert.Equal("piece_stonecutter", Registered(player, "doublebed_plank").m_craftingStation.name);
            Assert.Equal(2, Registered(player, "doublebed_plank").m_comfort);
        }

        [Fact]
        public void Recipe_entries_are_split_on_commas_and_semicolons_and_bad_ones_skipped_with_a_warning()
        {
            Player player = Host.Start();
            List<string> warnings = Warnings();

            // Parts are split on both ',' and ';' and trimmed. Empty parts from ",," and the
            // trailing ';' are dropped without a warning.
            BedKind.Plank.Recipe.Value = "Wood:2; Tar:1,,LinenThread:3;";
            Assert.Equal(new[] { "Wood:2", "Tar:1", "LinenThread:3" }, Costs(player, "doublebed_plank"));
            Assert.Empty(warnings);

            // The five bad entries are "Tar" (no amount), "Wood:0" (zero amount), "Wood:2:3" (too
            // many parts), " :4" (blank name) and "Tar:x" (not a number). Each gives one warning
            // and only Wood:4 is kept.
            BedKind.Plank.Recipe.Value = "Wood:4,Tar,Wood:0,Wood:2:3, :4,Tar:x";
            Assert.Equal(new[] { "Wood:4" }, Costs(player, "doublebed_plank"));
            Assert.Equal(5, warnings.Count(w => w.StartsWith("Ignoring invalid recipe entry") && w.EndsWith(" for doublebed_plank.")));

            warnings.Clear();
            // Both entries are invalid ("Tar" has no amount and -1 is negative), so the cost falls
            // back to the default Wood:16, DeerHide:6, LeatherScraps:6.
            BedKind.Plank.Recipe.Value = "Tar;Wood:-1";
            Assert.Equal(new[] { "Wood:16", "DeerHide:6", "LeatherScraps:6" }, Costs(player, "doublebed_plank"));
            Assert.Contains("No valid entry in the recipe of doublebed_plank; using the default.", warnings);

            // An unknown item is dropped with its own warning while the known entries stay.
            BedKind.Plank.Recipe.Value = "Wood:3,Unobtainium:2";
            Assert.Equal(new[] { "Wood:3" }, Costs(player, "doublebed_plank"));
            Assert.Contains("doublebed_plank recipe: unknown item 'Unobtainium'.", warnings);

            // Only unknown items: the bed keeps its last cost instead of becoming free.
            BedKind.Plank.Recipe.Value = "Unobtainium:2";
            Assert.Equal(new[] { "Wood:3" }, Costs(player, "doublebed_plank"));
        }

        [Fact]
        public void Station_may_be_empty_or_unknown_and_comfort_stays_within_0_to_5()
        {
            Player player = Host.Start();
            Stations(player);
            List<string> warnings = Warnings();
            Piece built = HostStart.Place(player, "doublebed_plank", new Vector3(0f, 0f, 3f)).GetComponent<Piece>();
            Piece prefab = Registered(player, "doublebed_plank");

            // An empty station means no station at all. The bed can still be placed at (60, 0,
            // 60), well away from the stations placed at x ±5.
            BedKind.Plank.Station.Value = "";
            Assert.Null(prefab.m_craftingStation);
            Assert.NotNull(HostStart.Place(player, "doublebed_plank", new Vector3(60f, 0f, 60f)));

            // The spaces around the name are trimmed before the lookup.
            BedKind.Plank.Station.Value = " piece_stonecutter ";
            Assert.Equal("piece_stonecutter", prefab.m_craftingStation.name);
            // An unknown station is refused with a warning and the previous station stays.
            BedKind.Plank.Station.Value = "piece_forge";
            Assert.Equal("piece_stonecutter", prefab.m_craftingStation.name);
            Assert.Contains("doublebed_plank: unknown crafting station 'piece_forge'.", warnings);

            // Comfort is clamped to 0..5: 9 becomes 5 and -2 becomes 0, on the prefab and on the
            // built bed alike.
            BedKind.Plank.Comfort.Value = 9;
            Assert.Equal(5, prefab.m_comfort);
            Assert.Equal(5, built.m_comfort);
            BedKind.Plank.Comfort.Value = -2;
            Assert.Equal(0, prefab.m_comfort);
            Assert.Equal(0, built.m_comfort);
            // At comfort 0 the built bed drops out of the comfort piece list.
            Assert.DoesNotContain(built, Piece.s_allComfortPieces);
            // Going to 1 and then to 2 must put the bed back exactly once: Single fails on a
            // duplicate.
            BedKind.Plank.Comfort.Value = 1;
            BedKind.Plank.Comfort.Value = 2;
            Assert.Single(Piece.s_allComfortPieces, p => p == built);
        }

        [Fact]
        public void Hover_shows_name_owners_prompt_for_the_aimed_side_and_release_hint_in_the_language()
        {
            Player ada = Host.Start();
            // Two roofed ember beds at x -1.5 and 1.5. Hover and Use aim at the one at -1.5 unless
            // x says otherwise.
            Beds(ada, true, -1.5f, 1.5f);

            // Side 1 reads as Right and side 0 as Left.
            Assert.Equal("Ember bed\nLeft: free   Right: free\n" + Claim + "Claim this place (Right)", Hover(ada, -1.5f, 1));
            Assert.Equal("Ember bed\nLeft: free   Right: free\n" + Claim + "Claim this place (Left)", Hover(ada, -1.5f, 0));
            // Use without aiming acts on the left side hovered just before, so Ada claims it. Her
            // name then shows in orange as the local player's own.
            Use(ada);
            // Aiming at the free right side still offers Sleep on her own left side, with the
            // release hint.
            Assert.Equal("Ember bed\nLeft: <color=orange>Ada</color>   Right: free\n" + Claim + "Sleep" + Release, Hover(ada, -1.5f, 1));

            // The other bed became her spawn: this side offers to set it again.
            Use(ada, 1.5f, 0);
            Assert.Equal("Ember bed\nLeft: <color=orange>Ada</color>   Right: free\n" + Claim + "Set spawn" + Release, Hover(ada, -1.5f, 0));

            Player bo = HostStart.UsePlayer("Bo");
            // Bo aims at the left side, which is taken, so he gets the free right one. Cy then
            // sees neither name in orange and gets no prompt.
            Use(bo, -1.5f, 0);
            Player cy = HostStart.UsePlayer("Cy");
            Assert.Equal("Ember bed\nLeft: Ada   Right: Bo\nBoth places are taken", Hover(cy, -1.5f, 1));

            try
            {
                // Switching back to Bo makes his own name the orange one, and the key name is
                // localized as "L-Umschalt".
                Localization.instance.SetLanguage("German");
                HostStart.UsePlayer("Bo");
                Assert.Equal("Glutbett\nLinks: Ada   Rechts: <color=orange>Bo</color>\n" + Claim + "Schlafen"
                    + "\n[<color=yellow><b>L-Umschalt + E</b></color>] Deinen Platz freigeben", Hover(bo, -1.5f, 0));
            }
            finally
            {
                // English is restored even if an assert fails, since the other tests compare
                // English text.
                Localization.instance.SetLanguage("English");
            }
        }

        [Fact]
        public void A_side_is_claimed_slept_in_and_released_only_under_a_roof_and_never_both_by_one()
        {
            Player ada = Host.Start();
            // The bed is placed without a roof, so the first use below is refused.
            GameObject bed = Beds(ada, false, 0f)[0];
            long id = Id();

            Assert.Equal("This bed needs a roof", Use(ada, 0f, 0));
            // The refused use leaves the side unclaimed.
            Assert.Equal(0L, DoubleBedsApi.Owner(bed, 0));

            // The roof is added after the bed is placed. The next claim then succeeds and sets the
            // spawn.
            HostStart.Roof(new Vector3(0f, 0f, 3f), true);
            Assert.Equal("Spawn point set", Use(ada, 0f, 0));
            Assert.Equal(id, DoubleBedsApi.Owner(bed, 0));

            // Aiming at the free right side still means her own left side.
            Assert.Equal("You can only sleep at night", Use(ada, 0f, 1));
            // The daytime refusal doesn't claim the aimed right side either.
            Assert.Equal(0L, DoubleBedsApi.Owner(bed, 1));
            // With the time set to 0.9, sleeping is allowed, and the next use puts her to bed on
            // her own left side.
            EnvMan.instance.SetTimeOfDay(0.9f);
            Use(ada, 0f, 1);
            Assert.True(ada.InBed());
            Assert.Same(bed, DoubleBedsApi.BedOf(ada, out int side));
            Assert.Equal(0, side);
            // She gets up first, so the alternate use below releases the side rather than acting
            // while she is in bed.
            ada.AttachStop();

            // Giving up the side clears its owner and also her custom spawn point.
            Assert.Equal("You gave up your place (Left).", Use(ada, 0f, 0, alt: true));
            Assert.Equal(0L, DoubleBedsApi.Owner(bed, 0));
            Assert.False(Game.instance.GetPlayerProfile().HaveCustomSpawnPoint());

            // The aimed side is taken: Bo gets the other one; then nobody else gets in.
            Use(ada, 0f, 1);
            // With nothing owned, she now gets the aimed right side.
            Assert.Equal(id, DoubleBedsApi.Owner(bed, 1));
            Player bo = HostStart.UsePlayer("Bo");
            Assert.Equal("Spawn point set", Use(bo, 0f, 1));
            // Bo aims at the taken right side and is given the left one. Id now reads Bo's
            // profile, because UsePlayer switched the local player.
            Assert.Equal(Id(), DoubleBedsApi.Owner(bed, 0));
            Player cy = HostStart.UsePlayer("Cy");
            Assert.Equal("Both places are taken", Use(cy, 0f, 0));
            Assert.Equal(id, DoubleBedsApi.Owner(bed, 1));
            // Cy's refused use leaves both owners and Cy's own spawn point unchanged.
            Assert.False(Game.instance.GetPlayerProfile().HaveCustomSpawnPoint());
        }

        [Fact]
        public void Spawn_point_and_current_mark_follow_the_local_players_side()
        {
            Player ada = Host.Start();
            GameObject[] beds = Beds(ada, true, -1.5f, 1.5f);
            Bed bed = beds[0].GetComponent<Bed>();
            // The lie points of the two sides of the first bed, which GetSpawnPoint returns below.
            Vector3 left = DoubleBedsApi.LiePoint(beds[0], 0).position, right = DoubleBedsApi.LiePoint(beds[0], 1).position;

            Assert.False(bed.IsCurrent());
            // While the local player owns no side, the bed is not current and its spawn point is
            // the left lie point.
            Assert.Equal(left, bed.GetSpawnPoint());
            // Claiming the right side makes the bed current, and both the bed's and the profile's
            // spawn point become the right lie point.
            Use(ada, -1.5f, 1);
            Assert.True(bed.IsCurrent());
            Assert.Equal(right, bed.GetSpawnPoint());
            Assert.Equal(right, Game.instance.GetPlayerProfile().GetCustomSpawnPoint());

            // With Bo as the local player, the bed reverts to not current and its spawn point
            // reverts to the left lie point.
            HostStart.UsePlayer("Bo");
            Assert.False(bed.IsCurrent());
            Assert.Equal(left, bed.GetSpawnPoint());

            // Her spawn moves to the other bed: this one keeps her side's point but is no longer current.
            Use(HostStart.UsePlayer("Ada"), 1.5f, 0);
            Assert.False(bed.IsCurrent());
            Assert.True(beds[1].GetComponent<Bed>().IsCurrent());
            // Ada still owns the right side of the first bed, so its spawn point stays the right
            // lie point.
            Assert.Equal(right, bed.GetSpawnPoint());
        }

        [Fact]
        public void Getting_up_puts_the_player_beside_the_bed_on_the_floor_where_there_is_room()
        {
            Player ada = Host.Start();
            Beds(ada, true, 0f);
            EnvMan.instance.SetTimeOfDay(0.9f);
            // The first use claims the side and sets the spawn. The second, at night, puts her to
            // sleep.
            Use(ada, 0f, 0);
            Use(ada, 0f, 0);
            Assert.True(ada.InBed());

            ada.AttachStop();
            Vector3 stood = ada.transform.position;
            Assert.False(ada.InBed());
            // She stands left of the bed at x 0, because she slept on the left side. She is on the
            // floor (y 0..0.1) and near the bed's z of 3.
            Assert.InRange(stood.x, -2.2f, -1.3f);
            Assert.InRange(stood.y, 0f, 0.1f);
            Assert.InRange(stood.z, 2.5f, 3.1f);

            // A workbench on the left: the player gets up on the right.
            HostStart.Place(ada, "piece_workbench", new Vector3(stood.x, 0f, stood.z));
            Use(ada, 0f, 0);
            Assert.True(ada.InBed());
            ada.AttachStop();
            Assert.InRange(ada.transform.position.x, 1.3f, 2.2f);
            Assert.InRange(ada.transform.position.y, 0f, 0.1f);
        }

        [Fact]
        public void Pick_keeps_the_own_side_then_the_aimed_then_the_other_free_one()
        {
            // Arguments are Pick(player id, owner of side 0, owner of side 1, aimed side). Here id
            // 7 already owns side 1 and keeps it although side 0 is aimed.
            Assert.Equal(1, Sides.Pick(7, 0, 7, 0));
            Assert.Equal(0, Sides.Pick(7, 7, 0, 1));
            Assert.Equal(1, Sides.Pick(7, 0, 0, 1));
            // An aimed side out of range (5 or -1) falls back to the first free side, 0.
            Assert.Equal(0, Sides.Pick(7, 0, 0, 5));
            Assert.Equal(0, Sides.Pick(7, 0, 0, -1));
            // The aimed side is taken, so the other free side is picked. With both taken the
            // result is -1.
            Assert.Equal(1, Sides.Pick(7, 9, 0, 0));
            Assert.Equal(0, Sides.Pick(7, 0, 9, 1));
            Assert.Equal(-1, Sides.Pick(7, 8, 9, 0));
            // Id 0 is nobody: it never owns a free side.
            Assert.Equal(1, Sides.Pick(0, 9, 0, 0));
        }

        [Fact]
        public void ActionOn_claims_a_free_side_sets_spawn_or_sleeps_on_the_own_and_ignores_others()
        {
            // Arguments are ActionOn(side, player id, owner of side 0, owner of side 1, flag). A
            // side of -1 gives None.
            Assert.Equal(SideAction.None, Sides.ActionOn(-1, 7, 0, 0, false));
            Assert.Equal(SideAction.Claim, Sides.ActionOn(0, 7, 0, 9, false));
            // A free side is a Claim whatever the flag.
            Assert.Equal(SideAction.Claim, Sides.ActionOn(1, 7, 9, 0, true));
            // A side owned by someone else gives None.
            Assert.Equal(SideAction.None, Sides.ActionOn(1, 7, 0, 9, false));
            // On the player's own side the flag decides the action: false gives SetSpawn and true
            // gives Sleep.
            Assert.Equal(SideAction.SetSpawn, Sides.ActionOn(1, 7, 0, 7, false));
            Assert.Equal(SideAction.Sleep, Sides.ActionOn(0, 7, 7, 0, true));
        }

        [Fact]
        public void Aimed_splits_side_by_side_beds_on_x_and_stacked_ones_on_height()
        {
            // For side-by-side beds only x counts: a negative x gives 0, and a positive x or
            // exactly 0 gives 1. The y values 5 and -5 are ignored.
            Assert.Equal(0, Sides.Aimed(false, -0.1, 5, 0));
            Assert.Equal(1, Sides.Aimed(false, 0.1, -5, 0));
            Assert.Equal(1, Sides.Aimed(false, 0, 0, 0));
            // For stacked beds only the height counts against the last argument: 0.8 below 0.9
            // gives 0, and 0.9 itself gives 1. Here x is ignored.
            Assert.Equal(0, Sides.Aimed(true, 5, 0.8, 0.9));
            Assert.Equal(1, Sides.Aimed(true, -5, 0.9, 0.9));

            // The bunk: aiming at the upper bunk means the upper side.
            Player ada = Host.Start();
            Stations(ada);
            HostStart.Place(ada, "doublebed_bunk", new Vector3(0f, 0f, 3f));
            // On the bunk, side 1 (a height of 1.5) is labelled Upper and side 0 (a height of 0.5)
            // is labelled Lower.
            Assert.EndsWith("Claim this place (Upper)", Hover(ada, 0f, 0, 1.5f));
            Assert.EndsWith("Claim this place (Lower)", Hover(ada, 0f, 0, 0.5f));
        }

        [Fact]
        public void Claim_and_release_refuse_taken_sides_a_second_side_wrong_ids_and_wrong_halves()
        {
            Player ada = Host.Start();
            GameObject bed = Beds(ada, false, 0f)[0];
            ZNetView nview = bed.GetComponent<ZNetView>();
            long id = Id();

            Assert.True(DoubleBedsApi.Reserve(bed, 0, id, "Ada"));
            Assert.Equal(id, DoubleBedsApi.Owner(bed, 0));
            Assert.False(DoubleBedsApi.Reserve(bed, 0, 42L, "Xena"));
            Assert.False(DoubleBedsApi.Reserve(bed, 1, id, "Ada"));
            Assert.False(DoubleBedsApi.Reserve(bed, 2, 42L, "Xena"));
            Assert.False(DoubleBedsApi.Reserve(bed, 1, 0L, "Nobody"));

            // The same claims arriving as RPCs from another client are refused by the bed itself.
            nview.InvokeRPC("DB_Claim", 0, 42L, "Xena");
            nview.InvokeRPC("DB_Claim", 1, id, "Ada");
            nview.InvokeRPC("DB_Claim", 2, 42L, "Xena");
            Assert.Equal(id, DoubleBedsApi.Owner(bed, 0));
            Assert.Equal(0L, DoubleBedsApi.Owner(bed, 1));
            nview.InvokeRPC("DB_Claim", 1, 42L, "Xena");
            Assert.Equal(42L, DoubleBedsApi.Owner(bed, 1));

            Assert.False(DoubleBedsApi.Release(bed, 1, id));
            Assert.False(DoubleBedsApi.Release(bed, 2, 42L));
            nview.InvokeRPC("DB_Release", 1, id);
            nview.InvokeRPC("DB_Release", -1, 0L);
            Assert.Equal(42L, DoubleBedsApi.Owner(bed, 1));
            Assert.True(DoubleBedsApi.Release(bed, 1, 42L));
            Assert.Equal(0L, DoubleBedsApi.Owner(bed, 1));
            nview.InvokeRPC("DB_Release", 0, id);
            Assert.Equal(0L, DoubleBedsApi.Owner(bed, 0));
        }

        /// <summary>
        /// Places a workbench and a stonecutter at x +5 and -5, at z -3, behind the spot where the
        /// beds go at z 3.
        /// </summary>
        private static void Stations(Player player)
        {
            HostStart.Place(player, "piece_workbench", new Vector3(5f, 0f, -3f));
            HostStart.Place(player, "piece_stonecutter", new Vector3(-5f, 0f, -3f));
        }

        /// <summary>
        /// Places the stations, passes the roof flag for the bed spot at z 3, then places one ember
        /// bed at each given x, in order.
        /// </summary>
        private static GameObject[] Beds(Player player, bool roof, params float[] xs)
        {
            Stations(player);
            HostStart.Roof(new Vector3(0f, 0f, 3f), roof);
            return xs.Select(x => HostStart.Place(player, "doublebed_ember", new Vector3(x, 0f, 3f))).ToArray();
        }

        /// <summary>
        /// The current local player's profile id, which changes with UsePlayer.
        /// </summary>
        private static long Id() => Game.instance.GetPlayerProfile().GetPlayerID();

        /// <summary>
        /// Single throws unless exactly one build piece has this prefab name.
        /// </summary>
        private static Piece Registered(Player player, string prefab) =>
            player.m_buildPieces.m_pieces.Single(p => p.name == prefab).GetComponent<Piece>();

        /// <summary>
        /// The registered piece's costs as "item:amount" strings, in recipe order.
        /// </summary>
        private static string[] Costs(Player player, string prefab) =>
            Registered(player, prefab).m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount).ToArray();

        private static List<string> Warnings()
        {
            var list = new List<string>();
            // Only Warning-level entries of the plugin log are collected, so the list fills up as
            // later config edits log.
            DoubleBedsPlugin.Log.LogEvent += (_, e) => { if (e.Level == LogLevel.Warning) list.Add(e.Data.ToString()); };
            return list;
        }

        // Stands at the foot of the bed at x and looks at the given side, at the given height.
        private static void Aim(Player player, float x, int side, float y = 0.7f)
        {
            // Looks from the foot at z 6.5 toward the bed at z 3, half a unit toward -x for side 0
            // or toward +x for side 1. The frame then runs so the hover target updates.
            HostStart.StandAndLook(player, new Vector3(x, 0f, 6.5f), new Vector3(x + (side == 0 ? -0.5f : 0.5f), y, 3f));
            UnityEngine.EngineLoop.RunFrame(HostStart.FrameTime);
        }

        private static string Hover(Player player, float x, int side, float y = 0.7f)
        {
            Aim(player, x, side, y);
            // The hovered collider may belong to a child of the bed, so the Bed is looked up on
            // its parents.
            return player.GetHoverObject().GetComponentInParent<Bed>().GetHoverText();
        }

        private static string Use(Player player, float x, int side, bool alt = false)
        {
            Aim(player, x, side);
            // Uses the default aim height of 0.7.
            return Use(player, alt);
        }

        private static string Use(Player player, bool alt = false)
        {
            // The record is cleared first, so the returned text comes from this interaction alone.
            // The result is "" when it shows no message.
            MessageHud.Record.Clear();
            player.Interact(player.GetHoverObject(), false, alt);
            // One frame runs so the interaction and its messages are processed before the record
            // is read.
            UnityEngine.EngineLoop.RunFrame(HostStart.FrameTime);
            return MessageHud.Record.Count > 0 ? MessageHud.Record[MessageHud.Record.Count - 1].Text : "";
        }
    }
}
