/*
 * Sets a badge's background color, its icon and an optional label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TagBadgeUI : MonoBehaviour
    {
        [SerializeField] private Image m_BadgeBG = null;
        [SerializeField] private Image m_BadgeIcon = null;
        [SerializeField] private TextMeshProUGUI m_BadgeText = null;

        public void SetBadge(Sprite inIcon, Color inColor, string inText)
        {
            // Nothing is set unless both images are assigned. The label is optional and is set
            // only when it is present.
            if (m_BadgeIcon != null && m_BadgeBG != null)
            {
                m_BadgeBG.color = inColor;
                m_BadgeIcon.sprite = inIcon;
                if (m_BadgeText != null)
                {
                    m_BadgeText.text = inText;
                }
            }
        }
    }
}
