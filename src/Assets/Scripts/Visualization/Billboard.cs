/*
 * Turns this object toward the active player's camera every frame, using world down as the up
 * hint. It does nothing when there is no active player or camera.
 */
using UnityEngine;

namespace Lorbetor
{
    public class Billboard : MonoBehaviour
    {
        void Update()
        {
            var cameraTransform = PlayerManager.activePlayer?.cameraTransform;
            if (cameraTransform)
            {
                transform.LookAt(cameraTransform.position, -Vector3.up);
            }
        }
    }
}
