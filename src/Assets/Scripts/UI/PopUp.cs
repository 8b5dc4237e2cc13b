/*
 * Shows a pop-up panel and hides it again when a pointer press lands outside it, and optionally
 * when a press lands inside it or the game pauses. Open and Close switch the GameObject on and off
 * and keep an optional control Toggle in step. Enabling raises OnOpen and starts the late-update
 * checks, and disabling raises OnClose and stops them. Each late update reads per-pointer press
 * states from the current VRInputModule through TryClose. The first late update after enabling is
 * skipped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using BeauCast;
using BeauUtil;
using UnityEngine.UI;
using BeauRoutine;
using BeauUtil.Debugger;
using UpdateDispatching;

namespace Lorbetor
{
    /// <summary>
    /// Pop-up that can open/close when clicked.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class PopUp : MonoBehaviour, ILateUpdateHandler
    {
        /// <summary>
        /// When true, a press that ends inside the pop-up also closes it, though not in the same
        /// way as an outside press.
        /// </summary>
        [SerializeField] private bool m_CloseOnInsideClick = true;
        /// <summary>
        /// Read only in Awake, so it must be set before the object first wakes up.
        /// </summary>
        [SerializeField] private bool m_CloseOnPause = false;
        /// <summary>
        /// Selects which pointers are checked (one pointer for VR, pointer ids 0 and 1 otherwise)
        /// and how strict IsCloseState is.
        /// </summary>
        [SerializeField] private PlatformMode m_PlatformMode = PlatformMode.VR;
        /// <summary>
        /// The toggle that drives this pop-up. A press over it is not treated as an outside press,
        /// and Open and Close set its isOn to match.
        /// </summary>
        [SerializeField] private Toggle m_ControlToggle = null;

        /// <summary>
        /// Created in Awake only when m_CloseOnPause is set; otherwise it stays null.
        /// </summary>
        private Messenger m_Messenger;
        /// <summary>
        /// Set in OnEnable and cleared by the next late update, so that update does no close checks
        /// and cannot react to a press that may still be in flight from opening.
        /// </summary>
        [NonSerialized] private bool m_SkipFrame;
        /// <summary>
        /// When true, TryClose never closes the pop-up, whatever the pointers do.
        /// </summary>
        private bool m_ForceCloseClickOff;

        public Action OnOpen;
        public Action OnClose;

        private void Awake()
        {
            if (m_CloseOnPause)
            {
                // The pause subscription is made once here, so changing m_CloseOnPause later has
                // no effect.
                m_Messenger = Messenger.Require(this)
                    .Register<bool>(Playspace.Message.PausedChanged, OnPausedChanged);
            }
        }

        private void OnEnable()
        {
            m_SkipFrame = true;
            // Close checks run only while the pop-up is enabled, because OnDisable deregisters the
            // handler again.
            UpdateContract.RegisterLateUpdate(this);
            OnOpen?.Invoke();
        }

        private void OnDisable()
        {
            UpdateContract.DeregisterLateUpdate(this);
            OnClose?.Invoke();
        }
        
        void ILateUpdateHandler.OnLateUpdate()
        {
            if (m_SkipFrame)
            {
                m_SkipFrame = false;
                return;
            }

            // With no event system, or with an input module that is not a VRInputModule, nothing
            // is checked and the pop-up stays open.
            if (!(EventSystem.current?.currentInputModule is VRInputModule inputModule))
                return;
            if (m_PlatformMode == PlatformMode.VR)
            {
                // In VR mode only the pointer with PointerInputModule.kMouseLeftId is checked.
                TryClose(inputModule, PointerInputModule.kMouseLeftId);
                return;
            }

            // Otherwise pointers 0 and 1 are tried in turn, stopping at the first one that closes,
            // so Close is not reached twice in one frame.
            for (Int32 i = 0; i < 2; i++) 
            {
                if (TryClose(inputModule, i))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true when this pointer caused a close, either at once or scheduled. It returns
        /// false when the pointer's press state did not change this frame or when closing is forced
        /// off.
        /// </summary>
        private Boolean TryClose(VRInputModule inputModule, int inPointerId)
        {
            PointerEventData.FramePressState framePressState = inputModule.GetPointerFramePressState(inPointerId);
            
            if (!m_ForceCloseClickOff && framePressState != PointerEventData.FramePressState.NotChanged)
            {
                Boolean bInside = inputModule.IsPointerOverGameObject(inPointerId, gameObject);
                // With no toggle assigned, bInsideToggle is false, so only the pop-up's own area
                // counts as inside.
                Boolean bInsideToggle = m_ControlToggle != null 
                                            ? inputModule.IsPointerOverGameObject(inPointerId, m_ControlToggle?.gameObject) 
                                            : false;
                
                // A changed press state that is neither over the pop-up nor over its toggle closes
                // the pop-up straight away.
                if (!bInside && !bInsideToggle)
                {
                    Close();
                    return true;
                }
                else if (m_CloseOnInsideClick & bInside)
                {
                    // An inside close also needs the pointer to be pressing a GameObject and the
                    // press state to pass IsCloseState.
                    if (inputModule.IsGameObjectPressed(inPointerId) && IsCloseState(framePressState))
                    {
                        // This close is scheduled through Routine.StartCall instead of
                        // deactivating the object inside this late update.
                        Routine.StartCall(Close);
                        return true;
                    }
                }
            }

            return false;
        }

        private bool IsCloseState(PointerEventData.FramePressState inState)
        {
            // In Real mode any changed press state counts. Otherwise only a release (Released or
            // PressedAndReleased) counts, so pressing down inside does not close it.
            return m_PlatformMode == PlatformMode.Real 
                || inState == PointerEventData.FramePressState.PressedAndReleased 
                || inState == PointerEventData.FramePressState.Released;
        }

        private bool IsMouseInsideRect()
        {
            return RectTransformUtility.RectangleContainsScreenPoint((RectTransform) transform, Input.mousePosition);
        }

        private bool IsMouseInsideToggleOrRect()
        {
            return (RectTransformUtility.RectangleContainsScreenPoint((RectTransform) transform,
                Input.mousePosition)) || (bool) m_ControlToggle
                && RectTransformUtility.RectangleContainsScreenPoint(m_ControlToggle.targetGraphic.rectTransform,
                    Input.mousePosition);
        }

        public void SetControlToggle(Toggle controlToggle)
        {
            // Swaps the toggle used for the inside test and for the isOn syncing. Null turns both
            // off.
            m_ControlToggle = controlToggle;
        }

        public void Open()
        {
            // SetActive(true) runs OnEnable on an inactive object, which raises OnOpen and starts
            // the close checks.
            gameObject.SetActive(true);
            if ((bool) m_ControlToggle)
            {
                // Setting isOn raises the toggle's value-changed event when the value actually
                // changes.
                m_ControlToggle.isOn = true;
            }
        }

        public void Close()
        {
            // Deactivating runs OnDisable, which stops the checks and raises OnClose.
            gameObject.SetActive(false);
            if ((bool) m_ControlToggle)
            {
                m_ControlToggle.isOn = false;
            }
        }

        private void OnPausedChanged(Boolean inPaused)
        {
            // Only a pause closes the pop-up. An unpause never reopens it, and an already hidden
            // pop-up is left alone.
            if (inPaused && gameObject.activeSelf)
            {
                Close();
            }
        }

        /// <summary>
        /// Lets callers stop and restart click-to-close without touching the pause or Open/Close
        /// behaviour.
        /// </summary>
        public void SetForceOffPopupCloseClick(Boolean isOff)
        {
            m_ForceCloseClickOff = isOff;
        }
    }
}
