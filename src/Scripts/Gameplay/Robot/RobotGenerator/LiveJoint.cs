/*
 * Holds a jointed rigidbody still in its authored pose while the robot is frozen, and hands it to
 * physics when the robot is unfrozen. Awake captures the joint's authored connected body, anchor
 * and local pose, makes the body kinematic and subscribes to the part's frozen-state event.
 * Unfreezing reattaches the joint to the robot's rigidbody, or to the RoBit's, and converts the
 * stored anchor into that body's space. Freezing restores the stored body, anchor and pose.
 */
using UnityEngine;

namespace Lorbetor
{
    [System.Obsolete]
    public class LiveJoint : MonoBehaviour
    {
        [SerializeField] private Part m_Part;
        [SerializeField] private Rigidbody m_Rigidbody;
        [SerializeField] private Joint m_Joint;
        [SerializeField] private Transform m_CenterOfMassReference;

        private Rigidbody m_FrozenConnectedBody;
        private Vector3 m_FrozenAnchor;
        private Vector3 m_FrozenPos;
        private Quaternion m_FrozenRot;

        /// <summary>
        /// Runs in the editor and refreshes the serialized references from components on the same
        /// object.
        /// </summary>
        void OnValidate()
        {
            m_Joint = GetComponent<Joint>();
            m_Rigidbody = GetComponent<Rigidbody>();
        }

        public void Awake()
        {
            m_FrozenConnectedBody = m_Joint.connectedBody;
            m_FrozenAnchor = m_Joint.connectedAnchor;
            m_Rigidbody.isKinematic = true;
            m_FrozenPos = transform.localPosition;
            m_FrozenRot = transform.localRotation;
            m_Part.onRobotFrozenChanged += OnRobotFrozenChanged;
            // With auto-configuration off, the anchors assigned in OnRobotFrozenChanged are kept
            // when connectedBody changes.
            m_Joint.autoConfigureConnectedAnchor = false;
            if (m_CenterOfMassReference != null)
            {
                // The center of mass is set in the rigidbody's local space, so the reference's
                // world position is converted first.
                m_Rigidbody.centerOfMass = transform.InverseTransformPoint(m_CenterOfMassReference.position);
            }
        }

        void OnRobotFrozenChanged(bool inFrozen)
        {
            if (inFrozen)
            {
                m_Joint.connectedAnchor = m_FrozenAnchor;
                m_Joint.connectedBody = m_FrozenConnectedBody;
                m_Rigidbody.isKinematic = true;
                transform.localPosition = m_FrozenPos;
                transform.localRotation = m_FrozenRot;
            }
            else
            {
                Rigidbody bodyReference = m_Part.robot.usingRoBits ? m_Part.roBit.rigidbody : m_Part.robot.rigidbody;
                // The anchor was stored in the original body's space. It goes to world space
                // through that body, then into the new body's space, so the attachment point stays
                // in place.
                m_Joint.connectedAnchor = bodyReference.transform.InverseTransformPoint(m_FrozenConnectedBody.transform.TransformPoint(m_FrozenAnchor));
                m_Joint.connectedBody = bodyReference;
                m_Rigidbody.isKinematic = false;
            }
        }
    }
}
