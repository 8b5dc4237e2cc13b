/*
 * While a downward raycast from this object hits something within 2 units, each physics step
 * pushes its rigidbody up by m_LiftForce, applied one unit along the object's local up.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public class TinyPerson : MonoBehaviour
    {
        [SerializeField]
        [FormerlySerializedAs("liftForce")]
        private float m_LiftForce = 40;
        [SerializeField]
        private Rigidbody m_Rigidbody;


        private void Awake() 
        {
            // A Rigidbody assigned in the inspector is kept; only a missing one is fetched from
            // this object.
            if(m_Rigidbody == null) {
                m_Rigidbody = GetComponent<Rigidbody>();
            }

        }
        
        private void FixedUpdate()
        {
            if (Physics.Raycast(transform.position, Vector3.down, out var hitInfo, 2))
            {
                    m_Rigidbody.AddForceAtPosition(Vector3.up * m_LiftForce, transform.position + transform.up);

            }
        }
    }
}
