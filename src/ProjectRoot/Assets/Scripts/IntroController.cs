/*
 * Plays a timed intro that Escape can skip. Play starts a coroutine that waits m_Duration seconds
 * and then ends the intro, while Skip ends it at once. Both end through Stop, which cancels the
 * coroutine and removes the hot-key context and listener, and then invoke onEnded. Update takes
 * the hot keys early, once the active player is in theatre mode. That way an Escape pressed before
 * Play is remembered in m_SkipOnPlay and applied as soon as Play runs.
 */
using System.Collections;
using BeauUtil;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor {
    /// <summary>
    /// The level's intro: a camera shot that plays for its duration, then ends.
    /// The player can skip it with the Escape hot key, from the first frame it is watched (before the hot keys are read).
    /// </summary>
    [DefaultExecutionOrder(-101)]
    public class IntroController : MonoBehaviour, IHotKeyContext {
        #region Inspector

        [SerializeField] private Camera m_IntroCamera = null;
        [SerializeField, Tooltip("Seconds the intro plays")] private float m_Duration = 5f;
        [SerializeField] private UnityEvent m_OnEnded = new UnityEvent();

        #endregion // Inspector

        private Coroutine m_Playing;
        private bool m_HasKeys;
        /// <summary>
        /// Set only by a Skip that comes while keys are held but nothing is playing; Stop clears
        /// it.
        /// </summary>
        private bool m_SkipOnPlay;

        /// <summary>
        /// Camera the intro is seen through.
        /// </summary>
        public Camera introCamera {
            get { return m_IntroCamera; }
        }

        /// <summary>
        /// Called when the intro ends or is skipped.
        /// </summary>
        public UnityEvent onEnded {
            get { return m_OnEnded; }
        }

        /// <summary>
        /// Plays the intro from its start.
        /// </summary>
        public void Play() {
            // Read before Stop, because Stop clears the flag. Stop also removes the listener taken
            // in Update, so TakeKeys adds it again once rather than twice.
            bool skip = m_SkipOnPlay;
            Stop();
            TakeKeys();
            m_Playing = StartCoroutine(PlayRoutine());
            if (skip) {
                Skip();
            }
        }

        /// <summary>
        /// Ends the intro now; watched before it plays (its session's preload), as soon as it plays.
        /// </summary>
        public void Skip() {
            if (m_Playing == null) {
                m_SkipOnPlay = m_HasKeys;
                return;
            }
            Stop();
            m_OnEnded.Invoke();
        }

        private IEnumerator PlayRoutine() {
            yield return new WaitForSeconds(m_Duration);
            // Cleared first so that Stop does not try to stop the coroutine that is running this
            // code.
            m_Playing = null;
            Stop();
            m_OnEnded.Invoke();
        }

        private void Update() {
            // its session shows it from its first frame (the theatre), and plays it after its preload routine
            if (!m_HasKeys && PlayerManager.activePlayer != null && PlayerManager.activePlayer.inTheatreMode) {
                TakeKeys();
            }
        }

        private void TakeKeys() {
            m_HasKeys = true;
            HotKeyManager hotKeys = Singleton<HotKeyManager>.I;
            hotKeys.PushContext(this);
            hotKeys.AddListener(HotKeyCode.Escape, HotKeyEvent.Down, Skip, this);
        }

        private void Stop() {
            if (m_Playing != null) {
                StopCoroutine(m_Playing);
                m_Playing = null;
            }
            m_HasKeys = false;
            m_SkipOnPlay = false;
            // Skips the hot-key cleanup when the manager no longer exists, as when this is
            // disabled after the manager is gone.
            if (Singleton<HotKeyManager>.Exists) {
                HotKeyManager hotKeys = Singleton<HotKeyManager>.I;
                hotKeys.RemoveListener(HotKeyCode.Escape, HotKeyEvent.Down, Skip, this);
                hotKeys.RemoveContext(this);
            }
        }

        private void OnDisable() {
            Stop();
        }
    }
}
