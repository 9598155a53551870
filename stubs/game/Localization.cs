// Stand-in for the game's Localization: the words of the selected language (English underneath, as the game
// loads it), $tokens in a text replaced by them, unknown tokens shown as [token]. Holds the vanilla words the
// mod's texts use; mods add theirs with AddWord (Jotunn does so for each language set up).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization m_instance;
    private static readonly Regex s_tokenRegex = new Regex(@"\$([\w]+)");

    /// <summary>Raised after a language is set up, for mods to add their words (Jotunn hooks it).</summary>
    public static event Action<Localization, string> OnLanguageSetup;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private string m_language = "English";

    public static Localization instance
    {
        get
        {
            if (m_instance == null) { m_instance = new Localization(); m_instance.SetupLanguage("English"); }
            return m_instance;
        }
    }

    public string GetSelectedLanguage() => m_language;
    /// <summary>
    /// Only the languages in the built-in table below are offered here (English and German), while
    /// the game lists every language it ships.
    /// </summary>
    public List<string> GetLanguages() => new List<string>(Vanilla.Keys);

    /// <summary>Switches the language: its words are loaded again.</summary>
    public void SetLanguage(string language) => SetupLanguage(language);

    private bool SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        foreach (var kv in Vanilla["English"]) m_translations[kv.Key] = kv.Value;
        if (Vanilla.TryGetValue(language, out var words))
            foreach (var kv in words) m_translations[kv.Key] = kv.Value;
        OnLanguageSetup?.Invoke(this, language);
        return true;
    }

    public void AddWord(string key, string text) => m_translations[key] = text;

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        return s_tokenRegex.Replace(text, m => Translate(m.Groups[1].Value));
    }

    public string Localize(string text, params string[] words) => Localize(string.Format(Localize(text), words));

    public string Translate(string word) => m_translations.TryGetValue(word, out string t) ? t : "[" + word + "]";

    public bool TryTranslate(string word, out string translated) => m_translations.TryGetValue(word, out translated);

    /// <summary>The game's own words the mod and its host show (English and German).</summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Vanilla = new Dictionary<string, Dictionary<string, string>>
    {
        ["English"] = new Dictionary<string, string>
        {
            ["KEY_Use"] = "E", ["KEY_AltPlace"] = "L-Shift",
            ["piece_bed"] = "Bed", ["piece_bed_description"] = "A bed to sleep in and to set your spawn point.",
            ["piece_bed_unclaimed"] = "Unclaimed bed", ["piece_bed_claim"] = "Claim",
            ["piece_bed_setspawn"] = "Set spawn", ["piece_bed_sleep"] = "Sleep",
            ["piece_workbench"] = "Workbench", ["piece_forge"] = "Forge", ["piece_stonecutter"] = "Stonecutter", ["piece_firepit"] = "Campfire",
            ["piece_guardstone"] = "Ward",
            ["msg_spawnpointset"] = "Spawn point set", ["msg_cantsleep"] = "You can only sleep at night",
            ["msg_bedneedroof"] = "This bed needs a roof", ["msg_bedtooexposed"] = "This bed is too exposed",
            ["msg_bedenemiesnearby"] = "There are enemies nearby", ["msg_bednofire"] = "You need a fire nearby to rest",
            ["msg_bedwet"] = "You are wet", ["msg_goodmorning"] = "Good morning",
            ["msg_privatezone"] = "A ward is protecting this area", ["msg_missingstation"] = "Requires a crafting station",
            ["msg_missingrequirement"] = "Missing requirements",
            ["item_wood"] = "Wood", ["item_deerhide"] = "Deer hide", ["item_leatherscraps"] = "Leather scraps",
            ["item_finewood"] = "Fine wood", ["item_bronzenails"] = "Bronze nails", ["item_trollhide"] = "Troll hide",
            ["item_wolfpelt"] = "Wolf pelt", ["item_silver"] = "Silver", ["item_linenthread"] = "Linen thread",
            ["item_loxpelt"] = "Lox pelt", ["item_tar"] = "Tar", ["item_ironnails"] = "Iron nails",
            ["item_blackmarble"] = "Black marble", ["item_yggdrasilwood"] = "Yggdrasil wood", ["item_copper"] = "Copper",
            ["item_eitr"] = "Refined eitr", ["item_grausten"] = "Grausten", ["item_flametal"] = "Flametal",
            ["item_askhide"] = "Asksvin hide", ["item_surtlingcore"] = "Surtling core", ["item_hammer"] = "Hammer",
        },
        ["German"] = new Dictionary<string, string>
        {
            ["KEY_Use"] = "E", ["KEY_AltPlace"] = "L-Umschalt",
            ["piece_bed"] = "Bett", ["piece_bed_description"] = "Ein Bett zum Schlafen und für deinen Spawnpunkt.",
            ["piece_bed_unclaimed"] = "Freies Bett", ["piece_bed_claim"] = "Beanspruchen",
            ["piece_bed_setspawn"] = "Spawnpunkt setzen", ["piece_bed_sleep"] = "Schlafen",
            ["piece_workbench"] = "Werkbank", ["piece_forge"] = "Schmiede", ["piece_stonecutter"] = "Steinmetz", ["piece_firepit"] = "Lagerfeuer",
            ["piece_guardstone"] = "Schutzstein",
            ["msg_spawnpointset"] = "Spawnpunkt gesetzt", ["msg_cantsleep"] = "Du kannst nur nachts schlafen",
            ["msg_bedneedroof"] = "Dieses Bett braucht ein Dach", ["msg_bedtooexposed"] = "Dieses Bett ist zu ungeschützt",
            ["msg_bedenemiesnearby"] = "Feinde sind in der Nähe", ["msg_bednofire"] = "Du brauchst ein Feuer in der Nähe",
            ["msg_bedwet"] = "Du bist nass", ["msg_goodmorning"] = "Guten Morgen",
            ["msg_privatezone"] = "Ein Schutzstein schützt diesen Bereich", ["msg_missingstation"] = "Benötigt eine Werkstation",
            ["msg_missingrequirement"] = "Fehlende Materialien",
            ["item_wood"] = "Holz", ["item_hammer"] = "Hammer",
        },
    };
}
