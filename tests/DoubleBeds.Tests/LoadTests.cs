/*
 * Starts the mod once through the test host, then checks two results of that start. First, the
 * written config file must hold every setting key. Second, the hammer's piece table must carry the
 * eight double beds, each as furniture with a Bed component, a crafting station and resources that
 * all name an item.
 */
using System.IO;
using System.Linq;
using BepInEx;
using DoubleBeds.Gameplay;
using Jotunn.Managers;
using Xunit;

namespace DoubleBeds.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Awake_writes_every_setting_and_registers_the_eight_beds_in_the_hammer()
        {
            Player player = Host.Start();

            string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, DoubleBedsPlugin.PluginGuid + ".cfg"));
            // Each bed kind adds three keys (recipe, station and comfort), and the nine global
            // setting names are appended after them.
            var keys = BedKind.All.SelectMany(k => new[] { k.Recipe.Definition.Key, k.Station.Definition.Key, k.Comfort.Definition.Key })
                .Concat(new[] { "WarmTogether", "WarmTogetherComfort", "ClosedBedIsShelter", "EmberBedIsWarm", "KeyColor", "KeyRecolor", "ShowPalette", "Sounds", "Volume" });
            // The leading newline and the trailing " = " make a key match only as a whole
            // assignment line, so "\nWarmTogether = " cannot be satisfied by the
            // WarmTogetherComfort line.
            foreach (string key in keys) Assert.Contains("\n" + key + " = ", cfg);

            PieceTable hammer = PieceManager.Instance.GetPieceTable("Hammer");
            // The player's build table must be the very hammer table the pieces went into, not a
            // copy.
            Assert.Same(hammer, player.m_buildPieces);
            foreach (string name in new[] { "straw", "plank", "bunk", "box", "jarl", "canopy", "dvergr", "ember" })
            {
                // Single fails both when a bed is missing and when it was registered twice.
                Piece piece = hammer.m_pieces.Select(p => p.GetComponent<Piece>()).Single(p => p.name == "doublebed_" + name);
                Assert.Equal(Piece.PieceCategory.Furniture, piece.m_category);
                Assert.NotNull(piece.GetComponent<Bed>());
                Assert.NotNull(piece.m_craftingStation);
                Assert.NotEmpty(piece.m_resources);
                Assert.All(piece.m_resources, r => Assert.NotNull(r.m_resItem));
            }
        }
    }
}
