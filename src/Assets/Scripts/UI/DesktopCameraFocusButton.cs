/*
 * Sets up one cloned camera focus button: the localized label with a 1-based number, the number by
 * itself, the 0-based index that click handlers pass on, and a parent under the given container at
 * unit scale.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

namespace Lorbetor
{
	public class DesktopCameraFocusButton : MonoBehaviour
	{
		public TextMeshProUGUI text;
		public TextMeshProUGUI camNum;
		public Toggle toggle;
		public int index;

		[SerializeField] private LocalizedString m_Label;

		public GameObject isOnObject;
		public GameObject isOnRadio;

		public void Initialize(int labelNumber, Transform parent)
		{
			this.text.text = string.Format(m_Label, labelNumber + 1);
			this.camNum.text = string.Format("{0}", labelNumber + 1);
			this.index = labelNumber;
			this.transform.parent = parent;
			this.transform.localScale = Vector3.one;
		}
	}
}
