/*
 * Shows one part as a list row with an icon, a name label and a toggle. SetPart binds the row to a
 * part and follows the part's "name" property, so renames update the label and raise
 * onNameChanged. Pointer enter and exit are passed on as events carrying the bound part. SetColors
 * and ResetColors swap the toggle's color block while keeping the first one seen as the default.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
	public class PartItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private Image m_Icon = null;
		[SerializeField] private TextMeshProUGUI m_Text = null;
		[SerializeField] private Toggle m_Toggle = null;
		
		public Toggle toggle { 
			get { return m_Toggle; }
		}

		public Part part { 
			get { return m_Part; }
		}
		
		private Part m_Part = null;
		private ColorBlock? m_DefaultColors = null;

		private Property<string> m_NameProperty = null;
		
		public event Action onNameChanged = null;
		
		public event Action<Part> onMouseEnter;
		public event Action<Part> onMouseExit;

		
		/// <summary>
		/// The toggle's current colors are captured only on the first call, so later calls never
		/// overwrite the stored default with an earlier override.
		/// </summary>
		public void SetColors( ColorBlock inColors ) {
			if (!m_DefaultColors.HasValue) {
				m_DefaultColors = toggle.colors;
			}

			toggle.colors = inColors;
		}

		/// <summary>
		/// Restores the default captured by the first SetColors call; m_DefaultColors stays null
		/// until that call has happened.
		/// </summary>
		public void ResetColors() {
			ColorBlock? colors = m_DefaultColors;
			if (Combinators.C.TryGet(colors, out var col)) {
				toggle.colors = col;
			}
		}
		
		public void SetPart(Part inPart)
		{
			// Unsubscribes from the previous part's name property first; otherwise a rename of the
			// old part would still overwrite this row's label.
			if (m_NameProperty != null)
			{
				m_NameProperty.OnValueChanged -= OnNameChanged;
				m_NameProperty = null;
			}
			
			m_Part = inPart;
			if (m_Part != null)
			{
				PartMetadata meta = m_Part.metadata;
				SetIcon(meta?.listIcon);
				// A part without a "name" property gets the "[no name]" label and no rename
				// subscription.
				m_NameProperty = m_Part.properties?.Get<string>("name");
				if (m_NameProperty != null)
				{
					SetText(m_NameProperty.Value);
					m_NameProperty.OnValueChanged += OnNameChanged;
				}
				else
				{
					SetText("[no name]");
				}
			}
			else
			{
				SetIcon(null);
				SetText("[null]");
			}
			// Setting isOn through the property fires the toggle's onValueChanged listeners
			// whenever the value actually changes.
			toggle.isOn = (m_Part != null) && m_Part.isEditing;
		}

		public void SetIcon(Sprite inIcon)
		{
			if (m_Icon) m_Icon.sprite = inIcon;
		}

		public void SetText(string inText)
		{
			if (m_Text) m_Text.text = inText;
		}

		/// <summary>
		/// Runs from the bound name property; it updates the label and then forwards the change to
		/// onNameChanged subscribers.
		/// </summary>
		private void OnNameChanged(string inName)
		{
			if (m_Part != null)
			{
				SetText(inName);
				if (onNameChanged != null)
				{
					onNameChanged();
				}
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// The part passed out may be null when SetPart was last called with null.
			onMouseEnter?.Invoke(part);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			onMouseExit?.Invoke(part);
		}
		
		public bool isSelected { get{ return m_Toggle.isOn; } }
	}
}
