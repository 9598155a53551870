/*
 * Harmony patches give the local player extra comfort when they wake beside another occupant of a
 * double bed. The SetSleeping prefix stores the partner and bonus in static fields before the wake
 * runs, so comfort read before the finalizer clears them includes the bonus. The postfix then
 * shows the message and raises the woke-together event.
 */
using HarmonyLib;

namespace DoubleBeds.Gameplay
{
    /// <summary>
    /// "Warm together": waking up in a bed you share with someone else gives you a little
    /// extra comfort, configured by the warm bonus setting (clamped to 1..3).
    /// </summary>
    internal static class WarmTogether
    {
        private static int _bonus;
        private static Character _partner;

        /// <summary>How many points of the last wake's comfort we added (0 = none).</summary>
        public static int LastBonus { get; private set; }

        /// <summary>Who else is sleeping in my bed, or null.</summary>
        public static Character PartnerOf(Player p)
        {
            DoubleBed bed = DoubleBed.AttachedTo(p, out int seat);
            if (bed == null) return null;
            // The other seat is 1 - seat: seat 0 gives 1, seat 1 gives 0. The identity check stops
            // a player who occupies both seats from counting as their own partner.
            var other = bed.Occupied(1 - seat);
            return other != null && other != p ? other : null;
        }

        public static int BonusFor(Player p, out string partner)
        {
            var other = PartnerOf(p);
            // The name is filled on every path, including when no bonus is granted.
            partner = DoubleBed.NameOf(other);
            // Returns 0 when there is no partner or the feature is switched off.
            if (other == null || !Cfg.WarmTogether.Value) return 0;
            return DoubleBeds.Core.Tuning.Clamp(Cfg.WarmBonus.Value, 1, DoubleBeds.Core.Tuning.MaxWarmBonus);
        }

        /// <summary>Who you shared the last wake with (set alongside <see cref="LastBonus"/>).</summary>
        public static string LastPartner { get; private set; } = "";

        [HarmonyPatch(typeof(Player), nameof(Player.SetSleeping))]
        private static class Wake
        {
            private static void Prefix(Player __instance, bool sleep)
            {
                // Cleared first so that an early return cannot carry over values from an earlier
                // call.
                _bonus = 0;
                _partner = null;
                // Only the local player going from sleeping to awake counts. Going to sleep, or
                // already being awake, is skipped.
                if (sleep || !__instance.m_sleeping || __instance != Player.m_localPlayer) return;
                try
                {
                    // The partner is kept even when the bonus is 0, so the event still fires with
                    // the feature disabled.
                    _partner = PartnerOf(__instance);
                    _bonus = BonusFor(__instance, out var partner);
                    LastBonus = _bonus;
                    LastPartner = partner;
                }
                catch (System.Exception e) { DoubleBedsPlugin.Log.LogWarning("Warm together: " + e.Message); }
            }
            private static void Postfix(Player __instance)
            {
                if (_bonus > 0) __instance.Message(MessageHud.MessageType.TopLeft, Lang.T("db_msg_warm", LastPartner, _bonus));
                if (_partner != null) DoubleBeds.Api.DoubleBedsApi.RaiseWokeTogether(__instance, _partner);
            }
            // Must not leak a stale comfort bonus into a later, unrelated wake.
            private static void Finalizer() { _bonus = 0; _partner = null; }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetComfortLevel))]
        private static class Comfort
        {
            private static void Postfix(Player __instance, ref int __result)
            {
                // _bonus is nonzero only between the wake prefix and its finalizer.
                if (_bonus > 0 && __instance == Player.m_localPlayer) __result += _bonus;
            }
        }
    }
}
