/*
 * Pairs a voice gender with a pitch range; nothing checks that the minimum is at or below the
 * maximum.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes {
    [System.Serializable]
    public struct HumanVoiceSetting {
        public HumanGender gender;
        public float minimumPitch;
        public float maximumPitch;
    }
}
