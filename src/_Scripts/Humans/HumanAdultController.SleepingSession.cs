/*
 * Puts the human to sleep for as long as the session is active. BeginSession hides every head
 * particle except the sleep one and applies unconscious drag, limp legs and arms, a sleeping face
 * and a neutral gaze. It also puts the mood controller into its sleep state, each effect at the
 * configured sleeping priority. EndSession reverses each of these through the handles and undo
 * actions stored by BeginSession, so the two must be called in pairs.
 */
using Lorbetor.Humans.HumanTypes;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Lorbetor.Humans
{
    public partial class HumanAdultController
    {
        class SleepingSession : ISession
        {
            HumanAdultController m_Human;

            StateArbiter<LegAnimationKey>.Handle m_LegHandle;
            StateArbiter<ArmAnimationKey>.Handle m_ArmHandle;
            StateArbiter<DragValues>.Handle m_DragHandle;
            StateArbiter<HumanGazeController.GazeTarget>.Handle m_GazeHandle;
            Action m_FaceHandle, m_UnHideParticles;
            List<HeadParticleKey> m_Exceptions;
            public SleepingSession(HumanAdultController m_Human)
            {
                // The only particle key left visible while asleep.
                m_Exceptions = new List<HeadParticleKey>() { HeadParticleKey.Sleep };
                this.m_Human = m_Human;
            }

            public void AbortSession()
            {
                return;
            }

            public void BeginSession()
            {
                m_Human.IOBehaviours.particleSystem.HideAllBut(out m_UnHideParticles, m_Exceptions);
                m_Human.m_DragState.AddTemporaryState(m_Human.m_Config.unconsiousDrag, out m_DragHandle, m_Human.m_Config.priorities.sleepingDrag);
                m_Human.m_Controllers.legsController.AddTemporaryState(LegAnimationKey.Limp, out m_LegHandle, m_Human.m_Config.priorities.sleepingLegs);
                m_Human.m_Controllers.armsController.AddTemporaryState(ArmAnimationKey.Limp, out m_ArmHandle, m_Human.m_Config.priorities.sleepingArms);
                m_Human.m_Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Sleeping, out m_FaceHandle, m_Human.m_Config.priorities.sleepingFace);
                // Passes StareKey.None with 100 as its second argument, at sleeping priority.
                m_Human.m_Controllers.gazeController.AddTemporaryState(StareKey.None, 100, out m_GazeHandle, m_Human.m_Config.priorities.sleepingGaze);
                m_Human.m_Controllers.moodController.EnterSleepState();
            }

            public void EndSession()
            {
                // Null-checked, so ending a session that never began skips the particle restore.
                m_UnHideParticles?.Invoke();
                m_Human.m_DragState.RemoveState(m_DragHandle);
                m_Human.m_Controllers.legsController.RemoveState(m_LegHandle);
                m_Human.m_Controllers.armsController.RemoveState(m_ArmHandle);
                m_Human.m_Controllers.gazeController.RemoveState(m_GazeHandle);
                m_FaceHandle();
                m_Human.m_Controllers.moodController.ExitSleepState();
            }
        }
    }
}
