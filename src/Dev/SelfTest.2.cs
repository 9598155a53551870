/*
 * Runs an in-game self test of the double beds. TryStart adds the component only when
 * DOUBLEBEDS_SELFTEST names an output folder and a -savedir scratch folder is given. Start then
 * launches Run, which waits for the main menu, can create and enter a throwaway world, runs one
 * scenario chosen by flags, and quits the application. Each scenario step is wrapped in Safe, so
 * an exception counts as a failure instead of ending the run. All checks append PASS or FAIL lines
 * to one shared report list, and Flush rewrites report.txt from that list; screenshots and
 * textures are saved next to it. In the default scenario Bedroom fills _beds first, and every
 * later bed step reads its beds from there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DoubleBeds.Core;
using DoubleBeds.Gameplay;
using DoubleBeds.Visual;
using DoubleBeds.UI;
using HarmonyLib;
using UnityEngine;

namespace DoubleBeds.Dev;

// Runs in a scratch world and checks the beds in a running game, writing a report and
// screenshots.  Enabled only by environment variables; never part of the shipping mod.
//   DOUBLEBEDS_SELFTEST=dir                  -> output folder (needs -savedir)
//   DOUBLEBEDS_SELFTEST_WORLD=1              -> enter a world and run the bed checks
//   ..._RESEARCH / _RESEARCH2 / _POSE=1      -> research dumps or lying poses instead
//   ..._ICONS=1                              -> icons from several angles
public class SelfTest : MonoBehaviour
{
    /// <summary>
    /// Maps each bed kind to the instance Bedroom spawned for it. Halves, ShelterAndHeat,
    /// SleepTogether and Colours use the indexer, so they need Bedroom to have stored every kind
    /// they touch; Photos uses TryGetValue and skips missing ones.
    /// </summary>
    readonly Dictionary<BedKind, DoubleBed> _beds = new();
    /// <summary>
    /// Centre of the test field chosen by FlatSpot. Every spawn position and most camera targets in
    /// the bed steps are offsets from it.
    /// </summary>
    Vector3 _room;
    /// <summary>
    /// Output folder from DOUBLEBEDS_SELFTEST. TryStart sets it right after AddComponent, so it is
    /// in place before Start creates the folder.
    /// </summary>
    string _out;
    /// <summary>
    /// Both Check overloads increment these, and so does Safe when a step throws. Run writes them
    /// in the final RESULT line.
    /// </summary>
    int _pass, _fail;

    /// <summary>
    /// Main bed scenario. It prepares the player and weather, checks registration, builds the test
    /// field, and then runs the photo, halves, shelter and heat, sleep, and colour steps in that
    /// order. The report is flushed after each step, so if the run dies partway the earlier results
    /// are already on disk.
    /// </summary>
    IEnumerator Bedroom()
    {
        // God mode, ghost mode and free placement prepare the player for an unattended run in
        // which prefabs are spawned without resources.
        var p = Player.m_localPlayer;
        p.SetGodMode(true);
        p.SetGhostMode(true);
        p.m_noPlacementCost = true;
        // Time of day and weather are pinned so screenshots can be compared. 0.36 is also the
        // value SleepTogether restores after its night-time part.
        EnvMan.instance.m_debugTimeOfDay = true;
        EnvMan.instance.m_debugTime = 0.36f;
        EnvMan.instance.m_debugEnv = "Clear";
        // Clutter is cut to a tenth and cleared, so grass does not cover the low beds in
        // screenshots.
        if (ClutterSystem.instance != null)
        {
            ClutterSystem.instance.m_amountScale = 0.1f;
            ClutterSystem.instance.ClearAll();
        }

        // Registration reads the prefabs before anything is placed. The Flush right after puts its
        // lines on disk early.
        Registration();
        Flush();

        // Find open flat ground near the player.
        _room = FlatSpot(p.transform.position);
        _report.Add($"bedroom: flat spot {_room}");
        // The player stands eight metres behind the field. ClearArea only removes objects that
        // already exist, so the two-second wait comes before it.
        Stand(p, _room + new Vector3(0f, 0f, -8f));
        yield return new WaitForSecondsRealtime(2f);
        ClearArea(_room, 40f);
        yield return new WaitForSecondsRealtime(1f);

        // One row: every bed, five metres apart.
        for (var i = 0; i < BedKind.All.Length; i++)
        {
            var kind = BedKind.All[i];
            // Beds are five metres apart and centred on _room. With eight kinds, i = 0 sits at x −
            // 17.5 and i = 7 at x + 17.5. All are turned 180° about Y.
            var pos = _room + new Vector3((i - 3.5f) * 5f, 0f, 0f);
            // Floor lifts each bed onto the top of temporary wooden floors laid under it, instead
            // of onto bare ground.
            pos.y = Floor(pos);
            var go = Instantiate(ZNetScene.instance.GetPrefab(kind.Prefab), pos, Quaternion.Euler(0f, 180f, 0f));
            _beds[kind] = go.GetComponent<DoubleBed>();
        }

        // The vanilla pair, bed and piece_bed02, further along the row for comparison.
        for (var i = 0; i < 2; i++)
        {
            // The vanilla beds continue the same spacing at x + 22.5 and x + 27.5, placed 2 cm
            // above the ground at their own centre.
            var pos = _room + new Vector3((4.5f + i) * 5f, 0f, 0f);
            pos.y = ZoneSystem.instance.GetGroundHeight(pos) + 0.02f;
            Instantiate(ZNetScene.instance.GetPrefab(i == 0 ? "bed" : "piece_bed02"), pos, Quaternion.identity);
        }

        // Four build pieces for comparison, off to one side.
        foreach (var prefab in new[] { "woodwall", "darkwood_beam", "Piece_grausten_floor_2x2", "blackmarble_2x2x1" })
        {
            var source = ZNetScene.instance.GetPrefab(prefab);
            // A missing comparison prefab is only reported, and the loop moves on to the next one.
            if (source == null) { _report.Add($"compare: no {prefab}"); continue; }
            // The name's index in the same list sets the x offset in 2.1 m steps from 21, three
            // metres in front of the row: 21, 23.1, 25.2 and 27.3.
            var pos = _room + new Vector3(21f + Array.IndexOf(new[] { "woodwall", "darkwood_beam", "Piece_grausten_floor_2x2", "blackmarble_2x2x1" }, prefab) * 2.1f, 0f, 3f);
            pos.y = ZoneSystem.instance.GetGroundHeight(pos);
            Instantiate(source, pos, Quaternion.identity);
        }

        // A three-second pause lets the new pieces settle before photos. Each following step goes
        // through Safe, so one failing step is counted and the later steps still run.
        yield return new WaitForSecondsRealtime(3f);
        yield return StartCoroutine(Safe(Photos("b", 0.42f)));
        Flush();
        yield return StartCoroutine(Safe(Halves(p)));
        Flush();
        yield return StartCoroutine(Safe(ShelterAndHeat(p)));
        Flush();
        yield return StartCoroutine(Safe(SleepTogether(p)));
        Flush();
        yield return StartCoroutine(Safe(Colours(p)));
        Flush();
    }

    // Height for a bed: the highest terrain in a five-metre square, raised to the top of four
    // throwaway wooden floors laid round the centre; plain ground when there is no floor prefab.
    static float Floor(Vector3 c)
    {
        // Starts at float.MinValue and keeps the highest of 25 ground samples on a one-metre grid
        // from −2 to +2 on both axes. The bed therefore rests on the highest point of that square.
        var ground = float.MinValue;
        for (var dx = -2; dx <= 2; dx++)
        for (var dz = -2; dz <= 2; dz++)
            ground = Mathf.Max(ground, ZoneSystem.instance.GetGroundHeight(c + new Vector3(dx, 0f, dz)));

        // Without a wood_floor prefab the height is the highest ground plus 2 cm.
        var floor = ZNetScene.instance.GetPrefab("wood_floor");
        if (floor == null)
        {
            return ground + 0.02f;
        }
        // Holds how far the tallest floor collider top rises above the placement height. It starts
        // at 0, so floors without a collider add nothing.
        var underside = 0f;
        // Four floors go at offsets (±1, ±1) around the centre. They stay in the world after the
        // bed is placed on them.
        foreach (var sx in new[] { -1f, 1f })
        foreach (var sz in new[] { -1f, 1f })
        {
            var pos = new Vector3(c.x + sx, ground + 0.02f, c.z + sz);
            var piece = Instantiate(floor, pos, Quaternion.identity);
            var wear = piece.GetComponent<WearNTear>();
            if (wear != null) wear.m_noSupportWear = false;
            var col = piece.GetComponentInChildren<Collider>();
            // Example: ground 30, floor placed at 30.02 with its collider top at 30.27 gives
            // underside 0.25, and the method returns 30.27.
            if (col != null) underside = Mathf.Max(underside, col.bounds.max.y - (ground + 0.02f));
        }
        return ground + 0.02f + underside;
    }

    // Registration: each bed prefab with its icon, cost, comfort and hammer entry.
    void Registration()
    {
        // Counts the kinds that meet every condition below. The check compares this count with the
        // number of kinds.
        var proved = 0;
        foreach (var kind in BedKind.All)
        {
            var source = ZNetScene.instance.GetPrefab(kind.Prefab);
            var piece = source != null ? source.GetComponent<Piece>() : null;
            Sprite icon;
            // icon stays null for a prefab with no entry, and then no PNG is written.
            Pieces.Icons.TryGetValue(kind.Prefab, out icon);
            if (icon != null) SavePng(icon.texture, Path.Combine(_out, $"icon_{kind.Key}.png"));

            // Cost is written as name:amount pairs. MISSING marks an unresolved resource item, and
            // "-" means the prefab has no Piece.
            var cost = piece == null ? "-" : string.Join(",",
                piece.m_resources.Select(r => $"{(r.m_resItem != null ? r.m_resItem.name : "MISSING")}:{r.m_amount}"));
            var inHammer = PieceInHammer(source);
            _report.Add($"piece {kind.Prefab} '{Lang.T(kind.Token)}' icon {icon != null} cost {cost} station {piece?.m_craftingStation?.name} comfort {piece?.m_comfort} group {piece?.m_comfortGroup} cat {piece?.m_category} hammer {inHammer} bed {source?.GetComponent<Bed>() != null}");

            // A kind passes only if all of these hold: the prefab exists, it has a Piece, an icon
            // and a hammer entry, it carries both DoubleBed and Bed components, it is in the Bed
            // comfort group, and every resource item resolves.
            if (source != null && piece != null && icon != null && inHammer
                && source.GetComponent<DoubleBed>() != null
                && source.GetComponent<Bed>() != null
                && piece.m_comfortGroup == Piece.ComfortGroup.Bed
                && piece.m_resources.All(r => r.m_resItem != null))
                proved++;
        }
        Check("eight beds registered with icon, cost and comfort", proved.ToString(), BedKind.All.Length.ToString());

        // With ICONS set, three kinds are rendered at four yaws each: twelve 128-pixel icons from
        // freshly built models, each destroyed straight after rendering.
        if (Flag("ICONS"))
        foreach (var kind in new[] { BedKind.Box, BedKind.Dvergr, BedKind.Ember })
        foreach (var yaw in new float[] { 35f, 55f, 235f, 325f })
        {
            var dry = BedModels.Build(kind);
            var pic = Pieces.RenderIcon(dry.Root, 128, yaw);
            // The yaw is padded to three digits, for example iconyaw_<key>_035.png.
            if (pic != null) SavePng(pic.texture, Path.Combine(_out, $"iconyaw_{kind.Key}_{yaw:000}.png"));
            Destroy(dry.Root);
        }

        // Bounds and position/rotation/scale probes for the hand-placed models and textures.
        foreach (var parent in new[] { "wood_dragon1", "piece_dvergr_lantern", "rug_straw" })
        {
            var prefab = ZNetScene.instance.GetPrefab(parent);
            if (prefab == null) { _report.Add($"MESH {parent} missing"); continue; }
            foreach (var filter in prefab.GetComponentsInChildren<MeshFilter>(true))
                _report.Add($"MESH {parent}/{filter.name} bounds {filter.sharedMesh?.bounds} lpos {prefab.transform.InverseTransformPoint(filter.transform.position)} lrot {filter.transform.rotation.eulerAngles} lscale {filter.transform.lossyScale}");
        }
    }

    // True when the prefab is listed in the hammer's own build table.
    static bool PieceInHammer(GameObject go)
    {
        // A null prefab counts as not listed. If the Hammer prefab or its ItemDrop is missing, the
        // chain yields null and the method returns false.
        if (go == null) return false;
        var hammer = ObjectDB.instance.GetItemPrefab("Hammer")?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
        return hammer != null && hammer.m_pieces.Contains(go);
    }

    /// <summary>
    /// Sets the time of day, removes every raven, waits 1.5 s, and takes one shot of the whole row,
    /// one close shot per spawned bed, and one of the vanilla pair. The prefix starts each file
    /// name.
    /// </summary>
    IEnumerator Photos(string prefix, float time)
    {
        EnvMan.instance.m_debugTime = time;
        foreach (var raven in FindObjectsByType<Raven>(FindObjectsSortMode.None))
            Destroy(raven.gameObject);
        yield return new WaitForSecondsRealtime(1.5f);

        // the whole row, in one frame
        yield return StartCoroutine(MainShot(prefix + "00_row",
            Look(_room + new Vector3(0f, 0.6f, 0f), bearing: 170f, dist: 22f, height: 8f), fovDeg: 55f));

        // one per bed
        for (var i = 0; i < BedKind.All.Length; i++)
        {
            var kind = BedKind.All[i];
            // Kinds absent from _beds are skipped, and so are destroyed ones, because Unity's ==
            // null is also true for a destroyed component.
            if (!_beds.TryGetValue(kind, out var bed) || bed == null) continue;
            // The camera aims at 40% of the model's height above the bed origin.
            var chest = bed.transform.position + Vector3.up * (BedModels.Size(kind).y * 0.4f);
            // Names run <prefix>01_<key> upward. They fall between 00_row and 09_vanilla, which
            // leaves room for up to eight beds in between.
            yield return StartCoroutine(MainShot($"{prefix}{i + 1:00}_{kind.Key}",
                Look(chest, bearing: 145f, dist: 4.6f, height: 2.1f)));
        }

        // the vanilla pair for comparison
        yield return StartCoroutine(MainShot(prefix + "09_vanilla",
            Look(_room + new Vector3(25f, 0.6f, 0f), bearing: 155f, dist: 7f, height: 3f), fovDeg: 50f));
    }

    // Claiming, sharing and giving up the two halves.
    IEnumerator Halves(Player p)
    {
        // Works on the Box bed. Any saved custom spawn point is cleared first, so the claim check
        // starts from nothing.
        var box = _beds[BedKind.Box];
        var profile = Game.instance.GetPlayerProfile();
        var me = profile.GetPlayerID();
        profile.ClearCustomSpawnPoint();
        // The player stands two metres along the bed's local −X. This is the same side the get-up
        // check in SleepTogether expects.
        Stand(p, box.transform.TransformPoint(new Vector3(-2f, 0f, 0f)));
        yield return new WaitForSecondsRealtime(1f);

        // Interact with both flags false claims a half. Its return value is only used in the
        // detail text.
        var used = box.Interact(p, false, false);
        yield return new WaitForSecondsRealtime(1f);
        var mine = box.MySide();
        Check("claim takes a half", mine >= 0, $"used {used} side {mine} owners {box.Owner(0)}/{box.Owner(1)}");
        // The saved spawn point must match the claimed half's SpawnPoint within 5 cm. Max(0, mine)
        // keeps the index valid when the claim failed, so the check fails instead of throwing.
        Check("claim sets the spawn point to that half",
            profile.HaveCustomSpawnPoint() && Vector3.Distance(profile.GetCustomSpawnPoint(), box.SpawnPoint(Mathf.Max(0, mine))) < 0.05f);
        Check("bed is current", box.IsCurrent());

        // Respawn: the point must resolve back to this bed half.
        var found = Game.instance.FindBedNearby(profile.GetCustomSpawnPoint(), 5f);
        Check("respawn finds this bed", found != null && found.GetComponent<DoubleBed>() == box);
        Check("respawn point is my half", found != null && Vector3.Distance(found.GetSpawnPoint(), box.SpawnPoint(mine)) < 0.05f);
        _report.Add("hover: " + Flat(box.HoverText()));

        // A second sleeper takes the other half.
        var other = 1 - mine;
        box.NView.GetZDO().Set(other == 1 ? Keys.Owner2 : ZDOVars.s_owner, 424242L);
        box.NView.GetZDO().Set(other == 1 ? Keys.OwnerName2 : ZDOVars.s_ownerName, "Astrid");
        // Waits one frame before the owners and hover text are read back.
        yield return null;
        Check("both halves owned", box.Owner(0) != 0 && box.Owner(1) != 0 && box.Owner(0) != box.Owner(1));
        Check("still my half after the other is taken", box.MySide() == mine && box.IsCurrent());
        var hover = box.HoverText();
        _report.Add("hover both: " + Flat(hover));
        Check("hover names the other sleeper", hover.Contains("Astrid"));

        // Sides decides which half a player may have.
        Check("one player owns one half only", Sides.Pick(me, box.Owner(0), box.Owner(1), other) == mine);
        Check("a stranger finds the bed full", Sides.Pick(777, box.Owner(0), box.Owner(1), 0) == -1);

        // Interacting again gives the half up.
        box.Interact(p, false, true);
        yield return new WaitForSecondsRealtime(1f);
        Check("give up frees my half", box.Owner(mine) == 0 && box.Owner(other) == 424242,
            $"owners {box.Owner(0)}/{box.Owner(1)}");
        Check("give up clears my spawn point", !profile.HaveCustomSpawnPoint());

        // Claim again takes the now-free half.
        box.Interact(p, false, false);
        yield return new WaitForSecondsRealtime(1f);
        Check("claim again takes the free half", box.MySide() == mine && box.IsCurrent());
        box.NView.GetZDO().Set(other == 1 ? Keys.Owner2 : ZDOVars.s_owner, 0L);

        // The bunk's two lie points are stacked.
        var bunk = _beds[BedKind.Bunk];
        // The upper lie point must be more than 0.8 m above the lower one.
        Check("bunk decks are stacked", bunk.LiePoint(1).position.y - bunk.LiePoint(0).position.y > 0.8f,
            $"lower {bunk.LiePoint(0).localPosition} upper {bunk.LiePoint(1).localPosition}");
    }

    /// <summary>
    /// Reads each bed's own shelter for half 0. Exposure gives a cover fraction and a roof flag,
    /// and a bed counts as sleepable outdoors only with cover ≥ 0.8 and a roof. Box and Canopy must
    /// pass, Plank must fail, and the other kinds are only reported.
    /// </summary>
    IEnumerator ShelterAndHeat(Player p)
    {
        // Each bed's own shelter, then the same canopy with the shelter option off.
        foreach (var kind in BedKind.All)
        {
            _beds[kind].Exposure(0, out var cover, out var roof);
            var shut = cover >= 0.8f && roof;
            _report.Add($"exposure {kind.Key}: cover {cover:0.00} roof {roof} → sleepable outdoors {shut}");
            if (kind == BedKind.Box || kind == BedKind.Canopy)
                Check(kind.Key + " bed is its own shelter (shut)", shut, $"cover {cover:0.00} roof {roof}");
            else if (kind == BedKind.Plank)
                Check("plank bed in the open is exposed (must be False)", shut.ToString(), bool.FalseString);
        }
        // With OwnShelter off, the canopy must read as exposed. The option is set back to true at
        // once, so later steps run with it on.
        Cfg.OwnShelter.Value = false;
        _beds[BedKind.Canopy].Exposure(0, out var offCover, out var offRoof);
        Check("canopy without the shelter option is exposed (must be False)",
            (offCover >= 0.8f && offRoof).ToString(), bool.FalseString);
        Cfg.OwnShelter.Value = true;

        // Heat: the embers area is inside the Ember bed and outside the plank one.
        var ember = _beds[BedKind.Ember].transform.position;
        // A zero-radius query at the bed origin tests whether that exact point lies inside a Heat
        // effect area.
        Check("ember bed is warm", EffectArea.IsPointInsideArea(ember, EffectArea.Type.Heat, 0f) != null);
        var plank = _beds[BedKind.Plank].transform.position;
        Check("plank bed is not warm (must be False)", (EffectArea.IsPointInsideArea(plank, EffectArea.Type.Heat, 0f) != null).ToString(), bool.FalseString);
        // After each EmberHeat toggle, 0.6 s of real time passes before the check, giving the
        // change time to remove or restore the heat area.
        Cfg.EmberHeat.Value = false;
        yield return new WaitForSecondsRealtime(0.6f);
        Check("ember warmth off by config (must be False)",
            (EffectArea.IsPointInsideArea(ember, EffectArea.Type.Heat, 0f) != null).ToString(), "False");
        Cfg.EmberHeat.Value = true;
        yield return new WaitForSecondsRealtime(0.6f);
        Check("ember warmth back on", EffectArea.IsPointInsideArea(ember, EffectArea.Type.Heat, 0f) != null);
    }

    /// <summary>
    /// Night sleeping test on the Box bed. The player lies in their half beside a fire pit and a
    /// twin takes the other half. It then checks doors, shelter, the warm-together bonus, rested
    /// time with a partner and alone, getting up, the canopy curtains, and two sleepers on the
    /// plank bed.
    /// </summary>
    IEnumerator SleepTogether(Player p)
    {
        var box = _beds[BedKind.Box];
        // Relies on Halves having left this player holding a half of the Box bed.
        var mine = box.MySide();

        // A fire pit beside the box bed.
        var firePos = box.transform.TransformPoint(new Vector3(-2.6f, 0f, 1.6f));
        firePos.y = ZoneSystem.instance.GetGroundHeight(firePos);
        var fire = Instantiate(ZNetScene.instance.GetPrefab("fire_pit"), firePos, Quaternion.identity);
        // Time is set to 0.8 and ghost mode is turned off before lying down. After three seconds
        // the report records whether sleep is allowed, and whether the player is sensed and wet.
        EnvMan.instance.m_debugTime = 0.8f;
        p.SetGhostMode(false);
        Stand(p, box.transform.TransformPoint(new Vector3(-2f, 0f, 0f)));
        yield return new WaitForSecondsRealtime(3f);
        _report.Add($"can sleep {EnvMan.CanSleep()} sensed {p.IsSensed()} wet {p.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet)} heat {EffectArea.IsPointInsideArea(box.transform.position, EffectArea.Type.Heat, 0f) != null}");

        // Interacting with the half the player already holds makes them lie down there. Time goes
        // back to 0.4 straight after.
        box.Interact(p, false, false);
        EnvMan.instance.m_debugTime = 0.4f;
        yield return new WaitForSecondsRealtime(0.5f);
        // AttachedTo returns the bed and the half the player is attached to; both must match this
        // bed and half.
        Check("lying in my half", p.InBed() && DoubleBed.AttachedTo(p, out var side) == box && side == mine,
            $"inBed {p.InBed()} attached {p.IsAttached()}");

        // A second sleeper in the other half.
        var other = 1 - mine;
        // Twin puts a real sleeping body in the other half. After 2.5 s, Occupied must return that
        // body.
        var partner = Twin(box, other);
        yield return new WaitForSecondsRealtime(2.5f);
        Check("second sleeper is on the other half", box.Occupied(other) == partner);

        // Body position relative to the bed on both halves.
        LieReport("me", p, box);
        LieReport("partner", partner, box);

        // Doors: closed while lying in, and lying in a shut box counts as shelter.
        Check("doors shut while someone lies inside", box.Closedness > 0.99f, $"closed {box.Closedness:0.00}");
        Check("lying in the shut box counts as shelter", p.InShelter(), $"cover {p.m_coverPercentage:0.00} roof {p.m_underRoof}");
        yield return new WaitForSecondsRealtime(2.5f);

        // Warm together: the sleeper in the other half is found.
        var baseComfort = p.GetComfortLevel();
        _report.Add($"attached {DoubleBed.AttachedTo(p, out var mySide) != null} side {mySide} other occupied {box.Occupied(1 - mine)?.GetPlayerName()} warm cfg {Cfg.WarmTogether.Value}");
        // BonusFor must return exactly one level and give the twin's name as the partner through
        // its out string.
        Check("warm together finds the partner",
            WarmTogether.BonusFor(p, out var heat) == 1 && heat == "Astrid", $"partner {heat}");
        yield return StartCoroutine(MainShot("s01_box_shut",
            Look(box.transform.position + Vector3.up * 1f, bearing: 115f, dist: 4.2f, height: 1.6f)));

        // Waking with the other half occupied adds one comfort level.
        p.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectRested, true);
        p.SetSleeping(true);
        yield return null;
        p.SetSleeping(false);
        yield return null;
        var rested = p.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
        float ttl = rested != null ? rested.m_ttl : -1f;
        Check("waking together adds comfort", WarmTogether.LastBonus == 1,
            $"bonus {WarmTogether.LastBonus} partner {WarmTogether.LastPartner}");
        // The expected duration is the rested time for one more comfort level, within one second.
        // Example: base comfort 5 expects Tuning.RestedSeconds(6).
        Check("rested lasts one comfort level longer",
            Mathf.Abs(ttl - (float)Tuning.RestedSeconds(baseComfort + 1)) < 1f,
            $"ttl {ttl:0} comfort {baseComfort} expected {Tuning.RestedSeconds(baseComfort + 1):0}");

        // Alone: no bonus.
        if (partner != null)
        {
            partner.AttachStop();
            ZNetScene.instance.Destroy(partner.gameObject);
        }
        yield return new WaitForSecondsRealtime(0.5f);
        p.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectRested, true);
        p.SetSleeping(true);
        yield return null;
        p.SetSleeping(false);
        yield return null;
        rested = p.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
        Check("alone: no bonus (must be 0)", WarmTogether.LastBonus.ToString(), "0");
        _report.Add($"rested alone ttl {(rested != null ? rested.m_ttl : -1f):0} comfort {p.GetComfortLevel()}");

        // Getting up: in front of the bed, and the doors open again.
        p.AttachStop();
        yield return new WaitForSecondsRealtime(2f);
        var localAfter = box.transform.InverseTransformPoint(p.transform.position);
        Check("gets up in front of the box bed", localAfter.x < -1.2f && !p.InBed(), $"local {localAfter} {DoubleBed.LastDetach}");
        yield return new WaitForSecondsRealtime(1.5f);
        Check("doors open again", box.Closedness < 0.01f, $"closed {box.Closedness:0.00}");
        // Removes the fire and sets time back to 0.36 and ghost mode back on, as Bedroom had them.
        ZNetScene.instance.Destroy(fire);
        EnvMan.instance.m_debugTime = 0.36f;
        p.SetGhostMode(true);

        // Canopy: lying on it draws the curtains.
        var canopy = _beds[BedKind.Canopy];
        // Attaches straight to the canopy's first lie point with the attach_bed animation,
        // bypassing Interact. The curtains are checked 2.5 s later.
        p.AttachStart(canopy.LiePoint(0), canopy.gameObject, true, true, false, "attach_bed", new Vector3(0f, 0.5f, 0f), null);
        yield return new WaitForSecondsRealtime(2.5f);
        Check("curtains drawn round a sleeper", canopy.Closedness > 0.99f);
        yield return StartCoroutine(MainShot("s02_canopy_drawn",
            Look(canopy.transform.position + Vector3.up * 1.1f, bearing: 145f, dist: 4.8f, height: 2f)));
        p.AttachStop();
        yield return new WaitForSecondsRealtime(2f);

        // Two sleepers on the plank bed.
        var plank = _beds[BedKind.Plank];
        // The player lies on half 0 and a twin on half 1. After 4.5 s both poses are logged and
        // two shots are taken, one at an angle and one nearly from above.
        p.AttachStart(plank.LiePoint(0), plank.gameObject, true, true, false, "attach_bed", new Vector3(0f, 0.5f, 0f), null);
        var twin2 = Twin(plank, 1);
        yield return new WaitForSecondsRealtime(4.5f);
        LieReport("plank me", p, plank);
        LieReport("plank partner", twin2, plank);
        yield return StartCoroutine(MainShot("s03_plank_two",
            Look(plank.transform.position + Vector3.up * 0.6f, bearing: 160f, dist: 3.6f, height: 2.6f)));
        yield return StartCoroutine(MainShot("s04_plank_two_top",
            Look(plank.transform.position + Vector3.up * 0.5f, bearing: 180f, dist: 1.2f, height: 4.2f)));
        // Twin can return null, so cleanup checks for it before detaching and destroying.
        if (twin2 != null)
        {
            twin2.AttachStop();
            ZNetScene.instance.Destroy(twin2.gameObject);
        }
        p.AttachStop();
        yield return new WaitForSecondsRealtime(1f);
    }

    // Hips and head in the bed's local frame, the lying animation flag, and whether the body is drawn.
    void LieReport(string who, Player p, DoubleBed bed)
    {
        if (p == null) { _report.Add($"lie {who}: none"); return; }
        var anim = p.GetComponentInChildren<Animator>();
        var hips = anim != null ? anim.GetBoneTransform(HumanBodyBones.Hips) : null;
        var head = anim != null ? anim.GetBoneTransform(HumanBodyBones.Head) : null;
        var body = p.GetComponentInChildren<SkinnedMeshRenderer>();
        _report.Add($"lie {who}: hips {(hips != null ? bed.transform.InverseTransformPoint(hips.position).ToString() : "-")} head {(head != null ? bed.transform.InverseTransformPoint(head.position).ToString() : "-")} bool {anim?.GetBool("attach_bed")} drawn {body != null && body.enabled && body.gameObject.activeInHierarchy}");
    }

    // A real sleeping body in one half: warmth, rest and the sensed state all depend on it.
    Player Twin(DoubleBed bed, int side)
    {
        var go = Instantiate(ZNetScene.instance.GetPrefab("Player"), bed.SpawnPoint(side) + Vector3.up, Quaternion.identity);
        var twin = go.GetComponent<Player>();
        try
        {
            // Logs whether the new player has a ZDO, owns it, and has its animation and collider
            // parts, before the lines below rely on them.
            _report.Add($"twin: zdo {twin.m_nview?.GetZDO() != null} owner {twin.m_nview?.IsOwner()} zanim {twin.m_zanim != null} collider {twin.m_collider != null}");
            twin.m_nview.GetZDO().Set(ZDOVars.s_playerName, "Astrid");
            var anim = twin.GetComponentInChildren<Animator>();
            // AlwaysAnimate keeps the pose updating even when the body is not being rendered.
            if (anim != null) anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            twin.AttachStart(bed.LiePoint(side), bed.gameObject, true, true, false, "attach_bed", new Vector3(0f, 0.5f, 0f), null);
            if (anim != null) anim.SetBool("attach_bed", true);
            // The wakeup flag is cleared in both the ZDO and the animator, so the twin stays in
            // the lying state.
            twin.m_nview.GetZDO().Set(ZDOVars.s_wakeup, false);
            if (anim != null) anim.SetBool("wakeup", false);
            twin.transform.SetPositionAndRotation(bed.LiePoint(side).position, bed.LiePoint(side).rotation);
            // A kinematic body and a disabled Player component leave the twin exactly where it was
            // snapped.
            twin.m_body.isKinematic = true;
            twin.enabled = false;
        }
        catch (Exception e) { _report.Add("twin failed: " + e); }
        return twin;
    }

    // Colours: dyeing a built bed, the colour chosen while placing, and the hammer's ghost.
    IEnumerator Colours(Player p)
    {
        // Dye a blanket round and read the shader colour back.
        var bed = _beds[BedKind.Plank];
        var before = bed.ColorId;
        // Palette.Next(before, 1) is the next colour id. After half a second the stored ColorId
        // must equal it, and the first wool renderer must use Mats.Wool for that id.
        bed.RequestColor(Palette.Next(before, 1));
        yield return new WaitForSecondsRealtime(0.5f);
        Check("dyeing changes the stored colour", bed.ColorId == Palette.Next(before, 1), $"{before} → {bed.ColorId}");
        var blanket = bed.GetComponentsInChildren<Renderer>().FirstOrDefault(r => Mats.IsWool(r.sharedMaterial));
        Check("blanket shows the colour", blanket != null && blanket.sharedMaterial == Mats.Wool(bed.ColorId));

        // Selection ghost and a freshly placed piece: two ways the colour must arrive.
        Selection.SetColorFor(BedKind.Jarl, 8);
        var placing = AccessTools.Property(typeof(Selection), "Placing");
        placing.SetValue(null, true);
        var pos = _room + new Vector3(0f, 0f, 8f);
        pos.y = ZoneSystem.instance.GetGroundHeight(pos);
        var placed = Instantiate(ZNetScene.instance.GetPrefab(BedKind.Jarl.Prefab), pos, Quaternion.identity);
        placing.SetValue(null, false);
        // m_forceDisableInit around the second Instantiate gives a copy whose ZNetView does not
        // initialise, and DoubleBed reports it as IsGhost. It is reset at once so later spawns
        // initialise normally.
        ZNetView.m_forceDisableInit = true;
        var ghost = Instantiate(ZNetScene.instance.GetPrefab(BedKind.Jarl.Prefab), pos + new Vector3(4f, 0f, 0f), Quaternion.identity);
        ZNetView.m_forceDisableInit = false;
        yield return new WaitForSecondsRealtime(0.5f);

        Check("a new bed takes the colour chosen while placing", placed.GetComponent<DoubleBed>().ColorId.ToString(), "8");

        var gb = ghost.GetComponent<DoubleBed>();
        var blanket2 = ghost.GetComponentsInChildren<Renderer>().FirstOrDefault(r => Mats.IsWool(r.sharedMaterial));
        Check("the ghost shows the chosen colour", gb.IsGhost && blanket2 != null && blanket2.sharedMaterial == Mats.Wool(8));
        // The ghost is removed with a plain Destroy. The placed bed, a network object, is removed
        // through ZNetScene.
        Destroy(ghost);
        ZNetScene.instance.Destroy(placed);

        // Hammer preview: select a bed, bring the strip up, and the ghost follows it.
        p.SetGhostMode(true);
        var inv = p.GetInventory();
        inv.AddItem(ObjectDB.instance.GetItemPrefab("Hammer"), 1);
        var hammer = inv.GetAllItems().First(i => i.m_dropPrefab != null && i.m_dropPrefab.name == "Hammer");
        p.EquipItem(hammer, true);
        var station = ZNetScene.instance.GetPrefab("piece_workbench");
        var bench = Instantiate(station, p.transform.position + p.transform.forward * 3f, Quaternion.identity);
        yield return new WaitForSecondsRealtime(1f);
        p.AddKnownStation(bench.GetComponent<CraftingStation>());
        p.UpdateAvailablePiecesList();

        var canopy = ZNetScene.instance.GetPrefab(BedKind.Canopy.Prefab).GetComponent<Piece>();
        // GetPieceIndex finds the canopy's index and category in the hammer table. When found, the
        // category is selected first and then the piece, which brings up the placement ghost.
        var selected = p.m_buildPieces != null && p.m_buildPieces.GetPieceIndex(canopy, out var sel, out var cat);
        if (selected)
        {
            p.m_buildPieces.GetPieceIndex(canopy, out var iSel, out var iCat);
            p.SetBuildCategory(iCat);
            p.SetSelectedPiece(iSel);
        }
        yield return new WaitForSecondsRealtime(1f);
        // Selection.Active must report a bed selection. PaletteHud.Shown must be non-empty, and it
        // doubles as the detail text.
        Check("bed selected in the hammer", selected && Selection.Active(out _), $"selected {selected} place mode {p.InPlaceMode()}");
        Check("the colour strip shows", PaletteHud.Shown.Length > 0, PaletteHud.Shown);

        Selection.SetColor(5);
        yield return new WaitForSecondsRealtime(0.3f);
        var ghost2 = p.m_placementGhost;
        // The ghost's blanket is found by a renderer name containing _Wool_ rather than through
        // Mats.IsWool.
        var gBlanket = ghost2 != null ? ghost2.GetComponentsInChildren<Renderer>().FirstOrDefault(r => r.name.Contains("_Wool_")) : null;
        Check("the hammer's ghost shows the chosen colour", Selection.Color == 5 && gBlanket != null && gBlanket.sharedMaterial == Mats.Wool(5),
            $"ghost {ghost2?.name} wool {gBlanket?.sharedMaterial?.name}");

        // A comfort change in the config reaches beds already built.
        var savedComfort = _beds[BedKind.Plank].GetComponent<Piece>().m_comfort;
        BedKind.Plank.Comfort.Value = 2;
        Check("a comfort change reaches beds already built",
            _beds[BedKind.Plank].GetComponent<Piece>().m_comfort == 2);
        BedKind.Plank.Comfort.Value = savedComfort;

        // Shot uses the game's own camera and keeps the HUD, so the colour strip appears in the
        // image.
        yield return StartCoroutine(Shot("h01_placing_palette"));

        p.UnequipItem(hammer, true);
        ZNetScene.instance.Destroy(bench);
        p.SetGhostMode(true);

        // Every palette colour on the plank bed.
        for (var i = 0; i < Palette.All.Length; i++)
        {
            bed.RequestColor(i);
            yield return new WaitForSecondsRealtime(0.3f);
            yield return StartCoroutine(MainShot($"c{i:00}_{Palette.All[i].Key}",
                Look(bed.transform.position + Vector3.up * 0.5f, bearing: 150f, dist: 3.4f, height: 2f)));
        }
    }

    /// <summary>
    /// Entry point. It returns without doing anything unless DOUBLEBEDS_SELFTEST names a folder.
    /// </summary>
    public static void TryStart(GameObject host)
    {
        var dir = Environment.GetEnvironmentVariable("DOUBLEBEDS_SELFTEST");
        if (string.IsNullOrEmpty(dir)) return;
        // Keep running without focus.
        Application.runInBackground = true;

        // Never touch the user's real saves: a test world must run under an explicit scratch
        // -savedir (both game and server write characters, worlds and logs there).
        var args = Environment.GetCommandLineArgs();
        // Arguments are scanned in pairs, so a final -savedir with no value after it is ignored.
        // Every -savedir followed by a non-empty path creates that folder and becomes the save
        // path.
        var scoped = false;
        for (var i = 0; i < args.Length - 1; i++)
            if (args[i] == "-savedir" && !string.IsNullOrEmpty(args[i + 1]))
            { Directory.CreateDirectory(args[i + 1]); Utils.SetSaveDataPath(args[i + 1]); scoped = true; }

        if (!scoped)
        {
            DoubleBedsPlugin.Log.LogError("Self test needs -savedir <scratch folder>; not starting it.");
            return;
        }

        // The component is added only after a scratch save path is set. Its output folder is
        // assigned before Start runs.
        host.AddComponent<SelfTest>()._out = dir;
    }

    /// <summary>
    /// Reads DOUBLEBEDS_SELFTEST_&lt;name&gt;. Only the exact text "1" turns a flag on, and an
    /// unset variable counts as off.
    /// </summary>
    static bool Flag(string name) =>
        (Environment.GetEnvironmentVariable("DOUBLEBEDS_SELFTEST_" + name) ?? "") == "1";

    void Start()
    {
        // The invariant culture makes formatted numbers such as {cover:0.00} use a dot on any
        // system locale.
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Directory.CreateDirectory(_out);
        // OnLog copies every error and exception the game logs into the report, stack trace
        // included. Run unsubscribes it before quitting.
        Application.logMessageReceived += OnLog;
        StartCoroutine(Run());
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
            _report.Add($"[{type}] {condition}\n{stackTrace}");
    }

    IEnumerator Run()
    {
        // Waits up to ten minutes of real time for the start menu and item database. After the
        // deadline it carries on even if they are still missing.
        var deadline = Time.realtimeSinceStartup + 600f;
        while ((FejdStartup.instance == null || ObjectDB.instance == null) && Time.realtimeSinceStartup < deadline)
            yield return null;
        // Give the main menu a moment.
        yield return new WaitForSecondsRealtime(4f);

        // Without WORLD, only the result line is written. In a world one scenario runs, checked in
        // order: RESEARCH, then RESEARCH2, then POSE, and Bedroom otherwise. None runs if no
        // player spawned.
        if (Flag("WORLD"))
        {
            yield return StartCoroutine(Safe(EnterWorld()));
            if (Player.m_localPlayer != null)
            {
                if (Flag("RESEARCH")) yield return StartCoroutine(Safe(Research()));
                else if (Flag("RESEARCH2")) yield return StartCoroutine(Safe(Research2()));
                else if (Flag("POSE")) yield return StartCoroutine(Safe(Pose()));
                else yield return StartCoroutine(Safe(Bedroom()));
            }
        }

        // Writes the final tally and flushes it. Logging is unhooked, and the application quits
        // half a second later.
        _report.Add($"RESULT pass {_pass} fail {_fail}");
        Flush();
        Application.logMessageReceived -= OnLog;
        yield return new WaitForSecondsRealtime(0.5f);
        Application.Quit();
    }

    /// <summary>
    /// Every output line in order. Flush rewrites the whole file from it each time, so report.txt
    /// always holds everything so far.
    /// </summary>
    readonly List<string> _report = new();

    /// <summary>
    /// Steps the inner coroutine by hand so that MoveNext can sit inside a try/catch, which cannot
    /// contain a yield return. An exception is logged with its stack, counted as one failure, and
    /// ends only this inner routine. Anything it yields, including nested coroutines and waits, is
    /// passed on to Unity unchanged.
    /// </summary>
    IEnumerator Safe(IEnumerator inner)
    {
        for (; ; )
        {
            object step;
            try
            {
                if (!inner.MoveNext()) break;
                step = inner.Current;
            }
            catch (Exception e)
            {
                _report.Add("step failed: " + e);
                _fail++;
                break;
            }
            yield return step;
        }
    }

    /// <summary>
    /// Overwrites report.txt with the full list each time.
    /// </summary>
    void Flush() => File.WriteAllLines(Path.Combine(_out, "report.txt"), _report);

    void Check(string what, string actual, string expected)
    {
        // Exact string equality. Booleans are compared as text against bool.FalseString, or
        // "False", which gives the expected value readable in the report.
        var ok = actual == expected;
        if (ok) _pass++; else _fail++;
        _report.Add((ok ? "PASS " : "FAIL ") + what + ": " + actual + " (expected " + expected + ")");
    }

    void Check(string what, bool ok, string detail = "")
    {
        if (ok) _pass++; else _fail++;
        // The detail follows a colon only when it is non-empty.
        _report.Add((ok ? "PASS " : "FAIL ") + what + (detail.Length > 0 ? ": " + detail : ""));
    }

    /// <summary>
    /// Creates and saves a local character profile and a local world record, makes this process the
    /// server, and switches to the main scene. It then waits up to five minutes for a local player
    /// that is no longer teleporting, plus six seconds. A player that never spawns is only
    /// reported; Run checks for the player itself.
    /// </summary>
    IEnumerator EnterWorld()
    {
        var startup = FejdStartup.instance;
        if (startup == null)
        {
            _report.Add("world: no FejdStartup");
            yield break;
        }

        // A throwaway character, saved so the game can load it.
        var profile = new PlayerProfile("bedtester", FileHelpers.FileSource.Local) { m_firstSpawn = false };
        profile.SetName("Sleeper");
        profile.Save();
        Game.SetProfile("bedtester", FileHelpers.FileSource.Local);

        var name = "DoubleBedsTest";
        var world = new World(name, "HQ7GnTiegh") { m_fileSource = FileHelpers.FileSource.Local };
        world.SaveWorldFWLData(DateTime.Now);
        startup.m_world = world;
        startup.m_startingWorld = true;
        ZNet.SetServer(true, false, false, world.m_name, "", world);
        ZNet.ResetServerHost();
        startup.TransitionToMainScene();
        _report.Add("world: loading " + name + " seed " + world.m_seedName);

        var deadline = Time.realtimeSinceStartup + 300f;
        // The loop also waits for ZNetScene, which every later spawn needs.
        while ((Player.m_localPlayer == null || ZNetScene.instance == null || Player.m_localPlayer.IsTeleporting())
               && Time.realtimeSinceStartup < deadline)
            yield return null;

        if (Player.m_localPlayer == null)
        {
            _report.Add("world: player never spawned");
            yield break;
        }
        yield return new WaitForSecondsRealtime(6f);
        _report.Add("world: spawned at " + Player.m_localPlayer.transform.position);
    }

    // Put the player on the terrain at a point, at rest.
    static void Stand(Player p, Vector3 at)
    {
        // Puts the player 0.1 m above the ground. Both the transform and the rigidbody position
        // are set and the velocity zeroed, so the physics body does not carry earlier motion into
        // the new spot.
        at.y = ZoneSystem.instance.GetGroundHeight(at) + 0.1f;
        p.transform.position = at;
        p.m_body.position = at;
        p.m_body.linearVelocity = Vector3.zero;
    }

    // Empty test field: remove anything the seed placed near the room.
    void ClearArea(Vector3 c, float r)
    {
        // Considers only valid network objects within r metres horizontally, and skips players.
        // Each matching object is removed through its ZNetView, and the total goes into the
        // report.
        var removed = 0;
        foreach (var nview in FindObjectsByType<ZNetView>(FindObjectsSortMode.None))
        {
            if (nview == null || !nview.IsValid()
                || nview.GetComponent<Player>() != null
                || Utils.DistanceXZ(nview.transform.position, c) > r)
                continue;
            // Only trees, logs, rocks, ores, pickables and creatures; built pieces stay.
            if (nview.GetComponent<TreeBase>() || nview.GetComponent<TreeLog>() ||
                nview.GetComponent<Destructible>() || nview.GetComponent<MineRock>() ||
                nview.GetComponent<MineRock5>() || nview.GetComponent<Pickable>() ||
                nview.GetComponent<Character>())
            {
                nview.Destroy();
                removed++;
            }
        }
        _report.Add($"workshop: cleared {removed} objects");
    }

    // A spot in the meadows at least 40 m from `from`, well above water, with the ground within
    // 12 m no more than 1.6 m higher or lower; widens the ring until something fits.
    Vector3 FlatSpot(Vector3 from)
    {
        // Rings run from 40 m to 292 m in 8 m steps, each with 24 directions 15° apart. A
        // candidate must be Meadows and more than 2 m above water. Then 12 directions 30° apart at
        // 4, 8 and 12 m, 36 samples in all, must each be more than 1.5 m above water and within
        // 1.6 m of the centre height. If no candidate passes, the result is 40 m along +X from the
        // start, at its height.
        var water = ZoneSystem.instance.m_waterLevel;
        for (var radius = 40f; radius < 300f; radius += 8f)
        for (var a = 0; a < 24; a++)
        {
            var ang = a * Mathf.PI * 2f / 24f;
            var c = new Vector3(from.x + Mathf.Cos(ang) * radius, 0f, from.z + Mathf.Sin(ang) * radius);
            if (WorldGenerator.instance.GetBiome(c) != Heightmap.Biome.Meadows)
                continue;
            var y = ZoneSystem.instance.GetGroundHeight(c);
            var flat = y > water + 2f;
            for (var i = 0; i < 12 && flat; i++)
            {
                var o = i * Mathf.PI / 6f;
                foreach (var d in new[] { 4f, 8f, 12f })
                {
                    var ny = ZoneSystem.instance.GetGroundHeight(c + new Vector3(Mathf.Cos(o), 0f, Mathf.Sin(o)) * d);
                    flat &= ny > water + 1.5f && Mathf.Abs(ny - y) < 1.6f;
                }
            }
            if (flat) return new Vector3(c.x, y, c.z);
        }
        _report.Add("workshop: no flat spot found");
        return from + new Vector3(40f, 0f, 0f);
    }

    // Camera pose: looking at `target` from `dist` away, rotated `bearing` degrees round Y.
    static Pose Look(Vector3 target, float bearing, float dist, float height)
    {
        // Example: bearing 180 turns forward into (0, 0, −1). With dist 16 and height 9, the
        // camera sits 16 m on −Z and 9 m up from the target and looks back at it.
        var pos = target + Quaternion.Euler(0f, bearing, 0f) * Vector3.forward * dist + Vector3.up * height;
        return new Pose(pos, Quaternion.LookRotation(target - pos));
    }

    // Main camera posed by hand and captured to PNG; the game's camera control is paused and
    // the HUD hidden meanwhile.
    IEnumerator MainShot(string name, Pose pose, float fovDeg = 50f)
    {
        // Without a main camera nothing is captured. The game camera is disabled so it does not
        // move the pose back, and the HUD is hidden for the shot.
        var main = Utils.GetMainCamera();
        var gc = GameCamera.instance;
        if (main == null) { _report.Add("mainshot: no camera"); yield break; }
        if (gc != null) gc.enabled = false;
        if (Hud.instance != null) Hud.instance.m_userHidden = true;
        main.transform.SetPositionAndRotation(pose.position, pose.rotation);
        var gotFov = main.fieldOfView;
        main.fieldOfView = fovDeg;
        // Two frames after posing, and then end of frame, before the capture. CaptureScreenshot
        // takes the image at the end of a frame, so the field of view, camera control and HUD are
        // restored only two frames later.
        yield return null;
        yield return null;
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(Path.Combine(_out, name + ".png"));
        yield return null;
        yield return null;
        main.fieldOfView = gotFov;
        if (gc != null) gc.enabled = true;
        if (Hud.instance != null) Hud.instance.m_userHidden = false;
    }

    /// <summary>
    /// Captures whatever is on screen, HUD and the game's own camera pose included.
    /// </summary>
    IEnumerator Shot(string name)
    {
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(Path.Combine(_out, name + ".png"));
        yield return null;
        yield return null;
    }

    // GPU asset texture to an RGBA PNG on disk.
    static void SavePng(Texture tex, string path)
    {
        // Blitting into a temporary ARGB32 render target and reading it back also works for
        // textures the CPU cannot read. The previously active target is restored before the
        // temporary one is released.
        var rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(tex, rt);
        var prev = RenderTexture.active;
        RenderTexture.active = rt;
        var outTex = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
        outTex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        outTex.Apply();
        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);
        File.WriteAllBytes(path, EncodePng(outTex));
        Destroy(outTex);
    }

    static byte[] EncodePng(Texture2D tex)
    {
        // EncodeToPNG is found through reflection in the ImageConversion module. If it cannot be
        // found, an empty array is returned and SavePng writes a zero-byte file.
        var t = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
        var m = t?.GetMethod("EncodeToPNG", new[] { typeof(Texture2D) });
        return m != null ? (byte[])m.Invoke(null, new object[] { tex }) : Array.Empty<byte>();
    }

    /// <summary>
    /// Turns newlines into '|' so multi-line hover text fits on one report line; null becomes the
    /// text "null".
    /// </summary>
    static string Flat(string s) => s?.Replace('\n', '|') ?? "null";

    // Lying poses: the vanilla bed over the first seconds, then two sleepers on the plank bed.
    IEnumerator Pose()
    {
        // Uses a smaller cleared area than Bedroom, 20 m, with only the vanilla bed and a plank
        // bed beside it 3.5 m along +X.
        var p = Player.m_localPlayer;
        p.SetGodMode(true);
        EnvMan.instance.m_debugTimeOfDay = true;
        EnvMan.instance.m_debugTime = 0.42f;
        EnvMan.instance.m_debugEnv = "Clear";
        if (ClutterSystem.instance != null)
        {
            ClutterSystem.instance.m_amountScale = 0.1f;
            ClutterSystem.instance.ClearAll();
        }

        var spot = FlatSpot(p.transform.position);
        Stand(p, spot + new Vector3(0f, 0f, -6f));
        yield return new WaitForSecondsRealtime(2f);
        ClearArea(spot, 20f);
        foreach (var raven in FindObjectsByType<Raven>(FindObjectsSortMode.None))
            Destroy(raven.gameObject);
        spot.y = ZoneSystem.instance.GetGroundHeight(spot) + 0.02f;

        // Vanilla bed, and the plank bed beside it.
        var vanilla = Instantiate(ZNetScene.instance.GetPrefab("bed"), spot, Quaternion.Euler(0f, 180f, 0f));
        var spot2 = spot + new Vector3(3.5f, 0f, 0f);
        spot2.y = ZoneSystem.instance.GetGroundHeight(spot2) + 0.02f;
        var plank = Instantiate(ZNetScene.instance.GetPrefab(BedKind.Plank.Prefab), spot2, Quaternion.Euler(0f, 180f, 0f)).GetComponent<DoubleBed>();
        yield return new WaitForSecondsRealtime(2f);

        // The vanilla pose at 1, 3, 6 and 10 seconds.
        var vanillaBed = vanilla.GetComponent<Bed>();
        p.AttachStart(vanillaBed.m_spawnPoint, vanilla, true, true, false, "attach_bed", new Vector3(0f, 0.5f, 0f), null);
        var waited = 0f;
        // The waits are incremental, 1 s and then 2, 3 and 4 s more. Poses and shots are therefore
        // taken 1, 3, 6 and 10 s after lying down.
        foreach (var t in new[] { 1f, 3f, 6f, 10f })
        {
            yield return new WaitForSecondsRealtime(t - waited);
            waited = t;
            PoseReport($"vanilla t{t:0}", p, vanilla.transform);
            yield return StartCoroutine(MainShot($"p_vanilla_{t:00}",
                Look(spot + Vector3.up * 0.5f, bearing: 120f, dist: 3.2f, height: 1.4f)));
        }
        p.AttachStop();
        yield return new WaitForSecondsRealtime(1f);

        // Me and a sleeping twin on the plank bed.
        p.AttachStart(plank.LiePoint(0), plank.gameObject, true, true, false, "attach_bed", new Vector3(0f, 0.5f, 0f), null);
        // A twin takes half 1 of the plank bed while the player lies in half 0. Both poses are
        // logged after six seconds, then shots are taken at an angle and from the side.
        var twin = Twin(plank, 1);
        var anim = twin.GetComponentInChildren<Animator>();
        twin.m_nview.GetZDO().Set(ZDOVars.s_wakeup, false);
        if (anim != null) anim.SetBool("wakeup", false);
        yield return new WaitForSecondsRealtime(6f);
        PoseReport("plank me", p, plank.transform);
        PoseReport("plank twin", twin, plank.transform);
        yield return StartCoroutine(MainShot("p_plank_two",
            Look(spot2 + Vector3.up * 0.5f, bearing: 160f, dist: 3.4f, height: 2.2f)));
        yield return StartCoroutine(MainShot("p_plank_side",
            Look(spot2 + Vector3.up * 0.5f, bearing: 90f, dist: 3.4f, height: 1.2f)));
        Flush();
    }

    void PoseReport(string who, Player p, Transform bed)
    {
        // Like LieReport but adds the left foot and the player's root, all in the given bed
        // transform's local frame.
        var anim = p.GetComponentInChildren<Animator>();
        var hips = anim != null ? anim.GetBoneTransform(HumanBodyBones.Hips) : null;
        var head = anim != null ? anim.GetBoneTransform(HumanBodyBones.Head) : null;
        var foot = anim != null ? anim.GetBoneTransform(HumanBodyBones.LeftFoot) : null;
        _report.Add($"POSE {who}: hips {(hips != null ? bed.InverseTransformPoint(hips.position).ToString() : "-")} head {(head != null ? bed.InverseTransformPoint(head.position).ToString() : "-")} foot {(foot != null ? bed.InverseTransformPoint(foot.position).ToString() : "-")} root {bed.InverseTransformPoint(p.transform.position)}");
    }

    /// <summary>
    /// Lowercase fragments. Research counts a prefab as likely furniture when its lowercased name
    /// contains any of them.
    /// </summary>
    static readonly string[] Keywords =
    {
        "bed", "rug", "banner", "cloth", "curtain", "carpet", "dvergr", "throne",
        "chair", "bench", "lantern", "brazier", "blackmarble", "ashwood", "grausten",
        "piece_table", "pillow", "sign", "fire_pit", "hearth", "bonfire", "stool",
        "hanging", "chest", "goblin",
    };

    // Material and texture names whose textures are saved.
    static readonly string[] TexWanted =
    {
        "darkwood", "Darkwood", "roundlog", "RoundLog", "bark", "Bark", "finewood", "FineWood",
        "flametal", "Flametal", "iron", "Iron", "silver", "Silver", "linen", "Linen",
        "wool", "Wool", "glowing_coal", "grausten", "Grausten", "ember", "lava", "Lava",
        "woodchest", "goblin",
    };

    /// <summary>
    /// Research dump. It logs every likely furniture prefab with its parts and some textures, a
    /// fixed list of crafting items and stations, the player capsule and reach, and the Rested
    /// tuning. Then it runs the research photo field.
    /// </summary>
    IEnumerator Research()
    {
        var z = ZNetScene.instance;
        var texDir = Path.Combine(_out, "tex");
        Directory.CreateDirectory(texDir);
        // Shared across all prefabs, so a texture used by several prefabs is written only once.
        var savedTex = new HashSet<string>();

        // Every likely furniture prefab, sorted by name.
        foreach (var go in z.m_prefabs.Where(x => x != null).OrderBy(x => x.name))
        {
            var n = go.name.ToLowerInvariant();
            var isBed = go.GetComponent<Bed>() != null;
            var piece = go.GetComponent<Piece>();
            // True for the Furniture category or any positive comfort, whatever the comfort group.
            var isComfortGroup = piece != null && (piece.m_category == Piece.PieceCategory.Furniture || piece.m_comfort > 0);
            var likely = isBed || isComfortGroup || Keywords.Any(k => n.Contains(k));
            if (!likely) continue;

            // Textures are saved only for beds and for names containing one of the listed
            // fragments; all other likely prefabs are dumped without textures.
            DumpPiece(go, textures: isBed || n.Contains("rug") || n.Contains("banner") || n.Contains("cloth")
                                     || n.Contains("bed") || n.Contains("carpet") || n.Contains("dvergr") || n.Contains("curtain"),
                texDir, savedTex);
        }

        // Crafting materials: display name, token and stack size.
        foreach (var name in new[] { "Wood", "FineWood", "RoundLog", "ElderBark", "YggdrasilWood",
                     "Blackwood", "Stone", "BlackMarble", "Grausten", "DeerHide", "LeatherScraps",
                     "TrollHide", "WolfPelt", "LoxPelt", "ScaleHide", "AskHide", "AsksvinHide",
                     "Feathers", "LinenThread", "JuteRed", "JuteBlue", "Copper", "Tin", "Bronze",
                     "BronzeNails", "Iron", "IronNails", "Silver", "BlackMetal", "FlametalNew",
                     "Flametal", "Coal", "Resin", "Tar", "Crystal", "SurtlingCore", "Eitr",
                     "Carapace", "MoltenCore", "CharredCogwheel", "CeramicPlate", "Thunderstone",
                     "DragonEgg", "BoneFragments", "Guck", "Chitin", "Obsidian", "FreezeGland",
                     "DvergrNeedle", "Sap", "Bilebag", "CelestialFeather", "Honey", "Flax",
                     "Barley", "SilkReel", "GoldCoins" })
        {
            var prefab = ObjectDB.instance.GetItemPrefab(name);
            var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            // A name that does not resolve to an item with an ItemDrop is reported as missing.
            _report.Add(item == null ? $"ITEM {name}: missing"
                        : $"ITEM {name}: '{Localization.instance.Localize(item.m_itemData.m_shared.m_name)}' token {item.m_itemData.m_shared.m_name} stack {item.m_itemData.m_shared.m_maxStackSize}");
        }

        // Crafting stations that the recipes might need
        foreach (var name in new[] { "piece_workbench", "forge", "piece_stonecutter", "piece_artisanstation", "blackforge", "piece_magetable", "piece_preptable" })
        {
            var station = z.GetPrefab(name)?.GetComponent<CraftingStation>();
            _report.Add($"STATION {name}: {station?.m_name ?? "missing"}");
        }

        // Player capsule (for deciding whether a lying body fits the bed).
        var player = Player.m_localPlayer;
        var col = player.GetComponent<CapsuleCollider>();
        _report.Add($"PLAYER capsule r {col?.radius} h {col?.height} c {col?.center} maxPlace {player.m_maxPlaceDistance} interact {player.m_maxInteractDistance}");
        // The Rested base duration and the extra time per comfort level.
        var se = ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
        _report.Add($"RESTED base {se?.m_baseTTL} perComfort {se?.m_TTLPerComfortLevel}");

        Flush();
        yield return StartCoroutine(Safe(ResearchPhotos(player)));
    }

    // Vanilla beds, rugs, cloth and furniture in rows, photographed and measured.
    IEnumerator ResearchPhotos(Player pl)
    {
        // Places a fixed list of vanilla furniture in rows on cleared ground, takes five overview
        // shots, then logs renderer bounds and bed spawn data for each placed object.
        pl.SetGodMode(true);
        pl.SetGhostMode(true);
        EnvMan.instance.m_debugTimeOfDay = true;
        EnvMan.instance.m_debugTime = 0.4f;
        EnvMan.instance.m_debugEnv = "Clear";

        var spot = FlatSpot(pl.transform.position);
        Stand(pl, spot + new Vector3(0f, 0f, -8f));
        yield return new WaitForSecondsRealtime(3f);
        ClearArea(spot, 30f);

        var names = new[] { "bed", "piece_bed02", "rug_deer", "rug_wolf", "rug_fur", "rug_hare",
            "rug_straw", "rug_asksvin", "jute_carpet", "jute_carpet_blue",
            "piece_cloth_hanging_door", "piece_cloth_hanging_door_blue", "piece_cloth_hanging_door_blue2",
            "piece_banner01", "piece_banner02", "piece_banner03", "piece_throne01",
            "piece_chair03", "piece_blackmarble_table", "piece_dvergr_lantern_pole",
            "piece_brazierfloor01", "piece_table_oak" };

        var spawned = new List<GameObject>();
        var k = 0;
        foreach (var name in names)
        {
            var prefab = ZNetScene.instance.GetPrefab(name);
            if (prefab == null) { _report.Add($"PHOTO missing {name}"); continue; }
            // Six per row, 3.6 m apart from x − 9 (−9, −5.4, −1.8, 1.8, 5.4, 9), with rows 4 m
            // apart along +Z. k counts only prefabs found, so the eighth found sits at (−5.4, 0,
            // 4).
            var pos = spot + new Vector3(-9f + (k % 6) * 3.6f, 0f, (k / 6) * 4f);
            pos.y = ZoneSystem.instance.GetGroundHeight(pos);
            spawned.Add(Instantiate(prefab, pos, Quaternion.identity));
            k++;
        }
        yield return new WaitForSecondsRealtime(3f);

        // The whole field.
        yield return StartCoroutine(MainShot("r01_row", Look(spot + new Vector3(0f, 0f, 5f), bearing: 180f, dist: 16f, height: 9f)));
        // The vanilla beds close up.
        yield return StartCoroutine(MainShot("r02_beds", Look(spot + new Vector3(-7.2f, 0.5f, 0f), bearing: 200f, dist: 5.5f, height: 2.6f)));
        // The rows one by one.
        yield return StartCoroutine(MainShot("r03_rugs", Look(spot + new Vector3(0f, 0.2f, 0f), bearing: 180f, dist: 7f, height: 5f)));
        yield return StartCoroutine(MainShot("r04_cloth", Look(spot + new Vector3(0f, 1f, 4f), bearing: 180f, dist: 9f, height: 3f)));
        yield return StartCoroutine(MainShot("r05_row3", Look(spot + new Vector3(0f, 1f, 8f), bearing: 180f, dist: 9f, height: 3f)));

        foreach (var s in spawned)
        {
            if (s == null) continue;
            foreach (var mr in s.GetComponentsInChildren<Renderer>())
                _report.Add($"WORLD {s.name}/{mr.name} bounds {mr.bounds.center - s.transform.position} size {mr.bounds.size}");
            var bed = s.GetComponent<Bed>();
            if (bed != null)
                _report.Add($"WORLD BED {s.name} spawn local {s.transform.InverseTransformPoint(bed.m_spawnPoint.position)} rot {bed.m_spawnPoint.localRotation.eulerAngles} hoverOffset {bed.m_hoverOffset} monsterR {bed.m_monsterCheckRadius}");
        }

        Flush();
    }

    // One prefab's piece, wear, bed, effect areas, lights, colliders, renderers and materials;
    // main textures are saved when asked.
    void DumpPiece(GameObject go, bool textures, string texDir, HashSet<string> savedTex)
    {
        // Logs one prefab: its layer, localised name, token, category, comfort, station, resources
        // and component types, then wear, effects, bed spawn, effect areas, lights, colliders,
        // renderers and materials, inactive children included.
        var piece = go.GetComponent<Piece>();
        var wear = go.GetComponent<WearNTear>();
        var comps = string.Join(",", go.GetComponents<Component>().Select(x => x.GetType().Name));
        _report.Add($"PIECE {go.name} layer {LayerMask.LayerToName(go.layer)} name '{(piece != null ? Localization.instance.Localize(piece.m_name) : "-")}' token {(piece?.m_name)} cat {piece?.m_category} comfort {piece?.m_comfort} group {piece?.m_comfortGroup} station {piece?.m_craftingStation?.name} res {(piece != null ? string.Join(",", piece.m_resources.Select(r => $"{r.m_resItem?.name}:{r.m_amount}")) : "")} comps [{comps}]");
        if (wear != null)
            _report.Add($"  WNT hp {wear.m_health} mat {wear.m_materialType} supports {wear.m_supports} noSupportWear {wear.m_noSupportWear} noRoofWear {wear.m_noRoofWear} new {wear.m_new?.name} worn {wear.m_worn?.name} broken {wear.m_broken?.name}");
        if (piece != null)
            _report.Add($"  PLACE effects {string.Join(",", piece.m_placeEffect.m_effectPrefabs.Select(e => e.m_prefab?.name))} destroy {string.Join(",", wear?.m_destroyedEffect.m_effectPrefabs.Select(e => e.m_prefab?.name) ?? new string[0])} hit {string.Join(",", wear?.m_hitEffect.m_effectPrefabs.Select(e => e.m_prefab?.name) ?? new string[0])}");
        var bed = go.GetComponent<Bed>();
        if (bed != null)
            _report.Add($"  BED spawn {bed.m_spawnPoint?.name} local {go.transform.InverseTransformPoint(bed.m_spawnPoint.position)} rot {bed.m_spawnPoint.rotation.eulerAngles}");
        foreach (var area in go.GetComponentsInChildren<EffectArea>(true))
            _report.Add($"  AREA {area.name} type {area.m_type} col {(area.GetComponent<Collider>() as SphereCollider is { } s ? "sphere r" + s.radius : area.GetComponent<Collider>()?.GetType().Name)} pos {area.transform.localPosition}");
        foreach (var light in go.GetComponentsInChildren<Light>(true))
            _report.Add($"  LIGHT {light.name} {light.type} range {light.range} int {light.intensity} col {light.color} shadows {light.shadows} pos {light.transform.localPosition}");
        foreach (var c in go.GetComponentsInChildren<Collider>(true))
            _report.Add($"  COL {TPath(go.transform, c.transform)} {c.GetType().Name} {DescribeCollider(c)} trigger {c.isTrigger} layer {LayerMask.LayerToName(c.gameObject.layer)} tag {c.tag}");
        foreach (var r in go.GetComponentsInChildren<Renderer>(true))
        {
            var mesh = r.GetComponent<MeshFilter>()?.sharedMesh ?? (r as SkinnedMeshRenderer)?.sharedMesh;
            _report.Add($"  REN {TPath(go.transform, r.transform)} {r.GetType().Name} mesh {mesh?.name} readable {mesh?.isReadable} verts {mesh?.vertexCount} bounds {mesh?.bounds} lpos {r.transform.localPosition} lrot {r.transform.localRotation.eulerAngles} lscale {r.transform.lossyScale}");
            foreach (var m in r.sharedMaterials.Where(x => x != null))
            {
                _report.Add($"    MAT {m.name} [{m.shader.name}] col {(m.HasProperty("_Color") ? m.color.ToString() : "-")} tex {(m.mainTexture != null ? m.mainTexture.name + " " + m.mainTexture.width : "-")} bump {(m.HasProperty("_BumpMap") && m.GetTexture("_BumpMap") != null ? m.GetTexture("_BumpMap").name : "-")} kw[{string.Join(",", m.shaderKeywords)}]");
                // savedTex.Add is false for a texture name already written, so each name is saved
                // once per run. When textures is false, nothing is saved.
                if (!textures || m.mainTexture == null || !savedTex.Add(m.mainTexture.name)) continue;
                SavePng(m.mainTexture, Path.Combine(texDir, SafeFileName(m.mainTexture.name) + ".png"));
            }
        }
    }

    /// <summary>
    /// Any character other than a letter, digit, '_' or '-' becomes '_'; for example "Foo bar.01"
    /// becomes "Foo_bar_01".
    /// </summary>
    static string SafeFileName(string s) => new string(s.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' ? ch : '_').ToArray());

    static string TPath(Transform root, Transform t)
    {
        var parts = new List<string>();
        // Climbs the parents until root, so a child two levels down reads "a/b". Root itself gives
        // "."; a transform outside root gives its whole chain up to the scene root.
        while (t != null && t != root) { parts.Add(t.name); t = t.parent; }
        parts.Reverse();
        return parts.Count == 0 ? "." : string.Join("/", parts);
    }

    static string DescribeCollider(Collider c)
    {
        if (c is BoxCollider b) return $"box c{b.center} s{b.size}";
        if (c is MeshCollider m) return $"mesh convex {m.convex} {m.sharedMesh?.bounds}";
        if (c is CapsuleCollider k) return $"capsule r{k.radius} h{k.height}";
        if (c is SphereCollider sp) return $"sphere r{sp.radius}";
        // Any other collider type falls back to its world-space bounds.
        return c.bounds.ToString();
    }

    IEnumerator Research2()
    {
        // All materials of all pieces, deduplicated by name, plus textures of wanted ones.
        var mats = new Dictionary<string, string>();
        var texDir = Path.Combine(_out, "tex");
        Directory.CreateDirectory(texDir);
        var savedTex = new HashSet<string>();
        // Covers scene prefabs and item prefabs together, sorted by name, so the owner chosen for
        // each material is the same from run to run.
        foreach (var go in ZNetScene.instance!.m_prefabs.Concat(ObjectDB.instance!.m_items).Where(x => x != null).OrderBy(x => x.name))
        foreach (var r in go.GetComponentsInChildren<Renderer>(true))
        {
            var list = r.sharedMaterials;
            for (var i = 0; i < list.Length; i++)
            {
                var m = list[i];
                if (m == null || mats.ContainsKey(m.name)) continue;
                var tex = m.mainTexture != null ? m.mainTexture.name : "-";
                var e2 = m.HasProperty("_EmissionColor") ? m.GetColor("_EmissionColor").ToString() : "-";
                mats[m.name] = $"ALLMAT {m.name} [{m.shader.name}] owner {go.name}/{r.name} tex {tex} col {(m.HasProperty("_Color") ? m.color.ToString() : "-")} emis {e2} kw[{string.Join(",", m.shaderKeywords)}]";
                // A texture is saved when the material name or the texture name contains any
                // TexWanted fragment, and only once per texture name.
                if (m.mainTexture != null && TexWanted.Any(w => m.name.Contains(w) || tex.Contains(w)) && savedTex.Add(tex))
                    SavePng(m.mainTexture, Path.Combine(texDir, SafeFileName(tex) + ".png"));
            }
        }
        // Lines are sorted before writing, so the dump can be compared between runs.
        foreach (var s in mats.Values.OrderBy(x => x)) _report.Add(s);
        Flush();

        var pl = Player.m_localPlayer!;
        pl.SetGodMode(true);
        EnvMan.instance!.m_debugTimeOfDay = true;
        EnvMan.instance!.m_debugTime = 0.4f;
        EnvMan.instance!.m_debugEnv = "Clear";
        // The HUD is hidden for the rest of this scenario, including both shots.
        if (Hud.instance != null) Hud.instance.m_userHidden = true;
        var spot = FlatSpot(pl.transform.position);
        Stand(pl, spot + new Vector3(0f, 0f, -4f));
        yield return new WaitForSecondsRealtime(3f);
        ClearArea(spot, 20f);
        if (ClutterSystem.instance != null)
        {
            ClutterSystem.instance.m_amountScale = 0.1f;
            ClutterSystem.instance.ClearAll();
        }
        spot.y = ZoneSystem.instance!.GetGroundHeight(spot);

        // A vanilla bed with the player lying in it.
        var bed = Instantiate(ZNetScene.instance.GetPrefab("piece_bed02"), spot, Quaternion.identity);
        yield return new WaitForSecondsRealtime(2f);
        var eb = bed.GetComponent<Bed>();
        // The player lies in a vanilla two-person bed for three seconds. Head, hips, foot and root
        // are then logged in the bed's local frame.
        pl.AttachStart(eb.m_spawnPoint, bed, true, true, false, "attach_bed", new Vector3(0f, 0.5f, 0f), null);
        yield return new WaitForSecondsRealtime(3f);
        var head = pl.m_head;
        var hips = pl.GetComponentInChildren<Animator>()?.GetBoneTransform(HumanBodyBones.Hips);
        var foot = pl.GetComponentInChildren<Animator>()?.GetBoneTransform(HumanBodyBones.LeftFoot);
        _report.Add($"LIE head {bed.transform.InverseTransformPoint(head.position)} hips {(hips != null ? bed.transform.InverseTransformPoint(hips.position).ToString() : "-")} foot {(foot != null ? bed.transform.InverseTransformPoint(foot.position).ToString() : "-")} root {bed.transform.InverseTransformPoint(pl.transform.position)} inBed {pl.InBed()}");
        var bodyRenderers = pl.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (bodyRenderers.Length > 0)
        {
            // All skinned renderer bounds are merged into one box, and its two corners are logged
            // in the bed's local frame.
            var bounds = bodyRenderers[0].bounds;
            foreach (var r in bodyRenderers) bounds.Encapsulate(r.bounds);
            _report.Add($"LIE body bounds min {bed.transform.InverseTransformPoint(bounds.min)} max {bed.transform.InverseTransformPoint(bounds.max)}");
        }
        // A side view and a nearly top-down view of the lying player.
        yield return StartCoroutine(MainShot("l01_lying_side", Look(spot + Vector3.up * 0.6f, bearing: 270f, dist: 4.5f, height: 1.6f)));
        yield return StartCoroutine(MainShot("l02_lying_top", Look(spot + Vector3.up * 0.6f, bearing: 180f, dist: 3f, height: 4f)));

        Flush();
    }
}
