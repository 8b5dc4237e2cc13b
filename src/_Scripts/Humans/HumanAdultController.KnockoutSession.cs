/*
 * Runs a timed knockout as one session on the human's session stack, then hands control to a
 * continuation. BeginSession starts KnockoutRoutine, which in a single frame applies every
 * knockout effect and marks the session Floored. Those effects are the penalty and knockout
 * broadcasts, the unconscious face, animator flags, suppressed speech, paused mood, particles,
 * limp arms and legs, and unconscious drag. It then counts frame time up to k_duration, lifts the
 * floored effects, spends a waking-up phase, and restores normal behaviour before calling the
 * continuation. m_State records how far the routine got, so EndSession undoes only what was
 * applied and a later BeginSession resumes the count instead of restarting it.
 */
using Algebraic;
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Penalty;
using System;
using System.Collections;
using UnityEngine;


namespace Lorbetor.Humans
{
    public partial class HumanAdultController
    {
        class KnockoutSession : ISession
        {
            /// <summary>
            /// Up means the routine has applied nothing yet; Floored covers the whole counted
            /// lie-down; WakingUp is the closing phase; Done means the continuation has run.
            /// </summary>
            enum State
            {
                Up,
                Floored,
                WakingUp,
                Done
            }

            State m_State = State.Up;

            HumanAdultController m_Human = null;

            const float k_duration = 5f;

            StateArbiter<HumanParticleSystem.ParticleState> m_ParticleState;

            StateArbiter<DragValues>.Handle m_DragHandle;

            StateArbiter<HumanParticleSystem.ParticleState>.Handle m_ParticleHandle;

            StateArbiter<ArmAnimationKey>.Handle m_ArmStateHandle;

            StateArbiter<LegAnimationKey>.Handle m_LegStateHandle;

            Action m_UndoFace, m_SpeechBubbleHandle;
            /// <summary>
            /// Seconds counted so far while floored. It is kept across EndSession and BeginSession,
            /// so an interrupted knockout only serves what is left of k_duration.
            /// </summary>
            float m_TimeServed;
            Routine m_Routine = Routine.Null;

            Action m_Continuation;

            public KnockoutSession(HumanAdultController m_Human, Action m_Continuation)
            {
                this.m_Human = m_Human;
                this.m_Continuation = m_Continuation;
            }


            private IEnumerator KnockoutRoutine()
            {
                m_Human.m_Messenger.Broadcast(PenaltyManager.Message.UseManager, (Action<IPenaltyManager>)(a => a.InvokePenalty(GlobalPenalty.UpsetHuman, Mathf.Infinity)));
                m_Human.m_Messenger.Broadcast(Message.OnKnockout, m_Human);
                m_Human.m_Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Unconscious,
                    out m_UndoFace, m_Human.m_Config.priorities.knockoutFace);

                m_Human.m_animator.SetTrigger("Knockout");
                m_Human.m_animator.SetBool("isUnconscious", true);
                m_Human.IOBehaviours.speechBubble.SuppressSpeech(out m_SpeechBubbleHandle,
                    StateArbiter.Priority.Highest);

                m_Human.m_Controllers.moodController.Pause();

                m_ParticleState = m_Human.m_IOBehaviours.particleSystem.state[HeadParticleKey.Knockout];

                m_ParticleState.AddTemporaryState(HumanParticleSystem.ParticleState.Playing, out m_ParticleHandle,
                    m_Human.m_Config.priorities.knockoutParticles);

                m_Human.m_Controllers.armsController.AddTemporaryState(ArmAnimationKey.Limp, out m_ArmStateHandle,
                    m_Human.m_Config.priorities.knockoutArms);

                m_Human.m_Controllers.legsController.AddTemporaryState(LegAnimationKey.Limp, out m_LegStateHandle,
                    m_Human.m_Config.priorities.knockoutLegs);

                m_Human.m_DragState.AddTemporaryState(m_Human.m_Config.unconsiousDrag, out m_DragHandle, StateArbiter.Priority.Neutral);

                m_State = State.Floored;

                // Adds Time.deltaTime one frame at a time, so at 60 frames per second about 300
                // frames pass before the 5-second total is reached.
                while (m_TimeServed < k_duration)
                {
                    m_TimeServed += Time.deltaTime;
                    yield return null;
                }

