/*
 * Lets VR hands hover and press a UI control and routes those actions through the current input
 * module. Hover begin and end notify a VRInputModule and give a short haptic pulse.
 * HandHoverUpdate turns interaction button presses into Submit calls, firing on press or, with
 * submitOnUp, on a release that follows a press made here. While the button is held, the hand is
 * hover-locked to the Interactable. Clicks on an attached Button or Toggle are forwarded to
 * onHandClick together with the hand that was hovering.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Lorbetor
{
    [RequireComponent(typeof(Interactable))]
    public class UIElement : MonoBehaviour, IHandHoverHandler
    {
        [System.Serializable]
        public class HandEvent : UnityEvent<Hand>
        { }

        public HandEvent onHandClick;

        [SerializeField] private bool submitOnUp;

        /// <summary>
        /// Set on a press made while hovering, so with submitOnUp a release counts only if the
        /// press started on this element.
        /// </summary>
        private bool m_DownInside = false;
        /// <summary>
        /// Hand hovering now; null when nothing hovers, and that null is what onHandClick receives
        /// for a click without a hand.
        /// </summary>
        private Hand currentHand;

        [SerializeField, HideInInspector]
        private Button m_Button;
        [SerializeField, HideInInspector]
        private Toggle m_Toggle;
        [SerializeField, HideInInspector]
        private Interactable m_Interactable;

        public Button button
        {
            get
            {
                return m_Button;
            }
        }

        public Toggle toggle
        {
            get
            {
                return m_Toggle;
            }
        }

        public Interactable interactable
        {
            get
            {
                return m_Interactable;
            }
        }

        void Awake()
        {
            if (m_Button)
            {
                m_Button.onClick.AddListener(OnButtonClick);
            }
            if (m_Toggle)
            {
                // A Toggle change is treated as a click whatever the new value is.
                m_Toggle.onValueChanged.AddListener((bool f) => OnButtonClick());
            }
        }

        void OnDisable()
        {
            // Releases any hover lock so the hand is not left stuck on a disabled element.
            if (currentHand && interactable)
            {
                currentHand.HoverUnlock(interactable);
                currentHand = null;
            }
            m_DownInside = false;
        }

        #region IHandHoverHandler

        public void OnHandHoverBegin(Hand hand)
        {
            currentHand = hand;
            var currentModule = EventSystem.current?.currentInputModule as VRInputModule;
            if (currentModule)
            {
                currentModule.HoverBegin(gameObject);
            }
            hand.input.TriggerHapticPulse(0.02f);
        }

        public void OnHandHoverEnd(Hand hand)
        {
            var currentModule = EventSystem.current?.currentInputModule as VRInputModule;
            if (currentModule)
            {
                currentModule.HoverEnd(gameObject);
            }
            currentHand = null;
        }

        public void HandHoverUpdate(Hand hand)
        {
            // Locking the hover on press keeps the hand on this element until release, so the
            // matching release arrives here.
            if (hand.GetStandardInteractionButtonDown())
            {
                m_DownInside = true;
                if (!submitOnUp)
                {
                    Submit(hand);
                }
                hand.HoverLock(interactable);
            }
            else if (hand.GetStandardInteractionButtonUp())
            {
                if (submitOnUp && m_DownInside)
                {
                    Submit(hand);
                }
                // Unlocks on every release, whether or not a submit fired.
                hand.HoverUnlock(interactable);
                m_DownInside = false;
            }
        }

        #endregion // IHandHoverHandler

        private void Submit(Hand hand)
        {
            var currentModule = EventSystem.current.currentInputModule as VRInputModule;
            if (currentModule)
            {
                currentModule.Submit(gameObject);
            }
        }

        public void ForceEndHover()
        {
            m_DownInside = false;
            // Casts to InputModule, while the hover callbacks cast to VRInputModule.
            var currentModule = EventSystem.current.currentInputModule as InputModule;
            if (currentModule)
            {
                currentModule.HoverEnd(gameObject);
            }
        }

        private void OnButtonClick()
        {
            onHandClick.Invoke(currentHand);
        }
    }
}
