/*
 * Drives a PlayableDirector timeline alongside live mode. Start stops the timeline and subscribes
 * to live-mode changes. Entering live mode plays it when startOnPlayMode is set, and leaving live
 * mode stops it. While live, each physics step moves focusRobot to the visual center of the first
 * unfrozen robot so the timeline can track it. debugHandle is hidden unless showDebug is on.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Lorbetor
{
    public class FilmDirector : MonoBehaviour
    {

        //playable
        PlayableDirector m_playableDirector;

        //show debug
        public Transform focusRobot;
        public bool showDebug;
        public GameObject debugHandle;

        public bool startOnPlayMode = true;


        private BeauCast.Messenger m_Messenger;
        private bool m_isLive;

        private void Start()
        {

            m_playableDirector = GetComponent<PlayableDirector>();
            // Stopping here keeps the timeline idle until live mode begins.
            StopFilm();
            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register(Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>(OnLiveModeChanged));

            if (!showDebug)
                debugHandle.SetActive(false);
        }

       


        private void FixedUpdate()
        {
            // The Count check avoids indexing an empty list when no robot is unfrozen.
            if (m_isLive && BeauUtil.Singleton<RobotManager>.I.unfrozenRobots.Count > 0)
            {
                focusRobot.position = BeauUtil.Singleton<RobotManager>.I.unfrozenRobots[0].FindVisualCenter();
            }
        }

        [ContextMenu("StartFilm")]
        public void StartFilm()
        {
            m_playableDirector.Play();
        }

        public void StopFilm()
        {
            m_playableDirector.Stop();
        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (inLive)
            {
                m_isLive = true;
                if (startOnPlayMode)
                {
                    StartFilm();
                }

            }
            else
            {
                // Clearing m_isLive stops FixedUpdate from moving focusRobot.
                StopFilm();
                m_isLive = false;
            }
        }

        
    }
}
