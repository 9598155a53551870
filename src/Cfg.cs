/*
 * Creates all of the mod's BepInEx config entries in a single Bind call. The building entries for
 * each bed are stored on its BedKind, and the sleeping and client entries go into the static
 * fields that other code reads. Every entry given the srv attributes carries IsAdminOnly, and the
 * client entries are bound without it. Bind must run before anything reads these fields or a
 * kind's Recipe, Station or Comfort, because they stay null until then; the plugin calls it first
 * in Awake.
 */
using BepInEx.Configuration;
using DoubleBeds.Gameplay;
using UnityEngine;

namespace DoubleBeds;

/// <summary>
/// All settings. Every admin-only setting is marked with a lock icon in ConfigurationManager
/// and is overruled by the server for every player; everything else is local.
/// </summary>
public static class Cfg
{
    // --- 2 - Sleeping ------------------------------------------------------------------------------

    public static ConfigEntry<bool> WarmTogether;
    public static ConfigEntry<bool> OwnShelter;
    public static ConfigEntry<bool> EmberHeat;
    /// <summary>
    /// Bound under the key WarmTogetherComfort rather than the field's name, and limited to 1 to 3.
    /// </summary>
    public static ConfigEntry<int> WarmBonus;

    // --- 3 - Client --------------------------------------------------------------------------------

    public static ConfigEntry<KeyCode> KeyColor;
    public static ConfigEntry<KeyCode> KeyRecolor;
    public static ConfigEntry<bool> ShowPalette;
    public static ConfigEntry<bool> Sounds;
    public static ConfigEntry<float> Volume;

    public static void Bind(ConfigFile c)
    {
        // One attributes object is shared by every admin-only entry; the client entries below
        // never receive it, so they stay local.
        var srv = new ConfigurationManagerAttributes { IsAdminOnly = true };

        foreach (var kind in BedKind.All)
        {
            // Builds the key suffix by upper-casing the first character of the kind's key, so a
            // key such as "box" gives RecipeBox, StationBox and ComfortBox. An empty key would
            // throw here.
            var name = char.ToUpperInvariant(kind.Key[0]) + kind.Key.Substring(1);
            kind.Recipe = c.Bind("1 - Building", "Recipe" + name, kind.DefaultRecipe,
                new ConfigDescription("Build cost of the " + kind.Key + " bed, \"Item:amount,Item:amount\".", null, srv));
            kind.Station = c.Bind("1 - Building", "Station" + name, kind.DefaultStation,
                new ConfigDescription("Crafting station that has to be near to build the " + kind.Key + " bed (prefab name, empty for none).", null, srv));
            // The 0 to 5 range matches the clamp that Pieces.ApplyConfig applies when it copies
            // the value onto the piece.
            kind.Comfort = c.Bind("1 - Building", "Comfort" + name, kind.DefaultComfort,
                new ConfigDescription("Comfort of the " + kind.Key + " bed. Only the best bed nearby counts, as with the game's beds (bed 1, dragon bed 2).",
                    new AcceptableValueRange<int>(0, 5), srv));
        }

        WarmTogether = c.Bind("2 - Sleeping", "WarmTogether", true,
            new ConfigDescription("Two who sleep in the same double bed keep each other warm: both wake with extra comfort for the Rested bonus.", null, srv));
        WarmBonus = c.Bind("2 - Sleeping", "WarmTogetherComfort", 1,
            new ConfigDescription("Comfort added by sleeping side by side (each level is one more minute of Rested).",
                new AcceptableValueRange<int>(1, 3), srv));
        OwnShelter = c.Bind("2 - Sleeping", "ClosedBedIsShelter", true,
            new ConfigDescription("The box bed and the canopy bed close around their sleepers (doors, curtains) and are then their own roof and walls. " +
                "Off: they need a house like any bed.", null, srv));
        EmberHeat = c.Bind("2 - Sleeping", "EmberBedIsWarm", true,
            new ConfigDescription("The ember bed's glowing plinth counts as the fire a sleeper needs nearby. Off: it needs a fire like any bed.", null, srv));

        // These use the overload that takes a plain description string, so they have neither a
        // value range nor the admin-only flag.
        KeyColor = c.Bind("3 - Client", "KeyColor", KeyCode.N, "While placing a bed: next blanket colour (with Shift: previous).");
        KeyRecolor = c.Bind("3 - Client", "KeyRecolor", KeyCode.K, "While placing a bed: dye the blanket of the bed you look at in the chosen colour.");
        ShowPalette = c.Bind("3 - Client", "ShowPalette", true, "Show the colour strip while a bed is selected in the hammer.");
        Sounds = c.Bind("3 - Client", "Sounds", true, "Play a sound when doors slide or curtains are drawn.");
        // The volume is limited to 0 to 1 but carries no admin-only flag, so each player keeps
        // their own value.
        Volume = c.Bind("3 - Client", "Volume", 0.7f, new ConfigDescription("Volume of the doors and curtains (on top of the game's effect volume).", new AcceptableValueRange<float>(0f, 1f)));
    }
}
