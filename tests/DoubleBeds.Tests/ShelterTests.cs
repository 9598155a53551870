/*
 * Places beds with their stations through the test host and walks a player through claiming a
 * side, lying down at night, sleeping and getting up. While doing so it checks curtains and doors,
 * cover, roof and exposure refusals, ember heat and glow, the warm-together bonus, and generated
 * sounds. Every test builds through Build and drives the player with Use, Lie and GetUp, which
 * advance engine time themselves. Config values are changed inside tests, and the WokeTogether
 * listeners are always removed in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DoubleBeds.Api;
using DoubleBeds.Gameplay;
using DoubleBeds.Visual;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace DoubleBeds.Tests
{
    public class ShelterTests
    {
        // The ember bed stands in the middle (it is the fire a sleeper needs); other beds go beside it.
        private static readonly Vector3 Middle = new Vector3(0f, 0f, 3f);
        /// <summary>
        /// Side beds stand 2.7 units to either side of the middle bed.
        /// </summary>
        private static readonly Vector3 Left = new Vector3(-2.7f, 0f, 3f);
        private static readonly Vector3 Right = new Vector3(2.7f, 0f, 3f);

        [Fact]
        public void Canopy_curtains_close_around_a_sleeper_outdoors_give_cover_and_open_again()
        {
            Player ada = Host.Start();
            // With ember set to true, the ember bed stands in the middle as the fire this canopy's
            // sleeper needs.
            GameObject canopy = Build(ada, "canopy", Right, ember: true);
            Mover[] curtains = canopy.GetComponentsInChildren<Mover>(true);
            var bed = canopy.GetComponent<DoubleBed>();

            Assert.True(Use(ada, Right));
            // The first use claims the side and sets the spawn point, even with no roof placed.
            Assert.Equal("Spawn point set", MessageHud.Record.Last().Text);
            Lie(ada, Right);
            // After 2.5 seconds in bed, the curtains have fully closed: Closedness is 1 and every
            // curtain is at its closed scale.
            EngineLoop.RunSeconds(2.5f);
            Assert.True(ada.InBed());
            Assert.Equal(1f, bed.Closedness);
            Assert.All(curtains, m => Assert.Equal(m.ClosedScale, m.transform.localScale));
            // No roof was placed, so both the cover of at least 0.8 and the roof flag must come
            // from the closed canopy.
            Assert.True(ada.m_coverPercentage >= 0.8f);
            Assert.True(ada.m_underRoof);

            GetUp(ada);
            Assert.False(ada.InBed());
            // Getting up must reopen the canopy fully, with Closedness back to 0 and every curtain
            // at its open scale.
            Assert.Equal(0f, bed.Closedness);
            Assert.All(curtains, m => Assert.Equal(m.OpenScale, m.transform.localScale));
        }

        [Fact]
        public void Ember_bed_heat_follows_its_setting_and_its_glow_dims_while_it_is_closed()
        {
            Player ada = Host.Start();
            GameObject ember = Build(ada, "ember", Middle, ember: false);
            HostStart.Roof(Middle, true);
            Light glow = ember.GetComponentInChildren<Light>();
            Vector3 at = ember.transform.position;

            // The heat area is tested at the bed's position. Turning the setting off removes it
            // within half a second and disables the light, and turning it on restores both.
            Assert.NotNull(EffectArea.IsPointInsideArea(at, EffectArea.Type.Heat));
            Cfg.EmberHeat.Value = false;
            EngineLoop.RunSeconds(0.5f);
            Assert.Null(EffectArea.IsPointInsideArea(at, EffectArea.Type.Heat));
            Assert.False(glow.isActiveAndEnabled);
            Cfg.EmberHeat.Value = true;
            EngineLoop.RunSeconds(0.5f);
            Assert.NotNull(EffectArea.IsPointInsideArea(at, EffectArea.Type.Heat));
            Assert.True(glow.intensity > 1.2f);

            Assert.True(Use(ada, Middle));
            Lie(ada, Middle);
            EngineLoop.RunSeconds(3f);
            // After three seconds in bed, the glow has dropped below 1; after getting up, it is
            // back above 1.2.
            Assert.True(glow.intensity < 1f);
            GetUp(ada);
            Assert.True(glow.intensity > 1.2f);
        }

        [Fact]
        public void Two_sleepers_in_one_bed_wake_warm_together()
        {
            Player ada = Host.Start();
            Build(ada, "ember", Middle, ember: false);
            HostStart.Roof(Middle, true);
            Cfg.WarmBonus.Value = 2;
            var woke = new List<(Player P, Character Partner, int Comfort)>();
            // The listener stores the comfort level at the moment the event fires, so it can be
            // compared with the level read afterwards.
            Action<Player, Character> listen = (p, c) => woke.Add((p, c, p.GetComfortLevel()));
            DoubleBedsApi.WokeTogether += listen;
            try
            {
                Player bo = SleepTogether(ada);
                // The message names the partner and the configured bonus of 2.
                Assert.Equal("Warm together with Ada: +2 comfort", MessageHud.Record.Last(m => m.Text.StartsWith("Warm")).Text);
                // Exactly one event fires, for Bo, with Ada as his partner.
                var wake = Assert.Single(woke);
                Assert.Same(bo, wake.P);
                Assert.Same(ada, wake.Partner);
                // The comfort recorded during the event is exactly the bonus, 2, above Bo's level
                // read afterwards.
                Assert.Equal(bo.GetComfortLevel() + 2, wake.Comfort);
                Assert.Equal(ada.GetComfortLevel(), bo.GetComfortLevel());
            }
            finally
            {
                DoubleBedsApi.WokeTogether -= listen;
            }
        }

        [Fact]
        public void Door_sounds_play_when_the_box_bed_closes_and_opens()
        {
            Player ada = Host.Start();
            GameObject box = Build(ada, "box", Left, ember: true);
            Mover[] doors = box.GetComponentsInChildren<Mover>(true);

            Assert.True(Use(ada, Left));
            Lie(ada, Left);
            // The clip is captured as the doors start to move when Ada lies down.
            AudioClip shut = NextSound();
            EngineLoop.RunSeconds(2f);
            Assert.All(doors, m => Assert.Equal(m.ClosedPos, m.transform.localPosition));
            GetUp(ada);
            Assert.All(doors, m => Assert.Equal(m.OpenPos, m.transform.localPosition));

            // Only sounds from the bed's own source are counted.
            var played = AudioSource.Played.Where(p => p.Source == "DoubleBeds_Sound").ToList();
            Assert.Equal(new[] { "DoubleBeds_SlideShut", "DoubleBeds_SlideOpen" }, played.Select(p => p.Clip));
            // The expected volume is 0.56, within three decimals. The swish test expects 0.4 with
            // Volume set to 0.5, and both fit the setting times 0.8.
            Assert.All(played, p => Assert.Equal(0.7f * 0.8f, p.Volume, 3));
            // Shutting plays at pitch 1 and opening at pitch 1.06.
            Assert.Equal(new[] { 1f, 1.06f }, played.Select(p => p.Pitch));
            Assert.True(Audible(shut));
        }

        [Fact]
        public void Warm_bonus_is_clamped_to_one_to_three_and_the_switch_turns_it_off()
        {
            Player ada = Host.Start();
            Build(ada, "ember", Middle, ember: false);
            HostStart.Roof(Middle, true);
            int events = 0;
            Action<Player, Character> listen = (p, c) => events++;
            DoubleBedsApi.WokeTogether += listen;
            try
            {
                // With the switch off, no warm message appears, but the wake event still fires
                // once.
                Cfg.WarmTogether.Value = false;
                SleepTogether(ada);
                Assert.DoesNotContain(MessageHud.Record, m => m.Text.StartsWith("Warm"));
                Assert.Equal(1, events);

                Cfg.WarmTogether.Value = true;
                // A bonus of 9 is clamped to 3, and a bonus of 0 is clamped to 1.
                Cfg.WarmBonus.Value = 9;
                Night();
                Assert.Equal("Warm together with Ada: +3 comfort", MessageHud.Record.Last().Text);

                Cfg.WarmBonus.Value = 0;
                Night();
                Assert.Equal("Warm together with Ada: +1 comfort", MessageHud.Record.Last().Text);
                // Three events for three nights show that the event fires once per shared night,
                // whatever the switch says.
                Assert.Equal(3, events);
            }
            finally
            {
                DoubleBedsApi.WokeTogether -= listen;
            }
        }

        [Fact]
        public void Exposure_needs_a_roof_and_cover_unless_a_closed_bed_shelters_itself()
        {
            Player ada = Host.Start();
            Mover[] curtains = Build(ada, "canopy", Left, ember: false).GetComponentsInChildren<Mover>(true);
            Assert.NotNull(HostStart.Place(ada, "doublebed_plank", Right));

            // A plank bed with no roof is refused with the roof message.
            Assert.False(Use(ada, Right));
            Assert.Equal("This bed needs a roof", MessageHud.Record.Last().Text);

            // With OwnShelter off, the canopy without a roof is too exposed. With it on, the claim
            // succeeds and the curtains stay open, since claiming a side does not close them.
            Cfg.OwnShelter.Value = false;
            Assert.False(Use(ada, Left));
            Assert.Equal("This bed is too exposed", MessageHud.Record.Last().Text);
            Cfg.OwnShelter.Value = true;
            Assert.True(Use(ada, Left));
            Assert.Equal("Spawn point set", MessageHud.Record.Last().Text);
            Assert.All(curtains, m => Assert.Equal(m.OpenScale, m.transform.localScale));

            // Once a roof covers the plank bed, the same use succeeds.
            HostStart.Roof(Right, true);
            Assert.True(Use(ada, Right));
            Assert.Equal("Spawn point set", MessageHud.Record.Last().Text);
        }

        [Fact]
        public void Generated_curtain_sound_is_audible_follows_the_volume_and_can_be_switched_off()
        {
            Player ada = Host.Start();
            Build(ada, "canopy", Right, ember: true);
            // A volume setting of 0.5 gives a played volume of 0.4.
            Cfg.Volume.Value = 0.5f;

            Assert.True(Use(ada, Right));
            Lie(ada, Right);
            AudioClip swish = NextSound();
            Assert.True(Audible(swish));
            Assert.Equal(0.4f, AudioSource.Played.Last().Volume, 3);
            Assert.Equal("DoubleBeds_Swish", AudioSource.Played.Last().Clip);

            Cfg.Sounds.Value = false;
            // With sounds off, getting up must add nothing to the played list, even though the
            // curtains open.
            int before = AudioSource.Played.Count;
            GetUp(ada);
            Assert.Equal(before, AudioSource.Played.Count);
        }

        [Fact]
        public void Shelter_kinds_have_movers_and_a_probe_under_their_own_roof()
        {
            Player ada = Host.Start();
            Build(ada, "box", Left, ember: true);
            HostStart.Place(ada, "doublebed_canopy", Right);
            var expected = new Dictionary<string, string[]>
            {
                ["doublebed_box"] = new[] { "door_head", "door_foot" },
                ["doublebed_canopy"] = new[] { "curtain_lh", "curtain_lf", "curtain_rh", "curtain_rf", "curtain_fl", "curtain_fr" },
                ["doublebed_ember"] = new string[0],
            };
            // Ghosts are left out, which leaves the box, the canopy and the middle ember bed.
            DoubleBed[] beds = DoubleBed.All.Where(b => !b.IsGhost).ToArray();
            Assert.Equal(3, beds.Length);
            foreach (DoubleBed bed in beds)
            {
                string[] names = expected[bed.Kind.Prefab];
                Mover[] movers = bed.GetComponentsInChildren<Mover>(true);
                Assert.Equal(names.OrderBy(n => n), movers.Select(m => m.name).OrderBy(n => n));
                // Every mover must change its position, its scale or both between closed and open.
                Assert.All(movers, m => Assert.True(m.ClosedPos != m.OpenPos || m.ClosedScale != m.OpenScale));
                Assert.All(movers, m => Assert.NotNull(m.GetComponent<Collider>()));
                Transform probe = bed.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "shelter_probe");
                // A shelter probe exists exactly when the kind is marked Shelter, and it must
                // count as under a roof from the bed's own parts.
                Assert.Equal(bed.Kind.Shelter, probe != null);
                if (probe != null) Assert.True(Cover.IsUnderRoof(probe.position));
            }
        }

        // The stations, the ember bed in the middle when asked for, and the bed of that kind at the point.
        private static GameObject Build(Player p, string kind, Vector3 at, bool ember)
        {
            // Both stations stand four units behind the beds.
            Assert.NotNull(HostStart.Place(p, "piece_workbench", new Vector3(0f, 0f, -4f)));
            Assert.NotNull(HostStart.Place(p, "piece_stonecutter", new Vector3(3f, 0f, -4f)));
            if (ember) Assert.NotNull(HostStart.Place(p, "doublebed_ember", Middle));
            GameObject bed = HostStart.Place(p, "doublebed_" + kind, at);
            Assert.NotNull(bed);
            return bed;
        }

        // Stands in front of the bed at that point, looks at its near half and presses the use key.
        private static bool Use(Player p, Vector3 bed)
        {
            // The player stands 1.5 to the right of the bed and 2 in front of it, and aims 0.5
            // left of and 0.5 above the bed's point.
            HostStart.StandAndLook(p, bed + new Vector3(1.5f, 0f, -2f), bed + new Vector3(-0.5f, 0.5f, 0f));
            EngineLoop.RunFrame(HostStart.FrameTime);
            return p.Interact(p.GetHoverObject(), false, false);
        }

        // At night, uses the claimed side again to lie down.
        private static void Lie(Player p, Vector3 bed)
        {
            // A time of day of 0.9 is night, so the use on a side already claimed lies the player
            // down.
            EnvMan.instance.SetTimeOfDay(0.9f);
            Use(p, bed);
            Assert.True(p.InBed());
        }

        // Sleeps through the night (everyone in bed), then gets up.
        private static void GetUp(Player p)
        {
            // Five seconds is enough to sleep through; the player must be awake again before
            // AttachStop takes them out of the bed.
            EngineLoop.RunSeconds(5f);
            Assert.False(p.m_sleeping);
            p.AttachStop();
            // Three seconds after leaving the bed, the closing parts have had time to reopen.
            EngineLoop.RunSeconds(3f);
        }

        // Ada and Bo claim the two sides of the middle bed and sleep the night through; returns Bo.
        private static Player SleepTogether(Player ada)
        {
            Assert.True(Use(ada, Middle));
            Lie(ada, Middle);
            Player bo = HostStart.UsePlayer("Bo");
            Assert.True(Use(bo, Middle));
            Lie(bo, Middle);
            EngineLoop.RunSeconds(5f);
            // Five seconds with both in bed is enough to sleep through the night, so Bo must be
            // awake again.
            Assert.False(bo.m_sleeping);
            return bo;
        }

        // Another night in bed for everyone already lying there.
        private static void Night()
        {
            EnvMan.instance.SetTimeOfDay(0.9f);
            EngineLoop.RunSeconds(5f);
        }

        // Runs frames until a bed sound starts (at most 2 s) and returns its clip.
        private static AudioClip NextSound()
        {
            int before = AudioSource.Played.Count;
            // Frames run one at a time, and the loop stops as soon as the played list grows.
            for (int i = 0; i < 60 && AudioSource.Played.Count == before; i++) EngineLoop.RunFrame(HostStart.FrameTime);
            // The last source named DoubleBeds_Sound is taken as the one that just played.
            AudioSource source = Object.FindObjectsOfType<AudioSource>().LastOrDefault(s => s.name == "DoubleBeds_Sound");
            Assert.NotNull(source);
            return source.clip;
        }

        private static bool Audible(AudioClip clip)
        {
            var data = new float[clip.samples * clip.channels];
            // A clip counts as audible when its data can be read and more than a tenth of its
            // samples exceed 0.01 in size; a clip of 44100 samples needs more than 4410.
            return clip.GetData(data, 0) && data.Count(x => Math.Abs(x) > 0.01f) > data.Length / 10;
        }
    }
}
