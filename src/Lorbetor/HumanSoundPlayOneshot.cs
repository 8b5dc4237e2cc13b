/*
 * When Play is called, posts the configured audio event on this object's audio object; an event of
 * Null makes Play do nothing.
 */
using Beaudio;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Plays one audio event from this object.
    /// </summary>
    public class HumanSoundPlayOneshot : MonoBehaviour
    {
        [SerializeField] private AudioEventID m_Event = AudioEventID.Null;

        private AudioObject m_AudioObject;

        /// <summary>
        /// Plays the event.
        /// </summary>
        public void Play()
        {
            if (m_Event == AudioEventID.Null)
                return;

            // Fetched on the first Play and reused for later ones.
            if (m_AudioObject == null)
                m_AudioObject = AudioObject.Require(this);
            AudioEngine.PostEvent(m_Event, m_AudioObject);
        }
    }
}
