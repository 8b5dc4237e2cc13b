/*
 * The list item view for a controllable part, showing a selection background, a signal bar, a
 * signal icon and an icon background. The icon background is visible only while a signal icon
 * sprite is set. Awake applies the same rule to the sprite assigned in the editor.
 */
using I2.Loc;
using UI.PropertySheet;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ControllableItem : PartItem
    {
     
        [SerializeField] private Image m_SelectedBackground;
        [SerializeField] private Image m_SignalBar;
        [SerializeField] private Image m_SignalIcon;
        [SerializeField] private Image m_IconBackground;

        public Image selectedBackground { get { return m_SelectedBackground; } }
        public Image signalBar { get { return m_SignalBar; } }
        public Image iconBackground {  get { return m_IconBackground; } }

        public Sprite signalIcon {
            get { return m_SignalIcon.sprite; }
            // Setting null hides the icon background; any sprite shows it.
            set { m_SignalIcon.sprite = value; m_IconBackground.gameObject.SetActive(value != null); }
        }

        protected void Awake() {
            m_IconBackground.gameObject.SetActive(m_SignalIcon.sprite != null);
        }
    }
}
