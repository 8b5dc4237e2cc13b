/*
 * Trigger that finds the nearest IOutOfBoundsHandler on an entering collider or its parents and
 * calls OnOutOfBounds on it.
 */
using UnityEngine;

namespace Lorbetor
{
    public class OutOfBounds : MonoBehaviour
    {
        private void OnTriggerEnter(Collider collider)
        {
            IOutOfBoundsHandler handler = collider.transform.GetComponentInParent<IOutOfBoundsHandler>();
            if (handler != null)
                handler.OnOutOfBounds();
        }
    }
}
