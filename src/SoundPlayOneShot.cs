/*
 * Plays a clip picked at random from the list through the required AudioSource, with a random
 * volume and pitch each time; with no clips it does nothing.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Plays one of its clips, picked at random, with a random volume and pitch.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class SoundPlayOneShot : MonoBehaviour
    {
        [SerializeField] private AudioClip[] m_Clips = null;
        [SerializeField] private float m_VolumeMin = 1f;
        [SerializeField] private float m_VolumeMax = 1f;
        [SerializeField] private float m_PitchMin = 1f;
        [SerializeField] private float m_PitchMax = 1f;

        private AudioSource m_Source;

        /// <summary>
        /// Plays a clip.
        /// </summary>
        public void Play()
        {
            if (m_Clips == null || m_Clips.Length == 0)
                return;

            // The source is found on the first play and cached.
            if (m_Source == null)
                m_Source = GetComponent<AudioSource>();

            // The integer Range excludes its maximum, so any index from 0 to Length - 1 can come
            // out.
            m_Source.clip = m_Clips[Random.Range(0, m_Clips.Length)];
            m_Source.volume = Random.Range(m_VolumeMin, m_VolumeMax);
            m_Source.pitch = Random.Range(m_PitchMin, m_PitchMax);
            m_Source.Play();
        }
    }
}
