/*
 * Groups a drape's numbers and flags: top, width, span, drops, folds, seed and hanging sides.
 */
namespace DoubleBeds.Visual
{
    internal struct Drape
    {
        public float Top, CenterX, HalfWidth, Z0, Z1, Edge;
        public float DropSides, DropFoot, Floor;
        public float Wave, Folds;
        public float Seed;
        public bool HangLeft, HangRight;
    }
}
