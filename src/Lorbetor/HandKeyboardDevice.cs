/*
 * Emulates a hand controller from rebindable hot keys. Each direction, the trigger and the buttons
 * are serialized HotKeyCode values looked up through a HotKeyManager that OnEnable caches. Every
 * frame, OnUpdate ramps one smoothed axis per direction and one for the trigger toward the
 * throttle value while the binding is held, and toward 0 otherwise. GetAxis returns those ramped
 * values, while Get and the Down/Up queries read hot-key state directly. Grip, joystick and
 * haptics are stubbed, and the touch queries reuse the pad queries.
 */
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    public class HandKeyboardDevice : HandInputDevice
    {

        [SerializeField] private HotKeyCode m_UpCode = HotKeyCode.Player_Move_Forward;
        [SerializeField] private HotKeyCode m_DownCode = HotKeyCode.Player_Move_Backward;
        [SerializeField] private HotKeyCode m_LeftCode = HotKeyCode.Player_Move_Left;
        [SerializeField] private HotKeyCode m_RightCode = HotKeyCode.Player_Move_Right;
        [SerializeField] private HotKeyCode m_TriggerCode = HotKeyCode.Hand_Trigger;
        [SerializeField] private HotKeyCode m_Button1Code = HotKeyCode.Hand_Button_1;
        [SerializeField] private HotKeyCode m_Button2Code = HotKeyCode.Hand_Button_2;
        [SerializeField] private HotKeyCode m_ThrottleCode = HotKeyCode.Player_Throttle;

        /// <summary>
        /// Set in OnEnable; every method that uses it needs OnEnable to have run first.
        /// </summary>
        private HotKeyManager m_HotKeyMgr;

        /// <summary>
        /// Each smoothed axis stays within [0, 1] and changes only in OnUpdate.
        /// </summary>
        private float m_TriggerAxis;

        private float m_UpAxis;
        private float m_DownAxis;
        private float m_LeftAxis;
        private float m_RightAxis;

        protected override void OnEnable()
        {
            // Only the trigger axis is reset here. The four direction axes keep their values
            // across a disable and re-enable. The manager is cached before base.OnEnable, so it is
            // already set if the base calls back into these overrides.
            m_TriggerAxis = 0;
            m_HotKeyMgr = Singleton<HotKeyManager>.I;

            base.OnEnable();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Read once per frame and shared as the target for all five axes.
            float throttle = GetThrottle();
            float delta = m_Ramp * Time.deltaTime;

            // A held trigger ramps toward 1.0, or toward 0.5 while the throttle key is held.
            // Releasing the throttle key mid-hold ramps the axis from 0.5 back up to 1.
            float triggerAxis = GetTrigger() ? throttle : 0;
            if (triggerAxis != m_TriggerAxis)
            {
                m_TriggerAxis = Mathf.MoveTowards(m_TriggerAxis, triggerAxis, delta);
            }

            // Each direction is ramped independently, so holding up and down together drives both
            // axes toward the throttle value.
            float upAxis = m_HotKeyMgr.Get(m_UpCode) ? throttle : 0;
            if (upAxis != m_UpAxis)
            {
                m_UpAxis = Mathf.MoveTowards(m_UpAxis, upAxis, delta);
            }
            float downAxis = m_HotKeyMgr.Get(m_DownCode) ? throttle : 0;
            if (downAxis != m_DownAxis)
            {
                m_DownAxis = Mathf.MoveTowards(m_DownAxis, downAxis, delta);
            }

            float leftAxis = m_HotKeyMgr.Get(m_LeftCode) ? throttle : 0;
            if (leftAxis != m_LeftAxis)
            {
                m_LeftAxis = Mathf.MoveTowards(m_LeftAxis, leftAxis, delta);
            }

            float rightAxis = m_HotKeyMgr.Get(m_RightCode) ? throttle : 0;
            if (rightAxis != m_RightAxis)
            {
                m_RightAxis = Mathf.MoveTowards(m_RightAxis, rightAxis, delta);
            }
        }

        /// <summary>
        /// Direction codes return the raw hot-key state, not the ramped axis. Unknown codes return
        /// false.
        /// </summary>
        public override bool Get(int inCode)
        {
            switch ((HandInputCode) inCode)
            {
                case HandInputCode.Up: return m_HotKeyMgr.Get(m_UpCode);
                case HandInputCode.Down: return m_HotKeyMgr.Get(m_DownCode);
                case HandInputCode.Left: return m_HotKeyMgr.Get(m_LeftCode);
                case HandInputCode.Right: return m_HotKeyMgr.Get(m_RightCode);
                case HandInputCode.Trigger: return GetTrigger();
                case HandInputCode.Button1: return GetButton1();
                case HandInputCode.Button2: return GetButton2();
                default: return false;
            }
        }

        /// <summary>
        /// Directions and the trigger return the ramped values from OnUpdate. Unknown codes return
        /// 0.
        /// </summary>
        public override float GetAxis(int inCode)
        {
            switch ((HandInputCode)inCode)
            {
                case HandInputCode.Up: return m_UpAxis;
                case HandInputCode.Down: return m_DownAxis;
                case HandInputCode.Left: return m_LeftAxis;
                case HandInputCode.Right: return m_RightAxis;
                case HandInputCode.Trigger: return GetTriggerAxis();
                case HandInputCode.Button1: return GetButton1Axis();
                case HandInputCode.Button2: return GetButton2Axis();
                default: return 0;
            }
        }

        public override bool GetTriggerDown()
        {
           return m_HotKeyMgr.GetDown(m_TriggerCode);
        }

        public override bool GetTrigger()
        {
            return m_HotKeyMgr.Get(m_TriggerCode);
        }

        public override bool GetTriggerUp()
        {
            return m_HotKeyMgr.GetUp(m_TriggerCode);
        }

        public override float GetTriggerAxis()
        {
            return m_TriggerAxis;
        }

        /// <summary>
        /// Grip has no binding, so it is never reported.
        /// </summary>
        public override bool GetGripDown()
        {
            return false;
        }

        public override bool GetGrip()
        {
            return false;
        }

        public override bool GetGripUp()
        {
            return false;
        }

        public override bool GetButton1Down()
        {
            return m_HotKeyMgr.GetDown(m_Button1Code);
        }

        public override bool GetButton1()
        {
            return m_HotKeyMgr.Get(m_Button1Code);
        }

        public override bool GetButton1Up()
        {
            return m_HotKeyMgr.GetUp(m_Button1Code);
        }

        public override bool GetButton2Down()
        {
            return m_HotKeyMgr.GetDown(m_Button2Code);
        }

        public override bool GetButton2()
        {
            return m_HotKeyMgr.Get(m_Button2Code);
        }

        public override bool GetButton2Up()
        {
            return m_HotKeyMgr.GetUp(m_Button2Code);
        }

        public override bool GetPadDown()
        {
            HotKeyManager hotKeyMgr = m_HotKeyMgr;
            // Pad-down counts only when the newly pressed direction is the only direction held. A
            // second direction pressed while one is held gives false.
            return (hotKeyMgr.GetDown(m_LeftCode) && !hotKeyMgr.Get(m_RightCode) && !hotKeyMgr.Get(m_UpCode) && !hotKeyMgr.Get(m_DownCode))
                    || (hotKeyMgr.GetDown(m_RightCode) && !hotKeyMgr.Get(m_LeftCode) && !hotKeyMgr.Get(m_UpCode) && !hotKeyMgr.Get(m_DownCode))
                    || (hotKeyMgr.GetDown(m_UpCode) && !hotKeyMgr.Get(m_LeftCode) && !hotKeyMgr.Get(m_RightCode) && !hotKeyMgr.Get(m_DownCode))
                    || (hotKeyMgr.GetDown(m_DownCode) && !hotKeyMgr.Get(m_LeftCode) && !hotKeyMgr.Get(m_RightCode) && !hotKeyMgr.Get(m_UpCode));
        }

        public override bool GetPad()
        {
            HotKeyManager hotKeyMgr = m_HotKeyMgr;
            return hotKeyMgr.Get(m_LeftCode) || hotKeyMgr.Get(m_RightCode) || hotKeyMgr.Get(m_UpCode) || hotKeyMgr.Get(m_DownCode);
        }

        public override bool GetPadUp()
        {
            HotKeyManager hotKeyMgr = m_HotKeyMgr;
            // True only on the frame the last held direction is released.
            return !hotKeyMgr.Get(m_LeftCode) && !hotKeyMgr.Get(m_RightCode) && !hotKeyMgr.Get(m_UpCode) && !hotKeyMgr.Get(m_DownCode) && (hotKeyMgr.GetUp(m_LeftCode) || hotKeyMgr.GetUp(m_RightCode) || hotKeyMgr.GetUp(m_UpCode) || hotKeyMgr.GetUp(m_DownCode));
        }

        public override TrackPadDir GetPadDirection()
        {
            // Unlike the fallback device, the axis passed in is not normalized, so a diagonal
            // arrives with length about 1.41.
            return GetTrackPadDir(GetPadAxis(), 0.15f);
        }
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
            // Unlike the other methods, this fetches the manager from the singleton each call
            // instead of using the field cached in OnEnable.
            HotKeyManager hotKeyMgr = Singleton<HotKeyManager>.I;

            Vector2 axis = Vector2.zero;
            if(hotKeyMgr.Get(m_LeftCode))
            {
                axis.x--;
            }
            if (hotKeyMgr.Get(m_RightCode))
            {
                axis.x++;
            }
            if (hotKeyMgr.Get(m_DownCode))
            {
                axis.y--;
            }
            if (hotKeyMgr.Get(m_UpCode))
            {
                axis.y++;
            }

            // Each component is -1, 0 or 1. Up+right gives (1, 1), and opposite keys cancel to 0.
            return axis;
        }

        protected override Vector2 GetSnappedPadAxis()
        {
            // Key input already takes only whole values per component, so the snapped axis is the
            // raw axis.
            return GetPadAxis();
        }

        protected override bool RampPad()
        {
            // Returns true on every call.
            return true;
        }

        public override float GetThrottle()
        {
            // Holding the throttle key halves every ramp target: 0.5 instead of 1.0.
            return m_HotKeyMgr.Get(m_ThrottleCode) ? 0.5f : 1.0f;
        }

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
