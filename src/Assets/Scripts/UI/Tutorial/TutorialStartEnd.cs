/*
 * Passes tutorial start and end messages from the root Messenger to the UnityEvents set in the
 * inspector, while enabled. The message payloads are ignored. On disable it deregisters only if
 * Messenger.Root still exists, for example when the scene is being torn down.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor {
    public class TutorialStartEnd : MonoBehaviour {
        public UnityEvent onStarted;
        public UnityEvent onEnded;

        private void OnEnable() {
            Messenger.Root.Register<System.Guid>(TutorialController.Message.Started, OnStarted);
            Messenger.Root.Register<TutorialController.Message.EndArgs>(TutorialController.Message.Ended, OnEnded);
        }

        private void OnDisable() {
            if (Messenger.Root) {
                Messenger.Root.Deregister<System.Guid>(TutorialController.Message.Started, OnStarted);
                Messenger.Root.Deregister<TutorialController.Message.EndArgs>(TutorialController.Message.Ended, OnEnded);
            }
        }

        private void OnStarted(System.Guid inTutorialKey) {
            onStarted.Invoke();
        }

        private void OnEnded(TutorialController.Message.EndArgs inArgs) {
            onEnded.Invoke();
        }
    }
}
