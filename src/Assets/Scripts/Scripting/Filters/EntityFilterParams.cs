/*
 * Passes when the given entity appears in Entities, found with Array.IndexOf, which throws if the
 * array is null.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public class EntityFilterParams : FilterParams<RSEntity>
    {
        [Header("Filter")]
        public RSEntity[] Entities;

        protected override bool EvaluateInternal(RSEntity inParameter)
        {
            return Array.IndexOf(Entities, inParameter) >= 0;
        }
    }
}
