/*
 * Paint theme list: each item is initialized with a toggle callback and filled from its theme.
 * OnThemeItemSelected fires only when an item's toggle turns on, never when it turns off.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
	public class ThemeListUI : ListUI<PaintThemeItem, PaintTheme>
	{
		protected override void ClearItem(PaintThemeItem inItem)
		{

		}

		public event Action<PaintThemeItem> OnThemeItemSelected;

		protected override void InitItem(PaintThemeItem inItem)
		{
			inItem.Init();
			inItem.SetToggleCallback(OnValueChanged);
		}

		protected override void UpdateItem(PaintThemeItem inItem, PaintTheme inData)
		{
			inItem.SetContent(inData);
		}

		private void OnValueChanged(bool toggleValue, PaintThemeItem inItem)
		{
			if (toggleValue)
				OnThemeItemSelected?.Invoke(inItem);
		}
	}
}
