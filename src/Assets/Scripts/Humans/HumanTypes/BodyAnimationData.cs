/*
 * Defines serializable per-state settings for a human's arms, legs and head: the animator triggers
 * or bool parameters to set for each state, and for the head a torque impulse repeated for a
 * number of beats at a fixed interval.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes {
    [System.Serializable]
    public struct ArmAnimationData {
        public ArmAnimationKey key;

        [Tooltip("Triggers set on the animator when the arms enter this state")]
        public string[] animatorTriggers;
    }

    [System.Serializable]
    public struct LegAnimationData {
        public LegAnimationKey key;

        [Tooltip("Bool parameters set on the animator while the legs are in this state; the others are cleared")]
        public string[] animatorBools;
    }

    [System.Serializable]
    public struct HeadAnimationData {
        public HeadAnimationKey key;

        [Tooltip("Torque impulse on the head, in its local space; its sign alternates with each beat")]
        public Vector3 torque;

        [Tooltip("Number of beats")]
        public int beats;

        [Tooltip("Seconds between beats")]
        public float interval;
    }
}
