/*
 * Provides a generic list row that wraps a button, a TextMeshPro label and an icon, and carries a
 * data payload of type T. Setting valid to false disables the button and dims the label and icon
 * to m_InvalidColor. Setting it back restores the colors captured in Awake, so valid should only
 * be toggled after Awake has run. SetStyle copies the icon and name from an IListItemStyle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ListItem<T> : MonoBehaviour
    {
        [SerializeField]
        private Button m_Button;
        [SerializeField]
        private TextMeshProUGUI m_Text;
        [SerializeField]
        private Image m_Icon;
        /// <summary>
        /// Defaults to white at half alpha, used for both label and icon while invalid.
        /// </summary>
        [SerializeField]
        private Color m_InvalidColor = new Color(1, 1, 1, 0.5f);

        private Color m_DefaultTextColor;
        private Color m_DefaultIconColor;

        private bool m_Valid = true;

        public Button button
        {
            get { return m_Button; }
        }

        public TextMeshProUGUI text
        {
            get { return m_Text; }
        }

        public Image icon
        {
            get { return m_Icon; }
        }

        public T data { get; set; }

        public bool valid
        {
            get { return m_Valid; }
            set
            {
                // Rows start valid, so only a real change touches the button and colors.
                if (m_Valid != value)
                {
                    m_Valid = value;

                    if (m_Button != null)
                    {
                        m_Button.interactable = valid;
                    }

                    if (m_Text != null)
                    {
                        m_Text.color = valid ? m_DefaultTextColor : m_InvalidColor;
                    }

                    if (m_Icon != null)
                    {
                        m_Icon.color = valid ? m_DefaultIconColor : m_InvalidColor;
                    }
                }
            }
        }

        private void Awake()
        {
            if (m_Text != null)
            {
                m_DefaultTextColor = m_Text.color;
            }

            if (m_Icon != null)
            {
                m_DefaultIconColor = m_Icon.color;
            }
        }

        public void SetStyle(IListItemStyle inStyle)
        {
            if (m_Icon != null)
            {
                m_Icon.sprite = inStyle.icon;
                // The icon object is hidden when the style supplies no sprite, and shown again
                // when a later style does.
                m_Icon.gameObject.SetActive(inStyle.icon != null);
            }

            if (m_Text != null)
            {
                m_Text.text = inStyle.name;
            }
        }
    }
}
