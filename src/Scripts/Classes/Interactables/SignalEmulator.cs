/*
 * Holds the signals a robot script sets, as signal ids mapped to axis values, for SignalListener
 * to merge with the transmitters' inputs. The script thread writes through SetSignal, RemoveSignal
 * and priority, and the main thread reads through TryGetSignal. For that reason the map is a
 * ConcurrentDictionary and the priority is volatile.
 */
using System.Collections.Concurrent;

namespace Lorbetor
{
    /// <summary>
    /// Signals set by a robot script, read alongside the transmitters' signals.
    /// Written from the script's thread, read on the main thread.
    /// </summary>
    public class SignalEmulator
    {
        /// <summary>
        /// Which source wins when a script and a transmitter both send a signal.
        /// </summary>
        public enum PriorityState
        {
            Shared = 0,
            Script = 1,
            Transmitter = 2
        }

        /// <summary>
        /// Setting a signal again overwrites its value. A value of 0 is stored, but SignalListener
        /// treats it as not sent.
        /// </summary>
        private readonly ConcurrentDictionary<int, float> m_Signals = new ConcurrentDictionary<int, float>();
        private volatile PriorityState m_Priority = PriorityState.Shared;

        public PriorityState priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        /// <summary>
        /// Sends the given signal with the given axis value until it is removed.
        /// </summary>
        public void SetSignal(int inSignal, float inAxis)
        {
            m_Signals[inSignal] = inAxis;
        }

        /// <summary>
        /// Stops sending the given signal.
        /// </summary>
        public void RemoveSignal(int inSignal)
        {
            // Removing a signal that was never set does nothing.
            m_Signals.TryRemove(inSignal, out float _);
        }

        /// <summary>
        /// Returns the value of the given signal, if sent.
        /// </summary>
        public bool TryGetSignal(int inSignal, out float outAxis)
        {
            return m_Signals.TryGetValue(inSignal, out outAxis);
        }

        /// <summary>
        /// Stops sending every signal and resets the priority.
        /// </summary>
        public void Clear()
        {
            m_Signals.Clear();
            m_Priority = PriorityState.Shared;
        }
    }
}
