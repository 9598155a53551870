/*
 * Gathers the bed's wool renderers once, including inactive children, and recolours them with the
 * wool material for a dye id. Renderers under a Mover get the moving variant of that material.
 */
using System.Collections.Generic;
using DoubleBeds.Gameplay;
using UnityEngine;

namespace DoubleBeds.Visual
{
    // Wool recolour for the bed's dyeable renderers.
    public class BedLook : MonoBehaviour
    {
        private readonly List<Renderer> _dyed = new List<Renderer>();
        private bool _found;

        private void Find()
        {
            // ApplyColor also calls Find, so a colour applied before Awake still scans once and
            // never adds the renderers twice.
            if (_found) return;
            _found = true;
            foreach (var r in GetComponentsInChildren<Renderer>(true))
                if (Mats.IsWool(r.sharedMaterial) || r.name.Contains("_Wool_")) _dyed.Add(r);
        }

        private void Awake() => Find();

        public void ApplyColor(int dyeId)
        {
            Find();
            var wool = Mats.Wool(dyeId);
            foreach (var r in _dyed)
                if (r != null)
                    r.sharedMaterial = r.GetComponentInParent<Mover>() != null ? Mats.Moving(wool) : wool;
        }

        public static float HalfWidth(BedKind k) => BedModels.Size(k).x * 0.5f;
    }
}
