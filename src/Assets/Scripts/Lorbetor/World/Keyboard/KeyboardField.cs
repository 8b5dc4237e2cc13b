/*
 * Puts either a legacy KeyboardInputField or a TextMeshPro input field behind one API and links it
 * to the virtual keyboard and the hot-key manager. When editing begins, OpenKeyboardInternal
 * records the starting text, pushes this field as a hot-key context and, on the Development
 * platform mode, opens the keyboard for this field's mode. Keyboard keys reach the field through
 * Insert, Backspace and the Move methods, which rewrite text and selection. When editing ends,
 * OnEndEdit decides whether the edit was cancelled and closes the keyboard, then EndEdit restores
 * or commits the text, raises onEdited or onCancelled and pops the hot-key context.
 */
using System;
using BeauRoutine;
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor
{
    public class KeyboardField : MonoBehaviour, IHoverToolProvider, ICopyPasteHandler, IIncrementHandler, IPointerEnterHandler, IPointerExitHandler, IHotKeyContext
    {
        #region Event

        /// <summary>
        /// onTextChanged fires on every value change of the input field; onEdited on a committed
        /// edit, paste or increment; onCancelled when an edit ends cancelled or with the text
        /// unchanged.
        /// </summary>
        [Serializable]
        public sealed class KeyboardFieldEvent : UnityEvent<KeyboardField> { }

        [SerializeField]
        private KeyboardFieldEvent m_OnTextChanged = new KeyboardFieldEvent();

        [SerializeField, FormerlySerializedAs("onEdit")]
        private KeyboardFieldEvent m_OnEdited = new KeyboardFieldEvent();

        [SerializeField]
        private KeyboardFieldEvent m_OnCancelled = new KeyboardFieldEvent();

        #endregion // Event

        [SerializeField]
        private Keyboard.Mode m_Mode = Keyboard.Mode.Standard;

        /// <summary>
        /// Only one is used: Awake drops the legacy field when both are set, and the getters check
        /// the TMP field first.
        /// </summary>
        [SerializeField]
        private KeyboardInputField m_InputField = null;
        [SerializeField]
        private TMP_InputField m_InputFieldTMP = null;

        private Vector3 m_StartPos;

        public Keyboard.Mode mode
        {
            get { return m_Mode; }
        }

        public KeyboardFieldEvent onTextChanged
        {
            get { return m_OnTextChanged; }
        }

        public KeyboardFieldEvent onEdited
        {
            get { return m_OnEdited; }
        }

        public KeyboardFieldEvent onCancelled
        {
            get { return m_OnCancelled; }
        }

        /// <summary>
        /// False when neither field is assigned; the setter writes to whichever exist.
        /// </summary>
        public bool interactable
        {
            get
            {
                if (m_InputFieldTMP != null)
                    return m_InputFieldTMP.interactable;
                return m_InputField != null && m_InputField.interactable;
            }
            set
            {
                if (m_InputFieldTMP != null)
                    m_InputFieldTMP.interactable = value;
                if (m_InputField != null)
                    m_InputField.interactable = value;
            }
        }

        /// <summary>
        /// Returns null when neither input field is assigned.
        /// </summary>
        public string text
        {
            get
            {
                if (m_InputFieldTMP != null)
                    return m_InputFieldTMP.text;
                if (m_InputField != null)
                    return m_InputField.text;
                return null;
            }
            set
            {
                if (m_InputFieldTMP != null)
                    m_InputFieldTMP.text = value;
                if (m_InputField != null)
                    m_InputField.text = value;
            }
        }

        public int characterLimit
        {
            get
            {
                if (m_InputFieldTMP != null)
                    return m_InputFieldTMP.characterLimit;
                if (m_InputField != null)
                    return m_InputField.characterLimit;
                return 0;
            }
            set
            {
                if (m_InputFieldTMP != null)
                    m_InputFieldTMP.characterLimit = value;
                if (m_InputField != null)
                    m_InputField.characterLimit = value;
            }
        }

        public bool isFocused
        {
            get
            {
                if (m_InputFieldTMP != null)
                    return m_InputFieldTMP.isFocused;
                return m_InputField != null && m_InputField.isFocused;
            }
        }

        public bool multiLine
        {
            get
            {
                if (m_InputFieldTMP != null)
                    return m_InputFieldTMP.multiLine;
                return m_InputField != null && m_InputField.multiLine;
            }
        }

        public void SetTextWithoutNotify(string inText)
        {
            if (m_InputFieldTMP != null)
                m_InputFieldTMP.SetTextWithoutNotify(inText);
            if (m_InputField != null)
                m_InputField.SetTextWithoutNotify(inText);
        }

        public void ResetTMPComponentLocalPosition()
        {
            if (m_InputFieldTMP != null)
                m_InputFieldTMP.ResetTextComponentLocalPositionAndSyncCaret();
        }

        /// <summary>
        /// Dropping the legacy field when a TMP field exists keeps listeners and edits on one
        /// component, so begin- and end-edit handlers run once per event.
        /// </summary>
        private void Awake()
        {
            if (m_InputFieldTMP && m_InputField)
                m_InputField = null;

            if (m_InputField)
            {
                m_InputField.onBeginEdit.AddListener(OnBeginEdit);
                m_InputField.onEndEdit.AddListener(OnEndEdit);
                m_InputField.onValueChanged.AddListener(OnValueChanged);
            }

            if (m_InputFieldTMP)
            {
                m_InputFieldTMP.onBeginEdit.AddListener(OnBeginEdit);
                m_InputFieldTMP.onEndEdit.AddListener(OnEndEdit);
                m_InputFieldTMP.onValueChanged.AddListener(OnValueChanged);
            }
        }

        /// <summary>
        /// Removes exactly the listeners Awake added.
        /// </summary>
        private void OnDestroy()
        {
            if (m_InputField)
            {
                m_InputField.onBeginEdit.RemoveListener(OnBeginEdit);
                m_InputField.onEndEdit.RemoveListener(OnEndEdit);
                m_InputField.onValueChanged.RemoveListener(OnValueChanged);
            }

            if (m_InputFieldTMP)
            {
                m_InputFieldTMP.onBeginEdit.RemoveListener(OnBeginEdit);
                m_InputFieldTMP.onEndEdit.RemoveListener(OnEndEdit);
                m_InputFieldTMP.onValueChanged.RemoveListener(OnValueChanged);
            }
        }

        /// <summary>
        /// When the active keyboard is editing this field it is cancelled in place, so it stops
        /// following this field at once instead of after its close animation.
        /// </summary>
        private void OnDisable()
        {
            if (Singleton<KeyboardManager>.Exists && Singleton<KeyboardManager>.I.activeKeyboard
                && Singleton<KeyboardManager>.I.activeKeyboard.activeField == this)
            {
                Singleton<KeyboardManager>.I.activeKeyboard.Cancel(true);
            }
        }

        public void ActivateInputField()
        {
            if (m_InputFieldTMP != null)
                m_InputFieldTMP.ActivateInputField();
            if (m_InputField != null)
                m_InputField.ActivateInputField();
        }

        public void DeactivateInputField()
        {
            if (m_InputFieldTMP != null)
                m_InputFieldTMP.DeactivateInputField();
            if (m_InputField != null)
                m_InputField.DeactivateInputField();
        }

        /// <summary>
        /// An assigned but unfocused input field is only focused here; the keyboard is then opened
        /// by the begin-edit listener. Otherwise the keyboard opens directly.
        /// </summary>
        public void OpenKeyboard()
        {
            if (m_InputField != null || m_InputFieldTMP != null)
            {
                if (!isFocused)
                {
                    ActivateInputField();
                    return;
                }
            }

            OpenKeyboardInternal();
        }

        /// <summary>
        /// m_OldString is the text EndEdit compares against and restores on cancel. In Development
        /// mode nothing is recorded or pushed when the manager has no keyboard for this mode; in
        /// other modes only the hot-key context and old text are set up.
        /// </summary>
        private void OpenKeyboardInternal()
        {
            if (Lorbetor.Platform.mode == PlatformMode.Development)
            {
                var keyboard = Singleton<KeyboardManager>.I.GetKeyboard(m_Mode);
                if (keyboard)
                {
                    Singleton<HotKeyManager>.I.PushContext(this);
                    m_OldString = text;
                    keyboard.Open(this);
                }
            }
            else
            {
                Singleton<HotKeyManager>.I.PushContext(this);
                m_OldString = text;
            }
        }

        /// <summary>
        /// Two overloads let a begin-edit event bind here with or without a string argument.
        /// </summary>
        private void OnBeginEdit(string inString)
        {
            OpenKeyboardInternal();
        }

        private void OnBeginEdit()
        {
            OpenKeyboardInternal();
        }

        private void OnValueChanged(string inString)
        {
            m_OnTextChanged.Invoke(this);
        }

        private string m_OldString;

        /// <summary>
        /// In Development mode the edit counts as cancelled unless Return or keypad Enter went down
        /// this frame; an open keyboard is then cancelled or finished to match, and a Done press on
        /// the keyboard clears the cancel. In every mode, text equal to m_OldString also counts as
        /// cancelled: old "5" ending as "5" after Return still raises onCancelled.
        /// </summary>
        private void OnEndEdit(string inString)
        {
            bool cancelled = false;

            if (Lorbetor.Platform.mode == PlatformMode.Development)
            {
                cancelled = !Input.GetKeyDown(KeyCode.KeypadEnter) && !Input.GetKeyDown(KeyCode.Return);
                if (Singleton<KeyboardManager>.Exists)
                {
                    var keyboard = Singleton<KeyboardManager>.I?.GetKeyboard(m_Mode);
                    if (keyboard)
                    {
                        if (keyboard.isOpen)
                        {
                            if (cancelled)
                                keyboard.Cancel();
                            else
                                keyboard.Done();
                        }

                        cancelled &= !keyboard.donePressed;
                    }
                }
            }

            // EndEdit receives the combined flag through Routine.StartCall.
            Routine.StartCall<bool>(EndEdit, (inString == m_OldString) | cancelled);
        }

        /// <summary>
        /// On cancel the old text is written back to whichever field exists, then exactly one of
        /// onEdited or onCancelled fires. Removing the hot-key context pairs with the push in
        /// OpenKeyboardInternal; the Exists check covers a manager that is already gone.
        /// </summary>
        private void EndEdit(bool cancelled)
        {
            if (cancelled)
            {
                if (m_InputFieldTMP != null)
                    m_InputFieldTMP.text = m_OldString;
                if (m_InputField != null)
                    m_InputField.text = m_OldString;
            }

            if (!cancelled)
            {
                m_OnEdited.Invoke(this);
            }
            else if (cancelled)
            {
                m_OnCancelled.Invoke(this);
            }

            if (Singleton<HotKeyManager>.Exists)
            {
                Singleton<HotKeyManager>.I.RemoveContext(this);
            }

            if (m_InputFieldTMP != null)
                m_InputFieldTMP.ReleaseSelection();
        }

        #region IToolHoverProvider

        /// <summary>
        /// A non-interactable field offers no hover tool.
        /// </summary>
        VRTool IHoverToolProvider.GetHoverTool()
        {
            if (!interactable)
                return null;
            return new InputFieldTool(this);
        }

        #endregion // IToolHoverProvider

        #region Pointer Handlers

        /// <summary>
        /// For hand pointers, entering shows this field's hover tool on the hand (null when not
        /// interactable) and leaving restores the active context's default tool.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData inData)
        {
            if (inData.IsHandPointer())
            {
                VRHandBase hand = inData.GetHand();
                hand.UI.tool = (this as IHoverToolProvider).GetHoverTool();
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData inData)
        {
            if (inData.IsHandPointer())
            {
                VRHandBase hand = inData.GetHand();
                hand.UI.tool = PlayerManager.vrPlayer.activeContext.GetDefaultTool(hand);
            }
        }

        #endregion // Pointer Handlers

        #region ICopyPasteHandler

        /// <summary>
        /// Empty text is not copied, so the pasteboard keeps its earlier content. The pasteboard
        /// belongs to the keyboard returned for this field's mode.
        /// </summary>
        void ICopyPasteHandler.Copy()
        {
            if (!string.IsNullOrEmpty(text))
            {
                Keyboard keyboard = Singleton<KeyboardManager>.I.GetKeyboard(m_Mode);
                if (keyboard)
                {
                    keyboard.pasteboard = text;
                }
            }
        }

        /// <summary>
        /// Replaces the whole text, unlike the keyboard's Paste key, which inserts at the cursor.
        /// onEdited fires at once only while the keyboard is closed; while it is open the edit is
        /// reported when editing ends.
        /// </summary>
        void ICopyPasteHandler.Paste()
        {
            var keyboard = Singleton<KeyboardManager>.I.GetKeyboard(m_Mode);
            if (keyboard && !string.IsNullOrEmpty(keyboard.pasteboard))
            {
                text = keyboard.pasteboard;
                if (!keyboard.isOpen)
                {
                    m_OnEdited.Invoke(this);
                }
            }
        }

        #endregion // ICopyPasteHandler

        #region IIncrementHandler

        /// <summary>
        /// Only numpad fields change. Any ° characters are removed before parsing: "45°" becomes 45
        /// and the text becomes "46" without the symbol. Unparseable text is left untouched, and
        /// onEdited fires at once unless a keyboard is open.
        /// </summary>
        void IIncrementHandler.Increment()
        {
            float value;
            if (m_Mode == Keyboard.Mode.Numpad && float.TryParse(text.Replace("°", ""), out value))
            {
                text = (value + 1).ToString();
                var keyboard = Singleton<KeyboardManager>.I.GetKeyboard(m_Mode);
                if (!keyboard || !keyboard.isOpen)
                {
                    m_OnEdited.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Mirror of Increment: "0.5" becomes "-0.5".
        /// </summary>
        void IIncrementHandler.Decrement()
        {
            float value;
            if (m_Mode == Keyboard.Mode.Numpad && float.TryParse(text.Replace("°", ""), out value))
            {
                text = (value - 1).ToString();
                var keyboard = Singleton<KeyboardManager>.I.GetKeyboard(m_Mode);
                if (!keyboard || !keyboard.isOpen)
                {
                    m_OnEdited.Invoke(this);
                }
            }
        }

        #endregion // IIncrementHandler

        #region Keyboard Input

        #region Insert

        /// <summary>
        /// Works in string indices: TMP's string selection positions, the legacy field's selection
        /// positions. The selection is written after the text so it refers to the new string.
        /// </summary>
        public void Insert(string inString)
        {
            if (m_InputFieldTMP != null)
            {
                int stringAnchor = m_InputFieldTMP.selectionStringAnchorPosition;
                int stringFocus = m_InputFieldTMP.selectionStringFocusPosition;
                m_InputFieldTMP.text = Insert(m_InputFieldTMP.text, inString, ref stringAnchor, ref stringFocus);
                m_InputFieldTMP.selectionStringAnchorPosition = stringAnchor;
                m_InputFieldTMP.selectionStringFocusPosition = stringFocus;
            }
            if (m_InputField != null)
            {
                int stringAnchor = m_InputField.selectionAnchorPosition;
                int stringFocus = m_InputField.selectionFocusPosition;
                m_InputField.text = Insert(m_InputField.text, inString, ref stringAnchor, ref stringFocus);
                m_InputField.selectionAnchorPosition = stringAnchor;
                m_InputField.selectionFocusPosition = stringFocus;
            }
        }

        /// <summary>
        /// Replaces the selected range, or inserts at the cursor, and collapses the selection to
        /// just after the inserted string. Example: "hello", anchor 4, focus 1, insert "X": first
        /// 1, remove 3 gives "ho", insert gives "hXo", cursor 2.
        /// </summary>
        private string Insert(string inText, string inString, ref int ioStringAnchor, ref int ioStringFocus)
        {
            // If no selection, this is a simple insert
            if (ioStringAnchor == ioStringFocus)
            {
                int oldCursor = ioStringAnchor;
                ioStringAnchor = ioStringFocus = oldCursor + inString.Length;
                return inText.Insert(oldCursor, inString);
            }

            // otherwise, remove all characters and replace them
            int first = Mathf.Min(ioStringAnchor, ioStringFocus);
            int removeLength = (Mathf.Max(ioStringAnchor, ioStringFocus) - first);

            ioStringAnchor = ioStringFocus = first + inString.Length;

            return inText.Remove(first, removeLength).Insert(first, inString);
        }

        #endregion // Insert

        #region Backspace

        /// <summary>
        /// Same read, compute and write-back order as Insert.
        /// </summary>
        public void Backspace()
        {
            if (m_InputFieldTMP != null)
            {
                int stringAnchor = m_InputFieldTMP.selectionStringAnchorPosition;
                int stringFocus = m_InputFieldTMP.selectionStringFocusPosition;
                m_InputFieldTMP.text = Backspace(m_InputFieldTMP.text, ref stringAnchor, ref stringFocus);
                m_InputFieldTMP.selectionStringAnchorPosition = stringAnchor;
                m_InputFieldTMP.selectionStringFocusPosition = stringFocus;
            }
            if (m_InputField != null)
            {
                int stringAnchor = m_InputField.selectionAnchorPosition;
                int stringFocus = m_InputField.selectionFocusPosition;
                m_InputField.text = Backspace(m_InputField.text, ref stringAnchor, ref stringFocus);
                m_InputField.selectionAnchorPosition = stringAnchor;
                m_InputField.selectionFocusPosition = stringFocus;
            }
        }

        /// <summary>
        /// Empty text or a cursor at 0 leaves everything unchanged. A collapsed cursor deletes the
        /// preceding character; a selection deletes its range and leaves the cursor at its start.
        /// Example: "abcd", anchor 3, focus 1: remove(1, 2) gives "ad", cursor 1.
        /// </summary>
        private string Backspace(string inText, ref int ioStringAnchor, ref int ioStringFocus)
        {
            // If no characters to remove, return
            if (string.IsNullOrEmpty(inText) || (ioStringAnchor == 0 && ioStringFocus == 0))
            {
                return inText;
            }

            // If nothing is selected, remove a character to the left of the cursor
            if (ioStringAnchor == ioStringFocus)
            {
                ioStringAnchor = ioStringFocus = ioStringAnchor - 1;
                return inText.Remove(ioStringAnchor, 1);
            }

            // otherwise remove the selected characters
            int first = Mathf.Min(ioStringAnchor, ioStringFocus);
            int removeLength = (Mathf.Max(ioStringAnchor, ioStringFocus) - first);

            ioStringAnchor = ioStringFocus = first;
            return inText.Remove(first, removeLength);
        }

        #endregion // Backspace

        #region Move

        /// <summary>
        /// For TMP this uses the caret selection positions, not the string positions Insert and
        /// Backspace use. Move does not clamp; its result is written straight back to the field.
        /// </summary>
        public void MoveLeft(bool inShift)
        {
            if (m_InputFieldTMP != null)
            {
                int stringAnchor = m_InputFieldTMP.selectionAnchorPosition;
                int stringFocus = m_InputFieldTMP.selectionFocusPosition;
                Move(ref stringAnchor, ref stringFocus, -1, inShift);
                m_InputFieldTMP.selectionAnchorPosition = stringAnchor;
                m_InputFieldTMP.selectionFocusPosition = stringFocus;
            }
            if (m_InputField != null)
            {
                int stringAnchor = m_InputField.selectionAnchorPosition;
                int stringFocus = m_InputField.selectionFocusPosition;
                Move(ref stringAnchor, ref stringFocus, -1, inShift);
                m_InputField.selectionAnchorPosition = stringAnchor;
                m_InputField.selectionFocusPosition = stringFocus;
            }
        }

        public void MoveRight(bool inShift)
        {
            if (m_InputFieldTMP != null)
            {
                int stringAnchor = m_InputFieldTMP.selectionAnchorPosition;
                int stringFocus = m_InputFieldTMP.selectionFocusPosition;
                Move(ref stringAnchor, ref stringFocus, 1, inShift);
                m_InputFieldTMP.selectionAnchorPosition = stringAnchor;
                m_InputFieldTMP.selectionFocusPosition = stringFocus;
            }
            if (m_InputField != null)
            {
                int stringAnchor = m_InputField.selectionAnchorPosition;
                int stringFocus = m_InputField.selectionFocusPosition;
                Move(ref stringAnchor, ref stringFocus, 1, inShift);
                m_InputField.selectionAnchorPosition = stringAnchor;
                m_InputField.selectionFocusPosition = stringFocus;
            }
        }

        /// <summary>
        /// With shift only the focus moves, so the selection grows or shrinks from a fixed anchor.
        /// Without shift a collapsed cursor moves one step, while a selection collapses to its edge
        /// in the direction of travel without moving further. Example: anchor 2, focus 5, move left
        /// gives 2 and 2; move right gives 5 and 5.
        /// </summary>
        private void Move(ref int ioAnchor, ref int ioFocus, int inIncrement, bool inShift)
        {
            // update focus since we're shifting
            if (inShift)
            {
                ioFocus += inIncrement;
                return;
            }

            // just move cursors if no shift
            if (ioAnchor == ioFocus)
            {
                ioFocus += inIncrement;
                ioAnchor += inIncrement;
                return;
            }

            int focus;
            // if we're moving left, move to left-most selection
            if (inIncrement < 0)
            {
                focus = Mathf.Min(ioAnchor, ioFocus);
                ioAnchor = focus;
                ioFocus = focus;
                return;
            }

            // if we're moving right, move to right-most selection
            focus = Mathf.Max(ioAnchor, ioFocus);
            ioAnchor = focus;
            ioFocus = focus;
        }

        #endregion // Move

        #endregion // Keyboard Input
    }
}
