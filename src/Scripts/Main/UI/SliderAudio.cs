/*
 * Posts a pick-up audio event when a pointer presses on this object and a release event when it
 * lets go, both through an AudioObject obtained in Awake. The m_PickedUp flag pairs the two
 * events, so a repeated press or release without its opposite posts nothing.
 */
using Beaudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// Plays audio when something is picked up or put down.
    /// </summary>
    public class SliderAudio : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {

        /// <summary>
        /// AudioObject to play audio from.
        /// </summary>
        private AudioObject m_AudioObject;

        /// <summary>
        /// AudioEvent ID to trigger when the object is picked up.
        /// </summary>
        [SerializeField]
        private AudioEventID m_OnPickUp = AudioEventID.Null;

        /// <summary>
        /// AudioEvent ID to trigger when the object is put down.
        /// </summary>
        [SerializeField]
        private AudioEventID m_OnRelease = AudioEventID.Null;

        /// <summary>
        /// Is the object currently picked up?
        /// </summary>
        private bool m_PickedUp;
        private void Awake()
        {
            // The audio object has to exist before any pointer event, since both handlers pass it
            // to PostEvent.
            m_AudioObject = AudioObject.Require(this);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!m_PickedUp)
            {
                // The flag is set after posting, so a second press before a release is ignored.
                AudioEngine.PostEvent(m_OnPickUp, m_AudioObject);
                m_PickedUp = true;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (m_PickedUp)
            {
                AudioEngine.PostEvent(m_OnRelease, m_AudioObject);
                m_PickedUp = false;
            }
        }
    }
}
