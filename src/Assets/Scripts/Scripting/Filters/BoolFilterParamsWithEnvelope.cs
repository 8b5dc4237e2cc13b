/*
 * Adds an editable attack and decay envelope to the boolean filter, so its signal ramps over time
 * instead of snapping. ValidateParams also clamps the envelope timings to zero or more.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    /// <summary>
    /// Boolean filter with envelope.
    /// </summary>
    [Serializable]
    public class BoolFilterParamsWithEnvelope : BoolFilterParams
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
