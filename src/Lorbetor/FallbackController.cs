/*
 * Emulates a VR hand controller with a mouse and keyboard. The left mouse button is the trigger,
 * and configurable keys act as grip, two buttons and a four-key pad. Every key query first
 * requires HotKeyManager's IsContextCurrentAndActive, but the mouse trigger queries skip that
 * check. OnUpdate ramps a trigger axis toward 0 or 1, so GetTriggerAxis lags behind the instant
 * state GetTrigger reports. Touch queries reuse the pad queries, and joystick queries and haptics
 * are inert.
 */
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;
using UpdateDispatching;

namespace Lorbetor
{
    public class FallbackInputDevice : VRHandInputDevice, IUpdateHandler
    {
        [Header("Fallback Keys")]
        public KeyCode leftKey = KeyCode.J;
        public KeyCode rightKey = KeyCode.L;
        public KeyCode upKey = KeyCode.I;
        public KeyCode downKey = KeyCode.K;

        public KeyCode gripKey = KeyCode.G;
        [FormerlySerializedAs("menuKey")]
        public KeyCode button1Key = KeyCode.M;
        public KeyCode button2Key = KeyCode.N;

        /// <summary>
        /// Smoothed trigger value in [0, 1], changed only in OnUpdate. OnEnable resets it to 0 so a
        /// re-enabled device does not start partly pressed.
        /// </summary>
        private float m_TriggerAxis;

        protected override void OnEnable()
        {
            base.OnEnable();

            m_TriggerAxis = 0.0f;
        }
        
        public override void OnUpdate()
        {
            base.OnUpdate();

            // The target is 1 while the left button is held and 0 otherwise.
            float triggerAxis = (Input.GetMouseButton(0)) ? 1 : 0;
            if (triggerAxis != m_TriggerAxis)
            {
                // MoveTowards moves at most m_Ramp * deltaTime per frame and never overshoots. For
                // example, a ramp of 5 with 0.02 s frames adds 0.1 per frame and reaches 1 after
                // ten frames.
                float delta = m_Ramp * Time.deltaTime;
                m_TriggerAxis = Mathf.MoveTowards(m_TriggerAxis, triggerAxis, delta);
            }
        }

        /// <summary>
        /// Empty override: the hand, handedness, joystick flag and grip threshold are all ignored.
        /// </summary>
        public override void Init(Hand inHand, Handedness inType, bool inJoystick, float inGripThreshold)
        {

        }

        /// <summary>
        /// Trigger queries read the mouse directly, so they respond even when the hot-key context
        /// is inactive.
        /// </summary>
        public override bool GetTriggerDown()
        {
            return Input.GetMouseButtonDown(0);
        }

        public override bool GetTrigger()
        {
            return Input.GetMouseButton(0);
        }

        public override bool GetTriggerUp()
        {
            return Input.GetMouseButtonUp(0);
        }

        public override float GetTriggerAxis()
        {
            return m_TriggerAxis;
        }

        public override bool GetGripDown()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            // Returns false whenever the hot-key context is not current and active, whatever the
            // key state.
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKeyDown(gripKey);
        }

        public override bool GetGrip()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKey(gripKey);
        }

        public override bool GetGripUp()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKeyUp(gripKey);
        }

        public override bool GetButton1Down()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKeyDown(button1Key);
        }

        public override bool GetButton1()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKey(button1Key);
        }

        public override bool GetButton1Up()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKeyUp(button1Key);
        }

        public override bool GetButton2Down()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKeyDown(button2Key);
        }

        public override bool GetButton2()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKey(button2Key);
        }

        public override bool GetButton2Up()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            return hotKeyMgr.IsContextCurrentAndActive() && Input.GetKeyUp(button2Key);
        }

        public override bool GetPadDown()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            if (hotKeyMgr.IsContextCurrentAndActive())
            {
                // A press counts only if the newly pressed direction key is the only one held.
                // Pressing L while J is still down gives false, so a second key never fires
                // another pad-down.
                return (Input.GetKeyDown(leftKey) && !Input.GetKey(rightKey) && !Input.GetKey(upKey) && !Input.GetKey(downKey))
                    || (Input.GetKeyDown(rightKey) && !Input.GetKey(leftKey) && !Input.GetKey(upKey) && !Input.GetKey(downKey))
                    || (Input.GetKeyDown(upKey) && !Input.GetKey(leftKey) && !Input.GetKey(rightKey) && !Input.GetKey(downKey))
                    || (Input.GetKeyDown(downKey) && !Input.GetKey(leftKey) && !Input.GetKey(rightKey) && !Input.GetKey(upKey));
            }

            // With the hot-key context inactive, pad presses are never reported.
            return false;
        }

        public override bool GetPad()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            // True on every frame that at least one direction key is held.
            return hotKeyMgr.IsContextCurrentAndActive() && (Input.GetKey(leftKey) || Input.GetKey(rightKey) || Input.GetKey(upKey) || Input.GetKey(downKey));
        }

        public override bool GetPadUp()
        {
            var hotKeyMgr = Singleton<HotKeyManager>.I;
            // Fires only on the frame the last held direction key is released. Releasing one of
            // two held keys gives false.
            return hotKeyMgr.IsContextCurrentAndActive() && (!Input.GetKey(leftKey) && !Input.GetKey(rightKey) && !Input.GetKey(upKey) && !Input.GetKey(downKey) &&
                                                                                  (Input.GetKeyUp(leftKey) || Input.GetKeyUp(rightKey) || Input.GetKeyUp(upKey) || Input.GetKeyUp(downKey)));
        }

        public override TrackPadDir GetPadDirection()
        {
            // Passes the normalized key axis and a threshold of 0.15 to the inherited
            // GetTrackPadDir.
            return GetTrackPadDir(GetPadAxis(), 0.15f);
        }
        /// <summary>
        /// Touch has no separate source here, so the three touch queries mirror the pad queries.
        /// </summary>
        public override bool GetTouchDown()
        {
            return GetPadDown();
        }

        public override bool GetTouch()
        {
            return GetPad();
        }

        public override bool GetTouchUp()
        {
            return GetPadUp();
        }

        public override Vector2 GetPadAxis()
        {
            // Opposite keys cancel out, so J and L held together give x = 0. Unlike the other key
            // queries, this one does not check the hot-key context.
            Vector2 axis = Vector2.zero;
            if(Input.GetKey(leftKey))
            {
                axis.x--;
            }
            if (Input.GetKey(rightKey))
            {
                axis.x++;
            }
            if (Input.GetKey(downKey))
            {
                axis.y--;
            }
            if (Input.GetKey(upKey))
            {
                axis.y++;
            }

            return axis.normalized;
        }

        /// <summary>
        /// No joystick is emulated, so all joystick queries return false.
        /// </summary>
        public override bool HasJoystick()
        {
            return false;
        }

        public override bool GetJoystickDown()
        {
            return false;
        }

        public override bool GetJoystick()
        {
            return false;
        }

        public override bool GetJoystickUp()
        {
            return false;
        }

        /// <summary>
        /// Haptic pulses are silently ignored.
        /// </summary>
        public override void TriggerHapticPulse(float inSeconds = 0.2f)
        {

        }
    }
}
