/*
 * Plays a timed splash. The screen starts black and fades in, then a sprite mask's alpha cutoff is
 * tweened to reveal a logo while music plays. A physics body is then launched and spun before the
 * scene fades out. The sequence and the skip path share one Routine handle, so pressing Escape
 * replaces the running splash with the exit sequence. LoadNextScene fades to black, loads the
 * loader scene, fades back in and asks the SceneLoader singleton for the main menu.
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
    public class FilaSplash : MonoBehaviour {
        private Material _logoMat;
        public AudioSource musicSource;
        public Rigidbody filabee;
        public Transform mountsPrefab;
        public Curve logoAnimCurve;

        public float upForce = 60f;
        public float rightForce = 60f;
        public float logoAnimateSpeed = 2f;
        /// <summary>
        /// Set once the platform wait finishes and cleared before the exit, so Escape works only
        /// during the visible part and cannot start the exit twice.
        /// </summary>
        private bool m_CanSkip = false;
        public SpriteMask spriteMask;
        private Routine m_SplashRoutine;
        public AudioSource m_TrumpetAudio;

        // Start is called before the first frame update
        void Start() {
            RenderFadePass.Fade(Color.black, 0f);
            filabee.gameObject.SetActive(false);
            // A cutoff of 1 hides the masked logo until the tween lowers it.
            spriteMask.alphaCutoff = 1f;
            spriteMask.gameObject.SetActive(false);
            m_SplashRoutine.Replace(this, SplashRoutine(0.05f, 30f));
        }

        #region Update

        void Update() {
            if (m_CanSkip && Input.GetKeyDown(KeyCode.Escape)) {
              m_CanSkip = false;
              m_SplashRoutine.Replace(this, LoadNextScene());
            }
        }

        #endregion // Update

        private IEnumerator SplashRoutine(float aValue, float aTime) {
            yield return Platform.Wait();
            m_CanSkip = true;

            RenderFadePass.Fade(Color.clear, 1f);

            yield return 1.5f;

            musicSource.Play();
            spriteMask.gameObject.SetActive(true);
            // Lowering the cutoff from 1 to 0.001 over logoAnimateSpeed seconds, shaped by
            // logoAnimCurve, gradually reveals the logo. The routine waits for the tween to finish
            // before going on.
            yield return Tween.Float(1f, 0.001f, (_currAlpha) => { spriteMask.alphaCutoff = _currAlpha; },
                                                    logoAnimateSpeed)
                                .Ease(logoAnimCurve);
            filabee.gameObject.SetActive(true);
            m_TrumpetAudio.Play();
            filabee.isKinematic = false;
            // A single impulse is applied at the body's own position, so it adds no spin. It
            // pushes 50 along -Z, plus upForce up and rightForce right, which are 60 each by
            // default.
            filabee.AddForceAtPosition(Vector3.forward * -50f + (Vector3.up * upForce) + (Vector3.right * rightForce), filabee.transform.position,
                                          ForceMode.Impulse);
            yield return 0.8f;
            // The int overload of Random.Range excludes its maximum, so each axis gets a value
            // from -5 to 4.
            filabee.AddTorque(new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5)),
                              ForceMode.Impulse); //Add Spin 
            m_CanSkip = false;
            yield return LoadNextScene();
        }

        IEnumerator LoadNextScene() {

            RenderFadePass.Fade(Color.black, 0.5f);
            yield return 0.5f;
            SceneManager.LoadScene(Singleton<SceneLoader>.I.config.loaderScenePath);
            // This fade starts right after the load request, so the loader scene is revealed over
            // 0.5 s before the main menu is requested.
            RenderFadePass.Fade(Color.clear, 0.5f);
            yield return 0.5f;
            Singleton<SceneLoader>.I.LoadMainMenu();
        }
    }
}
