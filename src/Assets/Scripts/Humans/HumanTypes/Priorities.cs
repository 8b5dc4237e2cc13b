/*
 * Collects, in one serializable struct, the StateArbiter priority for each behaviour on each body
 * channel (face, legs, arms, gaze and particles), plus exclusive behaviours and drag state. Each
 * Header starts an Inspector group, and each group ends with a private field for free-text notes.
 * Unity stores these fields by name, so renaming one drops the value saved for it in existing
 * assets.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes
{
    [System.Serializable]
    public struct Priorities
    {
        #region Body

        #region Face

        [Header("Face")]
        public StateArbiter.Priority bumpReaction;
        public StateArbiter.Priority rulescriptFace;
        public StateArbiter.Priority speech;
        public StateArbiter.Priority mood;
        public StateArbiter.Priority shutdownModeFace;
        public StateArbiter.Priority knockoutFace;
        public StateArbiter.Priority sleepingFace;
        public StateArbiter.Priority grabReactFace;
        public StateArbiter.Priority seeRobot;
        public StateArbiter.Priority seeBlade;
        public StateArbiter.Priority seeFire;

        /// <summary>
        /// SerializeField lets this private string be saved and edited; TextArea shows it as a box
        /// of at least five lines that scrolls past ten.
        /// </summary>
        [SerializeField, TextArea(5, 10)] string m_FaceNotes;

        #endregion // Face

        #region Legs

        [Header("Legs")]
        public StateArbiter.Priority rulescriptLegs;
        public StateArbiter.Priority pathingLegs;
        public StateArbiter.Priority adjusting;
        public StateArbiter.Priority shutdownModeLegs;
        public StateArbiter.Priority knockoutLegs;
        public StateArbiter.Priority sleepingLegs;
        public StateArbiter.Priority stargateLegs;
        public StateArbiter.Priority sitting;

        [SerializeField, TextArea(5, 10)] string m_LegsNotes;

        #endregion // Legs

        #region Arms

        [Header("Arms")]
        public StateArbiter.Priority rulescriptArms;
        public StateArbiter.Priority shutdownModeArms;
        public StateArbiter.Priority knockoutArms;
        public StateArbiter.Priority sleepingArms;
        public StateArbiter.Priority stargateArms;
        public StateArbiter.Priority grabReactArms;
        [SerializeField, TextArea(5, 10)] string m_ArmsNotes;

        #endregion // Arms

        #region Gaze

        [Header("Gaze")]
        public StateArbiter.Priority pathingGaze;
        public StateArbiter.Priority sleepingGaze;
        public StateArbiter.Priority shutdownModeGaze;
        public StateArbiter.Priority rulescriptGaze;

        [SerializeField, TextArea(5, 10)] string m_GazeNotes;

        #endregion // Gaze

        #region Particle

        [Header("Particle")]
        public StateArbiter.Priority knockoutParticles;

        [SerializeField, TextArea(5, 10)] string m_ParticleNotes;

        #endregion // Particle
        #endregion // Body

        #region Behaviors

        /// <summary>
        /// Shutdown mode, knockout, sleep and stargate have a priority here and also priorities in
        /// the channel groups above, so changing how one of them ranks may mean editing several
        /// fields.
        /// </summary>
        [Header("Exclusive Behaviors")]
        public StateArbiter.Priority beingInShutdownMode;
        public StateArbiter.Priority beingKnockedout;
        public StateArbiter.Priority beingAsleep;
        public StateArbiter.Priority beingStargated;
        /// <summary>
        /// ReactingToObjectives and AntiSpaz begin with a capital letter, unlike the fields around
        /// them; keep that spelling, because the saved value is keyed by it.
        /// </summary>
        public StateArbiter.Priority ReactingToObjectives;
        [SerializeField, TextArea(5, 10)] string m_BehaviorsNotes;
        #endregion // Behaviors

        #region Drag State
        [Header("Drag State")]
        public StateArbiter.Priority AntiSpaz;
        public StateArbiter.Priority sleepingDrag;
        [SerializeField, TextArea(5, 10)] string m_DragNotes;
        #endregion // Drag State
    }
}
