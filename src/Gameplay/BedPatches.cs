using DoubleBeds.UI;
using HarmonyLib;
using UnityEngine;

namespace DoubleBeds.Gameplay
{
    /// <summary>
    /// Harmony patches that hand the vanilla bed's hover text, hover name, interaction, current-bed check and spawn point to the
    /// DoubleBed component. They also keep the body in place when a player stands up from a double bed. For a player lying in a
    /// shelter bed, the bed's cover counts as well.
    /// </summary>
    internal static class BedPatches
    {
        /// <summary>
        /// Vanilla beds have no DoubleBed, so every patch that asks Of returns true for them and
        /// lets the game's own method run.
        /// </summary>
        private static DoubleBed Of(Bed bed) => bed ? bed.GetComponent<DoubleBed>() : null;

        [HarmonyPatch(typeof(Bed), "GetHoverText")]
        private static class HoverText
        {
            private static bool Prefix(Bed __instance, ref string __result)
            {
                var db = Of(__instance);
                if (db == null) return true;
                try { __result = db.HoverText(); }
                catch (System.Exception e) { DoubleBedsPlugin.Log.LogWarning("Hover text: " + e.Message); __result = db.HoverName(); }
                return false;
            }
        }

        [HarmonyPatch(typeof(Bed), "GetHoverName")]
        private static class HoverName
        {
            private static bool Prefix(Bed __instance, ref string __result)
            {
                var db = Of(__instance);
                if (db == null) return true;
                __result = db.HoverName();
                return false;
            }
        }

        [HarmonyPatch(typeof(Bed), "Interact")]
        private static class Use
        {
            private static bool Prefix(Bed __instance, Humanoid human, bool repeat, bool alt, ref bool __result)
            {
                var db = Of(__instance);
                if (db == null) return true;
                try { __result = db.Interact(human, repeat, alt); }
                catch (System.Exception e) { DoubleBedsPlugin.Log.LogWarning("Using the bed failed: " + e); __result = false; }
                return false;
            }
        }

        [HarmonyPatch(typeof(Bed), "IsCurrent")]
        private static class Current
        {
            private static bool Prefix(Bed __instance, ref bool __result)
            {
                var db = Of(__instance);
                if (db == null) return true;
                __result = db.IsCurrent();
                return false;
            }
        }

        [HarmonyPatch(typeof(Bed), "GetSpawnPoint")]
        private static class SpawnPoint
        {
            private static bool Prefix(Bed __instance, ref Vector3 __result)
            {
                var db = Of(__instance);
                if (db == null) return true;
                __result = db.SpawnPointForLocal();
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "AttachStop")]
        private static class StandUpBeside
        {
            private static void Prefix(Player __instance, out bool __state)
            {
                // Recorded before the detach runs, since afterwards the player is no longer
                // attached; sleepers are excluded and keep the default stand-up handling.
                __state = !__instance.m_sleeping && DoubleBed.AttachedTo(__instance, out _) != null;
            }

            private static void Postfix(Player __instance, bool __state)
            {
                if (!__state || __instance.m_body == null) return;
                __instance.m_body.position = __instance.transform.position;       // keep the body where the player stood up
                // Clearing velocity stops the body from carrying motion left over from the attach.
                __instance.m_body.linearVelocity = Vector3.zero;
            }
        }

        /// <summary>For the local player in a shelter bed, the cover test is also run from the bed's probe point, and the better result counts.</summary>
        [HarmonyPatch(typeof(Player), "UpdateCover")]
        private static class CoverInBed
        {
            private static void Postfix(Player __instance)
            {
                // Only runs on the frame the game has just recomputed cover, which it marks by
                // resetting the timer to zero.
                if (__instance != Player.m_localPlayer || __instance.m_updateCoverTimer != 0f) return;
                var db = DoubleBed.ShelterBedOf(__instance);
                if (db == null) return;
                Cover.GetCoverForPoint(db.Probe.position, out float c, out bool under, 0.5f);
                // Keeps the higher cover of the two tests; the roof flag is OR-ed so either test
                // can set it.
                if (c > __instance.m_coverPercentage) __instance.m_coverPercentage = c;
                __instance.m_underRoof |= under;
            }
        }
    }
}
