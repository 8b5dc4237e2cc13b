/*
 * Hand UI tools that forward button presses to a handler. The up and down buttons copy and paste.
 * IncrementTool maps left and right to decrement and increment. InputFieldTool uses left and right
 * either to move a keyboard caret or to step a numpad field. Its button state follows keyboard
 * open and end-edit messages. Every tool subscribes after base.Start and unsubscribes before
 * base.End, so its handlers only touch m_UI between those two calls.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    public class CopyPasteTool : VRTool
    {
        protected ICopyPasteHandler m_Handler;
        
        public override VRToolType toolType { get { return VRToolType.UI; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources) {
            return inResources.copyPasteToolUI;
        }

        public CopyPasteTool(ICopyPasteHandler inHandler)
        {
            m_Handler = inHandler;
        }

        public override void Start(VRHandBase inHand) {
            base.Start(inHand);
            m_UI.upButton.onUp += OnUpButtonUp;
            m_UI.downButton.onUp += OnDownButtonUp;
        }

        public override void End() {
            m_UI.upButton.onUp -= OnUpButtonUp;
            m_UI.downButton.onUp -= OnDownButtonUp;
            base.End();
        }

        private void OnUpButtonUp()
        {
            m_Handler.Copy();
        }
        
        private void OnDownButtonUp()
        {
            m_Handler.Paste();
        }
    }

    /// <summary>
    /// Keeps the inherited copy and paste buttons, and adds left as Decrement and right as
    /// Increment on a separate handler.
    /// </summary>
    public sealed class IncrementTool : CopyPasteTool
    {
        private IIncrementHandler m_IncrHandler;

        public override VRToolType toolType { get { return VRToolType.UI; } }

        public IncrementTool(IIncrementHandler inHandler, ICopyPasteHandler inCopyHandler) : base(inCopyHandler)
        {
            m_IncrHandler = inHandler;
        }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources) {
            return inResources.incrementUI;
        }

        public override void Start(VRHandBase inHand) {
            base.Start(inHand);
            m_UI.leftButton.onUp += OnLeftButtonUp;
            m_UI.rightButton.onUp += OnRightButtonUp;
        }

        public override void End() {
            m_UI.leftButton.onUp -= OnLeftButtonUp;
            m_UI.rightButton.onUp -= OnRightButtonUp;
            base.End();
        }

        private void OnLeftButtonUp()
        {
            m_IncrHandler.Decrement();
        }

        private void OnRightButtonUp()
        {
            m_IncrHandler.Increment();
        }
    }
    
    public sealed class InputFieldTool : CopyPasteTool
    {
        private Keyboard m_Keyboard;
        private KeyboardField m_Field;

        public override VRToolType toolType { get { return VRToolType.UI; } }

        public InputFieldTool(ICopyPasteHandler inHandler) : base(inHandler)
        {
            
        }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources) {
            return inResources.inputFieldUI;
        }

        public override void Start(VRHandBase inHand) {
            base.Start(inHand);
            m_UI.leftButton.onUp += OnLeftButtonUp;
            m_UI.rightButton.onUp += OnRightButtonUp;
            Messenger.Root.Register<Keyboard>(Keyboard.Message.Open, OnOpenKeyboard);
            Messenger.Root.Register<Keyboard.Message.Args>(Keyboard.Message.EndEdit, OnKeyboardEndEdit);

            // The copy/paste handler is expected to be a KeyboardField, and its mode chooses which
            // keyboard to query.
            m_Field = m_Handler as KeyboardField;
            m_Keyboard = KeyboardManager.I.GetKeyboard(m_Field.mode);

            // The field counts as visible only when this field is the active field of an open
            // keyboard.
            bool fieldVisible = m_Keyboard && m_Keyboard.isOpen && m_Keyboard.activeField == m_Field;
            // For a numpad keyboard whose field is not being edited, the left and right buttons
            // stay shown but toggled, for stepping the value. In every other case they are shown
            // only while the field is being edited.
            if (m_Keyboard.mode == Keyboard.Mode.Numpad && !fieldVisible) {
                m_UI.leftButton.isToggled = true;
                m_UI.rightButton.isToggled = true;
            } else {
                m_UI.leftButton.SetVisible(fieldVisible);
                m_UI.rightButton.SetVisible(fieldVisible);
            }
        }

        public override void End() {
            m_UI.leftButton.onUp -= OnLeftButtonUp;
            m_UI.rightButton.onUp -= OnRightButtonUp;
            Messenger.Root.Deregister<Keyboard>(Keyboard.Message.Open, OnOpenKeyboard);
            Messenger.Root.Deregister<Keyboard.Message.Args>(Keyboard.Message.EndEdit, OnKeyboardEndEdit);
            // Clears any toggle set by Start or OnKeyboardEndEdit before handing the UI back.
            m_UI.leftButton.isToggled = false;
            m_UI.rightButton.isToggled = false;
            base.End();
        }

        private void OnLeftButtonUp()
        {
            // While this field is being edited, left moves the caret and passes the grip state
            // along. Otherwise a numpad field is decremented through its increment handler.
            if (m_Keyboard.activeField == m_Field)
                m_Keyboard.MoveLeft(m_UI.hand.input.GetGrip());
            else if (m_Field.mode == Keyboard.Mode.Numpad)
                ((IIncrementHandler) m_Field).Decrement();
        }

        private void OnRightButtonUp()
        {
            if (m_Keyboard.activeField == m_Field)
                m_Keyboard.MoveRight(m_UI.hand.input.GetGrip());
            else if (m_Keyboard.mode == Keyboard.Mode.Numpad)
                ((IIncrementHandler) m_Field).Increment();
        }

        /// <summary>
        /// When a keyboard opens on this field, numpad buttons are untoggled, and other keyboards
        /// show the caret buttons.
        /// </summary>
        public void OnOpenKeyboard(Keyboard inKeyboard) {
            if (inKeyboard.activeField == m_Field) {
                if (inKeyboard.mode == Keyboard.Mode.Numpad) {
                    m_UI.leftButton.isToggled = false;
                    m_UI.rightButton.isToggled = false;
                } else {
                    m_UI.leftButton.SetVisible(true);
                    m_UI.rightButton.SetVisible(true);
                }
            }
        }

        /// <summary>
        /// This mirrors OnOpenKeyboard: when editing of this field ends, numpad buttons return to
        /// toggled, and caret buttons are hidden.
        /// </summary>
        public void OnKeyboardEndEdit(Keyboard.Message.Args inArgs) {
            if (inArgs.keyboard.activeField == m_Field) {
                if (inArgs.keyboard.mode == Keyboard.Mode.Numpad) {
                    m_UI.leftButton.isToggled = true;
                    m_UI.rightButton.isToggled = true;
                } else {
                    m_UI.leftButton.SetVisible(false);
                    m_UI.rightButton.SetVisible(false);
                }
            }
        }
    }
}
