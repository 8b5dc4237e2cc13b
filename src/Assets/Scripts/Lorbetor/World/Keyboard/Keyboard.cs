/*
 * Runs a world-space virtual keyboard that edits one KeyboardField at a time. Open captures the
 * field and its starting text, makes this the KeyboardManager's active keyboard (cancelling
 * another open one) and starts OpenRoutine, which grows the key holder, follows the field each
 * late update and focuses it. Pad key presses arrive in OnKeyDown and become edits on the field.
 * Done, Cancel and Enter lead to Close, which broadcasts EndEdit, resets session state and starts
 * CloseRoutine; that shrinks the holder and, if a keyboard now has a new field, runs its
 * OpenRoutine afterwards so a switch plays close then open.
 */
using System;
using System.Collections;
using BeauCast;
using BeauRoutine;
using BeauRoutine.Extensions;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using UpdateDispatching;

namespace Lorbetor
{
    [RequireComponent(typeof(AttachGrabbable))]
    public class Keyboard : MonoBehaviour, ILateUpdateHandler
    {
        /// <summary>
        /// Broadcast through this keyboard's Messenger: Open and Close when their animations start,
        /// EndEdit after the field is deactivated, with the session's cancelled flag.
        /// </summary>
        public static class Message
        {
            public static readonly MsgType<Keyboard> Open = MsgType.Declare<Keyboard>("Keyboard.Open").Immediate().Discard();
            public static readonly MsgType<Keyboard> Close = MsgType.Declare<Keyboard>("Keyboard.Close").Immediate().Discard();

            public static readonly MsgType<Args> EndEdit = MsgType.Declare<Args>("Keyboard.EndEdit").Immediate().Discard();

            public struct Args
            {
                public Keyboard keyboard;
                public bool cancelled;

                public Args(Keyboard inKeyboard, bool inCancelled)
                {
                    keyboard = inKeyboard;
                    cancelled = inCancelled;
                }
            }
        }

        public enum Mode : byte
        {
            Standard,
            Numpad
        }

        [SerializeField] Mode m_Mode = default;
        [SerializeField] SystemLanguage m_Language = SystemLanguage.English;
        [Space]
        [SerializeField] Transform m_Holder = null;
        [Space]
        [SerializeField] KeyboardPad[] m_Pads = null;
        [SerializeField, HideInInspector] AttachGrabbable m_Attach = null;
        /// <summary>
        /// Filled by Copy and inserted by Paste; KeyboardField's copy/paste handlers also read and
        /// write it.
        /// </summary>
        [NonSerialized] public string pasteboard;
        [Space]
        [SerializeField] float m_CapsLockTimer = 1;

        public Mode mode { get { return m_Mode; } }
        public SystemLanguage language { get { return m_Language; } }

        /// <summary>
        /// Null while closed. A non-null value once CloseRoutine's animation ends means a new field
        /// was opened meanwhile.
        /// </summary>
        public KeyboardField activeField { get; private set; }

        public bool isOpen { get; private set; }
        /// <summary>
        /// Field text captured by Open; Cancel writes it back.
        /// </summary>
        private string m_CachedText;

        /// <summary>
        /// Late-update registration follows only the null/non-null transitions, so replacing one
        /// target with another never registers twice. The first non-null assignment calls
        /// OnLateUpdate before m_Target is stored, so nothing moves on that call; following starts
        /// with the next late update.
        /// </summary>
        public Transform target
        {
            get { return m_Target; }
            set
            {
                if (m_Target == null && value != null)
                {
                    OnLateUpdate();
                    UpdateContract.RegisterLateUpdate(this);
                }
                else if (m_Target != null && value == null)
                {
                    UpdateContract.DeregisterLateUpdate(this);
                }
                m_Target = value;
            }
        }

        private Transform m_Target;
        private Routine m_Routine;
        private Messenger m_Messenger;

