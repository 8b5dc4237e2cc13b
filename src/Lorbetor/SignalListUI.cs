/*
 * Lists the selectable signals for one transmitter input and shows, for the current selection of
 * parts, whether each signal is set on all, some or none of them. Validate computes each item's
 * state from the parts' signal lists. A user click makes that signal the only checked one and
 * writes it to every selected part through the transmitter's manager. The list subscribes to each
 * selected part's signal list so that edits made elsewhere refresh the items, and a flag
 * suppresses that refresh while the list's own write is running. transmitter and inputCode must be
 * set before items are validated against a non-null selection.
 */
using System;
using System.Collections.ObjectModel;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public class SignalListUI : ListUI<SignalItem, SignalMetadata>
    {
        public Color selectedColor = Color.gray;

        // High-level widget to which this signal list should push it's selection to
        private ReadOnlyCollection<Part> m_ControllableSelection = null;
        private bool m_IgnoreSignalsChangedEvents = false;

        // Properties

        public ReadOnlyCollection<Part> controllableSelection
        {
            get { return m_ControllableSelection; }
            set
            {
                // The comparison is by reference. Unsubscribing from the old parts before
                // switching stops parts that were removed from calling back into this list.
                if (m_ControllableSelection != value)
                {
                    if (m_ControllableSelection != null)
                    {
                        for (Int32 i = 0, max = m_ControllableSelection.Count; i < max; ++i)
                        {
                            m_ControllableSelection[i].controllable.data.signals.OnValueChanged -= OnSignalsChanged;
                        }
                    }

                    m_ControllableSelection = value;

                    if (m_ControllableSelection != null)
                    {
                        for (Int32 i = 0, max = m_ControllableSelection.Count; i < max; ++i)
                        {
                            m_ControllableSelection[i].controllable.data.signals.OnValueChanged += OnSignalsChanged;
                        }
                    }
                }
            }
        }

        public Transmitter transmitter { get; set; }
        public Int32 inputCode { get; set; }
        public bool recordUndo { get; set; }

        public event Action onSelectionChanged;

        // High-level overrides for item
        protected override void InitItem(SignalItem inItem)
        {
            inItem.SetIsOnWithoutNotify(MultiBool.False);
            // The lambda captures the item so the handler knows which row changed.
            inItem.onValueChanged.AddListener(val => OnToggleChanged(inItem, val));
        }

        protected override void UpdateItem(SignalItem inItem, SignalMetadata inData)
        {
            inItem.nameText.text = inData.title;
            inItem.icon = inData.icon;

            // Only the RGB of selectedColor is used; the background keeps its current alpha.
            Color c = selectedColor;
            c.a = inItem.selectedBackground.color.a;
            inItem.selectedBackground.color = c;

            MultiBool state = Validate(inData.signal);
            // The state is set silently so that filling the list never writes signals back to the
            // parts.
            inItem.SetIsOnWithoutNotify(state);
            inItem.signal = inData.signal;
        }

        protected override void ClearItem(SignalItem inItem)
        { }

        // Validates the given signal against our selection
        // This signal can be on, off or mixed
        private MultiBool Validate(Int32 inSignal)
        {
            Int32 signalID;
            Int32 onCount = 0;
            Int32 offCount = 0;

            if (m_ControllableSelection != null)
            {
                signalID = TransmitterUtil.GetSignalID(transmitter.id, inputCode);

                for (Int32 i = 0, max = m_ControllableSelection.Count; i < max; ++i)
                {
                    // A part counts as on only if it holds an entry for this transmitter input,
                    // matched by hash, that carries this signal value.
                    if (controllableSelection[i].controllable.data.signals.Exists(s => s.GetHashCode() == signalID && s.signal == inSignal))
                    {
                        onCount++;
                    }
                    else
                    {
                        offCount++;
                    }
                }
            }

            // For example, three parts with two matching give onCount 2 and offCount 1, so the
            // result is Mixed. All three matching gives True. None matching, an empty selection or
            // a null selection gives False.
            if (onCount > 0 && offCount > 0)
            {
                return MultiBool.Mixed;
            }

            if (onCount > 0 && offCount == 0)
            {
                return MultiBool.True;
            }

            return MultiBool.False;
        }

        private void OnSignalsChanged(ReadOnlyCollection<SignalData> inValues)
        {
            // This skips refreshes caused by this list's own SetSignals call, and does nothing
            // unless recordUndo is set.
            if (m_IgnoreSignalsChangedEvents || !recordUndo)
            {
                return;
            }
            
            bool didChangeState = false;
            ReadOnlyCollection<SignalItem> signalItems = items;
            for (Int32 i = 0, max = signalItems.Count; i < max; ++i)
            {
                SignalItem item = signalItems[i];
                MultiBool newState = Validate(item.signal);
                // The comparison must run before the silent set, because afterwards isOn already
                // holds newState.
                didChangeState |= (newState != item.isOn);
                item.SetIsOnWithoutNotify(newState);
            }

            if (didChangeState && onSelectionChanged != null)
            {
                onSelectionChanged();
            }
        }

        private void OnToggleChanged(SignalItem inItem, MultiBool inValue)
        {
            // Single selection: every other row is cleared silently, so only the clicked signal
            // stays checked.
            ReadOnlyCollection<SignalItem> signalItems = items;
            for (Int32 i = 0; i < signalItems.Count; ++i)
            {
                if (signalItems[i] != inItem)
                {
                    signalItems[i].SetIsOnWithoutNotify(MultiBool.False);
                }
            }

            // The flag is raised so that the part change events fired by SetSignals do not re-run
            // validation over the items in the middle of the write.
            m_IgnoreSignalsChangedEvents = true;
            transmitter.manager.SetSignals(transmitter.id, inputCode, inItem.signal, inValue, controllableSelection, recordUndo);
            m_IgnoreSignalsChangedEvents = false;

            if (onSelectionChanged != null)
            {
                onSelectionChanged();
            }
        }
    }
}
