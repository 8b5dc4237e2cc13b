/*
 * Shared base for motor parts. It reads the motor properties, runs an edit-time arrow that shows
 * the turn direction, and owns the MotorJoint that tracks the physical joint. OnInit subscribes to
 * the part events that refresh the arrow, caches property handles and arrow defaults, and creates
 * the motor audio player. ConfigureJoint must run before power so that OnPower and GetPowerDraw
 * have a joint. StartPower seeds the signal detector from the start-on property, OnPower publishes
 * angle and velocity readouts, and EndPower clears the drive and stops the audio. MotorJoint
 * accumulates the rod's angle relative to the motor across steps.
 */
using System;
using System.Collections;
using BeauRoutine;
using UnityEngine;
using Beaudio;

namespace Lorbetor
{
    public abstract class MotorBase : ControllableBase
    {
        public const float MaxRPM = 500;
        public const int RPMIncrement = 10;
        public const float MaxTorque = 100000;
        public const int TorqueIncrement = 100;
        /// <summary>
        /// VelToRPM turns degrees per second into RPM, so 360 deg/s becomes 60 RPM. RPMToVel, which
        /// is 6, is its inverse.
        /// </summary>
        public const float VelToRPM = 10f / 60f;
        public const float RPMToVel = 6;

        /// <summary>
        /// These channel numbers are shared by the signal detector and by SetEditSignal. Each
        /// direction has a hold, a toggle and an on channel, and there is a single off channel.
        /// </summary>
        private const int k_ForwardHoldSignal = 0;
        private const int k_ReverseHoldSignal = 1;
        private const int k_ForwardToggleSignal = 2;
        private const int k_ReverseToggleSignal = 3;
        private const int k_ForwardOnSignal = 4;
        private const int k_ReverseOnSignal = 5;
        private const int k_OffSignal = 6;
        
        public const float PowerDrawFactor = 1000f;
        public const float k_MaxPlaybackSpeed = 5f;

        /// <summary>
        /// These fractions of the commanded speed form the hysteresis band for isStruggling.
        /// </summary>
        public const float struggleFloor = 0.05f;
        public const float struggleCeiling = 0.1f;

        protected bool isStruggling;

        [SerializeField] protected Transform m_Arrow;
        [SerializeField] protected Color m_ArrowFlipColor = Color.white;
        [SerializeField] protected SpriteRenderer m_ArrowSprite;
        protected Color m_ArrowDefaultColor;
        protected Vector3 m_ArrowDefaultScale;
        protected Routine m_ArrowRoutine;
        /// <summary>
        /// Holds 1, -1 or 0, set by SetEditSignal. It multiplies the arrow's spin, so 0 stops it.
        /// </summary>
        protected float m_ArrowDirection = 1;

        protected AudioObject m_AudioObject;
        protected AudioHandle m_handle;
        protected BeaudioASRPlayer m_AudioPlayer;
        
        protected Property<bool> m_IsFlipped;
        protected Property<bool> m_StartOn;
        protected Property<float> m_Force;
        protected Property<float> m_Velocity;
        protected Property<float> m_AccelTime;

        /// <summary>
        /// Channels are passed in this order: forward toggle, on and hold, then reverse in the same
        /// order, then off.
        /// </summary>
        protected SevenWaySignalDetector m_SignalDetector = new SevenWaySignalDetector(
	        k_ForwardToggleSignal, k_ForwardOnSignal, k_ForwardHoldSignal,
	        k_ReverseToggleSignal, k_ReverseOnSignal, k_ReverseHoldSignal,
	        k_OffSignal, 0.1f, 0.1f, true);

        protected MotorJoint m_MotorJoint;
        protected SevenWaySignalDetector.State m_InputState;

        protected Transform arrow
        {
            get { return m_Arrow; }
        }

        public SpriteRenderer arrowSprite
        {
            get { return m_ArrowSprite; }
        }

        public Vector3 arrowScale
        {
            get { return m_ArrowDefaultScale; }
        }

        public bool isFlipped
        {
            // The null check lets this be read before OnInit has fetched the property.
            get { return m_IsFlipped != null && m_IsFlipped.Value; }
        }

        protected override void OnInit()
        {
            part.onSelectedChanged += OnSelectedChanged;
            part.onEditingChanged += OnEditingChanged;
            part.onRobotHeldChanged += OnHeldChanged;
            
	        m_AudioObject = AudioObject.Require(this);

	        m_IsFlipped = part.properties.Get<bool>("isFlipped");
	        m_IsFlipped.OnValueChanged += OnFlipChanged;

	        m_StartOn = part.properties.Get<bool>("startOn");

	        m_Force = part.properties.Get<float>("force");
	        m_Velocity = part.properties.Get<float>("maxVelocity");
	        m_AccelTime = part.properties.Get<float>("accelerationTime");

	        // Defaults are captured before UpdateArrow, because that call recolors the sprite.
	        m_ArrowDefaultColor = m_ArrowSprite.color;
	        m_ArrowDefaultScale = m_Arrow.localScale;
            UpdateArrow();
            
            m_AudioPlayer = BeaudioASRPlayer.Create((AudioEventID)(-184422349), (AudioEventID)(-1416621280),
                (AudioEventID)(-1876014350), new BeaudioASRPlayer.FadeSettings()
                {
	                attackTime = 0.025f,
	                releaseTime = 0.15f
                }, m_AudioObject);
        }

