/*
 * Makes a human look shocked at two kinds of nearby events: a valuable object breaking and another
 * human being knocked out. Each behaviour registers for its message in Init, checks whether the
 * event is close enough, and runs a timed coroutine that stacks high-priority face, arm, gaze and
 * mood states. Small random delays vary the timing from one human to the next. Replacing the
 * Routine handle on each new event stops any reaction still running, so only the latest one plays.
 */
using BeauRoutine;
using UnityEngine;
using Lorbetor.Humans.HumanTypes;
using Mood = Lorbetor.Humans.HumanTypes.Mood;
using System.Collections;
using BeauCast;

namespace Lorbetor.Humans
{
    public class HumanReactionToBrokenObjects : HumanReactionBehaviour
    {
        /// <summary>
        /// Distance in world units from this human's head within which a broken valuable object
        /// triggers a reaction.
        /// </summary>
        [SerializeField, Range(1, 100)] private float m_Range = 10;

        private Routine m_Routine;

        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);

            Messenger.Require(this)
                .Register<DestructibleObjectPieces>(DestructibleObject.Message.OnDestroyValuableObject, OnBreak)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void OnLiveModeChanged(bool inLiveMode)
        {
            if (!inLiveMode)
            {
                // Stopping cuts the sequence short; states it already added keep their own
                // durations.
                m_Routine.Stop();
            }
        }

        private void OnBreak(DestructibleObjectPieces inObject)
        {
            if (Vector3.Distance(inObject.transform.position, m_Human.IOBehaviours.targetsRig.headPosition.position) <= m_Range)
            {
                m_Routine.Replace(this, React(inObject.transform));
            }
        }

        private IEnumerator React(Transform inTarget)
        {
            // Gaze reach is half again the trigger range, so a range of 10 gives 15.
            var distance = m_Range*1.5f;
            var firstDelay = Random.value;
            var maxGazeTime = Random.value;
            var extraTime = Random.value;
            // Random.value lies in 0..1, so this first delay is at most half a second.
            yield return Routine.WaitSeconds(firstDelay*0.5f);
            
            m_Human.Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.RandomShocked, 2f, StateArbiter.Priority.High);
            m_Human.Controllers.armsController.AddTemporaryState(ArmAnimationKey.Scared, 1f, StateArbiter.Priority.High);
            m_Human.Controllers.gazeController.AddTemporaryState(inTarget, distance, 2f, StateArbiter.Priority.High);
            yield return Routine.WaitSeconds(2f);
            // After two seconds the gaze moves to the robot for 2 to 3 seconds, while a sad face
            // plays for 3 to 4 seconds.
            m_Human.Controllers.gazeController.AddTemporaryState(StareKey.Robot, distance, 2f + maxGazeTime, StateArbiter.Priority.High);
            m_Human.Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Sad, 3f + extraTime, StateArbiter.Priority.High);
        }
    }
    
    public class HumanReactionToKnockOut : HumanReactionBehaviour
    {
        /// <summary>
        /// A head within this distance always reacts; beyond it, the witness reacts only if
        /// HumanUtils.CanSee reports the victim.
        /// </summary>
        [SerializeField, Range(1, 100)] private float m_InnerRange = 100;

        private Routine m_Routine;

        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);

            Messenger.Require(this)
                .Register<HumanAdultController>(Lorbetor.Humans.HumanTypes.Message.OnKnockout, OnKnockout);
        }

        private bool InRange(Transform inLocation)
        {
            if (Vector3.Distance(inLocation.position, m_Human.IOBehaviours.targetsRig.headPosition.position) <= m_InnerRange)
                return true;

            return HumanUtils.CanSee(m_Human, inLocation.gameObject);
        }

        private void OnKnockout(HumanAdultController inVictim)
        {
            var trans = inVictim.transform;
            // A human never reacts to its own knockout.
            if (inVictim != m_Human && InRange(trans))
            {
                m_Routine.Replace(this, React(inVictim.IOBehaviours.targetsRig.headPosition));
            }
        }
        
        private IEnumerator React(Transform inTarget)
        {
            // A sleeping witness is woken before the delayed reaction begins.
            m_Human.StopSleeping();

            var maxDistance = m_InnerRange*1.5f;
            var firstDelay = Random.value;
            var maxGazeTime = Random.value;
            var extraTime = Random.value;

            // Distance is measured once, before any delay, so later movement of the victim doesn't
            // change the mood amount.
            var startingDistance = Vector3.Distance(inTarget.position, m_Human.IOBehaviours.targetsRig.headPosition.position);
            
            yield return Routine.WaitSeconds(firstDelay*0.5f);
            
            m_Human.Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.RandomShocked, 2f, StateArbiter.Priority.High);
            m_Human.Controllers.armsController.AddTemporaryState(ArmAnimationKey.Scared, 1f, StateArbiter.Priority.High);
            m_Human.Controllers.gazeController.AddTemporaryState(StareKey.Robot, maxDistance, 2f + maxGazeTime, StateArbiter.Priority.High);
            // This waits up to two seconds, overlapping the robot stare that started just before.
            yield return Routine.WaitSeconds(firstDelay + maxGazeTime);
            
            // The mood amount falls off with distance: 30 units away gives (100 - 30) / 10 = 7,
            // and the clamp makes 100 units or more give 0.
            m_Human.Controllers.moodController.handler.scalarAction(Mood.ScalarAction.WitnessKnockout, Mathf.Clamp(100f - startingDistance, 0f, float.PositiveInfinity)/10f);

            yield return Routine.WaitSeconds(2f);
            m_Human.Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.Angry, 3f + extraTime, StateArbiter.Priority.High);
        }
    }
}
