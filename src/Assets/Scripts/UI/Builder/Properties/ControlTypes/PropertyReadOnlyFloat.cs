/*
 * Shows a float property as read-only text. The value is scaled by a display multiplier and
 * formatted with a format string, or replaced by the mixed-value text when the bound values
 * disagree. Changing the multiplier or the format redraws the text from the current properties.
 */
using TMPro;
using UnityEngine;

namespace Lorbetor
{
    public class PropertyReadOnlyFloat : PropertyControl<float>
    {
        [SerializeField] private TextMeshProUGUI m_ValueText = null;
        
        /// <summary>
        /// Shows at most one decimal place: for example, 2.5 shows as "2.5" and 3.0 as "3".
        /// </summary>
        public static readonly string defaultTextFormat = "{0:0.#}";
        
        private float m_DisplayMultiplier = 1;
        public float displayMultiplier
        {
            get { return m_DisplayMultiplier; }
            set
            {
                // Redraws only when the multiplier actually changes.
                if (m_DisplayMultiplier != value)
                {
                    m_DisplayMultiplier = value;
                    if (properties != null)
                    {
                        OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
                    }
                }
            }
        }

        private string m_TextFormat = defaultTextFormat;
        public string textFormat
        {
            get { return m_TextFormat; }
            set
            {
                m_TextFormat = value;
                // Redraws on every assignment, with no equality check.
                OnPropertiesChanged();
            }
        }
        
        protected override void OnPropertiesChanged()
        {
            if (properties != null)
            {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
            }
        }

        protected override void OnPropertiesValueChanged(float inValue, bool inIsMixed)
        {
            if (m_ValueText != null)
            {
                if (inIsMixed)
                {
                    m_ValueText.text = MixedValueText;
                }
                else
                {
                    // The multiplier affects the display only. For example, 0.5 with a multiplier
                    // of 100 shows as "50".
                    m_ValueText.text = string.Format(textFormat, inValue * displayMultiplier);
                }
            }
        }
    }
}
