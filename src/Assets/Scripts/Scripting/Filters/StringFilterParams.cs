/*
 * Passes when ScriptUtils.StringMatch accepts the input against the Filter value, with the input
 * passed first.
 */
using System;
using BeauUtil;
using RuleScript;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public class StringFilterParams : FilterParams<string>
    {
        [Header("Filter")]
        public string Filter;

        protected override bool EvaluateInternal(string inParameter)
        {
            return ScriptUtils.StringMatch(inParameter, Filter);
        }
    }
}
