/*
 * Lists theme texture items, initializing each with a toggle callback that raises
 * OnThemeTexItemSelected only when an item turns on.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    
	public class ThemeTextureListUI : ListUI<ThemeTextureItem, ThemeTextureData>
	{
		public event Action<ThemeTextureItem> OnThemeTexItemSelected;

		protected override void ClearItem(ThemeTextureItem inItem) {
		}

		/// <summary>
		/// Init is safe to call even if the item's Awake already ran; the callback then replaces
		/// any earlier one.
		/// </summary>
		protected override void InitItem(ThemeTextureItem inItem)
		{
			inItem.Init();
			inItem.SetToggleCallback(OnValueChanged);
		}

		protected override void UpdateItem(ThemeTextureItem inItem, ThemeTextureData inData)
		{
			inItem.SetContent(inData);
		}
		
		
		/// <summary>
		/// Turning an item off raises nothing, so only selections reach OnThemeTexItemSelected.
		/// </summary>
		void OnValueChanged(bool toggleValue, ThemeTextureItem inItem) {
			if (toggleValue) {
				OnThemeTexItemSelected?.Invoke(inItem);
			}
		}
	}
}
