/*
 * Describes one legacy input binding, made of a transmitter colour, a set of input flags and a
 * reverse switch. It also converts lists of these bindings into the signal bindings that parts use
 * now. Upgrade expands each binding into one signal per set flag.
 */
using BeauData;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Input data.
    /// </summary>
    [Serializable]
    public struct InputData : ISerializedObject, ISerializedVersion {
        public TransmitterColor transmitterColor;
        public InputFlags flags;
        public bool isReverse;

        /// <summary>
        /// True only when every bit of inFlag is set in flags; a zero inFlag always returns true.
        /// </summary>
        public bool GetFlag(InputFlags inFlag) {
            return (flags & inFlag) == inFlag;
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer) {
            ioSerializer.Enum("color", ref transmitterColor);
            ioSerializer.Enum("flags", ref flags);
            ioSerializer.Serialize("rev", ref isReverse);
        }

        #endregion // ISerializedObject
    
        /// <summary>
        /// Clears outSignals, then adds one SignalData for each set bit among the low six flag bits
        /// of each input. All entries from one input share its transmitter id and carry a signal of
        /// 1 when reversed or 0 otherwise. Example: an input with two of those bits set and
        /// isReverse true adds two entries with signal 1. Bits above the sixth are ignored.
        /// </summary>
        static public void Upgrade(List<InputData> inInputs, ListProperty<SignalData> outSignals) {
            outSignals.Clear();
            for (int i = 0; i < inInputs.Count; i++) {
                InputData data = inInputs[i];

                int signalInput = data.isReverse ? 1 : 0;
                TransmitterID transmitterID = TransmitterUtil.GetIDForColor(data.transmitterColor);
                for (int j = 0; j <= 5; j++) {
                    InputFlags code = (InputFlags) (1 << j);
                    if ((code & data.flags) != 0) {
                        int inputCode = (int) GetHandInputCode(code);
                        outSignals.Add(new SignalData() { transmitterID = transmitterID, inputCode = inputCode, signal = signalInput });
                    }
                }
            }
        }

        /// <summary>
        /// Maps a single flag to its hand input code; combined or unknown flags give the default
        /// code.
        /// </summary>
        static private HandInputCode GetHandInputCode(InputFlags inFlag) {
            switch (inFlag) {
                case InputFlags.Left: return HandInputCode.Left;
                case InputFlags.Right: return HandInputCode.Right;
                case InputFlags.Up: return HandInputCode.Up;
                case InputFlags.Down: return HandInputCode.Down;
                case InputFlags.Trigger: return HandInputCode.Trigger;
                case InputFlags.MenuButton: return HandInputCode.MenuButton;
                default: return default(HandInputCode);
            }
        }
    }
}
