/*
 * Holds the mood tuning that HumanMoodController reads. This covers the face shown for each mood
 * range, the drift back toward zero, how much each action changes the mood, when reactions fire
 * and how the penalty is worked out. The action and reaction tables are serialized as lists and
 * rebuilt into dictionaries after every deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;
using Mood = Lorbetor.Humans.HumanTypes.Mood;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor.Humans
{
    public class HumanMoodConfigurable : ScriptableObject, ISerializationCallbackReceiver
    {
        [FormerlySerializedAs("moodThresholds")]
        public List<FacialAnimationZone> facialAnimationZones;

        /// <summary>
        /// Shown when the mood is below every zone's bound.
        /// </summary>
        public StaticFacialAnimationKey lowestMoodAnimation = StaticFacialAnimationKey.Angry;

        /// <summary>
        /// Seconds between drift steps.
        /// </summary>
        [FormerlySerializedAs("moodTickRate")] public float decayTickInterval = 0.25f;

        /// <summary>
        /// Each tick moves the mood toward zero by this value times the tick interval; with 2 and
        /// 0.25 s, that is 0.5 per tick.
        /// </summary>
        [Tooltip("Mood units per second")] public float moodElasticity;
        public float SweatDuration = 2.0f;
        public float grabBumpMultiplier = 4;

        public Dictionary<Mood.DiscreteAction, float> discreteActionData;

        [SerializeField, FormerlySerializedAs("discreteActionData")]
        private List<DiscreteActionData> m_DiscreteActionData;

        public Dictionary<Mood.ScalarAction, float> scalarActionData;

        [SerializeField, FormerlySerializedAs("scalarActionData")]
        private List<ScalarActionData> m_ScalarActionData;

        public Dictionary<Mood.Reaction, ReactionData> reactionData;

        [SerializeField, FormerlySerializedAs("reactionData")]
        private List<ReactionData> m_ReactionData;

        /// <summary>
        /// The penalty is (startingValue − mood) × moodValueToPenaltyValue while the mood is below
        /// startingValue: −3, −5 and 10 give 20.
        /// </summary>
        public PenaltyData penaltyData;

        [Serializable]
        public struct FacialAnimationZone
        {
            [FormerlySerializedAs("threshold")] public float lowerBound;

            [FormerlySerializedAs("mood")] public StaticFacialAnimationKey animation;
        }

        [Serializable]
        public struct DiscreteActionData
        {
            public Mood.DiscreteAction key;
            public float moodDelta;
        }

        [Serializable]
        public struct ScalarActionData
        {
            public Mood.ScalarAction key;

            [Tooltip("For negative options, this should be negative")]
            public float moodDeltaMultiplier;
        }

        /// <summary>
        /// A reaction fires while the mood is strictly below upperLimit, then waits graceTime
        /// seconds of game time before it can fire again.
        /// </summary>
        [Serializable]
        public struct ReactionData
        {
            public Mood.Reaction key;

            [Tooltip("If the human is bothered and below this limit, they react")]
            public float upperLimit;

            public float graceTime;
        }


        [Serializable]
        public struct PenaltyData
        {
            [Tooltip("Should be as low as the SayStop reaction")]
            public float startingValue;

            [Tooltip("If the mood is at x and startingValue is at x + 1, then the penalty will be this value")]
            public float moodValueToPenaltyValue;
        }

        /// <summary>
        /// Rebuilds the lookup dictionaries from the serialized lists on each load. Keys must be
        /// unique within a list, because ToDictionary throws on a duplicate.
        /// </summary>
        public void OnAfterDeserialize()
        {
            discreteActionData = m_DiscreteActionData.ToDictionary(a => a.key, a => a.moodDelta);

            scalarActionData = m_ScalarActionData.ToDictionary(a => a.key, a => a.moodDeltaMultiplier);

            reactionData = m_ReactionData.ToDictionary(a => a.key);
        }

        /// <summary>
        /// The dictionaries are never written back, so the lists stay the serialized source and
        /// runtime edits to the dictionaries are not saved.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }
    }
}
