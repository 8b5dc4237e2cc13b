/*
 * Identifies one signal binding by transmitter, input code and sent signal, serialized at version
 * 1 under the keys transmitter, input and signal. Equality compares all three fields. The hash
 * uses only the transmitter and input, through TransmitterUtil.GetSignalID.
 */
using System;
using BeauData;

namespace Lorbetor
{
    /// <summary>
    /// One signal a controllable part listens to: an input of a transmitter, and the signal it sends.
    /// Its hash code is the transmitter's signal id for the input.
    /// </summary>
    [Serializable]
    public struct SignalData : ISerializedObject, ISerializedVersion, IEquatable<SignalData>
    {
        public TransmitterID transmitterID;
        public int inputCode;
        public int signal;

        public SignalData(TransmitterID inTransmitterID, int inInputCode, int inSignal)
        {
            transmitterID = inTransmitterID;
            inputCode = inInputCode;
            signal = inSignal;
        }

        #region ISerializedObject

        public ushort Version { get { return 1; } }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Enum("transmitter", ref transmitterID);
            ioSerializer.Serialize("input", ref inputCode);
            ioSerializer.Serialize("signal", ref signal);
        }

        #endregion // ISerializedObject

        public bool Equals(SignalData other)
        {
            return transmitterID.Equals(other.transmitterID) && inputCode == other.inputCode && signal == other.signal;
        }

        public override bool Equals(object obj)
        {
            return obj is SignalData && Equals((SignalData) obj);
        }

        /// <summary>
        /// Leaving signal out still keeps equal values at equal hashes. Bindings that differ only
        /// in signal share a hash but stay unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return TransmitterUtil.GetSignalID(transmitterID, inputCode);
        }

        /// <summary>
        /// Both operators defer to Equals, so they compare all three fields.
        /// </summary>
        static public bool operator ==(SignalData a, SignalData b) { return a.Equals(b); }
        static public bool operator !=(SignalData a, SignalData b) { return !a.Equals(b); }
    }
}
