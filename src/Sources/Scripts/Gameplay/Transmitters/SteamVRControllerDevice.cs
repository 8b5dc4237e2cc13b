/*
 * Adapts one hand's SteamVR actions to the VRHandInputDevice interface. Init picks the SteamVR
 * input source from the handedness and stores the joystick and grip-threshold settings. OnEnable
 * and OnDisable activate and deactivate the action set for whatever source is stored at that
 * moment, so Init must run before the component is enabled for activation to target the chosen
 * hand. Each OnUpdate samples touch, pad, grip and trigger once and latches them into last/down/up
 * flags, which their getters return. The button, joystick-click and axis getters poll SteamVR
 * directly and return false or zero whenever the action set is inactive.
 */
using System;
using UnityEngine;
using Valve.VR;

namespace Lorbetor
{
    public class SteamVRControllerDevice : VRHandInputDevice
    {
        /// <summary>
        /// Compared against the pad axis's squared length, not its length: an axis of (0.9, 0)
        /// gives 0.81, just above this, and counts as a pad press on joystick devices.
        /// </summary>
        private const float k_ThumbstickPadThreshold = 0.80999994f;
        /// <summary>
        /// Also compared with the squared length: (0.1, 0) gives 0.01 and counts as touching even
        /// when the touch action reports nothing.
        /// </summary>
        private const float k_ThumbstickTouchThreshold = 0.0025000002f;
        /// <summary>
        /// The trigger axis must be strictly greater than this, so a value of exactly 0.1 reads as
        /// released.
        /// </summary>
        private const float k_TriggerThreshold = 0.1f;

        [SerializeField] private SteamVR_ActionSet m_ActionSet = null;
        [SerializeField] private SteamVR_Action_Vector2 m_Primary2dAxis = null;
        [SerializeField] private SteamVR_Action_Boolean m_PrimaryTouch = null;
        [SerializeField] private SteamVR_Action_Boolean m_PrimaryClick = null;
        [SerializeField] private SteamVR_Action_Single m_PrimaryTrigger = null;
        [SerializeField] private SteamVR_Action_Single m_SecondaryTrigger = null;
        [SerializeField] private SteamVR_Action_Boolean m_PrimaryButton = null;
        [SerializeField] private SteamVR_Action_Boolean m_SecondaryButton = null;
        [SerializeField] private SteamVR_Action_Vibration m_Haptic = null;

        [NonSerialized] private bool m_HasJoystick = true;
        /// <summary>
        /// The grip axis must strictly exceed this to count as held; 0.99 applies only until Init
        /// overwrites it.
        /// </summary>
        [NonSerialized] private float m_GripThreshold = 0.99f;

        /// <summary>
        /// Each input keeps three flags: Last is the state sampled in the latest OnUpdate, and Down
        /// and Up are true only for the update in which that state changed.
        /// </summary>
        private bool m_LastTouch = false;
        private bool m_TouchDown = false;
        private bool m_TouchUp = false;
        private bool m_LastPad = false;
        private bool m_PadDown = false;
        private bool m_PadUp = false;
        private bool m_LastGrip = false;
        private bool m_GripDown = false;
        private bool m_GripUp = false;
        private bool m_LastTrigger = false;
        private bool m_TriggerDown = false;
        private bool m_TriggerUp = false;

        [NonSerialized] private SteamVR_Input_Sources m_Source;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Clearing the last states means an input already held when the component is
            // re-enabled reports a fresh Down on the first update after it.
            m_LastTouch = false;
            m_TouchDown = false;
            m_TouchUp = false;
            m_LastPad = false;
            m_PadDown = false;
            m_PadUp = false;
            m_LastGrip = false;
            m_GripDown = false;
            m_GripUp = false;
            m_LastTrigger = false;
            m_TriggerDown = false;
            m_TriggerUp = false;

            // Activates with priority 0 and without disabling other action sets.
            m_ActionSet.Activate(m_Source, 0, false);
        }

        protected override void OnDisable()
        {
            // Deactivates the same source that OnEnable activated, provided m_Source has not
            // changed in between.
            m_ActionSet.Deactivate(m_Source);

            base.OnDisable();
        }

        public override void Init(Hand inHand, Handedness inType, bool inJoystick, float inGripThreshold)
        {
            // Anything other than Left or Right maps to the Any source, so actions from either
            // hand are read.
            switch(inType)
            {
                case Handedness.Left:
                    {
                        m_Source = SteamVR_Input_Sources.LeftHand;
                        break;
                    }

                case Handedness.Right:
                    {
                        m_Source = SteamVR_Input_Sources.RightHand;
                        break;
                    }

                default:
                    {
                        m_Source = SteamVR_Input_Sources.Any;
                        break;
                    }
            }

            m_HasJoystick = inJoystick;
            m_GripThreshold = inGripThreshold;
        }

