/*
 * Rotates this object every frame so its forward axis points from the active player's camera
 * toward the object, the orientation that makes world-space UI read correctly to that camera. The
 * up vector is a third of the way from world up to the camera's up, so the object partly follows
 * head roll.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class LookAtPlayer : MonoBehaviour, IUpdateHandler
    {
        private void OnEnable()
        {
            UpdateContract.RegisterUpdate(this);
        }

        private void OnDisable()
        {
            UpdateContract.DeregisterUpdate(this);
        }

        public void OnUpdate()
        {
            // With no active player the conditional access yields null, and nothing rotates.
            Transform playerCameraTransform = PlayerManager.activePlayer?.cameraTransform;

            if (playerCameraTransform)
            {
                Vector3 direction = transform.position - playerCameraTransform.position;

                // A zero direction occurs when the object sits exactly at the camera; LookRotation
                // needs a non-zero direction, so rotation is skipped.
                if (direction.sqrMagnitude > 0)
                {
                    transform.rotation = Quaternion.LookRotation(direction, Vector3.Lerp(Vector3.up, playerCameraTransform.up, 0.33f));     
                }
            }
        }
    }
}
