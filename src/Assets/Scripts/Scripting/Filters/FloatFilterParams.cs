/*
 * Passes when the input lies in the inclusive range Min to Max. If Min exceeds Max, nothing
 * passes.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public class FloatFilterParams : FilterParams<float>
    {
        [Header("Filter")]
        public float Min;
        public float Max;

        protected override bool EvaluateInternal(float inParameter)
        {
            return inParameter >= Min && inParameter <= Max;
        }
    }
}