        public override void OnUpdate()
        {
            // While inactive, the latched flags keep their last values rather than being cleared,
            // so a Down or Up flag from the last active update stays readable.
            if (!m_ActionSet.IsActive(m_Source))
                return;
            
            base.OnUpdate();

            Vector2 padAxis = GetPadAxis();

            // Touch is the touch action or any stick deflection past the touch threshold; unlike
            // pad, it does not depend on HasJoystick.
            bool touch = m_PrimaryTouch.GetState(m_Source) || padAxis.sqrMagnitude >= k_ThumbstickTouchThreshold;
            m_TouchDown = touch && !m_LastTouch;
            m_TouchUp = !touch && m_LastTouch;
            m_LastTouch = touch;

            // Pad counts as pressed on a full deflection (joystick devices only) or on the click
            // action; e.g. (0.6, 0.6) has squared length 0.72, below the threshold, so without a
            // click it stays released.
            bool pad = ((HasJoystick() && padAxis.sqrMagnitude >= k_ThumbstickPadThreshold) || m_PrimaryClick.GetState(m_Source));
            m_PadDown = pad && !m_LastPad;
            m_PadUp = !pad && m_LastPad;
            m_LastPad = pad;

            // Grip is derived from the secondary trigger axis, compared against the per-device
            // threshold set in Init.
            bool grip = m_SecondaryTrigger.GetAxis(m_Source) > m_GripThreshold;
            m_GripDown = grip && !m_LastGrip;
            m_GripUp = !grip && m_LastGrip;
            m_LastGrip = grip;

            bool trigger = m_PrimaryTrigger.GetAxis(m_Source) > k_TriggerThreshold;
            m_TriggerDown = trigger && !m_LastTrigger;
            m_TriggerUp = !trigger && m_LastTrigger;
            m_LastTrigger = trigger;
        }

        #region Implementation

        public override bool GetTriggerDown()
        {
            return m_TriggerDown;
        }

        public override bool GetTrigger()
        {
            return m_LastTrigger;
        }

        public override bool GetTriggerUp()
        {
            return m_TriggerUp;
        }

        /// <summary>
        /// Reads the analog value live rather than from the latched state, so it can return e.g.
        /// 0.05 in an update where GetTrigger is false.
        /// </summary>
        public override float GetTriggerAxis()
        {
            if (m_ActionSet.IsActive(m_Source))
                return m_PrimaryTrigger.GetAxis(m_Source);
            return 0f;
        }

        public override bool GetGripDown()
        {
            return m_GripDown;
        }

        public override bool GetGrip()
        {
            return m_LastGrip;
        }

        public override bool GetGripUp()
        {
            return m_GripUp;
        }

        /// <summary>
        /// The button and joystick getters skip the latching in OnUpdate and ask SteamVR for its
        /// own down/held/up states, gated on the action set being active.
        /// </summary>
        public override bool GetButton1Down()
        {
            return m_ActionSet.IsActive(m_Source) && m_PrimaryButton.GetStateDown(m_Source);
        }

        public override bool GetButton1()
        {
            return m_ActionSet.IsActive(m_Source) && m_PrimaryButton.GetState(m_Source);
        }

        public override bool GetButton1Up()
        {
            return m_ActionSet.IsActive(m_Source) && m_PrimaryButton.GetStateUp(m_Source);
        }

        public override bool GetButton2Down()
        {
            return m_ActionSet.IsActive(m_Source) && m_SecondaryButton.GetStateDown(m_Source);
        }

        public override bool GetButton2()
        {
            return m_ActionSet.IsActive(m_Source) && m_SecondaryButton.GetState(m_Source);
        }

        public override bool GetButton2Up()
        {
            return m_ActionSet.IsActive(m_Source) && m_SecondaryButton.GetStateUp(m_Source);
        }

        public override bool GetPadDown()
        {
            return m_PadDown;
        }

        public override bool GetPad()
        {
            return m_LastPad;
        }

        public override bool GetPadUp()
        {
            return m_PadUp;
        }

        public override TrackPadDir GetPadDirection()
        {
            // Passes the live pad axis and 0.15 to the base class's GetTrackPadDir.
            return GetTrackPadDir(GetPadAxis(), 0.15f);
        }

        public override bool GetTouchDown()
        {
            return m_TouchDown;
        }

        public override bool GetTouch()
        {
            return m_LastTouch;
        }

        public override bool GetTouchUp()
        {
            return m_TouchUp;
        }

        public override Vector2 GetPadAxis()
        {
            if (m_ActionSet.IsActive(m_Source))
                return m_Primary2dAxis.GetAxis(m_Source);
            return Vector2.zero;
        }

        public override bool HasJoystick()
        {
            return m_HasJoystick;
        }

        public override bool GetJoystickDown()
        {
            return m_ActionSet.IsActive(m_Source) && m_PrimaryClick.GetStateDown(m_Source);
        }

        public override bool GetJoystick()
        {
            return m_ActionSet.IsActive(m_Source) && m_PrimaryClick.GetState(m_Source);
        }

        public override bool GetJoystickUp()
        {
            return m_ActionSet.IsActive(m_Source) && m_PrimaryClick.GetStateUp(m_Source);
        }

        public override void TriggerHapticPulse(float inSeconds = 0.02f)
        {
            // Vibrates immediately for inSeconds at frequency 100 and amplitude 0.1, and does
            // nothing while the action set is inactive.
            if (m_ActionSet.IsActive(m_Source))
                m_Haptic.Execute(0f, inSeconds, 100f, 0.1f, m_Source);
        }

        #endregion // Implementation
    }
}
