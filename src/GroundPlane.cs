/*
 * Publishes the last awakened GroundPlane as a static instance, and clears it when that instance
 * is destroyed.
 */
using UnityEngine;

namespace Lorbetor
{
    [DisallowMultipleComponent]
    public class GroundPlane : MonoBehaviour
    {
        public static GroundPlane I { get; private set; }

        public void Awake() {
            I = this;
        }

        private void OnDestroy() {
            // A later instance may already have replaced it, so only clear it if it is still this
            // one.
            if (I == this) {
                I = null;
            }
        }
    }
}
