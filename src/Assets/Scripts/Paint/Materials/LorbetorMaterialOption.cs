/*
 * Wraps optional values of a prop in serialized form: each class pairs an is-set flag with a
 * value. TryGetValue reports the value only when the flag is set and the value is present.
 * Example: a set flag over a null value returns false with a null out value.
 */
using System;
using System.Collections.Generic;
using Lorbetor.Materials;
using UnityEngine;

namespace Algebraic
{
    /// <summary>
    /// Lorbetor material renderers that a prop may or may not have.
    /// </summary>
    [Serializable]
    public class LorbetorMaterialOption
    {
        [SerializeField] private bool m_IsSome = false;
        [SerializeField] private List<LorbetorMaterialRenderer> m_Value = new List<LorbetorMaterialRenderer>();

        public bool TryGetValue(out List<LorbetorMaterialRenderer> outValue)
        {
            // When the flag is set, the stored list itself is handed out, so changes made to it
            // persist.
            outValue = m_IsSome ? m_Value : null;
            return m_IsSome && m_Value != null;
        }
    }

    /// <summary>
    /// Renderers other than Lorbetor materials that a prop may or may not have.
    /// </summary>
    [Serializable]
    public class OtherRenderersOption
    {
        [SerializeField] private bool m_IsSome = false;
        [SerializeField] private List<Renderer> m_Value = new List<Renderer>();

        public bool TryGetValue(out List<Renderer> outValue)
        {
            outValue = m_IsSome ? m_Value : null;
            return m_IsSome && m_Value != null;
        }
    }

    /// <summary>
    /// A level-of-detail group that a prop may or may not have.
    /// </summary>
    [Serializable]
    public class LODGroupOption
    {
        [SerializeField] private bool m_IsSome = false;
        [SerializeField] private LODGroup m_Value = null;

        public bool TryGetValue(out LODGroup outValue)
        {
            outValue = m_IsSome ? m_Value : null;
            // For the LODGroup, the null check uses Unity's overloaded comparison, so a destroyed
            // group also counts as absent.
            return m_IsSome && m_Value != null;
        }
    }
}
