/*
 * Filter list entry that pairs a value item holding filter flags with a TextMeshPro label, exposed
 * through a read-only property.
 */
using BeauPools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    public abstract class FilterItem<FilterFlagT> : ValueItem<FilterFlagT>
    {
        [SerializeField] private TMPro.TextMeshProUGUI m_Text = null;
        
        public TMPro.TextMeshProUGUI text
        {
            get { return m_Text; }
        }
    }
}