        /// <summary>
        /// Set by Cancel or Done before Close, read by the EndEdit message and donePressed, and
        /// reset to false inside Close.
        /// </summary>
        private bool m_Cancelled;
        public bool cancelled { get { return m_Cancelled; } }
        private bool m_Done;
        public bool donePressed { get { return m_Done; } }

        [SerializeField, HideInInspector] Transform m_Transform = null;
        private Routine m_CapsRoutine;
        private ShiftMode m_ShiftMode;

        /// <summary>
        /// The holder starts hidden unless an open routine is already running.
        /// </summary>
        private void Awake()
        {
            for(int i = 0; i < m_Pads.Length; ++i)
            {
                m_Pads[i].onKeyDown += OnKeyDown;
            }

            if (!m_Routine.Exists())
            {
                m_Holder.gameObject.SetActive(false);
            }

            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<float>(VRPlayer.Message.ScaleChanged, OnPlayerScaleChanged);
        }

        private void OnDestroy()
        {
            if (Singleton<KeyboardManager>.Exists)
            {
                Singleton<KeyboardManager>.I.RemoveKeyboard(this);
            }
        }

        /// <summary>
        /// Copies the target's world position and rotation; does nothing while target is null.
        /// </summary>
        public void OnLateUpdate()
        {
            if (m_Target)
            {
                m_Transform.SetPositionAndRotation(m_Target.position, m_Target.rotation);
            }
        }

        #region Open/Close

        /// <summary>
        /// A null field is ignored. If the manager's active keyboard (possibly this one) is open on
        /// a different field it is cancelled and wasOpen is set; OpenRoutine is then not started
        /// here, because that keyboard's CloseRoutine runs this keyboard's OpenRoutine once its
        /// close animation ends. Reopening the same field only refreshes scale and registration.
        /// </summary>
        public void Open(KeyboardField inField)
        {
            if (!inField)
            {
                return;
            }

            // Scale keyboard to same scale as floor
            float scale = PlayerManager.vrPlayer.transformController.scale;
            transform.localScale = new Vector3(scale, scale, scale);

            // Ensure we are the active keybaord
            bool wasOpen = false;
            if (Singleton<KeyboardManager>.I.activeKeyboard && Singleton<KeyboardManager>.I.activeKeyboard.activeField != inField
                && Singleton<KeyboardManager>.I.activeKeyboard.isOpen)
            {
                wasOpen = true;
                Singleton<KeyboardManager>.I.activeKeyboard.Cancel();
            }
            Singleton<KeyboardManager>.I.activeKeyboard = this;

            // If we are the new field...
            if (inField != activeField)
            {
                if (!wasOpen)
                {
                    m_Routine.Replace(Singleton<KeyboardManager>.I, OpenRoutine()).SetPhase(RoutinePhase.LateUpdate);
                }
                activeField = inField;
                m_CachedText = inField.text;
                isOpen = true;
            }
        }

        /// <summary>
        /// Shift is reset to Shift so the first typed character is shifted. The holder grows from
        /// 0.05 to full scale over half a second; only then is the field's parent grabbable handed
        /// to the attach component, the pads enabled and the field focused, so keys cannot be
        /// pressed mid-animation.
        /// </summary>
        private IEnumerator OpenRoutine()
        {
            m_Messenger.Broadcast(Message.Open, this);

            // reset shift mode
            shiftMode = ShiftMode.Shift;

            // initially set the scale to something smallish, so it tweens into place
            m_Holder.transform.localScale = Vector3.one * 0.05f;
            target = activeField.transform;

            GrabbableBase grabbable = activeField.GetComponentInParent<GrabbableBase>();

            m_Holder.gameObject.SetActive(true);

            yield return m_Holder.ScaleTo(1, 0.5f, Axis.XYZ)
                .Ease(Curve.BackOut);

            m_Attach.grabbable = grabbable;
            SetInteractable(true);
            if (!activeField.isFocused)
            {
                activeField.ActivateInputField();
            }
        }

