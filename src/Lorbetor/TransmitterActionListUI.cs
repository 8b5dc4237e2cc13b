/*
 * Runs the paged list of action slots for one transmitter, keeping one slot selected in step with
 * the transmitter manager's selection and forwarding slot events upward. Populate fills the slots
 * and takes the manager from the transmitter, subscribing to its selection changes while enabled.
 * OnDisable unsubscribes and forgets the manager, so the next Populate captures it again.
 * Selection flows both ways: a select toggle click writes the manager's selection, and a manager
 * change checks the matching slot, with m_IgnoreSelectionEvents blocking the echo of this list's
 * own writes. Options toggles are grouped, and opening one also selects its slot. Edits on each
 * slot's input picker are tracked per control and reported through onEditProperty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TransmitterActionListUI : PagedListUI<TransmitterActionItemSlot, TransmitterActionHandle>
    {
        [SerializeField] private Button m_DeselectButton = null;
        [SerializeField] private EventToggleGroup m_OptionsToggleGroup = null;

        public event Action<TransmitterActionItemSlot> onAddActionClicked;
        public event Action<TransmitterActionItemSlot, bool> onSelectionChanged;
        public event Action<TransmitterActionItemSlot> onInputCodeChanged;
        /// <summary>
        /// Entries are keyed by the control's hash code, one per input picker, so updating a slot
        /// again replaces its entry instead of duplicating it.
        /// </summary>
        private Dictionary<int, IEditHandle> m_EditHandles = new Dictionary<Int32, IEditHandle>();

        private TransmitterManager m_Manager;
        private bool m_IgnoreSelectionEvents;

        // Properties

        public EventToggleGroup optionsToggleGroup
        {
            get { return m_OptionsToggleGroup; }
        }

        public event PropertyEditedDelegate<TransmitterActionItemSlot> onEditProperty;

        public Color actionColor { get; set; }
        public Color newActionColor { get; set; }

        // Lifecycle events

        private void Awake()
        {
            m_DeselectButton.onClick.AddListener(Deselect);
            m_OptionsToggleGroup.onToggleChanged.AddListener(OnOptionsToggleGroupChanged);
        }

        private void OnDestroy()
        {
            m_OptionsToggleGroup.onToggleChanged.RemoveAllListeners();
        }

        private void OnEnable()
        {
            if (m_Manager != null)
            {
                m_Manager.selection.onChanged += OnSelectionChanged;
            }
        }

        private void OnDisable()
        {
            if (m_Manager)
            {
                m_Manager.selection.onChanged -= OnSelectionChanged;
                m_Manager = null;
            }
        }

        // Methods

        public void Populate(Transmitter inTransmitter, IEnumerable<TransmitterActionHandle> inHandles)
        {
            if (m_Manager == null)
            {
                m_Manager = inTransmitter.manager;
                // When the list is disabled, OnEnable subscribes later instead.
                if (isActiveAndEnabled)
                {
                    m_Manager.selection.onChanged += OnSelectionChanged;
                }
            }

            // Manager echoes are suppressed while the slots are rebuilt and the manager's selected
            // action is restored onto its slot. Checking that toggle runs OnSelectToggleChanged as
            // a normal selection.
            m_IgnoreSelectionEvents = true;
            Populate(inHandles);

            TransmitterAction selectedAction = m_Manager.selection.action;
            if (selectedAction != null)
            {
                TransmitterActionItemSlot selectedItem = FindItem(s => s.actionHandle.action == selectedAction);
                if (selectedItem != null)
                {
                    selectedItem.item.selectToggle.isOn = true;
                }
            }

            m_IgnoreSelectionEvents = false;
        }

        protected override void InitItem(TransmitterActionItemSlot inSlot)
        {
            // Both toggles are reset silently so that pooled slots do not fire selection handlers
            // when set up.
            inSlot.item.selectToggle.SetIsOnWithoutNotify(false);
            inSlot.item.optionsToggle.SetIsOnWithoutNotify(false);

            inSlot.onAddButtonClicked += OnItemAddButtonClicked;
            inSlot.onInputCodeChanged += OnItemInputCodeChanged;
            // The lambda captures the slot so that one handler serves every row.
            inSlot.item.selectToggle.onValueChanged.AddListener(val => OnSelectToggleChanged(inSlot, val));

            m_OptionsToggleGroup.AddToggle(inSlot.item.optionsToggle);
        }

        protected override void UpdateItem(TransmitterActionItemSlot inSlot, TransmitterActionHandle inData)
        {
            inSlot.SetActionHandle(inData);
            inSlot.item.selectToggle.SetIsOnWithoutNotify(false);
            // The options toggle is cleared with notification so that the toggle group sees it
            // close.
            inSlot.item.optionsToggle.isOn = false;

            inSlot.item.actionColor = actionColor;
            inSlot.item.newActionColor = newActionColor;
            inSlot.item.RefreshColors();

            AddEditHandle(inSlot, inSlot.inputPicker);
        }

        protected override void ClearItem(TransmitterActionItemSlot inSlot)
        {
            RemoveEditHandle(inSlot.inputPicker);
            inSlot.SetActionHandle(TransmitterActionHandle.Null);
            inSlot.item.selectToggle.SetIsOnWithoutNotify(false);
            inSlot.item.optionsToggle.isOn = false;
        }

        private void AddEditHandle<T>(TransmitterActionItemSlot inSlot, PropertyControl<T> inControl)
        {
            // Removing any existing entry first keeps Dictionary.Add from throwing when the same
            // control is registered again.
            RemoveEditHandle(inControl);

            m_EditHandles.Add(inControl.GetHashCode(), new EditHandle<T>(inControl, delegate (PropertyControl<T> control, IReadOnlyList<T> oldValues)
            {
                // Edits on a slot without an action are not reported. Only the first property and
                // its first old value are forwarded.
                if (inSlot.actionHandle.action != null)
                {
                    T oldValue = oldValues[0];
                    Property<T> prop = control.properties.all[0];

                    if (onEditProperty != null)
                    {
                        onEditProperty(inSlot, prop, oldValue, inSlot.actionHandle.inputCodeMetadata);
                    }
                }
            }));
        }

        private void RemoveEditHandle<T>(PropertyControl<T> inControl)
        {
            int hash = inControl.GetHashCode();
            IEditHandle handle;
            if (m_EditHandles.TryGetValue(hash, out handle))
            {
                handle.Deregister();
                m_EditHandles.Remove(hash);
            }
        }

        private void OnSelectToggleChanged(TransmitterActionItemSlot inSlot, Boolean inChanged)
        {
            ReadOnlyCollection<TransmitterActionItemSlot> items = this.items;
            for (Int32 i = 0; i < items.Count; ++i)
            {
                TransmitterActionItemSlot item = items[i];

                // Radio behaviour: only inSlot ends up checked. Because this also re-checks inSlot
                // when inChanged is false, a click cannot uncheck a slot; Deselect does that.
                Boolean isSelected = item == inSlot;
                item.item.selectToggle.SetIsOnWithoutNotify(isSelected);
                // Options panels close on every slot except one that was just selected.
                if (!inChanged || !isSelected)
                {
                    if (item.item.optionsToggle.isOn)
                    {
                        item.item.optionsToggle.isOn = false;
                    }
                }
            }

            if (inChanged)
            {
                TransmitterActionHandle handle = inSlot.actionHandle;
                Transmitter transmitter = handle.transmitter;
                m_IgnoreSelectionEvents = true;
                // A slot still being added selects the transmitter with no action. The flag stops
                // OnSelectionChanged from reacting to this write.
                transmitter.manager.selection.Set(transmitter, handle.state == TransmitterActionHandle.State.Added ? handle.action : null);
                m_IgnoreSelectionEvents = false;
                // The list turns to the page that holds the slot's parent so that the selection is
                // visible.
                pagesControl.pageIndex = pagesControl.GetPageIndex(inSlot.transform.parent);

                if (onSelectionChanged != null)
                {
                    onSelectionChanged(inSlot, inSlot.item.optionsToggle.isOn);
                }
            }
        }

        private void OnOptionsToggleGroupChanged(Toggle inToggle)
        {
            // A non-null toggle means an options toggle opened. An already selected slot reports
            // this at once; otherwise selecting the slot reports it through OnSelectToggleChanged,
            // with the options state on.
            if (inToggle != null)
            {
                TransmitterActionItemSlot foundItem = FindItem(s => s.item.optionsToggle == inToggle);
                if (foundItem != null)
                {
                    if (foundItem.item.selectToggle.isOn)
                    {
                        if (onSelectionChanged != null)
                        {
                            onSelectionChanged(foundItem, true);
                        }
                    }
                    else
                    {
                        foundItem.item.selectToggle.isOn = true;
                    }
                }
            }
            else
            {
                // A null toggle means every options toggle in the group closed. The selected slot
                // is then reported with its current options state.
                TransmitterActionItemSlot foundItem = FindItem(s => s.item.selectToggle.isOn);
                if (foundItem != null && onSelectionChanged != null)
                {
                    onSelectionChanged(foundItem, foundItem.item.optionsToggle.isOn);
                }
            }
        }

        public void Deselect()
        {
            TransmitterAction selectedAction = null;
            ReadOnlyCollection<TransmitterActionItemSlot> items = this.items;
            for (Int32 i = 0; i < items.Count; ++i)
            {
                TransmitterActionItemSlot item = items[i];
                // Only the first checked slot is cleared, which is enough while single selection
                // holds.
                if (item.item.selectToggle.isOn)
                {
                    item.item.selectToggle.SetIsOnWithoutNotify(false);
                    item.item.optionsToggle.isOn = false;
                    selectedAction = item.actionHandle.action;
                    break;
                }
            }

            // The manager is updated and listeners are told only when the cleared slot had an
            // action. The manager keeps its current transmitter.
            if (selectedAction != null)
            {
                m_IgnoreSelectionEvents = true;
                m_Manager.selection.Set(m_Manager.selection.transmitter, null);
                m_IgnoreSelectionEvents = false;
                if (onSelectionChanged != null)
                {
                    onSelectionChanged(null, false);
                }
            }
        }

        private void OnItemAddButtonClicked(TransmitterActionItemSlot inSlot)
        {
            if (onAddActionClicked != null)
            {
                onAddActionClicked(inSlot);
            }
        }

        private void OnItemInputCodeChanged(TransmitterActionItemSlot inSlot)
        {
            if (onInputCodeChanged != null)
            {
                onInputCodeChanged(inSlot);
            }
        }

        private void OnSelectionChanged(TransmitterSelection inSelection)
        {
            if (m_IgnoreSelectionEvents)
            {
                return;
            }

            TransmitterAction selectedAction = inSelection.action;
            ReadOnlyCollection<TransmitterActionItemSlot> items = this.items;
            TransmitterActionItemSlot slotToSelect = null;
            TransmitterActionItemSlot previousSelectedSlot = null;
            for (Int32 i = 0; i < items.Count; ++i)
            {
                TransmitterActionItemSlot slot = items[i];
                if (slot.item.selectToggle.isOn)
                {
                    previousSelectedSlot = slot;
                }
                // A slot matches when it holds the selected action or, when no action is selected,
                // when it is the slot still being added. If several slots match, the last one
                // wins.
                if (!(selectedAction != null && slot.actionHandle.action == selectedAction
                    || selectedAction == null && slot.actionHandle.state == TransmitterActionHandle.State.Adding))
                    continue;

                slotToSelect = slot;
            }

            if (previousSelectedSlot != slotToSelect)
            {
                if (previousSelectedSlot != null)
                {
                    // Moving to another slot clears the old one silently, because checking the new
                    // one below runs OnSelectToggleChanged, which syncs all rows. With no target,
                    // the old slot is unchecked with notification.
                    if (slotToSelect != null)
                    {
                        previousSelectedSlot.item.selectToggle.SetIsOnWithoutNotify(false);
                    }
                    else
                    {
                        previousSelectedSlot.item.selectToggle.isOn = false;
                    }
                }
                if (slotToSelect != null)
                {
                    // Checking with notification runs OnSelectToggleChanged, which writes the
                    // selection back to the manager under the ignore flag.
                    slotToSelect.item.selectToggle.isOn = true;
                }
            }
        }
    }
}
