/*
 * Edits one Transmitter's actions and, for the selected action, which signals it sends to which
 * parts. Init must run once to hook the list events. SetTransmitter then subscribes to the
 * transmitter's action list and rebuilds the action rows, adding an empty row at the end for
 * adding an action. The selected action, found by its input code, drives the shared selection, the
 * part list and the signal list. Adding, deleting and editing an action each record an undo
 * through RobotManager whose closure records the matching redo, so undo and redo keep alternating.
 * Changing an action's key moves the matching signals on every robot's actuators, so parts stay
 * bound to the action.
 */
using System;
using System.Collections.Generic;
using BeauUtil;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Edits one transmitter: its actions (input codes with names), and for the selected action
    /// which signal it sends to which controllable parts.
    /// </summary>
    public class TransmitterUI : MonoBehaviour {
        [SerializeField] private TransmitterActionListUI m_ActionList = null;
        [SerializeField] private ControllablePartListUI m_PartList = null;
        [SerializeField] private SignalListUI m_SignalList = null;
        [SerializeField] private ControlPropertiesUI m_Properties = null;
        [SerializeField] private GameObject m_SignalsRoot = null;
        [SerializeField] private Color m_ActionColor = Color.white;
        [SerializeField] private Color m_NewActionColor = Color.gray;
        [SerializeField] private string m_AddActionUndoName = "Add Action";
        [SerializeField] private string m_DeleteActionUndoName = "Delete Action";
        [SerializeField] private string m_EditUndoName = "Edit Controls";

        private Transmitter m_Transmitter;
        /// <summary>
        /// Always set together with m_SelectedInputCode: either the selected action and its code,
        /// or null and 0. Code 0 stands for no action.
        /// </summary>
        private TransmitterAction m_SelectedAction;
        private int m_SelectedInputCode;
        /// <summary>
        /// Mirrors the part list's Enable and Disable calls, so SetPartListEnabled makes each call
        /// only on a change.
        /// </summary>
        private bool m_PartListEnabled;

        /// <summary>
        /// One entry per action in transmitter order plus the empty add row. Each entry also
        /// records the code shown, which OnActionInputCodeChanged treats as the action's previous
        /// code.
        /// </summary>
        private readonly List<TransmitterActionHandle> m_Handles = new List<TransmitterActionHandle>();
        /// <summary>
        /// A buffer reused for each GetActionPropertiesMetadata call.
        /// </summary>
        private readonly List<PropertyMetadata> m_Metadata = new List<PropertyMetadata>();
        private readonly List<SignalMetadata> m_Signals = new List<SignalMetadata>();

        /// <summary>
        /// Transmitter being edited.
        /// </summary>
        public Transmitter transmitter {
            get { return m_Transmitter; }
        }

        /// <summary>
        /// Hooks up the lists.
        /// </summary>
        public void Init() {
            m_ActionList.actionColor = m_ActionColor;
            m_ActionList.newActionColor = m_NewActionColor;
            m_ActionList.onAddActionClicked += OnAddActionClicked;
            m_ActionList.onSelectionChanged += OnActionSelectionChanged;
            m_ActionList.onInputCodeChanged += OnActionInputCodeChanged;
            m_ActionList.onEditProperty += OnActionPropertyEdited;

            m_PartList.onSelectionChanged += OnPartSelectionChanged;
            m_SignalList.onSelectionChanged += OnSignalsChanged;
            m_SignalList.recordUndo = true;
        }

        private void OnDisable() {
            // Disabling the panel also disables the part list, and the flag keeps the two in step.
            SetPartListEnabled(false);
        }

        #region Transmitter

        /// <summary>
        /// Shows the given transmitter, or nothing.
        /// </summary>
        public void SetTransmitter(Transmitter inTransmitter) {
            // The old transmitter is unsubscribed first, so its later changes no longer refresh
            // this panel.
            if (m_Transmitter != null)
                m_Transmitter.actions.OnValueChanged -= OnActionsChanged;

            m_Transmitter = inTransmitter;
            m_SelectedAction = null;
            m_SelectedInputCode = 0;

            if (m_Transmitter != null)
                m_Transmitter.actions.OnValueChanged += OnActionsChanged;

            // A null transmitter hides the panel. The SetPartListEnabled call below is then a
            // no-op if OnDisable has already turned the list off.
            gameObject.SetActive(m_Transmitter != null);
            m_Properties.Clear();

            if (m_Transmitter == null) {
                SetPartListEnabled(false);
                return;
            }

            m_Transmitter.manager.selection.Set(m_Transmitter, null);
            RefreshActions();
            // No action has code 0, so a newly shown transmitter opens with nothing selected and
            // the signals area hidden.
            SelectInputCode(0);
        }

        /// <summary>
        /// Selects the action with the given input code and the given parts (after an undo).
        /// </summary>
        public void SetSelection(int inInputCode, ICollection<uint> inRuntimeIds) {
            // After an undo the shared selection may name a different transmitter, so the panel
            // switches to it first; it keeps the current one when the selection names none.
            Transmitter selected = Singleton<RobotManager>.I.transmitterManager.selection.transmitter ?? m_Transmitter;
            if (selected != m_Transmitter)
                SetTransmitter(selected);
            if (m_Transmitter == null)
                return;

            SelectInputCode(inInputCode);
            // Parts are applied only while the part list is on, which happens only when
            // SelectInputCode has found an action.
            if (m_PartListEnabled && inRuntimeIds != null)
                m_PartList.SetSelectedParts(inRuntimeIds);
            RefreshSignals();
        }

        private void OnActionsChanged(System.Collections.ObjectModel.ReadOnlyCollection<TransmitterAction> inActions) {
            // the selected action taken away (deleted, or its adding undone): nothing is selected, not the one in its place
            if (m_SelectedAction != null && m_Transmitter.actions.IndexOf(m_SelectedAction) < 0) {
                m_Properties.Clear();
                SelectInputCode(0);
            }
            RefreshActions();
        }

        private void RefreshActions() {
            TransmitterManager manager = m_Transmitter.manager;
            // Looked up once per refresh for this category and platform mode, and shared by every
            // row.
            InputCodePropertyMetadata inputMeta = manager.resources.GetInputCodePropertyMetadata(m_Transmitter.category, Platform.mode);

            m_Handles.Clear();
            for (int i = 0; i < m_Transmitter.actions.Count; i++) {
                TransmitterAction action = m_Transmitter.actions[i];
                // The row records the action's code as it is at refresh time.
                m_Handles.Add(new TransmitterActionHandle() {
                    transmitter = m_Transmitter,
                    inputCode = action.inputCode.Value,
                    inputCodeMetadata = inputMeta,
                    action = action
                });
            }

            // an empty slot to add an action with
            m_Handles.Add(new TransmitterActionHandle() {
                transmitter = m_Transmitter,
                inputCode = 0,
                inputCodeMetadata = inputMeta,
                action = null
            });

            m_ActionList.Populate(m_Transmitter, m_Handles);
        }

        #endregion // Transmitter

        #region Actions

        private void OnAddActionClicked(TransmitterActionItemSlot inSlot) {
            if (m_Transmitter == null)
                return;

            int inputCode = FindFreeInputCode();
            // Zero means every code is taken, so nothing is added.
            if (inputCode == 0)
                return;

            Transmitter transmitter = m_Transmitter;
            string name = transmitter.manager.resources.GetDefaultActionName(transmitter.id, inputCode);
            TransmitterAction action = new TransmitterAction(inputCode, name, true);
            // The action is added, marked as modified and recorded for undo before it is selected,
            // so it is shown with its signals straight away.
            transmitter.actions.Add(action);
            transmitter.MarkPlayerModified();
            RecordAddedAction(transmitter, action);

            transmitter.manager.selection.Set(transmitter, action);
            SelectInputCode(inputCode);
        }

        private int FindFreeInputCode() {
            // For hand transmitters this returns the first hand input, in metadata order, that no
            // action uses; it returns 0 when all are used.
            if (TransmitterUtil.IsHandCategory(m_Transmitter.category)) {
                HandInputMetadata[] handInputs = m_Transmitter.manager.resources.handInputMetadata;
                for (int i = 0; i < handInputs.Length; i++) {
                    int code = (int) handInputs[i].inputCode;
                    if (m_Transmitter.actions.FindIndex((a) => a.inputCode.Value == code) == -1)
                        return code;
                }
                return 0;
            }

            if (m_Transmitter.category == TransmitterCategory.Mouse) {
                // For the mouse this scans codes from MoveUp to MMB, in enum order, and returns
                // the first that no action uses.
                for (MouseInputCode code = MouseInputCode.MoveUp; code <= MouseInputCode.MMB; code++) {
                    int value = (int) code;
                    if (m_Transmitter.actions.FindIndex((a) => a.inputCode.Value == value) == -1)
                        return value;
                }
                return 0;
            }

            return (int) m_Transmitter.FindNextAvailableKeyCode();
        }

        private void OnActionSelectionChanged(TransmitterActionItemSlot inSlot, bool inShowOptions) {
            // A null slot, or the empty add row whose action is null, clears the selection and the
            // properties panel.
            TransmitterAction action = inSlot != null ? inSlot.actionHandle.action : null;
            m_SelectedAction = action;
            m_SelectedInputCode = action != null ? action.inputCode.Value : 0;

            if (action != null && inShowOptions && m_Transmitter != null) {
                m_Transmitter.manager.resources.GetActionPropertiesMetadata(m_Transmitter.category, Platform.mode, m_Metadata);
                // DeleteAction is passed as the properties panel's delete callback.
                m_Properties.SetEditObject<TransmitterAction>(action, m_Metadata, OnActionPropertyEdited, DeleteAction);
            } else {
                m_Properties.Clear();
            }

            RefreshSignals();
        }

        private void OnActionInputCodeChanged(TransmitterActionItemSlot inSlot) {
            TransmitterAction action = inSlot.actionHandle.action;
            if (action == null)
                return;

            // the action's code before this pick is its handle's, selected or not
            int index = m_Handles.FindIndex((h) => h.action == action);
            TransmitterActionHandle handle = m_Handles[index];
            int oldCode = handle.inputCode;
            int newCode = action.inputCode.Value;
            // An old code of 0 means nothing was bound yet, so there is nothing to move. For
            // example, changing an action from code 5 to 7 moves every signal of this transmitter
            // on 5 to 7.
            if (oldCode != 0 && oldCode != newCode)
                RemapSignals(m_Transmitter.id, oldCode, newCode);
            // The updated row is stored back in the list, so the next change is compared against
            // this code.
            handle.inputCode = newCode;
            m_Handles[index] = handle;

            if (action == m_SelectedAction)
                m_SelectedInputCode = newCode;

            m_Transmitter.MarkPlayerModified();
            action.MarkPlayerModified();
            RefreshSignals();
        }

        private void RemapSignals(TransmitterID id, int inOldCode, int inNewCode) {
            var robots = Singleton<RobotManager>.I.robots;
            for (int r = 0; r < robots.Count; r++) {
                var actuators = robots[r].actuators;
                for (int i = 0; i < actuators.Count; i++) {
                    var signals = actuators[i].data.signals;
                    // The signal list is copied only on the first match, so actuators without a
                    // match are never written, and each changed actuator is written once with
                    // SetRange.
                    List<SignalData> remapped = null;
                    for (int j = 0; j < signals.Count; j++) {
                        SignalData data = signals[j];
                        if (data.transmitterID == id && data.inputCode == inOldCode) {
                            remapped = remapped ?? new List<SignalData>(signals);
                            data.inputCode = inNewCode;
                            // data is a local copy, so the new code takes effect only once it is
                            // stored into the copied list.
                            remapped[j] = data;
                        }
                    }

                    if (remapped != null)
                        signals.SetRange(remapped);
                }
            }
        }

        /// <summary>
        /// Unbinds the robots' parts from an input code of a transmitter. Returns what binds them again.
        /// </summary>
        private Action UnbindSignals(TransmitterID id, int inCode) {
            // For each actuator with a matching signal, this saves its whole original list, keyed
            // by the part's runtime id, and writes back the list without those signals.
            RobotManager robotMgr = Singleton<RobotManager>.I;
            List<KeyValuePair<uint, List<SignalData>>> unbound = new List<KeyValuePair<uint, List<SignalData>>>();
            var robots = robotMgr.robots;
            for (int r = 0; r < robots.Count; r++) {
                var actuators = robots[r].actuators;
                for (int i = 0; i < actuators.Count; i++) {
                    var signals = actuators[i].data.signals;
                    List<SignalData> kept = new List<SignalData>(signals);
                    if (kept.RemoveAll((s) => s.transmitterID == id && s.inputCode == inCode) > 0) {
                        unbound.Add(new KeyValuePair<uint, List<SignalData>>(actuators[i].part.runtimeId, new List<SignalData>(signals)));
                        signals.SetRange(kept);
                    }
                }
            }

            // When run, this looks each part up again by runtime id, skips any not found or no
            // longer controllable, and restores that part's whole list as it was when unbound.
            return () => {
                for (int i = 0; i < unbound.Count; i++) {
                    Part part = robotMgr.FindPart(unbound[i].Key, false);
                    if (part != null && part.controllable != null)
                        part.controllable.data.signals.SetRange(unbound[i].Value);
                }
            };
        }

        private void OnActionPropertyEdited(TransmitterActionItemSlot inSlot, IProperty inProperty, object inOldValue, PropertyMetadata inMeta) {
            // The slot's action may be null; the other overload then returns without doing
            // anything.
            OnActionPropertyEdited(inSlot.actionHandle.action, inProperty, inOldValue, inMeta);
        }

        private void OnActionPropertyEdited(TransmitterAction inAction, IProperty inProperty, object inOldValue, PropertyMetadata inMeta) {
            if (inAction == null)
                return;

            inAction.MarkPlayerModified();
            m_Transmitter?.MarkPlayerModified();

            // The transmitter id is captured now, so an undo of a key change remaps signals under
            // this transmitter even if the panel shows another one by then. With no transmitter
            // the id is the default value.
            RecordEdit(inAction, inProperty, inOldValue, inProperty.ObjectValue, m_Transmitter != null ? m_Transmitter.id : default(TransmitterID));
        }

        // the undo of an action's edit sets its value back, and records its redo, which sets it again; a key's moves its parts
        // to the key it sets, whichever transmitter the tab shows by then
        private void RecordEdit(TransmitterAction inAction, IProperty inProperty, object inUndone, object inRedone, TransmitterID inID) {
            Singleton<RobotManager>.I.RecordUndo(m_EditUndoName, () => {
                inProperty.ObjectValue = inUndone;
                // The property is compared by reference with the action's inputCode. For example,
                // undoing a change from 5 to 7 remaps 7 to 5, and the recorded redo swaps the
                // values and remaps 5 to 7.
                if (inProperty == inAction.inputCode)
                    RemapSignals(inID, (int) inRedone, (int) inUndone);
                // Swapping the two values makes this recorded closure the redo.
                RecordEdit(inAction, inProperty, inRedone, inUndone, inID);
            });
        }

        // the undo of an action's adding takes it away, and records its redo, which adds it again
        private void RecordAddedAction(Transmitter inTransmitter, TransmitterAction inAction) {
            Singleton<RobotManager>.I.RecordUndo(m_AddActionUndoName, () => {
                RemoveAction(inTransmitter, inAction);
                Singleton<RobotManager>.I.RecordUndo(m_AddActionUndoName, () => {
                    inTransmitter.actions.Add(inAction);
                    RecordAddedAction(inTransmitter, inAction);
                });
            });
        }

        private void DeleteAction(TransmitterAction inAction) {
            Transmitter transmitter = m_Transmitter;
            int index = transmitter.actions.IndexOf(inAction);
            // An action that is not on the transmitter is left alone.
            if (index < 0)
                return;

            DeleteAction(transmitter, inAction, index);
            transmitter.MarkPlayerModified();
        }

        // takes the action off its transmitter with its parts' signals on its key; the undo puts both back, and records its redo,
        // which deletes them again
        private void DeleteAction(Transmitter inTransmitter, TransmitterAction inAction, int inIndex) {
            // Signals are unbound first, using the action's current code, before the action is
            // removed.
            Action bindSignals = UnbindSignals(inTransmitter.id, inAction.inputCode.Value);
            RemoveAction(inTransmitter, inAction);
            Singleton<RobotManager>.I.RecordUndo(m_DeleteActionUndoName, () => {
                List<TransmitterAction> actions = new List<TransmitterAction>(inTransmitter.actions);
                // The action goes back at its old index, clamped to the end of the list; for
                // example, index 4 in a list of 2 puts it at position 2.
                actions.Insert(Math.Min(inIndex, actions.Count), inAction);
                inTransmitter.actions.SetRange(actions);
                // Bindings are restored after the action is back in the list.
                bindSignals();
                Singleton<RobotManager>.I.RecordUndo(m_DeleteActionUndoName, () => DeleteAction(inTransmitter, inAction, inIndex));
            });
        }

        static private void RemoveAction(Transmitter inTransmitter, TransmitterAction inAction) {
            List<TransmitterAction> actions = new List<TransmitterAction>(inTransmitter.actions);
            // The list is written back only when the action was in it.
            if (actions.Remove(inAction))
                inTransmitter.actions.SetRange(actions);
        }

        private void SelectInputCode(int inInputCode) {
            m_SelectedAction = null;
            m_SelectedInputCode = 0;
            if (inInputCode != 0 && m_Transmitter != null) {
                // Picks the first action with this code.
                m_SelectedAction = m_Transmitter.actions.Find((a) => a.inputCode.Value == inInputCode);
                if (m_SelectedAction != null)
                    m_SelectedInputCode = inInputCode;
            }

            // The shared selection is always updated, and it gets a null action when no action
            // matched.
            m_Transmitter?.manager.selection.Set(m_Transmitter, m_SelectedAction);
            RefreshSignals();
        }

        #endregion // Actions

        #region Signals

        private void SetPartListEnabled(bool inEnabled) {
            if (m_PartListEnabled == inEnabled)
                return;

            m_PartListEnabled = inEnabled;
            if (inEnabled)
                m_PartList.Enable();
            else
                m_PartList.Disable();
        }

        private void RefreshSignals() {
            bool hasAction = m_Transmitter != null && m_SelectedAction != null;
            if (m_SignalsRoot != null)
                m_SignalsRoot.SetActive(hasAction);

            // Without an action the signals area is hidden, the part list is turned off and the
            // signal list is emptied.
            if (!hasAction) {
                SetPartListEnabled(false);
                m_SignalList.controllableSelection = null;
                m_SignalList.Populate(Array.Empty<SignalMetadata>());
                return;
            }

            TransmitterMetadata meta = m_Transmitter.manager.resources.GetTransmitterMetadata(m_Transmitter.id);
            // The part list shows the signal for this transmitter and the selected code, drawn in
            // the transmitter's main color.
            m_PartList.signalID = TransmitterUtil.GetSignalID(m_Transmitter.id, m_SelectedInputCode);
            m_PartList.signalColor = meta.mainColor;
            SetPartListEnabled(true);
            m_PartList.RefreshSignalIcons();

            // Rebuilds the signal list for whichever parts are selected now.
            OnPartSelectionChanged();
        }

        private void OnPartSelectionChanged() {
            if (m_Transmitter == null || m_SelectedAction == null)
                return;

            var parts = m_PartList.selectedParts;

            m_SignalList.transmitter = m_Transmitter;
            m_SignalList.inputCode = m_SelectedInputCode;
            m_SignalList.controllableSelection = null;

            m_Signals.Clear();
            // Signal options are listed only when at least one part is selected and the selection
            // can be edited together. They come from the first selected part's metadata.
            if (parts.Count > 0 && m_PartList.CanMultiEditSelection()) {
                SignalMetadata[] signals = parts[0].metadata.signalMetadata;
                if (signals != null)
                    m_Signals.AddRange(signals);
                m_SignalList.controllableSelection = parts;
            }

            m_SignalList.Populate(m_Signals);
        }

        private void OnSignalsChanged() {
            // A signal change refreshes the part icons so they show the new bindings.
            m_PartList.RefreshSignalIcons();
        }

        #endregion // Signals
    }
}
