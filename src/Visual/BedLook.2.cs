using System.Collections.Generic;
using DoubleBeds.Gameplay;
using UnityEngine;

namespace DoubleBeds.Visual;

/// <summary>
/// Dyes a bed's wool blanket: finds the renderers that show wool and gives them the
/// material of the chosen dye.
/// </summary>
public class BedLook : MonoBehaviour
{
    /// <summary>Half the width of a bed model.</summary>
    public static float HalfWidth(BedKind k) => BedModels.Size(k).x * 0.5f;

    private readonly List<Renderer> _dyed = new List<Renderer>();
    private bool _found;

    private void Find()
    {
        // Runs once; later calls reuse the renderers found the first time.
        if (_found) return;
        _found = true;
        foreach (var r in GetComponentsInChildren<Renderer>(true))
        {
            // A renderer counts as wool by its material or by "_Wool_" in its name.
            if (Mats.IsWool(r.sharedMaterial) || r.name.Contains("_Wool_")) _dyed.Add(r);
        }
    }

    private void Awake()
    {
        Find();
    }

    /// <summary>
    /// Calls Find first, so dyeing works even before Awake has run.
    /// </summary>
    public void ApplyColor(int dyeId)
    {
        Find();
        var mat = Mats.Wool(dyeId);
        foreach (var r in _dyed)
        {
            // Renderers destroyed since they were found are skipped.
            if (r != null) r.sharedMaterial = mat;
        }
    }
}
