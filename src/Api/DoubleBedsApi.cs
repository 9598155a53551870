using System;
using DoubleBeds.Gameplay;
using UnityEngine;

namespace DoubleBeds.Api
{
    /// <summary>
    /// The mod's surface for other mods, found by name as "DoubleBeds.Api.DoubleBedsApi, DoubleBeds".
    /// A bed is passed as its GameObject (or any child of it); a half is 0 or 1.
    /// </summary>
    public static class DoubleBedsApi
    {
        /// <summary>Raised when the local player wakes beside someone in a double bed: the player, then the partner.</summary>
        public static event Action<Player, Character> WokeTogether;

        public static bool IsDoubleBed(GameObject go) { return Find(go) != null; }

        /// <summary>Where a sleeper of that half lies, or null.</summary>
        public static Transform LiePoint(GameObject go, int side)
        {
            DoubleBed bed = Find(go);
            return bed != null ? bed.LiePoint(side) : null;
        }

        /// <summary>True when the halves are one above the other (the bunk bed).</summary>
        public static bool IsStacked(GameObject go)
        {
            DoubleBed bed = Find(go);
            return bed != null && bed.Kind != null && bed.Kind.Stacked;
        }

        /// <summary>
        /// Claims a half for a player id and name through the bed's own claim. False for a half that
        /// is taken, a player who already holds the other half, or a bed not yet built.
        /// </summary>
        public static bool Reserve(GameObject go, int side, long playerId, string name)
        {
            DoubleBed bed = Find(go);
            if (bed == null || bed.IsGhost || !bed.NView.IsValid() || side < 0 || side > 1 || playerId == 0L) return false;
            if (bed.Owner(side) != 0L || bed.Owner(1 - side) == playerId) return false;
            bed.NView.InvokeRPC("DB_Claim", side, playerId, name ?? "");
            return true;
        }

        /// <summary>The player id holding a half, 0 when it is free.</summary>
        public static long Owner(GameObject go, int side)
        {
            DoubleBed bed = Find(go);
            return bed != null ? bed.Owner(side) : 0L;
        }

        /// <summary>Frees a half through the bed's own release; only the id that holds it does. False otherwise.</summary>
        public static bool Release(GameObject go, int side, long playerId)
        {
            DoubleBed bed = Find(go);
            if (bed == null || bed.IsGhost || !bed.NView.IsValid() || side < 0 || side > 1 || bed.Owner(side) != playerId) return false;
            bed.NView.InvokeRPC("DB_Release", side, playerId);
            return true;
        }

        /// <summary>Marks a character (a thrall, say) as lying in a half; null frees it again.</summary>
        public static void SetSleeper(GameObject go, int side, Character sleeper)
        {
            DoubleBed bed = Find(go);
            if (bed != null) bed.SetSleeper(side, sleeper);
        }

        /// <summary>Who lies in a half: the sleeper set, else a player in bed there; null for none.</summary>
        public static Character Sleeper(GameObject go, int side)
        {
            DoubleBed bed = Find(go);
            return bed != null ? bed.Occupied(side) : null;
        }

        /// <summary>Who lies in the other half of the player's bed, or null.</summary>
        public static Character PartnerOf(Player p) { return WarmTogether.PartnerOf(p); }

        /// <summary>The double bed the player lies in and the half, or null and −1.</summary>
        public static GameObject BedOf(Player p, out int side)
        {
            DoubleBed bed = DoubleBed.AttachedTo(p, out side);
            return bed != null ? bed.gameObject : null;
        }

        internal static void RaiseWokeTogether(Player p, Character partner)
        {
            Action<Player, Character> handlers = WokeTogether;
            if (handlers == null) return;
            // One failing listener must not keep the others from hearing it.
            foreach (Action<Player, Character> h in handlers.GetInvocationList())
            {
                try { h(p, partner); }
                catch (Exception e) { DoubleBedsPlugin.Log?.LogWarning("WokeTogether listener: " + e.Message); }
            }
        }

        private static DoubleBed Find(GameObject go) { return go != null ? go.GetComponentInParent<DoubleBed>() : null; }
    }
}
