/*
 * Poses a moving part between open and closed.
 */
using UnityEngine;

namespace DoubleBeds.Visual
{
    public class Mover : MonoBehaviour
    {
        public Vector3 OpenPos;
        public Vector3 ClosedPos;
        public Vector3 OpenScale = Vector3.one;
        public Vector3 ClosedScale = Vector3.one;

        public void Set(float t)
        {
            // t = 0 gives open and 1 gives closed; unclamped, so t = 1.2 overshoots past closed.
            transform.localPosition = Vector3.LerpUnclamped(OpenPos, ClosedPos, t);
            transform.localScale = Vector3.LerpUnclamped(OpenScale, ClosedScale, t);
        }
    }
}
