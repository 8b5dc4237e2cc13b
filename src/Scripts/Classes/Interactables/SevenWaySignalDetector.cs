/*
 * Turns seven signals read from a SignalListener into a direction and a signed axis. Detect must
 * be called once per frame. It compares each signal with the value stored on the previous call to
 * find rising edges, and those edges change a latched state through Latch. The two hold signals
 * override that state only while they are held. Latch applies the sequence time to every latched
 * change, and a toggle held past the hold time goes back to the earlier state when let go. Reset
 * clears the stored edges and sets the latched state directly.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// State tracking for a seven-way signal switch:
    /// forward and reverse each have a toggle, an on and a hold signal; one signal turns it off.
    /// </summary>
    public class SevenWaySignalDetector
    {
        /// <summary>
        /// Direction the switch is in.
        /// </summary>
        public enum State
        {
            Off = 0,
            Forward = 1,
            Reverse = 2,

            /// <summary>
            /// The aliases share the values 0, 1 and 2, so they work anywhere Off, Forward and
            /// Reverse do, including the switch in Detect.
            /// </summary>
            None = Off,
            Primary = Forward,
            Secondary = Reverse
        }

        private readonly int m_ForwardToggleSignal;
        private readonly int m_ForwardOnSignal;
        private readonly int m_ForwardHoldSignal;
        private readonly int m_ReverseToggleSignal;
        private readonly int m_ReverseOnSignal;
        private readonly int m_ReverseHoldSignal;
        private readonly int m_OffSignal;

        private readonly float m_HoldTime;
        private readonly float m_SequenceTime;
        private readonly bool m_AllowMaxHeld;

        // latched state, set by toggle, on and off signals
        private State m_Latched;
        /// <summary>
        /// Starting at negative infinity makes the first Latch succeed whatever the sequence time,
        /// since now minus it is infinite.
        /// </summary>
        private float m_LastLatchTime = float.NegativeInfinity;

        /// <summary>
        /// Each signal's value from the previous Detect call; a change is latched only when one of
        /// these was false and the signal is now true.
        /// </summary>
        private bool m_ForwardToggleInput;
        private bool m_ReverseToggleInput;
        private bool m_ForwardOnInput;
        private bool m_ReverseOnInput;
        private bool m_OffInput;

        /// <summary>
        /// Time of the last accepted toggle press and the latched state before it, used to revert a
        /// toggle held past the hold time.
        /// </summary>
        private float m_ToggleDownTime;
        private State m_StateBeforeToggle;

        /// <param name="holdTime">A toggle held longer than this acts as a hold: letting go returns to the state before it.</param>
        /// <param name="sequenceTime">Latched changes closer together than this are ignored.</param>
        /// <param name="allowMaxHeld">When both holds are held, the stronger one wins; otherwise they cancel out.</param>
        public SevenWaySignalDetector(int inForwardToggleSignal, int inForwardOnSignal, int inForwardHoldSignal,
            int inReverseToggleSignal, int inReverseOnSignal, int inReverseHoldSignal,
            int inOffSignal, float holdTime = 0, float sequenceTime = 0, bool allowMaxHeld = false)
        {
            m_ForwardToggleSignal = inForwardToggleSignal;
            m_ForwardOnSignal = inForwardOnSignal;
            m_ForwardHoldSignal = inForwardHoldSignal;
            m_ReverseToggleSignal = inReverseToggleSignal;
            m_ReverseOnSignal = inReverseOnSignal;
            m_ReverseHoldSignal = inReverseHoldSignal;
            m_OffSignal = inOffSignal;
            m_HoldTime = holdTime;
            m_SequenceTime = sequenceTime;
            m_AllowMaxHeld = allowMaxHeld;
        }

        /// <summary>
        /// Resets the switch to the given state.
        /// </summary>
        public void Reset(State inState)
        {
            m_Latched = inState;
            // Clearing the stored inputs means a signal still held at the next Detect counts as a
            // fresh rising edge and latches again.
            m_LastLatchTime = float.NegativeInfinity;
            m_ForwardToggleInput = false;
            m_ReverseToggleInput = false;
            m_ForwardOnInput = false;
            m_ReverseOnInput = false;
            m_OffInput = false;
            m_StateBeforeToggle = inState;
        }

        /// <summary>
        /// Reads the signals and returns the switch state, with a signed axis:
        /// positive forward, negative reverse, zero when off.
        /// </summary>
        public State Detect(SignalListener inListener, out float outAxis)
        {
            float now = Time.time;

            // Only the hold signals use the dead zone and keep their axis; the others are read as
            // on or off.
            bool forwardHold = inListener.GetSignalAxis(m_ForwardHoldSignal, true, out float forwardHoldAxis);
            bool reverseHold = inListener.GetSignalAxis(m_ReverseHoldSignal, true, out float reverseHoldAxis);
            bool forwardToggle = inListener.GetSignalAxis(m_ForwardToggleSignal, false, out _);
            bool reverseToggle = inListener.GetSignalAxis(m_ReverseToggleSignal, false, out _);
            bool forwardOn = inListener.GetSignalAxis(m_ForwardOnSignal, false, out _);
            bool reverseOn = inListener.GetSignalAxis(m_ReverseOnSignal, false, out _);
            bool off = inListener.GetSignalAxis(m_OffSignal, false, out _);

            // latched changes, on the rising edge of a signal
            if (!m_OffInput && off)
            {
                // The else-if chain lets at most one latched change through per call, in the order
                // off, forward on, reverse on, forward toggle, reverse toggle, so Off beats any
                // other edge in the same frame.
                Latch(State.Off, now);
            }
            else if (!m_ForwardOnInput && forwardOn)
            {
                Latch(State.Forward, now);
            }
            else if (!m_ReverseOnInput && reverseOn)
            {
                Latch(State.Reverse, now);
            }
            else if (!m_ForwardToggleInput && forwardToggle)
            {
                // A forward toggle goes from Forward to Off and from anything else to Forward; the
                // earlier state and the press time are kept only if Latch accepted the change.
                State before = m_Latched;
                if (Latch(m_Latched == State.Forward ? State.Off : State.Forward, now))
                {
                    m_StateBeforeToggle = before;
                    m_ToggleDownTime = now;
                }
            }
            else if (!m_ReverseToggleInput && reverseToggle)
            {
                // Mirrors the forward toggle: Reverse goes to Off, anything else goes to Reverse.
                State before = m_Latched;
                if (Latch(m_Latched == State.Reverse ? State.Off : State.Reverse, now))
                {
                    m_StateBeforeToggle = before;
                    m_ToggleDownTime = now;
                }
            }

            // a toggle held long enough acts as a hold
            if (m_HoldTime > 0)
            {
                // On a toggle's falling edge, a press that lasted at least the hold time restores
                // the state before it. With hold time 0.5, a forward toggle pressed at 2.0 from
                // Off latches Forward; released at 2.7 it returns to Off, and released at 2.3 it
                // stays Forward. The press time is that of the last accepted toggle, whichever one
                // it was.
                if ((m_ForwardToggleInput && !forwardToggle) || (m_ReverseToggleInput && !reverseToggle))
                {
                    if (now - m_ToggleDownTime >= m_HoldTime)
                        m_Latched = m_StateBeforeToggle;
                }
            }

            // Stored after the edge checks, even for edges Latch rejected, so a signal held
            // through the sequence time is not tried again.
            m_ForwardToggleInput = forwardToggle;
            m_ReverseToggleInput = reverseToggle;
            m_ForwardOnInput = forwardOn;
            m_ReverseOnInput = reverseOn;
            m_OffInput = off;

            // holds override the latched state while held
            float forwardMag = forwardHold ? Mathf.Abs(forwardHoldAxis) : 0;
            // Magnitudes are taken with Abs, so a hold signal with a negative value still drives
            // its own direction; the sign comes from which hold it is.
            float reverseMag = reverseHold ? Mathf.Abs(reverseHoldAxis) : 0;
            if (forwardHold && reverseHold)
            {
                // Both holds at once give Off with axis 0 unless allowMaxHeld is set and the
                // magnitudes differ. With it set, forward 0.8 against reverse 0.3 gives Forward
                // with axis 0.8, and 0.5 against 0.5 gives Off.
                if (!m_AllowMaxHeld || forwardMag == reverseMag)
                {
                    outAxis = 0;
                    return State.Off;
                }

                if (forwardMag > reverseMag)
                    reverseHold = false;
                else
                    forwardHold = false;
            }

            if (forwardHold)
            {
                outAxis = forwardMag;
                return State.Forward;
            }

            if (reverseHold)
            {
                outAxis = -reverseMag;
                return State.Reverse;
            }

            // With no hold active, the latched state gives a full axis of 1 or -1, or 0 when off.
            switch (m_Latched)
            {
                case State.Forward:
                    outAxis = 1;
                    break;
                case State.Reverse:
                    outAxis = -1;
                    break;
                default:
                    outAxis = 0;
                    break;
            }

            return m_Latched;
        }

        private bool Latch(State inState, float inNow)
        {
            // A change within the sequence time of the last accepted one is rejected and leaves
            // the state as it was. With sequence time 0.2 and a latch at 1.0, an edge at 1.1 is
            // refused and one at 1.2 is accepted. With the default of 0, every change is accepted.
            if (inNow - m_LastLatchTime < m_SequenceTime)
                return false;

            m_Latched = inState;
            m_LastLatchTime = inNow;
            return true;
        }
    }
}
