/*
 * Makes the human look and wander around at random until it sees or touches the robot, then moves
 * it into shutdown. The constructor makes sure the human owns a child object that serves as a
 * movable gaze target. BeginSession starts SearchRoutine and points the gaze at that object with a
 * concerned face. Each round the routine picks a new heading and casts a ray along it; if the way
 * is clear it moves the gaze target there and alternates walking and standing. When the loop ends
 * in live mode it calls the continuation and starts shutdown; EndSession undoes the gaze, the face
 * and any leg state.
 */
using BeauPools;
using BeauRoutine;
using BeauUtil;
using FilamentDebugging;
using Lorbetor.Humans.HumanTypes;
using System;
using System.Collections;
using UnityEngine;
using static Lorbetor.Humans.HumanTypes.HumanUtils;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
namespace Lorbetor.Humans
{
    public partial class HumanAdultController
    {
        class SearchSession : ISession
        {
            HumanAdultController m_Human = null;

            StateArbiter<HumanGazeController.GazeTarget>.Handle m_GazeHandle;

            Action m_FaceHandle;

            StateArbiter<LegAnimationKey>.Handle m_LegHandle;
            Routine m_Routine = new Routine();

            Action m_Continuation;

            public SearchSession(HumanAdultController inHuman, Action inContinuation)
            {
                m_Human = inHuman;
                m_Continuation = inContinuation;
                // The gaze target object is created once per human and reused by later search
                // sessions.
                if (inHuman.m_SearchGazeTarget == null)
                {
                    inHuman.m_SearchGazeTarget = new GameObject("Search Gaze Target");
                }

                inHuman.m_SearchGazeTarget.transform.SetParent(m_Human.transform);

            }

            public void AbortSession()
            {
                return;
            }

            public void BeginSession()
            {
                m_Routine.Replace(SearchRoutine());

                HumanGazeController.GazeTarget gaze = new HumanGazeController.GazeTarget()
                {
                    target = m_Human.m_SearchGazeTarget.transform,
                    maxDistance = 75f,
                };

                m_Human.Controllers.gazeController.AddTemporaryState(gaze, out m_GazeHandle, m_Human.m_Config.priorities.shutdownModeGaze);

                m_Human.Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Concerned, out m_FaceHandle, m_Human.m_Config.priorities.shutdownModeFace);


            }

            IEnumerator SearchRoutine()
            {
                // Random starting heading in radians, from 0 up to 2π.
                float turnAngle = ((Random.value * Mathf.PI) * 2);

                var skullRb = m_Human.IOBehaviours.body.rigidbodies.headRb;

                var pelvisRb = m_Human.IOBehaviours.body.rigidbodies.pelvisRb;
                // Bit mask that selects only layer 23 for the raycast below.
                int environmentMask = 1 << 23;

                int direction = Random.value > 0.5f ? 1 : -1;

                Vector3 oldLocation = pelvisRb.position;

                int stuckCounter = 0;
                while (Playspace.liveMode && !m_Human.CanSeeRobot() && !m_Human.m_RobotContactDetector.IsDirty(0))
                {
                    // Each round turns by between π/2 and π in the chosen direction; for example,
                    // a Random.value of 0.5 adds 3π/4 radians.
                    turnAngle += ((Mathf.PI * 0.5f) + ((1f - Random.value) * Mathf.PI * 0.5f)) * direction;

                    Vector3 unitscaleTarget = new Vector3(Mathf.Cos(turnAngle), 0, Mathf.Sin(turnAngle));
                    // A point 10 units from the head along the new heading, at head height, since
                    // the heading has no vertical part.
                    Vector3 target = (skullRb.position + unitscaleTarget * 10f);

                    Vector3 dir = target - skullRb.position;

                    dir.y += skullRb.position.y - target.y;

                    Physics.Raycast(skullRb.position, dir, out var hit, 15, environmentMask, QueryTriggerInteraction.Ignore);
                    // A heading is taken only when nothing on the mask lies within 15 units, and
                    // only until the human has been found stuck three times. After that, every
                    // round just waits 0.25 seconds.
                    if (hit.collider == null && stuckCounter < 3)
                    {

                        m_Human.m_SearchGazeTarget.transform.position = target;

                        if (m_LegHandle == null)
                        {
                            m_Human.Controllers.legsController.AddTemporaryState(LegAnimationKey.Walk, out m_LegHandle,
                                m_Human.config.priorities.shutdownModeLegs);
                        }
                        else
                        {
                            m_Human.Controllers.legsController.ReplaceState(LegAnimationKey.Walk, m_LegHandle);
                        }

                        yield return Routine.WaitSeconds(1f + Random.value);
                        m_Human.Controllers.legsController.ReplaceState(LegAnimationKey.Stand, m_LegHandle);
                        yield return Routine.WaitSeconds(1f + Random.value);
                        // Moving less than 3 units across one walk-and-stand round counts as being
                        // stuck; the counter is never reset.
                        if (Vector3.Distance(oldLocation, pelvisRb.position) < 3)
                        {
                            stuckCounter++;
                        }
                        oldLocation = pelvisRb.position;

                        continue;

                    }

                    yield return Routine.WaitSeconds(0.25f);

                }

                // Leaving live mode ends the loop without calling the continuation or starting
                // shutdown.
                if (Playspace.liveMode)
                {
                    // The continuation runs before StartShutDown, which returns early if the
                    // current session is already a shutdown session.
                    m_Continuation();
                    m_Human.StartShutDown();
                }

            }


            public void EndSession()
            {
                m_Routine.Stop();

                m_Human.Controllers.gazeController.RemoveState(m_GazeHandle);

                m_FaceHandle();
                if (m_LegHandle != null)
                {
                    m_Human.Controllers.legsController.RemoveState(m_LegHandle);
                }
            }
        }
    }
}
