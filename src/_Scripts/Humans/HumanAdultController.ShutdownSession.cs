/*
 * Plays the human's shutdown behaviour: it stares at the robot, activates the emergency stop
 * button, then chases while the robot stays in view. ShutdownRoutine hides held items, applies
 * gaze, arm, leg, face and speech-suppression states, waits, switches to the chasing poses and
 * runs IsSearching. IsSearching ends the chase when the robot has been out of sight long enough,
 * or when a StaminaTracker finds the pelvis has barely moved; in that case the human gives up
 * sadly and waits for the robot to stay out of view. Finish undoes what the routine applied, and
 * after the chase a SearchSession is pushed on the stack. m_State lets EndSession and BeginSession
 * skip their work once the session is Done.
 */
using BeauRoutine;
using BeauUtil;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor.Humans
{
    public partial class HumanAdultController
    {
        class ShutdownSession : ISession
        {
            enum State
            {
                NotYetChasing,
                Chasing,
                Done,
            }

            State m_State = State.NotYetChasing;

            HumanAdultController m_Human = null;

            StateArbiter<HumanGazeController.GazeTarget>.Handle m_GazeHandle;

            StateArbiter<ArmAnimationKey>.Handle m_ArmStateHandle;

            StateArbiter<LegAnimationKey>.Handle m_LegStateHandle;

            /// <summary>
            /// Undo actions returned by HideHeldItems; Finish invokes them and then clears the
            /// list.
            /// </summary>
            List<Action> m_HandHandles = new List<Action>();

            Action m_UndoFace;

            Action m_SpeechHandle;

            Routine m_Routine = Routine.Null;

            Action m_Continuation;

            public ShutdownSession(HumanAdultController inHuman, Action inPopSession)
            {
                m_Human = inHuman;
                m_Continuation = inPopSession;
            }


            public void AbortSession()
            {
                return;
            }

            public void BeginSession()
            {
                // A finished session stays finished; otherwise beginning again restarts the whole
                // routine from the first stare.
                if (m_State == State.Done)
                {
                    return;
                }

                m_State = State.NotYetChasing;
                m_Routine.Replace(m_Human, ShutdownRoutine());
            }

            IEnumerator ShutdownRoutine()
            {

                m_Human.RSEvent.Invoke(RSEventData.OnShutDownEvent());

                m_Human.m_IOBehaviours.body.HideHeldItems(m_HandHandles);
                m_Human.ResetAnimator();

                m_Human.EmergencyStopButton.gameObject.SetActive(true);

                m_Human.speechBubble.SuppressSpeech(out m_SpeechHandle, StateArbiter.Priority.Highest);
                var controllers = m_Human.Controllers;

                // Stares at the robot with no time limit; the state lasts until Finish removes it.
                controllers.gazeController.AddTemporaryState(StareKey.Robot, float.PositiveInfinity, out m_GazeHandle, m_Human.m_Config.priorities.shutdownModeGaze);

                controllers.armsController.AddTemporaryState(ArmAnimationKey.Idle_LeftUp, out m_ArmStateHandle, m_Human.m_Config.priorities.shutdownModeArms);

                controllers.legsController.AddTemporaryState(LegAnimationKey.Stand, out m_LegStateHandle, m_Human.m_Config.priorities.shutdownModeLegs);

                controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Angry, out m_UndoFace, m_Human.m_Config.priorities.shutdownModeFace);


                m_State = State.NotYetChasing;
                // Two seconds of angry staring before the chase starts.
                yield return 2f;

                m_Human.EmergencyStopButton.StartShutdown();
                m_UndoFace();
                m_Human.m_Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.NervousSweat, out m_UndoFace, m_Human.m_Config.priorities.shutdownModeFace);
                m_Human.m_Controllers.armsController.ReplaceState(ArmAnimationKey.Clipboarding, m_ArmStateHandle);
                m_Human.m_Controllers.legsController.ReplaceState(LegAnimationKey.Run, m_LegStateHandle);


                m_State = State.Chasing;

                // Runs IsSearching as a nested routine and resumes here only when it completes.
                yield return IsSearching();



                Finish();

                m_State = State.Done;

                m_Continuation();




            }

            IEnumerator IsSearching()
            {
                int ticksSinceRobotWasSeen = 0;
                var pelvis = m_Human.IOBehaviours.body.rigidbodies.pelvisRb;

                // Each loop pass waits one tick of 0.5 seconds.
                float tickLength = 0.5f;

                StaminaTracker staminaTracker = new StaminaTracker(pelvis.position);

                var myTriggerVolume = m_Human.EmergencyStopButton.rsRestartTrigger.GetComponent<RSRobotTriggerVolume>();
                // Keeps chasing while stamina holds and either the robot was seen within the last
                // four ticks or the restart trigger volume holds something. Example: with the
                // volume empty, an unseen count of 5 (about 2.5 seconds without sight) ends the
                // loop.
                while (!staminaTracker.failedChecks && (ticksSinceRobotWasSeen <= 4 || myTriggerVolume.ObjectCount() > 0))
                {
                    yield return Routine.WaitSeconds(tickLength);

                    if (HumanUtils.CanSeeRobot(m_Human))
                    {
                        ticksSinceRobotWasSeen = 0;
                    }
                    else
                    {
                        ticksSinceRobotWasSeen++;
                    }

                    staminaTracker.Update(pelvis.position);



                }

                // Tired out: the human stands, drops its arms, shows a sad face and turns the stop
                // button off. It then waits until the robot has gone unseen for 4 seconds in a
                // row, which is eight 0.5-second ticks; any sighting restarts that count.
                if (staminaTracker.failedChecks)
                {
                    m_Human.Controllers.legsController.ReplaceState(LegAnimationKey.Stand, m_LegStateHandle);
                    m_Human.Controllers.armsController.ReplaceState(ArmAnimationKey.Idle_Down, m_ArmStateHandle);
                    m_UndoFace?.Invoke();
                    m_Human.Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Sad, out m_UndoFace, m_Human.config.priorities.shutdownModeFace);
                    m_Human.EmergencyStopButton.EndShutdown();
                    m_Human.EmergencyStopButton.gameObject.SetActive(false);

                    float searchTime = 0;

                    while (searchTime < 4f)
                    {
                        if (HumanUtils.CanSeeRobot(m_Human))
                        {
                            searchTime = 0;
                        }
                        else
                        {
                            searchTime += tickLength;
                        }
                        yield return Routine.WaitSeconds(tickLength);

                    }


                }

                Finish();

                m_State = State.Done;

                m_Continuation();

                // Pushes a SearchSession at High priority; its continuation removes the handle it
                // was added under.
                StateArbiter<ISession>.Handle goSearchOtherRobBits = m_Human.sessionStack.CreateHandle(StateArbiter.Priority.High);
                m_Human.sessionStack.AddStateWithHandle(new SearchSession(m_Human, () =>
                {


                    m_Human.sessionStack.RemoveState(goSearchOtherRobBits);

                }), goSearchOtherRobBits);



            }

            /// <summary>
            /// Measures how far the pelvis roams. It keeps the bounding box of the positions passed
            /// to Update and, once more than 2 seconds have passed, scores that window as failed if
            /// the box is small.
            /// </summary>
            class StaminaTracker
            {

                Vector3 min;

                Vector3 max;

                float lastCheckTime;

                int checksFailed;

                public StaminaTracker(Vector3 inPosition)
                {
                    min = inPosition;
                    max = inPosition;
                    lastCheckTime = Time.time;
                }

                /// <summary>
                /// True after five failed windows in a row. Update is called every 0.5 seconds, so
                /// each window lasts about 2.5 seconds, giving roughly 12.5 seconds of little
                /// movement.
                /// </summary>
                public bool failedChecks { get { return checksFailed > 4; } }
                public void Update(Vector3 inPosition)
                {
                    min = Vector3.Min(inPosition, min);
                    max = Vector3.Max(inPosition, max);


                    if (Time.time - lastCheckTime > 2)
                    {
                        // Compares the squared box diagonal with 25, meaning a diagonal under 5
                        // units. Example: positions spanning (0,0,0) to (3,0,3) give 18, a failed
                        // window; any passing window sets the count back to zero.
                        if ((min - max).sqrMagnitude < 25f)
                        {
                            checksFailed++;
                        }
                        else
                        {
                            checksFailed = 0;
                        }

                        // Starts the next window from the current position and time.
                        Reset(inPosition);
                    }

                }
                public void Reset(Vector3 inPosition)
                {
                    min = inPosition;
                    max = inPosition;
                    lastCheckTime = Time.time;
                }



            }

            void Finish()
            {
                // The gaze, arm, leg and face states are removed only when all four handles are
                // set, so a stop before the routine applied them skips this part.
                if (m_GazeHandle != null && m_ArmStateHandle != null && m_LegStateHandle != null && m_UndoFace != null)
                {
                    m_Human.m_Controllers.gazeController.RemoveState(m_GazeHandle);
                    m_Human.m_Controllers.armsController.RemoveState(m_ArmStateHandle);
                    m_Human.m_Controllers.legsController.RemoveState(m_LegStateHandle);
                    m_UndoFace();
                }
                m_Human.EmergencyStopButton.EndShutdown();
                m_Human.EmergencyStopButton.gameObject.SetActive(false);
                m_SpeechHandle?.Invoke();
                // Clearing the list after invoking it keeps a second Finish from restoring held
                // items twice.
                m_HandHandles.ForEach(AdHocCall);
                m_HandHandles.Clear();
            }


            public void EndSession()
            {
                m_Routine.Stop();

                // Done sessions have already run Finish.
                if (m_State == State.Chasing || m_State == State.NotYetChasing)
                {
                    Finish();
                    return;
                }


            }


            /// <summary>
            /// Adapts an Action to the List.ForEach callback.
            /// </summary>
            void AdHocCall(Action a) { a(); }
        }
    }
}
