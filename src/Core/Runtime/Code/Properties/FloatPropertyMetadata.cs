/*
 * Asset that configures a slider for a float property with fixed minimum and maximum values. It
 * sets the slider range in display units, along with the multiplier, increment and text format,
 * and clamps every processed value into [minValue, maxValue].
 */
using EasyInput;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Float Property Metadata", fileName = "FloatPropertyMetadata")]
    public class FloatPropertyMetadata : PropertyMetadata<float, PropertySlider>
    {
        [SerializeField] private float m_MinValue = 0f;
        public float minValue => m_MinValue;
        [SerializeField] private float m_MaxValue = 100f;
        public float maxValue => m_MaxValue;
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name m_Increment when assets
        /// load.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_Increment")] private float m_DisplayIncrement = 1f;
        public float displayIncrement => m_DisplayIncrement;
        /// <summary>
        /// Scales stored values into slider units. The range below and the control both use it.
        /// </summary>
        [SerializeField] private float m_DisplayMultiplier = 1f;
        public float displayMultiplier => m_DisplayMultiplier;
        [SerializeField] private string m_TextFormat = null;
        public string textFormat => m_TextFormat;

        protected override void ConfigureControl(PropertySlider inControl)
        {
            base.ConfigureControl(inControl);

            if(inControl.slider != null)
            {
                // Example: min 0, max 1 and multiplier 100 give a slider that runs from 0 to 100.
                inControl.slider.minValue = m_MinValue * m_DisplayMultiplier;
                inControl.slider.maxValue = m_MaxValue * m_DisplayMultiplier;
            }
            inControl.displayMultiplier = m_DisplayMultiplier;
            inControl.displayIncrement = m_DisplayIncrement;
            // An empty or null format falls back to PropertySlider.defaultTextFormat.
            inControl.textFormat = !string.IsNullOrEmpty(m_TextFormat) ? m_TextFormat : PropertySlider.defaultTextFormat;
        }

        public override float ProcessValueThreadSafe(float value, out bool changed)
        {
            const bool c_ProcessorChanged = true;

            // The base processing runs first, then the clamp. Example: with a range of 0 to 100,
            // an input of 120 becomes 100 and changed is set to true.
            value = base.ProcessValueThreadSafe(value, out changed);

            if (value < minValue)
            {
                // OR-ing in true keeps any change the base already reported and adds the clamp's
                // own change.
                changed |= c_ProcessorChanged;
                value = minValue;
            }
            else if (value > maxValue)
            {
                changed |= c_ProcessorChanged;
                value = maxValue;
            }

            return value;
        }
    }
}
