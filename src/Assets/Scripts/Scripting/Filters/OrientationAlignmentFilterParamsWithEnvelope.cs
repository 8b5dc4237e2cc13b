/*
 * Adds an editable attack and decay envelope to the orientation alignment filter, so its signal
 * ramps over time instead of snapping. ValidateParams clamps both the alignment range and the
 * envelope timings.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    /// <summary>
    /// Orientation alignment filter with envelope.
    /// </summary>
    [Serializable]
    public class OrientationAlignmentFilterParamsWithEnvelope : OrientationAlignmentFilterParams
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
