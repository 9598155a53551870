// Stand-in for Jotunn's plugin class (Jotunn.Main): its GUID, which mods name as their dependency.
namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
        public const string ModName = "Jotunn";
        public const string Version = "2.20.0";
    }
}
