/*
 * Tutorial session: it spawns the tutorial prefab from the metadata, runs it, and keeps the music
 * in step with live mode. However the tutorial ends, it asks ChallengeManager to start the
 * challenge. EndSession aborts a tutorial that is still running and destroys the spawned instance.
 */
using System;
using BeauCast;
using BeauUtil;
using Beaudio;
using UnityEngine;

namespace Lorbetor {
    public class TutorialSession : ISession {
        private TutorialMetadata m_Metadata;
        private TutorialController m_Controller;
        private Messenger m_Messenger;

        public TutorialSession(TutorialMetadata inMetadata, Messenger inMessenger) {
            m_Metadata = inMetadata;
            m_Messenger = inMessenger;
        }

        void ISession.BeginSession() {
            // Registered before the tutorial starts and removed in EndSession.
            m_Messenger.Register<TutorialController.Message.EndArgs>(TutorialController.Message.Ended, OnTutorialEnded);
            m_Controller = UnityEngine.Object.Instantiate(m_Metadata.prefab);
            m_Controller.StartTutorial(m_Metadata.guid);

            m_Messenger.Broadcast(MusicManager.Message.Cmd_PlayBuild);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        void ISession.EndSession() {
            if (m_Controller.isRunning) {
                m_Controller.EndTutorial(TutorialController.EndMode.Abort);
            }

            m_Messenger.Deregister<TutorialController.Message.EndArgs>(TutorialController.Message.Ended, OnTutorialEnded);
            m_Messenger.Deregister<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            UnityEngine.Object.Destroy(m_Controller.gameObject);
            m_Controller = null;
        }

        void ISession.AbortSession() {
        }

        private void OnTutorialEnded(TutorialController.Message.EndArgs inArgs) {
            // The end arguments are ignored; every ending leads to the challenge.
            m_Messenger.Broadcast(ChallengeManager.Message.Cmd_PlayChallenge);
        }

         /// <summary>
         /// Same transition sound and music switch as ChallengeSession.
         /// </summary>
         private void OnLiveModeChanged(bool inLive) {
            if (inLive) {
                //Play build to live sound
                AudioEngine.PostEvent(826210139);
                m_Messenger.Broadcast(MusicManager.Message.Cmd_PlayLive);
            } else {
                //PLay live to build sound
                AudioEngine.PostEvent(-1732756890);
                m_Messenger.Broadcast(MusicManager.Message.Cmd_PlayBuild);
            }
        }
    }
}
