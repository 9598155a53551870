// Stand-in for Jotunn's piece configuration (Jotunn.Configs): PieceConfig (name, description, table, category,
// station, requirements, icon) and RequirementConfig, applied to a piece prefab with items and stations
// resolved by prefab name.
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
        public string PieceTable { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string CraftingStation { get; set; } = string.Empty;
        public Sprite Icon { get; set; }
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirementConfig)
        {
            if (requirementConfig == null) return;
            var list = new List<RequirementConfig>(Requirements ?? Array.Empty<RequirementConfig>()) { requirementConfig };
            Requirements = list.ToArray();
        }

        /// <summary>The requirements with their items resolved; unknown items are left out with a warning.</summary>
        public Piece.Requirement[] GetRequirements()
        {
            var result = new List<Piece.Requirement>();
            foreach (RequirementConfig rc in Requirements ?? Array.Empty<RequirementConfig>())
            {
                Piece.Requirement req = rc?.GetRequirement();
                if (req != null) result.Add(req);
            }
            return result.ToArray();
        }

        /// <summary>Writes the configuration onto the prefab's Piece.</summary>
        public void Apply(GameObject prefab)
        {
            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null) { Logger.LogWarning($"Prefab {prefab.name} has no Piece"); return; }
            if (!string.IsNullOrEmpty(Name)) piece.m_name = Name;
            if (!string.IsNullOrEmpty(Description)) piece.m_description = Description;
            if (Icon != null) piece.m_icon = Icon;
            if (!string.IsNullOrEmpty(Category))
                piece.m_category = Enum.TryParse(Category, true, out Piece.PieceCategory cat) ? cat : PieceManager.Instance.AddPieceCategory(Category);
            if (CraftingStation != null)
            {
                string station = CraftingStation.Trim();
                if (station.Length == 0) piece.m_craftingStation = null;
                else
                {
                    // The station is looked up now, and a missing one only logs a warning and
                    // leaves the piece's station unchanged. Jotunn sets a placeholder that is
                    // resolved later.
                    CraftingStation cs = PrefabManager.Instance.GetPrefab(station)?.GetComponent<CraftingStation>();
                    if (cs != null) piece.m_craftingStation = cs;
                    else Logger.LogWarning($"Crafting station {station} of piece {prefab.name} not found");
                }
            }
            piece.m_resources = GetRequirements();
        }
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        public RequirementConfig() { }

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public bool IsValid() => !string.IsNullOrEmpty(Item) && (Amount > 0 || AmountPerLevel > 0);

        public Piece.Requirement GetRequirement()
        {
            if (!IsValid()) return null;
            // This stub looks the item up by prefab name at once and returns null with a warning
            // when it is missing, so the requirement is dropped. Jotunn instead puts in a
            // placeholder item of that name, resolved when the piece is registered.
            ItemDrop item = PrefabManager.Instance.GetPrefab(Item)?.GetComponent<ItemDrop>();
            if (item == null) { Logger.LogWarning($"Requirement item {Item} not found"); return null; }
            return new Piece.Requirement { m_resItem = item, m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover };
        }
    }
}
