/*
 * Keeps, in the editor, a reference to this object's Button and its Image color as an RGB hex
 * string; OnValidate refreshes both whenever the component is edited.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
	[RequireComponent(typeof(Image), typeof(Button))]
	public class PaletteColorButton : MonoBehaviour
	{
		[SerializeField, ReadOnly]
		private string colorHTML = "";

		[SerializeField]
		private Button m_Button = null;
		public string ColorHTML { get { return colorHTML; } }
		public Button Button { get { return m_Button; } }

		#region Unity Callbacks

		void OnValidate()
		{
			m_Button = GetComponent<Button>();
			colorHTML = ColorUtility.ToHtmlStringRGB(GetComponent<Image>().color);
		}

		#endregion //Unity Callbacks
	}
}
