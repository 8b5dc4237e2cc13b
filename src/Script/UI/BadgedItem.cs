/*
 * Base class for a UI control whose interactable state comes from validator callbacks and whose
 * extra graphics dim along with it. It also links itself to a BadgeNode so the node can follow its
 * toggle state. Awake runs a first validation that also applies the starts-disabled flag. Later
 * validations run when a validator is added or removed, or when ValidateItem is called. Each
 * validation goes through SetInteractable, which caches full-strength alphas on its first call and
 * scales them by the selectable's disabled color afterwards.
 */
using Algebraic;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public abstract class BadgedItem<T> : MonoBehaviour, IBadgedItem where T : Selectable
    {
        [SerializeField] protected Image m_Icon = null;
        [SerializeField] protected Image m_SecondIcon = null;
        [SerializeField] protected Text m_Text = null;
        [SerializeField] protected TextMeshProUGUI m_TextTMP = null;
        [SerializeField] protected T m_Selectable = null;
        [SerializeField] protected HotKeyLabel m_HotkeyLabel = null;
        [SerializeField] protected BadgeNode m_Node = null;
        [SerializeField] protected Tooltip m_Tooltip = null;
        [SerializeField] private bool m_StartsDisabled = false;

        public T selectable => m_Selectable;
        Selectable IBadgedItem.selectable => m_Selectable;
        public BadgeNode node => m_Node;
        public Tooltip tooltip => m_Tooltip;

        private event ValidateDelegate m_Validate;
        /// <summary>
        /// Adding or removing a validator revalidates at once, so the control reflects the new set
        /// of rules without an extra call.
        /// </summary>
        public event ValidateDelegate validate
        {
            add
            {
                m_Validate += value;
                ValidateItem();
            }
            remove
            {
                m_Validate -= value;
                ValidateItem();
            }
        }

        private bool m_Interactable = true;
        public bool interactable => m_Interactable;

        /// <summary>
        /// Full-strength alphas, captured on the first SetInteractable call and used as the
        /// baseline for every later call.
        /// </summary>
        private bool m_AreAlphasCached = false;
        private float m_IconAlpha;
        private float m_SecondIconAlpha;
        private float m_TextAlpha;

        protected virtual void Awake()
        {
            // The first validation below overwrites this through SetInteractable.
            m_Interactable = m_Selectable.interactable;
            FirstValidateItem();
        }

        /// <summary>
        /// Calls every validator with this item and combines the results with AND, so a single
        /// false disables the control. With no validators, the control is enabled. Unlike the first
        /// pass in Awake, this method does not apply the starts-disabled flag.
        /// </summary>
        public void ValidateItem()
        {
            // Assigns the node's badgedItem only once, so the node does not re-attach its toggle
            // listener on every validation.
            if (m_Node != null && !m_ListeningToNode)
            {
                m_Node.badgedItem = this;
                m_ListeningToNode = true;
            }

            bool bInteractable = true;
            if (m_Validate != null)
            {
                foreach (var inv in m_Validate.GetInvocationList())
                {
                    bInteractable &= (bool)inv.DynamicInvoke(this);
                }
            }
            SetInteractable(bInteractable);
        }

        protected virtual void SetInteractable(bool inInteractable)
        {
            m_Interactable = inInteractable;
            m_Selectable.interactable = inInteractable;
            if (!m_AreAlphasCached)
            {
                m_AreAlphasCached = true;
                if (m_Icon != null)
                {
                    m_IconAlpha = m_Icon.color.a;
                }
                if (m_SecondIcon != null)
                {
                    m_SecondIconAlpha = m_SecondIcon.color.a;
                }
                if (m_Text != null)
                {
                    m_TextAlpha = m_Text.color.a;
                }
                // Both text components share one cached alpha. When both are present, the
                // TextMeshPro value wins.
                if (m_TextTMP != null)
                {
                    m_TextAlpha = m_TextTMP.color.a;
                }
            }

            // The selectable's own color transition already handles its target graphic, so only
            // the other graphics are faded. For example, an icon with alpha 1 and a disabled color
            // alpha of 0.5 becomes 0.5.
            if (m_Icon != null && m_Icon != m_Selectable.targetGraphic)
            {
                RendererUtil.SetAlpha(m_Icon, inInteractable ? m_IconAlpha : m_IconAlpha * m_Selectable.colors.disabledColor.a);
            }
            if (m_SecondIcon != null && m_SecondIcon != m_Selectable.targetGraphic)
            {
                RendererUtil.SetAlpha(m_SecondIcon, inInteractable ? m_SecondIconAlpha : m_SecondIconAlpha * m_Selectable.colors.disabledColor.a);
            }
            if (m_Text != null && m_Text != m_Selectable.targetGraphic)
            {
                RendererUtil.SetAlpha(m_Text, inInteractable ? m_TextAlpha : m_TextAlpha * m_Selectable.colors.disabledColor.a);
            }
            if (m_TextTMP != null && m_TextTMP != m_Selectable.targetGraphic)
            {
                RendererUtil.SetAlpha(m_TextTMP, inInteractable ? m_TextAlpha : m_TextAlpha * m_Selectable.colors.disabledColor.a);
            }
            if (m_HotkeyLabel != null)
            {
                // The hotkey label takes the selectable's normal or disabled color outright, not a
                // scaled alpha.
                m_HotkeyLabel.color = inInteractable ? m_Selectable.colors.normalColor : m_Selectable.colors.disabledColor;
            }
        }

        public void SetIcon(Sprite inIcon)
        {
            if (m_Icon)
            {
                m_Icon.sprite = inIcon;
            }
        }

        public void SetText(string inText)
        {
            if (m_Text)
            {
                m_Text.text = inText;
            }
            if (m_TextTMP)
            {
                m_TextTMP.text = inText;
            }
        }

        /// <summary>
        /// Set once this item has registered itself as m_Node's badged item.
        /// </summary>
        private bool m_ListeningToNode = false;

        private void FirstValidateItem()
        {
            if (m_Node != null && !m_ListeningToNode)
            {
                m_Node.badgedItem = this;
                m_ListeningToNode = true;
            }

            bool bInteractable = true;
            if (m_Validate != null)
            {
                foreach (var inv in m_Validate.GetInvocationList())
                {
                    bInteractable &= (bool)inv.DynamicInvoke(this);
                }
            }
            // Only this first pass applies m_StartsDisabled, so SetStartsDisabled has an effect
            // only if it is called before Awake.
            SetInteractable(bInteractable && !m_StartsDisabled);
        }

        /// <summary>
        /// None by default. Toggle-based items override this so that BadgeNode can listen to the
        /// toggle and hide badges while it is on.
        /// </summary>
        public virtual Option<Toggle> isToggle => Option<Toggle>.None;

        public void SetStartsDisabled(bool inValue)
        {
            m_StartsDisabled = inValue;
        }

    }
}
