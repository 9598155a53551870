// Stand-in for Jotunn's localization (Jotunn.Managers.LocalizationManager, Jotunn.Entities.CustomLocalization):
// each mod's translations per language, fed into the game's Localization for the selected language (English
// underneath) whenever it is set up, and at once when added.
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        private static LocalizationManager _instance;
        public static LocalizationManager Instance => _instance ?? (_instance = new LocalizationManager());

        private readonly Dictionary<Assembly, CustomLocalization> _byMod = new Dictionary<Assembly, CustomLocalization>();
        private readonly List<CustomLocalization> _localizations = new List<CustomLocalization>();

        static LocalizationManager() => EngineLoop.Reset += () => _instance = null;

        private LocalizationManager() => Localization.OnLanguageSetup += (loc, language) => Apply(loc, language);

        /// <summary>The calling mod's own localization.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CustomLocalization GetLocalization()
        {
            Assembly mod = Assembly.GetCallingAssembly();
            if (!_byMod.TryGetValue(mod, out CustomLocalization loc))
            {
                loc = new CustomLocalization();
                _byMod[mod] = loc;
                AddLocalization(loc);
            }
            return loc;
        }

        public void AddLocalization(CustomLocalization customLocalization)
        {
            if (customLocalization == null || _localizations.Contains(customLocalization)) return;
            _localizations.Add(customLocalization);
            customLocalization.Changed += Refresh;
            Refresh();
        }

        /// <summary>The word of the selected language, or English, or the token itself.</summary>
        public string TryTranslate(string word)
        {
            string token = word.TrimStart('$');
            return Localization.instance.TryTranslate(token, out string t) ? t : word;
        }

        private void Refresh()
        {
            Localization loc = Localization.instance;
            Apply(loc, loc.GetSelectedLanguage());
        }

        private void Apply(Localization loc, string language)
        {
            foreach (CustomLocalization cl in _localizations)
            {
                foreach (var kv in cl.GetTranslations("English")) loc.AddWord(kv.Key, kv.Value);
                if (language != "English")
                    foreach (var kv in cl.GetTranslations(language)) loc.AddWord(kv.Key, kv.Value);
            }
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _map = new Dictionary<string, Dictionary<string, string>>();

        internal event System.Action Changed;

        public void AddTranslation(string language, Dictionary<string, string> tokenValue)
        {
            if (!_map.TryGetValue(language, out var words)) _map[language] = words = new Dictionary<string, string>();
            foreach (var kv in tokenValue) words[kv.Key.TrimStart('$')] = kv.Value;
            Changed?.Invoke();
        }

        public void AddTranslation(string language, string token, string translation) =>
            AddTranslation(language, new Dictionary<string, string> { [token] = translation });

        public IEnumerable<string> GetLanguages() => _map.Keys;

        public IReadOnlyDictionary<string, string> GetTranslations(string language) =>
            _map.TryGetValue(language, out var words) ? words : new Dictionary<string, string>();

        public bool Contains(string language, string token) => _map.TryGetValue(language, out var w) && w.ContainsKey(token.TrimStart('$'));
    }
}
