// Stand-in for Jotunn's utilities (Jotunn.Utils): AssetUtils.LoadTexture reading a PNG file into a Texture2D
// (null with a warning when it is missing or unreadable), and the NetworkCompatibility attribute.
using System;
using System.IO;
using UnityEngine;

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>Loads a PNG; a relative path is taken from BepInEx's plugins folder.</summary>
        public static Texture2D LoadTexture(string texturePath, bool relativePath = true)
        {
            string path = relativePath ? Path.Combine(BepInEx.Paths.PluginPath, texturePath) : texturePath;
            if (!File.Exists(path))
            {
                Logger.LogWarning("Texture not found: " + path);
                return null;
            }
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(path)))
            {
                Logger.LogWarning("Could not read the texture " + path);
                return null;
            }
            tex.name = Path.GetFileNameWithoutExtension(path);
            return tex;
        }
    }

    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod, NoNeedForSync }

    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; set; }
        public VersionStrictness EnforceSameVersion { get; set; }

        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }
}
