/*
 * Objective that completes once the desktop camera has seen every interaction flag in
 * m_Interaction and has spent at least m_Time seconds in any of them. A LateUpdate routine drives
 * the check from start until stop.
 */
using System;
using System.Collections;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor {
    public class DesktopCameraObjective : TutorialObjective
    {
        #region Inspector

        [Header("Camera")]
        [SerializeField] private DesktopCamera.InteractionFlags m_Interaction;

        [SerializeField] private float m_Time = 0.25f;

        #endregion // Inspector

        private Routine m_Routine;

        protected override void OnStartListening()
        {
            // The routine runs in the LateUpdate phase.
            m_Routine.SetPhase(RoutinePhase.LateUpdate);
            m_Routine.Replace(this, ListeningRoutine());
        }

        protected override void OnStopListening()
        {
            m_Routine.Stop();
        }

        private IEnumerator ListeningRoutine()
        {
            DesktopCamera cc = PlayerManager.desktopPlayer.cameraController;

            float currentTime = 0.0f;
            
            DesktopCamera.InteractionFlags cumulativeMask = DesktopCamera.InteractionFlags.None;

            while (true)
            {
                yield return null;

                // Time accrues only on frames where some wanted flag is active, and the total need
                // not be continuous.
                if ((cc.interactionFlags & m_Interaction) != 0)
                {
                    currentTime += Time.deltaTime;
                    // The flags accumulate across frames. For example, with two required flags and
                    // 0.25 seconds, 0.2 seconds with the first flag and then 0.05 seconds with the
                    // second completes the objective.
                    cumulativeMask |= cc.interactionFlags;
                    if ((cumulativeMask & m_Interaction) == m_Interaction && currentTime >= m_Time)
                        break;
                }
            }
            
            Complete();
        }
    }
}