        /// <summary>
        /// Returns at once when not open, so a second Close or Done does nothing. EndEdit is
        /// broadcast before the flags reset so listeners see this session's cancel state. With
        /// inPlace the keyboard stops following at once instead of after the close animation.
        /// </summary>
        private void Close(bool inPlace = false)
        {
            if(!isOpen)
            {
                return;
            }

            // Remove self as registered keyboard
            if (Singleton<KeyboardManager>.I.activeKeyboard == this)
            {
                Singleton<KeyboardManager>.I.activeKeyboard = null;
            }

            // Deactivate field
            isOpen = false;
            if (activeField)
            {
                activeField.DeactivateInputField();
                m_Messenger.Broadcast(Message.EndEdit, new Message.Args(this, m_Cancelled));
            }

            m_Cancelled = false;
            m_Done = false;
            activeField = null;
            m_Attach.grabbable = null;

            if(inPlace)
            {
                target = null;
            }

            m_Routine.Replace(Singleton<KeyboardManager>.I, CloseRoutine()).SetPhase(RoutinePhase.LateUpdate);
        }

        /// <summary>
        /// Stops a pending caps-lock timer and disables the pads before shrinking the holder to
        /// 0.05 over a quarter second. The holder is hidden only if no field was assigned during
        /// the animation. If the active keyboard (this or another) now has a field, its OpenRoutine
        /// runs inside this routine.
        /// </summary>
        private IEnumerator CloseRoutine()
        {
            m_Messenger.Broadcast(Message.Close, this);

            m_CapsRoutine.Stop();

            SetInteractable(false);

            yield return m_Holder.ScaleTo(0.05f, 0.25f, Axis.XYZ)
                .Ease(Curve.BackIn);

            // If we are not being replaced...
            if (!activeField)
            {
                m_Holder.gameObject.SetActive(false);
                target = null;
            }

            // If another keyboard is opening...
            if (Singleton<KeyboardManager>.I.activeKeyboard &&
                Singleton<KeyboardManager>.I.activeKeyboard.activeField)
            {
                yield return Singleton<KeyboardManager>.I.activeKeyboard.OpenRoutine();
            }
        }

        private void SetInteractable(bool inInteractable)
        {
            for(int i = 0; i < m_Pads.Length; ++i)
            {
                m_Pads[i].interactable = inInteractable;
            }
        }

        #endregion // Open/Close

        #region Keys

        public void MoveLeft(bool inShift)
        {
            if (activeField)
            {
                activeField.MoveLeft(inShift);
            }
        }

        public void MoveRight(bool inShift)
        {
            if (activeField)
            {
                activeField.MoveRight(inShift);
            }
        }

        private void Insert(string inChar)
        {
            if (activeField)
            {
                activeField.Insert(inChar);
            }
        }

        /// <summary>
        /// A character press turns a one-shot Shift back to None but leaves CapsLock on.
        /// </summary>
        private void OnKeyDown(KeyboardKey inKey)
        {
            switch (inKey.behavior)
            {
                case KeyboardKey.Behavior.Character:
                    {
                        Insert(inKey.character);
                        if (m_ShiftMode == ShiftMode.Shift)
                        {
                            shiftMode = ShiftMode.None;
                        }
                        break;
                    }

                case KeyboardKey.Behavior.Enter:
                    {
                        Enter();
                        break;
                    }

                case KeyboardKey.Behavior.Shift:
                    {
                        ShiftDown(inKey);
                        break;
                    }

                case KeyboardKey.Behavior.Backspace:
                    {
                        Backspace();
                        break;
                    }

                case KeyboardKey.Behavior.Clear:
                    {
                        Clear();
                        break;
                    }

                case KeyboardKey.Behavior.Done:
                    {
                        Done();
                        break;
                    }

                case KeyboardKey.Behavior.Cancel:
                    {
                        Cancel();
                        break;
                    }

                case KeyboardKey.Behavior.Copy:
                    {
                        Copy();
                        break;
                    }

                case KeyboardKey.Behavior.Paste:
                    {
                        Paste();
                        break;
                    }
            }
        }