        protected override void OnShutdown()
        {
            part.onSelectedChanged -= OnSelectedChanged;
            part.onEditingChanged -= OnEditingChanged;
        }

        private void OnHeldChanged(bool inHeld)
        {
            UpdateArrow();
        }
        
        private void OnSelectedChanged(bool inSelected)
        {
            UpdateArrow();
        }

        protected virtual void OnEditingChanged(bool inEditing)
        {
            UpdateArrow();
        }

        /// <summary>
        /// -1 is treated like the off signal, and unknown signals leave the direction unchanged. In
        /// every case the arrow's z rotation is reset to 0.
        /// </summary>
        public override void SetEditSignal(int inSignal)
        {
            switch (inSignal)
            {
                case -1:
                case k_OffSignal:
                    m_ArrowDirection = 0;
                    break;

                case k_ForwardHoldSignal:
                case k_ForwardToggleSignal:
                case k_ForwardOnSignal:
                    m_ArrowDirection = 1;
                    break;

                case k_ReverseHoldSignal:
                case k_ReverseToggleSignal:
                case k_ReverseOnSignal:
                    m_ArrowDirection = -1;
                    break;
            }

            Vector3 editorAngles = m_Arrow.localEulerAngles;
            editorAngles.z = 0;
            m_Arrow.localEulerAngles = editorAngles;
        }

        private void OnFlipChanged(bool inValue)
        {
            UpdateArrow();
            // Only the actuator-to-rod joint that connects this part is reoriented. The
            // null-conditionals cover a part that is not on a robot.
            BuildJoint joint = part?.robot?.FindJoint(b => b.relationship == JointRelationship.ActuatorToRod && b.IsPartConnected(part));
            if (joint != null)
            {
                joint.UpdateMotorJointOrientation();
            }
        }

        /// <summary>
        /// Loops once per frame until stopped or replaced. It turns the arrow by maxVelocity × 0.01
        /// × Rad2Deg per second, signed by the flip and by m_ArrowDirection.
        /// </summary>
        private IEnumerator ArrowRoutine()
        {
            while (true)
            {
                yield return null;
                m_Arrow.Rotate(0, 0, Mathf.Rad2Deg * m_Velocity.Value * 0.01f * Routine.DeltaTime * (m_IsFlipped.Value ? -1 : 1) * m_ArrowDirection, Space.Self);
            }
        }
        
        protected void UpdateArrow()
        {
            // The arrow is shown while the part is selected or while its robot is being placed.
            bool visible = part.isSelected || (part.robot != null && part.robot.isPlacing);
            SetArrowVisible(visible);
        }
        
        public void SetArrowVisible(bool inVisible)
        {
            m_Arrow.gameObject.SetActive(inVisible);

	        // The arrow spins only while editing and visible. Otherwise the routine stops and the
	        // arrow snaps back to zero rotation.
	        if (part.isEditing & inVisible)
            {
                m_ArrowRoutine.Replace(this, ArrowRoutine());
            }
            else
            {
                m_ArrowRoutine.Stop();
                Vector3 editorAngles = m_Arrow.localEulerAngles;
                editorAngles.z = 0;
                m_Arrow.localEulerAngles = editorAngles;
            }
            
            // Color and mirroring follow the flip setting whether or not the arrow is shown.
            m_ArrowSprite.color = m_IsFlipped.Value ? m_ArrowFlipColor : m_ArrowDefaultColor;
            m_ArrowSprite.flipX = m_IsFlipped.Value;
        }
        
        public virtual void ConfigureJoint(ConfigurableJoint inJoint, Transform inMotorTransform, Transform inRodTransform, Rigidbody inRodRigidbody)
        {
            m_MotorJoint = new MotorJoint(inJoint, inMotorTransform, inRodTransform, inRodRigidbody);
        }

        protected override void StartPower()
        {
            // The motor starts in Forward only if startOn is set, no hold signal is mapped and no
            // script references the part. Otherwise it starts in None.
            bool signalExists = m_ActuatorData.signals.FindIndex((s) =>
            {
                return s.signal == k_ForwardHoldSignal || s.signal == k_ReverseHoldSignal;
            }) != -1;
            m_InputState = (m_StartOn.Value && !signalExists && !scriptHook.isReferenced)
                ? SevenWaySignalDetector.State.Forward
                : SevenWaySignalDetector.State.None;
            m_SignalDetector.Reset(m_InputState);
        }

