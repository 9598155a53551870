// Stand-in for Jotunn's own logger (Jotunn.Logger): Jotunn's messages through a BepInEx log source.
using BepInEx.Logging;

namespace Jotunn
{
    public static class Logger
    {
        private static readonly ManualLogSource Source = BepInEx.Logging.Logger.CreateLogSource(Main.ModName);

        public static void LogDebug(object data) => Source.LogDebug(data);
        public static void LogInfo(object data) => Source.LogInfo(data);
        public static void LogWarning(object data) => Source.LogWarning(data);
        public static void LogError(object data) => Source.LogError(data);
    }
}
