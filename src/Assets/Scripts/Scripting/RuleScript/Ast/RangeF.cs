/*
 * Holds a pair of floats, Min and Max.
 */
using System;
using BeauUtil;
using UnityEngine;

namespace Lorbetor.Scripting {

    /// <summary>
    /// Serializable float range.
    /// </summary>
    [Serializable]
    public struct RangeF {
        /// <summary>
        /// Nothing here keeps Min at or below Max, so callers must not assume it.
        /// </summary>
        public float Min;
        public float Max;
    }
}
