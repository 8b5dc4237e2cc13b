/*
 * Asset that configures a toggle for a boolean property and passes on whether the toggle's display
 * is inverted.
 */
using UnityEngine;

namespace Lorbetor
{
	[CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Boolean Property Metadata", fileName = "BooleanPropertyMetadata")]
	public class BoolPropertyMetadata : PropertyMetadata<bool, PropertyToggle>
	{
		[SerializeField] private bool m_DisplayInvert = false;

		protected override void ConfigureControl(PropertyToggle inControl)
		{
			base.ConfigureControl(inControl);

			inControl.displayInvert = m_DisplayInvert;
		}
	}
}
