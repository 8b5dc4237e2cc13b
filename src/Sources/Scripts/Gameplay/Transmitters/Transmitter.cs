/*
 * Represents one transmitter: an ID, a name and a list of input-code actions, bound at runtime to
 * an InputDevice and optionally to a Hand. Activate binds the device. On the first activation it
 * also broadcasts ActiveChanged and starts a routine that moves state to Transmitting and
 * broadcasts StartedTransmitting. Deactivate clears the device, stops that routine (broadcasting
 * StoppedTransmitting if it had started) and releases the hand. Input queries combine the live
 * device with scriptedInput, while MergeData and CreateData move the name, the player-modified
 * flag and the actions to and from TransmitterData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using robocode;
using UnityEngine;
using BeauCast;

namespace Lorbetor {
    /// <summary>
    /// Transmitter.
    /// </summary>
    public class Transmitter {
        /// <summary>
        /// Message types broadcast on Messenger.Root, each carrying the transmitter as its payload.
        /// </summary>
        static public class Message {
            static public readonly MsgType<Transmitter> ActiveChanged = MsgType.Declare<Transmitter>("Transmitter.ActiveChanged").Immediate().Discard();
            static public readonly MsgType<Transmitter> StartedTransmitting = MsgType.Declare<Transmitter>("Transmitter.StartedTransmitting").Immediate().Discard();
            static public readonly MsgType<Transmitter> StoppedTransmitting = MsgType.Declare<Transmitter>("Transmitter.EndTransmitting").Immediate().Discard();
        }
        
        public const int ColorCount = 10;
        public const int IDCount = 10;

        private TransmitterID m_ID;
        private Routine m_Routine;
        private StringProperty m_Name = new StringProperty();
        private ListProperty<TransmitterAction> m_Actions = new ListProperty<TransmitterAction>();
        private Hand m_Hand;

        public TransmitterID id { get { return m_ID; } }
        public TransmitterCategory category { get { return TransmitterUtil.GetCategoryForID(m_ID); } }
        public StringProperty name { get { return m_Name; } }
        private InputDevice input { get; set; }
        public TransmitterManager manager { get; private set; }
        public bool playerModified { get; private set; }
        /// <summary>
        /// A second input source consulted alongside the live device: its values are ORed into
        /// GetInput and added into the axis queries.
        /// </summary>
        public IScriptedInputDevice scriptedInput;

        public bool isActive {
            get { return input != null; }
        }

        public bool ignoreInput {
            get; set;
        }

        public State state {
            get; private set;
        }

        public HotKeyCode hotKey {
            get; set;
        }

        public ListProperty<TransmitterAction> actions { get { return m_Actions; } }

        public Transmitter(TransmitterID inID, TransmitterManager inManager) {
            manager = inManager;
            m_ID = inID;
        }

        /// <summary>
        /// Copies each action's data into a new TransmitterAction, keeping the data's order.
        /// </summary>
        public Transmitter(TransmitterData inData, TransmitterManager inManager) {
            manager = inManager;
            m_ID = inData.id;
            m_Name.Value = inData.name;
            playerModified = inData.playerModified;

            for(int i = 0; i < inData.actions.Count; i++) {
                actions.Add(new TransmitterAction(inData.actions[i]));
            }
        }

        public void MarkPlayerModified() {
            playerModified = true;
        }

        #region Activation

        public void Activate(InputDevice inInput, Hand inHand) {
            if (inInput == null) {
                throw new NullReferenceException("Cannot active transmitter with null input.");
            }
            // Only a transition from inactive broadcasts and starts transmitting; activating an
            // already active transmitter just swaps the device and hand.
            bool bNotifyAll = input == null;

            input = inInput;
            m_Hand = inHand;

            if(m_Hand != null) {
                m_Hand.TransmitterActivated(this);
                // The hand remembers this ID in cachedTransmitterID, which Deactivate does not
                // clear.
                m_Hand.cachedTransmitterID = m_ID;
            }

            if(bNotifyAll) {
                Messenger.Root.Broadcast<Transmitter>(Message.ActiveChanged, this);

                StartTransmitting();
            }
        }

        public void Deactivate() {
            // Cleared before broadcasting so that ActiveChanged listeners see isActive as false.
            input = null;

            StopRoutine();

            if(Messenger.Root) {
                Messenger.Root.Broadcast<Transmitter>(Message.ActiveChanged, this);
            }
            
            if(m_Hand != null) {
                m_Hand.TransmitterDeactivated(this);
                m_Hand = null;
            }
        }

        #endregion // Activation

        /// <summary>
        /// Gets an input from this transmitter.
        /// </summary>
        public bool GetInput(int inCode) {
            // The live device is consulted only when input is not being ignored, and scripted
            // input alone can make the result true.
            return (!IgnoringInput() && input.Get(inCode)) || (scriptedInput?.Get(inCode) ?? false);
        }

        /// <summary>
        /// Gets an input axis from this transmitter.
        /// </summary>
        public float GetInputAxis(int inCode) {
            // The sum is clamped: live 0.8 plus scripted 0.5 gives 1.3, returned as 1; live -0.3
            // plus scripted 0.5 gives 0.2.
            return Mathf.Clamp((IgnoringInput() ? 0f : input.GetAxis(inCode)) + (scriptedInput?.GetValue(inCode) ?? 0f), -1, 1);
        }

        /// <summary>
        /// Gets an input axis from this transmitter, with deadzone.
        /// </summary>
        public float GetInputAxisWithDeadZone(int inCode) {
            // The scripted value passes through InputDevice.ApplyDeadZone before being added, so
            // both terms are dead-zoned before the clamp.
            return Mathf.Clamp((IgnoringInput() ? 0f : input.GetAxisWithDeadZone(inCode)) + InputDevice.ApplyDeadZone(scriptedInput?.GetValue(inCode) ?? 0f), -1, 1);
        }

        /// <summary>
        /// Whether to ignore inputs from this device.
        /// </summary>
        public bool IgnoringInput() {
            // Live input is ignored when the ignoreInput flag is set or when the bound hand is
            // holding something or hovering an interactable, but any active scripted input cancels
            // the ignore entirely.
            return (ignoreInput || (m_Hand != null && (!m_Hand.isEmpty || m_Hand.hoveringInteractable != null))) && !scriptedInput.Any();
        }

        #region Transmitting

        private void StartTransmitting() {
            // Non-hand devices become Transmitting immediately; hand devices stay Inactive until
            // the routine changes them.
            state = State.Inactive;

            if (!(input is HandInputDevice)) {
                state = State.Transmitting;
            }

            // Replace stops any earlier transmit routine before starting this one.
            m_Routine.Replace(TransmitRoutine());
        }

        private IEnumerator TransmitRoutine() {
            if (input is HandInputDevice) {
                // For hand devices, waits frame by frame until axis code 5 reads 0.05 or below,
                // then sets Transmitting; for every device type, StartedTransmitting is broadcast
                // only after this point.
                while (input.GetAxis(5) > 0.05f) {
                    yield return null;
                }

                state = State.Transmitting;
            }

            Messenger.Root.Broadcast(Message.StartedTransmitting, this);
        }

        public virtual void StopRoutine() {
            // StoppedTransmitting is sent only if the state had reached Transmitting, so stopping
            // during a hand device's wait broadcasts nothing and the pending StartedTransmitting
            // never follows.
            if (state == State.Transmitting && Messenger.Root) {
                Messenger.Root.Broadcast(Message.StoppedTransmitting, this);
            }

            state = State.Inactive;

            m_Routine.Stop();
        }

        #endregion // Transmitting

        #region Data

        /// <summary>
        /// Merges transmitter data with this one.
        /// Overwrites actions.
        /// </summary>
        public void MergeData(TransmitterData inData) {
            if(inData.id != id) {
                throw new Exception("Cannot merge transmitter data with differing IDs.");
            }

            // Set name
            if(string.IsNullOrEmpty(name.Value)) {
                // Reached only when the current name is null or empty, so an existing name always
                // wins over the data's name.
                name.Value = inData.name;
            }

            // playerModified only ever turns on here, never off.
            if(inData.playerModified) {
                playerModified = true;
            }

            // Actions matching an existing input code are merged in place. The others are
            // collected and appended after the loop, so they are never matched against later
            // entries: two data entries sharing a new input code become two separate actions.
            using(PooledList<TransmitterAction> newActions = PooledList<TransmitterAction>.Create()) {
                for(int i = 0; i < inData.actions.Count; i++) {
                    TransmitterActionData actionData = inData.actions[i];

                    TransmitterAction existingAction = actions.Find((a) => {
                        return a.inputCode.Value == actionData.inputCode;
                    });
                    if(existingAction == null) {
                        newActions.Add(new TransmitterAction(actionData));
                    } else {
                        existingAction.MergeData(actionData);
                    }
                }

                actions.AddRange(newActions);
            }
        }

        /// <summary>
        /// Constructs transmitter data from this transmitter.
        /// </summary>
        public TransmitterData CreateData(bool inIgnorePlayerModified) {
            // Passing true writes playerModified as false for the transmitter and for every
            // action.
            TransmitterData data = new TransmitterData(id, name.Value, !inIgnorePlayerModified && playerModified);

            for(int i = 0; i < actions.Count; i++) {
                data.actions.Add(actions[i].CreateData(inIgnorePlayerModified));
            }

            return data;
        }

        public override int GetHashCode() {
            return m_ID.GetHashCode();
        }

        /// <summary>
        /// Finds the first available KeyCode that this transmitter doesn't use.
        /// </summary>
        public KeyCode FindNextAvailableKeyCode() {
            // Returns the first allowed key code, in the collection's enumeration order, whose int
            // value no action uses as its input code. Returns (KeyCode)0 when every allowed code
            // is in use or the collection is empty.
            IReadOnlyCollection<KeyCode> keyCodes = manager.resources.allowedKeyCodes;
            KeyCode result = 0;

            foreach (KeyCode code in keyCodes) {
                int inputCode = (int)code;
                if (m_Actions.FindIndex((a) => {
                    return a.inputCode.Value == inputCode;
                }) == -1) {
                    result = code;
                    break;
                }
            }

            return result;
        }

        #endregion // Data

        #region Types

        /// <summary>
        /// Transmitter state.
        /// </summary>
        public enum State {
            Inactive,
            Transmitting,
            SendingInputMessages
        }

        #endregion // Types
    }

    /// <summary>
    /// Serialized input code property.
    /// </summary>
    [Serializable]
    public class InputCodeProperty : Property<int> {
        public InputCodeProperty() { }
        public InputCodeProperty(int inValue) : base(inValue) { }
    }
}
