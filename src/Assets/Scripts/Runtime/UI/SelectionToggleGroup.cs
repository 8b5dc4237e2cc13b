/*
 * Keeps a set of Unity toggles behaving as one list that allows a single selection or several, and
 * reports the selected positions through an event. Start and AddToggle wrap each toggle in a
 * handle whose listener sends value changes to OnToggleValueChanged, and the order of the handles
 * sets the indexes that get reported. m_SelectedToggles holds the selection, and m_LastSelected is
 * the anchor for shift ranges. m_IgnoreToggleEvents mutes the listeners while the group writes
 * isOn itself, so those writes don't re-enter it. Every path that changes the selection ends in
 * NotifyChange, which rebuilds the index list from each toggle's isOn and invokes the event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    /// <summary>
    /// Component managing a group of selectable toggles that lets the user select zero or more, depending on configuration.
    /// Additionally implements shift-select behavior, which allows the user to shift-click a toggle to toggle it and 
    /// all other toggles between it and the next toggle that was clicked.
    /// </summary>
    public class SelectionToggleGroup : MonoBehaviour {
        #region Types 

        [Serializable]
        public sealed class ToggleGroupEvent : UnityEngine.Events.UnityEvent<IReadOnlyList<int>> { }

        /// <summary>
        /// Keeps the exact delegate added to the toggle, so RemoveToggle can pass the same instance
        /// to RemoveListener. A newly built lambda would not match it.
        /// </summary>
        private struct ToggleHandle {
            public Toggle toggle;
            public IShiftSelect shiftSelect;
            public UnityEngine.Events.UnityAction<bool> action;
        }

        #endregion // Types

        #region Inspector

        /// <summary>
        /// Only Start and AddToggle read this. OnToggleValueChanged chooses single, additive or
        /// range behaviour from the modifier state instead.
        /// </summary>
        [SerializeField] private bool m_AllowMultipleSelections = false;

        /// <summary>
        /// List of toggles that should be managed by this group.
        /// If a toggle is on when Awake is called, it will be added to the current selected set.
        /// </summary>
        [SerializeField] private Toggle[] m_Toggles = null;

        /// <summary>
        /// If defined, this button will deselect everything.
        /// </summary>
        [SerializeField] private Button m_DeselectButton = null;

        [SerializeField] private ToggleGroupEvent m_OnSelectionChanged = new ToggleGroupEvent();

        #endregion // Inspector

        /// <summary>
        /// Order follows when each toggle joined the set, which need not match handle order.
        /// selectedIndexes is the ordered view.
        /// </summary>
        [NonSerialized] private List<Toggle> m_SelectedToggles = new List<Toggle>();
        /// <summary>
        /// UpdateSelectedIndexes rebuilds this from scratch on every notification, so it is always
        /// in ascending handle order.
        /// </summary>
        [NonSerialized] private List<int> m_SelectedIndexes = new List<int>();
        private List<ToggleHandle> m_Handles = new List<ToggleHandle>();
        /// <summary>
        /// Created lazily the first time the property is read, then reused. It wraps the live list,
        /// so callers see later changes without a new allocation.
        /// </summary>
        private ReadOnlyCollection<Toggle> m_SelectedTogglesRO;
        private ReadOnlyCollection<int> m_SelectedIndexesRO;
        /// <summary>
        /// The anchor for shift ranges. It is cleared when that toggle is turned off, removed,
        /// deselected or left unselected by a setter.
        /// </summary>
        [NonSerialized] private Toggle m_LastSelected;
        /// <summary>
        /// Reentrancy guard that is set while the group itself changes isOn, so the listeners this
        /// triggers return at once.
        /// </summary>
        private bool m_IgnoreToggleEvents;

        #region Events

        /// <summary>
        /// Changing this later does not re-check the current selection. Of the code that reads it,
        /// only AddToggle still runs after Start.
        /// </summary>
        public bool allowMultipleSelections
        {
            get { return m_AllowMultipleSelections; }
            set { m_AllowMultipleSelections = value; }
        }

        /// <summary>
        /// Called whenever the selection changes.
        /// Passes the list of all currently selected indexes.
        /// </summary>
        public ToggleGroupEvent onSelectionChanged => m_OnSelectionChanged;

        /// <summary>
        /// List of all currently selected toggles.
        /// </summary>
        public IReadOnlyList<Toggle> selectedToggles => m_SelectedTogglesRO ?? (m_SelectedTogglesRO = new ReadOnlyCollection<Toggle>(m_SelectedToggles));

        /// <summary>
        /// List of all currently selected toggle indexes.
        /// </summary>
        public IReadOnlyList<int> selectedIndexes => m_SelectedIndexesRO ?? (m_SelectedIndexesRO = new ReadOnlyCollection<int>(m_SelectedIndexes));

        #endregion // Events

        #region Unity Events

        private void Awake() {
            if (m_DeselectButton != null) {
                m_DeselectButton.onClick.AddListener(Deselect);
            }
        }

        /// <summary>
        /// Registers the inspector toggles in array order, so each toggle's array position becomes
        /// its reported index. With multiple selections off, only the first toggle that is on stays
        /// on. For example, if toggles 0 and 2 start on in single mode, 0 stays selected and 2 is
        /// switched off.
        /// </summary>
        private void Start() {
            for (int i = 0; i < m_Toggles.Length; ++i) {
                Toggle toggle = m_Toggles[i];
                var selected = false;
                if (toggle.isOn) {
                    // The Contains check skips a toggle that an earlier array slot already
                    // recorded.
                    if (m_SelectedToggles.Count == 0 || (m_AllowMultipleSelections && !m_SelectedToggles.Contains(toggle))) {
                        selected = true;
                        m_SelectedToggles.Add(toggle);
                    }
                }

                // This write fires no group listener, because the listener is only attached
                // further down.
                toggle.isOn = selected;

                // GetComponent returns null when the toggle has no ShiftSelection, and
                // OnToggleValueChanged then treats every change as a plain single select.
                var shiftSelect = toggle.GetComponent<ShiftSelection>();
                // The toggle local is declared inside the loop body, so each lambda captures its
                // own toggle rather than the last one.
                UnityEngine.Events.UnityAction<bool> listener = (inValue) => OnToggleValueChanged(toggle, shiftSelect, inValue);
                m_Handles.Add(new ToggleHandle() { toggle = toggle, shiftSelect = shiftSelect, action = listener });
                toggle.onValueChanged.AddListener(listener);
            }
        }

        #endregion // Unity Events

        #region Managing

        /// <summary>
        /// Appends the toggle at the end of the handle list, so it takes the next index, and
        /// ignores a toggle that is already managed. In single mode, an incoming toggle that is on
        /// is switched off when something is already selected. Otherwise an incoming toggle that is
        /// on joins the selection and listeners are notified.
        /// </summary>
        public void AddToggle(Toggle inToggle) {
            if (m_Handles.Exists((h) => h.toggle == inToggle)) {
                return;
            }

            bool change = false;
            if (!m_AllowMultipleSelections && m_SelectedToggles.Count != 0 && inToggle.isOn) {
                // The listener isn't attached yet, so this write does not re-enter the group.
                inToggle.isOn = false;
            } else if (m_SelectedToggles.Count == 0 || m_AllowMultipleSelections) {
                if (inToggle.isOn) {
                    m_SelectedToggles.Add(inToggle);
                    change = true;
                }
            }

            var shiftSelect = inToggle.GetComponent<ShiftSelection>();
            UnityEngine.Events.UnityAction<bool> listener = (inValue) => OnToggleValueChanged(inToggle, shiftSelect, inValue);
            m_Handles.Add(new ToggleHandle() { toggle = inToggle, shiftSelect = shiftSelect, action = listener });
            inToggle.onValueChanged.AddListener(listener);

            if (change) {
                NotifyChange();
            }
        }

        /// <summary>
        /// Detaches the listener and drops the handle, which shifts every later toggle's index down
        /// by one. It notifies only if the removed toggle was selected, and it leaves the toggle's
        /// own isOn unchanged.
        /// </summary>
        public void RemoveToggle(Toggle inToggle) {
            int handleIdx = m_Handles.FindIndex((h) => h.toggle == inToggle);
            if (handleIdx == -1) {
                return;
            }

            ToggleHandle handle = m_Handles[handleIdx];
            inToggle.onValueChanged.RemoveListener(handle.action);
            m_Handles.RemoveAt(handleIdx);
            if (m_SelectedToggles.Contains(inToggle)) {
                m_SelectedToggles.Remove(inToggle);
                NotifyChange();
            }
            if (m_LastSelected == inToggle) {
                m_LastSelected = null;
            }
        }

        #endregion // Managing

        #region Selection Events

        /// <summary>
        /// Runs for any change on any managed toggle, then rewrites the whole group from the click
        /// and the modifier state. On a control change, nothing is rewritten, so the toggle keeps
        /// its new value and flips into or out of the selection. On a shift change with an anchor,
        /// every toggle between the anchor and the clicked index, both included, is turned on and
        /// the others keep their state. For example, with the anchor at 1 and a shift click on 4,
        /// toggles 1 to 4 end up on.
        /// </summary>
        private void OnToggleValueChanged(Toggle inToggle, IShiftSelect inShiftSelect, bool inValue) {
            if (m_IgnoreToggleEvents) {
                return;
            }

            m_IgnoreToggleEvents = true;

            bool change = false;

            // With no anchor, FindIndex returns -1. The range branch is then skipped anyway,
            // because it requires m_LastSelected.
            int lastSelectedIdx = m_Handles.FindIndex((h) => h.toggle == m_LastSelected);
            int thisSelectedIdx = m_Handles.FindIndex((h) => h.toggle == inToggle);
            int minIdx = Mathf.Min(lastSelectedIdx, thisSelectedIdx);
            int maxIdx = Mathf.Max(lastSelectedIdx, thisSelectedIdx);

            for (int i = 0; i < m_Handles.Count; ++i) {
                ToggleHandle handle = m_Handles[i];
                Toggle toggle = handle.toggle;

                // With no ShiftSelection or no modifier, the clicked toggle is forced on and all
                // others off. Clicking a toggle that is already on therefore leaves it selected.
                if (inShiftSelect == null || (!inShiftSelect.isControlSelecting && !inShiftSelect.isShiftSelecting)) {
                    toggle.isOn = (toggle == inToggle);
                } else if (m_LastSelected != null && inShiftSelect != null && inShiftSelect.isShiftSelecting) {
                    if (i >= minIdx && i <= maxIdx) {
                        toggle.isOn = true;
                    }
                }

                // Reconciles the selection list against each toggle's final isOn, and any
                // difference counts as a change.
                bool toggleSelected = m_SelectedToggles.Contains(handle.toggle);
                if (toggleSelected && !handle.toggle.isOn) {
                    m_SelectedToggles.Remove(handle.toggle);
                    change = true;
                } else if (!toggleSelected && handle.toggle.isOn) {
                    m_SelectedToggles.Add(handle.toggle);
                    change = true;
                }
            }

            // The clicked toggle becomes the new anchor if it ends up on. Turning the anchor
            // itself off clears it.
            if (inToggle.isOn) {
                m_LastSelected = inToggle;
            } else if (m_LastSelected == inToggle) {
                m_LastSelected = null;
            }

            // The guard is dropped before notifying, so event handlers can call back into the
            // group's setters.
            m_IgnoreToggleEvents = false;

            if (change) {
                NotifyChange();
            }
        }

        #endregion // Selection Events

        #region Selection Manipulation

        /// <summary>
        /// Notify if the selection changed.
        /// </summary>
        private void NotifyChange() {
            // Indexes are read from isOn in handle order, not from m_SelectedToggles.
            UpdateSelectedIndexes();
            m_OnSelectionChanged.Invoke(this.selectedIndexes);
        }

        /// <summary>
        /// Clears all selected toggles.
        /// </summary>
        public void Deselect() {
            if (m_SelectedToggles.Count == 0) {
                return;
            }

            // The guard keeps each isOn write from running the listener, which would otherwise
            // rewrite m_SelectedToggles while this loop walks it.
            m_IgnoreToggleEvents = true;
            for (int i = 0; i < m_SelectedToggles.Count; ++i) {
                m_SelectedToggles[i].isOn = false;
            }
            m_IgnoreToggleEvents = false;

            m_SelectedToggles.Clear();
            m_LastSelected = null;
            NotifyChange();
        }

        /// <summary>
        /// Sets the selected toggles, using a predicate
        /// </summary>
        public void SetSelectedToggles(Func<Toggle, bool> inPredicate) {
            // Evaluates the predicate once per handle, in index order, and rebuilds the selection
            // from the resulting isOn values. It notifies only if some isOn actually flipped, so
            // reapplying the current selection raises no event.
            m_IgnoreToggleEvents = true;
            m_SelectedToggles.Clear();
            bool change = false;
            for (int i = 0; i < m_Handles.Count; ++i) {
                Toggle toggle = m_Handles[i].toggle;
                bool select = inPredicate(toggle);
                if (toggle.isOn != select) {
                    toggle.isOn = select;
                    change = true;
                }
                if (toggle.isOn) {
                    m_SelectedToggles.Add(toggle);
                }
            }

            // The anchor survives only if its toggle is still on.
            if (m_LastSelected != null && !m_LastSelected.isOn) {
                m_LastSelected = null;
            }

            m_IgnoreToggleEvents = false;

            if (change) {
                NotifyChange();
            }
        }

        /// <summary>
        /// Sets the selected toggles, using a list of toggles.
        /// </summary>
        public void SetSelectedToggles(IList<Toggle> inToggles) {
            // Calls Contains on the given list once per handle, so the cost grows with handles
            // times list length.
            SetSelectedToggles(inToggles.Contains);
        }

        /// <summary>
        /// Sets the selected toggle.
        /// </summary>
        public void SetSelectedToggle(Toggle inToggle) {
            // Selects exactly inToggle. If the group does not manage it, every toggle is turned
            // off.
            SetSelectedToggles(inToggle.Equals);
        }

        /// <summary>
        /// Returns the index of the given toggle as it was added to this group.
        /// </summary>
        public int FindToggleIndex(Toggle inToggle) {
            // Returns -1 when the group does not manage the toggle.
            return m_Handles.FindIndex((h) => h.toggle == inToggle);
        }

        /// <summary>
        /// Update indexes.
        /// </summary>
        private void UpdateSelectedIndexes() {
            m_SelectedIndexes.Clear();
            for (int i = 0; i < m_Handles.Count; ++i) {
                if (m_Handles[i].toggle.isOn) {
                    m_SelectedIndexes.Add(i);
                }
            }
        }

        /// <summary>
        /// Sets the selected toggle by index.
        /// </summary>
        public void SetSelectedIndex(int inIndex) {
            // An index outside 0 to count minus one, such as -1, turns every toggle off.
            bool change = false;
            m_IgnoreToggleEvents = true;
            m_SelectedToggles.Clear();

            for (int i = 0; i < m_Handles.Count; ++i) {
                bool select = (inIndex == i);
                Toggle toggle = m_Handles[i].toggle;
                if (toggle.isOn != select) {
                    toggle.isOn = select;
                    change = true;
                }
                if (select) {
                    m_SelectedToggles.Add(toggle);
                }
            }

            m_IgnoreToggleEvents = false;

            if (change) {
                NotifyChange();
            }
        }

        /// <summary>
        /// Sets the selected toggles by index.
        /// </summary>
        public void SetSelectedIndexes(ICollection<int> inIndexes) {
            // Duplicate indexes have no extra effect, and indexes with no handle are ignored.
            bool change = false;
            m_IgnoreToggleEvents = true;
            m_SelectedToggles.Clear();

            for (int i = 0; i < m_Handles.Count; ++i) {
                bool select = inIndexes.Contains(i);
                Toggle toggle = m_Handles[i].toggle;
                if (toggle.isOn != select) {
                    toggle.isOn = select;
                    change = true;
                }
                if (select) {
                    m_SelectedToggles.Add(toggle);
                }
            }

            m_IgnoreToggleEvents = false;

            if (change) {
                NotifyChange();
            }
        }

        #endregion // Selection Manipulation
    }
}
