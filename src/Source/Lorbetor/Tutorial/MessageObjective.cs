/*
 * Objective that completes when a chosen argument-free message arrives, listening only between
 * start and stop.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Objective that requires a specific message to be received.
    /// </summary>
    public class MessageObjective : TutorialObjective
    {
        [Header("Message")]
        [SerializeField, Internal.FilterByFlag(Internal.MsgFlags.Argument, Internal.MsgFlags.None)]
        private MsgType m_MessageID = MsgType.Null;
        
        public MsgType messageID
        {
            get { return m_MessageID; }
        }

        protected override void OnStartListening()
        {
            Messenger.Root.Register(m_MessageID, OnMessage);
        }

        protected override void OnStopListening()
        {
            // Skipped when the root messenger no longer exists, which avoids touching a missing
            // messenger while stopping.
            if (Messenger.Root)
                Messenger.Root.Deregister(m_MessageID, OnMessage);
        }
        
        private void OnMessage()
        {
            Complete();
        }
    }
}
