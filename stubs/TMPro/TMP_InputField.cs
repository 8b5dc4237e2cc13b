// Stand-in of TextMesh Pro's input field and dropdown for running Lorbetor off the engine: text, selection, options and values raise their events as in TMP;
// a focused field takes the frame's typed characters (Input.inputString).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// Unlike TMP's, this field has no text component, placeholder or caret, so its text is kept
	/// and edited but never shown.
	/// </summary>
	public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SelectionEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private bool m_ReadOnly;
		[SerializeField] private bool m_MultiLine;
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
		[SerializeField] private SelectionEvent m_OnBeginEdit = new SelectionEvent();
		[SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
		[SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		private bool m_Focused;
		private string m_OriginalText;
		private int m_AnchorPosition;
		private int m_FocusPosition;

		public OnValidateInput onValidateInput { get; set; }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
		public SelectionEvent onBeginEdit { get { return m_OnBeginEdit; } set { m_OnBeginEdit = value; } }
		public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
		public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
		public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
		public bool multiLine { get { return m_MultiLine; } }
		public bool isFocused { get { return m_Focused; } }

		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}

		public void SetTextWithoutNotify(string input) { SetText(input, false); }

		private void SetText(string value, bool sendCallback)
		{
			string v = value ?? string.Empty;
			if (!m_MultiLine)
				v = v.Replace("\n", string.Empty).Replace("\r", string.Empty);
			if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
				v = v.Substring(0, m_CharacterLimit);
			if (m_Text == v)
				return;
			m_Text = v;
			m_AnchorPosition = Mathf.Clamp(m_AnchorPosition, 0, m_Text.Length);
			m_FocusPosition = Mathf.Clamp(m_FocusPosition, 0, m_Text.Length);
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Text);
		}

		/// <summary>Positions in the text: the selection runs from the anchor to the focus (the caret).</summary>
		public int selectionStringAnchorPosition { get { return m_AnchorPosition; } set { m_AnchorPosition = Mathf.Clamp(value, 0, m_Text.Length); } }
		public int selectionStringFocusPosition { get { return m_FocusPosition; } set { m_FocusPosition = Mathf.Clamp(value, 0, m_Text.Length); } }
		public int selectionAnchorPosition { get { return m_AnchorPosition; } set { selectionStringAnchorPosition = value; } }
		public int selectionFocusPosition { get { return m_FocusPosition; } set { selectionStringFocusPosition = value; } }

		public void MoveTextEnd(bool shift)
		{
			m_FocusPosition = m_Text.Length;
			if (!shift)
				m_AnchorPosition = m_FocusPosition;
		}

		public void ReleaseSelection() { m_AnchorPosition = m_FocusPosition; }

		/// <summary>
		/// Does nothing here, since this field has no text component or caret to reset.
		/// </summary>
		public void ResetTextComponentLocalPositionAndSyncCaret() { }

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable() || m_Focused)
				return;
			// TMP selects all on focus only while onFocusSelectAll is set, which it is by default;
			// here the text is always selected.
			m_Focused = true;
			// as TMP's onFocusSelectAll: the text is selected, and typing replaces it
			m_OriginalText = m_Text;
			m_AnchorPosition = 0;
			m_FocusPosition = m_Text.Length;
			m_OnBeginEdit.Invoke(m_Text);
		}

		public void DeactivateInputField() { DeactivateInputField(false); }
		public void DeactivateInputField(bool clearSelection)
		{
			if (!m_Focused)
				return;
			m_Focused = false;
			if (clearSelection)
				ReleaseSelection();
			m_OnEndEdit.Invoke(m_Text);
		}

		/// <summary>As TMP's: the field selected (by the EventSystem) raises onSelect, then is focused.</summary>
		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			m_OnSelect.Invoke(m_Text);
			ActivateInputField();
		}

		/// <summary>As TMP's: the field deselected ends its edit, then raises onDeselect.</summary>
		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
			m_OnDeselect.Invoke(m_Text);
		}

		/// <summary>As TMP's: a left click focuses the field, even one that is still the EventSystem's selection.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				ActivateInputField();
		}

		/// <summary>
		/// While focused, as TMP's: the left and right arrows move the caret, with Shift the selection's end, and Control
		/// (or Command) and C copy the selection (a read-only field's too); the frame's typed characters go in at the caret
		/// (replacing the selection), each through onValidateInput and within the character limit, as do the clipboard's on
		/// Control (or Command) and V; Backspace deletes, Return (on a single line) submits and ends
		/// the edit, Escape ends it with the text it started with.
		/// </summary>
		protected virtual void LateUpdate()
		{
			if (!m_Focused)
				return;
			// TMP also handles Delete, Home, End, the Up and Down arrows, and Control with A or X;
			// here those keys do nothing.
			bool left = Input.GetKeyDown(KeyCode.LeftArrow);
			if (left || Input.GetKeyDown(KeyCode.RightArrow))
				MoveCaret(left, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
			// with Control or Command held, C copies the selection, a read-only field's too
			if (Input.shortcutHeld && Input.GetKeyDown(KeyCode.C) && m_AnchorPosition != m_FocusPosition)
				GUIUtility.systemCopyBuffer = m_Text.Substring(Math.Min(m_AnchorPosition, m_FocusPosition), Math.Abs(m_AnchorPosition - m_FocusPosition));
			if (m_ReadOnly)
				return;
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				SetText(m_OriginalText, true);
				DeactivateInputField(true);
				return;
			}
			string typed = Input.inputString;
			// with Control or Command held, inputString is empty: V types the clipboard
			if (Input.shortcutHeld && Input.GetKeyDown(KeyCode.V))
				typed = new string(GUIUtility.systemCopyBuffer.Where((c) => c >= ' ' || (c == '\n' && m_MultiLine)).ToArray());
			foreach (char c in typed)
			{
				if (c == '\n' && !m_MultiLine)
				{
					m_OnSubmit.Invoke(m_Text);
					DeactivateInputField(true);
					return;
				}
				int first = Math.Min(m_AnchorPosition, m_FocusPosition);
				int length = Math.Abs(m_AnchorPosition - m_FocusPosition);
				if (c == '\b')
				{
					if (length == 0 && first > 0)
					{
						first--;
						length = 1;
					}
					Replace(first, length, string.Empty);
					continue;
				}
				char added = onValidateInput != null ? onValidateInput(m_Text, first, c) : c;
				if (added != '\0' && (m_CharacterLimit == 0 || m_Text.Length - length < m_CharacterLimit))
					Replace(first, length, added.ToString());
			}
		}

		/// <summary>As TMP's MoveLeft and MoveRight: without Shift, a selection shrinks to its end on that side, else the caret moves a character; with Shift, the selection's focus moves a character, its anchor kept.</summary>
		private void MoveCaret(bool inLeft, bool inShift)
		{
			if (!inShift && m_AnchorPosition != m_FocusPosition)
			{
				m_AnchorPosition = m_FocusPosition = inLeft ? Math.Min(m_AnchorPosition, m_FocusPosition) : Math.Max(m_AnchorPosition, m_FocusPosition);
				return;
			}
			m_FocusPosition = Mathf.Clamp(m_FocusPosition + (inLeft ? -1 : 1), 0, m_Text.Length);
			if (!inShift)
				m_AnchorPosition = m_FocusPosition;
		}

		private void Replace(int inFirst, int inLength, string inWith)
		{
			m_AnchorPosition = m_FocusPosition = inFirst + inWith.Length;
			SetText(m_Text.Remove(inFirst, inLength).Insert(inFirst, inWith), true);
		}

		/// <summary>As TMP's: a submit (the EventSystem's, not the Enter key's) focuses a field that is not focused, and leaves a focused one editing.</summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			if (!m_Focused)
				ActivateInputField();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}

	/// <summary>
	/// Unlike TMP's, this dropdown has no caption text or image, so a new value or option list is
	/// never shown on the dropdown itself.
	/// </summary>
	public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;

			public OptionData() { }
			public OptionData(string text) { m_Text = text; }

			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private int m_Value;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public int value
		{
			get { return m_Value; }
			set { SetValue(value, true); }
		}

		public void SetValueWithoutNotify(int input) { SetValue(input, false); }

		private void SetValue(int input, bool sendCallback)
		{
			int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
			if (m_Options.Count == 0)
				v = 0;
			if (m_Value == v)
				return;
			m_Value = v;
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Value);
		}

		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); }

		public void AddOptions(List<string> options)
		{
			foreach (string s in options)
				m_Options.Add(new OptionData(s));
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
		}

		private GameObject m_List;

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				Show();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Show(); }

		/// <summary>
		/// Opens the option list: a row per option below the dropdown, each of its size, laid over the rest of its canvas;
		/// the row picked sets the value and closes the list.
		/// </summary>
		public void Show()
		{
			// TMP builds the list from its template, with labels, a scroll view and a blocker that
			// closes it on a click elsewhere; here the rows are bare Image and Toggle objects, and
			// the list closes only when a row is picked or Hide runs.
			if (m_List != null || !IsActive() || !IsInteractable())
				return;
			Vector2 size = ((RectTransform) transform).rect.size;
			m_List = new GameObject("Dropdown List", typeof(RectTransform));
			m_List.transform.SetParent(transform, false);
			((RectTransform) m_List.transform).sizeDelta = Vector2.zero;
			for (int i = 0; i < m_Options.Count; i++)
			{
				GameObject row = new GameObject("Item " + i + ": " + m_Options[i].text, typeof(RectTransform));
				RectTransform rect = (RectTransform) row.transform;
				rect.SetParent(m_List.transform, false);
				rect.sizeDelta = size;
				rect.anchoredPosition = new Vector2(0, -(i + 1) * size.y);
				row.AddComponent<Image>();
				Toggle toggle = row.AddComponent<Toggle>();
				toggle.SetIsOnWithoutNotify(i == m_Value);
				int index = i;
				toggle.onValueChanged.AddListener((on) => { value = index; Hide(); });
			}
			Canvas[] canvases = GetComponentsInParent<Canvas>();
			m_List.transform.SetParent(canvases[canvases.Length - 1].transform, true);
		}

		public void Hide()
		{
			// TMP fades the list out and destroys it after a short delay; here it is destroyed at
			// once.
			if (m_List != null)
				Destroy(m_List);
			m_List = null;
		}
	}
}
