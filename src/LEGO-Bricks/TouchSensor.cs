/*
 * Simulates a push button on a sliding joint. The joint gets a travel limit and a spring tuned so
 * that compression maps to a force between a minimum and the max_force property, and each powered
 * call reads that force back from the parts' relative positions. StartPower configures the limits
 * and drives when a live joint exists, and subscribes to max_force so the spring is re-tuned when
 * it changes; EndPower unsubscribes. While referenced, OnPower publishes a pressed flag with
 * hysteresis and the force, filtered in readoutData and raw on the stream.
 */
using UpdateDispatching;
using BeauData;
using Beaudio;
using UnityEngine;

namespace Lorbetor
{
    public class TouchSensor : ControllableBase
    {
        [SerializeField] private MultiPartJointBase m_JointReference = null;
        [SerializeField] private Transform m_TopEdge = null;
        [SerializeField] private Transform m_BotEdge = null;
        [SerializeField] private AnimationCurve m_Weights = default;

        private LowPassFilter<float> m_Filter;
        private Property<float> m_MaxForceProperty;
        /// <summary>
        /// Press and release thresholds as fractions of the min-to-max force range; the gap between
        /// them gives hysteresis.
        /// </summary>
        private float m_PressedCeiling = 0.5f;
        private float m_PressedFloor = 0.01f;
        private float m_MinForce;

        private AudioObject m_AudioObject = null;
        private AudioHandle m_Handle;
        
        /// <summary>
        /// Pressed state carried across calls; the hysteresis in DetectForce depends on it.
        /// </summary>
        private bool m_isPressed;

        public override ControllableBase.Class type
        {
            get { return ControllableBase.Class.TouchSensor; }
        }

        protected override void StartPower()
        {
            if (m_JointReference.liveJoint)
            {
                ConfigureLimits(m_JointReference);
                ConfigureDrives(m_JointReference, m_MinForce, m_MaxForceProperty.Value);
            }

            m_MaxForceProperty.OnValueChanged += OnWeightLimitChanged;
        }

        void OnWeightLimitChanged(float maxForce)
        {
            ConfigureDrives(m_JointReference, m_MinForce, maxForce);
        }

        protected override void EndPower()
        {
            m_MaxForceProperty.OnValueChanged -= OnWeightLimitChanged;
        }

        protected override void OnInit()
        {
            const int FilterHistoryLength = 16;

            m_AudioObject = AudioObject.Require(this);
            m_Filter = new LowPassFilter<float>((x, y) => x * y, (x, y) => x + y, 0f, m_Weights, FilterHistoryLength);

            m_MaxForceProperty = part.properties.Get<float>("max_force");
            m_MinForce = 0f;
        }

        protected override float OnPower(float inPower)
        {
            if (scriptHook.isReferenced)
            {
                DetectForce(out bool touch, out float instForce);
                scriptHook.readoutData["touch"] = touch;
                scriptHook.EnqueueReadoutStream("touch", touch);

                m_Filter.Insert(instForce);
                scriptHook.readoutData["force"] = m_Filter.GetValue();
                scriptHook.EnqueueReadoutStream("force", instForce);
            }

            return inPower;
        }

        protected override void OnShutdown()
        {

        }

