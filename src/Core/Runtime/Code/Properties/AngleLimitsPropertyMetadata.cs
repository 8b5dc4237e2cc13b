/*
 * Asset that configures an angle-range slider for a Range property and, after the base setup,
 * writes its own texts into the slider's minimum and maximum labels.
 */
using BeauCast;
using EasyInput;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Angle Limits Property Metadata", fileName = "AngleLimitsPropertyMetadata")]
    public class AngleLimitsPropertyMetadata : PropertyMetadata<Range, PropertyAnglesSlider>
    {
        /// <summary>
        /// Both default titles contain a line break, so they show on two lines.
        /// </summary>
        [SerializeField, TextArea(2, 5)] private string m_MinTitle = "REVERSE\nLIMIT";
        [SerializeField, TextArea(2, 5)] private string m_MaxTitle = "FORWARD\nLIMIT";

        protected override void ConfigureControl(PropertyAnglesSlider inControl)
        {
            base.ConfigureControl(inControl);

            // Each label is optional, and a missing one is simply skipped.
            if(inControl.minLabel != null)
            {
                inControl.minLabel.text = m_MinTitle;
            }
            if(inControl.maxLabel != null)
            {
                inControl.maxLabel.text = m_MaxTitle;
            }
        }
    }
}
