/*
 * Asset for a read-only float display whose value is capped at HighestDynamicMax. It passes the
 * display multiplier and text format on to the control, and handles a new maximum either by
 * snapping the value to it or by re-running the cap.
 */
using System;
using EasyInput;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    [Serializable]
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Dynamic Max Float Read Only Property Metadata", fileName = "DynamicMaxROPropertyMetadata")]
    public class DynamicMaxFloatReadOnlyPropertyMetadata : DynamicFloatPropertyMetadata<float, PropertyReadOnlyFloat>
    {
        protected override void ConfigureControl(PropertyReadOnlyFloat inControl)
        {
            base.ConfigureControl(inControl);

            inControl.displayMultiplier = displayMultiplier;
            // An empty or null format falls back to PropertySlider.defaultTextFormat.
            inControl.textFormat = !string.IsNullOrEmpty(textFormat) ? textFormat : PropertySlider.defaultTextFormat;
        }

        public override float ProcessValueThreadSafe(float value, out bool changed)
        {
            const bool c_ProcessorChanged = true;

            // The base processing runs first, and the cap then only lowers values. Values below
            // the lowest dynamic max are left as they are.
            value = base.ProcessValueThreadSafe(value, out changed);

            if (value > HighestDynamicMax)
            {
                // OR-ing in true marks the value as changed whenever the cap applies, keeping any
                // change the base already reported.
                changed |= c_ProcessorChanged;
                value = HighestDynamicMax;
            }

            return value;
        }

        public override float GetAdjustedFloatValue(float inValue)
        {
            return base.GetAdjustedFloatValue(inValue);
        }

        public override bool SetNewMaxFloatValue(float inValue, Property<float> inProperty)
        {
            // The old value is captured so the return value can tell whether this call moved it.
            float oldValue = inProperty.Value;

            if (AutoSnapToMaxOnAdjust)
            {
                inProperty.Value = inValue;
            }
            else
            {
                // Without auto-snap, the current value is only re-capped against
                // HighestDynamicMax, not against inValue.
                inProperty.Value = ProcessValueThreadSafe(inProperty.Value, out bool blocked);
            }

            // The comparison is approximate, so float noise does not count as a change.
            return !Mathf.Approximately(oldValue, inProperty.Value);
        }
    }
}
