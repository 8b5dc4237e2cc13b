/*
 * Binds one transmitter to a UI entry. Setting transmitter fills the icon, colors and tooltip from
 * the manager's metadata, and follows the transmitter's name so the tooltip title stays current.
 */
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TransmitterItem : MonoBehaviour
    {
        #region Inspector

        [SerializeField] private Toggle m_Toggle = null;
        [SerializeField] private Image m_Icon = null;
        [SerializeField] private Image m_Background = null;
        [SerializeField] private Image m_TransparentBackground = null;
        [SerializeField] private Image m_ColorBar = null;
        [SerializeField] private HotKeyLabel m_HotKeyLabel = null;
        [SerializeField] private Tooltip m_Tooltip = null;

        #endregion // Inspector

        // Associated transmitter
        private Transmitter m_Transmitter;

        public Toggle toggle
        {
            get { return m_Toggle; }
        }
        
        public HotKeyCode hotKey
        {
            // Without a label, the hot key reads as None and assignments are ignored.
            get { return m_HotKeyLabel == null ? HotKeyCode.None : m_HotKeyLabel.hotKey; }
            set
            {
                if (m_HotKeyLabel != null)
                {
                    m_HotKeyLabel.hotKey = value;
                }
            }
        }

        public Transmitter transmitter
        {
            get { return m_Transmitter; }
            set
            {
                // Reassigning the same transmitter does nothing, so visuals are not refreshed. A
                // real change first unsubscribes from the old transmitter's name so it can no
                // longer update this item.
                if (value != m_Transmitter)
                {
                    if (m_Transmitter != null)
                    {
                        m_Transmitter.name.OnValueChanged -= OnNameChanged;
                    }

                    m_Transmitter = value;

                    Color color;
                    Sprite icon;
                    if (value == null)
                    {
                        // A null transmitter leaves the item black, without an icon, and with a
                        // placeholder tooltip.
                        color = Color.black;
                        icon = null;

                        if (m_Tooltip != null)
                        {
                            m_Tooltip.title = "[null]";
                            m_Tooltip.description = null;
                        }
                    }
                    else
                    {
                        m_Transmitter.name.OnValueChanged += OnNameChanged;

                        TransmitterMetadata metadata = m_Transmitter.manager.resources.GetTransmitterMetadata(m_Transmitter.id);
                        icon = metadata.icon;
                        color = metadata.mainColor;

                        if (m_Tooltip != null)
                        {
                            m_Tooltip.title = m_Transmitter.manager.GetName(m_Transmitter.id);
                            m_Tooltip.description = Singleton<RobotManager>.I.transmitterManager.resources.GetCategoryName(m_Transmitter.category);
                        }
                    }

                    // The color bar gets the metadata color with its own alpha. Each background
                    // then keeps its existing alpha, so main color (1, 0, 0, 1) on a background of
                    // alpha 0.5 gives (1, 0, 0, 0.5). Because color.a is overwritten in turn, the
                    // color bar must be set first.
                    if (m_ColorBar != null)
                    {
                        m_ColorBar.color = color;
                    }

                    if (m_Background != null)
                    {
                        color.a = m_Background.color.a;
                        m_Background.color = color;
                    }

                    if (m_TransparentBackground != null)
                    {
                        color.a = m_TransparentBackground.color.a;
                        m_TransparentBackground.color = color;
                    }

                    if (m_Icon != null)
                    {
                        m_Icon.sprite = icon;
                    }
                }
            }
        }

        /// <summary>
        /// The passed name is ignored, and the title is re-read through the manager's GetName.
        /// </summary>
        private void OnNameChanged(string inValue)
        {
            if (m_Tooltip != null)
            {
                m_Tooltip.title = m_Transmitter.manager.GetName(m_Transmitter.id);
            }
        }
    }
}
