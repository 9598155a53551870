// Stand-in for Jotunn's custom piece (Jotunn.Entities.CustomPiece): a clone of a vanilla piece prefab under a
// new name, kept in Jotunn's inactive prefab holder, with the PieceConfig applied to its Piece.
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public GameObject PiecePrefab { get; set; }
        public Piece Piece { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }

        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            PiecePrefab = PrefabManager.Instance.CreateClonedPrefab(name, baseName);
            if (PiecePrefab == null) return;
            Piece = PiecePrefab.GetComponent<Piece>();
            PieceTable = pieceConfig.PieceTable;
            Category = pieceConfig.Category;
            pieceConfig.Apply(PiecePrefab);
        }

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab != null ? piecePrefab.GetComponent<Piece>() : null;
            PieceTable = pieceConfig.PieceTable;
            Category = pieceConfig.Category;
            if (piecePrefab != null) pieceConfig.Apply(piecePrefab);
        }

        public bool IsValid() => PiecePrefab != null && Piece != null;

        public override string ToString() => PiecePrefab != null ? PiecePrefab.name : "(invalid piece)";
    }
}
