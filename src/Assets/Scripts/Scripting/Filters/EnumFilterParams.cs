/*
 * Passes only when the input equals the single Filter value exactly, so a combination of flags
 * must match in full.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    public class EnumFilterParams<T> : FilterParams<T> where T : Enum
    {
        [Header("Filter")]
        public T Filter;

        protected override bool EvaluateInternal(T inParameter)
        {
            return inParameter.Equals(Filter);
        }
    }
}
