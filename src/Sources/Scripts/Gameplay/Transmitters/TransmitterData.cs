/*
 * Holds what is saved for a transmitter and for each of its actions, and reads or writes both
 * through BeauData's Serializer under fixed keys at version 1. The transmitter writes its actions
 * as an object array of TransmitterActionData, so each action serializes itself inside its
 * parent's data.
 */
using System;
using System.Collections.Generic;
using BeauData;

namespace Lorbetor {
    /// <summary>
    /// Saved data for a transmitter: its id, name and actions.
    /// </summary>
    [Serializable]
    public struct TransmitterData : ISerializedObject, ISerializedVersion {
        public TransmitterID id;
        public string name;
        public bool playerModified;
        /// <summary>
        /// A copy of this struct shares this list with the original, so editing the actions of a
        /// copy edits both.
        /// </summary>
        public List<TransmitterActionData> actions;

        public TransmitterData(TransmitterID inID, string inName, bool inPlayerModified) {
            id = inID;
            name = inName;
            playerModified = inPlayerModified;
            // Only this constructor creates the list; a default value has null actions until
            // Serialize runs.
            actions = new List<TransmitterActionData>();
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer) {
            ioSerializer.Enum("id", ref id);
            ioSerializer.Serialize("name", ref name, string.Empty);
            ioSerializer.Serialize("playerModified", ref playerModified);
            ioSerializer.ObjectArray("actions", ref actions);
            // Data without actions comes back with an empty list, so readers never see null here.
            if (actions == null)
                actions = new List<TransmitterActionData>();
        }

        #endregion // ISerializedObject
    }

    /// <summary>
    /// Saved data for a transmitter action: an input code with a name.
    /// </summary>
    [Serializable]
    public struct TransmitterActionData : ISerializedObject, ISerializedVersion {
        public int inputCode;
        public string name;
        public bool playerModified;

        public TransmitterActionData(int inInputCode, string inName, bool inPlayerModified) {
            inputCode = inInputCode;
            name = inName;
            playerModified = inPlayerModified;
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer) {
            ioSerializer.Serialize("inputCode", ref inputCode);
            ioSerializer.Serialize("name", ref name, string.Empty);
            ioSerializer.Serialize("playerModified", ref playerModified);
        }

        #endregion // ISerializedObject
    }
}
