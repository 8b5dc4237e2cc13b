/*
 * Raises onPaused or onUnpaused from the Playspace paused message. On every enable it also fires
 * once with the current Playspace.paused, so listeners start in the right state. Registration is
 * renewed on each enable and dropped on disable unless the root messenger is gone.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor {
    public class PausedChanged : MonoBehaviour {
        public UnityEvent onPaused;
        public UnityEvent onUnpaused;

        private Messenger m_Messenger;

        private void OnEnable() {
            if (!m_Messenger) {
                m_Messenger = Messenger.Require(this);
            }

            m_Messenger.Register<bool>(Playspace.Message.PausedChanged, OnPausedChanged);
            OnPausedChanged(Playspace.paused);
        }

        private void OnDisable() {
            if (m_Messenger && Messenger.Root) {
                m_Messenger.Deregister<bool>(Playspace.Message.PausedChanged, OnPausedChanged);
            }
        }

        private void OnPausedChanged(bool inLive) {
            if (inLive) {
                onPaused.Invoke();
            } else {
                onUnpaused.Invoke();
            }
        }
    }
}
