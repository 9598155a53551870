// Stand-in for BepInEx's config file (BepInEx.Configuration): Bind writes every entry with its description,
// type, default and acceptable values into a .cfg file and takes a value already there; a changed value
// raises SettingChanged and saves the file; Reload reads the file again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Unlike BepInEx's ConfigFile, which implements IDictionary&lt;ConfigDefinition,
    /// ConfigEntryBase&gt;, this stub offers only Keys, the two indexers and ContainsKey. It has no
    /// Remove, Clear, TryGetValue or Count, so an entry once bound stays in the file.
    /// </summary>
    public class ConfigFile
    {
        private readonly BepInPlugin _ownerMetadata;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly List<ConfigDefinition> _order = new List<ConfigDefinition>();
        private bool _disableSaving;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        /// <summary>Values read from the file whose entries are not bound (yet).</summary>
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        public event EventHandler ConfigReloaded;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            _ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public IEnumerable<ConfigDefinition> Keys => _order;
        public ConfigEntryBase this[ConfigDefinition key] => _entries[key];
        public ConfigEntryBase this[string section, string key] => _entries[new ConfigDefinition(section, key)];
        public bool ContainsKey(ConfigDefinition key) => _entries.ContainsKey(key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException($"Type {typeof(T)} is not supported by the config system.");
            if (_entries.TryGetValue(configDefinition, out var existing))
                return existing as ConfigEntry<T> ?? throw new ArgumentException($"{configDefinition} is already bound with another type.");

            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            _entries[configDefinition] = entry;
            _order.Add(configDefinition);
            if (OrphanedEntries.TryGetValue(configDefinition, out string stored))
            {
                entry.SetSerializedValue(stored);
                OrphanedEntries.Remove(configDefinition);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file: bound entries take its values (raising SettingChanged when they differ), the rest is kept.</summary>
        public void Reload()
        {
            _disableSaving = true;
            try
            {
                OrphanedEntries.Clear();
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                    int eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                    string value = line.Substring(eq + 1).Trim();
                    if (_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                    else OrphanedEntries[def] = value;
                }
            }
            finally { _disableSaving = false; }
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Writes every bound and orphaned entry, grouped by section.</summary>
        public void Save()
        {
            if (_disableSaving) return;
            var sb = new StringBuilder();
            if (_ownerMetadata != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {_ownerMetadata.Name} v{_ownerMetadata.Version}");
                sb.AppendLine($"## Plugin GUID: {_ownerMetadata.GUID}");
                sb.AppendLine();
            }
            var all = _order.Select(d => (d, (ConfigEntryBase)_entries[d], (string)null))
                .Concat(OrphanedEntries.Select(kv => (kv.Key, (ConfigEntryBase)null, kv.Value)));
            foreach (var group in all.GroupBy(x => x.Item1.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine("[" + group.Key + "]");
                foreach (var (def, entry, orphan) in group)
                {
                    sb.AppendLine();
                    if (entry != null) entry.WriteDescription(sb);
                    sb.AppendLine(def.Key + " = " + (entry != null ? entry.GetSerializedValue() : orphan));
                }
                sb.AppendLine();
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changed)
        {
            if (SaveOnConfigSet) Save();
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changed));
        }
    }

    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            // This stub rejects only null. BepInEx's ConfigDefinition also throws
            // ArgumentException for names with leading or trailing whitespace, or with characters
            // such as '=', '[', ']' or a newline. Here such names are accepted, and Reload cuts a
            // key at its first '='. So a key "a=b" that Save writes as "a=b = v" is read back as
            // key "a" with value "b = v", an orphaned entry.
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }
}
