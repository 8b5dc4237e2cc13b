/*
 * Base for VR hand controllers. Subclasses report raw trigger, button, pad and joystick state, and
 * this class turns that into smoothed axes. OnEnable clears the smoothed values and registers with
 * UpdateContract, and OnDisable deregisters. OnUpdate ramps the pad and both buttons toward their
 * targets, and Get and GetAxis then map HandInputCode values onto those ramped values, so callers
 * see gradual changes rather than jumps.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
	public abstract class HandInputDevice : InputDevice, IUpdateHandler
	{
        [SerializeField] protected VRPlatform m_Platform = VRPlatform.Any;
        /// <summary>
        /// Ramp speed in units per second: OnUpdate moves each smoothed value by at most m_Ramp *
        /// deltaTime per frame.
        /// </summary>
        [SerializeField] protected float m_Ramp = 5;
        
        public abstract bool GetTriggerDown();
        public abstract bool GetTrigger();
        public abstract bool GetTriggerUp();

        public abstract float GetTriggerAxis();

        public abstract bool GetGripDown();
        public abstract bool GetGrip();

        public abstract bool GetButton1Down();
        public abstract bool GetButton1();
        public abstract bool GetButton1Up();

        public abstract bool GetButton2Down();
        public abstract bool GetButton2();
        public abstract bool GetButton2Up();

        public abstract bool GetGripUp();

        public abstract bool GetPadDown();
        public abstract bool GetPad();
        public abstract bool GetPadUp();

        public abstract TrackPadDir GetPadDirection();

        public abstract bool GetTouchDown();
        public abstract bool GetTouch();
        public abstract bool GetTouchUp();


        public abstract Vector2 GetPadAxis();

        public abstract bool HasJoystick();
        public abstract bool GetJoystickDown();
        public abstract bool GetJoystick();
        public abstract bool GetJoystickUp();

        public abstract void TriggerHapticPulse(float inSeconds = 0.02f);

        public static TrackPadDir GetTrackPadDir(Vector2 axis, float deadRadius = 0.15f)
        {
            if (axis.sqrMagnitude > deadRadius * deadRadius)
            {
                // The angle is measured from +y toward +x, so (0,1) is 0°, (1,0) is 90° and (0,-1)
                // is 180°. Example: (0.5,0.5) gives 45°, which is Up, while (0.1,0.1) has a
                // squared length of 0.02, under 0.15² = 0.0225, so it returns None.
                float angle = Mathf.Atan2(axis.x, axis.y) * Mathf.Rad2Deg;
                if (angle > -60 && angle < 60)
                {
                    return TrackPadDir.Up;
                }
                if (angle < -140 || angle > 140)
                {
                    return TrackPadDir.Down;
                }
                // The boundaries at ±60° and ±140° fall to Left or Right, so every angle outside
                // the dead radius gets a direction.
                if (angle <= -60 && angle >= -140)
                {
                    return TrackPadDir.Left;
                }
                if (angle >= 60 && angle <= 140)
                {
                    return TrackPadDir.Right;
                }
            }

            return TrackPadDir.None;
        }

        public static Vector2 GetTrackPadAxis(TrackPadDir dir)
        {
            switch (dir)
            {
                case TrackPadDir.Left: return new Vector2(-1, 0);
                case TrackPadDir.Right: return new Vector2(1, 0);
                case TrackPadDir.Up: return new Vector2(0, 1);
                case TrackPadDir.Down: return new Vector2(0, -1);
                default: return Vector2.zero;
            }
        }

        public VRPlatform platform { get { return m_Platform; } }
        

        /// <summary>
        /// Smoothed values that OnUpdate ramps and that Get and GetAxis read; the raw states come
        /// from the abstract getters.
        /// </summary>
        private Vector2 m_PadAxis;
        private float m_Button1Axis;
        private float m_Button2Axis;
        
        protected virtual void OnEnable()
        {
            // Cleared so that a re-enabled device does not resume from stale ramped values.
            m_Button1Axis = 0;
            m_Button2Axis = 0;
            m_PadAxis = Vector2.zero;

            UpdateContract.RegisterUpdate(this);
        }

        protected virtual void OnDisable()
        {
            UpdateContract.DeregisterUpdate(this);
        }

        public virtual void OnUpdate()
        {
            // Example: with m_Ramp 5 at 50 fps, delta is 0.1, so a button axis goes from 0 to 1 in
            // 10 frames (0.2 s).
            float delta = m_Ramp * Time.deltaTime;
            float throttle = this.GetThrottle();

            // While GetPad is true, the target is the snapped axis scaled by throttle; otherwise
            // it is the raw pad axis.
            Vector2 padAxis = GetPad() ? GetSnappedPadAxis() * throttle : GetPadAxis();
            if (m_PadAxis != padAxis)
            {
                // When RampPad is false, as it is by default for joystick devices, the value jumps
                // straight to the target.
                m_PadAxis = RampPad() ? Vector2.MoveTowards(m_PadAxis, padAxis, delta) : padAxis;
            }

            // Buttons always ramp, toward the throttle while held and back toward 0 on release.
            float button1Axis = GetButton1() ? throttle : 0;
            if (button1Axis != m_Button1Axis)
            {
                m_Button1Axis = Mathf.MoveTowards(m_Button1Axis, button1Axis, delta);
            }

            float button2Axis = GetButton2() ? throttle : 0;
            if (button2Axis != m_Button2Axis)
            {
                m_Button2Axis = Mathf.MoveTowards(m_Button2Axis, button2Axis, delta);
            }
        }

        public float GetAxis(HandInputCode inCode)
        {
            return GetAxis((int) inCode);
        }

        /// <summary>
        /// A direction counts only while the pad is touched and the ramped axis leans that way;
        /// codes not listed, such as MenuButton, return false.
        /// </summary>
        public override bool Get(int inCode)
        {
            switch ((HandInputCode) inCode)
            {
                case HandInputCode.Up: return GetTouch() && GetRampedPadAxis().y > 0;
                case HandInputCode.Down: return GetTouch() && GetRampedPadAxis().y < 0;
                case HandInputCode.Left: return GetTouch() && GetRampedPadAxis().x < 0;
                case HandInputCode.Right: return GetTouch() && GetRampedPadAxis().x > 0;
                case HandInputCode.Trigger: return GetTrigger();
                case HandInputCode.Button1: return GetButton1();
                case HandInputCode.Button2: return GetButton2();
                default: return false;
            }
        }

        public override float GetAxis(int inCode)
        {
            switch ((HandInputCode)inCode)
            {
                // Each direction reads one half of an axis as a positive number: y = -0.4 gives
                // Down 0.4 and Up 0, while y = 0.3 gives Up 0.3 and Down 0.
                case HandInputCode.Up: return Mathf.Max(0, GetRampedPadAxis().y);
                case HandInputCode.Down: return Mathf.Abs(Mathf.Min(0, GetRampedPadAxis().y));
                case HandInputCode.Left: return Mathf.Abs(Mathf.Min(0, GetRampedPadAxis().x));
                case HandInputCode.Right: return Mathf.Max(0, GetRampedPadAxis().x);
                case HandInputCode.Trigger: return GetTriggerAxis();
                case HandInputCode.Button1: return GetButton1Axis();
                case HandInputCode.Button2: return GetButton2Axis();
                default: return 0;
            }
        }

        public float GetButton1Axis()
        {
            return m_Button1Axis;
        }

        public float GetButton2Axis()
        {
            return m_Button2Axis;
        }

        /// <summary>
        /// Scales the pad and button targets in OnUpdate; the base value of 1 means full strength.
        /// </summary>
        public virtual float GetThrottle()
        {
            return 1;
        }

        public Vector2 GetRampedPadAxis()
        {
            return m_PadAxis;
        }

        protected virtual Vector2 GetSnappedPadAxis()
        {
            return GetPadAxis();
        }

        /// <summary>
        /// Decides, per device, whether OnUpdate eases the pad axis; by default it does so only
        /// when there is no joystick.
        /// </summary>
        protected virtual bool RampPad()
        {
            return !HasJoystick();
        }

        /// <summary>
        /// Works on the ramped pad axis. A component under InnerDeadZone is zeroed, and every
        /// component is then multiplied by (min(|v| / k_OneMinuOuterDZ, 1) - InnerDeadZone) /
        /// k_OneMinusInnerDZ, which keeps its sign.
        /// </summary>
        public Vector2 GetAxisWithDeadZone()
        {
            Vector2 axis = m_PadAxis;

            float absX = Mathf.Abs(axis.x);
            if (absX < InnerDeadZone)
            {
                axis.x = 0;
            }

            float absY = Mathf.Abs(axis.y);
            if (absY < InnerDeadZone)
            {
                axis.y = 0;
            }

            axis.x *= (Mathf.Min(absX / k_OneMinuOuterDZ, 1) - InnerDeadZone) / k_OneMinusInnerDZ;
            axis.y *= (Mathf.Min(absY / k_OneMinuOuterDZ, 1) - InnerDeadZone) / k_OneMinusInnerDZ;
            return axis;
        }
    }
}