        protected override float OnPower(float inPower)
        {
            if (scriptHook.isReferenced)
            {
                // Readouts are written only when a script references this part.
                scriptHook.readoutData["velocity"] = m_MotorJoint.velocity;
                scriptHook.readoutData["angle"] = m_MotorJoint.angle;
            }

            // Returns the power unchanged. DCMotor calls this first and then uses the result.
            return inPower;
        }

        protected override void EndPower()
        {
            StopAudioEvent();
            // The Unity bool check covers both a missing and a destroyed joint.
            if (m_MotorJoint.joint)
            {
                // A default JointDrive has zero spring, damper and maximum force, which leaves the
                // joint undriven.
                m_MotorJoint.joint.angularXDrive = default(JointDrive);
                m_MotorJoint.joint.targetAngularVelocity = Vector3.zero;
                m_MotorJoint.joint.targetRotation = Quaternion.identity;
            }
        }

        protected void StopAudioEvent()
        {
            m_AudioPlayer.Stop();
            m_handle.Stop();
            if (m_AudioObject)
            {
                // Returns the RPM parameter that DCMotor writes to 0, with a 0.25 smooth
                // transition.
                m_AudioObject.Params.SetRealtime(-202991116, 0, 0.25f, Curve.Smooth);
            }
        }

        protected float GetPowerDraw(float inInputAxis)
        {
            // Draw is |torque| × (m_PowerDraw / 1000) × dt × |input|. For example, torque 2000,
            // m_PowerDraw 10, dt 0.02 and input 1 give 2000 × 0.01 × 0.02 = 0.4.
            return Mathf.Abs(m_MotorJoint.joint.currentTorque.x) * (m_PowerDraw / PowerDrawFactor) *
                   Time.fixedDeltaTime * Mathf.Abs(inInputAxis);
        }
    }

    /// <summary>
    /// This is a value type, so MotorBase keeps it in a field and calls Update on that field
    /// directly so the angle state persists.
    /// </summary>
    public struct MotorJoint
    {
        public ConfigurableJoint joint { get; private set; }
        public Transform motorTransform { get; private set; }
        public Transform rodTransform { get; private set; }
        public Rigidbody rodRigidbody { get; private set; }
        
        public float angle { get; private set; }
        public float referenceAngle { get; private set; }
        public float velocity { get; private set; }

        public float swapSign { get; private set; }
        
        /// <summary>
        /// A default value with all references null.
        /// </summary>
        public static readonly MotorJoint Null;

        /// <summary>
        /// The motor's up axis, expressed in the rod's local space at construction. It is reused to
        /// measure how far the rod has turned.
        /// </summary>
        private Vector3 m_RodReference;
        
        public MotorJoint(ConfigurableJoint inJoint, Transform inMotor, Transform inRod, Rigidbody inRodRB) : this()
        {
            joint = inJoint;
            // A joint with swapped bodies reverses the drive direction, so drive values are
            // multiplied by this sign.
            swapSign = inJoint.swapBodies ? -1 : 1;
            rodTransform = inRod;
            motorTransform = inMotor;
            rodRigidbody = inRodRB;
            m_RodReference = rodTransform.InverseTransformDirection(motorTransform.up);
            angle = 0;
            velocity = 0;
            referenceAngle = 0;
        }
        
        public void Update(float inDeltaTime)
        {
            Quaternion inverseMotor = Quaternion.Inverse(motorTransform.rotation);
            // The relative angular velocity about the motor's X axis times dt, which is the number
            // of degrees turned this step as estimated from velocities.
            float angle = (inverseMotor * (rodRigidbody.angularVelocity - joint.connectedBody.angularVelocity)).x * Mathf.Rad2Deg * inDeltaTime;
            Vector3 rodReference = inverseMotor * rodTransform.TransformDirection(m_RodReference);
            // The rod reference's absolute angle around the motor's X axis, in the range -180 to
            // 180.
            float referenceAngle = Mathf.Atan2(rodReference.z, rodReference.y) * Mathf.Rad2Deg;
            // deltaAngle2 is the measured change shifted by a multiple of 360 to lie within 180 of
            // the velocity estimate. For example, going from 170 to -175 measures -345 against an
            // estimate of 15; DeltaAngle(-345, 15) is 0, so deltaAngle2 is 15. This lets the angle
            // accumulate past ±180 and keeps the velocity continuous.
            var deltaAngle = Mathf.DeltaAngle(referenceAngle - this.referenceAngle, angle);
            var deltaAngle2 = angle - deltaAngle;
            this.angle += deltaAngle2;
            velocity = deltaAngle2 / inDeltaTime;
            this.referenceAngle = referenceAngle;
        }
    }
}
