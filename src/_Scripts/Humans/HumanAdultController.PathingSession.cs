/*
 * Walks the human through a list of transforms as a session on its stack. BeginSession sets a
 * walking leg state and, when there are nodes, starts PathingRoutine. The routine points the gaze
 * at the current node and waits until the pelvis is within pathThreshold of it before moving to
 * the next. At the end of the list it either wraps to the first node when loopPath is set, or
 * clears the gaze, resets the animator and calls the continuation. EndSession stops the routine
 * and removes the leg and gaze states.
 */
using BeauRoutine;
using BeauUtil.Debugger;
using Lorbetor.Humans.HumanTypes;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Lorbetor.Humans
{
    public partial class HumanAdultController
    {
        class PathingSession : ISession
        {

            HumanAdultController m_Human;

            Routine m_Routine = new Routine();

            StateArbiter<LegAnimationKey>.Handle m_WalkStateHandle;

            StateArbiter<HumanGazeController.GazeTarget>.Handle m_GazeHandle;

            Transform[] m_PathNodes;

            /// <summary>
            /// Index into m_PathNodes of the node being walked to; the caller chooses the starting
            /// index.
            /// </summary>
            int m_CurrentNode;

            Action m_Continuation;

            public PathingSession(HumanAdultController inHuman, Transform[] inPathNodes, int inCurrentNode, Action inContinuation)
            {
                m_Human = inHuman;
                m_PathNodes = inPathNodes;
                m_CurrentNode = inCurrentNode;
                m_Continuation = inContinuation;
            }
            public void AbortSession()
            {
                return;
            }

            public void BeginSession()
            {


                // With an empty node list no routine runs, but the walking leg state is still
                // applied.
                if (m_PathNodes.Any())
                {
                    m_Routine.Replace(m_Human, PathingRoutine());
                }
                m_Human.ResetAnimator();
                m_Human.m_Controllers.legsController.AddTemporaryState(LegAnimationKey.Walk, out m_WalkStateHandle, m_Human.m_Config.priorities.pathingLegs);
            }

            public void EndSession()
            {
                m_Routine.Stop();
                m_Human.m_Controllers.legsController.RemoveState(m_WalkStateHandle);
                if (m_GazeHandle != null) { m_Human.m_Controllers.gazeController.RemoveState(m_GazeHandle); }
                m_Human.ResetAnimator();

            }

            IEnumerator PathingRoutine()
            {

                while (true)
                {

                    // The gaze state is added for the first node, then retargeted through the same
                    // handle for each later node.
                    if (m_GazeHandle == null)
                    {
                        m_Human.m_Controllers.gazeController.AddTemporaryState(m_PathNodes[m_CurrentNode], 500, out m_GazeHandle, m_Human.m_Config.priorities.pathingGaze);
                    }
                    else
                    {
                        m_Human.m_Controllers.gazeController.ReplaceState(m_PathNodes[m_CurrentNode], 500, m_GazeHandle, new Algebraic.QuickOption<StateArbiter.Priority>(m_Human.m_Config.priorities.pathingGaze));
                    }


                    // Compares squared distances to avoid a square root: with pathThreshold 5, a
                    // node counts as reached once it is under 25 squared units from the pelvis.
                    yield return new WaitUntil(
                        () => (m_PathNodes[m_CurrentNode].position - m_Human.IOBehaviours.body.rigidbodies.pelvisRb.transform.position).sqrMagnitude
                           < (m_Human.pathThreshold * m_Human.pathThreshold)
                    );

                    m_CurrentNode++;


                    // Example with three nodes: reaching node 2 makes the index 3, which wraps to
                    // 0; with loopPath false the session then finishes instead of walking on.
                    while (m_CurrentNode >= m_PathNodes.Length)
                    {
                        m_CurrentNode = 0;
                        if (!m_Human.loopPath)
                        {
                            m_Human.m_Controllers.gazeController.RemoveState(m_GazeHandle);
                            m_Human.ResetAnimator();
                            m_Continuation();
                            yield break;
                        }
                    }
                }
            }
        }
    }
}