        private void DetectForce(out bool outPressed, out float outForce)
        {
            ConfigurableJoint joint = m_JointReference.liveJoint;
            if (!joint)
            {
                outPressed = false;
                outForce = 0.0f;
                return;
            }

            Transform partATransform = joint.transform;
            Transform partBTransform = joint.connectedBody.transform;

            // The opposite direction is what we're looking for so we can get how does Part B is compressing agaisnt the spring, in A's local space
            Vector3 forceDirAxis = partATransform.TransformDirection(joint.axis);
            Vector3 secondaryAxis = partATransform.TransformDirection(joint.secondaryAxis);
            Vector3 zAxis = Vector3.Cross(forceDirAxis, secondaryAxis);
            Matrix4x4 worldToLocalFrame = Matrix4x4.LookAt(partATransform.position, partATransform.position + zAxis, secondaryAxis);

            // Both anchors are brought into a frame built from the joint axes at part A, so x of
            // their difference is the displacement along the joint's primary axis.
            Vector4 btob = worldToLocalFrame.inverse * partBTransform.TransformPoint(joint.connectedAnchor);
            Vector4 atoa = worldToLocalFrame.inverse * partATransform.TransformPoint(joint.anchor);

            Vector3 partsDisplacement3 = (Vector3) (btob - atoa);

            // At or beyond -limit, the branch below reports zero force and clears the pressed
            // state.
            if (partsDisplacement3.x > -joint.linearLimit.limit)
            {
                // Taking x with min 0, max 10 and travel 0.02, ConfigureDrives gives a spring of
                // 250 and a target of -0.02, so outForce = 250*(x+0.02): x=-0.02 gives 0, x=0
                // gives 5, and x=0.02 gives 10, a linear run from min to max across the travel.
                Vector3 compressionForce = joint.xDrive.positionSpring * (joint.targetPosition - partsDisplacement3);
                outForce = -compressionForce.x;

                // With min 0 and max 10, a press registers above 5 (the midpoint) and releases
                // only below 0.1, so small jitter around either threshold does not toggle the
                // state.
                if (!m_isPressed && outForce > Mathf.Lerp(m_MinForce, m_MaxForceProperty.Value, m_PressedCeiling))
                {
                    m_isPressed = true;

                    // A new press starts the sound only when the previous one has finished
                    // playing.
                    if (!m_Handle.IsPlaying())
                    {
                        m_Handle = m_AudioObject.PostEvent(-1766417756);
                    }
                }
                else if (m_isPressed && outForce < Mathf.Lerp(m_MinForce, m_MaxForceProperty.Value, m_PressedFloor))
                {
                    m_isPressed = false;
                }
                
                outPressed = m_isPressed;
            }
            else
            {
                outForce = 0.0f;
                outPressed = false;
                m_isPressed = false;
            }
        }

        public void ConfigureLimits(IBuildJoint buildJoint)
        {
            ConfigurableJoint joint = buildJoint.liveJoint;
            // Travel is the distance between the top and bottom edge markers.
            float travel = (m_TopEdge.position - m_BotEdge.position).magnitude;

            var partA = buildJoint.GetPartA();
            var partB = buildJoint.GetPartB();
            
            Transform jointTransform = buildJoint.transform;

            joint.configuredInWorldSpace = false;

            Vector3 a = Vector3.zero;
            // Part A's anchor sits at the joint origin and part B's sits one travel length along
            // the joint's -x, both converted into each part's local space.
            Vector3 b = Vector3.left * travel;

            joint.anchor = partA.roBit.cachedTransform.InverseTransformPoint(jointTransform.TransformPoint(a));
            joint.connectedAnchor = partB.roBit.cachedTransform.InverseTransformPoint(jointTransform.TransformPoint(b));

            SoftJointLimit limit = joint.linearLimit;
            Vector3 localAxis = partA.roBit.transform.TransformVector(joint.axis);
            
            // The limit is the travel projected onto the joint axis taken through part A's
            // transform.
            limit.limit = Vector3.Dot(localAxis, jointTransform.right * travel);

            joint.linearLimit = limit;
        }

        public void ConfigureDrives(IBuildJoint buildJoint, float minForce, float maxForce)
        {
            ConfigurableJoint joint = buildJoint.liveJoint;
            float travel = joint.linearLimit.limit;
            // targetPosition.x = -travel*(max+min)/(max-min); with min 0 this is simply -travel,
            // and combined with the spring below it makes the force equal min at -travel and max
            // at +travel.
            joint.targetPosition = Vector3.left * (travel * (maxForce + minForce) / (maxForce - minForce));

            JointDrive drive = joint.xDrive;
            // Spring constant spreads the force range over twice the travel: max 10, min 0 and
            // travel 0.02 give 250.
            drive.positionSpring = (maxForce - minForce) / (2 * travel);
            // With unlimited maximum force the spring never saturates, and with no damper the
            // force depends only on position, which is what DetectForce assumes when it recomputes
            // the force.
            drive.maximumForce = Mathf.Infinity;
            drive.positionDamper = 0f;
            joint.xDrive = drive;
            joint.xMotion = ConfigurableJointMotion.Limited;
        }
    }
}
