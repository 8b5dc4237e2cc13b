/*
 * Holds the ordered list of signals a controllable part responds to in a ListProperty, so
 * listeners hear when it changes. CopyFrom and the copying constructor replace the list with
 * another source's. DataEquals compares lists element by element in order. Serialize moves the
 * list through a plain List, since that is the type the ObjectArray call takes.
 */
using System;
using System.Collections.Generic;
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// Signals a controllable part listens to.
    /// </summary>
    [Serializable]
    public class ControllableData : IControllableData, ISerializedObject, ISerializedVersion
    {
        private ListProperty<SignalData> m_Signals = new ListProperty<SignalData>();

        public ControllableData() { }

        public ControllableData(IControllableData inSource)
        {
            CopyFrom(inSource);
        }

        /// <summary>
        /// Signals controlling the part.
        /// </summary>
        public ListProperty<SignalData> signals { get { return m_Signals; } }

        /// <summary>
        /// Takes the signals of another controllable's data.
        /// </summary>
        public void CopyFrom(IControllableData inSource)
        {
            // Copying from itself is skipped, and a null source leaves the current signals as they
            // are rather than clearing them.
            if (inSource == null || ReferenceEquals(inSource, this))
                return;
            m_Signals.SetRange(inSource.signals);
        }

        public bool DataEquals(IControllableData inOther)
        {
            if (inOther == null || inOther.signals.Count != m_Signals.Count)
                return false;
            for (int i = 0; i < m_Signals.Count; ++i)
            {
                if (!m_Signals[i].Equals(inOther.signals[i]))
                    return false;
            }
            return true;
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            List<SignalData> signals = null;
            if (ioSerializer.IsWriting)
                signals = new List<SignalData>(m_Signals);
            ioSerializer.ObjectArray("signals", ref signals);
            // A missing array reads as empty. SetRange notifies only when the loaded signals
            // differ, so reading [a, b] over [a, b] raises nothing.
            if (ioSerializer.IsReading)
                m_Signals.SetRange(signals ?? new List<SignalData>());
        }

        #endregion // ISerializedObject
    }
}
