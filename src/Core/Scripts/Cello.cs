/*
 * Plays cello music while a bow object moves fast enough close to this instrument during live
 * mode. Each frame Update measures the bow's distance and squared speed. Starting to play unpauses
 * the clip and fades the volume up; a slow or distant bow starts a grace period that fades out and
 * pauses. Both fades share the m_gracePeriod handle, so Replace always swaps one for the other.
 * Live-mode changes from the Messenger prime or stop the audio.
 */
using System.Collections;
using UnityEngine;
using BeauRoutine;
using BeauCast;

namespace Lorbetor
{
    public class Cello : MonoBehaviour
    {
        public AudioSource celloAudioSource;
        public AudioClip celloMusic;
        public ParticleSystem particles;
        public float bowDistance = 6;
        public float velocityTrigger = 2;
        public float gracePeriodTime = 1;
        public float minPitch = 0.5f;
        public float maxPitch = 1;

        private bool m_isPlayingMusic;
        private Routine m_gracePeriod;
        public GameObject bow;

        private Messenger m_Messenger;

        // Start is called before the first frame update
        void Start()
        {
            celloAudioSource.clip = celloMusic;
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }
        /// <summary>
        /// Maps x linearly from the range x1..x2 onto y1..y2, so x1 must differ from x2. Example:
        /// Map(5, 0, 10, 0.5, 1) has slope 0.05 and intercept 0.5, giving 0.75.
        /// </summary>
        public float Map(float x, float x1, float x2, float y1, float y2)
        {
            float m = (y2 - y1) / (x2 - x1);
            float c = y1 - m * x1;

            return m * x + c;
        }

        // Update is called once per frame
        void Update()
        {
            float collisionDistance = Vector3.Distance(transform.position, bow.transform.position);

            // outside distance
            if (collisionDistance > bowDistance)
            {
                if (Playspace.liveMode && m_isPlayingMusic)
                {
                    // StartGracePeriod clears m_isPlayingMusic at once, so this branch runs only
                    // on the first out-of-range frame and not on every frame.
                    m_gracePeriod.Replace(this, StartGracePeriod());

                    if (!particles.isPlaying)
                    {
                        particles.Play();
                    }
                }
            }
            // within distance
            else
            {
                // This is squared speed, so velocityTrigger is compared in squared units. The
                // default of 2 needs a speed above about 1.41.
                float velocity = bow.GetComponent<Rigidbody>().velocity.sqrMagnitude;
                // fast enough
                if (velocity > velocityTrigger)
                {
                    // play music
                    if (m_isPlayingMusic == false)
                    {
                        m_gracePeriod.Stop();
                        m_gracePeriod.Replace(this, VolumeUp());
                        celloAudioSource.UnPause();
                        m_isPlayingMusic = true;

                        
                    }
                }
                // not fasst enough
                else
                {
                    // stop music
                    if (m_isPlayingMusic == true)
                    {
                        m_gracePeriod.Replace(this, StartGracePeriod());
                    }
                }
            }
        }
        private void OnLiveModeChanged(bool inLive)
        {
            if (inLive)
            {
                // Calling Play then Pause leaves the clip loaded and paused at its start, so the
                // UnPause in Update resumes it from there.
                celloAudioSource.Play();
                celloAudioSource.Pause();
            }
            else
            {
                celloAudioSource.Stop();
                m_gracePeriod.Stop();
                particles.Stop();
            }
        }

        IEnumerator VolumeUp()
		{
            yield return TweenShortcuts.VolumeTo(celloAudioSource, 1.0f, 0.1f);
        }
        IEnumerator StartGracePeriod()
        {
            // The flag is cleared before the fade, so Update can restart play while the volume is
            // still falling.
            m_isPlayingMusic = false;
            yield return TweenShortcuts.VolumeTo(celloAudioSource, 0.0f, gracePeriodTime);
            celloAudioSource.Pause();
            particles.Stop();
        }
    }
}
