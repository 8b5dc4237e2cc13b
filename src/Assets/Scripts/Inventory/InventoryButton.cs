/*
 * Base for inventory buttons. It binds a metadata asset and turns pointer input into an interact
 * event. The asset's lock state from the manager's lock-state table drives the icon, tooltip,
 * badges and interactability. Lock state is never cached: every read or write of lockState goes to
 * the table, and Init subscribes Reload to the table's notifications for the asset, so changes
 * redraw the button. Opening a gift-locked button runs a staggered routine that marks it Owned and
 * then broadcasts a command that starts the gift routine on listening buttons. Owned is demoted to
 * Unlocked when the page closes.
 */
using System;
using System.Collections;
using BeauCast;
using BeauData;
using BeauRoutine;
using BeauRoutine.Extensions;
using BeauUtil;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public abstract class InventoryButton<ButtonT, AssetT> : Selectable, IInventoryButton, IPointerDownHandler , IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler where AssetT : ScriptableObject, IInventoryMetadata
    {
        protected static readonly Quaternion k_VRIconRot = Quaternion.identity;
        protected static readonly Quaternion k_DesktopIconRot = Quaternion.Euler(-25, -35, 0);

        protected const float k_VRIconScaleFactor = 80;
        protected const float k_DesktopIconScaleFactor = 50;
        /// <summary>
        /// Icon scale while selected; deselecting animates it back to 1.
        /// </summary>
        protected const float k_SelectedScaleFactor = 1.2f;

        [SerializeField] protected  Tooltip m_Tooltip = null;
        [SerializeField] protected Image m_Icon = null;
        [SerializeField] protected Image m_LockedIcon = null;
        
        // Badges
        [SerializeField] private BadgeNode m_Node = null;
        [SerializeField] private CategoryListUI m_CategoryListUI = null;
        /// <summary>
        /// Upper bound, in seconds, of the random delay before a gift opens, so gifts opened
        /// together are staggered.
        /// </summary>
        [SerializeField, Range(0, 1)] private float m_MaxGiftOpenDelay = 0.25f;
        [SerializeField] private FeaturedBadgeAnim m_FeaturedBadgeAnim = null;

        /// <summary>
        /// The image currently shown: m_Icon when unlocked, the lock image when locked.
        /// SetLockStateUI hides the old one before showing the new one.
        /// </summary>
        private Image m_ActiveIcon;

        private Algebraic.Option<LockState> m_lockState;
        private Messenger m_Messenger;
        private Routine m_IconRoutine;

        private bool m_IsSelected = false;
        private bool m_PageIsOpen = false;
        public UnityEvent onInteract = new UnityEvent();
        protected PlatformMode m_PlatformMode;
        protected AssetT m_Metadata;

        public abstract IInventoryMetadata metadata { get; }
        
        public abstract Part Spawn(Hand inHand);
        protected abstract void OnOpenTooltip(TooltipUI inUI);
        
        public Tooltip tooltip { get { return m_Tooltip; } }
        public Image icon { get { return m_Icon; } }

        /// <summary>
        /// Not stored on the button: each get reads the lock-state table and each set writes to it.
        /// </summary>
        protected LockState lockState
        {
            get { return GetLockStateData(); }
            set { SetLockStateData(value); }
        }

        public Hand currentHand { get; private set; }

        public BadgeNode node { get { return m_Node; } }

        public bool isSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    // Selecting clears the Selectable's transition state and pins the tint to the
                    // selected color; deselecting restores white and color-tint transitions.
                    if (m_IsSelected)
                    {
                        InstantClearState();
                        transition = Transition.None;
                        targetGraphic.color = colors.selectedColor;
                    }
                    else
                    {
                        targetGraphic.color = Color.white;
                        transition = Transition.ColorTint;
                    }

                    // Scales the icon to 1.2 or back to 1 over a quarter second, reusing one
                    // routine handle for every change.
                    m_IconRoutine.Replace(this, icon.transform.ScaleTo(value ? k_SelectedScaleFactor : 1, 0.25f).Ease(Curve.ExpoOut));
                }
            }
        }

        public LockStateTable lockStateTable
        {
            // Resolved on every access from the asset's inventory. With no metadata it asks for
            // InventoryID.Count; with no manager it yields null.
            get { return InventoryManager.I?.GetLockStateTable(m_Metadata ? m_Metadata.inventoryId : InventoryID.Count); }
        }

        public bool isDragging { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // Selectable also runs in edit mode, so messenger and tooltip hookups are limited to
            // play mode.
            if (Application.isPlaying)
            {
                m_Messenger = Messenger.Require(this).Register(ChallengeManager.Message.Cmd_OpenGifts, OpenGift);
                m_Tooltip.onOpen += OnOpenTooltip;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (currentHand)
            {
                currentHand = null;
            }

            // Disabling counts as closing the page, so an Owned item becomes Unlocked when the
            // button is hidden.
            OnPageClose();
            
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            onInteract.RemoveAllListeners();
            
            if (lockStateTable != null)
            {
                // Removes the listener that Init added.
                lockStateTable.notificationSystem.RemoveListener(m_Metadata.hashId, Reload);
            }
            
            base.OnDestroy();
        }

        #region IInventoryButton

        /// <summary>
        /// Must run before any lockState access, since the table lookup uses m_Metadata. The badge
        /// node takes the asset id. If a category list is set, the node is parented to the first
        /// category containing the asset; with no match the parent is left unchanged.
        /// </summary>
        public virtual void Init(AssetT inMeta, PlatformMode inMode, Action<ButtonT> onClick)
        {
            m_PlatformMode = inMode;
            m_Metadata = inMeta;
            if (m_Node)
            {
                m_Node.id = m_Metadata.id;
                
                if (m_CategoryListUI)
                {
                    m_CategoryListUI.FindItem((CategoryItem cat) => cat.ContainsAsset(m_Metadata.hashId), true).Match(cat =>
                    {
                        m_Node.parent = cat.node;
                    }, Combinators.C.Nop);
                }
            }

            if (m_Icon)
            {
                // The icon image is hidden when the asset has no sprite.
                m_Icon.enabled = inMeta.icon != null;
                m_Icon.sprite = inMeta.icon;
                m_ActiveIcon = m_Icon;
            }

            SetLockStateUI();

            if (m_Tooltip)
            {
                m_Tooltip.title = inMeta.displayName;
                m_Tooltip.description = inMeta.description;
            }

            // Reload now runs whenever this asset's state changes in its table; OnDestroy removes
            // the listener.
            InventoryManager.I.GetLockStateTable(m_Metadata.inventoryId).notificationSystem.AddListener(m_Metadata.hashId, Reload);
        }

        public void Reload()
        {
            // a button destroyed in the pool, where it never woke, had no OnDestroy to stop listening
            if (!this)
                return;
            SetLockStateUI();
        }

        private void LockUI()
        {
            // Locked buttons show the lock image, turn off the tooltip and interaction, and stop
            // catching pointer raycasts.
            var data = new LockStateData()
            {
                iconSprite = LockImage(),
                tooltipEnabled = false,
                interactable = false,
                blocksRaycasts = false
            };

            SetLockStateUI(data);
        }

        private void UnlockUI()
        {
            var data = new LockStateData()
            {
                iconSprite = m_Icon,
                tooltipEnabled = true,
                interactable = true,
                blocksRaycasts = true
            };

            SetLockStateUI(data);
        }

        protected virtual void SetLockStateUI(LockStateData inData)
        {
            // There may be no active icon on the first call, hence the null checks.
            m_ActiveIcon?.gameObject?.SetActive(false);
            inData.iconSprite?.gameObject?.SetActive(true);
            m_ActiveIcon = inData.iconSprite;
            m_Tooltip.enabled = inData.tooltipEnabled;
            interactable = inData.interactable;
            m_Icon.raycastTarget = inData.blocksRaycasts;
            // Both the icon and the button's target graphic are toggled, so neither catches
            // pointers while locked.
            targetGraphic.raycastTarget = inData.blocksRaycasts;
        }
        
        private LockState GetLockStateData()
        {
            return lockStateTable.GetState(m_Metadata);
        }

        private void SetLockStateData(LockState inState)
        {
            lockStateTable.SetState(m_Metadata, inState);
        }

        private void SetLockStateUI()
        {
            // Maps each lock state to a badge and to the lock or unlock UI; any other value leaves
            // the UI unchanged.
            switch (lockState)
            {
                case LockState.Locked:
                    m_Node.SetBadge(BadgeID.All, false);
                    LockUI();
                    break;
                case LockState.Unlocked:
                    m_Node.SetBadge(BadgeID.All, false);
                    UnlockUI();
                    break;
                case LockState.Owned:
                    m_Node.SetBadge(BadgeID.New, true);
                    UnlockUI();
                    break;
                case LockState.GiftLocked:
                    m_Node.SetBadge(BadgeID.Gift, true);
                    // Gift-locked buttons move to the front of their parent's children.
                    transform.SetAsFirstSibling();
                    UnlockUI();
                    break;
                case LockState.DailyChallenge:
                    m_Node.SetBadge(BadgeID.Featured, true);
                    UnlockUI();
                    break;
            }
        }

        private void OpenGift()
        {
            Routine.Start(OpenGiftRoutine());
        }

        private IEnumerator OpenGiftRoutine()
        {
            // Only gift-locked items open, so a second run after the state became Owned does
            // nothing.
            if (lockState != LockState.GiftLocked)
            {
                yield break;
            }
            
            // Waits a random 0 to m_MaxGiftOpenDelay seconds (up to 0.25 by default), clears the
            // gift badge, then sets Owned 0.15 s later.
            yield return Routine.WaitSeconds(UnityEngine.Random.value * m_MaxGiftOpenDelay);
            m_Node.SetBadge(BadgeID.Gift, false);
            yield return Routine.WaitSeconds(.15f);
            lockState = LockState.Owned;
        }

        public virtual void CleanUp()
        { 
            // Only closes if an open page was recorded, so the Owned-to-Unlocked step isn't
            // repeated.
            if (m_PageIsOpen)
            {
                OnPageClose();
            }
        }

        public void OnPageOpen()
        {
            m_PageIsOpen = true;
            Reload();
        }

        public void OnPageClose()
        {
            m_PageIsOpen = false;
            // Owned carries the New badge; closing the page demotes it to Unlocked.
            if (lockStateTable != null && lockState == LockState.Owned)
            {
                lockStateTable.SetState(m_Metadata, LockState.Unlocked, true);
            }
        }
        
        protected virtual Image LockImage() { return m_LockedIcon; }

        public void ResetIcon()
        {
            // The icon is reparented keeping its world position, then moved to the first child
            // slot and zeroed to the button's local origin.
            m_Icon.transform.SetParent(transform, true);
            m_Icon.transform.SetAsFirstSibling();
            m_Icon.transform.localPosition = Vector3.zero;
            m_Icon.gameObject.SetActive(true);

            // Owned and DailyChallenge are reset to Unlocked, which removes their badges once the
            // table reloads the button.
            if (lockState == LockState.Owned || lockState == LockState.DailyChallenge)
            {
                lockState = LockState.Unlocked;
            }
        }

        #endregion
        
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            // Hand pointers interact on press; mouse input interacts on click or drag start
            // instead.
            if (eventData.IsHandPointer())
            {
                currentHand = eventData.GetHand();
                InvokeOnInteract();
            }
        }
        
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // Only left-button drags without a hand start a drag; isDragging then keeps the click
            // handler from interacting again during the drag.
            if (!eventData.IsHandPointer() && eventData.button == PointerEventData.InputButton.Left)
            {
                isDragging = true;
                InvokeOnInteract();
            }
        }
        
        void IDragHandler.OnDrag(PointerEventData eventData) { }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            isDragging = false;
        }
        
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (!isDragging && eventData.button == PointerEventData.InputButton.Left && !eventData.IsHandPointer())
            {
                InvokeOnInteract();
            }
        }
        
        private void InvokeOnInteract()
        {
            // Locked buttons match no case and do nothing. A gift-locked button opens its gift
            // first, then broadcasts the open command; its own handler then finds the state Owned
            // and stops.
            switch (lockState)
            {
                case LockState.GiftLocked:
                    Routine.Start(OpenGiftRoutine())
                        .OnComplete(() => { m_Messenger.Broadcast(ChallengeManager.Message.Cmd_OpenGifts); });
                    break;
                case LockState.Owned:
                    onInteract.Invoke();
                    m_Node.SetBadge(BadgeID.New, false);
                    break;
                // Clears the propagating Featured badge but keeps a non-propagating one on this
                // node, and stops the featured animation.
                case LockState.DailyChallenge:
                    onInteract.Invoke();
                    m_Node.SetBadge(BadgeID.Featured, false);
                    m_Node.SetNonPropogatingBadge(BadgeID.Featured, true);
                    m_FeaturedBadgeAnim?.StopRotation();
                    break;
                case LockState.Unlocked:
                    onInteract.Invoke();
                    break;
            }
        }

        /// <summary>
        /// UI settings applied by SetLockStateUI. iconSprite holds the Image to show, not a sprite.
        /// </summary>
        protected struct LockStateData
        {
            public Image iconSprite;
            public bool tooltipEnabled;
            public bool interactable;
            public bool blocksRaycasts;
        }
    }
}
