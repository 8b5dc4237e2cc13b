// Stand-in of Unity's Slider, Scrollbar, ScrollRect and InputField for running Lorbetor off the engine: values clamp and raise their events as in Unity;
// a focused input field takes the frame's typed characters (Input.inputString).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>A slider whose value follows the mouse pressed and dragged along its rect, from its minimum at its left edge to its maximum at its right.</summary>
	public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private RectTransform m_FillRect;
		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		/// <summary>
		/// These rects are only kept: unlike Unity's slider, which stretches the fill and moves the
		/// handle to show the value, this one never changes them.
		/// </summary>
		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; } }
		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

		private float ClampValue(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			return m_WholeNumbers ? Mathf.Round(v) : v;
		}

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float v = ClampValue(input);
			if (m_Value == v)
				return;
			m_Value = v;
			if (sendCallback)
				m_OnValueChanged.Invoke(v);
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			UpdateDrag(eventData);
		}

		public virtual void OnDrag(PointerEventData eventData) { UpdateDrag(eventData); }

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

		private void UpdateDrag(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
				return;
			RectTransform rect = (RectTransform) transform;
			Vector2 local;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventData.pressEventCamera, out local) || rect.rect.width <= 0)
				return;
			// Unlike Unity's, the value always runs left to right over the slider's own rect.
			// There is no direction setting and no handle or fill area used as the track. No
			// offset is kept for a press that lands on the handle, so pressing the handle off its
			// centre makes the value jump.
			Set(Mathf.Lerp(m_MinValue, m_MaxValue, Mathf.Clamp01((local.x - rect.rect.xMin) / rect.rect.width)));
		}
	}

	/// <summary>
	/// Unlike Unity's scrollbar, this one takes no pointer presses or drags and never moves its
	/// handle rect; its value changes only through value, SetValueWithoutNotify or numberOfSteps.
	/// </summary>
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;
		[SerializeField] private int m_NumberOfSteps;
		[SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; Set(m_Value); } }
		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public float value
		{
			get
			{
				float v = m_Value;
				if (m_NumberOfSteps > 1)
					v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				return v;
			}
			set { Set(value); }
		}

		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

		private void Set(float input, bool sendCallback = true)
		{
			float old = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (old == value)
				return;
			if (sendCallback)
				m_OnValueChanged.Invoke(value);
		}
	}

	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private float m_ScrollSensitivity = 1f;
		[SerializeField] private RectTransform m_Viewport;
		/// <summary>
		/// The scroll rect only pushes its position to these bars, without their callback; unlike
		/// Unity's, it neither listens to them nor sets their size, so moving a bar does not scroll
		/// the content.
		/// </summary>
		[SerializeField] private Scrollbar m_HorizontalScrollbar;
		[SerializeField] private Scrollbar m_VerticalScrollbar;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		private Vector2 m_Normalized;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
		public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		/// <summary>No inertia runs off the engine; a velocity set is kept.</summary>
		public Vector2 velocity { get; set; }

		protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		// The content's and view's extents on an axis, in the view's space; false without a content.
		private bool Extents(int inAxis, out float outContentMin, out float outContentSize, out float outViewMin, out float outViewSize)
		{
			outContentMin = outContentSize = outViewMin = outViewSize = 0f;
			if (m_Content == null)
				return false;
			RectTransform view = viewRect;
			Rect viewR = view.rect;
			outViewMin = viewR.min[inAxis];
			outViewSize = viewR.size[inAxis];
			Vector3[] corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			float min = float.PositiveInfinity, max = float.NegativeInfinity;
			foreach (Vector3 c in corners)
			{
				float v = view.InverseTransformPoint(c)[inAxis];
				min = Mathf.Min(min, v);
				max = Mathf.Max(max, v);
			}
			outContentMin = min;
			outContentSize = max - min;
			return true;
		}

		private float GetNormalized(int inAxis)
		{
			float contentMin, contentSize, viewMin, viewSize;
			if (!Extents(inAxis, out contentMin, out contentSize, out viewMin, out viewSize))
				return m_Normalized[inAxis];
			if (contentSize <= viewSize)
				return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		private void SetNormalized(float inValue, int inAxis)
		{
			Vector2 before = normalizedPosition;
			float contentMin, contentSize, viewMin, viewSize;
			if (Extents(inAxis, out contentMin, out contentSize, out viewMin, out viewSize))
			{
				float hidden = contentSize - viewSize;
				float newContentMin = viewMin - inValue * hidden;
				float offset = newContentMin - contentMin;
				if (Mathf.Abs(offset) > 0.01f)
					Shift(offset, inAxis);
			}
			else
			{
				m_Normalized[inAxis] = inValue;
			}
			Scrollbar bar = inAxis == 0 ? m_HorizontalScrollbar : m_VerticalScrollbar;
			if (bar != null)
				bar.SetValueWithoutNotify(inValue);
			Vector2 after = normalizedPosition;
			if (after != before)
				m_OnValueChanged.Invoke(after);
		}

		// moves the content by an offset on an axis of the view's space
		private void Shift(float inOffset, int inAxis)
		{
			Vector3 localOffset = Vector3.zero;
			localOffset[inAxis] = inOffset;
			Vector3 world = viewRect.TransformVector(localOffset);
			Transform parent = m_Content.parent;
			m_Content.localPosition += parent != null ? parent.InverseTransformVector(world) : world;
		}

		// as Unity reckons it, the offset on an axis that brings the content's ends back to the view's, content shorter than
		// the view counting as the view's size about its pivot
		private float EndOffset(int inAxis)
		{
			float contentMin, contentSize, viewMin, viewSize;
			if (!Extents(inAxis, out contentMin, out contentSize, out viewMin, out viewSize))
				return 0f;
			if (contentSize < viewSize)
			{
				contentMin -= (viewSize - contentSize) * m_Content.pivot[inAxis];
				contentSize = viewSize;
			}
			float maxOffset = viewMin + viewSize - (contentMin + contentSize), minOffset = viewMin - contentMin;
			return maxOffset > 0.001f ? maxOffset : minOffset < -0.001f ? minOffset : 0f;
		}

		// the wheel's and a drag's move: the content goes to the position, no further on an axis that it moves than its ends
		// (off the engine, it neither overshoots nor springs back), and its change is told
		private void MoveContent(Vector2 inPosition)
		{
			Vector2 before = normalizedPosition;
			Vector2 moved = inPosition - m_Content.anchoredPosition;
			m_Content.anchoredPosition = inPosition;
			for (int axis = 0; axis < 2; axis++)
				if (moved[axis] != 0f)
					Shift(EndOffset(axis), axis);
			if (normalizedPosition != before)
				m_OnValueChanged.Invoke(normalizedPosition);
		}

		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set
			{
				SetNormalized(value.x, 0);
				SetNormalized(value.y, 1);
			}
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
		public virtual void OnEndDrag(PointerEventData eventData) { }

		// a drag moves the content with the pointer, as far in the view's space as the pointer went from where the drag began
		private Vector2 m_DragStartCursor, m_DragStartContent;

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (m_Content != null)
				m_DragStartContent = m_Content.anchoredPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_DragStartCursor);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			Vector2 cursor;
			if (m_Content == null || eventData.button != PointerEventData.InputButton.Left
				|| !RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out cursor))
				return;
			Vector2 delta = cursor - m_DragStartCursor;
			if (!m_Horizontal)
				delta.x = 0f;
			if (!m_Vertical)
				delta.y = 0f;
			MoveContent(m_DragStartContent + delta);
		}

		/// <summary>
		/// As Unity's (its Elastic default, settled at once): content left past its ends on a scrolled axis, as when it shrinks
		/// while scrolled, comes back to the view.
		/// </summary>
		protected virtual void LateUpdate()
		{
			if (m_Content == null)
				return;
			Vector2 offset = new Vector2(m_Horizontal ? EndOffset(0) : 0f, m_Vertical ? EndOffset(1) : 0f);
			if (offset == Vector2.zero)
				return;
			Vector2 before = normalizedPosition;
			for (int axis = 0; axis < 2; axis++)
				if (offset[axis] != 0f)
					Shift(offset[axis], axis);
			if (normalizedPosition != before)
				m_OnValueChanged.Invoke(normalizedPosition);
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (m_Content == null)
				return;
			Vector2 delta = data.scrollDelta;
			delta.y *= -1f;
			if (m_Vertical && !m_Horizontal)
			{
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
					delta.y = delta.x;
				delta.x = 0f;
			}
			if (m_Horizontal && !m_Vertical)
			{
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
					delta.x = delta.y;
				delta.y = 0f;
			}
			MoveContent(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
		}
	}

	public class InputField : Selectable, ISubmitHandler
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private bool m_ReadOnly;
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		private bool m_Focused;
		private string m_OriginalText;
		private bool m_AllSelected;

		public OnValidateInput onValidateInput { get; set; }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
		public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
		public bool isFocused { get { return m_Focused; } }

		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}

		public void SetTextWithoutNotify(string input) { SetText(input, false); }

		private void SetText(string value, bool sendCallback)
		{
			// Text set in code does not pass through onValidateInput here, unlike Unity's field,
			// which runs each character of a set text through it.
			string v = value ?? string.Empty;
			if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
				v = v.Substring(0, m_CharacterLimit);
			if (m_Text == v)
				return;
			m_Text = v;
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Text);
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable() || m_Focused)
				return;
			// Focus starts at once, so isFocused is already true on return, unlike Unity's, which
			// only asks for activation and focuses on its next update.
			m_Focused = true;
			// as Unity's onFocusSelectAll: the text is selected, and typing replaces it
			m_OriginalText = m_Text;
			m_AllSelected = true;
		}

		public void DeactivateInputField()
		{
			if (!m_Focused)
				return;
			m_Focused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		/// <summary>As Unity's: a submit (the EventSystem's, not the Enter key's) focuses a field that is not focused, and leaves a focused one editing.</summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			if (!m_Focused)
				ActivateInputField();
		}

		/// <summary>
		/// While focused, as Unity's (a single line): the frame's typed characters replace the text selected on focus, or go in at
		/// its end, each through onValidateInput and within the character limit; Backspace deletes, Return ends the edit, Escape
		/// ends it with the text it started with.
		/// </summary>
		protected virtual void LateUpdate()
		{
			if (!m_Focused || m_ReadOnly)
				return;
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				SetText(m_OriginalText, true);
				DeactivateInputField();
				return;
			}
			foreach (char c in Input.inputString)
			{
				if (c == '\n')
				{
					DeactivateInputField();
					return;
				}
				string text = m_AllSelected ? string.Empty : m_Text;
				m_AllSelected = false;
				if (c == '\b')
				{
					SetText(text.Length > 0 ? text.Substring(0, text.Length - 1) : text, true);
					continue;
				}
				char added = onValidateInput != null ? onValidateInput(text, text.Length, c) : c;
				if (added != '\0' && (m_CharacterLimit == 0 || text.Length < m_CharacterLimit))
					SetText(text + added, true);
			}
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}
}
