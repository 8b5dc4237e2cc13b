/*
 * Asset for a slider-driven float whose upper limit can be moved at runtime. It sets the slider
 * bounds and display settings on its control, clamps values between m_MinSliderValue and
 * maxSliderValue, and handles a new maximum by storing it and then snapping or re-clamping the
 * property's current value.
 */
using System;
using EasyInput;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    [Serializable]
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Dynamic Max Slider Property Metadata", fileName = "DynamicMaxSliderPropertyMetadata")]
    public class DynamicMaxFloatSliderPropertyMetadata : DynamicFloatPropertyMetadata<float, PropertySlider>
    {
        /// <summary>
        /// Passed to the slider control as its displayIncrement.
        /// </summary>
        [SerializeField] private float m_DisplayIncrement = 1f;
        public float displayIncrement => m_DisplayIncrement;
        [Header("Slider Fields")]
        [SerializeField] private float m_MinSliderValue = 0;
        /// <summary>
        /// Not serialized, so every load starts at this very large value until SetNewMaxFloatValue
        /// or the setter lowers it.
        /// </summary>
        private float m_MaxSliderValue = 9e+11f;

        public float maxSliderValue
        {
            get => m_MaxSliderValue;
            set => m_MaxSliderValue = value;
        }

        protected override void ConfigureControl(PropertySlider inControl)
        {
            base.ConfigureControl(inControl);

            if (inControl.slider != null) 
            {
                // Slider bounds are stored in display units. Example: min 0, max 50 and multiplier
                // 100 give a slider range of 0 to 5000.
                inControl.slider.minValue = m_MinSliderValue * displayMultiplier;
                // The slider's maximum is set only when the control is configured, so a later
                // change to maxSliderValue does not reach the slider here.
                inControl.slider.maxValue = m_MaxSliderValue * displayMultiplier;
            }
            
            inControl.displayMultiplier = displayMultiplier;
            inControl.displayIncrement = m_DisplayIncrement;
            inControl.textFormat = !string.IsNullOrEmpty(textFormat) ? textFormat : PropertySlider.defaultTextFormat;
        }

		public override float ProcessValueThreadSafe(float value, out bool changed)
        {
            const bool c_ProcessorChanged = true;

            // The clamp is applied after the base processing. Values below the minimum go up to
            // it, and values above maxSliderValue come down to it.
            value = base.ProcessValueThreadSafe(value, out changed);

            if (value < m_MinSliderValue)
            {
                changed |= c_ProcessorChanged;
                value = m_MinSliderValue;
            }
            else if (value > maxSliderValue)
            {
                changed |= c_ProcessorChanged;
                value = maxSliderValue;
            }

            return value;
        }

        public override float GetAdjustedFloatValue(float inValue)
        {
            return base.GetAdjustedFloatValue(inValue);
        }

        public override bool SetNewMaxFloatValue(float inValue, Property<float> inProperty)
        {
            // The new maximum is stored first, so the re-clamp below already uses it.
            maxSliderValue = inValue;
            
            float oldValue = inProperty.Value;

            if (AutoSnapToMaxOnAdjust)
            {
                inProperty.Value = inValue;
            }
            else
            {
                // Example: a value of 80 with a new maximum of 60 and no auto-snap is clamped to
                // 60, and the method returns true.
                inProperty.Value = ProcessValueThreadSafe(inProperty.Value, out bool blocked);
            }

            // Returns true only when the stored value actually moved, compared approximately.
            return !Mathf.Approximately(oldValue, inProperty.Value);
        }
    }
}
