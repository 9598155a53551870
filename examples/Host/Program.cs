// The start example: loads the mod as the host does (HostStart in stubs/), then reads one player action or host
// event a line from standard input, runs frames after each and prints what the game would show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DoubleBeds;
using DoubleBeds.Api;
using DoubleBeds.UI;
using UnityEngine;

namespace DoubleBeds.Examples
{
    using Console = System.Console;

    public static class Program
    {
        private const string Usage = "usage: pieces | select <prefab> | key <KeyCode> [shift] | place <x> <y> <z> [yaw] | stand <x> <y> <z> | "
            + "look <x> <y> <z> | use | alt | copy | sleep | wake | player <name> | roof on <x> <y> <z> | roof off | "
            + "set <setting> <value> | lang <language> | wait <seconds> | state | quit";

        private static Player _player;
        private static int _messages, _sounds;
        private static string _hover = "", _palette = "";

        public static void Main()
        {
            // Each process gets its own temporary root folder, because the folder name includes
            // the process id.
            string root = Path.Combine(Path.GetTempPath(), "doublebeds-host-" + Environment.ProcessId);
            HostStart.Load(root, typeof(DoubleBedsPlugin));
            // The mod having a SelfTest component chooses self-test mode, and no player commands
            // are read in that mode.
            if (DoubleBedsPlugin.Instance.GetComponent<DoubleBeds.Dev.SelfTest>() != null)
            {
                // As the game does: frames run by themselves, the self test enters its world and quits the game.
                Console.WriteLine("self test: started");
                while (!Application.QuitRequested) EngineLoop.RunFrame(HostStart.FrameTime);
                // The last line of report.txt is printed as the outcome. The report sits in the
                // folder named by the DOUBLEBEDS_SELFTEST environment variable.
                string report = Path.Combine(Environment.GetEnvironmentVariable("DOUBLEBEDS_SELFTEST"), "report.txt");
                Console.WriteLine("self test: " + report + "\n" + File.ReadLines(report).Last());
                EngineLoop.DestroyAll();
                return;
            }
            _player = HostStart.Enter("Ada");
            // A partner that is not a Player is printed by its m_name instead of a player name.
            DoubleBedsApi.WokeTogether += (p, partner) => Console.WriteLine("event: WokeTogether " + p.GetPlayerName() + " beside " + ((partner as Player)?.GetPlayerName() ?? partner.m_name));
            Console.WriteLine("config: " + DoubleBedsPlugin.Instance.Config.ConfigFilePath);
            Console.WriteLine("playing as " + _player.GetPlayerName() + "; " + Usage);
            Show();
            string line;
            // Reading stops at the end of input, where ReadLine returns null, or at the quit
            // command.
            while ((line = Console.ReadLine()) != null)
            {
                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // the gaps, so "place  1 2 3" gives four words.
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with # are skipped before Show, so they print
                // nothing.
                if (w.Length == 0 || w[0].StartsWith("#")) continue;
                if (w[0] == "quit") break;
                // A bad number (FormatException from Number) or a missing argument
                // (IndexOutOfRangeException from w[i]) prints the usage. Any other exception is
                // not caught here and ends the program.
                try
                {
                    if (!Do(w)) Console.WriteLine(Usage);
                }
                catch (FormatException) { Console.WriteLine(Usage); }
                catch (IndexOutOfRangeException) { Console.WriteLine(Usage); }
                // Show runs after every handled line, including a failed one, so its effects are
                // still printed.
                Show();
            }
            EngineLoop.DestroyAll();
        }

