/*
 * Tracks which transmitter, and which of its actions, is selected for editing, and raises
 * onChanged when either changes. It stores only the transmitter ID and an action index, and
 * resolves the transmitter through TransmitterManager on every read. A removed transmitter
 * therefore makes the getters report null or -1 rather than a stale object. Out-of-range action
 * indices are reset to -1 lazily by the getters, without raising onChanged.
 */
using UnityEngine;
using System;
using UnityEngine.Serialization;

namespace Lorbetor {
    /// <summary>
    /// Currently selected transmitter.
    /// </summary>
    public class TransmitterSelection
    {
        #region Events

        private TransmitterManager m_Manager;

        /// <summary>
        /// Kept as an ID rather than a reference, so a deleted transmitter stops resolving.
        /// </summary>
        private TransmitterID m_TransmitterId;

        /// <summary>
        /// -1 means no action is selected.
        /// </summary>
        private int m_ActionIndex = -1;
        
        public TransmitterSelection(TransmitterManager inManager)
        {
            m_Manager = inManager;
        }
        
        public delegate void SelectionDelegate(TransmitterSelection inSelection);
        public event SelectionDelegate onChanged;

        #endregion // Events

        /// <summary>
        /// Transmitter being edited.
        /// </summary>
        public Transmitter transmitter {
            get { return m_Manager.GetTransmitter(m_TransmitterId); }
        }

        /// <summary>
        /// Transmitter index.
        /// </summary>
        public int transmitterIndex {
            get {
                var transmitter = m_Manager.GetTransmitter(m_TransmitterId);
                if (transmitter == null)
                    return -1;

                // Position in the manager's list, looked up fresh on each read.
                return m_Manager.transmitters.IndexOf(transmitter);
            }
        }

        /// <summary>
        /// Transmitter action.
        /// </summary>
        public TransmitterAction action {
            get
            {
                var transmitter = m_Manager.GetTransmitter(m_TransmitterId);
                if (transmitter != null && m_ActionIndex >= 0 && m_ActionIndex < transmitter.actions.Count)
                    return transmitter.actions[m_ActionIndex];
                // Clears an index that no longer fits, for example index 3 after the transmitter
                // shrinks to two actions; no event fires for this reset.
                m_ActionIndex = -1;
                return null;
            }
        }

        /// <summary>
        /// Action index.
        /// </summary>
        public int actionIndex {
            get
            {
                var transmitter = m_Manager.GetTransmitter(m_TransmitterId);
                // A negative index is left as -1; only a missing transmitter or an index past the
                // end resets it.
                if (transmitter == null || m_ActionIndex >= transmitter.actions.Count) {
                    m_ActionIndex = -1;
                }
                return m_ActionIndex;
            }
        }

        /// <summary>
        /// Sets the transmitter selection.
        /// </summary>
        public void Set(Transmitter inTransmitter, TransmitterAction inAction = null)
        {
            bool bChanged = false;

            // A null transmitter selects TransmitterID.Null, which clears the selection.
            var id = inTransmitter != null ? inTransmitter.id : TransmitterID.Null;
            if (id != m_TransmitterId)
            {
                m_TransmitterId = id;
                bChanged = true;
            }

            
            int actionIndex = -1;
            if (inTransmitter != null && inAction != null)
                actionIndex = inTransmitter.actions.IndexOf(inAction);

            if (actionIndex != m_ActionIndex)
            {
                m_ActionIndex = actionIndex;
                bChanged = true;
            }

            // Fires once even when both the transmitter and the action changed, and not at all
            // when Set repeats the current selection.
            if (bChanged && onChanged != null)
                onChanged(this);
        }
    }
}
