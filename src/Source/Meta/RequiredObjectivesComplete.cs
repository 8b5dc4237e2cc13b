/*
 * Invokes onComplete whenever the required-objectives message reports completion, and ignores
 * incomplete reports. It listens only while enabled and does not fire on enable. The messenger is
 * created on first enable and deregistered on disable unless the root messenger is gone.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor {
    public class RequiredObjectivesComplete : MonoBehaviour {
        public UnityEvent onComplete;

        private Messenger m_Messenger;

        private void OnEnable() {
            if (!m_Messenger) {
                m_Messenger = Messenger.Require(this);
            }

            m_Messenger.Register<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, OnRequiredObjectivesComplete);
        }

        private void OnDisable() {
            if (m_Messenger && Messenger.Root) {
                m_Messenger.Deregister<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, OnRequiredObjectivesComplete);
            }
        }

        private void OnRequiredObjectivesComplete(ObjectiveResults inResults) {
            if (inResults.IsCompleted()) {
                onComplete.Invoke();
            }
        }
    }
}
