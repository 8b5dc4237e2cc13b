/*
 * Toggles a TV screen object on and off whenever any collider enters this trigger or ToggleTV is
 * called, and forces the screen off when live mode ends.
 */
using UnityEngine;
using BeauCast;

namespace Lorbetor {
    public class TV_Remote : MonoBehaviour
    {
        public GameObject TVScreen;
        private Messenger m_Messenger;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
            
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        /// <summary>
        /// Any collider, trigger or solid, toggles the screen, so two entries in a row return it to
        /// where it started.
        /// </summary>
        private void OnTriggerEnter(Collider other) {
            ToggleTV();
        }

        public void ToggleTV() {
            TVScreen.SetActive(!TVScreen.activeSelf);
        }

        private void OnLiveModeChanged(bool inLive) {
            if(!inLive) {
                TVScreen.SetActive(false);
            }

        }

    }
}
