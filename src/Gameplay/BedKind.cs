using BepInEx.Configuration;

namespace DoubleBeds.Gameplay
{
    /// <summary>
    /// One of the double beds the mod adds. It holds the prefab, the default crafting station, recipe, comfort and cushion colour, and
    /// the config entries that override them. Stacked, Shelter and Heat mark the bunk, shelter and heat variants.
    /// </summary>
    public sealed class BedKind
    {
        /// <summary>
        /// Prefab is always "doublebed_" plus Key; ByPrefab relies on this naming.
        /// </summary>
        public readonly string Key, Prefab, DefaultStation, DefaultRecipe;
        public readonly int DefaultComfort;
        public bool Stacked, Shelter, Heat;
        /// <summary>
        /// DefaultColor is a palette index.
        /// </summary>
        public int DefaultColor;
        /// <summary>
        /// These entries start unset; they are filled from config elsewhere and override the
        /// Default values.
        /// </summary>
        public ConfigEntry<string> Recipe;
        public ConfigEntry<string> Station;
        public ConfigEntry<int> Comfort;

        public string Token => "db_piece_" + Key;

        private BedKind(string key, string station, string recipe, int comfort, int color)
        {
            Key = key; Prefab = "doublebed_" + key; DefaultStation = station; DefaultRecipe = recipe; DefaultComfort = comfort; DefaultColor = color;
        }

        // Straw uses the first dye.
        public static readonly BedKind Straw = new BedKind("straw", "piece_workbench", "Wood:8,DeerHide:4,LeatherScraps:4", 1, 0);
        public static readonly BedKind Plank = new BedKind("plank", "piece_workbench", "Wood:16,DeerHide:6,LeatherScraps:6", 1, 2);
        public static readonly BedKind Bunk = new BedKind("bunk", "piece_workbench", "Wood:24,DeerHide:6,LeatherScraps:8", 1, 6) { Stacked = true };
        public static readonly BedKind Box = new BedKind("box", "piece_workbench", "Wood:30,FineWood:12,BronzeNails:12,TrollHide:4", 1, 7) { Shelter = true };
        public static readonly BedKind Jarl = new BedKind("jarl", "piece_workbench", "FineWood:24,WolfPelt:6,Silver:4,LeatherScraps:8", 2, 2);
        public static readonly BedKind Canopy = new BedKind("canopy", "piece_workbench", "FineWood:30,LinenThread:24,LoxPelt:2,Tar:4,IronNails:10", 2, 6) { Shelter = true };
        public static readonly BedKind Dvergr = new BedKind("dvergr", "piece_stonecutter", "BlackMarble:16,YggdrasilWood:10,Copper:6,LinenThread:12,Eitr:2", 3, 6);
        public static readonly BedKind Ember = new BedKind("ember", "piece_stonecutter", "Grausten:30,FlametalNew:4,AskHide:6,LinenThread:12,SurtlingCore:2", 3, 9) { Heat = true };

        /// <summary>
        /// Lookup order follows this array; keys and prefab names must be unique for ByPrefab to be
        /// unambiguous.
        /// </summary>
        public static readonly BedKind[] All = { Straw, Plank, Bunk, Box, Jarl, Canopy, Dvergr, Ember };

        /// <summary>
        /// Returns null for any prefab that is not one of the double beds.
        /// </summary>
        public static BedKind ByPrefab(string prefab)
        {
            foreach (var k in All) if (k.Prefab == prefab) return k;
            return null;
        }
    }
}
