/*
 * Passes when the input group id equals Filter, compared with RSGroupId's equality operator,
 * before the base class applies Enabled and Invert.
 */
using System;
using RuleScript.Data;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public class GroupFilterParams : FilterParams<RSGroupId>
    {
        [Header("Filter")]
        public RSGroupId Filter;

        protected override bool EvaluateInternal(RSGroupId inParameter)
        {
            return inParameter == Filter;
        }
    }
}