                m_UndoFace();

                m_Human.m_DragState.RemoveState(m_DragHandle);

                m_ParticleState.RemoveState(m_ParticleHandle);

                // The arm and leg handles are reused rather than removed: arms switch to Scared
                // and legs to Stand for the waking-up phase, and both are removed only after it.
                m_Human.m_Controllers.armsController.ReplaceState(ArmAnimationKey.Scared, m_ArmStateHandle);

                m_Human.m_Controllers.legsController.ReplaceState(LegAnimationKey.Stand, m_LegStateHandle);

                m_State = State.WakingUp;

                // A 3-second waiting phase; an EndSession during it takes the WakingUp branch.
                yield return 3f;

                m_SpeechBubbleHandle();

                m_Human.m_Controllers.armsController.RemoveState(m_ArmStateHandle);

                m_Human.m_Controllers.legsController.RemoveState(m_LegStateHandle);

                m_Human.ResetToIdle();

                m_Human.m_animator.SetBool("isUnconscious", false);

                m_Human.m_Controllers.moodController.Resume();

                if (m_Human.m_Config.moodConfigurable.reactionData.TryGetValue(HumanTypes.Mood.Reaction.SayStop, out var value))
                {

                    // Only when the config holds a SayStop reaction, mood is set just below that
                    // reaction's upper limit.
                    m_Human.m_Controllers.moodController.handler.setMood(value.upperLimit - Mathf.Epsilon);

                }

                m_Human.m_Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Angry, 2f, m_Human.m_Config.priorities.knockoutFace);

                m_State = State.Done;

                // The continuation is called last, after every effect is undone, because in
                // Knockout it replaces this session with a shutdown session in the same slot.
                m_Continuation();

            }


            public void AbortSession()
            {
                return;
            }

            public void BeginSession()
            {
                // Example: interrupted 3 seconds into Floored, EndSession clears the effects; the
                // next BeginSession restarts KnockoutRoutine, which reapplies all effects and
                // counts only the remaining 2 seconds. If k_duration has already been served, the
                // continuation runs directly.
                switch (m_State)
                {
                    case State.Up:
                    case State.Floored:
                    {
                        if (m_TimeServed >= k_duration)
                        {
                            m_Continuation();
                        }
                        else
                        {
                            m_Routine.Replace(m_Human, KnockoutRoutine());
                        }
                        break;
                    }



                    // A session interrupted while waking up skips the rest of that phase and
                    // continues at once.
                    case State.WakingUp:
                    {
                        m_Continuation();
                        break;
                    }
                    case State.Done:
                    {
                        break;
                    }
                }
            }

            public void EndSession()
            {


                // The routine is stopped first so it cannot apply or remove anything after the
                // cleanup below.
                m_Routine.Stop();
                switch (m_State)
                {
                    // The Floored cleanup matches the end of the count plus the waking-up tail,
                    // but removes the arm and leg states outright instead of swapping them.
                    case State.Floored:
                    {

                        m_UndoFace();

                        m_Human.m_DragState.RemoveState(m_DragHandle);

                        m_ParticleState.RemoveState(m_ParticleHandle);

                        m_Human.m_Controllers.armsController.RemoveState(m_ArmStateHandle);

                        m_Human.m_Controllers.legsController.RemoveState(m_LegStateHandle);

                        m_Human.m_animator.SetBool("isUnconscious", false);

                        m_Human.m_Controllers.moodController.Resume();
                        m_SpeechBubbleHandle();

                        break;
                    }
                    case State.WakingUp:
                    {
                        m_Human.m_Controllers.armsController.RemoveState(m_ArmStateHandle);

                        m_Human.m_Controllers.legsController.RemoveState(m_LegStateHandle);

                        m_Human.ResetToIdle();
                        m_Human.m_animator.SetBool("isUnconscious", false);
                        m_Human.m_Controllers.moodController.Resume();
                        m_SpeechBubbleHandle();
                        break;


                    }
                    // Up has applied nothing and Done has already cleaned up, so neither needs
                    // undoing.
                    case State.Up:
                    case State.Done:
                    {
                        break;
                    }
                }
            }
        }
    }
}
