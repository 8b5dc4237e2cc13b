/*
 * Each frame turns this object about the vertical axis only, so its forward points along the line
 * from the active player's camera to the object, away from the viewer.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class ChallengeBillboard : MonoBehaviour, IUpdateHandler
    {
        private Transform m_Transform;

        private void Awake() {
            m_Transform = transform;
        }

        private void OnEnable() {
            UpdateContract.RegisterUpdate(this);
        }

        private void OnDisable() {
            UpdateContract.DeregisterUpdate(this);
        }

        public void OnUpdate() {
            Transform player = PlayerManager.activePlayer?.cameraTransform;
            if (player) {
                Vector3 direction = m_Transform.position - player.position;
                // Example: a camera at the origin and the object at (0,0,5) give a yaw of 0.
                m_Transform.rotation = Quaternion.Euler(0, -(Mathf.Atan2(-direction.x, direction.z) * Mathf.Rad2Deg), 0);
            }
        }
    }
}
