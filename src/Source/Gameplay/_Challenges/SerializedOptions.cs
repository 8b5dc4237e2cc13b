/*
 * Lets serialized assets mark a string or an inventory group as set or not set, and TryGetValue
 * hands out the value only when it is set.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A string that an asset may or may not set.
    /// </summary>
    [Serializable]
    public class StringOption
    {
        [SerializeField] private bool m_HasValue = false;
        [SerializeField] private string m_Value = null;

        public bool TryGetValue(out string outValue)
        {
            // A string that is set may still be null.
            outValue = m_HasValue ? m_Value : null;
            return m_HasValue;
        }
    }

    /// <summary>
    /// An inventory group that an asset may or may not set.
    /// </summary>
    [Serializable]
    public class InventoryGroupOption
    {
        [SerializeField] private bool m_HasValue = false;
        [SerializeField] private InventoryGroup m_Value = null;

        public bool TryGetValue(out InventoryGroup outValue)
        {
            outValue = m_HasValue ? m_Value : null;
            // Unlike the string option, a reference that is set but empty still reports no value.
            return m_HasValue && m_Value != null;
        }
    }
}
