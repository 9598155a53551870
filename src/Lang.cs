/*
 * Keeps an English and a German text for each token in one table and hands them to Jotunn's
 * localization when Register runs at plugin startup. Register splits the table into one dictionary
 * per language, keyed by the bare token without a "$". After that, T looks a token up by adding
 * the "$" prefix and fills its placeholders, while L takes a token that already carries the "$",
 * such as a piece name. Both return their input unchanged while the game's Localization instance
 * does not exist yet.
 */
using System.Collections.Generic;
using Jotunn.Managers;

namespace DoubleBeds;

/// <summary>
/// Only Register changes state, and it does so once, so T and L can be called from anywhere after
/// startup.
/// </summary>
public static class Lang
{
    /// <summary>
    /// Token, English and German text. Some texts carry {0}/{1} placeholders for string.Format.
    /// </summary>
    private static readonly (string Token, string English, string German)[] Texts =
    {
        ("db_piece_straw", "Straw pallet for two", "Strohlager für zwei"),
        ("db_piece_straw_desc",
            "A straw sack between four barked logs, a wool blanket and a deer hide. Two places, each with its own owner and spawn point.",
            "Ein Strohsack zwischen vier Rindenstämmen, dazu eine Wolldecke und ein Hirschfell. Zwei Plätze, jeder mit eigenem Besitzer und Spawnpunkt."),

        ("db_piece_plank", "Plank double bed", "Planken-Doppelbett"),
        ("db_piece_plank_desc",
            "The settler's bed made wide: pine planks, four posts, room for two. Each half has its own owner and spawn point.",
            "Das Siedlerbett in breit: Kiefernplanken, vier Pfosten, Platz für zwei. Jede Hälfte hat ihren eigenen Besitzer und Spawnpunkt."),

        ("db_piece_bunk", "Bunk bed", "Etagenbett"),
        ("db_piece_bunk_desc",
            "Two bunks on four posts, one above the other, with rungs at the foot. Saves room in a crowded longhouse.",
            "Zwei Kojen übereinander auf vier Pfosten, mit Sprossen am Fußende. Spart Platz im vollen Langhaus."),

        ("db_piece_box", "Box bed (lokrekkja)", "Kastenbett (Lokrekkja)"),
        ("db_piece_box_desc",
            "A closed cupboard bed of tarred boards. The doors slide shut when someone lies inside, and then its walls and roof are the sleepers' shelter.",
            "Ein geschlossenes Schrankbett aus geteerten Brettern. Die Türen schieben sich zu, wenn jemand darin liegt; dann sind seine Wände und sein Dach der Schutz."),

        ("db_piece_jarl", "Jarl's bed", "Jarlsbett"),
        ("db_piece_jarl_desc",
            "Turned posts with silver knobs, a shield on the headboard and wolf pelts over the foot. A bed for the hall's master and mistress.",
            "Gedrechselte Pfosten mit Silberknäufen, ein Schild am Kopfteil und Wolfsfelle über dem Fußende. Ein Bett für Herrin und Herrn der Halle."),

        ("db_piece_canopy", "Canopy bed", "Himmelbett"),
        ("db_piece_canopy_desc",
            "Four tarred posts with carved dragon heads carry a wool canopy. The curtains are drawn while someone sleeps, and then the bed is its own shelter.",
            "Vier geteerte Pfosten mit geschnitzten Drachenköpfen tragen einen Wollhimmel. Die Vorhänge werden zugezogen, solange jemand schläft; dann ist das Bett sein eigener Schutz."),

        ("db_piece_dvergr", "Dvergr marble bed", "Dvergr-Marmorbett"),
        ("db_piece_dvergr_desc",
            "Black marble banded in copper, a Yggdrasil-wood headboard and two Dvergr lanterns that dim while you sleep.",
            "Schwarzer Marmor mit Kupferbändern, ein Kopfteil aus Yggdrasilholz und zwei Dvergr-Laternen, die gedämpft leuchten, während du schläfst."),

        ("db_piece_ember", "Ember bed", "Glutbett"),
        ("db_piece_ember_desc",
            "A hollow grausten plinth with embers glowing behind iron grates. The bed is its own fire: no hearth needed nearby, only a house around it.",
            "Ein hohler Graustensockel, in dem hinter Eisengittern Glut leuchtet. Das Bett ist sein eigenes Feuer: Ein Herd daneben ist nicht nötig, nur ein Haus drumherum."),

        ("db_side_left", "Left", "Links"),
        ("db_side_right", "Right", "Rechts"),
        ("db_side_lower", "Lower", "Unten"),
        ("db_side_upper", "Upper", "Oben"),
        ("db_free", "free", "frei"),

        ("db_claim", "Claim this place ({0})", "Diesen Platz nehmen ({0})"),
        ("db_full", "Both places are taken", "Beide Plätze sind vergeben"),
        ("db_release", "Give up your place", "Deinen Platz freigeben"),
        ("db_msg_released", "You gave up your place ({0}).", "Du hast deinen Platz freigegeben ({0})."),
        ("db_msg_warm", "Warm together with {0}: +{1} comfort", "Zu zweit warm mit {0}: +{1} Komfort"),

        ("db_msg_samecolor", "This blanket already has that colour.", "Diese Decke hat schon diese Farbe."),
        ("db_msg_recolored", "Blanket dyed: {0}", "Decke gefärbt: {0}"),
        ("db_color_undyed", "Undyed wool", "Ungefärbte Wolle"),
        ("db_color_grey", "Grey wool", "Graue Wolle"),
        ("db_color_madder", "Madder red", "Krapprot"),
        ("db_color_rose", "Madder rose", "Krapprosa"),
        ("db_color_weld", "Weld yellow", "Waugelb"),
        ("db_color_green", "Woad green", "Waidgrün"),
        ("db_color_woad", "Woad blue", "Waidblau"),
        ("db_color_walnut", "Walnut brown", "Walnussbraun"),
        ("db_color_lichen", "Lichen purple", "Flechtenpurpur"),
        ("db_color_black", "Oak-gall black", "Gallapfelschwarz"),

        ("db_hud_title", "Blanket: {0}", "Decke: {0}"),
        ("db_hud_keys", "[{0}] next colour (Shift: back)   [{1}] dye the bed in view", "[{0}] nächste Farbe (Umschalt: zurück)   [{1}] Bett im Blick färben"),
    };

