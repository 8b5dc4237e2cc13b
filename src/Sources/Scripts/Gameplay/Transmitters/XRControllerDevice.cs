/*
 * Reads one hand's controller through Unity's XR input API and turns its raw feature values into
 * the held, pressed and released states the base hand-input class asks for. Init picks a device
 * whose characteristics match the given hand, and keeps listening for connections so a device that
 * appears later or reconnects replaces it. OnUpdate polls the device, applies thresholds to make
 * booleans, and compares each with the previous update to derive one-update Down and Up edges. The
 * getters then return those cached flags, while the axis getters read the device live, so Init
 * must run before OnUpdate.
 */
using BeauPools;
using BeauRoutine;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.Management;

namespace Lorbetor
{
    public class XRControllerDevice : VRHandInputDevice
    {
        /// <summary>
        /// Compared with the squared stick magnitude, so this corresponds to a deflection of about
        /// 0.9 before the stick counts as a pad press.
        /// </summary>
        private const float k_ThumbstickPadThreshold = 0.80999994f;
        /// <summary>
        /// Also compared with the squared magnitude, so a deflection of about 0.05 counts as a
        /// touch.
        /// </summary>
        private const float k_ThumbstickTouchThreshold = 0.0025000002f;
        /// <summary>
        /// The trigger must be strictly above this value to count as held.
        /// </summary>
        private const float k_TriggerThreshold = 0.1f;

        /// <summary>
        /// While Unassigned, matching uses only the held-in-hand and tracked flags, so any hand's
        /// controller can match.
        /// </summary>
        private Handedness m_Handedness = Handedness.Unassigned;

        /// <summary>
        /// Each input has a Last flag holding its level from the previous OnUpdate, plus Down and
        /// Up flags that are true only for the update in which the level changed.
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
        private bool m_LastButton1 = false;
        private bool m_Button1Down = false;
        private bool m_Button1Up = false;
        private bool m_LastButton2 = false;
        private bool m_Button2Down = false;
        private bool m_Button2Up = false;
        private bool m_LastClick = false;
        private bool m_ClickDown = false;
        private bool m_ClickUp = false;

        /// <summary>
        /// Enables the stick-deflection fallback for touch and pad in OnUpdate.
        /// </summary>
        private bool m_HasJoystick;
        private float m_GripThreshold;
        private UnityEngine.XR.InputDevice m_Source;

        private Routine m_HapticRoutine;

        /// <summary>
        /// Clears every level and edge flag, so a button still held when the component is
        /// re-enabled reports a fresh Down on the next update rather than a stale state.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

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
            m_LastButton1 = false;
            m_Button1Down = false;
            m_Button1Up = false;
            m_LastButton2 = false;
            m_Button2Down = false;
            m_Button2Up = false;
            m_LastClick = false;
            m_ClickDown = false;
            m_ClickUp = false;
        }

        public override void Init(Hand inHand, Handedness inHandedness, bool inJoystick, float inGripThreshold)
        {
            m_Handedness = inHandedness;
            XRInputSubsystem inputSubsystem = XRGeneralSettings.Instance.Manager.activeLoader.GetLoadedSubsystem<XRInputSubsystem>();
            using(var list = PooledList<UnityEngine.XR.InputDevice>.Create())
            {
                inputSubsystem.TryGetInputDevices(list);
                InputDeviceCharacteristics desiredCharacteristics = GetDeviceCharacteristic(inHandedness);
                // The mask test is a subset check: the device needs all desired flags but may have
                // more, so a device flagged Left, HeldInHand, TrackedDevice and Controller matches
                // the left hand.
                m_Source = list.Find((d) => (d.characteristics & desiredCharacteristics) == desiredCharacteristics);

                // In some (most?) cases, the input devices don't get set up until after OnEnable; and a controller that reconnects comes back as a new device
                UnityEngine.XR.InputDevices.deviceConnected += OnDeviceConnected;
            }

            // Stored after the device search, but only read by OnUpdate and the getters, not by
            // the search.
            m_HasJoystick = inJoystick;
            m_GripThreshold = inGripThreshold;
        }

        private void OnDeviceConnected(UnityEngine.XR.InputDevice inDevice)
        {
            InputDeviceCharacteristics desiredCharacteristics = GetDeviceCharacteristic(m_Handedness);
            // Uses the same subset test as Init, so the most recently connected matching device
            // becomes the source.
            if ((inDevice.characteristics & desiredCharacteristics) == desiredCharacteristics)
            {
                m_Source = inDevice;
            }
        }

