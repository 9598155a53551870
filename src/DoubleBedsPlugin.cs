/*
 * Sets up the mod once at load time. Awake stores the static instance, logger and plugin folder,
 * binds settings, registers translations and pieces, applies Harmony patches, then prepares the
 * palette HUD and tries the self-test. Each frame is handed to Selection.Update, and the patches
 * are removed on destroy.
 */
using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;

namespace DoubleBeds
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class DoubleBedsPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "zap.doublebeds";
        public const string PluginName = "Double Beds";
        public const string PluginVersion = "1.1.0";

        public static DoubleBedsPlugin Instance { get; private set; }
        public static string PluginDir { get; private set; }
        public static ManualLogSource Log { get; private set; }

        private Harmony _harmony;

        /// <summary>
        /// PluginDir is null until Awake sets it, so an earlier call falls back to an empty string
        /// and returns the relative path Assets/fileName.
        /// </summary>
        public static string AssetPath(string fileName) => Path.Combine(PluginDir ?? "", "Assets", fileName);

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            PluginDir = Path.GetDirectoryName(Info.Location);
            Cfg.Bind(Config);
            Lang.Register();
            Pieces.Init();
            _harmony = new Harmony(PluginGuid);
            // Patches the Harmony-annotated classes in this assembly under the plugin GUID, which
            // is how UnpatchSelf in OnDestroy finds them again.
            _harmony.PatchAll(typeof(DoubleBedsPlugin).Assembly);
            DoubleBeds.UI.PaletteHud.Ensure();
            DoubleBeds.Dev.SelfTest.TryStart(gameObject);
        }

        private void Update() => DoubleBeds.Gameplay.Selection.Update();

        private void OnDestroy() => _harmony?.UnpatchSelf();
    }
}
