/*
 * Turns four input signals into an on/off state plus a 0–1 axis for a switch, updated by one
 * Detect call per fixed step. While the hold signal is active it drives the axis directly and
 * forces the state on. Otherwise the rising edge of the on, toggle or off signal, or the release
 * of hold, changes the state, and the axis ramps toward 1 or 0. Inputs from the previous call are
 * kept so that only edges count, and Reset seeds the state and clears that memory.
 */
using UnityEngine;
namespace Lorbetor
{
    /// <summary>
    /// State tracking for a four-way signal switch.
    /// </summary>
    public class FourWaySignalDetector
    {
        private int m_ToggleSignal;
        private int m_OnSignal;
        private int m_OffSignal;
        private int m_HoldSignal;

        private float m_OnRamp;
        private float m_OffRamp;

        private bool m_UseDeadZone;

        private bool m_IsOn;
        private bool m_ToggleInput;
        private bool m_OnInput;
        private bool m_OffInput;
        private bool m_HoldInput;
        private float m_Axis;

        public FourWaySignalDetector(int inToggleSignal, int inOnSignal, int inOffSignal, int inHoldSignal, float inOnRamp, float inOffRamp, bool inUseDeadZone = true)
        {
            m_ToggleSignal = inToggleSignal;
            m_OnSignal = inOnSignal;
            m_OffSignal = inOffSignal;
            m_HoldSignal = inHoldSignal;
            m_OnRamp = inOnRamp;
            m_OffRamp = inOffRamp;
            m_UseDeadZone = inUseDeadZone;
        }

        /// <summary>
        /// Clearing the stored inputs means a signal already held when Reset runs counts as a fresh
        /// press on the next Detect.
        /// </summary>
        public void Reset(bool inOn)
        {
            m_IsOn = inOn;
            m_OnInput = false;
            m_OffInput = false;
            m_ToggleInput = false;
            m_HoldInput = false;
            m_Axis = m_IsOn ? 1 : 0;
        }

        public bool Detect(SignalListener inListener, out float outAxis)
        {
            bool holdInput = inListener.GetSignalAxis(m_HoldSignal, m_UseDeadZone, out var holdAxis);
            bool toggleInput = inListener.GetSignalAxis(m_ToggleSignal, false, out _);
            bool onInput = inListener.GetSignalAxis(m_OnSignal, false, out _);
            bool offInput = inListener.GetSignalAxis(m_OffSignal, false, out _);

            if (holdInput)
            {
                m_Axis = holdAxis;
                m_IsOn = true;
            }
            else
            {
                // Only one edge is acted on per call, in the order on, toggle, off, then hold
                // release; for example, on and off pressed together leaves the switch on.
                if (!m_OnInput && onInput)
                {
                    m_IsOn = true;
                }
                else if (!m_ToggleInput && toggleInput)
                {
                    m_IsOn = !m_IsOn;
                }
                else if (!m_OffInput && offInput)
                {
                    m_IsOn = false;
                }
                else if (!holdInput && m_HoldInput)
                {
                    m_IsOn = false;
                }

                float rampTo = 0;
                float rampToValue = 0;
                if (m_IsOn)
                {
                    rampTo = m_OnRamp;
                    rampToValue = 1;
                }
                else
                {
                    rampTo = m_OffRamp;
                    rampToValue = 0;
                }

                // A ramp of zero jumps straight to the target; otherwise the ramp is the seconds
                // for a full 0–1 sweep. For example, ramp 0.5 with fixedDeltaTime 0.02 moves 0.04
                // per call and reaches 1 after 25 calls.
                m_Axis = rampTo == 0 ? rampToValue : Mathf.MoveTowards(m_Axis, rampToValue, Time.fixedDeltaTime / rampTo);
            }
            
            // Stored after the state change so the next call can detect edges against them.
            m_ToggleInput = toggleInput;
            m_OnInput = onInput;
            m_OffInput = offInput;
            m_HoldInput = holdInput;

            outAxis = m_Axis;

            return m_IsOn;
        }
    }
}