        /// <summary>
        /// Returns false for an unknown command or a rejected argument, so the caller prints the
        /// usage. Every case that runs frames ends on Frames, which returns true.
        /// </summary>
        private static bool Do(string[] w)
        {
            switch (w[0])
            {
                case "pieces":
                    foreach (Piece p in _player.m_buildPieces.m_pieces.Select(go => go.GetComponent<Piece>()))
                        Console.WriteLine($"  {p.name}: {Localization.instance.Localize(p.m_name)} ({p.m_category})");
                    return true;
                case "select":
                    // A failed select short-circuits the &&, so no frame runs and the usage is
                    // printed.
                    return HostStart.Select(_player, w[1]) && Frames(1);
                case "key":
                    // The key name is matched case-insensitively, so "key b" works as well as "key
                    // B".
                    if (!Enum.TryParse(w[1], true, out KeyCode key)) return false;
                    bool shift = w.Length > 2 && w[2] == "shift";
                    // Shift is held for both frames of the press. It is then released even when it
                    // was never held.
                    if (shift) ZInput.Hold(KeyCode.LeftShift);
                    ZInput.Press(key);
                    Frames(2);
                    ZInput.Release(KeyCode.LeftShift);
                    return true;
                case "place":
                    // The optional fifth word is the yaw in degrees round the y axis, for example
                    // "place 1 0 2 90"; it defaults to 0.
                    float yaw = w.Length > 4 ? Number(w[4]) : 0f;
                    Console.WriteLine(_player.PlacePieceAt(Point(w, 1), Quaternion.Euler(0f, yaw, 0f)) ? "placed" : "not placed");
                    return Frames(6);
                case "stand":
                    _player.transform.position = Point(w, 1);
                    return Frames(1);
                case "look":
                    HostStart.StandAndLook(_player, null, Point(w, 1));
                    return Frames(1);
                case "use":
                case "alt":
                    // use and alt both act on the hovered object; only the third argument to
                    // Interact differs.
                    _player.Interact(_player.GetHoverObject(), false, w[0] == "alt");
                    return Frames(6);
                case "copy":
                    Console.WriteLine(_player.CopyPiece() ? "copied" : "nothing to copy");
                    return Frames(1);
                case "sleep":
                    // The time of day is set first, then whatever is hovered is used, as with use.
                    EnvMan.instance.SetTimeOfDay(0.9f);
                    _player.Interact(_player.GetHoverObject(), false, false);
                    return Frames(6);
                case "wake":
                    _player.AttachStop();
                    return Frames(6);
                case "player":
                    _player = HostStart.UsePlayer(w[1]);
                    Console.WriteLine("playing as " + _player.GetPlayerName());
                    return Frames(1);
                case "roof":
                    // Only "roof on" reads coordinates. "roof off" passes Vector3.zero with false.
                    if (w[1] != "on" && w[1] != "off") return false;
                    HostStart.Roof(w[1] == "on" ? Point(w, 2) : Vector3.zero, w[1] == "on");
                    return Frames(1);
                case "set":
                    // The key is looked up across all sections, and the first entry with a
                    // matching key wins. The value is the remaining words joined by single spaces.
                    var entry = DoubleBedsPlugin.Instance.Config.Keys.Select(k => DoubleBedsPlugin.Instance.Config[k]).FirstOrDefault(e => e.Definition.Key == w[1]);
                    if (entry == null) return false;
                    entry.SetSerializedValue(string.Join(" ", w.Skip(2)));
                    // The value is printed after setting, so a value that failed to parse or was
                    // clamped shows what the entry really holds.
                    Console.WriteLine(entry.Definition.Key + " = " + entry.GetSerializedValue());
                    return Frames(1);
                case "lang":
                    Localization.instance.SetLanguage(w[1]);
                    return Frames(1);
                case "wait":
                    // Runs frames for the given seconds and returns true itself instead of going
                    // through Frames.
                    EngineLoop.RunSeconds(Number(w[1]), HostStart.FrameTime);
                    return true;
                case "state":
                    State();
                    return true;
                default:
                    return false;
            }
        }

        private static void State()
        {
            Vector3 at = _player.transform.position;
            // BedOf gives null and side -1 when the player is in no double bed, which prints "bed
            // none".
            GameObject bed = DoubleBedsApi.BedOf(_player, out int side);
            PlayerProfile profile = Game.instance.GetPlayerProfile();
            // With no rested effect the line shows "rested no"; otherwise it shows the remaining
            // time in whole seconds.
            StatusEffect rested = _player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
            Console.WriteLine($"  {_player.GetPlayerName()} at {at}: comfort {_player.GetComfortLevel()}, cover {_player.m_coverPercentage:0.00}, "
                + $"roof {_player.m_underRoof}, rested {(rested != null ? rested.GetRemaningTime().ToString("0") + " s" : "no")}, heat {EffectArea.IsPointInsideArea(at, EffectArea.Type.Heat) != null}, "
                + $"bed {(bed != null ? bed.name + " side " + side : "none")}{(_player.InBed() ? " (in bed)" : "")}, "
                + $"spawn {(profile.HaveCustomSpawnPoint() ? profile.GetCustomSpawnPoint().ToString() : "world start")}");
        }

        private static bool Frames(int count)
        {
            EngineLoop.RunFrames(count, HostStart.FrameTime);
            return true;
        }

        // Prints what appeared since the last line: messages, the hover text, the palette HUD and the sounds started.
        private static void Show()
        {
            // _messages counts the records already printed, so only records added since the last
            // call are printed.
            for (; _messages < MessageHud.Record.Count; _messages++) Console.WriteLine("message: " + MessageHud.Record[_messages].Text);
            GameObject hovered = _player.GetHoverObject();
            // The text comes from the Hoverable on the hovered object or a parent; with neither it
            // is empty, which prints "(nothing)".
            string hover = hovered != null ? hovered.GetComponentInParent<Hoverable>()?.GetHoverText() ?? "" : "";
            // Newlines become " / " so each hover text stays on one output line. It is printed
            // only when it differs from the last one.
            if (hover != _hover) Console.WriteLine("hover: " + (hover.Length > 0 ? hover.Replace("\n", " / ") : "(nothing)"));
            _hover = hover;
            // An empty palette string is shown as "(hidden)". As with hover, it is printed only on
            // change.
            if (PaletteHud.Shown != _palette) Console.WriteLine("palette: " + (PaletteHud.Shown.Length > 0 ? PaletteHud.Shown : "(hidden)"));
            _palette = PaletteHud.Shown;
            for (; _sounds < AudioSource.Played.Count; _sounds++) Console.WriteLine("sound: " + AudioSource.Played[_sounds]);
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse the same under any system locale.
        /// </summary>
        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads three words starting at w[i] as x, y and z.
        /// </summary>
        private static Vector3 Point(string[] w, int i) => new Vector3(Number(w[i]), Number(w[i + 1]), Number(w[i + 2]));
    }
}
