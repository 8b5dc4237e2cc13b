/*
 * Attack and decay times, in seconds, that set how fast a filter's signal ramps up after passing
 * and down after failing. Zero means an instant change.
 */
using System;
using BeauUtil;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    /// <summary>
    /// Time-based envelope.
    /// </summary>
    [Serializable]
    public struct FilterEnvelope
    {
        [Tooltip("Seconds it takes for a passed filter to be fully activated.")]
        public float Attack;

        [Tooltip("Seconds it takes for a failed filter to be fully deactivated.")]
        public float Decay;

        public void Validate()
        {
            if (Attack < 0) Attack = 0;
            if (Decay < 0) Decay = 0;
        }
    }
}
