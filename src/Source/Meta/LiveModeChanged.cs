/*
 * Raises onLiveMode or onEditMode from the Playspace live-mode message. On every enable it also
 * fires once with the current Playspace.liveMode, so listeners match the state without waiting for
 * a change.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor {
    public class LiveModeChanged : MonoBehaviour {
        public UnityEvent onLiveMode;
        public UnityEvent onEditMode;

        private Messenger m_Messenger;

        private void OnEnable() {
            if (!m_Messenger) {
                m_Messenger = Messenger.Require(this);
            }

            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            OnLiveModeChanged(Playspace.liveMode);
        }

        private void OnDisable() {
            // Deregistration is skipped when the root messenger is already gone.
            if (m_Messenger && Messenger.Root) {
                m_Messenger.Deregister<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            }
        }

        private void OnLiveModeChanged(bool inLive) {
            if (inLive) {
                onLiveMode.Invoke();
            } else {
                onEditMode.Invoke();
            }
        }
    }
}
