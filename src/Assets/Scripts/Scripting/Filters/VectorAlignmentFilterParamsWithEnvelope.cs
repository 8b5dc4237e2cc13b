/*
 * Adds an editable attack and decay envelope to the vector alignment filter, so its signal ramps
 * over time instead of snapping. ValidateParams clamps both the alignment range and the envelope
 * timings.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    /// <summary>
    /// Vector alignment filter with envelope.
    /// </summary>
    [Serializable]
    public class VectorAlignmentFilterParamsWithEnvelope : VectorAlignmentFilterParams
    {
        [Header("Timing")]
        public FilterEnvelope Envelope;

        protected override FilterEnvelope GetEnvelope()
        {
            return Envelope;
        }

        public override void ValidateParams()
        {
            base.ValidateParams();
            Envelope.Validate();
        }
    }
}
