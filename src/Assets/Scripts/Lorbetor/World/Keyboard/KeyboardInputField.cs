/*
 * Unity selection, a left click or submit starts an edit. While an edit is open, Update polls the
 * physical keyboard each frame and edits through Type and Backspace. Both replace the
 * anchor-to-focus selection and pass the result through SetText. SetText normalizes the text,
 * keeps the selection in range and fires onValueChanged. m_Focused, m_OriginalText and the
 * selection ends are shared by all of these, and key input only takes effect between
 * ActivateInputField and DeactivateInputField.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// A text field that takes text from the VR keyboard (through KeyboardField) and, when focused,
    /// from the physical keyboard. Keeps a selection (anchor and focus) where text is inserted.
    /// </summary>
    public class KeyboardInputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Receives the current text, the index where the character will go (the start of the
        /// selection) and the character. Returning '\0' drops the character, and any other char is
        /// inserted in its place.
        /// </summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class TextEvent : UnityEvent<string> { }

        [SerializeField] private Text m_TextComponent = null;
        [SerializeField] private string m_Text = string.Empty;
        /// <summary>
        /// Zero means no limit, and the property setter stores at least zero.
        /// </summary>
        [SerializeField] private int m_CharacterLimit = 0;
        [SerializeField] private bool m_MultiLine = false;

        [SerializeField] private TextEvent m_OnBeginEdit = new TextEvent();
        [SerializeField] private TextEvent m_OnEndEdit = new TextEvent();
        [SerializeField] private TextEvent m_OnValueChanged = new TextEvent();

        private bool m_Focused;
        /// <summary>
        /// The text as it was when the edit began, which Escape restores.
        /// </summary>
        private string m_OriginalText;
        /// <summary>
        /// Anchor and focus are the two ends of the selection, counted in characters. Either one
        /// may be the larger, and equal values mean a caret with nothing selected.
        /// </summary>
        private int m_Anchor;
        private int m_Focus;

        #region Properties

        public event OnValidateInput onValidateInput;

        public TextEvent onBeginEdit { get { return m_OnBeginEdit; } }
        public TextEvent onEndEdit { get { return m_OnEndEdit; } }
        public TextEvent onValueChanged { get { return m_OnValueChanged; } }

        public bool isFocused { get { return m_Focused; } }
        public bool multiLine { get { return m_MultiLine; } }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            // Applies the current text again so it is cut to the new limit at once, firing
            // onValueChanged if it shrank. Example: a limit of 3 on "hello" gives "hel".
            set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public int selectionAnchorPosition
        {
            get { return m_Anchor; }
            set { m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionFocusPosition
        {
            get { return m_Focus; }
            set { m_Focus = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        #endregion // Properties

        public void SetTextWithoutNotify(string inText)
        {
            SetText(inText, false);
        }

        private void SetText(string inText, bool inNotify)
        {
            // Normalizes before comparing: null becomes empty, single-line fields lose their
            // newlines, and the text is cut to the limit.
            string value = inText ?? string.Empty;
            if (!m_MultiLine)
                value = value.Replace("\n", string.Empty);
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
                value = value.Substring(0, m_CharacterLimit);

            // An unchanged result returns here, so no onValueChanged fires and the selection is
            // left as it is.
            if (value == m_Text)
                return;

            m_Text = value;
            // Keeps both selection ends within the new text, so later Remove and Substring calls
            // stay in range.
            m_Anchor = Mathf.Min(m_Anchor, m_Text.Length);
            m_Focus = Mathf.Min(m_Focus, m_Text.Length);
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;

            if (inNotify)
                m_OnValueChanged.Invoke(m_Text);
        }

        #region Focus

        public void ActivateInputField()
        {
            // A field that is already focused, inactive or not interactable is left alone, so
            // onBeginEdit fires once per edit.
            if (m_Focused || !IsActive() || !IsInteractable())
                return;

            m_Focused = true;
            m_OriginalText = m_Text;
            // Selects the whole text, so the first character typed replaces it.
            m_Anchor = 0;
            m_Focus = m_Text.Length;
            m_OnBeginEdit.Invoke(m_Text);
        }

        public void DeactivateInputField()
        {
            if (!m_Focused)
                return;

            m_Focused = false;
            // Collapses the selection to a caret at the end before onEndEdit fires.
            m_Anchor = m_Focus = m_Text.Length;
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

        /// <summary>
        /// A left click focuses the field, as Unity's InputField does, even one that is still the EventSystem's selection
        /// (the press that selects a field has focused it already); a click that focuses it selects its text, so what is typed replaces it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                ActivateInputField();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (!m_Focused)
                ActivateInputField();
        }

        protected override void OnDisable()
        {
            // Disabling the component ends any open edit, so listeners still receive onEndEdit.
            DeactivateInputField();
            base.OnDisable();
        }

        #endregion // Focus

        #region Typing

        private void Update()
        {
            if (!m_Focused)
                return;

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Enter types a newline in multi-line fields unless Shift is held, and otherwise
                // ends the edit. The return keeps other keys from being handled in the same frame.
                if (m_MultiLine && !HotKey.GetShift())
                    Type('\n');
                else
                    DeactivateInputField();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // escape gives up the edit: the text it started with comes back
                SetText(m_OriginalText, true);
                DeactivateInputField();
                return;
            }

            // Backspace is handled before the modifier check, so it also works while Control is
            // held.
            if (Input.GetKeyDown(KeyCode.Backspace))
                Backspace();

            // with Control (or Command) held the keys make shortcuts, not letters: C copies the selection, V pastes
            if ((HotKey.GetModifierMask() & (ModifierMask.Control | ModifierMask.Command)) != 0)
            {
                // Copies the selected range, starting at the smaller end, with the distance
                // between the ends as its length. With no selection nothing is copied.
                if (Input.GetKeyDown(KeyCode.C) && m_Anchor != m_Focus)
                    Pasteboard.Set(m_Text.Substring(Mathf.Min(m_Anchor, m_Focus), Mathf.Abs(m_Anchor - m_Focus)));
                string pasted;
                if (Input.GetKeyDown(KeyCode.V) && Pasteboard.TryGet(out pasted))
                {
                    // Every pasted character goes through Type. Newlines are therefore dropped in
                    // single-line fields, the validator sees each character, and characters beyond
                    // the limit are rejected.
                    foreach (char c in pasted)
                        Type(c);
                }
                // Returning here keeps C and V from also typing letters.
                return;
            }

            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Relies on Unity's KeyCode values for A to Z (and for Alpha0 to Alpha9 below) being
            // consecutive, so the offset from the first key gives the character. Example:
            // KeyCode.D is 3 past A, so it types 'd', or 'D' with Shift.
            for (KeyCode key = KeyCode.A; key <= KeyCode.Z; key++)
            {
                if (Input.GetKeyDown(key))
                {
                    char c = (char) ('a' + (key - KeyCode.A));
                    Type(shift ? char.ToUpperInvariant(c) : c);
                }
            }
            for (KeyCode key = KeyCode.Alpha0; key <= KeyCode.Alpha9; key++)
            {
                if (Input.GetKeyDown(key))
                    Type((char) ('0' + (key - KeyCode.Alpha0)));
            }
            if (Input.GetKeyDown(KeyCode.Space))
                Type(' ');
            if (Input.GetKeyDown(KeyCode.Minus))
                Type(shift ? '_' : '-');
            if (Input.GetKeyDown(KeyCode.Period))
                Type('.');
            if (Input.GetKeyDown(KeyCode.Comma))
                Type(',');
        }

        /// <summary>
        /// Replaces the selection with one character and leaves the caret after it. Example: with
        /// text "hello", anchor 1 and focus 3, typing 'X' removes "el", gives "hXlo" and puts the
        /// caret at 2.
        /// </summary>
        private void Type(char inChar)
        {
            if (!m_MultiLine && inChar == '\n')
                return;
            int first = Mathf.Min(m_Anchor, m_Focus);
            if (onValidateInput != null)
            {
                inChar = onValidateInput(m_Text, first, inChar);
                if (inChar == '\0')
                    return;
            }

            int removeLength = Mathf.Abs(m_Anchor - m_Focus);
            string newText = m_Text.Remove(first, removeLength).Insert(first, inChar.ToString());
            // A character that would take the text past the limit is rejected whole, and the text
            // and selection stay unchanged.
            if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
                return;

            // The caret is set before SetText, which only lowers it to the new length, so it ends
            // up after the inserted character.
            m_Anchor = m_Focus = first + 1;
            SetText(newText, true);
        }

        /// <summary>
        /// Deletes the selection, or the character before the caret when nothing is selected. With
        /// no selection and the caret at the start, it does nothing. Example: "abc" with the caret
        /// at 2 becomes "ac" with the caret at 1.
        /// </summary>
        private void Backspace()
        {
            int first = Mathf.Min(m_Anchor, m_Focus);
            int removeLength = Mathf.Abs(m_Anchor - m_Focus);
            if (removeLength == 0)
            {
                if (first == 0)
                    return;
                first--;
                removeLength = 1;
            }

            m_Anchor = m_Focus = first;
            SetText(m_Text.Remove(first, removeLength), true);
        }

        #endregion // Typing
    }
}
