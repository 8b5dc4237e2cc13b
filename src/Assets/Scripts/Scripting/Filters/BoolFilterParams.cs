/*
 * Passes when the input bool is true; the base class then applies Enabled and Invert around that
 * result.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public class BoolFilterParams : FilterParams<bool>
    {
        protected override bool EvaluateInternal(bool inParameter)
        {
            return inParameter;
        }
    }
}
