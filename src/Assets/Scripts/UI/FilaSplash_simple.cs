/*
 * Plays a shorter splash: it fades in from black, starts the music, holds for m_TimeLoadNext real
 * seconds, then runs the same exit as the full splash. That exit fades out, loads the loader
 * scene, fades in and requests the main menu. Once skipping is allowed, Escape stops the splash
 * routine and starts the exit as a separate routine.
 */
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using Lorbetor.Rendering;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor
{
    public class FilaSplash_simple : MonoBehaviour {
        public AudioSource musicSource;
        [SerializeField] private float m_TimeLoadNext = 3f;
        private bool m_CanSkip = false;
        private Routine m_SplashRoutine;

        // Start is called before the first frame update
        void Start() {
            RenderFadePass.Fade(Color.black, 0f);
            m_SplashRoutine.Replace(this, SplashRoutine());
        }

        #region Update

        void Update() {
            if (m_CanSkip && Input.GetKeyDown(KeyCode.Escape)) {
              m_SplashRoutine.Stop();
              Routine.Start(this, LoadNextScene());
            }
        }

        #endregion // Update

        private IEnumerator SplashRoutine() {
            yield return Platform.Wait();
            // Skipping opens only after the platform wait, so Escape pressed during startup does
            // nothing.
            m_CanSkip = true;

            yield return 0.4f;

            RenderFadePass.Fade(Color.clear, 1f);

            yield return 0.6f;

            musicSource.Play();

            // This hold is measured in unscaled real seconds rather than the plain float waits
            // used above.
            yield return Routine.WaitRealSeconds(m_TimeLoadNext);
            yield return LoadNextScene();
        }

        IEnumerator LoadNextScene() {

            RenderFadePass.Fade(Color.black, 0.5f);
            yield return 0.5f;
            SceneManager.LoadScene(Singleton<SceneLoader>.I.config.loaderScenePath);
            RenderFadePass.Fade(Color.clear, 0.5f);
            yield return 0.5f;
            Singleton<SceneLoader>.I.LoadMainMenu();
        }
    }
}
