/*
 * Generic objective that completes when a chosen message arrives carrying an argument equal to
 * m_Match; the InventoryID version fixes the argument type for the inspector.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor {
    public class InventoryIDMessageObjective : MessageArgsObjective<InventoryID> { }

    /// <summary>
    /// Objective that requires a specific message to be received, specifying an argument value.
    /// </summary>
    public abstract class MessageArgsObjective<T> : TutorialObjective
    {
        [Header("Message")]
        [SerializeField, Internal.FilterByFlag(Internal.MsgFlags.Argument, Internal.MsgFlags.None)]
        private MsgType m_MessageID = MsgType.Null;
        [SerializeField] private T m_Match;
        
        public MsgType messageID
        {
            get { return m_MessageID; }
        }

        protected override void OnStartListening()
        {
            // The typed Register means the message's argument is passed to OnMessage as a T.
            Messenger.Root.Register<T>(m_MessageID, OnMessage);
        }

        protected override void OnStopListening()
        {
            if (Messenger.Root)
                Messenger.Root.Deregister<T>(m_MessageID, OnMessage);
        }

        protected virtual void OnMessage(T inValue)
        {
            // Uses Equals, so value types such as InventoryID compare by value. Subclasses may
            // override this test.
            if (inValue.Equals(m_Match))
                Complete();
        }
    }
}
