// Stand-in for the one call of HarmonyX (the Harmony that BepInEx ships) that the real Lib.Harmony lacks:
// Harmony.UnpatchSelf removes every patch this Harmony instance applied.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
