/*
 * Shows the manager's transmitters as a single-selection toggle list, kept in step with the
 * manager's selection in both directions. Enable and Disable attach and detach the handlers, and
 * Enable must come first since it fetches the manager. Reloads requested while the object is
 * inactive are deferred through m_Dirty and run in OnEnable. Two flags stop a toggle change and
 * the selection change it causes from feeding back into each other.
 */
using System.Collections.Generic;
using BeauUtil;
using UnityEngine;
using BeauCast;
using UnityEngine.UI;
using System.Collections.ObjectModel;
using RuleScript;
using BeauPools;

namespace Lorbetor
{
    public class TransmitterListUI : SelectionListSource<TransmitterItem, Transmitter>
    {
        private Messenger m_Messenger;
        private bool m_Dirty;

        private TransmitterManager m_Manager;

        private bool m_IgnoreToggleEvents;
        private bool m_IgnoreSelectionEvents;

        public void Enable()
        {
            // Only the first Enable looks up the manager and the messenger.
            if (!m_Messenger)
            {
                m_Manager = Singleton<RobotManager>.I.transmitterManager;
                m_Messenger = Messenger.Require(this);
            }

            m_Messenger.Register<ReadOnlyCollection<Transmitter>>(TransmitterManager.Message.TransmittersChanged, OnTransmittersChanged);
            m_Manager.selection.onChanged += OnSelectionChanged;
            Reload();
        }

        public void Disable()
        {
            // Deregistration is skipped when Messenger.Root evaluates false.
            if (Messenger.Root)
            {
                m_Messenger.Deregister<ReadOnlyCollection<Transmitter>>(TransmitterManager.Message.TransmittersChanged, OnTransmittersChanged);
            }
            m_Manager.selection.onChanged -= OnSelectionChanged;
        }

        private void OnEnable()
        {
            if (m_Dirty)
            {
                Reload();
            }
        }

        protected override Toggle InitItem(int inIndex, TransmitterItem inItem, Transmitter inTransmitter)
        {
            // Set without notify, so binding an item does not fire the toggle's change listeners.
            inItem.toggle.SetIsOnWithoutNotify(inTransmitter == inTransmitter.manager.selection.transmitter);
            inItem.transmitter = inTransmitter;
            return inItem.toggle;
        }

        protected override Toggle ClearItem(TransmitterItem inItem)
        {
            inItem.transmitter = null;
            return inItem.toggle;
        }

        private void OnTransmittersChanged(ReadOnlyCollection<Transmitter> inTransmitters)
        {
            Reload();
        }

        private void Reload()
        {
            if (!isActiveAndEnabled)
            {
                m_Dirty = true;
                return;
            }

            m_Dirty = false;

            // Both flags are raised so that Populate and SetSelectedIndex neither write back to
            // the manager nor react to its selection event.
            m_IgnoreSelectionEvents = true;
            m_IgnoreToggleEvents = true;

            Populate(m_Manager.transmitters);
            SetSelectedIndex(m_Manager.selection.transmitterIndex);
            m_IgnoreToggleEvents = false;
            m_IgnoreSelectionEvents = false;
        }

        protected override void OnToggleSelectionChanged(IReadOnlyList<Transmitter> inSelectedData)
        {
            if (!m_IgnoreToggleEvents)
            {
                m_IgnoreSelectionEvents = true;
                // The first selected transmitter, or null when none is selected, becomes the
                // manager's selection. The flag keeps OnSelectionChanged from applying it back to
                // the list.
                m_Manager.selection.Set(inSelectedData.Count > 0 ? inSelectedData[0] : null, null);
                m_IgnoreSelectionEvents = false;
            }
        }

        private void OnSelectionChanged(TransmitterSelection inSelection)
        {
            if (!m_IgnoreSelectionEvents)
            {
                m_IgnoreToggleEvents = true;
                SetSelectedIndex(inSelection.transmitterIndex);
                m_IgnoreToggleEvents = false;
            }
        }
    }
}
