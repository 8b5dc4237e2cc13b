/*
 * Wraps a serialized rigidbody, exposes it through body, and sets its solver iterations to 20 on
 * Awake.
 */
using UnityEngine;

// Rigidbody that lives through LiveMode
//
namespace Lorbetor
{
    public class ExemptLiveRigidbody : MonoBehaviour
    {
        public Rigidbody body => m_Rigidbody;

        [SerializeField] private Rigidbody m_Rigidbody;

        private void Awake() {
            m_Rigidbody.solverIterations = 20;
        }
    }
}