        /// <summary>
        /// The deviceConnected event is static, so the handler must be removed here or the event
        /// keeps calling into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            UnityEngine.XR.InputDevices.deviceConnected -= OnDeviceConnected;
        }

        private InputDeviceCharacteristics GetDeviceCharacteristic(Handedness inHandedness)
        {
            var defaultCharacteristics = InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.TrackedDevice;
            switch(inHandedness)
            {
                case Handedness.Left: return InputDeviceCharacteristics.Left | defaultCharacteristics;
                case Handedness.Right: return InputDeviceCharacteristics.Right | defaultCharacteristics;
                default: return defaultCharacteristics;
            }
        }

        public override void OnUpdate()
        {
            // With no valid device, the base update is skipped too and every flag keeps its value
            // from the last valid update.
            if (!m_Source.isValid)
                return;

            base.OnUpdate();

            bool hasPadAxis = m_Source.TryGetFeatureValue(CommonUsages.primary2DAxis, out Vector2 padAxis);

            // Touch is true if the device reports a pad touch, or, for joysticks, if the stick is
            // off centre: an axis of (0.03, 0.04) gives a squared magnitude of 0.0025, which is
            // enough.
            bool touch = (m_Source.TryGetFeatureValue(CommonUsages.primary2DAxisTouch, out bool padTouch) && padTouch)
                || (m_HasJoystick && hasPadAxis && padAxis.sqrMagnitude >= k_ThumbstickTouchThreshold);
            m_TouchDown = touch && !m_LastTouch;
            m_TouchUp = !touch && m_LastTouch;
            m_LastTouch = touch;

            // A joystick counts as a pad press when pushed far enough, such as (0.9, 0) giving
            // 0.81, and any device also counts a primary-axis click.
            bool pad = (m_HasJoystick && hasPadAxis && padAxis.sqrMagnitude >= k_ThumbstickPadThreshold)
                || (m_Source.TryGetFeatureValue(CommonUsages.primary2DAxisClick, out bool padClick) && padClick);
            m_PadDown = pad && !m_LastPad;
            m_PadUp = !pad && m_LastPad;
            m_LastPad = pad;

            // Uses the per-hand threshold from Init; a missing grip feature reads as not held.
            bool grip = m_Source.TryGetFeatureValue(CommonUsages.grip, out float gripValue) && gripValue > m_GripThreshold;
            m_GripDown = grip && !m_LastGrip;
            m_GripUp = !grip && m_LastGrip;
            m_LastGrip = grip;

            bool trigger = m_Source.TryGetFeatureValue(CommonUsages.trigger, out float triggerValue) && triggerValue > k_TriggerThreshold;
            m_TriggerDown = trigger && !m_LastTrigger;
            m_TriggerUp = !trigger && m_LastTrigger;
            m_LastTrigger = trigger;

            bool b1 = m_Source.TryGetFeatureValue(CommonUsages.primaryButton, out bool b1Value) && b1Value;
            m_Button1Down = b1 && !m_LastButton1;
            m_Button1Up = !b1 && m_LastButton1;
            m_LastButton1 = b1;

            bool b2 = m_Source.TryGetFeatureValue(CommonUsages.secondaryButton, out bool b2Value) && b2Value;
            m_Button2Down = b2 && !m_LastButton2;
            m_Button2Up = !b2 && m_LastButton2;
            m_LastButton2 = b2;

            // Reads the same click as the pad check above but without the deflection fallback;
            // these flags back the Joystick getters.
            bool click = (m_Source.TryGetFeatureValue(CommonUsages.primary2DAxisClick, out bool clickValue) && clickValue);
            m_ClickDown = click && !m_LastClick;
            m_ClickUp = !click && m_LastClick;
            m_LastClick = click;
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
        /// Reads the device directly instead of a cached value, so it works between updates and
        /// returns 0 when the device or feature is missing.
        /// </summary>
        public override float GetTriggerAxis()
        {
            if (m_Source.isValid && m_Source.TryGetFeatureValue(CommonUsages.trigger, out float val))
                return val;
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

        public override bool GetButton1Down()
        {
            return m_Button1Down;
        }

        public override bool GetButton1()
        {
            return m_LastButton1;
        }

        public override bool GetButton1Up()
        {
            return m_Button1Up;
        }

        public override bool GetButton2Down()
        {
            return m_Button2Down;
        }

        public override bool GetButton2()
        {
            return m_LastButton2;
        }

        public override bool GetButton2Up()
        {
            return m_Button2Up;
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
            // Passes the live pad axis and a 0.15 value to the base helper, so it does not depend
            // on OnUpdate having run.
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
            // Returns zero when the device is invalid or lacks the axis, which the pad direction
            // then receives too.
            if (m_Source.isValid && m_Source.TryGetFeatureValue(CommonUsages.primary2DAxis, out Vector2 val))
                return val;
            return Vector2.zero;
        }

        public override bool HasJoystick()
        {
            return m_HasJoystick;
        }

        public override bool GetJoystickDown()
        {
            return m_ClickDown;
        }

        public override bool GetJoystick()
        {
            return m_LastClick;
        }

        public override bool GetJoystickUp()
        {
            return m_ClickUp;
        }

        public override void TriggerHapticPulse(float inSeconds = 0.02F)
        {
            // Sends on channel 0 at a fixed amplitude of 0.1 for the given duration, and does
            // nothing without a valid device.
            if (m_Source.isValid)
                m_Source.SendHapticImpulse(0, 0.1f, inSeconds);
        }

        #endregion // Implementation
    }
}
