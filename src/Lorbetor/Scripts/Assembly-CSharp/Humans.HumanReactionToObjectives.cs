/*
 * Plays a human's reaction once the required objectives are complete, based on how many optional
 * objectives were also done. ObjectivesManager messages drive it. Completion stores the objective
 * array and starts a reaction. Leaving completion removes the session and clears the state. A rank
 * change re-grades, and if the grade moved, it removes the old session and starts a new one. Each
 * reaction is pushed onto the human's session stack as a PerfectReactionSession. Its BeginSession
 * runs the chosen coroutine on m_Routine, and its EndSession calls StopAnimation, which releases
 * every handle the coroutines stored in m_Handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BeauCast;
using BeauPools;
using BeauRoutine;
using Lorbetor;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Scripting;
using UnityEngine;

namespace Lorbetor.Humans
{
    public partial class HumanReactionToObjectives : HumanReactionBehaviour
    {
        #region Inspector

        /// <summary>
        /// A struct held in a field, so the out arguments below write straight into the stored
        /// handles. StopAnimation reads them all from here.
        /// </summary>
        private struct Handles
        {
            public StateArbiter<HumanGazeController.GazeTarget>.Handle gazeHandle;
            public Action                faceHandle;
            public StateArbiter<ArmAnimationKey>.Handle armHandle;
            /// <summary>
            /// Restore actions collected when held items are hidden. The list is created once and
            /// cleared after each run.
            /// </summary>
            public List<Action>          heldItemHandles;

            public StateArbiter<ISession>.Handle sessionHandle;
        }

        #endregion // Inspector
        
        private Routine m_Routine;
        private Handles m_Handles = new Handles{ heldItemHandles = new List<Action>()};

        /// <summary>
        /// True from a Complete message until the next non-Complete one, the only window in which
        /// rank changes are acted on.
        /// </summary>
        private bool mainObjectiveComplete()
        {
            return m_Objectives != null;
        }

        private RSObjective[] m_Objectives;

        private enum ReactionState
        {
            /// <summary>
            /// Set only when completion is lost. GetState never returns it.
            /// </summary>
            NotReacting,
            Perfect,
            Great,
            Okay
        }

        private ReactionState m_ReactionState;

        private partial class PerfectReactionSession : ISession
        {
            /// <summary>
            /// The behaviour whose routine and handles this session drives.
            /// </summary>
            private HumanReactionToObjectives @this;

            private IEnumerator routine;
            public void AbortSession(){}

            public void BeginSession()
            {
                // Replace stops any reaction coroutine already on m_Routine before starting this
                // one, hosted by the behaviour.
                @this.m_Routine.Replace(@this, routine);
            }

            public void EndSession()
            {
                @this.StopAnimation();
            }
        }

        #region Human Behaviour

        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);
            
            // Registered in Init rather than Awake, so messages only arrive once the human is set.
            Messenger.Require(this).Register<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, OnCompletionStateChange);
            Messenger.Require(this).Register<RSObjective>(ObjectivesManager.Message.ObjectiveRankChanged, OnRankChange);
        }

        /// <summary>
        /// Example: a judge at Great whose last optional objective becomes complete is re-graded
        /// Perfect. The Great session is removed and a Perfect one is started. A rank change that
        /// keeps the same grade does nothing.
        /// </summary>
        private void OnRankChange(RSObjective inObjective)
        {
            if (mainObjectiveComplete())
            {
                var state = GetState(m_Objectives);
                
                if (state != m_ReactionState)
                {
                    // StartReaction recomputes the same grade, so this assignment only matters for
                    // the comparison.
                    m_ReactionState = state;
                    
                    if (m_Handles.sessionHandle != null)
                    {
                        m_Human.sessionStack.RemoveState(m_Handles.sessionHandle);
                    }

                    StartReaction(m_Objectives);
                }
            }
        }

        private void OnCompletionStateChange(ObjectiveResults inResults)
        {
            // Any state other than Complete takes the else branch, ending the reaction and
            // forgetting the objectives.
            if (inResults.requiredState == ObjectiveResults.State.Complete)
            {
                m_Objectives = inResults.objectives;
                StartReaction(m_Objectives);
            }
            else
            {
                if (m_Handles.sessionHandle != null)
                {
                    m_Human.sessionStack.RemoveState(m_Handles.sessionHandle);
                }

                m_ReactionState = ReactionState.NotReacting;
                m_Objectives = null;
            }
        }

        private void StartReaction(RSObjective[] inObjectives)
        {
            m_ReactionState = GetState(inObjectives);

            // Perfect reacts for every role. Great and Okay push a session only for judges. Other
            // roles get no session, and sessionHandle keeps its previous value.
            switch (m_ReactionState)
            {
                case ReactionState.Perfect:
                {
                    // Pushed at High priority on the human's session stack, so it competes with
                    // the other sessions there by that priority.
                    m_Human.sessionStack.AddTemporaryState(new PerfectReactionSession(this, PerfectReaction()), 
                        out m_Handles.sessionHandle,
                        StateArbiter.Priority.High);
                    break;
                }
                case ReactionState.Great:
                {
                    if (m_Human.role == HumanTypes.HumanRole.Judge)
                    {
                        m_Human.sessionStack.AddTemporaryState(new PerfectReactionSession(this, GreatReaction()), 
                            out m_Handles.sessionHandle,
                            StateArbiter.Priority.High);
                    }

                    break;
                }
                case ReactionState.Okay:
                {
                    if (m_Human.role == HumanTypes.HumanRole.Judge)
                    {
                        m_Human.sessionStack.AddTemporaryState(new PerfectReactionSession(this, OkayReaction()), 
                            out m_Handles.sessionHandle,
                            StateArbiter.Priority.High);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Only optional objectives that are not secret count. With three such objectives,
        /// completing all three gives Perfect, completing one gives Great, and completing none
        /// gives Okay. An empty set gives Perfect, because All is true on no elements.
        /// </summary>
        private ReactionState GetState(RSObjective[] objectives)
        {
            var optionalObjectives = objectives.Where(a =>
                a.Info.Type == RSObjectiveType.Optional && !a.IsSecret());

            var perfect = optionalObjectives.All(a => a.IsComplete());
            var great   = optionalObjectives.Any(a => a.IsComplete());
            
            return perfect ? ReactionState.Perfect : great ? ReactionState.Great : ReactionState.Okay;
        }

        private bool IsHoldingByJoint()
        {
            // The pooled list is returned to its pool when the using block ends, including on the
            // early return.
            using (var poolList = PooledList<HumanHand>.Create())
            {
                m_Human.IOBehaviours.body.hands.GetHands(poolList);

                // True when any hand holds an item that uses a joint. Null hands and empty hands
                // count as not holding.
                return poolList.Any(a => a?.HeldItem?.usesJoint == true);
            }
        }

        private IEnumerator PerfectReaction()
        {
            var priority = m_Human.config.priorities.ReactingToObjectives;
            var controllers = m_Human.Controllers;
            
            // Random.value is in 0 to 1, so humans start between 0 and 0.5 seconds apart after the
            // same message.
            yield return Routine.WaitSeconds(UnityEngine.Random.value * 0.5f);

            switch (m_Human.role)
            {
                case HumanTypes.HumanRole.Judge:
                {
                    controllers.armsController.AddTemporaryState(ArmAnimationKey.Clipboarding, out m_Handles.armHandle,
                        priority);
                    break;
                }

                case HumanRole.Actor:
                {
                    // Actors hide their held items first. The restore actions land in
                    // heldItemHandles for StopAnimation.
                    m_Human.IOBehaviours.body.HideHeldItems(m_Handles.heldItemHandles);
                    controllers.armsController.AddTemporaryState(ArmAnimationKey.Clapping, out m_Handles.armHandle,
                        priority);
                    break;
                }
            }
            

            // Roles other than Judge and Actor skip the arm state and only stare at the robot and
            // smile.
            controllers.gazeController.AddTemporaryState(StareKey.Robot, float.PositiveInfinity,
                out m_Handles.gazeHandle, priority);

            controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Happy,
                out m_Handles.faceHandle, priority);

            // Holds the first pose for 1 to 4 seconds, from value * 3 + 1.
            yield return Routine.WaitSeconds(UnityEngine.Random.value * 3 + 1);

            switch (m_Human.role)
            {
                case HumanTypes.HumanRole.Judge:
                {
                    // Replacing through the same handle means StopAnimation removes whichever arm
                    // state is current.
                    controllers.armsController.ReplaceState(ArmAnimationKey.Idle_Clipboard, m_Handles.armHandle);

                    break;
                }

                case HumanRole.Actor:
                {
                    controllers.armsController.ReplaceState(ArmAnimationKey.Dance, m_Handles.armHandle);

                    break;
                }
            }
        }
        
        private IEnumerator GreatReaction()
        {
            if (m_Human.role == HumanTypes.HumanRole.Judge)
            {
                // Great and Okay differ only in face. Non-judges get null, but StartReaction never
                // builds a session for them.
                return PerformJudgeReaction(StaticFacialAnimationKey.Happy);
            }

            return null;
        }

        private IEnumerator OkayReaction()
        {
            if (m_Human.role == HumanTypes.HumanRole.Judge)
            {
                return PerformJudgeReaction(StaticFacialAnimationKey.Sad);
            }

            return null;
        }

        /// <summary>
        /// Judge sequence: clipboarding at once, then after 1 second staring at the left hand with
        /// the given face, then after 3 more seconds staring at the robot with the idle clipboard.
        /// The face remains until StopAnimation.
        /// </summary>
        private IEnumerator PerformJudgeReaction(StaticFacialAnimationKey faceKey)
        {
            var priority    = m_Human.config.priorities.ReactingToObjectives;
            var controllers = m_Human.Controllers;

            controllers.armsController.AddTemporaryState(ArmAnimationKey.Clipboarding, out m_Handles.armHandle, priority);
            
            yield return Routine.WaitSeconds(1);

            // 300 is passed as the gaze state's distance argument, while the later robot stare
            // passes infinity.
            controllers.gazeController.AddTemporaryState(StareKey.LHand, 300,
                out m_Handles.gazeHandle, priority);

            controllers.faceController.AddStaticAnimation(faceKey, out m_Handles.faceHandle,
                priority);

            yield return Routine.WaitSeconds(3);
            controllers.gazeController.ReplaceState(StareKey.Robot, float.PositiveInfinity, m_Handles.gazeHandle, priority);
            
            controllers.armsController.ReplaceState(ArmAnimationKey.Idle_Clipboard, m_Handles.armHandle);
        }

        /// <summary>
        /// Releases the arm and gaze states and the face, stops the coroutine and restores hidden
        /// items. The list is cleared so the restore actions never run twice.
        /// </summary>
        private void StopAnimation()
        {
            if (m_Handles.armHandle != null)
            {
                m_Human.Controllers.armsController.RemoveState(m_Handles.armHandle);
            }

            if (m_Handles.gazeHandle != null)
            {
                m_Human.Controllers.gazeController.RemoveState(m_Handles.gazeHandle);
            }

            if (m_Handles.faceHandle != null)
            {
                m_Handles.faceHandle();
            }

            m_Routine.Stop();

            m_Handles.heldItemHandles.ForEach(AdhocCall);
            m_Handles.heldItemHandles.Clear();
        }

        /// <summary>
        /// Adapts an Action to List.ForEach, calling each held-item restore action.
        /// </summary>
        private void AdhocCall(Action inCallback)
        {
            inCallback();
        }

        #endregion // Human Behaviour
    }
}