    public static void Register()
    {
        // Gets the localization object that Jotunn's manager keeps for this mod; the translations
        // added below go into it.
        var loc = LocalizationManager.Instance.GetLocalization();
        // There is one dictionary per language, and each maps a bare token such as db_claim to its
        // text.
        var en = new Dictionary<string, string>();
        var de = new Dictionary<string, string>();
        // Uses indexer assignment rather than Add, so a token listed twice keeps its last text
        // instead of throwing.
        foreach (var (token, english, german) in Texts)
        {
            en[token] = english;
            de[token] = german;
        }
        // The language names must match the game's language names. Only these two get translations
        // from this table.
        loc.AddTranslation("English", en);
        loc.AddTranslation("German", de);
    }

    /// <summary>Localized text with optional {0}/{1} arguments.</summary>
    public static string T(string token, params object[] args)
    {
        // Adds the "$" prefix that the game's localization expects. If no Localization instance
        // exists yet, the bare token itself is returned, for example db_free.
        var text = Localization.instance != null ? Localization.instance.Localize("$" + token) : token;
        // Without arguments, the text is returned untouched, so any {0} in it stays literal.
        if (args == null || args.Length == 0) return text;
        // For example, T("db_claim", "Left") gives "Claim this place (Left)". A text whose
        // placeholder index exceeds the arguments, such as {1} with one argument, throws
        // FormatException; in that case the unformatted text is shown instead.
        try { return string.Format(text, args); } catch (System.FormatException) { return text; }
    }

    /// <summary>A localized $token (a piece's or character's name or text); returns the token while no localization is loaded.</summary>
    public static string L(string token) => Localization.instance != null ? Localization.instance.Localize(token) : token;
}
