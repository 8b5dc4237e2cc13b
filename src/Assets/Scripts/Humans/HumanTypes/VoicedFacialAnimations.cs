/*
 * Defines serializable data for facial animations. Spoken entries carry voice lines per gender;
 * static entries carry mouth configurations plus blink and audio replay settings. Both kinds take
 * their eye choices and mouth choices from arrays.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes {
    [System.Serializable]
    public struct MouthSprite {
        /// <summary>
        /// Row and column index a cell in a sprite grid, so row 1, column 2 is the third cell of
        /// the second row.
        /// </summary>
        [Tooltip("Top to bottom, starting at zero.")]
        public int row;
        [Tooltip("Left to right, starting at zero.")]
        public int column;
    }

    [System.Serializable]
    public struct SpokenFacialAnimationData {
        public SpokenFacialAnimationKey key;

        [Tooltip("At most one event per gender")]
        public HumanAudioData[] voiceData;

        [Tooltip("Chosen randomly")]
        public EyeSprite[] eyeSprites;

        [Tooltip("Chosen randomly")]
        public MouthSprite[] mouthSprites;

        [Tooltip("All played")]
        public HeadParticleKey[] particles;
    }

    [System.Serializable]
    public struct StaticFacialAnimationData {
        public StaticFacialAnimationKey key;

        [Tooltip("Chosen randomly")]
        public EyeSprite[] eyeSprites;

        [Tooltip("Chosen randomly")]
        public HumanAudibleMouthConfig[] mouthConfigurations;

        [Tooltip("All played")]
        public HeadParticleKey[] particles;
        public bool allowBlinking;
        public HumanConfigurables.FloatRange replayAudioRange;
    }

    /// <summary>
    /// Spoken keys run from 9 to 12 and static keys skip 9 to 12, so the two enums share no
    /// integer; Unity saves enums as integers, so renumbering a key changes saved data.
    /// </summary>
    public enum SpokenFacialAnimationKey {
        Happy = 9,
        Neutral,
        Sad,
        Angry
    }

    public enum StaticFacialAnimationKey
    {
        Happy = 1,
        Sad,
        Concerned,
        Recovering,
        Angry,
        Unconscious,
        Intrigued,
        RandomHappy,
        Neutral = 13,
        SuperHappy,
        RandomAwkward,
        Sleeping,
        Sigh,
        RandomAnnoyed,
        NervousSweat,
        RandomShocked,
        SportsCheer = 22,
        Hit,
    }
}
