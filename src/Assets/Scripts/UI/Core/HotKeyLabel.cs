/*
 * Shows the display name of a bound hotkey in either a legacy Text or a TextMeshPro component, and
 * keeps it current. Setting hotKey drops the subscription on the old HotKeyProperty.
 * UpdateProperty then looks up the new property from HotKeyManager, subscribes to its
 * OnValueChanged, and pushes the current value through OnHotKeyChanged at once. Subclasses
 * override OnHotKeyChanged to change how a key is shown.
 */
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class HotKeyLabel : MonoBehaviour
    {
        [SerializeField] protected Text m_Text;
        [SerializeField] protected TextMeshProUGUI m_TextTMP;

        protected HotKeyProperty m_HotKeyProperty;

        [SerializeField] protected HotKeyCode m_HotKey;

        /// <summary>
        /// Reads prefer m_Text when both components are assigned, while writes go to every assigned
        /// component so both stay in sync. With neither assigned, color reads as Color.clear, text
        /// as null and textEnabled as false.
        /// </summary>
        public Color color
        {
            get
            {
                if (m_Text)
                {
                    return m_Text.color;
                }
                else if (m_TextTMP)
                {
                    return m_TextTMP.color;
                }

                return Color.clear;
            }
            set
            {
                if (m_Text)
                {
                    m_Text.color = value;
                }
                if (m_TextTMP)
                {
                    m_TextTMP.color = value;
                }
            }
        }

        protected string text
        {
            get
            {
                if (m_Text)
                {
                    return m_Text.text;
                }
                else if (m_TextTMP)
                {
                    return m_TextTMP.text;
                }
                return null;
            }
            set
            {
                if (m_Text)
                {
                    m_Text.text = value;
                }
                if (m_TextTMP)
                {
                    m_TextTMP.text = value;
                }
            }
        }

        protected bool textEnabled
        {
            get
            {
                if (m_Text)
                {
                    return m_Text.enabled;
                }
                else if (m_TextTMP)
                {
                    return m_TextTMP.enabled;
                }
                return false;
            }
            set
            {
                if (m_Text)
                {
                    m_Text.enabled = value;
                }
                if (m_TextTMP)
                {
                    m_TextTMP.enabled = value;
                }
            }
        }

        /// <summary>
        /// HotKey being displayed.
        /// </summary>
        public HotKeyCode hotKey
        {
            get { return m_HotKey; }
            set
            {
                // Assigning the same code does nothing, so the existing subscription is kept
                // rather than added twice.
                if (m_HotKey != value)
                {
                    // Unsubscribe before switching, because UpdateProperty adds a handler without
                    // removing any.
                    if (m_HotKeyProperty != null)
                    {
                        m_HotKeyProperty.OnValueChanged -= OnHotKeyChanged;
                        m_HotKeyProperty = null;
                    }

                    m_HotKey = value;
                    UpdateProperty();
                }
            }
        }

        #region Unity Events

        protected void Awake()
        {
            UpdateProperty();
        }

        /// <summary>
        /// Removes the handler so the property no longer calls back into a destroyed label.
        /// </summary>
        protected void OnDestroy()
        {
            if (m_HotKeyProperty != null)
            {
                m_HotKeyProperty.OnValueChanged -= OnHotKeyChanged;
            }
        }

        #endregion

        /// <summary>
        /// Hides the text when there is no text component, when the code is HotKeyCode.Null, or
        /// when the manager returns no property. Otherwise it subscribes and shows the current name
        /// straight away, so the label does not wait for the next change. Callers must already have
        /// dropped any earlier subscription.
        /// </summary>
        protected virtual void UpdateProperty()
        {
            if ((m_Text != null || m_TextTMP != null) && m_HotKey != HotKeyCode.Null)
            {
                m_HotKeyProperty = Singleton<HotKeyManager>.I.GetProperty(m_HotKey);
                if (m_HotKeyProperty != null)
                {
                    m_HotKeyProperty.OnValueChanged += OnHotKeyChanged;
                    textEnabled = true;

                    var value = m_HotKeyProperty.Value;
                    OnHotKeyChanged(m_HotKeyProperty.Value);
                    return;
                }
            }

            textEnabled = false;
        }

        protected virtual void OnHotKeyChanged(HotKey inHotKey)
        {
            var name = HotKeyManager.keyCodeNames.GetName(inHotKey);
            this.text = name;
        }
    }
}
