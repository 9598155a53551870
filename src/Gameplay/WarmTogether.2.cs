using DoubleBeds.Core;
using HarmonyLib;
using UnityEngine;

namespace DoubleBeds.Gameplay
{
    internal static class WarmTogether
    {
        private static int _bonus;

        /// <summary>How warm the night that just ended was with company, and who brought it.
        /// Zero when there was no bonus.</summary>
        public static int LastBonus { get; private set; }
        public static string LastPartner { get; private set; } = "";

        /// <summary>
        /// The comfort bonus for lying in a double bed while someone else lies in its other side.
        /// </summary>
        public static int BonusFor(Player p, out string partner)
        {
            partner = "";
            if (!Cfg.WarmTogether.Value) return 0;

            DoubleBed bed = DoubleBed.AttachedTo(p, out int side);
            if (bed == null) return 0;

            // Partners must share one bed and lie in opposite sides; two players in the same side
            // never count.
            Player other = bed.Occupied(1 - side);
            if (other == null || other == p) return 0;

            partner = other.GetPlayerName();
            // The configured bonus is held to the range 1 to 3.
            return Tuning.Clamp(Cfg.WarmBonus.Value, 1, 3);
        }

        // ------------------------------------------------------------ the night

        [HarmonyPatch(typeof(Player), "SetSleeping")]
        private static class Wake
        {
            private static void Prefix(Player __instance, bool sleep)
            {
                // Cleared on every call, so a bonus from a previous night cannot leak into this
                // one.
                _bonus = 0;
                // Computed only when the local player goes from sleeping to awake, while they are
                // still attached to the bed; once SetSleeping runs, the attachment may already be
                // gone.
                if (sleep || !__instance.m_sleeping || __instance != Player.m_localPlayer) return;

                try
                {
                    _bonus = BonusFor(__instance, out string partner);
                    LastBonus = _bonus;
                    LastPartner = partner;
                }
                catch (System.Exception e) { DoubleBedsPlugin.Log.LogWarning("Warm together: " + e.Message); }
            }

            // After the normal wake-up handling.
            private static void Postfix(Player __instance)
            {
                if (_bonus > 0)
                    __instance.Message(MessageHud.MessageType.TopLeft,
                        Lang.T("db_msg_warm", LastPartner, _bonus));
            }

            /// <summary>
            /// Cleared after the wake-up, so the comfort bonus only applies to comfort read while
            /// SetSleeping runs.
            /// </summary>
            private static void Finalizer() { _bonus = 0; }
        }

        // ------------------------------------------------------------ the comfort itself

        /// <summary>
        /// Added on top of the comfort the surroundings give, for the local player while waking up
        /// beside a partner.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetComfortLevel")]
        private static class Comfort
        {
            private static void Postfix(Player __instance, ref int __result)
            {
                // Adds the bonus only for comfort read between the wake prefix and the finalizer.
                if (_bonus > 0 && __instance == Player.m_localPlayer) __result += _bonus;
            }
        }
    }
}
