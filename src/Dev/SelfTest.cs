/*
 * Drives an in-game self test. A static entry point attaches the component only when an output
 * folder is given in an environment variable and a scratch save folder on the command line. One
 * coroutine then waits for the main menu, starts a new local world and runs one mode chosen by
 * flags. The default mode builds every bed kind in a row on a flat meadow spot and runs the claim,
 * shelter, sleep, colour, piece, API and camera checks in a fixed order, each wrapped so that an
 * exception fails only that step. Checks count passes and failures into a shared report list,
 * which also collects every error the game logs; the list is rewritten to report.txt after each
 * step, screenshots and texture dumps go to the same folder, and the game quits once the report is
 * written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DoubleBeds.Api;
using DoubleBeds.Core;
using DoubleBeds.Gameplay;
using DoubleBeds.UI;
using DoubleBeds.Visual;
using HarmonyLib;
using UnityEngine;

namespace DoubleBeds.Dev;

/// <summary>
/// Creates a scratch world, builds every bed, photographs and reports, exits.
/// DOUBLEBEDS_SELFTEST=<folder>  (with -savedir <folder> on the command line)
/// </summary>
public class SelfTest : MonoBehaviour
{
    /// <summary>
    /// Bed instances by kind, filled by Bedroom when it builds the row; every later check reads it
    /// by key, so those steps depend on Bedroom having placed the beds first.
    /// </summary>
    private readonly Dictionary<BedKind, DoubleBed> _beds = new();
    /// <summary>
    /// Report lines in the order they were added; Flush rewrites the whole file from this list, so
    /// a crash after any Flush still leaves every line gathered up to that point on disk.
    /// </summary>
    private readonly List<string> _report = new();
    /// <summary>
    /// Centre of the test area, set by Bedroom from FlatSpot; Basics, Colours and Photos place
    /// objects and cameras at offsets from it.
    /// </summary>
    private Vector3 _room;
    /// <summary>
    /// Output folder taken from the environment variable; the report, screenshots, icons and
    /// exported textures are all written under it.
    /// </summary>
    private string _out;
    /// <summary>
    /// Counters raised only by the two Check overloads and by Safe when a step throws; Run writes
    /// them as the closing RESULT line.
    /// </summary>
    private int _pass, _fail;

    /// <summary>
    /// Lower-case substrings for Research: a prefab whose lower-cased name contains any of them is
    /// dumped even when it is neither a bed nor furniture and gives no comfort.
    /// </summary>
    static readonly string[] Keywords =
        { "bed", "rug", "banner", "cloth", "curtain", "carpet", "dvergr", "throne", "chair",
          "bench", "lantern", "brazier", "blackmarble", "ashwood", "grausten", "piece_table",
          "pillow", "sign", "fire_pit", "hearth", "bonfire", "stool", "hanging", "chest", "goblin" };

    /// <summary>
    /// Substrings for Research2's texture export, matched against both material and texture names;
    /// string.Contains is case-sensitive, so both spellings are listed where the case of a name
    /// varies.
    /// </summary>
    static readonly string[] TexWanted =
        { "darkwood", "Darkwood", "roundlog", "RoundLog", "bark", "Bark", "finewood", "FineWood",
          "flametal", "Flametal", "iron", "Iron", "silver", "Silver", "linen", "Linen", "wool", "Wool",
          "glowing_coal", "grausten", "Grausten", "ember", "lava", "Lava", "woodchest", "goblin" };

    /// <summary>
    /// Called with a host object; when the variable is unset or empty it returns at once and no
    /// component is added, so a normal game session is unaffected.
    /// </summary>
    public static void TryStart(GameObject host)
    {
        string dir = Environment.GetEnvironmentVariable("DOUBLEBEDS_SELFTEST");
        if (string.IsNullOrEmpty(dir)) return;
        // Keeps frames running while the window is unfocused, since every wait below is in real
        // time and the screenshots need rendered frames.
        Application.runInBackground = true;
        string[] args = Environment.GetCommandLineArgs();
        bool saveDirSet = false;
        // The loop stops one short of the end so args[i + 1] always exists; each -savedir with a
        // value redirects the save path, so with several of them the last one is the path in
        // effect.
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i] == "-savedir" && !string.IsNullOrEmpty(args[i + 1]))
            {
                Directory.CreateDirectory(args[i + 1]);
                Utils.SetSaveDataPath(args[i + 1]);
                saveDirSet = true;
            }
        if (!saveDirSet)
        {
            // Never load the player's own characters and worlds in a test run.
            DoubleBedsPlugin.Log.LogError("Self test needs -savedir <scratch folder>; not starting it.");
            return;
        }
        // AddComponent runs Awake at once but Start only before the component's first update, so
        // _out is already set when Start creates the folder.
        host.AddComponent<SelfTest>()._out = dir;
    }

    /// <summary>
    /// Only the exact value "1" turns a flag on; an unset variable becomes "" and reads as off.
    /// Example: DOUBLEBEDS_SELFTEST_WORLD=1 enables the world run, while "true" does not.
    /// </summary>
    static bool Flag(string name) =>
        (Environment.GetEnvironmentVariable("DOUBLEBEDS_SELFTEST_" + name) ?? "") == "1";

    private void Start()
    {
        // The invariant culture makes every number formatted into the report use a dot as decimal
        // separator, whatever the machine's regional settings are.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Directory.CreateDirectory(_out);
        // Subscribed before the run starts and removed just before quitting, so every error or
        // exception logged anywhere in the game during the test lands in the report.
        Application.logMessageReceived += OnLog;
        StartCoroutine(Run());
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        // Logged errors are recorded with their stack trace but change neither the pass nor the
        // fail count.
        if (type == LogType.Error || type == LogType.Exception)
            _report.Add($"[{type}] {condition}\n{stackTrace}");
    }

    private IEnumerator Run()
    {
        // Allows up to ten minutes of real time for the menu and the item database to exist; on
        // timeout the run still continues, and EnterWorld's own null check then ends the world
        // step early.
        float timeout = Time.realtimeSinceStartup + 600f;
        while ((FejdStartup.instance == null || ObjectDB.instance == null) && Time.realtimeSinceStartup < timeout)
            yield return null;
        yield return new WaitForSecondsRealtime(4f);

        // Without the WORLD flag nothing is tested, and the report holds only logged errors and a
        // RESULT line of zero passes and zero failures.
        if (Flag("WORLD"))
        {
            yield return StartCoroutine(Safe(EnterWorld()));
            if (Player.m_localPlayer != null)
            {
                // The flags are tried in this order, so when several are set only the first one
                // runs; the bedroom checks run when none of them is set.
                if (Flag("RESEARCH")) yield return StartCoroutine(Safe(Research()));
                else if (Flag("RESEARCH2")) yield return StartCoroutine(Safe(Research2()));
                else if (Flag("POSE")) yield return StartCoroutine(Safe(Pose()));
                else yield return StartCoroutine(Safe(Bedroom()));
            }
        }

        // The totals are appended last, after every step has had its chance to count.
        _report.Add($"RESULT pass {_pass} fail {_fail}");
        // Writes the report, unsubscribes from the log, then allows half a second of frames before
        // Application.Quit.
        Flush();
        Application.logMessageReceived -= OnLog;
        yield return new WaitForSecondsRealtime(0.5f);
        Application.Quit();
    }

    /// <summary>
    /// Writes the full list each time rather than appending, so repeated calls leave exactly one
    /// up-to-date copy of the report.
    /// </summary>
    private void Flush() =>
        File.WriteAllLines(Path.Combine(_out, "report.txt"), _report);

    // Runs one step; an exception is reported as a failure and ends that step.
    private IEnumerator Safe(IEnumerator inner)
    {
        // C# does not allow yield return inside a try block that has a catch clause, so the inner
        // routine is stepped by hand: MoveNext and Current run inside the try, and the value is
        // yielded outside it. Whatever the inner step yields, such as a wait or a started
        // coroutine, is passed on, so Unity still honours it.
        while (true)
        {
            object current;
            try
            {
                if (!inner.MoveNext()) yield break;
                current = inner.Current;
            }
            catch (Exception e)
            {
                // A throw counts as one failure and ends only this step; the caller goes on to its
                // next step. An exception inside a coroutine that the step started separately is
                // not caught here; it is logged as an exception and reaches the report through
                // OnLog.
                _report.Add("step failed: " + e);
                _fail++;
                yield break;
            }
            yield return current;
        }
    }

    private void Check(string what, string actual, string expected)
    {
        // Ordinal string comparison. The report line shows both values, for example "FAIL eight
        // beds registered…: 7 (expected 8)".
        bool ok = actual == expected;
        if (ok) _pass++; else _fail++;
        _report.Add((ok ? "PASS" : "FAIL") + " " + what + ": " + actual + " (expected " + expected + ")");
    }

    private void Check(string what, bool ok, string detail = "")
    {
        // The detail text is appended after a colon only when it is non-empty.
        if (ok) _pass++; else _fail++;
        _report.Add((ok ? "PASS" : "FAIL") + " " + what + (detail.Length > 0 ? ": " + detail : ""));
    }

    /// <summary>
    /// Creates a fresh character and world and runs startup into it, as the
    /// main menu does, so the test can work in a real game scene.
    /// Needs -savedir so it never touches the player's own worlds.
    /// </summary>
    private IEnumerator EnterWorld()
    {
        // Builds a fresh profile and world in the redirected save folder and starts a local
        // server, following the main menu's own start path, then waits for the local player to
        // arrive.
        FejdStartup fs = FejdStartup.instance;
        if (fs == null) { _report.Add("world: no FejdStartup"); yield break; }

        // The profile is created and saved, then selected by the same file name and file source.
        PlayerProfile prof = new PlayerProfile("bedtester", FileHelpers.FileSource.Legacy);
        prof.SetName("Sleeper");
        prof.m_firstSpawn = false;
        prof.Save();
        Game.SetProfile("bedtester", FileHelpers.FileSource.Legacy);

        // The second argument is the world's seed name, which is echoed in the report below; the
        // world's metadata file is saved before the scene change.
        World world = new World("DoubleBedsTest", "HQ7GnTiegh") { m_fileSource = FileHelpers.FileSource.Legacy };
        world.SaveWorldFWLData(System.DateTime.Now);
        fs.m_world = world;
        fs.m_startingWorld = true;
        // Hosts the new world as a local server before the transition to the main scene.
        ZNet.SetServer(true, false, false, world.m_name, "", world);
        ZNet.ResetServerHost();

        fs.TransitionToMainScene();
        _report.Add("world: loading " + world.m_name + " seed " + world.m_seedName);

        // Allows up to five minutes for the local player and the network scene to exist and for
        // any teleport to finish, then waits six more seconds; if the player never appears the
        // step ends, and Run skips the tests because the local player is null.
        float timeout = Time.realtimeSinceStartup + 300f;
        while ((Player.m_localPlayer == null || ZNetScene.instance == null ||
                Player.m_localPlayer.IsTeleporting()) && Time.realtimeSinceStartup < timeout)
            yield return null;
        if (Player.m_localPlayer == null) { _report.Add("world: player never spawned"); yield break; }
        yield return new WaitForSecondsRealtime(6f);
        _report.Add("world: spawned at " + Player.m_localPlayer.transform.position);
    }

    private static void Stand(Player p, Vector3 at)
    {
        // Puts the player 0.1 m above the terrain height at that point, ignoring any built floor,
        // and moves both the transform and the rigidbody with velocity zeroed so physics does not
        // carry earlier motion on.
        at.y = ZoneSystem.instance.GetGroundHeight(at) + 0.1f;
        p.transform.position = at;
        p.m_body.position = at;
        p.m_body.linearVelocity = Vector3.zero;
    }

    private void ClearArea(Vector3 c, float r)
    {
        // Destroys network objects within r metres measured on the ground plane (height ignored)
        // that are trees, logs, breakables, rocks, pickables or characters; players are skipped,
        // objects with none of these components stay, and the number removed goes to the report.
        int n = 0;
        foreach (ZNetView v in FindObjectsByType<ZNetView>(FindObjectsSortMode.None))
        {
            if (v == null || !v.IsValid() || v.GetComponent<Player>() != null) continue;
            if (Utils.DistanceXZ(v.transform.position, c) > r) continue;
            bool solid = v.GetComponent<TreeBase>() || v.GetComponent<TreeLog>() ||
                         v.GetComponent<Destructible>() || v.GetComponent<MineRock>() ||
                         v.GetComponent<MineRock5>() || v.GetComponent<Pickable>() ||
                         v.GetComponent<Character>();
            if (solid) { v.Destroy(); n++; }
        }
        _report.Add($"workshop: cleared {n} objects");
    }

    private Vector3 FlatSpot(Vector3 from)
    {
        // Searches rings of radius 40, 48, … up to 296 m around the start, with 24 bearings 15°
        // apart on each ring, and returns the first point that passes.
        float sea = ZoneSystem.instance.m_waterLevel;
        for (float ring = 40f; ring < 300f; ring += 8f)
        for (int i = 0; i < 24; i++)
        {
            float a = i * Mathf.PI * 2f / 24f;
            Vector3 t = new Vector3(from.x + Mathf.Cos(a) * ring, 0f, from.z + Mathf.Sin(a) * ring);
            // Only meadow points are considered, and the centre must stand more than 2 m above sea
            // level. Example: with sea at 30.0 a centre at 31.0 is rejected before any neighbour
            // is read.
            if (WorldGenerator.instance.GetBiome(t) != Heightmap.Biome.Meadows) continue;
            float h = ZoneSystem.instance.GetGroundHeight(t);
            bool ok = h > sea + 2f;
            // Then 36 neighbours, at 12 bearings 30° apart times distances of 4, 8 and 12 m, must
            // each lie more than 1.5 m above sea and within 1.6 m of the centre height; the loop
            // stops at the first neighbour that fails.
            for (int k = 0; k < 12 && ok; k++)
            {
                float b = k * Mathf.PI / 6f;
                foreach (float d in new[] { 4f, 8f, 12f })
                {
                    float hh = ZoneSystem.instance.GetGroundHeight(t + new Vector3(Mathf.Cos(b), 0f, Mathf.Sin(b)) * d);
                    ok &= hh > sea + 1.5f && Mathf.Abs(hh - h) < 1.6f;
                }
            }
            // The returned height is the terrain height at the centre point.
            if (ok) return new Vector3(t.x, h, t.z);
        }
        // When no ring passes, the fallback is 40 m along world x from the start, keeping the
        // start's own height.
        _report.Add("workshop: no flat spot found");
        return from + new Vector3(40f, 0f, 0f);
    }

    // A camera pose looking at the target from a bearing in degrees,
    // at the given distance and height.
    private static Pose Look(Vector3 target, float bearing, float dist, float height)
    {
        // Example: bearing 0, distance 4 and height 2 put the camera at target + (0, 2, 4),
        // looking back at the target; a bearing of 90 turns the horizontal offset onto +x instead.
        Vector3 at = target + Quaternion.Euler(0f, bearing, 0f) * Vector3.forward * dist + Vector3.up * height;
        return new Pose(at, Quaternion.LookRotation(target - at));
    }

    private IEnumerator MainShot(string name, Pose pose, float fovDeg = 50f)
    {
        // Takes over the main camera for a single still: the game camera is disabled so it cannot
        // move the camera back, and the HUD is hidden for the shot.
        Camera main = Utils.GetMainCamera();
        GameCamera gc = GameCamera.instance;
        if (main == null) { _report.Add("mainshot: no camera"); yield break; }
        if (gc != null) gc.enabled = false;
        if (Hud.instance != null) Hud.instance.m_userHidden = true;
        main.transform.SetPositionAndRotation(pose.position, pose.rotation);
        float fov = main.fieldOfView;
        main.fieldOfView = fovDeg;
        // Two frames let the new pose and field of view take effect, then the capture is requested
        // once rendering of the frame has finished.
        yield return null;
        yield return null;
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(Path.Combine(_out, name + ".png"));
        yield return null;
        yield return null;
        // Two frames after the capture pass before the field of view, the game camera and the HUD
        // are restored.
        main.fieldOfView = fov;
        if (gc != null) gc.enabled = true;
        if (Hud.instance != null) Hud.instance.m_userHidden = false;
    }

    private IEnumerator Shot(string name)
    {
        // Captures whatever the game camera shows, HUD included, with no pose change; Colours uses
        // it for the hammer's palette strip.
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(Path.Combine(_out, name + ".png"));
        yield return null;
        yield return null;
    }

    // Readable copy of a texture, encoded through Unity's own PNG writer
    // only if this version has one; otherwise the file is left empty.
    private static void SavePng(Texture tex, string path)
    {
        // Blitting into a temporary ARGB32 render target lets even a texture that is not
        // CPU-readable be copied into a Texture2D; the previously active render target is put back
        // before the temporary one is released.
        RenderTexture rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(tex, rt);
        RenderTexture prev = RenderTexture.active;
        RenderTexture.active = rt;
        Texture2D copy = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
        copy.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        copy.Apply();
        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);
        File.WriteAllBytes(path, EncodePng(copy));
        // Only the copy is destroyed; the source texture stays as it was.
        UnityEngine.Object.Destroy(copy);
    }

    private static byte[] EncodePng(Texture2D tex)
    {
        // Looks the PNG encoder up by assembly-qualified type name and calls it through
        // reflection; if the type or the method is not found, the result is an empty array.
        var m = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")?
                    .GetMethod("EncodeToPNG", new[] { typeof(Texture2D) });
        return m == null ? Array.Empty<byte>() : (byte[])m.Invoke(null, new object[] { tex });
    }

    /// <summary>
    /// Puts multi-line hover text on one report line: newlines become '|' and null prints as
    /// "null". Example: "Bed\nClaim" becomes "Bed|Claim".
    /// </summary>
    private static string Flat(string s) => s?.Replace('\n', '|') ?? "null";

    private IEnumerator Pose()
    {
        // Compares the game's own bed with the plank bed under a fixed clear daytime: the area is
        // cleared, the player lies in each bed in turn, and bone positions and photos are
        // recorded.
        Player p = Player.m_localPlayer;
        p.SetGodMode(true);
        EnvMan.instance.m_debugTimeOfDay = true;
        EnvMan.instance.m_debugTime = 0.42f;
        EnvMan.instance.m_debugEnv = "Clear";
        if (ClutterSystem.instance != null) { ClutterSystem.instance.m_amountScale = 0.1f; ClutterSystem.instance.ClearAll(); }

        Vector3 spot = FlatSpot(p.transform.position);
        Stand(p, spot + new Vector3(0f, 0f, -6f));
        yield return new WaitForSecondsRealtime(2f);
        ClearArea(spot, 20f);
        foreach (var r in FindObjectsByType<Raven>(FindObjectsSortMode.None))
            UnityEngine.Object.Destroy(r.gameObject);

        // Both beds sit 2 cm above the terrain and are turned 180°, with the plank bed 3.5 m along
        // x from the game's bed.
        spot.y = ZoneSystem.instance.GetGroundHeight(spot) + 0.02f;
        GameObject vanilla = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("bed"),
            spot, Quaternion.Euler(0, 180, 0));
        Vector3 spot2 = spot + new Vector3(3.5f, 0f, 0f);
        spot2.y = ZoneSystem.instance.GetGroundHeight(spot2) + 0.02f;
        DoubleBed plank = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(BedKind.Plank.Prefab),
            spot2, Quaternion.Euler(0, 180, 0)).GetComponent<DoubleBed>();
        yield return new WaitForSecondsRealtime(2f);

        Bed vb = vanilla.GetComponent<Bed>();
        // The player is attached at the game bed's spawn point with the bed animation name, half a
        // metre up, which is the pose under comparison.
        p.AttachStart(vb.m_spawnPoint, vanilla, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        foreach (float t in new[] { 1f, 3f, 6f, 10f })
        {
            // Each wait is the gap between sample times: 1, then 3 − 1 = 2, 6 − 3 = 3 and 10 − 6 =
            // 4 seconds, so reports and photos land about 1, 3, 6 and 10 s after lying down, plus
            // the time each photo takes.
            yield return new WaitForSecondsRealtime(t == 1f ? 1f : t - (t == 3f ? 1f : t == 6f ? 3f : 6));
            PoseReport($"vanilla t{t:0}", p, vanilla.transform);
            // The t:00 format gives files p_vanilla_01, p_vanilla_03, p_vanilla_06 and
            // p_vanilla_10.
            yield return StartCoroutine(MainShot($"p_vanilla_{t:00}", Look(spot + Vector3.up * .5f, 120, 3.2f, 1.4f)));
        }
        p.AttachStop();
        yield return new WaitForSecondsRealtime(1f);

        // The player takes half 0 of the plank bed and the second sleeper made by Twin takes half
        // 1.
        p.AttachStart(plank.LiePoint(0), plank.gameObject, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        Player twin = Twin(plank, 1);
        Animator ta = twin.GetComponentInChildren<Animator>();
        // The second sleeper's wake-up flag is cleared both in its network data and in its
        // animator, so it stays in the lying pose.
        twin.m_nview.GetZDO().Set(ZDOVars.s_wakeup, false);
        if (ta != null) ta.SetBool("wakeup", false);
        yield return new WaitForSecondsRealtime(6f);
        PoseReport("plank me", p, plank.transform);
        PoseReport("plank twin", twin, plank.transform);
        yield return StartCoroutine(MainShot("p_plank_two", Look(spot2 + Vector3.up * .5f, 160, 3.4f, 2.2f)));
        yield return StartCoroutine(MainShot("p_plank_side", Look(spot2 + Vector3.up * .5f, 90, 3.4f, 1.2f)));
        Flush();
    }

    /// <summary>
    /// Reports hips, head and left foot plus the player root, all in the bed's local frame, so the
    /// same numbers mean the same place however the bed is turned; a missing animator or bone
    /// prints "-".
    /// </summary>
    private void PoseReport(string who, Player p, Transform bed)
    {
        Animator a = p.GetComponentInChildren<Animator>();
        Transform hips = a != null ? a.GetBoneTransform(HumanBodyBones.Hips) : null;
        Transform head = a != null ? a.GetBoneTransform(HumanBodyBones.Head) : null;
        Transform foot = a != null ? a.GetBoneTransform(HumanBodyBones.LeftFoot) : null;
        _report.Add($"POSE {who}: hips {(hips != null ? bed.InverseTransformPoint(hips.position).ToString() : "-")} " +
                    $"head {(head != null ? bed.InverseTransformPoint(head.position).ToString() : "-")} " +
                    $"foot {(foot != null ? bed.InverseTransformPoint(foot.position).ToString() : "-")} " +
                    $"root {bed.InverseTransformPoint(p.transform.position)}");
    }

    /// <summary>
    /// Dumps data about the game's own pieces to the report: every prefab that is a bed, furniture,
    /// gives comfort or matches a keyword, then a fixed list of items, crafting station names, the
    /// player's capsule and reach, and the rested timings, before taking photos.
    /// </summary>
    private IEnumerator Research()
    {
        ZNetScene scene = ZNetScene.instance;
        string texDir = Path.Combine(_out, "tex");
        Directory.CreateDirectory(texDir);
        HashSet<string> saved = new();
        // Sorted by name so that reports from separate runs line up.
        foreach (GameObject go in scene.m_prefabs.Where(x => x != null).OrderBy(x => x.name))
        {
            string n = go.name.ToLowerInvariant();
            bool isBed = go.GetComponent<Bed>() != null;
            Piece pc = go.GetComponent<Piece>();
            bool furniture = pc != null && (pc.m_category == Piece.PieceCategory.Furniture || pc.m_comfort > 0);
            if (!isBed && !furniture && !Keywords.Any(k => n.Contains(k))) continue;
            // Textures are exported only for beds and cloth-like names; the shared set stops any
            // texture name being exported twice in the run.
            DumpPiece(go, isBed || n.Contains("rug") || n.Contains("banner") || n.Contains("cloth") ||
                          n.Contains("bed") || n.Contains("carpet") || n.Contains("dvergr") || n.Contains("curtain"),
                      texDir, saved);
        }
        foreach (string item in new[] { "Wood", "FineWood", "RoundLog", "ElderBark", "YggdrasilWood", "Blackwood",
                "Stone", "BlackMarble", "Grausten", "DeerHide", "LeatherScraps", "TrollHide", "WolfPelt", "LoxPelt",
                "ScaleHide", "AskHide", "AsksvinHide", "Feathers", "LinenThread", "JuteRed", "JuteBlue", "Copper",
                "Tin", "Bronze", "BronzeNails", "Iron", "IronNails", "Silver", "BlackMetal", "FlametalNew", "Flametal",
                "Coal", "Resin", "Tar", "Crystal", "SurtlingCore", "Eitr", "Carapace", "MoltenCore", "CharredCogwheel",
                "CeramicPlate", "Thunderstone", "DragonEgg", "BoneFragments", "Guck", "Chitin", "Obsidian", "FreezeGland",
                "DvergrNeedle", "Sap", "Bilebag", "CelestialFeather", "Honey", "Flax", "Barley", "SilkReel", "GoldCoins" })
        {
            // A missing item prints "missing" instead of stopping the dump.
            GameObject go = ObjectDB.instance.GetItemPrefab(item);
            ItemDrop id = go != null ? go.GetComponent<ItemDrop>() : null;
            _report.Add(id == null ? $"ITEM {item}: missing"
                : $"ITEM {item}: '{Localization.instance.Localize(id.m_itemData.m_shared.m_name)}' token {id.m_itemData.m_shared.m_name} stack {id.m_itemData.m_shared.m_maxStackSize}");
        }
        foreach (string prefab in new[] { "piece_workbench", "forge", "piece_stonecutter", "piece_artisanstation",
                                          "blackforge", "piece_magetable", "piece_preptable" })
            _report.Add($"STATION {prefab}: {scene.GetPrefab(prefab)?.GetComponent<CraftingStation>()?.m_name ?? "missing"}");
        Player pl = Player.m_localPlayer;
        CapsuleCollider cc = pl.GetComponent<CapsuleCollider>();
        // Null-conditional reads print blanks when the player has no capsule collider.
        _report.Add($"PLAYER capsule r {cc?.radius} h {cc?.height} c {cc?.center} maxPlace {pl.m_maxPlaceDistance} interact {pl.m_maxInteractDistance}");
        // The rested effect's base duration and its extra time per comfort level.
        SE_Rested rest = ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
        _report.Add($"RESTED base {rest?.m_baseTTL} perComfort {rest?.m_TTLPerComfortLevel}");
        Flush();
        // The photos run under their own Safe, after a Flush, so a failure there leaves the data
        // already written.
        yield return StartCoroutine(Safe(ResearchPhotos(pl)));
    }

    private IEnumerator ResearchPhotos(Player pl)
    {
        // Invulnerable and in ghost mode, with a fixed clear morning, while the game pieces are
        // laid out and photographed.
        pl.SetGodMode(true);
        pl.SetGhostMode(true);
        EnvMan.instance.m_debugTimeOfDay = true;
        EnvMan.instance.m_debugTime = 0.4f;
        EnvMan.instance.m_debugEnv = "Clear";
        Vector3 spot = FlatSpot(pl.transform.position);
        Stand(pl, spot + new Vector3(0f, 0f, -8f));
        yield return new WaitForSecondsRealtime(3f);
        ClearArea(spot, 30f);
        string[] line = { "bed", "piece_bed02", "rug_deer", "rug_wolf", "rug_fur", "rug_hare", "rug_straw", "rug_asksvin",
                          "jute_carpet", "jute_carpet_blue", "piece_cloth_hanging_door", "piece_cloth_hanging_door_blue",
                          "piece_cloth_hanging_door_blue2", "piece_banner01", "piece_banner02", "piece_banner03",
                          "piece_throne01", "piece_chair03", "piece_blackmarble_table", "piece_dvergr_lantern_pole",
                          "piece_brazierfloor01", "piece_table_oak" };
        List<GameObject> row = new();
        int n = 0;
        foreach (string pfab in line)
        {
            GameObject go = ZNetScene.instance.GetPrefab(pfab);
            if (go == null) { _report.Add($"PHOTO missing {pfab}"); continue; }
            // Six pieces per row, 3.6 m apart starting 9 m left of the spot, with each further row
            // 4 m deeper. Example: the eighth placed piece (n = 7) is column 1, row 1, at x −5.4
            // and z 4. Only placed prefabs advance n, so a missing one leaves no gap.
            int col = n % 6, depth = n / 6;
            Vector3 at = spot + new Vector3(-9f + col * 3.6f, 0f, depth * 4f);
            at.y = ZoneSystem.instance.GetGroundHeight(at);
            row.Add(UnityEngine.Object.Instantiate(go, at, Quaternion.identity));
            n++;
        }
        yield return new WaitForSecondsRealtime(3f);
        // Five photos framing the whole grid and then sections of it.
        yield return StartCoroutine(MainShot("r01_row", Look(spot + new Vector3(0, 0, 5), 180, 16, 9)));
        yield return StartCoroutine(MainShot("r02_beds", Look(spot + new Vector3(-7.2f, 0.5f, 0), 200, 5.5f, 2.6f)));
        yield return StartCoroutine(MainShot("r03_rugs", Look(spot + new Vector3(0, .2f, 0), 180, 7f, 5f)));
        yield return StartCoroutine(MainShot("r04_cloth", Look(spot + new Vector3(0, 1f, 4), 180, 9f, 3f)));
        yield return StartCoroutine(MainShot("r05_row3", Look(spot + new Vector3(0, 1f, 8), 180, 9f, 3f)));
        foreach (var go in row)
        {
            if (go == null) continue;
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
                _report.Add($"WORLD {go.name}/{r.name} bounds {r.bounds.center - go.transform.position} size {r.bounds.size}");
            Bed bd = go.GetComponent<Bed>();
            // For beds, the spawn point's position in the bed's frame and the interaction values
            // that the game's bed component carries.
            if (bd != null) _report.Add($"WORLD BED {go.name} spawn local {go.transform.InverseTransformPoint(bd.m_spawnPoint.position)} rot {bd.m_spawnPoint.localRotation.eulerAngles} hoverOffset {bd.m_hoverOffset} monsterR {bd.m_monsterCheckRadius}");
        }
        Flush();
    }

    private void DumpPiece(GameObject go, bool textures, string texDir, HashSet<string> savedTex)
    {
        Piece pc = go.GetComponent<Piece>();
        WearNTear wnt = go.GetComponent<WearNTear>();
        // The type names of every component on the root, joined by commas for the PIECE line.
        string comps = string.Join(",", go.GetComponents<Component>().Select(x => x.GetType().Name));
        _report.Add($"PIECE {go.name} layer {LayerMask.LayerToName(go.layer)} name '{(pc != null ? Localization.instance.Localize(pc.m_name) : "-")}' token {pc?.m_name} cat {pc?.m_category} comfort {pc?.m_comfort} group {pc?.m_comfortGroup} station {pc?.m_craftingStation?.name} res {(pc != null ? string.Join(",", pc.m_resources.Select(r => r.m_resItem?.name + ":" + r.m_amount)) : "")} comps [{comps}]");
        if (wnt != null)
            _report.Add($"  WNT hp {wnt.m_health} mat {wnt.m_materialType} supports {wnt.m_supports} noSupportWear {wnt.m_noSupportWear} noRoofWear {wnt.m_noRoofWear} new {wnt.m_new?.name} worn {wnt.m_worn?.name} broken {wnt.m_broken?.name}");
        if (pc != null)
            _report.Add($"  PLACE effects {string.Join(",", pc.m_placeEffect.m_effectPrefabs.Select(e => e.m_prefab?.name))} destroy {(wnt != null ? string.Join(",", wnt.m_destroyedEffect.m_effectPrefabs.Select(e => e.m_prefab?.name)) : "")} hit {(wnt != null ? string.Join(",", wnt.m_hitEffect.m_effectPrefabs.Select(e => e.m_prefab?.name)) : "")}");
        Bed bed = go.GetComponent<Bed>();
        if (bed != null)
            _report.Add($"  BED spawn {bed.m_spawnPoint?.name} local {go.transform.InverseTransformPoint(bed.m_spawnPoint.position)} rot {bed.m_spawnPoint.rotation.eulerAngles}");
        foreach (EffectArea ea in go.GetComponentsInChildren<EffectArea>(true))
        {
            _report.Add($"  AREA {ea.name} type {ea.m_type} col {(ea.GetComponent<Collider>() is SphereCollider s ? "sphere r" + s.radius : ea.GetComponent<Collider>()?.GetType().Name)} pos {ea.transform.localPosition}");
        }
        foreach (Light l in go.GetComponentsInChildren<Light>(true))
            _report.Add($"  LIGHT {l.name} {l.type} range {l.range} int {l.intensity} col {l.color} shadows {l.shadows} pos {l.transform.localPosition}");
        foreach (Collider c in go.GetComponentsInChildren<Collider>(true))
            _report.Add($"  COL {TPath(go.transform, c.transform)} {c.GetType().Name} {DescribeCollider(c)} trigger {c.isTrigger} layer {LayerMask.LayerToName(c.gameObject.layer)} tag {c.tag}");
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            var mesh = r.GetComponent<MeshFilter>()?.sharedMesh ?? (r as SkinnedMeshRenderer)?.sharedMesh;
            _report.Add($"  REN {TPath(go.transform, r.transform)} {r.GetType().Name} mesh {mesh?.name} readable {mesh?.isReadable} verts {mesh?.vertexCount} bounds {mesh?.bounds} lpos {r.transform.localPosition} lrot {r.transform.localRotation.eulerAngles} lscale {r.transform.lossyScale}");
            foreach (Material m in r.sharedMaterials.Where(x => x != null))
            {
                _report.Add($"    MAT {m.name} [{m.shader.name}] col {(m.HasProperty("_Color") ? m.color.ToString() : "-")} tex {(m.mainTexture != null ? m.mainTexture.name + " " + m.mainTexture.width : "-")} bump {(m.HasProperty("_BumpMap") && m.GetTexture("_BumpMap") != null ? m.GetTexture("_BumpMap").name : "-")} kw[{string.Join(",", m.shaderKeywords)}]");
                // HashSet.Add returns false for a name already saved, so each texture name is
                // written once across all pieces dumped in this run.
                if (!textures || m.mainTexture == null || !savedTex.Add(m.mainTexture.name)) continue;
                SavePng(m.mainTexture, Path.Combine(texDir, SafeFileName(m.mainTexture.name) + ".png"));
            }
        }
    }

    /// <summary>
    /// Keeps letters, digits, '_' and '-' and turns every other character into '_'. Example: "wood
    /// (1).tex" becomes "wood__1__tex".
    /// </summary>
    private static string SafeFileName(string s) =>
        new string(s.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' ? ch : '_').ToArray());

    /// <summary>
    /// Names from below root down to t, joined by '/'; t equal to root gives ".". Example: a
    /// collider on root/frame/leg gives "frame/leg". A transform outside root walks all the way to
    /// the scene root.
    /// </summary>
    private static string TPath(Transform root, Transform t)
    {
        List<string> p = new();
        while (t != null && t != root) { p.Add(t.name); t = t.parent; }
        p.Reverse();
        return p.Count == 0 ? "." : string.Join("/", p);
    }

    /// <summary>
    /// Describes a collider by its shape in local terms; any other collider type falls back to its
    /// world-space bounds.
    /// </summary>
    private static string DescribeCollider(Collider c)
    {
        if (c is BoxCollider b) return $"box c{b.center} s{b.size}";
        if (c is MeshCollider m) return $"mesh convex {m.convex} {m.sharedMesh?.bounds}";
        if (c is CapsuleCollider ca) return $"capsule r{ca.radius} h{ca.height}";
        if (c is SphereCollider s) return $"sphere r{s.radius}";
        return c.bounds.ToString();
    }

    private IEnumerator Research2()
    {
        // Lists every material once, keyed by name; prefabs and items are scanned in name order,
        // so the first owner by name is the one recorded. Textures whose material or texture name
        // contains a wanted substring are exported once per texture name. Then the player lies in
        // the game's second bed to record body placement.
        Dictionary<string, string> seen = new();
        string texDir = Path.Combine(_out, "tex");
        Directory.CreateDirectory(texDir);
        HashSet<string> saved = new();
        foreach (GameObject go in ZNetScene.instance.m_prefabs.Concat(ObjectDB.instance.m_items).Where(x => x != null).OrderBy(x => x.name))
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            Material[] mats = r.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
            {
                Material m = mats[i];
                // A name already seen is skipped, even when it is a different material object with
                // the same name.
                if (m == null || seen.ContainsKey(m.name)) continue;
                string tex = m.mainTexture != null ? m.mainTexture.name : "-";
                string emis = m.HasProperty("_EmissionColor") ? m.GetColor("_EmissionColor").ToString() : "-";
                seen[m.name] = $"ALLMAT {m.name} [{m.shader.name}] owner {go.name}/{r.name} tex {tex} col {(m.HasProperty("_Color") ? m.color.ToString() : "-")} emis {emis} kw[{string.Join(",", m.shaderKeywords)}]";
                // Texture export depends on the name match and on the set, whose Add fails for a
                // texture name already exported.
                if (m.mainTexture != null && TexWanted.Any(w => m.name.Contains(w) || tex.Contains(w)) && saved.Add(tex))
                    SavePng(m.mainTexture, Path.Combine(texDir, SafeFileName(tex) + ".png"));
            }
        }
        // Lines go out sorted alphabetically, not in scan order.
        foreach (string line in seen.Values.OrderBy(x => x)) _report.Add(line);
        Flush();

        Player pl = Player.m_localPlayer;
        pl.SetGodMode(true);
        EnvMan.instance.m_debugTimeOfDay = true;
        EnvMan.instance.m_debugTime = 0.4f;
        EnvMan.instance.m_debugEnv = "Clear";
        if (Hud.instance != null) Hud.instance.m_userHidden = true;
        Vector3 spot = FlatSpot(pl.transform.position);
        Stand(pl, spot + new Vector3(0f, 0f, -4f));
        yield return new WaitForSecondsRealtime(3f);
        ClearArea(spot, 20f);
        if (ClutterSystem.instance != null) { ClutterSystem.instance.m_amountScale = 0.1f; ClutterSystem.instance.ClearAll(); }
        spot.y = ZoneSystem.instance.GetGroundHeight(spot);
        GameObject bed = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("piece_bed02"),
            spot, Quaternion.identity);
        yield return new WaitForSecondsRealtime(2f);
        Bed b = bed.GetComponent<Bed>();
        // Attached at the bed's own spawn point, the same way the game's bed is used in Pose.
        pl.AttachStart(b.m_spawnPoint, bed, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        yield return new WaitForSecondsRealtime(3f);
        Transform head = pl.m_head;
        Transform hips = pl.GetComponentInChildren<Animator>()?.GetBoneTransform(HumanBodyBones.Hips);
        Transform foot = pl.GetComponentInChildren<Animator>()?.GetBoneTransform(HumanBodyBones.LeftFoot);
        _report.Add($"LIE head {bed.transform.InverseTransformPoint(head.position)} hips {(hips != null ? bed.transform.InverseTransformPoint(hips.position).ToString() : "-")} foot {(foot != null ? bed.transform.InverseTransformPoint(foot.position).ToString() : "-")} root {bed.transform.InverseTransformPoint(pl.transform.position)} inBed {pl.InBed()}");
        Renderer[] rs = pl.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (rs.Length > 0)
        {
            // Starts from the first renderer's bounds and grows to include the others, giving the
            // whole body's world box; its corners are then expressed in the bed's frame.
            Bounds bd = rs[0].bounds;
            foreach (Renderer r in rs) bd.Encapsulate(r.bounds);
            _report.Add($"LIE body bounds min {bed.transform.InverseTransformPoint(bd.min)} max {bed.transform.InverseTransformPoint(bd.max)}");
        }
        yield return StartCoroutine(MainShot("l01_lying_side", Look(spot + Vector3.up * .6f, 270, 4.5f, 1.6f)));
        yield return StartCoroutine(MainShot("l02_lying_top", Look(spot + Vector3.up * .6f, 180, 3, 4)));
        Flush();
    }

    // ------------------------------------------------------------------
    // Pieces
    // ------------------------------------------------------------------

    // Every bed turns and snaps correctly, and removing one refunds what it cost.
    private IEnumerator Basics(Player p)
    {
        // Counts bed kinds whose piece can rotate and be removed, has wear and tear, has exactly
        // six snap points and some cost; each kind that fails writes a line showing these values.
        int fine = 0;
        foreach (BedKind k in BedKind.All)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(k.Prefab);
            Piece piece = prefab.GetComponent<Piece>();
            List<Transform> snaps = new();
            piece.GetSnapPoints(snaps);
            if (!piece.m_canRotate || !piece.m_canBeRemoved ||
                prefab.GetComponent<WearNTear>() == null || snaps.Count != 6 || piece.m_resources.Length == 0)
            {
                _report.Add($"basics {k.Key}: rotate {piece.m_canRotate} remove {piece.m_canBeRemoved} wnt {prefab.GetComponent<WearNTear>() != null} snaps {snaps.Count}");
                continue;
            }
            fine++;
        }
        Check($"every bed turns, snaps (6 points) and can be removed", fine.ToString(), BedKind.All.Length.ToString());

        // A turned bed keeps its ends where an end is.
        Vector3 at = _room + new Vector3(0f, 0, -9f);
        // A spot 9 m behind the room centre, raised onto foundations by Floor.
        at.y = Floor(at);
        DoubleBed turned = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(BedKind.Plank.Prefab), at, Quaternion.Euler(0, 67.5f, 0)).GetComponent<DoubleBed>();
        yield return new WaitForSecondsRealtime(.5f);
        // The two halves are read in the bed's own frame at a 67.5° turn, which is not a multiple
        // of 90: half 0 must be more than 0.3 m towards local −x and half 1 more than 0.3 m
        // towards +x.
        Vector3 half0 = turned.transform.InverseTransformPoint(turned.SpawnPoint(0));
        Vector3 half1 = turned.transform.InverseTransformPoint(turned.SpawnPoint(1));
        Check("a turned bed keeps its halves left and right", half0.x < -0.3f && half1.x > 0.3f, $"{half0} {half1}");
        List<Transform> snaps2 = new();
        turned.GetComponent<Piece>().GetSnapPoints(snaps2);
        // Every snap point must sit at local height 0 within 1 cm, and exactly four must lie at
        // half the plank model's width from the centre line.
        Check("snap points sit on the floor at the bed's corners",
            snaps2.All(s => Mathf.Abs(s.localPosition.y) < .01f) &&
            snaps2.Count(s => Mathf.Abs(Mathf.Abs(s.localPosition.x) - BedModels.Size(BedKind.Plank).x * .5f) < .01f) == 4, "");

        // Removing one gives its cost back.
        DoubleBed box = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(BedKind.Box.Prefab), at + new Vector3(4, 0, 0), Quaternion.identity).GetComponent<DoubleBed>();
        yield return new WaitForSecondsRealtime(1f);
        PlayerProfile profile = Game.instance.GetPlayerProfile();
        // The current custom spawn is saved here and put back at the end, since the claim below
        // replaces it.
        Vector3 spawnBefore = profile.HaveCustomSpawnPoint() ? profile.GetCustomSpawnPoint() : Vector3.zero;
        bool hadSpawn = profile.HaveCustomSpawnPoint();
        // The player stands 2 m towards the box bed's local −x and claims it.
        Stand(p, box.transform.TransformPoint(new Vector3(-2f, 0, 0)));
        yield return new WaitForSecondsRealtime(.5f);
        box.Interact(p, false, false);
        yield return new WaitForSecondsRealtime(.5f);
        bool claimed = box.IsCurrent();

        Vector3 pos = box.transform.position;
        // Items already lying within 4 m are counted first, so the count after removal must exceed
        // this.
        int before = UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Count(d => Vector3.Distance(d.transform.position, pos) < 4f);
        Piece boxPiece = box.GetComponent<Piece>();
        boxPiece.m_creator = p.GetPlayerID();     // as if placed by hand
        // Cost is the total of all resource amounts and the refund is compared by total stack
        // size. Example: 10 wood and 4 hide need 14 items back.
        int cost = boxPiece.m_resources.Sum(r => r.m_amount);
        box.GetComponent<WearNTear>().Remove(false);
        yield return new WaitForSecondsRealtime(1.5f);
        List<ItemDrop> drops = UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None)
            .Where(d => Vector3.Distance(d.transform.position, pos) < 4f).ToList();
        int back = drops.Sum(d => d.m_itemData.m_stack);
        // box == null uses Unity's overloaded comparison, which is true once the object has been
        // destroyed.
        Check("removing a bed gives its cost back", box == null && drops.Count > before && back >= cost,
              $"gone {box == null} items {back} of {cost}");
        // The claim made above must have succeeded, and the removal must have cleared the
        // profile's spawn point.
        Check("removing my bed clears my spawn point there", claimed && !profile.HaveCustomSpawnPoint(), "");
        foreach (var d in drops)
            if (d != null) ZNetScene.instance.Destroy(d.gameObject);

        // Restores the spawn saved before the claim; when there was none, none is set.
        if (hadSpawn) profile.SetCustomSpawnPoint(spawnBefore);
        ZNetScene.instance.Destroy(turned.gameObject);
    }

    // What other mods use to let two players share a bed.
    private IEnumerator ApiForMods(Player p)
    {
        // Looks the API type up by assembly-qualified name as another mod would, then checks its
        // calls against the canopy and bunk beds from the row.
        Check("API is found by name, as other mods do",
              System.Type.GetType("DoubleBeds.Api.DoubleBedsApi, DoubleBeds") != null, "");
        DoubleBed bed = _beds[BedKind.Canopy];
        GameObject go = bed.gameObject;
        Check("API knows a double bed and its halves",
              DoubleBedsApi.IsDoubleBed(go) && DoubleBedsApi.LiePoint(go, 1) == bed.LiePoint(1) &&
              !DoubleBedsApi.IsStacked(go) && DoubleBedsApi.IsStacked(_beds[BedKind.Bunk].gameObject), "");

        // A mod lets two players lie down at once.
        bool r0 = DoubleBedsApi.Reserve(go, 0, 7000000001, "Thora");
        // Both halves are reserved with made-up player ids and names, and read back half a second
        // later.
        bool r1 = DoubleBedsApi.Reserve(go, 1, 7000000002, "Bjorn");
        yield return new WaitForSecondsRealtime(.5f);
        Check("a mod reserves both halves", r0 && r1 &&
              DoubleBedsApi.Owner(go, 0) == 7000000001 && DoubleBedsApi.Owner(go, 1) == 7000000002,
              $"{DoubleBedsApi.Owner(go, 0)} {DoubleBedsApi.Owner(go, 1)}");
        // A reservation on a held half must return false.
        Check("a taken half cannot be reserved again (must be False)",
              DoubleBedsApi.Reserve(go, 0, 99, "X").ToString(), "False");
        // The hover text must name both reservers.
        string hover = bed.HoverText();
        Check("the hover names the reserving couple", hover.Contains("Thora") && hover.Contains("Bjorn"), Flat(hover));

        // A player is turned away from a half the other takes.
        PlayerProfile profile = Game.instance.GetPlayerProfile();
        bool hadSpawn = profile.HaveCustomSpawnPoint();
        Vector3 spawn = hadSpawn ? profile.GetCustomSpawnPoint() : Vector3.zero;
        // With both halves reserved by others, interacting must leave the player with no side,
        // shown as −1.
        bed.Interact(p, false, false);
        yield return new WaitForSecondsRealtime(.5f);
        Check("a player cannot take a reserved half (must be -1)", bed.MySide().ToString(), "-1");
        // Release takes the id that holds the half; half 0's reservation must stay.
        DoubleBedsApi.Release(go, 1, 7000000002);
        yield return new WaitForSecondsRealtime(.3f);
        Check("the mod releases its half", DoubleBedsApi.Owner(go, 1) == 0 && DoubleBedsApi.Owner(go, 0) == 7000000001, "");

        // A thrall in the other half is sleeping beside you, and wakes together.
        GameObject dvergr = UnityEngine.Object.Instantiate(
            ZNetScene.instance.GetPrefab("Dverger"), bed.LiePoint(1).position, bed.LiePoint(1).rotation);
        // A dwarf NPC is placed at half 1's lie point; its AI is disabled and its body made
        // kinematic so it stays there.
        Character npc = dvergr.GetComponent<Character>();
        foreach (BaseAI ai in dvergr.GetComponents<BaseAI>()) ai.enabled = false;
        var body = dvergr.GetComponent<Rigidbody>();
        if (body != null) body.isKinematic = true;
        yield return new WaitForSecondsRealtime(.5f);
        // Registers the NPC as the sleeper of half 1; the checks run 2.5 s later, after the
        // curtains have had time to close.
        DoubleBedsApi.SetSleeper(go, 1, npc);
        yield return new WaitForSecondsRealtime(2.5f);
        Check("the bed knows the thrall lying there", DoubleBedsApi.Sleeper(go, 1) == npc, "");
        Check("curtains are drawn round a thrall too", bed.Closedness > .99f, $"closed {bed.Closedness:0.00}");
        // Releasing half 0 lets the local player lie there next.
        DoubleBedsApi.Release(go, 0, 7000000001);
        yield return new WaitForSecondsRealtime(.3f);

        // The handler is kept in a local so the same delegate can be removed after the wake.
        System.Action<Player, Character> woke = null; Character partner = null;
        DoubleBedsApi.WokeTogether += woke = (pl, c) => { partner = c; };
        p.AttachStart(bed.LiePoint(0), go, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        yield return new WaitForSecondsRealtime(1f);
        Check("the API names the partner in the other half",
              DoubleBedsApi.PartnerOf(p) == npc && DoubleBedsApi.BedOf(p, out int side) == go && side == 0, "");
        // Sleep and wake one frame apart, the same sequence SleepTogether uses to trigger the
        // waking code.
        p.SetSleeping(true); yield return null; p.SetSleeping(false); yield return null;
        DoubleBedsApi.WokeTogether -= woke;
        // LastBonus of 1 means one extra comfort level was granted for waking beside the NPC.
        Check("waking beside a thrall raises WokeTogether and warms",
              partner == npc && WarmTogether.LastBonus == 1,
              $"partner {DoubleBed.NameOf(partner)} bonus {WarmTogether.LastBonus}");
        p.AttachStop();
        // Passing null as the sleeper frees half 1.
        DoubleBedsApi.SetSleeper(go, 1, null);
        yield return new WaitForSecondsRealtime(.5f);
        Check("the thrall got up: the half is free again", DoubleBedsApi.Sleeper(go, 1) == null, "");
        ZNetScene.instance.Destroy(dvergr);
        // Restores the spawn point that the interaction may have changed.
        if (hadSpawn) profile.SetCustomSpawnPoint(spawn);
        yield return new WaitForSecondsRealtime(2f);
    }

    // Frame-by-frame jolt of the camera: position against the straight line
    // between its neighbours, in millimetres.
    static List<float> Jolts(List<Vector3> pos, List<float> dt)
    {
        // For each inner sample, the expected position is interpolated between its neighbours by
        // elapsed time: k is the frame time ending at sample i and k1 the frame time ending at i +
        // 1.
        List<float> j = new();
        for (int i = 1; i + 1 < pos.Count; i++)
        {
            float k = dt[i], k1 = dt[i + 1];
            // Samples with a zero frame time are skipped; fewer than three samples give an empty
            // list.
            if (k <= 0 || k1 <= 0) continue;
            // Example: neighbours at z 0 and 0.002 m with equal frame times put the straight line
            // at 0.001; a sample at 0.0015 gives a jolt of 0.5 mm.
            Vector3 straight = pos[i - 1] + (pos[i + 1] - pos[i - 1]) * (k / (k + k1));
            j.Add((pos[i] - straight).magnitude * 1000f);
        }
        return j;
    }

    /// <summary>
    /// Sorts a copy and reads index (int)(count × 0.95). With 10 values that is index 9, the
    /// largest. An empty list gives 0.
    /// </summary>
    static float P95(List<float> l) => l.Count == 0 ? 0f : l.OrderBy(x => x).ElementAt((int)(l.Count * .95f));

    // Lying in a bed, the first-person camera must sit still in the bed's
    // own frame, so the camera is measured against the bed, not against
    // the world.
    private IEnumerator Wobble(Player p)
    {
        // Lies in half 0 of the plank bed and samples the camera for six seconds of frames,
        // starting 4.5 s after attaching.
        DoubleBed plank = _beds[BedKind.Plank];
        p.AttachStart(plank.LiePoint(0), plank.gameObject, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        Camera cam = Utils.GetMainCamera();
        yield return new WaitForSecondsRealtime(4.5f);
        List<Vector3> camPos = new();
        List<float> dts = new();
        float t0 = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - t0 < 6f)
        {
            // Sampled after the frame is rendered, so each sample is the camera position that
            // frame was drawn from.
            yield return new WaitForEndOfFrame();
            // In the bed's own frame, so a bed the whole world turns under is
            // still read as standing still.
            camPos.Add(plank.transform.InverseTransformPoint(cam.transform.position));
            dts.Add(Time.deltaTime);
        }
        p.AttachStop();
        // Per-frame deviations from straight motion in millimetres; the 95th percentile must stay
        // under 1 mm.
        List<float> jolts = Jolts(camPos, dts);
        float sway = 0f;
        // Sway is the greatest distance of any sample from the first one, in millimetres.
        foreach (var c in camPos) sway = Mathf.Max(sway, (c - camPos[0]).magnitude * 1000f);
        Check("camera in bed: no jolt (95% under 1 mm)", P95(jolts) < 1f,
              $"{camPos.Count} frames, 95% {P95(jolts):0.00} mm, max {(jolts.Count > 0 ? jolts.Max() : 0f):0.00} mm");
        Check("camera in bed: no breathing sway (under 2 mm in 6 s)", sway < 2f, $"sway {sway:0.00} mm");
        yield return new WaitForSecondsRealtime(1.5f);

        DoubleBed box = _beds[BedKind.Box];
        Mover door = box.Movers.FirstOrDefault();
        // For every bed's moving parts, any renderer using the piece shader must have a material
        // that Mats marks as moving; null materials and other shaders pass.
        Check("doors and curtains use non-wobbling materials", BedKind.All.Select(k => _beds[k]).SelectMany(b => b.Movers)
            .SelectMany(m => m.GetComponentsInChildren<Renderer>())
            .All(r => r.sharedMaterial == null || r.sharedMaterial.shader.name != "Custom/Piece" || Mats.IsMoving(r.sharedMaterial)), "");
        // Lying in half 1 of the box bed makes its doors shut, so the first door is sampled in
        // world space while it slides.
        p.AttachStart(box.LiePoint(1), box.gameObject, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        List<Vector3> doorPos = new();
        dts.Clear();
        t0 = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - t0 < 2.5f)
        {
            yield return new WaitForEndOfFrame();
            doorPos.Add(door.transform.position);
            dts.Add(Time.deltaTime);
        }
        p.AttachStop();
        List<float> doorJolts = Jolts(doorPos, dts);
        // The door must exist, move more than 0.5 m overall in 2.5 s, and do so smoothly by the
        // same 1 mm measure.
        Check("sliding door: smooth (95% under 1 mm)", door != null && P95(doorJolts) < 1f &&
              (doorPos[doorPos.Count - 1] - doorPos[0]).magnitude > 0.5f,
              $"moved {(doorPos[doorPos.Count - 1] - doorPos[0]).magnitude:0.00} m, 95% {P95(doorJolts):0.00} mm, max {(doorJolts.Count > 0 ? doorJolts.Max() : 0f):0.00} mm");
        yield return new WaitForSecondsRealtime(2f);
    }

    /// <summary>
    /// The main test run, which sets a fixed state, checks registration, builds the row and then
    /// runs each group of checks under its own Safe with a Flush after it.
    /// </summary>
    private IEnumerator Bedroom()
    {
        Player p = Player.m_localPlayer;
        // Invulnerable, in ghost mode and placing for free, under a fixed clear morning with
        // clutter thinned to a tenth, for every check that follows.
        p.SetGodMode(true);
        p.SetGhostMode(true);
        p.m_noPlacementCost = true;
        EnvMan.instance.m_debugTimeOfDay = true;
        EnvMan.instance.m_debugTime = 0.36f;
        EnvMan.instance.m_debugEnv = "Clear";
        if (ClutterSystem.instance != null) { ClutterSystem.instance.m_amountScale = 0.1f; ClutterSystem.instance.ClearAll(); }
        Registration();
        Flush();

        // The room centre used by every later step.
        _room = FlatSpot(p.transform.position);
        _report.Add($"bedroom: flat spot {_room}");
        Stand(p, _room + new Vector3(0, 0, -8));
        yield return new WaitForSecondsRealtime(2f);
        ClearArea(_room, 40f);
        yield return new WaitForSecondsRealtime(1f);
        int i = 0;
        foreach (BedKind k in BedKind.All)
        {
            // Beds stand 5 m apart along x, centred on the room and turned 180°. With eight kinds,
            // index 0 sits at x −17.5 and index 7 at x 17.5.
            Vector3 at = _room + new Vector3((i - 3.5f) * 5f, 0f, 0f);
            at.y = Floor(at);
            GameObject go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(k.Prefab),
                at, Quaternion.Euler(0f, 180f, 0f));
            _beds[k] = go.GetComponent<DoubleBed>();
            i++;
        }
        for (int j = 0; j < 2; j++)
        {
            // The game's two beds follow at x 22.5 and 27.5 for the comparison photo; they stand
            // on terrain, not on foundations.
            Vector3 at = _room + new Vector3((4.5f + j) * 5f, 0f, 0f);
            at.y = ZoneSystem.instance.GetGroundHeight(at) + 0.02f;
            UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(j == 0 ? "bed" : "piece_bed02"), at, Quaternion.identity);
        }

        string[] line = { "woodwall", "darkwood_beam", "Piece_grausten_floor_2x2", "blackmarble_2x2x1" };
        for (int n = 0; n < line.Length; n++)
        {
            GameObject go = ZNetScene.instance.GetPrefab(line[n]);
            if (go == null) { _report.Add($"compare: no {line[n]}"); continue; }
            // Four build pieces at x 21, 23.1, 25.2 and 27.3 and z 3, photographed beside the
            // beds.
            Vector3 at = _room + new Vector3(21f + n * 2.1f, 0f, 3f);
            at.y = ZoneSystem.instance.GetGroundHeight(at);
            UnityEngine.Object.Instantiate(go, at, Quaternion.identity);
        }
        yield return new WaitForSecondsRealtime(3f);
        // Photos at time of day 0.42 with file prefix "b".
        yield return StartCoroutine(Safe(Photos("b", 0.42f)));
        Flush();

        // Order matters: Halves leaves the player holding a half of the box bed, which
        // SleepTogether reads as its own side.
        yield return StartCoroutine(Safe(Halves(p)));
        Flush();

        yield return StartCoroutine(Safe(ShelterAndHeat(p)));
        Flush();

        yield return StartCoroutine(Safe(SleepTogether(p)));
        Flush();

        yield return StartCoroutine(Safe(Colours(p)));
        Flush();

        yield return StartCoroutine(Safe(Basics(p)));
        Flush();

        yield return StartCoroutine(Safe(ApiForMods(p)));
        Flush();

        yield return StartCoroutine(Safe(Wobble(p)));
        Flush();
    }

    private static float Floor(Vector3 c)
    {
        // Several points, not one: a bed standing on a rise would have its
        // lower end floating over the ground its upper end left.
        float ground = float.MinValue;
        // Takes 25 samples at 1 m spacing over a 4 × 4 m square centred on c, keeping the highest.
        for (int x = -2; x <= 2; x++)
        for (int z = -2; z <= 2; z++)
            ground = Mathf.Max(ground, ZoneSystem.instance.GetGroundHeight(c + new Vector3(x, 0f, z)));

        // A real foundation sets the level and supports it.
        GameObject fl = ZNetScene.instance.GetPrefab("wood_floor");
        // When the floor prefab is missing, the bed stands 2 cm above the highest ground with no
        // foundation.
        if (fl == null) return ground + 0.02f;
        float top = 0f;
        // Places four floor pieces centred 1 m off in x and z around c, based 2 cm over the
        // highest ground; top is how far the highest collider reaches above that base.
        for (int x = -1; x <= 1; x += 2)
        for (int z = -1; z <= 1; z += 2)
        {
            var foundation = UnityEngine.Object.Instantiate(fl, new Vector3(c.x + x, ground + 0.02f, c.z + z), Quaternion.identity);
            WearNTear wnt = foundation.GetComponent<WearNTear>();
            if (wnt != null) wnt.m_noSupportWear = false;
            Collider cc = foundation.GetComponentInChildren<Collider>();
            if (cc != null) top = Mathf.Max(top, cc.bounds.max.y - (ground + 0.02f));
        }
        // Example: ground at 20.00 with colliders reaching 0.5 m above the base gives 20.52, the
        // top surface of the floor.
        return ground + 0.02f + top;
    }

    private void Registration()
    {
        // A kind counts only if its prefab exists with a Piece, has an icon, is in the hammer's
        // table, has both DoubleBed and the game's Bed, is in the bed comfort group and every
        // resource names an item; the count must equal the number of kinds, and each kind's line
        // is reported either way.
        int good = 0;
        foreach (BedKind k in BedKind.All)
        {
            GameObject go = ZNetScene.instance.GetPrefab(k.Prefab);
            Piece pc = go != null ? go.GetComponent<Piece>() : null;
            // TryGetValue leaves the icon null when none is registered, which fails the count
            // below.
            Pieces.Icons.TryGetValue(k.Prefab, out Sprite icon);
            // The icon itself.
            if (icon != null) SavePng(icon.texture, Path.Combine(_out, "icon_" + k.Key + ".png"));
            string cost = pc == null ? "-" : string.Join(",", pc.m_resources.Select(r => (r.m_resItem != null ? r.m_resItem.name : "MISSING") + ":" + r.m_amount));
            bool inHammer = PieceInHammer(go);
            _report.Add($"piece {k.Prefab} '{Lang.T(k.Token)}' icon {icon != null} cost {cost} station {pc?.m_craftingStation?.name} comfort {pc?.m_comfort} group {pc?.m_comfortGroup} cat {pc?.m_category} hammer {inHammer} bed {go?.GetComponent<Bed>() != null}");
            if (go != null && pc != null && icon != null && inHammer &&
                go.GetComponent<DoubleBed>() != null && go.GetComponent<Bed>() != null &&
                pc.m_comfortGroup == Piece.ComfortGroup.Bed &&
                pc.m_resources.All(r => r.m_resItem != null)) good++;
        }
        Check("eight beds registered with icon, cost and comfort", good.ToString(), BedKind.All.Length.ToString());

        // With the ICONS flag, three kinds are rendered at four yaws each, 12 images, and each
        // built model is destroyed after its render.
        if (Flag("ICONS"))
            foreach (BedKind k in new[] { BedKind.Box, BedKind.Dvergr, BedKind.Ember })
                foreach (float y in new[] { 35f, 55f, 235f, 325f })
                {
                    BuiltBed built = BedModels.Build(k);
                    Sprite s = Pieces.RenderIcon(built.Root, 128, y);
                    if (s != null) SavePng(s.texture, Path.Combine(_out, $"iconyaw_{k.Key}_{y:000}.png"));
                    UnityEngine.Object.Destroy(built.Root);
                }

        // The mesh layout of three game prefabs is reported for reference.
        foreach (string prefab in new[] { "wood_dragon1", "piece_dvergr_lantern", "rug_straw" })
        {
            GameObject g = ZNetScene.instance.GetPrefab(prefab);
            if (g == null) { _report.Add($"MESH {prefab} missing"); continue; }
            foreach (MeshFilter mf in g.GetComponentsInChildren<MeshFilter>(true))
                _report.Add($"MESH {prefab}/{mf.name} bounds {mf.sharedMesh?.bounds} lpos {g.transform.InverseTransformPoint(mf.transform.position)} lrot {mf.transform.rotation.eulerAngles} lscale {mf.transform.lossyScale}");
        }
    }

    private static bool PieceInHammer(GameObject go)
    {
        // True only when the prefab object itself is in the hammer item's build piece table; any
        // missing link in the chain gives false.
        if (go == null) return false;
        PieceTable pt = ObjectDB.instance.GetItemPrefab("Hammer")?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
        return pt != null && pt.m_pieces.Contains(go);
    }

    // Photos ----------------------------------------------------------------
    private IEnumerator Photos(string prefix, float time)
    {
        // Sets the time of day, removes ravens, and then photographs.
        EnvMan.instance.m_debugTime = time;
        foreach (var r in FindObjectsByType<Raven>(FindObjectsSortMode.None))
            UnityEngine.Object.Destroy(r.gameObject);
        yield return new WaitForSecondsRealtime(1.5f);

        // A wide shot of the whole row from 22 m away and 8 m up.
        yield return StartCoroutine(MainShot(prefix + "00_row", Look(_room + new Vector3(0f, 0.6f, 0f), 170, 22f, 8f), 55f));
        // Photo numbers follow kind order from 01, and n advances even when a bed is absent, so
        // each file number stays tied to its kind's position.
        int n = 1;
        foreach (BedKind k in BedKind.All)
        {
            if (_beds.TryGetValue(k, out DoubleBed b) && b != null)
            {
                // The aim point is 40% of the model's height above the bed's origin.
                Vector3 t = b.transform.position + Vector3.up * (BedModels.Size(k).y * 0.4f);
                yield return StartCoroutine(MainShot($"{prefix}{n:00}_{k.Key}", Look(t, 145f, 4.6f, 2.1f), 50f));
            }
            n++;
        }
        yield return StartCoroutine(MainShot(prefix + "09_vanilla", Look(_room + new Vector3(25, 0.6f, 0), 155, 7f, 3f), 50f));
    }

    // Two sleepers on one bed ------------------------------------------
    private IEnumerator Halves(Player p)
    {
        // Uses the box bed to check claiming one half, respawn, a second owner on the other half,
        // giving up and claiming again, and then the bunk's stacking.
        DoubleBed box = _beds[BedKind.Box];

        PlayerProfile profile = Game.instance.GetPlayerProfile();
        long me = profile.GetPlayerID();
        // Cleared first so the spawn checks below see only this claim.
        profile.ClearCustomSpawnPoint();
        Stand(p, box.transform.TransformPoint(new Vector3(-2f, 0, 0)));
        yield return new WaitForSecondsRealtime(1f);

        bool used = box.Interact(p, false, false);
        yield return new WaitForSecondsRealtime(1f);
        int mine = box.MySide();
        Check("claim takes a half", mine >= 0, $"used {used} side {mine} owners {box.Owner(0)}/{box.Owner(1)}");
        // The spawn must lie within 5 cm of this half's spawn point; Mathf.Max keeps the index at
        // 0 when the claim returned −1.
        Check("claim sets the spawn point to that half", profile.HaveCustomSpawnPoint() &&
                Vector3.Distance(profile.GetCustomSpawnPoint(), box.SpawnPoint(Mathf.Max(0, mine))) < 0.05f, "");
        Check("bed is current", box.IsCurrent(), "");

        // The game's own respawn search, within 5 m of the stored spawn point.
        Bed respawn = Game.instance.FindBedNearby(profile.GetCustomSpawnPoint(), 5f);
        Check("respawn finds this bed", respawn != null && respawn.GetComponent<DoubleBed>() == box, "");
        Check("respawn point is my half", respawn != null &&
                Vector3.Distance(respawn.GetSpawnPoint(), box.SpawnPoint(mine)) < 0.05f, "");
        _report.Add("hover: " + Flat(box.HoverText()));

        // The other half is taken by someone else.
        int theirs = 1 - mine;
        // With mine 0 the other half is 1, and the reverse. Half 1's owner sits under the mod's
        // keys and half 0's under the game's own owner keys, so a made-up owner is written
        // straight into the bed's network data; one frame passes before it is read.
        box.NView.GetZDO().Set(theirs == 1 ? Keys.Owner2 : ZDOVars.s_owner, 424242L);
        box.NView.GetZDO().Set(theirs == 1 ? Keys.OwnerName2 : ZDOVars.s_ownerName, "Astrid");
        yield return null;

        // Both halves must now hold different non-zero owners.
        Check("both halves owned", box.Owner(0) != 0 && box.Owner(1) != 0 && box.Owner(0) != box.Owner(1), "");
        Check("still my half after the other is taken", box.MySide() == mine && box.IsCurrent(), "");
        string both = box.HoverText();
        _report.Add("hover both: " + Flat(both));
        Check("hover names the other sleeper", both.Contains("Astrid"), "");
        // With both halves taken, Sides.Pick must return my side for my id and −1 for an unknown
        // id.
        Check("one player owns one half only", Sides.Pick(me, box.Owner(0), box.Owner(1), theirs) == mine, "");
        Check("a stranger finds the bed full", Sides.Pick(777L, box.Owner(0), box.Owner(1), 0) == -1, "");

        // Giving it up frees my half and not theirs.
        box.Interact(p, false, true);
        // The interaction above passes true as its third argument, and must free only my half.
        yield return new WaitForSecondsRealtime(1f);
        Check("give up frees my half", box.Owner(mine) == 0 && box.Owner(theirs) == 424242,
              $"owners {box.Owner(0)}/{box.Owner(1)}");
        Check("give up clears my spawn point", !profile.HaveCustomSpawnPoint(), "");

        box.Interact(p, false, false);
        yield return new WaitForSecondsRealtime(1f);
        Check("claim again takes the free half", box.MySide() == mine && box.IsCurrent(), "");
        // Only the other half's owner id is reset; SleepTogether's partner comes from Twin
        // instead.
        box.NView.GetZDO().Set(theirs == 1 ? Keys.Owner2 : ZDOVars.s_owner, 0L);

        // Bunk is the stacked pair: its upper deck sits above the lower one.
        DoubleBed bunk = _beds[BedKind.Bunk];
        // The upper lie point must be more than 0.8 m above the lower one.
        Check("bunk decks are stacked", bunk.LiePoint(1).position.y - bunk.LiePoint(0).position.y > 0.8f,
              $"lower {bunk.LiePoint(0).localPosition} upper {bunk.LiePoint(1).localPosition}");
    }

    // Protection and warmth --------------------------------------------
    private IEnumerator ShelterAndHeat(Player p)
    {
        // Which beds count as sleepable in the open: cover and roof together.
        foreach (BedKind k in BedKind.All)
        {
            // Exposure reads half 0's cover fraction and roof; sleepable outdoors means cover of
            // at least 0.8 together with a roof. Box and canopy must pass and plank must fail; the
            // other kinds are only reported.
            _beds[k].Exposure(0, out float cover, out bool roof);
            bool sheltered = cover >= 0.8f && roof;
            _report.Add($"exposure {k.Key}: cover {cover:0.00} roof {roof} → sleepable outdoors {sheltered}");
            if (k == BedKind.Box || k == BedKind.Canopy)
                Check($"{k.Key} bed is its own shelter (shut)", sheltered,
                      $"cover {cover:0.00} roof {roof}");
            else if (k == BedKind.Plank)
                Check("plank bed in the open is exposed (must be False)", sheltered.ToString(), "False");
        }

        // With the shelter option off, the canopy is exposed.
        Cfg.OwnShelter.Value = false;
        // Read with the shelter option off, which is restored right after the check.
        _beds[BedKind.Canopy].Exposure(0, out float c2, out bool r2);
        Check("canopy without the shelter option is exposed (must be False)", (c2 >= 0.8f && r2).ToString(), "False");
        Cfg.OwnShelter.Value = true;

        Vector3 ember = _beds[BedKind.Ember].transform.position;
        // Heat is probed at each bed's origin.
        Check("ember bed is warm", EffectArea.IsPointInsideArea(ember, EffectArea.Type.Heat, 0f) != null, "");
        Check("plank bed is not warm (must be False)", (EffectArea.IsPointInsideArea(_beds[BedKind.Plank].transform.position, EffectArea.Type.Heat, 0f) != null).ToString(), "False");
        Cfg.EmberHeat.Value = false;
        // Allows 0.6 s for the heat area to follow each config change.
        yield return new WaitForSecondsRealtime(.6f);
        Check("ember warmth off by config (must be False)", (EffectArea.IsPointInsideArea(ember, EffectArea.Type.Heat, 0f) != null).ToString(), "False");
        Cfg.EmberHeat.Value = true;
        yield return new WaitForSecondsRealtime(.6f);
        Check("ember warmth back on", EffectArea.IsPointInsideArea(ember, EffectArea.Type.Heat, 0f) != null, "");
    }

    // Sleeping together --------------------------------------------------
    private IEnumerator SleepTogether(Player p)
    {
        // Reads the side that Halves left the player holding in the box bed; every placement below
        // is based on it.
        DoubleBed box = _beds[BedKind.Box];
        int mine = box.MySide();

        // A fire beside the bed.
        Vector3 at = box.transform.TransformPoint(new Vector3(-2.6f, 0f, 1.6f));
        // The fire pit stands on terrain at local (−2.6, 0, 1.6) from the box bed.
        at.y = ZoneSystem.instance.GetGroundHeight(at);
        GameObject fire = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("fire_pit"), at, Quaternion.identity);

        EnvMan.instance.m_debugTime = .8f;                 // it is getting dark
        p.SetGhostMode(false);
        Stand(p, box.transform.TransformPoint(new Vector3(-2f, 0, 0)));
        yield return new WaitForSecondsRealtime(3f);       // let the area notice the fire
        // The sleep conditions are logged as information only, without a check.
        _report.Add($"can sleep {EnvMan.CanSleep()} sensed {p.IsSensed()} wet {p.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet)} heat {EffectArea.IsPointInsideArea(box.transform.position, EffectArea.Type.Heat, 0f) != null}");

        // The interaction lies the player down in the claimed half, and the clock then moves to
        // morning.
        box.Interact(p, false, false);
        EnvMan.instance.m_debugTime = .4f;                 // dawn
        yield return new WaitForSecondsRealtime(.5f);
        // AttachedTo must name this box bed and the same half that was claimed.
        Check("lying in my half", p.InBed() && DoubleBed.AttachedTo(p, out int ms) == box && ms == mine,
              $"inBed {p.InBed()} attached {p.IsAttached()}");

        int other = 1 - mine;
        // The second sleeper takes the other half.
        Player partner = Twin(box, side: other);
        yield return new WaitForSecondsRealtime(2.5f);
        Check("second sleeper is on the other half", box.Occupied(other) == partner, "");
        LieReport("me", p, box);
        LieReport("partner", partner, box);
        Check("doors shut while someone lies inside", box.Closedness > 0.99f, $"closed {box.Closedness:0.00}");
        Check("lying in the shut box counts as shelter", p.InShelter(), $"cover {p.m_coverPercentage:0.00} roof {p.m_underRoof}");
        yield return new WaitForSecondsRealtime(2.5f);
        // Comfort is read with the partner present and before waking; the expected rested time
        // uses this level plus one.
        int baseComfort = p.GetComfortLevel();

        _report.Add($"attached {DoubleBed.AttachedTo(p, out int s2) != null} side {s2} other occupied {DoubleBed.NameOf(box.Occupied(1 - mine))} warm cfg {Cfg.WarmTogether.Value}");
        // The partner's name comes from its network data, set by Twin.
        Check("warm together finds the partner",
              WarmTogether.BonusFor(p, out string partnerName) == 1 && partnerName == "Astrid", "partner " + partnerName);
        yield return StartCoroutine(MainShot("s01_box_shut", Look(box.transform.position + Vector3.up * 1f, 115, 4.2f, 1.6f)));

        // Waking with company: a longer rest.
        var seman = p.GetSEMan();
        // The rested effect is removed first so the one read after waking is new.
        seman.RemoveStatusEffect(SEMan.s_statusEffectRested, true);
        p.SetSleeping(true);
        yield return null;
        p.SetSleeping(false);
        yield return null;
        SE_Rested rested = seman.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
        float withTwo = rested != null ? rested.m_ttl : -1f;
        Check("waking together adds comfort", WarmTogether.LastBonus == 1,
              $"bonus {WarmTogether.LastBonus} partner {WarmTogether.LastPartner}");
        // Example: with a base comfort of 5 the rested time must be within 1 s of
        // Tuning.RestedSeconds(6).
        Check("rested lasts one comfort level longer",
              Mathf.Abs(withTwo - Tuning.RestedSeconds(baseComfort + 1)) < 1f,
              $"ttl {withTwo:0} comfort {baseComfort} expected {Tuning.RestedSeconds(baseComfort + 1):0}");

        // The partner is removed so the wake can be repeated alone.
        if (partner != null) { partner.AttachStop(); ZNetScene.instance.Destroy(partner.gameObject); }
        yield return new WaitForSecondsRealtime(.5f);
        seman.RemoveStatusEffect(SEMan.s_statusEffectRested, true);
        p.SetSleeping(true);
        yield return null;
        p.SetSleeping(false);
        yield return null;
        rested = seman.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
        // Alone, the granted bonus must be 0; the rested time is only reported.
        Check("alone: no bonus (must be 0)", WarmTogether.LastBonus.ToString(), "0");
        _report.Add($"rested alone ttl {(rested != null ? rested.m_ttl : -1):0} comfort {p.GetComfortLevel()}");

        p.AttachStop();
        yield return new WaitForSecondsRealtime(2f);

        // Where does the player actually stand after getting up?
        Vector3 stood = box.transform.InverseTransformPoint(p.transform.position);
        // After getting up the player must stand more than 1.2 m towards the box bed's local −x
        // and out of bed; the bed's last detach record goes into the detail.
        Check("gets up in front of the box bed", stood.x < -1.2f && !p.InBed(),
              $"local {stood} {DoubleBed.LastDetach}");
        yield return new WaitForSecondsRealtime(1.5f);
        // The doors must be fully open 1.5 s later.
        Check("doors open again", box.Closedness < 0.01f, $"closed {box.Closedness:0.00}");
        ZNetScene.instance.Destroy(fire);

        // The canopy draws its curtains round a sleeper.
        EnvMan.instance.m_debugTime = .36f;
        p.SetGhostMode(true);
        // The canopy is tested with a direct attach, without a claim.
        DoubleBed canopy = _beds[BedKind.Canopy];
        p.AttachStart(canopy.LiePoint(0), canopy.gameObject, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        yield return new WaitForSecondsRealtime(2.5f);
        Check("curtains drawn round a sleeper", canopy.Closedness > 0.99f, "");
        yield return StartCoroutine(MainShot("s02_canopy_drawn", Look(canopy.transform.position + Vector3.up * 1.1f, 145, 4.8f, 2f)));
        p.AttachStop();
        yield return new WaitForSecondsRealtime(2f);

        // Two on the plank bed.
        DoubleBed plank = _beds[BedKind.Plank];
        p.AttachStart(plank.LiePoint(0), plank.gameObject, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
        // Two sleepers on the plank bed, recorded by pose and photographed from the side and from
        // above.
        Player twin2 = Twin(plank, 1);
        yield return new WaitForSecondsRealtime(4.5f);
        LieReport("plank me", p, plank);
        LieReport("plank partner", twin2, plank);
        yield return StartCoroutine(MainShot("s03_plank_two", Look(plank.transform.position + Vector3.up * .6f, 160, 3.6f, 2.6f)));
        yield return StartCoroutine(MainShot("s04_plank_two_top", Look(plank.transform.position + Vector3.up * .5f, 180, 1.2f, 4.2f)));
        if (twin2 != null) { twin2.AttachStop(); ZNetScene.instance.Destroy(twin2.gameObject); }
        p.AttachStop();
        yield return new WaitForSecondsRealtime(1f);
    }

    private void LieReport(string who, Player p, DoubleBed bed)
    {
        // A null player gives a "none" line.
        if (p == null) { _report.Add($"lie {who}: none"); return; }
        Animator an = p.GetComponentInChildren<Animator>();
        Transform hips = an != null ? an.GetBoneTransform(HumanBodyBones.Hips) : null;
        Transform head = an != null ? an.GetBoneTransform(HumanBodyBones.Head) : null;
        SkinnedMeshRenderer smr = p.GetComponentInChildren<SkinnedMeshRenderer>();
        // Reports hips and head in the bed's frame, the animator's bed flag, and whether the first
        // skinned mesh is enabled and active.
        _report.Add($"lie {who}: hips {(hips != null ? bed.transform.InverseTransformPoint(hips.position).ToString() : "-")} head {(head != null ? bed.transform.InverseTransformPoint(head.position).ToString() : "-")} bool {an?.GetBool("attach_bed")} drawn {smr != null && smr.enabled && smr.gameObject.activeInHierarchy}");
    }

    private Player Twin(DoubleBed bed, int side)
    {
        // Spawns a second Player object 1 m above the given half's spawn point, names it through
        // its network data and lays it at that half's lie point.
        GameObject go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Player"),
                                                       bed.SpawnPoint(side) + Vector3.up, Quaternion.identity);
        Player pl = go.GetComponent<Player>();
        try
        {
            _report.Add($"twin: zdo {pl.m_nview?.GetZDO() != null} owner {pl.m_nview?.IsOwner()} zanim {pl.m_zanim != null} collider {pl.m_collider != null}");
            pl.m_nview.GetZDO().Set(ZDOVars.s_playerName, "Astrid");
            Animator a = pl.GetComponentInChildren<Animator>();
            if (a != null) a.cullingMode = AnimatorCullingMode.AlwaysAnimate;   // off-screen twins keep animating
            pl.AttachStart(bed.LiePoint(side), bed.gameObject, true, true, false, "attach_bed", new Vector3(0, .5f, 0), null);
            // The bed flag is also set directly on the animator, alongside the attach call.
            if (a != null) a.SetBool("attach_bed", true);
            pl.m_nview.GetZDO().Set(ZDOVars.s_wakeup, false);
            if (a != null) a.SetBool("wakeup", false);
            pl.transform.SetPositionAndRotation(bed.LiePoint(side).position, bed.LiePoint(side).rotation);
            // Kinematic body and disabled Player component keep it still at the lie point.
            pl.m_body.isKinematic = true;
            pl.enabled = false;
        }
        catch (Exception e) { _report.Add("twin failed: " + e); }
        // It is returned even after an exception, possibly only partly set up, and the error is
        // written to the report.
        return pl;
    }

    // Choice of colour ----------------------------------------------------
    private IEnumerator Colours(Player p)
    {
        // Checks dyeing a built bed, colour choice while placing, the hammer's colour strip and
        // ghost, and a live comfort change, then photographs every palette colour.
        DoubleBed plank = _beds[BedKind.Plank];
        int before = plank.ColorId;
        // Palette.Next gives the colour after the current one; the stored id is checked half a
        // second later.
        plank.RequestColor(Palette.Next(before));
        yield return new WaitForSecondsRealtime(.5f);
        Check("dyeing changes the stored colour", plank.ColorId == Palette.Next(before), $"{before} → {plank.ColorId}");
        Renderer blanket = plank.GetComponentsInChildren<Renderer>().FirstOrDefault(r => Mats.IsWool(r.sharedMaterial));
        // The blanket is the first renderer with a wool material, and it must use the wool
        // material for the new id.
        Check("blanket shows the colour", blanket != null && blanket.sharedMaterial == Mats.Wool(plank.ColorId), "");

        // The chosen colour before the first placement, through the game's own
        // placing ghost and then real placement.
        Selection.SetColorFor(BedKind.Jarl, 8);
        // Placing is set through reflection for the length of one Instantiate, so the new Jarl bed
        // is created as if by the player's placement and must take colour 8, chosen for that kind.
        System.Reflection.PropertyInfo placing = AccessTools.Property(typeof(Selection), "Placing");
        placing.SetValue(null, true);
        Vector3 spot = _room + new Vector3(0, 0, 8);
        spot.y = ZoneSystem.instance.GetGroundHeight(spot);
        GameObject placed = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(BedKind.Jarl.Prefab), spot, Quaternion.identity);
        placing.SetValue(null, false);
        // With network init disabled, the second copy has no network data and is expected to
        // report IsGhost while showing wool colour 8.
        ZNetView.m_forceDisableInit = true;
        GameObject ghost = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(BedKind.Jarl.Prefab), spot + new Vector3(4, 0, 0), Quaternion.identity);
        // The flag is reset at once so later objects initialise normally.
        ZNetView.m_forceDisableInit = false;
        yield return new WaitForSecondsRealtime(.5f);
        Check("a new bed takes the colour chosen while placing", placed.GetComponent<DoubleBed>().ColorId.ToString(), "8");
        DoubleBed g = ghost.GetComponent<DoubleBed>();
        Renderer gw = ghost.GetComponentsInChildren<Renderer>().FirstOrDefault(r => Mats.IsWool(r.sharedMaterial));
        Check("the ghost shows the chosen colour", g.IsGhost && gw != null && gw.sharedMaterial == Mats.Wool(8), "");
        UnityEngine.Object.Destroy(ghost);
        ZNetScene.instance.Destroy(placed);
        p.SetGhostMode(true);

        // And live in the hammer itself.
        Inventory inv = p.GetInventory();
        // A hammer is added and equipped, and a workbench is placed 3 m ahead and registered as a
        // known station before the piece list is rebuilt.
        inv.AddItem(ObjectDB.instance.GetItemPrefab("Hammer"), 1);
        ItemDrop.ItemData hammer = inv.GetAllItems().First(i => i.m_dropPrefab != null && i.m_dropPrefab.name == "Hammer");
        p.EquipItem(hammer, true);
        GameObject bench = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("piece_workbench"),
            p.transform.position + p.transform.forward * 3f, Quaternion.identity);
        yield return new WaitForSecondsRealtime(1f); // let the station announce itself
        p.AddKnownStation(bench.GetComponent<CraftingStation>());
        p.UpdateAvailablePiecesList();
        Piece canopy = ZNetScene.instance.GetPrefab(BedKind.Canopy.Prefab).GetComponent<Piece>();
        // GetPieceIndex finds the canopy's category and slot, which are then selected as a player
        // would select them.
        bool selected = p.m_buildPieces != null && p.m_buildPieces.GetPieceIndex(canopy, out Vector2Int idx, out Piece.PieceCategory cat);
        if (selected) { p.m_buildPieces.GetPieceIndex(canopy, out idx, out cat); p.SetBuildCategory(cat); p.SetSelectedPiece(idx); }
        yield return new WaitForSecondsRealtime(1f);
        Check("bed selected in the hammer", selected && Selection.Active(out _), $"selected {selected} place mode {p.InPlaceMode()}");
        // PaletteHud.Shown holds the strip's text and also serves as the detail.
        Check("the colour strip shows", PaletteHud.Shown.Length > 0, PaletteHud.Shown);
        Selection.SetColor(5);
        yield return new WaitForSecondsRealtime(.3f);
        GameObject gh = p.m_placementGhost;
        // The wool renderer on the placement ghost is found by a name containing "_Wool_".
        Renderer wool = gh != null ? gh.GetComponentsInChildren<Renderer>().FirstOrDefault(r => r.name.Contains("_Wool_")) : null;
        Check("the hammer's ghost shows the chosen colour",
              Selection.Color == 5 && wool != null && wool.sharedMaterial == Mats.Wool(5),
              $"ghost {gh?.name} wool {wool?.sharedMaterial?.name}");

        // Change the comfort and see whether the already-built plank bed follows.
        int oldComfort = _beds[BedKind.Plank].GetComponent<Piece>().m_comfort;
        // The comfort config is changed live and restored after the check; the already-built plank
        // bed's Piece must follow.
        BedKind.Plank.Comfort.Value = 2;
        Check("a comfort change reaches beds already built",
              _beds[BedKind.Plank].GetComponent<Piece>().m_comfort == 2, "");
        BedKind.Plank.Comfort.Value = oldComfort;
        yield return StartCoroutine(Shot("h01_placing_palette"));
        p.UnequipItem(hammer, true);
        ZNetScene.instance.Destroy(bench);
        p.SetGhostMode(true);

        // One photo per palette entry, named c00_<key> onward, each taken 0.3 s after the colour
        // request.
        for (int i = 0; i < Palette.All.Length; i++)
        {
            plank.RequestColor(i);
            yield return new WaitForSecondsRealtime(.3f);
            yield return StartCoroutine(MainShot($"c{i:00}_{Palette.All[i].Key}", Look(plank.transform.position + Vector3.up * .5f,
                                                                        150, 3.4f, 2f)));
        }
    }
}
