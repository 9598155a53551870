// Stand-in for BepInEx's plugin base and attributes (BepInEx): BaseUnityPlugin with Config (a .cfg file in
// Paths.ConfigPath named after the plugin GUID), Logger (named after the plugin) and Info (location and
// metadata), the BepInPlugin and BepInDependency attributes, and Paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ConfigFile _config;
        private ManualLogSource _logger;
        private PluginInfo _info;

        public PluginInfo Info => _info ?? (_info = new PluginInfo
        {
            Metadata = MetadataHelper.GetMetadata(this),
            Location = GetType().Assembly.Location,
            Instance = this,
        });

        public ConfigFile Config => _config ?? (_config =
            new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), true, Info.Metadata));

        protected ManualLogSource Logger => _logger ?? (_logger = BepInEx.Logging.Logger.CreateLogSource(Info.Metadata.Name));
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    public static class MetadataHelper
    {
        /// <summary>The BepInPlugin attribute of a plugin's type, or null.</summary>
        public static BepInPlugin GetMetadata(Type pluginType) =>
            (BepInPlugin)Attribute.GetCustomAttribute(pluginType, typeof(BepInPlugin));

        public static BepInPlugin GetMetadata(object plugin) => GetMetadata(plugin.GetType());
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; protected set; }
        public string Name { get; protected set; }
        public Version Version { get; protected set; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; protected set; }
        public DependencyFlags Flags { get; protected set; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    /// <summary>BepInEx's folders. Stand-in: ConfigPath and PluginPath are settable so a host can point it at a temp folder.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        public static string PluginPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "plugins");
    }
}
