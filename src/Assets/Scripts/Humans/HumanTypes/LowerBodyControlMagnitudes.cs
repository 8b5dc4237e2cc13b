/*
 * Holds three serializable magnitudes, one each for back, foot and pelvis.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes {
    [Serializable]
    public struct LowerBodyControlMagnitudes {
        public float back;
        public float foot;
        public float pelvis;
    }
}
