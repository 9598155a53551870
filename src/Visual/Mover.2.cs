using UnityEngine;

namespace DoubleBeds.Visual
{
    // Places this transform between its open and closed pose: t = 0 gives the open position and
    // scale, t = 1 the closed ones. Values outside 0..1 are not clamped.
    public class Mover : MonoBehaviour
    {
        public Vector3 OpenPos;
        public Vector3 ClosedPos;

        /// <summary>
        /// Both scales default to one, so a Mover that only sets positions keeps the object's size
        /// at every t.
        /// </summary>
        public Vector3 OpenScale = Vector3.one;
        public Vector3 ClosedScale = Vector3.one;

        public void Set(float t)
        {
            transform.localPosition = Vector3.LerpUnclamped(OpenPos, ClosedPos, t);
            transform.localScale = Vector3.LerpUnclamped(OpenScale, ClosedScale, t);
        }
    }
}
