/*
 * Holds one transmitter action: an input code, a display name and a player-modified flag,
 * convertible to and from TransmitterActionData. Transmitter matches actions by input code, either
 * merging data into an existing action or constructing a new one, and CreateData writes the action
 * back out.
 */
using System;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Transmitter action.
    /// </summary>
    public class TransmitterAction {
        private InputCodeProperty m_InputCode = new InputCodeProperty(0);
        private StringProperty m_Name = new StringProperty();

        #region Properties

        public InputCodeProperty inputCode {
            get { return m_InputCode; }
        }

        public StringProperty name {
            get { return m_Name; }
        }

        public bool playerModified {
            get; private set;
        }

        #endregion // Properties

        public TransmitterAction(int inInputCode, string inName, bool inPlayerModified) {
            inputCode.Value = inInputCode;
            name.Value = inName;
            playerModified = inPlayerModified;
        }

        public TransmitterAction(TransmitterActionData inData) {
            inputCode.Value = inData.inputCode;
            name.Value = inData.name;
            playerModified = inData.playerModified;
        }

        public void MarkPlayerModified() {
            playerModified = true;
        }

        /// <summary>
        /// Merges action data with this action.
        /// </summary>
        public void MergeData(TransmitterActionData inData) {
            // Throws unless the input codes are equal; Transmitter.MergeData calls this only after
            // matching the codes.
            if(inputCode.Value != inData.inputCode) {
                throw new Exception("Cannot merge action data with differing input codes.");
            }

            // The existing name is kept unless it is null or empty.
            if(string.IsNullOrEmpty(name.Value)) {
                name.Value = inData.name;
            }

            // The flag is sticky: incoming data can set it but never clear it.
            if(inData.playerModified) {
                playerModified = true;
            }
        }

        /// <summary>
        /// Constructs action data from this action.
        /// </summary>
        public TransmitterActionData CreateData(bool inIgnorePlayerModified) {
            // Passing true writes playerModified as false regardless of the stored flag.
            return new TransmitterActionData(inputCode.Value, name.Value, !inIgnorePlayerModified && playerModified);
        }
    }
}
