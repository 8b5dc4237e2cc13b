/*
 * Shows a title, description and warning for the object it sits on whenever a VR hand or the
 * desktop pointer hovers it, by asking that hand's TooltipUI to open for it. World objects arrive
 * through the hand hover callbacks, while objects with a RectTransform arrive through Unity
 * pointer events, which find a hand via the pointer data or fall back to the desktop player's
 * hand. m_Hand records which hand opened the tooltip and is the shared state every handler checks,
 * so only that hand can later close it. TooltipUI calls back into OnOpen and OnClose, and those
 * raise the public events.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BeauUtil;
using I2.Loc;

namespace Lorbetor
{
    /// <summary>
    /// Tooltip handler.
    /// </summary>
    public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IHandHoverHandler, IPointerDownHandler
    {
        /// <summary>
        /// Seconds TooltipUI waits before showing this tooltip, unless another tooltip is still
        /// closing and forceDelay is off.
        /// </summary>
        public float openDelay = 0.2f;
        
        [SerializeField]
        private string m_Title;
        [SerializeField] private LocalizedString      m_LocTitle;
        
        [SerializeField]
        private string m_Description;
        [SerializeField] private LocalizedString m_LocDescription;
        
        [SerializeField]
        private string m_Warning;
        [SerializeField] private LocalizedString     m_LocWarning;

        public delegate bool OnWillCloseDelegate();

        // How the tooltip should handle delaying
        public bool forceDelay;

        /// <summary>
        /// Hand whose TooltipUI currently shows this tooltip, or null when not hovered; a non-null
        /// value blocks a second open.
        /// </summary>
        private Hand m_Hand = null;
        public Hand Hand
        {
            get
            {
                return m_Hand;
            }
        }
        public event Action onWillOpen;

        /// <summary>
        /// A single handler, not a list: RegisterOnWillCloseDelegate replaces it, and a true return
        /// keeps the UI open after the hover ends.
        /// </summary>
        private event OnWillCloseDelegate onWillClose;
        
        public event Action<TooltipUI> onOpen;
        
        public event Action<TooltipUI> onClose;
        
        /// <summary>
        /// A localized term, when set, wins over the plain string; the setter clears the term so
        /// the new text is used and pushes it to an open UI.
        /// </summary>
        public string title
        {
            get
            {
                if (!String.IsNullOrEmpty(m_LocTitle.mTerm))
                {
                    return m_LocTitle.ToString();
                }
                return m_Title;
            }
            set
            {
                m_Title = value;
                m_LocTitle.mTerm = null;
                if (m_Hand)
                {
                    m_Hand.tooltipUI.SetTitle(value);
                }
            }
        }
        
        /// <summary>
        /// Uses the same term-first rule as title; virtual so subclasses can compose their own
        /// text.
        /// </summary>
        public virtual string description
        {
            get
            {
                if (!String.IsNullOrEmpty(m_LocDescription.mTerm))
                {
                    return m_LocDescription.ToString();
                }
                return m_Description;
            }
            set
            {
                m_Description = value;
                m_LocDescription.mTerm = null;
                if (m_Hand)
                {
                    m_Hand.tooltipUI.SetDescription(value);
                }
            }
        }
        
        public string warning
        {
            get
            {
                if (!String.IsNullOrEmpty(m_LocWarning.mTerm))
                {
                    return m_LocWarning.ToString();
                }
                return m_Warning;
            }
            set
            {
                m_Warning = value;
                m_LocWarning.mTerm = null;
                if (m_Hand)
                {
                    m_Hand.tooltipUI.SetWarning(value);
                }
            }
        }

        #region Events

        /// <summary>
        /// Closing on disable stops a hidden object from leaving its tooltip stuck open on the
        /// hand.
        /// </summary>
        void OnDisable()
        {
            if (m_Hand)
            {
                m_Hand.tooltipUI.Close(this);
                m_Hand = null;
            }
        }

        public void OnHandHoverBegin(Hand hand)
        {
            // RectTransform objects are skipped here because they are handled by OnPointerEnter;
            // the hand's TooltipUI must also exist and be active.
            if (!(transform is RectTransform) && enabled && !m_Hand && hand.tooltipUI && hand.tooltipUI.gameObject.activeInHierarchy)
            {
                BeginHover(hand);
            }
        }

        /// <summary>
        /// Only re-runs the open for the hand already holding this tooltip; for any other hand it
        /// does nothing.
        /// </summary>
        public void ForceBeginHover(Hand inHand)
        {
            if(inHand == m_Hand && m_Hand != null)
            {
                if(onWillOpen != null)
                {
                    onWillOpen();
                }
                m_Hand.tooltipUI.Open(this);                
            }
        }
        
        public void OnHandHoverEnd(Hand hand)
        {
            if(hand == m_Hand)
            {
                bool isTooltipPersisting = false;
                // m_Hand is cleared before onWillClose runs, so even a persisting tooltip stops
                // tracking this hand.
                m_Hand = null;
                if (onWillClose != null)
                {
                    isTooltipPersisting = onWillClose();
                }
                if (!isTooltipPersisting)
                {
                    hand.tooltipUI.Close(this);
                }
            }
        }

        /// <summary>
        /// A press on the hovered object hides the tooltip at once, with no shrink animation.
        /// </summary>
        public void OnHandDown(Hand hand)
        {
            if (hand == m_Hand)
            {
                m_Hand = null;
                hand.tooltipUI.CloseInstant();
            }
        }

        public void HandHoverUpdate(Hand hand)
        { }

        private void BeginHover(Hand hand)
        {
            if (m_Hand == null)
            {
                m_Hand = hand;

                if (onWillOpen != null)
                {
                    onWillOpen();
                }

                hand.tooltipUI.Open(this);
            }
        }
        
        /// <summary>
        /// The desktop pointer counts only with no mouse button held, an active hand that is empty
        /// or in a non-Normal hover state, and an active TooltipUI that uses hand events or this
        /// object on the desktop UI layer.
        /// </summary>
        bool IsDesktopHandAvailable()
        {
            DesktopHand desktopHand = PlayerManager.desktopPlayer.hand;
            bool bDesktopPointerAvailable = !Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2)
                                             && desktopHand && desktopHand.gameObject.activeInHierarchy
                                             && (desktopHand.isEmpty || desktopHand.hoverState != DesktopHand.HoverState.Normal)
                                             && (desktopHand.tooltipUI && desktopHand.tooltipUI.gameObject.activeInHierarchy && (desktopHand.tooltipUI.useHandEvents || gameObject.layer == Layers.desktopUI));
            return bDesktopPointerAvailable;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (m_Hand != null)
                return;

            Hand targetHand = null;
            // Hand pointers name their hand directly; any other pointer falls back to the desktop
            // hand when it qualifies.
            if (eventData.IsHandPointer())
            {
                targetHand = eventData.GetHand();
            }
            else if(m_Hand == null && IsDesktopHandAvailable())
            {
                targetHand = PlayerManager.desktopPlayer.hand;
            }

            if (targetHand != null)
                BeginHover(targetHand);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (m_Hand == null)
                return;

            // The hand found may differ from m_Hand, in which case OnHandHoverEnd ignores it.
            Hand inHand = GetEventHand(eventData);
            OnHandHoverEnd(inHand);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (m_Hand == null)
                return;

            Hand inHand = GetEventHand(eventData);
            OnHandDown(inHand);
        }

        public void RegisterOnWillCloseDelegate(OnWillCloseDelegate inOnWillCloseDelegate)
        {
            onWillClose = inOnWillCloseDelegate;
        }

        /// <summary>
        /// Returns null when the event is not from a hand and the desktop hand is missing or
        /// inactive.
        /// </summary>
        private Hand GetEventHand(PointerEventData eventData)
        {
            // If this pointer exit isn't from a hand, see if we can find a desktop hand to close an active tooltip with.
            if (eventData.IsHandPointer())
            {
                return eventData.GetHand();
            }

            DesktopHand desktopHand = PlayerManager.desktopPlayer.hand;
            if (desktopHand && desktopHand.gameObject.activeInHierarchy)
            {
                return desktopHand;
            }

            return null;
        }

        /// <summary>
        /// Raised by TooltipUI after it has filled in this tooltip's text, so listeners can add
        /// stats on top.
        /// </summary>
        internal void OnOpen(TooltipUI inUI)
        {
            if (onOpen != null)
            {
                onOpen(inUI);
            }
        }

        /// <summary>
        /// Raised by TooltipUI only after the close animation has finished and the panel is hidden.
        /// </summary>
        internal void OnClose(TooltipUI inUI)
        {
            if (onClose != null)
            {
                onClose(inUI);
            }
        }

        #endregion
    }
}
