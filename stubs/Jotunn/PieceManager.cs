// Stand-in for Jotunn's PieceManager (Jotunn.Managers): AddPiece puts a custom piece into its build table (the
// Hammer's: the table of ObjectDB's Hammer item) and into ZNetScene's prefabs; extra categories get numbers
// after the game's.
using System.Collections.Generic;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PieceManager
    {
        private static PieceManager _instance;
        public static PieceManager Instance => _instance ?? (_instance = new PieceManager());

        private readonly List<CustomPiece> _pieces = new List<CustomPiece>();
        private readonly Dictionary<string, Piece.PieceCategory> _categories = new Dictionary<string, Piece.PieceCategory>();

        static PieceManager() => EngineLoop.Reset += () => _instance = null;

        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece == null || !customPiece.IsValid())
            {
                Logger.LogError("Custom piece is not valid: " + customPiece);
                return false;
            }
            if (_pieces.Exists(p => p.PiecePrefab.name == customPiece.PiecePrefab.name))
            {
                Logger.LogWarning("Custom piece " + customPiece + " already added");
                return false;
            }
            _pieces.Add(customPiece);
            PrefabManager.Instance.AddPrefab(customPiece.PiecePrefab);
            if (ZNetScene.instance != null) ZNetScene.instance.AddPrefab(customPiece.PiecePrefab);

            PieceTable table = GetPieceTable(customPiece.PieceTable);
            if (table == null) Logger.LogWarning($"Piece table {customPiece.PieceTable} of {customPiece} not found");
            else if (!table.m_pieces.Contains(customPiece.PiecePrefab)) table.m_pieces.Add(customPiece.PiecePrefab);
            return true;
        }

        public CustomPiece GetPiece(string pieceName) => _pieces.Find(p => p.PiecePrefab.name == pieceName);

        /// <summary>A build table by its name ("_HammerPieceTable") or by its tool's ("Hammer").</summary>
        public PieceTable GetPieceTable(string name)
        {
            if (string.IsNullOrEmpty(name) || ObjectDB.instance == null) return null;
            foreach (GameObject item in ObjectDB.instance.m_items)
            {
                PieceTable table = item != null ? item.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces : null;
                if (table == null) continue;
                if (item.name == name || table.name == name || table.name == "_" + name + "PieceTable") return table;
            }
            return null;
        }

        public Piece.PieceCategory AddPieceCategory(string name)
        {
            if (System.Enum.TryParse(name, true, out Piece.PieceCategory vanilla)) return vanilla;
            if (!_categories.TryGetValue(name, out Piece.PieceCategory cat))
                _categories[name] = cat = Piece.PieceCategory.Max + _categories.Count;
            return cat;
        }
    }
}