        #endregion // Keys

        #region Actions

        private void Backspace()
        {
            if (activeField)
            {
                activeField.Backspace();
            }
        }

        /// <summary>
        /// A second press (pressCount 2) locks caps. Otherwise shift toggles None to Shift, and
        /// Shift or CapsLock to None, and a timer restarts; after m_CapsLockTimer seconds
        /// FireCapsTimer locks caps if that key is still held with one press.
        /// </summary>
        private void ShiftDown(KeyboardKey inKey)
        {
            if (inKey.pressCount == 2)
            {
                shiftMode = ShiftMode.CapsLock;
                return;
            }

            shiftMode = (m_ShiftMode == ShiftMode.None ? ShiftMode.Shift : ShiftMode.None);
            m_CapsRoutine.Replace(this, Routine.Delay(() => FireCapsTimer(inKey), m_CapsLockTimer));
        }

        /// <summary>
        /// Every pad is scanned because the shift key may belong to any of them.
        /// </summary>
        private void FireCapsTimer(KeyboardKey inShiftKey)
        {
            if (inShiftKey.isHighlighted && inShiftKey.pressCount == 1)
            {
                bool down = false;
                for(int i = 0; i < m_Pads.Length; ++i)
                {
                    if (m_Pads[i].IsKeyDown(inShiftKey))
                    {
                        down = true;
                        break;
                    }
                }

                if (down)
                {
                    shiftMode = ShiftMode.CapsLock;
                }
            }
        }

        /// <summary>
        /// Multi-line fields get a newline at the cursor; single-line fields treat Enter as Done.
        /// </summary>
        private void Enter()
        {
            if (activeField && activeField.multiLine)
            {
                Insert("\n");
            } 
            else
            {
                Done();
            }
        }

        /// <summary>
        /// Keeps the keyboard open; a later Cancel still restores the cached text.
        /// </summary>
        private void Clear()
        {
            if (activeField)
            {
                activeField.text = string.Empty;
            }
        }

        public void Done()
        {
            m_Done = true;
            Close();
        }

        /// <summary>
        /// Acts only while open with a field. Restores the text from Open and closes with
        /// m_Cancelled set, so EndEdit reports a cancel.
        /// </summary>
        public void Cancel(bool closeInPlace = false)
        {
            if (activeField && isOpen)
            {
                m_Cancelled = true;
                activeField.text = m_CachedText;
                Close(closeInPlace);
            }
        }

        private void Copy()
        {
            if (activeField)
            {
                pasteboard = activeField.text;
            }
        }

        /// <summary>
        /// Goes through Insert, so a selection is replaced and the text is added at the cursor.
        /// </summary>
        private void Paste()
        {
            if (activeField && !string.IsNullOrEmpty(pasteboard))
            {
                Insert(pasteboard);
            }
        }

        #endregion // Actions

        #region Shift

        /// <summary>
        /// Numpad keyboards never change shift mode, and an unchanged value is ignored, so pads are
        /// updated only on a real change.
        /// </summary>
        public ShiftMode shiftMode
        {
            get { return m_ShiftMode; }
            set
            {
                if (m_Mode != Mode.Numpad && m_ShiftMode != value)
                {
                    m_ShiftMode = value;
                    for (int i = 0; i < m_Pads.Length; ++i)
                    {
                        m_Pads[i].SetShiftMode(m_ShiftMode);
                    }
                }
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Keeps the keyboard's scale equal to the player's, the same scale Open applies.
        /// </summary>
        private void OnPlayerScaleChanged(float inScale)
        {
            transform.localScale = new Vector3(inScale, inScale, inScale);
        }

        #endregion // Handlers
    }
}
