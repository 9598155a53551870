/*
 * Acts as the BepInEx entry point. Awake binds the config, registers translations, sets up the
 * pieces and applies the Harmony patches, in that order. The config must be bound before
 * Pieces.Init, because Init subscribes to each kind's config entries. Each frame, Update forwards
 * to Selection, and OnDestroy removes the patches again. The network attribute requires every
 * player to run the mod with a matching minor version.
 */
using System.IO;
using BepInEx;
using BepInEx.Logging;
using DoubleBeds.Gameplay;
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Utils;

namespace DoubleBeds;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
public class DoubleBedsPlugin : BaseUnityPlugin
{
    public const string PluginGuid = "zap.doublebeds";
    public const string PluginName = "Double Beds";
    public const string PluginVersion = "1.0.0";

    public static DoubleBedsPlugin Instance { get; private set; }
    public static string PluginDir { get; private set; }
    public static ManualLogSource Log { get; private set; }

    /// <summary>Path of a file in the mod's Assets folder, build folder layout (dll + Assets next to it).</summary>
    public static string AssetPath(string fileName) => Path.Combine(PluginDir ?? "", "Assets", fileName);

    private Harmony _harmony;

    private void Awake()
    {
        Instance = this;
        Log = Logger;
        // Info.Location is the path of the plugin dll, so AssetPath resolves files next to it. If
        // PluginDir were null, AssetPath would fall back to a relative Assets folder.
        PluginDir = Path.GetDirectoryName(Info.Location);

        Cfg.Bind(Config);
        Lang.Register();
        Pieces.Init();

        _harmony = new Harmony(PluginGuid);
        // Patches every Harmony class in this assembly, including Pieces.ApplyOnWorldStart.
        _harmony.PatchAll(typeof(DoubleBedsPlugin).Assembly);

        UI.PaletteHud.Ensure();
        Dev.SelfTest.TryStart(gameObject);
    }

    private void Update()
    {
        Selection.Update();
    }

    private void OnDestroy()
    {
        // Uses the null-conditional operator because Awake may have thrown before the Harmony
        // instance was created.
        _harmony?.UnpatchSelf();
    }
}
