/*
 * Exposes the most recently enabled layer's transform statically, clearing it on disable only if
 * it still points to this layer.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor
{
    /// <summary>
    /// Defines a layer for badge anims.
    /// </summary>
    public class BadgeLayer : MonoBehaviour
    {
        public static Transform current { get; private set; }

        private void OnEnable()
        {
            current = transform;
        }

        private void OnDisable()
        {
            if(current == transform)
            {
                current = null;
            }
        }
    }
}
