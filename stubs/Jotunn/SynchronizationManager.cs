// Stand-in for Jotunn's SynchronizationManager (Jotunn.Managers): OnConfigurationSynchronized, raised when the
// server's values of the admin-only settings (ConfigurationManagerAttributes.IsAdminOnly in a setting's tags)
// arrive. The host plays the server with ApplyServerValues.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Jotunn.Managers
{
    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public bool InitialSynchronization { get; set; }
        public HashSet<string> UpdatedPluginGUIDs { get; set; } = new HashSet<string>();
    }

    public class SynchronizationManager
    {
        private static SynchronizationManager _instance;
        public static SynchronizationManager Instance => _instance ?? (_instance = new SynchronizationManager());

        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        public bool PlayerIsAdmin { get; set; } = true;

        /// <summary>Stand-in: raises OnConfigurationSynchronized as after a synchronization.</summary>
        public static void RaiseConfigurationSynchronized(bool initial = false, params string[] pluginGuids)
        {
            var args = new ConfigurationSynchronizationEventArgs { InitialSynchronization = initial };
            foreach (string guid in pluginGuids) args.UpdatedPluginGUIDs.Add(guid);
            OnConfigurationSynchronized?.Invoke(Instance, args);
        }

        /// <summary>
        /// Stand-in for a synchronization from the server: the admin-only settings of the file among the given
        /// ones ("Section.Key" = text as in the .cfg file) take the server's values, then the event is raised.
        /// Returns how many settings were taken.
        /// </summary>
        public static int ApplyServerValues(ConfigFile file, IDictionary<string, string> values, bool initial = false)
        {
            int taken = 0;
            foreach (ConfigDefinition def in new List<ConfigDefinition>(file.Keys))
            {
                ConfigEntryBase entry = file[def];
                if (!IsAdminOnly(entry) || !values.TryGetValue(def.Section + "." + def.Key, out string text)) continue;
                entry.SetSerializedValue(text);
                taken++;
            }
            RaiseConfigurationSynchronized(initial);
            return taken;
        }

        /// <summary>Whether a tag of the setting is a ConfigurationManagerAttributes with IsAdminOnly set.</summary>
        public static bool IsAdminOnly(ConfigEntryBase entry)
        {
            foreach (object tag in entry.Description.Tags)
            {
                if (tag == null || tag.GetType().Name != "ConfigurationManagerAttributes") continue;
                object value = tag.GetType().GetField("IsAdminOnly")?.GetValue(tag) ?? tag.GetType().GetProperty("IsAdminOnly")?.GetValue(tag);
                if (value is bool b && b) return true;
            }
            return false;
        }
    }
}
