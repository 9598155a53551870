/*
 * Groups a bed's root GameObject with two lists of bounds, named Colliders and Roof.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleBeds.Visual
{
    internal sealed class BuiltBed
    {
        public GameObject Root;
        public readonly List<Bounds> Colliders = new List<Bounds>();
        public readonly List<Bounds> Roof = new List<Bounds>();
    }
}
