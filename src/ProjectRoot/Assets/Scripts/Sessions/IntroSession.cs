/*
 * Intro cutscene session. It hides the build robot, pauses autosave and scripts, and puts the
 * player in theater mode on the intro camera in live mode. It may load a preloaded robot behind a
 * black fade, and only after that does it play the intro. When the intro ends it asks
 * ChallengeManager for the tutorial step, and EndSession undoes each change made in BeginSession.
 */
using System.Collections;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using Lorbetor.Rendering;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor {
    public sealed class IntroSession : ISession {
        private IntroController m_Controller;
        private ChallengeMetadata m_Metadata;
        /// <summary>
        /// Set by SpawnPreloadRobot when a robot is preloaded; only then is X-ray turned off for
        /// the intro and back on after it.
        /// </summary>
        private bool m_ManageXRays;

        public IntroSession(IntroController inController, ChallengeMetadata inMetadata) {
            m_Controller = inController;
            m_Metadata = inMetadata;
        }

        void ISession.BeginSession() {
            RobotManager robotManager = Singleton<RobotManager>.I;
            if (robotManager.buildRobot) {
                robotManager.buildRobot.gameObject.SetActive(false);
            }

            robotManager.SetAutosaveEnabled(false);

            robotManager.scriptManager.Disable();

            PlayerManager.activePlayer.StartTheaterMode(m_Controller.introCamera);

            Playspace.SetLiveMode(true, true);

            // Added before Play and removed in EndSession.
            m_Controller.onEnded.AddListener(OnIntroEnded);

            Routine.Start(SpawnPreloadRobot()).OnComplete(() => {
                if (m_ManageXRays) {
                    Messenger.Root.Broadcast(XRayRod.Message.SetXRay, false);
                }
                m_Controller.Play();
            });
        }

        /// <summary>
        /// Does nothing without a preloaded robot name, so the intro starts at once. Otherwise the
        /// load starts only inside the metadata cache callback. The routine waits until that
        /// callback has stored the future, then waits on the load itself before fading back in over
        /// 0.2 s.
        /// </summary>
        private IEnumerator SpawnPreloadRobot() {
            string outOfTutorialRobot;
            if (m_Metadata.preloadedRobotNameOption.TryGetValue(out outOfTutorialRobot)) {
                m_ManageXRays = true;
                RenderFadePass.Fade(Color.black, 0f);
                string path = IOUtil.LorbetorRepairRobotsDirectory + "/" + outOfTutorialRobot + ".lorbetor";
                Future<bool> future = null;
                Singleton<RobotManager>.I.metadataCache.Get(path, inLorbetorMeta => {
                    future = Singleton<RobotManager>.I.Load(path, inLorbetorMeta, false, false, false);
                });
                yield return Routine.WaitCondition(() => future != null);
                yield return future;
                RenderFadePass.Fade(Color.clear, 0.2f);
            }
        }

        void ISession.EndSession() {
            Playspace.SetLiveMode(false, true);

            PlayerManager.activePlayer.EndTheaterMode(m_Controller.introCamera);

            RobotManager robotManager = Singleton<RobotManager>.I;
            robotManager.SetAutosaveEnabled(true);
            robotManager.buildRobot?.gameObject.SetActive(true);

            robotManager.scriptManager.Enable();
            m_Controller.onEnded.RemoveListener(OnIntroEnded);
        }

        void ISession.AbortSession() {
        }

        private void OnIntroEnded() {
            if (m_ManageXRays) {
                Messenger.Root.Broadcast(XRayRod.Message.SetXRay, true);
            }
            // ChallengeManager handles this by starting the tutorial or, if none is due, the
            // challenge.
            Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_StartTutorial);
        }
    }
}
