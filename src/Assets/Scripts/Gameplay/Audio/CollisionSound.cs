/*
 * Forwards each collision this object enters to the shared CollisionSoundArbiter, tagged with this
 * object's Rigidbody.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Triggers collision sounds.
    /// </summary>
    public class CollisionSound : MonoBehaviour
    {
        [SerializeField, HideInInspector] private Rigidbody m_Rigidbody = null;

        /// <summary>
        /// Caches the sibling Rigidbody at edit time so the serialized reference is already set at
        /// runtime.
        /// </summary>
        private void OnValidate() {
            Rigidbody newBody = GetComponent<Rigidbody>();
            if (newBody != m_Rigidbody) {
                m_Rigidbody = newBody;
            }
        }

        private void Awake() {
        }

        private void OnCollisionEnter(Collision collision) {
            CollisionSoundArbiter.I.OnCollision(collision, m_Rigidbody);
        }
    }
}
