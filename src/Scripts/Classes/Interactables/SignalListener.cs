/*
 * For one signal id, merges the inputs of every transmitter bound to it in the controllable data
 * with the value a script sets in a SignalEmulator. StartListening must be called before
 * GetSignalAxis returns anything; until then, and after StopListening, every signal reads as
 * inactive with axis 0. GetTransmitterAxis walks the data's signal bindings, finds each binding's
 * transmitter with FindTransmitter and keeps the strongest input. GetSignalAxis then weighs that
 * against the emulated value by the emulator's priority.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Reads the signals bound to a controllable from the transmitters
    /// and from a script's signal emulator.
    /// </summary>
    public class SignalListener
    {
        private ControllableData m_Data;
        private IReadOnlyList<Transmitter> m_Transmitters;
        private SignalEmulator m_Emulator;

        /// <summary>
        /// If signals are being listened to.
        /// </summary>
        public bool isListening
        {
            // Listening depends only on the data. The transmitters and the emulator may be null,
            // which just drops that source.
            get { return m_Data != null; }
        }

        /// <summary>
        /// Starts listening to the given controllable's signals.
        /// </summary>
        public void StartListening(ControllableData inData, IReadOnlyList<Transmitter> inTransmitters, SignalEmulator inEmulator)
        {
            m_Data = inData;
            m_Transmitters = inTransmitters;
            m_Emulator = inEmulator;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void StopListening()
        {
            m_Data = null;
            m_Transmitters = null;
            m_Emulator = null;
        }

        /// <summary>
        /// Returns if the given signal is active, with its strongest axis value.
        /// </summary>
        public bool GetSignalAxis(int inSignal, bool inUseDeadZone, out float outAxis)
        {
            outAxis = 0;
            if (m_Data == null)
                return false;

            float transmitterAxis = GetTransmitterAxis(inSignal, inUseDeadZone);
            // An axis of exactly 0 counts as no signal, from either source.
            bool hasTransmitter = transmitterAxis != 0;

            float emulatedAxis = 0;
            bool hasEmulated = m_Emulator != null && m_Emulator.TryGetSignal(inSignal, out emulatedAxis) && emulatedAxis != 0;

            if (hasEmulated && hasTransmitter)
            {
                switch (m_Emulator.priority)
                {
                    case SignalEmulator.PriorityState.Script:
                        outAxis = emulatedAxis;
                        break;
                    case SignalEmulator.PriorityState.Transmitter:
                        outAxis = transmitterAxis;
                        break;
                    default:
                        // Under Shared the larger magnitude wins and a tie goes to the
                        // transmitter: emulated -0.6 against transmitter 0.4 gives -0.6, and 0.5
                        // against -0.5 gives -0.5.
                        outAxis = Mathf.Abs(emulatedAxis) > Mathf.Abs(transmitterAxis) ? emulatedAxis : transmitterAxis;
                        break;
                }
            }
            else if (hasEmulated)
            {
                outAxis = emulatedAxis;
            }
            else
            {
                outAxis = transmitterAxis;
            }

            return outAxis != 0;
        }

        private float GetTransmitterAxis(int inSignal, bool inUseDeadZone)
        {
            if (m_Transmitters == null)
                return 0;

            float axis = 0;
            var signals = m_Data.signals;
            // Several bindings may map inputs to the same signal. The value with the largest
            // magnitude is kept with its sign, and ties keep the first one found: bindings giving
            // 0.5 and -0.7 return -0.7.
            for (int i = 0, count = signals.Count; i < count; i++)
            {
                SignalData signalData = signals[i];
                if (signalData.signal != inSignal)
                    continue;

                Transmitter transmitter = FindTransmitter(signalData.transmitterID);
                // Bindings to a transmitter that is missing from the list or not active are
                // skipped.
                if (transmitter == null || !transmitter.isActive)
                    continue;

                float value = inUseDeadZone
                    ? transmitter.GetInputAxisWithDeadZone(signalData.inputCode)
                    : transmitter.GetInputAxis(signalData.inputCode);
                if (Mathf.Abs(value) > Mathf.Abs(axis))
                    axis = value;
            }

            return axis;
        }

        private Transmitter FindTransmitter(TransmitterID inID)
        {
            // Linear search; if two transmitters share an id, the first in the list is used.
            for (int i = 0, count = m_Transmitters.Count; i < count; i++)
            {
                Transmitter transmitter = m_Transmitters[i];
                if (transmitter.id == inID)
                    return transmitter;
            }

            return null;
        }
    }
}
