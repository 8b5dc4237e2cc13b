/*
 * A Unity ScriptableObject asset holding tunable values for humans: drag sets, a blink rate range,
 * force thresholds, lower-body control magnitudes, animation tables, voice settings and
 * per-behaviour arbitration priorities. Two editor context-menu actions work on the stored arrays.
 * One rebuilds the arm animation table from the arm key enum. The other checks the facial
 * animation tables for key coverage, sprite cell bounds and voice audio coverage, logging "!" to
 * the Unity console for each failure and returning nothing.
 */
using System;
using System.Linq;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
    /// <summary>
    /// The attribute adds an entry to the editor's Create menu, and inspector edits serialize into
    /// the asset, so the initializers below only seed newly created assets.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Human/Config")]
    public class HumanConfigurables : ScriptableObject
    {
        [Header("Drag Values")]
        public DragValues usualDrag;
        public DragValues antiSpazDrag;

        public DragValues unconsiousDrag;

        /// <summary>
        /// Serializable lets Unity store and show this struct in the inspector; nothing here checks
        /// that min does not exceed max.
        /// </summary>
        [Serializable]
        public struct FloatRange
        {
            public float min;
            public float max;
        }

        /// <summary>
        /// A new asset starts with min 0.1 and max 0.25.
        /// </summary>
        public FloatRange BlinkPerSecond = new FloatRange {min = .1f, max = .25f};
        public float headForceMagnitude = 2;
        public float backStraightnessForce = .1f;
        public float hitForceThreshold = 150;

        /// <summary>
        /// Fields in this and the following groups have no initializer, so they start at zero in a
        /// new asset until set in the inspector.
        /// </summary>
        [Header("Tick Rates")] 
        public float antiSpazTickRate;

        [Header("Durations")]
        public float knockoutDuration;
        
        [Header("Forces")]
        public float knockoutForce;

        public float annoyanceForceThreshold;
        public float antiSpazForceThreshold;

        /// <summary>
        /// Sitting weights the pelvis at 60 against a foot weight of 5, while the default set below
        /// reverses that balance to pelvis 1 and foot 40; back stays at 40 in both.
        /// </summary>
        public LowerBodyControlMagnitudes sitControlMagnitudes = new LowerBodyControlMagnitudes
        {
            pelvis = 60,
            foot = 5,
            back = 40
        };

        public LowerBodyControlMagnitudes defaultControlMagnitudes = new LowerBodyControlMagnitudes
        {
            pelvis = 1,
            foot = 40,
            back = 40
        };

        [Header("Mood")]
        public HumanMoodConfigurable moodConfigurable;

        [Header("Arm Animations")]
        public ArmAnimationData[] armAnimations;

        [Header("Leg Animations")]
        public LegAnimationData[] legAnimations;

        [Tooltip("All the Bool parameters on the animator")]
        public string[] legAnimationBools;

        [Header("Facial Animations")]
        public StaticFacialAnimationData[] unvoicedFacialAnimations;

        public SpokenFacialAnimationData[] voicedFacialAnimations;
        
        public SpeechBubbleData[] speechBubblesArray;
        
        public HumanFacialFeature.AnimationData eyeAnimationData;
        public HumanFacialFeature.AnimationData mouthAnimationData;

        public HeadAnimationData[] headAnimationData;

        public int numberOfMouthAnimationsPerSpeech = 6;

        [Header("Audio")]
        public HumanVoiceSetting[] voiceSettings;
	    public bool playOneClipPerSpeech = true;

        /// <summary>
        /// By default the knockout, sleeping, shutdown and stargate channels are Highest, the
        /// rulescript, sitting and seeing channels are Neutral, and mood alone is Low.
        /// </summary>
        [Header("Priorities")]
        public Priorities priorities = new Priorities
        {
            bumpReaction = StateArbiter.Priority.High,
            adjusting = StateArbiter.Priority.High,
            mood = StateArbiter.Priority.Low,
            beingInShutdownMode = StateArbiter.Priority.High,
            beingKnockedout = StateArbiter.Priority.Highest,
            beingAsleep = StateArbiter.Priority.Highest,
            AntiSpaz = StateArbiter.Priority.High,
            beingStargated = StateArbiter.Priority.High,
            shutdownModeArms = StateArbiter.Priority.Highest,
            shutdownModeLegs = StateArbiter.Priority.Highest,
            shutdownModeFace = StateArbiter.Priority.Highest,
            knockoutParticles = StateArbiter.Priority.Highest,
            knockoutArms = StateArbiter.Priority.Highest,
            knockoutLegs = StateArbiter.Priority.Highest,
            knockoutFace = StateArbiter.Priority.Highest,
            pathingGaze = StateArbiter.Priority.High,
            pathingLegs = StateArbiter.Priority.High,
            rulescriptArms = StateArbiter.Priority.Neutral,
            rulescriptLegs = StateArbiter.Priority.Neutral,
            rulescriptFace = StateArbiter.Priority.Neutral,
            speech = StateArbiter.Priority.High,
            stargateLegs = StateArbiter.Priority.Highest,
            stargateArms = StateArbiter.Priority.Highest,
            grabReactFace = StateArbiter.Priority.High,
            grabReactArms = StateArbiter.Priority.Neutral,
            rulescriptGaze = StateArbiter.Priority.Neutral,
            seeRobot = StateArbiter.Priority.Neutral,
            sleepingFace = StateArbiter.Priority.Highest,
            sleepingLegs = StateArbiter.Priority.Highest,
            sleepingArms = StateArbiter.Priority.Highest,
            sleepingGaze = StateArbiter.Priority.Highest,
            sleepingDrag = StateArbiter.Priority.Highest,
            shutdownModeGaze = StateArbiter.Priority.Highest,
            sitting = StateArbiter.Priority.Neutral,
            seeBlade = StateArbiter.Priority.Neutral,
            seeFire = StateArbiter.Priority.Neutral,
            ReactingToObjectives = StateArbiter.Priority.Neutral,            
        };

        /// <summary>
        /// Replaces the whole armAnimations array, so any entries already set, and their other
        /// fields, are discarded.
        /// </summary>
        [ContextMenu("Autofillarms")]
        public void fillarms()
        {
            // GetValues returns an array, so it is safe to enumerate twice here, once for Count
            // and once in the loop.
            var values = Enum.GetValues(typeof(ArmAnimationKey)).Cast<ArmAnimationKey>();
            armAnimations = new ArmAnimationData[values.Count()];
            int i = 0;
            foreach (var key in values)
            {
                // Each entry gets a single animator trigger spelled exactly like its enum member;
                // a key named X gets the trigger list {"X"}. Aliased enum values yield one entry
                // per value, all sharing the one name GetName returns.
                var name = Enum.GetName(typeof(ArmAnimationKey), key);
                armAnimations[i++] = new ArmAnimationData {animatorTriggers = new[] {name}, key = key};
            }
        }

        /// <summary>
        /// Keeps going after a failure, so one run can log many errors, and each message is a bare
        /// "!" with no context.
        /// </summary>
        [ContextMenu("Validate")]
        public void Validate()
        {
            // Every StaticFacialAnimationKey needs at least one entry with that key; duplicate
            // keys are not reported.
            foreach (var clause in Enum.GetValues(typeof(StaticFacialAnimationKey)).Cast<StaticFacialAnimationKey>())
            {
                if (!(unvoicedFacialAnimations.Any(a => a.key == clause))) Debug.LogError("!");
            }

            foreach (var unvoicedFacialAnimation in unvoicedFacialAnimations)
            {
                foreach (var eyeConfiguration in unvoicedFacialAnimation.eyeSprites)
                {
                    // A column of 4 or more, or a row of 6 or more, logs an error; column 3 and
                    // row 5 pass.
                    if (eyeConfiguration.column >= 4) Debug.LogError("!");
                    if (eyeConfiguration.row >= 6) Debug.LogError("!");
                }


                foreach (var mouthConfiguration in unvoicedFacialAnimation.mouthConfigurations)
                {
                    var value = mouthConfiguration;

                    {
                        if (value.mouthSprite.column >= 4) Debug.LogError("!");
                        if (value.mouthSprite.row >= 6) Debug.LogError("!");
                        var audios = value.audio;
                        // The audio rule runs only when no entry is Ungendered and all seven other
                        // genders, NoAudio included, are present; a list missing any of them skips
                        // the rule entirely.
                        if (
                            (!(audios.Any(x => x.gender == HumanGender.Ungendered)))
                            &&
                            ((audios.Any(y => y.gender == HumanGender.Masculine1)))
                            &&
                            ((audios.Any(z => z.gender == HumanGender.Feminine1)))
                            &&
                            ((audios.Any(@a => @a.gender == HumanGender.Masculine2)))
                            &&
                            ((audios.Any(b => b.gender == HumanGender.Feminine2)))
                            &&
                            ((audios.Any(c => c.gender == HumanGender.Masculine3)))
                            &&
                            ((audios.Any(d => d.gender == HumanGender.Feminine3)))
                            &&
                            ((audios.Any(e => e.gender == HumanGender.NoAudio)))
                        )
                        {
                            // Under that rule, at least one entry must carry the Null audio ID.
                            // Seven entries that all have real IDs log an error, while the same
                            // list with the NoAudio entry set to Null passes.
                            if (audios.All(w => w.audioID != Beaudio.AudioEventID.Null))
                                Debug.LogError("!");
                        }
                    }
                }
            }

            // Voiced animations repeat the same coverage check against SpokenFacialAnimationKey.
            foreach (var clause in Enum.GetValues(typeof(SpokenFacialAnimationKey)).Cast<SpokenFacialAnimationKey>())
            {
                if (!(voicedFacialAnimations.Any(a => a.key == clause))) Debug.LogError("!");
            }

            foreach (var facialAnimationData in voicedFacialAnimations)
            {
                foreach (var eyeConfiguration in facialAnimationData.eyeSprites)
                {
                    if (eyeConfiguration.column >= 4) Debug.LogError("!");
                    if (eyeConfiguration.row >= 6) Debug.LogError("!");
                }

                // Voiced data keeps its mouth cells as plain sprites, without per-mouth audio, so
                // the grid limits apply to them directly and audio is checked once per animation
                // on voiceData.
                foreach (var mouthConfiguration in facialAnimationData.mouthSprites)
                {
                    if (mouthConfiguration.column >= 4) Debug.LogError("!");
                    if (mouthConfiguration.row >= 6) Debug.LogError("!");
                }
                // Same gender and Null ID rule as the unvoiced mouths, applied here to the whole
                // animation's voiceData.
                if (
                (!(facialAnimationData.voiceData.Any(x => x.gender == HumanGender.Ungendered)))
                &&
                ((facialAnimationData.voiceData.Any(y => y.gender == HumanGender.Masculine1)))
                &&
                ((facialAnimationData.voiceData.Any(z => z.gender == HumanGender.Feminine1)))
                &&
                ((facialAnimationData.voiceData.Any(a => a.gender == HumanGender.Masculine2)))
                &&
                ((facialAnimationData.voiceData.Any(b => b.gender == HumanGender.Feminine2)))
                &&
                ((facialAnimationData.voiceData.Any(c => c.gender == HumanGender.Masculine3)))
                &&
                ((facialAnimationData.voiceData.Any(d => d.gender == HumanGender.Feminine3)))
                &&
                ((facialAnimationData.voiceData.Any(e => e.gender == HumanGender.NoAudio)))
                )
                {
                    if (facialAnimationData.voiceData.All(w => w.audioID != Beaudio.AudioEventID.Null))
                        Debug.LogError("!");
                }
            }
        }
    }
}
