namespace DoubleBeds.Core
{
    /// <summary>
    /// Pure pairing rules. No Unity, BepInEx or Valheim dependencies.
    /// </summary>
    public static class Sides
    {
        public const int Count = 2;

        /// <summary>
        /// Which of the two sides a press of E on a bed means. Your own already-claimed side always wins.
        /// Otherwise you get the side you are aiming at, then the other if it is free.
        /// Returns -1 when both sides are someone else's.
        /// </summary>
        public static int Pick(long me, long owner0, long owner1, int aimed)
        {
            // An owner of 0 means unowned. A player id of 0 never matches, so such a player can't
            // count as owning an unclaimed side.
            if (me != 0 && owner0 == me) return 0;
            if (me != 0 && owner1 == me) return 1;
            // An aimed value outside 0..1 counts as side 0.
            if (aimed < 0 || aimed > 1) aimed = 0;
            int other = 1 - aimed;
            if (OwnerOf(aimed, owner0, owner1) == 0) return aimed;
            if (OwnerOf(other, owner0, owner1) == 0) return other;
            return -1;
        }

        /// <summary>
        /// What a press on a side does: an unowned side is claimed, someone else's side does nothing,
        /// and your own side becomes your spawn, or is slept in if it already is your spawn.
        /// </summary>
        public static SideAction ActionOn(int side, long me, long owner0, long owner1, bool isCurrentSpawn)
        {
            if (side < 0) return SideAction.None;
            long owner = OwnerOf(side, owner0, owner1);
            if (owner == 0) return SideAction.Claim;
            // Only a side the player owns can lead to spawn or sleep.
            if (owner != me) return SideAction.None;
            return isCurrentSpawn ? SideAction.Sleep : SideAction.SetSpawn;
        }

        public static long OwnerOf(int side, long owner0, long owner1)
        {
            // Any side value other than 1 reads owner0.
            return side == 1 ? owner1 : owner0;
        }

        /// <summary>
        /// Which side a point aims at, given where the bed's dividing plane is.
        /// stacked   - the sides are split along localY rather than localX
        /// split     - the position of the dividing plane on that axis
        /// </summary>
        public static int Aimed(bool stacked, double localX, double localY, double split)
        {
            // A point exactly on the split counts as side 1.
            return stacked ? (localY >= split ? 1 : 0) : (localX >= split ? 1 : 0);
        }
    }

    public static class Tuning
    {
        public const float MoverSeconds = 1.4f;

        /// <summary>Closest another sleeper may come to a lying point.</summary>
        public const float OccupiedRadius = 0.45f;

        public const int MaxWarmBonus = 3;

        // Rested time: a base at comfort 1, plus a fixed amount per comfort level above that.
        public const float RestedBaseSeconds = 480f;
        public const float RestedPerComfortSeconds = 60f;

        public static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }

        /// <summary>How long a comfort-N rest is worth: 8 minutes at comfort 1, one more minute per level above.</summary>
        public static float RestedSeconds(int comfort) { return RestedBaseSeconds + (comfort - 1) * RestedPerComfortSeconds; }
    }
}
