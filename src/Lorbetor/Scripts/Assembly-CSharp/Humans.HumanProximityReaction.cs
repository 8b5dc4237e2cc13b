/*
 * Runs a per-target coroutine on a human that makes it gaze at the target, and optionally pull a
 * face, while the target is near the head. The range has two thresholds: the reaction starts when
 * the distance drops below reactDistance and ends only once it rises above loseInterestDistance.
 * Create builds the value and starts the routine, and Finish stops it and releases any gaze or
 * face state still held. Handles is a class because the iterator works on its own copy of this
 * struct. Sharing one Handles object lets the copy returned to callers see the handles the routine
 * fills in.
 */
using System;
using System.Collections;
using Algebraic;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor.Humans
{
    [Serializable]
    public struct HumanProximityReaction
    {
        [Serializable]
        public struct Data
        {
            public HumanTypes.StaticFacialAnimationKey faceKey;
            public bool dontMakeFacialExpression;
            /// <summary>
            /// Distance from the head at which the reaction starts. It should be below
            /// loseInterestDistance. With 8 and 12, a target at 10 units keeps the current state,
            /// whichever it is.
            /// </summary>
            public float reactDistance;
            public float loseInterestDistance;
        }
        
        public struct FaceData
        {
            /// <summary>
            /// When true, the face is only used on the first approach. Later approaches only gaze.
            /// </summary>
            public bool useOnlyOnce;
            /// <summary>
            /// With a value, the first face animation is added with this duration and no release
            /// action is kept.
            /// </summary>
            public Option<float> duration;
        }
        
        private HumanAdultController                                m_Human;
        private                                                     Routine                                                 m_Routine;
        private                                                     Handles                                                 m_Handles;

        private sealed class Handles
        {
            public StateArbiter<HumanGazeController.GazeTarget>.Handle gaze;
            public Action                                              face;
        }

        private IEnumerator React(Data data, Transform target, FaceData faceData, StateArbiter.Priority inPriority)
        {
            var head = m_Human.IOBehaviours.targetsRig.headPosition;

            yield return Routine.WaitCondition(() => Vector3.Distance(head.position, target.position) < data.reactDistance);
            
            m_Human.Controllers.gazeController.AddTemporaryState(target, data.loseInterestDistance, out m_Handles.gaze,
                inPriority);

            // Lambdas inside a struct member cannot capture this, so the human is copied into a
            // local for the face lambdas below.
            var human = m_Human;
            // A no-op default, so the release call after the first approach is always safe, even
            // when no face was made or a timed face was used.
            m_Handles.face = () => { };

            if (!data.dontMakeFacialExpression)
            {
                // The duration branch adds a timed animation and returns no action. The other
                // branch returns the animation's release action. The current no-op is passed to
                // @return as the fallback.
                m_Handles.face = faceData.duration.Match<Option<Action>>(a =>
                {
                    human.Controllers.faceController.AddStaticAnimation(data.faceKey, a, inPriority);

                    return OptionUtil.None;
                }, _ =>
                {
                    human.Controllers.faceController.AddStaticAnimation(data.faceKey, out var action, inPriority);

                    return action;
                }).@return(m_Handles.face);
            }

            yield return Routine.WaitCondition(() => Vector3.Distance(head.position, target.position) > data.loseInterestDistance);
            
            m_Human.Controllers.gazeController.RemoveState(m_Handles.gaze);
            m_Handles.gaze = null;

            m_Handles.face();
            m_Handles.face = null;

            // Repeats for every later approach. Unlike the first pass, it never uses the duration
            // and skips the face entirely when useOnlyOnce is set.
            while (true)
            {
                yield return Routine.WaitCondition(() => Vector3.Distance(head.position, target.position) < data.reactDistance);
                
                m_Human.Controllers.gazeController.AddTemporaryState(target, data.loseInterestDistance, out m_Handles.gaze,inPriority);

                if (!faceData.useOnlyOnce)
                {
                    m_Human.Controllers.faceController.AddStaticAnimation(data.faceKey, out m_Handles.face, inPriority);
                }

                yield return Routine.WaitCondition(() => Vector3.Distance(head.position, target.position) > data.loseInterestDistance);
                
                m_Human.Controllers.gazeController.RemoveState(m_Handles.gaze);
                m_Handles.gaze = null;

                if (!faceData.useOnlyOnce)
                {
                    m_Handles.face();
                    m_Handles.face = null;
                }
            }
        }
        public static HumanProximityReaction Create(Data inData, Transform inTarget, HumanAdultController inHuman, FaceData faceData, StateArbiter.Priority inPriority)
        {
            var instance = default(HumanProximityReaction);
            
            instance.m_Human = inHuman;
            instance.m_Handles = new Handles();
            
            // Replace runs the routine hosted on the human. It is called on the local instance so
            // that the returned copy carries the started routine.
            instance.m_Routine.Replace(inHuman, instance.React(inData, inTarget, faceData, inPriority));
            
            return instance;
        }

        public void Finish()
        {
            // The routine is stopped first so that it cannot add new states after the release
            // below. On a default value with no Handles, the null checks make this a no-op apart
            // from the stop.
            m_Routine.Stop();

            m_Handles?.face?.Invoke();

            if (m_Handles?.gaze != null)
            {
                m_Human.Controllers.gazeController.RemoveState(m_Handles.gaze);
            }
        }
    }
}
