/*
 * Pairs a speech bubble kind with the sprite drawn for it; SpeechBubbleKey lists the kinds.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes {
    [System.Serializable]
    public struct SpeechBubbleData {
        public SpeechBubbleKey key;
        public Sprite sprite;
    }

    public enum SpeechBubbleKey {
        Item,
        Stop,
        Question,
        Nothing,
        ItemWant,
    }
}
