/*
 * Tutorial objective that completes when a transmitter becomes active: any transmitter when m_Id
 * is Null, otherwise only the one with that ID. It listens on the root messenger for ActiveChanged
 * messages only between OnStartListening and OnStopListening.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor {
    public class ActivateTransmitterObjective : TutorialObjective
    {
        [Header("Transmitter")]
        [SerializeField] private TransmitterID m_Id = TransmitterID.Null;

        protected override void OnStartListening()
        {
            Messenger.Root.Register<Transmitter>(Transmitter.Message.ActiveChanged, OnTransmitterActiveChanged);
        }

        protected override void OnStopListening()
        {
            // Deregistration is skipped when the root messenger is gone.
            if (Messenger.Root)
                Messenger.Root.Deregister<Transmitter>(Transmitter.Message.ActiveChanged, OnTransmitterActiveChanged);
        }

        private void OnTransmitterActiveChanged(Transmitter inTransmitter)
        {
            // The message also arrives on deactivation, so only the active state counts.
            if (inTransmitter.isActive)
            {
                if (m_Id == TransmitterID.Null || inTransmitter.id == m_Id)
                    Complete();
            }
        }
    }
}
