/*
 * Asset that configures a flip toggle for a boolean property and passes on whether its display is
 * inverted.
 */
using UnityEngine;

namespace Lorbetor
{
	[CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Flip Property Metadata", fileName = "FlipPropertyMetadata")]
	public class FlipPropertyMetadata : PropertyMetadata<bool, FlipPropertyToggle>
	{
		[SerializeField] private bool m_DisplayInvert = false;

		protected override void ConfigureControl(FlipPropertyToggle inControl)
		{
			base.ConfigureControl(inControl);

			inControl.displayInvert = m_DisplayInvert;
		}		
	}
}
