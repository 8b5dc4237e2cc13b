// Replacement of the Advanced Color Picker asset's ColorPicker and ColorEyedropper, written from how Lorbetor calls them.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace AdvancedColorPicker
{
	[Serializable]
	public class ColorChangedEvent : UnityEvent<Color> { }

	public class ColorPicker : MonoBehaviour
	{
		[SerializeField] private Color m_CurrentColor = Color.white;

		public ColorChangedEvent OnColorChanged = new ColorChangedEvent();

		public Color CurrentColor
		{
			get { return m_CurrentColor; }
			set
			{
				if (m_CurrentColor == value)
					return;
				m_CurrentColor = value;
				OnColorChanged.Invoke(value);
			}
		}
	}

	/// <summary>
	/// Empty here: it picks no color, unlike the asset's eyedropper.
	/// </summary>
	public class ColorEyedropper : MonoBehaviour { }
}
