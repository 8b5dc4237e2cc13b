/*
 * Reports the force and torque carried by the joint between two parts, expressed in part A's local
 * frame. StartPower first places the joint anchor and picks the reference body, then sets which
 * colliders may touch, and only then registers for fixed updates. While a script references the
 * part, each step reads the live joint's force and torque, flips the sign to match the chosen
 * reference body, and publishes smoothed values in readoutData and raw values on the stream. With
 * no live joint, both readings are zero vectors.
 */
using UpdateDispatching;
using UnityEngine;
using BeauData;
using Beaudio;

namespace Lorbetor
{
    public class ForceSensor : ControllableBase, IFixedUpdateHandler
    {
        [SerializeField] private MultiPartJointBase m_JointReference = null;
        [SerializeField] private BoxCollider m_PlateA = null;
        [SerializeField] private BoxCollider m_PlateB = null;
        [SerializeField] private BoxCollider m_BarA = null;
        [SerializeField] private BoxCollider m_BarB = null;
        [SerializeField] private AnimationCurve m_Weights;

        private LowPassFilter<Vector3> m_ForceFilter;
        private LowPassFilter<Vector3> m_TorqueFilter;

        private static float springToDamperRatio
        {
            get { return 0.5f; }
        }

        public override ControllableBase.Class type
        {
            get { return ControllableBase.Class.ForceSensor; }
        }

        protected override void OnInit()
        {
            // Force and torque are smoothed independently with the same weight curve and a
            // 16-sample history.
            m_ForceFilter = new LowPassFilter<Vector3>((x, u)=> x * u, (u, v) => u + v, Vector3.zero, m_Weights, 16);
            m_TorqueFilter = new LowPassFilter<Vector3>((x, u)=> x * u, (u, v) => u + v, Vector3.zero, m_Weights, 16);
        }

        protected override float OnPower(float inPower)
        {
            return inPower;
        }

        protected override void OnShutdown()
        {

        }

        protected override void StartPower()
        {
            ConfigureJoints();

            SetupCollisions();

            UpdateContract.RegisterFixedUpdate(this);
        }

        protected override void EndPower()
        {
            UpdateContract.DeregisterFixedUpdate(this);
        }

        void IFixedUpdateHandler.OnFixedUpdate()
        {
            if (scriptHook.isReferenced)
            {
                var joint = m_JointReference.liveJoint;

                if (joint)
                {
                    // The force read by a joint is hilariously misleading. no matter what, we will always get the value of the force being applied
                    // by connected body B to body A. This means we have to invert it to see the opposite value.

                    Transform reference = m_JointReference.GetPartA().transform;

                    // When ConfigureJoints has set swapBodies, the reported value already has the
                    // wanted sign and is kept; otherwise it is negated.
                    Vector3 worldF = joint.currentForce * (joint.swapBodies ? 1 : -1);
                    // Converting into part A's local frame keeps readings fixed to the sensor as
                    // it turns: a push along A's forward axis always shows on z, whatever the
                    // world orientation.
                    Vector3 force = reference.InverseTransformDirection(worldF);

                    m_ForceFilter.Insert(force);
                    // readoutData holds the filtered value while the stream gets the raw sample,
                    // so the two differ until the filter history settles.
                    scriptHook.readoutData["force"] = m_ForceFilter.GetValue();
                    scriptHook.EnqueueReadoutStream("force", force);
                    
                    Vector3 worldT = joint.currentTorque * (joint.swapBodies ? 1 : -1);
                    Vector3 torque = reference.InverseTransformDirection(worldT);

                    m_TorqueFilter.Insert(torque);
                    scriptHook.readoutData["torque"] = m_TorqueFilter.GetValue();
                    scriptHook.EnqueueReadoutStream("torque", torque);
                }
                else
                {
                    scriptHook.readoutData["force"] = Vector3.zero;
                    scriptHook.EnqueueReadoutStream("force", Vector3.zero);

                    scriptHook.readoutData["torque"] = Vector3.zero;
                    scriptHook.EnqueueReadoutStream("torque", Vector3.zero);
                }
            }
        }

        private void SetupCollisions()
        {
            // The bars never collide with each other or with the opposite plate; only the two
            // plates are explicitly allowed to collide, so contact happens plate to plate.
            Physics.IgnoreCollision(m_BarA, m_BarB, true);
            Physics.IgnoreCollision(m_BarA, m_PlateB, true);
            Physics.IgnoreCollision(m_BarB, m_PlateA, true);
            Physics.IgnoreCollision(m_PlateA, m_PlateB, false);
        }

        private void ConfigureJoints()
        {
            ConfigurableJoint joint = m_JointReference.liveJoint;
            if (joint)
            {
                // Needed for the plate-to-plate contact set in SetupCollisions, because the
                // jointed bodies don't collide with each other unless this is enabled.
                joint.enableCollision = true;

                Transform partATransform = joint.transform;
                Transform partBTransform = joint.connectedBody.transform;

                // The anchor sits halfway between the bars, and expressing it in each body's local
                // space puts both anchors on the same world point, so the joint starts with no
                // offset.
                Vector3 anchorPoint = Vector3.Lerp(m_BarA.transform.position, m_BarB.transform.position, 0.5f);
                joint.anchor = partATransform.InverseTransformPoint(anchorPoint);
                joint.connectedAnchor = partBTransform.InverseTransformPoint(anchorPoint);

                // The bodies are swapped when the connected body is heavier than part A; the sign
                // choice in the fixed update depends on this flag.
                joint.swapBodies = joint.connectedBody.mass > (m_JointReference.GetPartA().currentRigidbody.mass);
            }
        }
    }
}
