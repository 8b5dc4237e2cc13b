/*
 * Starts the menu music when the playspace reports that live mode turned on, and fades it out over
 * m_FadeDuration when this component is disabled. The listener is registered through a messenger
 * in Awake.
 */
using Beaudio;
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    public class MainMenuMusic : MonoBehaviour
    {
        [SerializeField]
        private AudioEventID m_MenuMusic = AudioEventID.Null;
        [SerializeField]
        private float m_FadeDuration = 0.5f;

        private AudioHandle m_Music;
        private Messenger m_Messenger;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<bool>(Lorbetor.Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void OnLiveModeChanged(bool inLive)
        {
            // Only a true value posts the music event; false leaves the current music playing.
            if (inLive)
            {
                m_Music = AudioEngine.PostEvent(m_MenuMusic, AudioObject.Require(this));
            }
        }

        private void OnDisable()
        {
            m_Music.Stop(m_FadeDuration);
        }
    }
}
