/*
 * Owns the build's transmitters, kept sorted by id, plus the list of active ones and the ids that
 * live robots listen to. Init ties the manager to the robot manager and subscribes it to live mode
 * and activation messages. Adding, removing and loading transmitters all go through Insert and end
 * in a TransmittersChanged broadcast. Adding a transmitter and binding signals record undo steps
 * that each record their own opposite, so undo and redo can alternate without end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BeauCast;
using BeauPools;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Keeps the build's transmitters: the player's controls for the robots' parts.
    /// </summary>
    public class TransmitterManager : MonoBehaviour {
        static public class Message {
            /// <summary>
            /// Listeners receive the read-only view of the transmitter list itself, which follows
            /// later changes rather than freezing the list at send time.
            /// </summary>
            static public readonly MsgType<ReadOnlyCollection<Transmitter>> TransmittersChanged = MsgType.Declare<ReadOnlyCollection<Transmitter>>("TransmitterManager.TransmittersChanged").Immediate().Discard();
            // forced: the controls tab, closed, opens on the undone binding
            static public readonly MsgType<UndoArgs> Undo = MsgType.Declare<UndoArgs>("TransmitterManager.Undo").Immediate().Force();

            /// <summary>
            /// Which signal binding an undo restored.
            /// </summary>
            public struct UndoArgs {
                public int inputCode;
                public uint[] runtimeIds;
            }
        }

        /// <summary>
        /// Optional: without it, GetName falls back to the id's enum name.
        /// </summary>
        [SerializeField] private TransmitterResources m_Resources = null;
        [SerializeField] private string m_SignalsUndoName = "Change Signals";
        [SerializeField] private string m_AddTransmitterUndoName = "Add Transmitter";

        /// <summary>
        /// Set by Init; until then no undo steps are recorded and the live ids stay empty.
        /// </summary>
        private RobotManager m_RobotMgr;
        private Messenger m_Messenger;
        private TransmitterSelection m_Selection;

        /// <summary>
        /// Insert keeps this list sorted by id.
        /// </summary>
        private readonly List<Transmitter> m_Transmitters = new List<Transmitter>();
        /// <summary>
        /// OnTransmitterActiveChanged keeps this list in step with each transmitter's activation,
        /// holding each transmitter at most once.
        /// </summary>
        private readonly List<Transmitter> m_ActiveTransmitters = new List<Transmitter>();
        private readonly List<TransmitterID> m_LiveIDs = new List<TransmitterID>();

        private ReadOnlyCollection<Transmitter> m_TransmittersRO;
        private ReadOnlyCollection<Transmitter> m_ActiveTransmittersRO;
        private ReadOnlyCollection<TransmitterID> m_LiveIDsRO;

        #region Properties

        public TransmitterResources resources { get { return m_Resources; } }

        /// <summary>
        /// The transmitter (and action) being edited.
        /// </summary>
        public TransmitterSelection selection {
            // Made on first access, so code that touches the selection needs no setup call.
            get { return m_Selection ?? (m_Selection = new TransmitterSelection(this)); }
        }

        /// <summary>
        /// All transmitters, in id order.
        /// </summary>
        public ReadOnlyCollection<Transmitter> transmitters {
            get { return m_TransmittersRO ?? (m_TransmittersRO = new ReadOnlyCollection<Transmitter>(m_Transmitters)); }
        }

        /// <summary>
        /// Transmitters currently activated by the player or a script.
        /// </summary>
        public ReadOnlyCollection<Transmitter> activeTransmitters {
            get { return m_ActiveTransmittersRO ?? (m_ActiveTransmittersRO = new ReadOnlyCollection<Transmitter>(m_ActiveTransmitters)); }
        }

        /// <summary>
        /// Ids of the transmitters the robots listen to in live mode.
        /// </summary>
        public ReadOnlyCollection<TransmitterID> liveIDs {
            get { return m_LiveIDsRO ?? (m_LiveIDsRO = new ReadOnlyCollection<TransmitterID>(m_LiveIDs)); }
        }

        #endregion // Properties

        /// <summary>
        /// Starts the manager for the given robot manager.
        /// </summary>
        public void Init(RobotManager inManager) {
            // Must run before undo recording or live ids can work, since both use the robot
            // manager.
            m_RobotMgr = inManager;

            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeWillChangePre, OnLiveModeWillChange)
                .Register<bool>(Playspace.Message.LiveModeChangedPost, OnLiveModeChanged)
                .Register<Transmitter>(Transmitter.Message.ActiveChanged, OnTransmitterActiveChanged);
        }

        #region Transmitters

        /// <summary>
        /// Returns the transmitter with the given id, or null.
        /// </summary>
        public Transmitter GetTransmitter(TransmitterID inID) {
            // A linear search that returns the first transmitter with the id.
            for (int i = 0; i < m_Transmitters.Count; i++) {
                if (m_Transmitters[i].id == inID)
                    return m_Transmitters[i];
            }

            return null;
        }

        /// <summary>
        /// Returns the name to show for the given transmitter:
        /// the given name, else the transmitter's own, else the name of its id.
        /// </summary>
        public string GetName(TransmitterID inID, string inName = null) {
            // A nonempty given name wins, then the transmitter's own nonempty name, then the
            // resource or enum name; an empty string counts as no name.
            if (!string.IsNullOrEmpty(inName))
                return inName;

            Transmitter transmitter = GetTransmitter(inID);
            if (transmitter != null && !string.IsNullOrEmpty(transmitter.name.Value))
                return transmitter.name.Value;

            return m_Resources != null ? m_Resources.GetTransmitterMetadata(inID).name : inID.ToString();
        }

        /// <summary>
        /// Returns if a transmitter of the given category can still be added.
        /// </summary>
        public bool IsTransmitterAvailable(TransmitterCategory inCategory) {
            return FindFreeID(inCategory) != TransmitterID.Invalid;
        }

        /// <summary>
        /// Adds a transmitter of the given category, with the first free id in it.
        /// Returns null when every id of the category is taken.
        /// </summary>
        public Transmitter AddTransmitter(TransmitterCategory inCategory) {
            // Invalid means every id in the category is already taken, so nothing is created and
            // no undo is recorded.
            TransmitterID id = FindFreeID(inCategory);
            if (id == TransmitterID.Invalid)
                return null;

            // The new transmitter is inserted and announced before its undo step is recorded.
            Transmitter transmitter = CreateTransmitter(id);
            Broadcast();
            RecordAdded(transmitter);
            return transmitter;
        }

        // the undo of a transmitter's adding takes it away, and records its redo, which puts it back
        private void RecordAdded(Transmitter inTransmitter) {
            // With no robot manager, nothing is recorded. Undo removes the transmitter and records
            // a redo; the redo inserts the same object again and calls this method to record the
            // next undo.
            m_RobotMgr?.RecordUndo(m_AddTransmitterUndoName, () => {
                RemoveTransmitter(inTransmitter);
                m_RobotMgr.RecordUndo(m_AddTransmitterUndoName, () => {
                    Insert(inTransmitter);
                    Broadcast();
                    RecordAdded(inTransmitter);
                });
            });
        }

        /// <summary>
        /// Removes every transmitter.
        /// </summary>
        public void ClearTransmitters() {
            // Active transmitters are deactivated before the lists are emptied, so none is dropped
            // while still active.
            for (int i = m_Transmitters.Count - 1; i >= 0; i--) {
                if (m_Transmitters[i].isActive)
                    m_Transmitters[i].Deactivate();
            }

            m_Transmitters.Clear();
            m_ActiveTransmitters.Clear();
            m_LiveIDs.Clear();
            // The selection is cleared, since whatever it held is gone.
            selection.Set(null, null);
            Broadcast();
        }

        private void RemoveTransmitter(Transmitter inTransmitter) {
            if (inTransmitter.isActive)
                inTransmitter.Deactivate();

            // Only a transmitter that was actually in the list triggers a broadcast.
            if (m_Transmitters.Remove(inTransmitter)) {
                if (selection.transmitter == null)
                    selection.Set(null, null);
                Broadcast();
            }
        }

        private Transmitter CreateTransmitter(TransmitterID inID) {
            // Does not broadcast; each caller announces the change itself when it is done.
            Transmitter transmitter = new Transmitter(inID, this);
            Insert(transmitter);
            return transmitter;
        }

        private Transmitter GetOrCreateTransmitter(TransmitterID inID) {
            return GetTransmitter(inID) ?? CreateTransmitter(inID);
        }

        private void Insert(Transmitter inTransmitter) {
            // every transmitter reads its scripted input (all zero until a script sends some)
            inTransmitter.scriptedInput = RobotManager.ScriptManager.scriptingHooks.inputManager.inputDevices.GetOrAdd(inTransmitter.id, robocode.ScriptedInputDevice.New);
            // Inserts before the first transmitter whose id is not smaller: with ids 1, 3 and 6,
            // inserting id 4 stops at index 2, which gives 1, 3, 4, 6.
            int index = 0;
            while (index < m_Transmitters.Count && m_Transmitters[index].id < inTransmitter.id)
                index++;
            m_Transmitters.Insert(index, inTransmitter);
        }

        private TransmitterID FindFreeID(TransmitterCategory inCategory) {
            // Tries ids from Left1 up to, but not including, Count in order, so the lowest free id
            // of the category is picked.
            for (TransmitterID id = TransmitterID.Left1; id < TransmitterID.Count; id++) {
                if (TransmitterUtil.GetCategoryForID(id) == inCategory && GetTransmitter(id) == null)
                    return id;
            }

            return TransmitterID.Invalid;
        }

        private void Broadcast() {
            // Without a root messenger, the change goes unannounced.
            if (Messenger.Root)
                Messenger.Root.Broadcast(Message.TransmittersChanged, transmitters);
        }

        #endregion // Transmitters

        #region Signals

        /// <summary>
        /// Binds (or unbinds) the given input of a transmitter to a signal on the given parts.
        /// A part's input code sends at most one signal.
        /// </summary>
        public void SetSignals(TransmitterID inID, int inInputCode, int inSignal, MultiBool inValue, IList<Part> inParts, bool inRecordUndo) {
            // No parts means no change and no undo step.
            if (inParts == null || inParts.Count == 0)
                return;

            // A part's signal entry counts as this transmitter input when its hash code equals
            // this id.
            int signalID = TransmitterUtil.GetSignalID(inID, inInputCode);

            List<SignalData>[] oldSignals = new List<SignalData>[inParts.Count];
            List<SignalData>[] newSignals = new List<SignalData>[inParts.Count];
            uint[] runtimeIds = new uint[inParts.Count];

            for (int i = 0; i < inParts.Count; i++) {
                Part part = inParts[i];
                runtimeIds[i] = part.runtimeId;

                var signals = part.controllable.data.signals;
                // The signal list is edited in place, so the state before the edit is copied
                // first.
                oldSignals[i] = new List<SignalData>(signals);

                // Mixed leaves every part as it was, though old and new lists that match are still
                // recorded. True drops any binding of this input and adds one with the given
                // signal, so rebinding replaces the old signal; False only drops it.
                if (inValue != MultiBool.Mixed) {
                    using (PooledList<SignalData> kept = PooledList<SignalData>.Create()) {
                        for (int j = 0; j < signals.Count; j++) {
                            if (signals[j].GetHashCode() != signalID)
                                kept.Add(signals[j]);
                        }

                        if (inValue == MultiBool.True)
                            kept.Add(new SignalData() { transmitterID = inID, inputCode = inInputCode, signal = inSignal });

                        // The part's list is set from the kept entries while the pooled list is
                        // still alive, before the using block gives it back.
                        signals.SetRange(kept);
                    }
                }
                newSignals[i] = new List<SignalData>(signals);
            }

            if (inRecordUndo)
                RecordSignals(inID, runtimeIds, oldSignals, newSignals, inInputCode);
        }

        // the undo of a binding sets the parts' signals back, and records its redo, which sets them again
        private void RecordSignals(TransmitterID inID, uint[] inRuntimeIds, List<SignalData>[] inUndone, List<SignalData>[] inRedone, int inInputCode) {
            // Parts are looked up again by runtime id when the step runs; a part that cannot be
            // found, or has no controllable, is skipped.
            m_RobotMgr?.RecordUndo(m_SignalsUndoName, () => {
                for (int i = 0; i < inRuntimeIds.Length; i++) {
                    Part part = m_RobotMgr.FindPart(inRuntimeIds[i], false);
                    if (part != null && part.controllable != null)
                        part.controllable.data.signals.SetRange(inUndone[i]);
                }

                // the controls tab shows the binding's transmitter again
                selection.Set(GetTransmitter(inID));
                // Listeners learn which input and which parts the undo touched.
                if (Messenger.Root) {
                    Messenger.Root.Broadcast(Message.Undo, new Message.UndoArgs() {
                        inputCode = inInputCode,
                        runtimeIds = inRuntimeIds
                    });
                }
                // Swapping the two snapshot arrays makes the next step reapply what this one
                // undid, and so on back and forth.
                RecordSignals(inID, inRuntimeIds, inRedone, inUndone, inInputCode);
            });
        }

        #endregion // Signals

        #region Data

        /// <summary>
        /// Writes the transmitters into the given robot data.
        /// </summary>
        public void GetAssociatedData(RobotData inData) {
            // The robot data's list is replaced outright and written in id order.
            inData.transmitters.Clear();
            for (int i = 0; i < m_Transmitters.Count; i++) {
                inData.transmitters.Add(m_Transmitters[i].CreateData(false));
            }
        }

        /// <summary>
        /// Merges a loaded robot's transmitters into the build's.
        /// </summary>
        public void OnRobotLoaded(Robot inRobot, RobotData inData) {
            if (inData == null || inData.transmitters == null || inData.transmitters.Count == 0)
                return;

            for (int i = 0; i < inData.transmitters.Count; i++) {
                TransmitterData data = inData.transmitters[i];
                Transmitter existing = GetTransmitter(data.id);
                // An id already present has its transmitter merged instead, so loading does not
                // add a second transmitter for that id.
                if (existing == null)
                    Insert(new Transmitter(data, this));
                else
                    existing.MergeData(data);
            }

            // One broadcast covers every transmitter inserted or merged above.
            Broadcast();
        }

        /// <summary>
        /// A robot's parts changed through an edit: signal bindings may have changed with them.
        /// </summary>
        public void OnRobotDataEdited(Robot inRobot, RobotEditData inData) {
            Broadcast();
        }

        /// <summary>
        /// A trashed robot no longer listens to its transmitters.
        /// </summary>
        public void OnRobotTrashed(Robot inRobot, Robot.TrashMethod inMethod) {
            // Runs only in live mode and only when a whole robot is trashed; passing that robot as
            // the one to ignore leaves its ids out of the rebuilt live ids.
            if (Playspace.liveMode && inMethod == Robot.TrashMethod.Robot) {
                UpdateLiveIDs(inRobot);
                Broadcast();
            }
        }

        /// <summary>
        /// Deleting the build robot deletes its transmitters too.
        /// </summary>
        public void OnRobotTrashedByDelete(Robot inRobot, Robot.TrashMethod inMethod) {
            // Deleting a whole robot drops every transmitter, not just the ones that robot used.
            if (inMethod == Robot.TrashMethod.Robot)
                ClearTransmitters();
        }

        #endregion // Data

        #region Live Mode

        private void OnLiveModeWillChange(bool inLive) {
            // Live ids are rebuilt on the message sent before live mode turns on; turning it off
            // is handled by the message sent after the change.
            if (inLive)
                UpdateLiveIDs(null);
        }

        private void OnLiveModeChanged(bool inLive) {
            if (inLive)
                return;

            // the bars showed every item on leaving live mode: they show the transmitters again, and no item beyond them
            m_LiveIDs.Clear();
            Broadcast();
        }

        private void UpdateLiveIDs(Robot inIgnore) {
            // Emptied first, so with no robot manager the live ids stay empty.
            m_LiveIDs.Clear();
            if (m_RobotMgr == null)
                return;

            using (PooledList<TransmitterID> ids = PooledList<TransmitterID>.Create()) {
                var robots = m_RobotMgr.robots;
                for (int i = 0; i < robots.Count; i++) {
                    Robot robot = robots[i];
                    // The ignored robot and inactive robot objects give no ids.
                    if (robot == inIgnore || !robot.gameObject.activeSelf)
                        continue;

                    robot.GetTransmitterIDs(ids, false);
                }

                int count = m_Transmitters.Count;
                for (int i = 0; i < ids.Count; i++) {
                    TransmitterID id = ids[i];
                    // Null and ids at or past Count are skipped, so only real ids become live.
                    if (id == TransmitterID.Null || id >= TransmitterID.Count)
                        continue;

                    // Every live id gets a transmitter, made here if none existed.
                    GetOrCreateTransmitter(id);
                    m_LiveIDs.Add(id);
                }

                // the transmitters made for the robots' signals are shown like the others
                if (m_Transmitters.Count != count)
                    Broadcast();
            }

            // Ids arrive in robot order, so they are sorted once at the end.
            m_LiveIDs.Sort();
        }

        private void OnTransmitterActiveChanged(Transmitter inTransmitter) {
            // Activation messages from other managers' transmitters are ignored.
            if (inTransmitter.manager != this)
                return;

            if (inTransmitter.isActive) {
                // The check keeps a repeated activation message from adding a duplicate.
                if (!m_ActiveTransmitters.Contains(inTransmitter))
                    m_ActiveTransmitters.Add(inTransmitter);
            } else {
                m_ActiveTransmitters.Remove(inTransmitter);
            }
        }

        #endregion // Live Mode
    }
}
