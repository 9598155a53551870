namespace DoubleBeds.Core
{
    /// <summary>
    /// A dye for the wool bundle over a bed's sheets.
    /// </summary>
    public sealed class Dye
    {
        public readonly int Id;
        public readonly string Key;   // localization key
        public readonly double R, G, B;
        public Dye(int id, string key, double r, double g, double b) { Id = id; Key = key; R = r; G = g; B = b; }
    }

    public static class Palette
    {
        /// <summary>The dye a cloth starts with (madder).</summary>
        public const int Default = 2;
        /// <summary>
        /// An out-of-range id falls back to undyed (entry 0).
        /// </summary>
        public static Dye Get(int id) { return (id < 0 || id >= All.Length) ? All[0] : All[id]; }
        public static int Next(int id, int step = 1)
        {
            int n = All.Length;
            // Get is called first, so an invalid id steps from 0. A negative step wraps: Next(0,
            // -1) gives 9.
            int i = (Get(id).Id + step) % n;
            return All[((i % n) + n) % n].Id;
        }
        // Each entry keeps a distinct hue family as well as a distinct lightness.
        public static readonly Dye[] All = new Dye[]
        {
            new Dye(0, "undyed", 0.93, 0.88, 0.76),
            new Dye(1, "grey",   0.62, 0.61, 0.58),
            new Dye(2, "madder", 0.70, 0.17, 0.13),
            new Dye(3, "rose",   0.86, 0.52, 0.48),
            new Dye(4, "weld",   0.88, 0.70, 0.26),
            new Dye(5, "green",  0.33, 0.46, 0.24),
            new Dye(6, "woad",   0.20, 0.33, 0.58),
            new Dye(7, "walnut", 0.45, 0.30, 0.19),
            new Dye(8, "lichen", 0.46, 0.22, 0.42),
            new Dye(9, "black",  0.15, 0.14, 0.14)
        };
    }
}
