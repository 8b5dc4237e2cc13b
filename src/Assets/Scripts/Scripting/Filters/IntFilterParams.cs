/*
 * Passes when the integer lies within Min and Max inclusive; for example, Min 1 and Max 3 accept
 * 1, 2 and 3.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public class IntFilterParams : FilterParams<int>
    {
        [Header("Filter")]
        public int Min;
        public int Max;

        protected override bool EvaluateInternal(int inParameter)
        {
            return inParameter >= Min && inParameter <= Max;
        }
    }
}
