/*
 * Describes one slot of a transmitter's action list: the transmitter, the input code and its
 * metadata, and an optional action, with a state that is derived on every read.
 */
using System;

namespace Lorbetor
{
    public struct TransmitterActionHandle
    {
        public static readonly TransmitterActionHandle Null = new TransmitterActionHandle();

        public enum State
        {
            Empty,
            Adding,
            Added
        }

        public Transmitter transmitter;
        public Int32 inputCode;
        public InputCodePropertyMetadata inputCodeMetadata;
        public TransmitterAction action;

        public State state
        {
            get
            {
                State state = State.Empty;
                if (action != null)
                {
                    // An action not yet in transmitter.actions is still being added. transmitter
                    // must be non-null whenever action is set.
                    state = transmitter.actions.IndexOf(action) == -1 ? State.Adding : State.Added;
                }

                return state;
            }
        }
    }
}
