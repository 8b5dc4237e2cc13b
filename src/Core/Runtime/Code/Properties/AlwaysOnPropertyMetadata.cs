/*
 * Asset that configures a toggle control for a boolean property. It also carries an alternative
 * description text.
 */
using EasyInput;
using UnityEngine;
using I2.Loc;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Always On Property Metadata", fileName = "AlwaysOnPropertyMetadata")]
    public class AlwaysOnPropertyMetadata : PropertyMetadata<bool, PropertyToggle>
    {
        /// <summary>
        /// Exposed read-only through overrridenDescription; nothing in this class reads it itself.
        /// </summary>
        [SerializeField, TextArea(2, 5)] private string m_OverriddenDescription = "Description";
        public string overrridenDescription
        {
            get { return m_OverriddenDescription; }
        }
        [SerializeField] private bool m_DisplayInvert = false;

        protected override void ConfigureControl(PropertyToggle inControl)
        {
            base.ConfigureControl(inControl);

            // Applied after the base setup, so this value wins over anything the base sets on
            // displayInvert.
            inControl.displayInvert = m_DisplayInvert;
        }
    }
}
