/*
 * Lets the player choose a key to bind by turning a Toggle into a listening state. Turning the
 * toggle on pushes the picker as a hotkey context, starts a pulse on a graphic, and starts a
 * coroutine that waits for a key release. Turning it off, whether by a pick, a cancel, the user or
 * disabling, stops both routines, restores the alpha, removes the context, and fires either
 * onPicked or onCancelled. m_Cancelled carries the outcome from the coroutine to the off handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Lorbetor
{
    [RequireComponent(typeof(Toggle))]
    public class HotKeyPicker : MonoBehaviour, IHotKeyContext
    {
        #region Inspector

        [SerializeField] private Toggle m_Toggle;
        [SerializeField] private Graphic m_PulseGraphic;
        [SerializeField] private float m_PulseDuration = 1;
        [SerializeField] private float m_PulseAlpha = 0.5f;
        [SerializeField] private KeyCode m_CancelKey = KeyCode.Escape;

        [SerializeField] private UnityEvent m_OnStartPick = new UnityEvent();
        [SerializeField] private KeyPressEvent m_OnKeyPicked = new KeyPressEvent();
        [SerializeField] private UnityEvent m_OnCancelled = new UnityEvent();

        #endregion // Inspector

        private Routine m_PulseRoutine;
        private Routine m_Routine;

        /// <summary>
        /// Cache of every KeyCode value, filled on the first pick and scanned each frame while
        /// listening.
        /// </summary>
        private KeyCode[] s_KeyCodeValues;

        private bool m_IsInteractable = true;
        private float m_Alpha = 1;
        private bool m_Cancelled = false;
        private KeyCode m_PickedCode;
        private ModifierMask m_PickedModifiers;

        #region Events

        public UnityEvent onStarted { get { return m_OnStartPick; } }
        public KeyPressEvent onPicked { get { return m_OnKeyPicked; } }
        public UnityEvent onCancelled { get { return m_OnCancelled; } }

        public delegate ValidationResult ValidateDelegate(KeyCode inKey, ModifierMask inModifiers);
        /// <summary>
        /// Optional check on a candidate key; when it is null, every non-cancel keyboard key is
        /// accepted.
        /// </summary>
        public ValidateDelegate validate;

        #endregion // Events

        public bool isInteractable
        {
            get { return m_IsInteractable; }
            set
            {
                if (m_IsInteractable != value)
                {
                    m_Toggle.interactable = value;
                    m_IsInteractable = value;
                    // Forcing the toggle off ends any pick in progress, which reports as
                    // cancelled.
                    if (!value)
                    {
                        m_Toggle.isOn = false;
                    }
                }
            }
        }

        #region Unity Events

        private void Awake()
        {
            if (!m_Toggle)
            {
                m_Toggle = GetComponent<Toggle>();
            }

            m_Toggle.isOn = false;
            m_Toggle.interactable = m_IsInteractable;

            m_Toggle.onValueChanged.AddListener(OnToggleValueChanged);

            if (m_PulseGraphic == null)
            {
                m_PulseGraphic = m_Toggle.graphic;
            }

            // Resting alpha, captured once; the pulse fades from it and the off handler restores
            // it.
            m_Alpha = m_PulseGraphic.color.a;
        }

        private void OnDisable()
        {
            // Marks the outcome as cancelled before turning off, so a pick interrupted by
            // disabling fires onCancelled.
            m_Cancelled = true;
            m_Toggle.isOn = false;
        }

        #endregion // Unity Events

        #region Handlers

        private void OnToggleValueChanged(bool inValue)
        {
            if (inValue)
            {
                if (s_KeyCodeValues == null)
                {
                    s_KeyCodeValues = Enum.GetValues(typeof(KeyCode)) as KeyCode[];
                }

                Singleton<HotKeyManager>.I.PushContext(this);
                // Defaults to cancelled, and only a valid key in KeyboardListenRoutine clears it,
                // so any other way of turning the toggle off reports a cancel.
                m_Cancelled = true;
                m_PickedCode = KeyCode.None;
                m_PickedModifiers = ModifierMask.Null;
                m_OnStartPick.Invoke();
                m_Routine.Replace(this, KeyboardListenRoutine());
                // Fades to m_Alpha times m_PulseAlpha and back again repeatedly; with an alpha of
                // 1 and a pulse alpha of 0.5, the graphic swings between 1 and 0.5.
                m_PulseRoutine.Replace(this, m_PulseGraphic.FadeTo(m_Alpha * m_PulseAlpha, m_PulseDuration).YoyoLoop(false));
            }
            else
            {
                m_Routine.Stop();
                m_PulseRoutine.Stop();

                BeauRoutine.RendererUtil.SetAlpha(m_PulseGraphic, m_Alpha);
                if (Singleton<HotKeyManager>.Exists)
                    Singleton<HotKeyManager>.I.RemoveContext(this);

                if (m_Cancelled)
                {
                    m_OnCancelled.Invoke();
                }
                else
                {
                    m_OnKeyPicked.Invoke(m_PickedCode, m_PickedModifiers);
                }
                m_Cancelled = false;
            }
        }

        /// <summary>
        /// Listening starts only after some key goes down, and the pick then happens on the first
        /// key released.
        /// </summary>
        private IEnumerator KeyboardListenRoutine()
        {
            // wait until a key is pressed
            while (!Input.anyKeyDown)
            {
                yield return null;
            }

            while (true)
            {
                for (Int32 i = 0; i < s_KeyCodeValues.Length; i++)
                {
                    KeyCode key = s_KeyCodeValues[i];
                    if (Input.GetKeyUp(key))
                    {
                        ValidationResult validationResult = ValidationResult.Cancel;
                        // The held modifiers, minus the flag that GetModifierFlag gives for the
                        // released key itself.
                        var modifiers = HotKey.GetModifierMask() & ~HotKey.GetModifierFlag(key);

                        // The cancel key and every code from Mouse0 onward, which in KeyCode are
                        // the mouse and joystick buttons, keep the Cancel result and skip
                        // validation.
                        if (key != m_CancelKey && key < KeyCode.Mouse0)
                        {
                            validationResult = validate != null ? validate(key, modifiers) : ValidationResult.Valid;
                        }

                        // Retry abandons this frame's scan and keeps listening, leaving the toggle
                        // on.
                        if (validationResult == ValidationResult.Retry)
                        {
                            break;
                        }

                        if (validationResult == ValidationResult.Valid)
                        {
                            m_Cancelled = false;
                            m_PickedCode = key;
                            m_PickedModifiers = modifiers;
                        }

                        // Turning the toggle off runs OnToggleValueChanged(false), which stops
                        // this routine and fires onPicked or onCancelled according to m_Cancelled.
                        m_Toggle.isOn = false;
                        yield break;
                    }
                }

                yield return null;
            }
        }

        #endregion // Handlers

        public void ActivatePicker()
        {
            // If the toggle is already on nothing happens, since Toggle only notifies when its
            // value changes.
            m_Toggle.isOn = true;
        }

        #region Type Definitions

        [Serializable] public sealed class KeyPressEvent : UnityEvent<KeyCode, ModifierMask> { }

        public enum ValidationResult
        {
            Valid,
            Cancel,
            Retry
        }

        #endregion // Type Definitions
    }
}
