/*
 * Shows one transmitter as a selectable row. SetTransmitter looks up the transmitter's metadata
 * for its icon and main colour, paints the colour bar and background, and fills the tooltip with
 * the display name and category name. The toggle is exposed so a list can add the row to a toggle
 * group.
 */
using BeauUtil;
using BeauUtil.Debugger;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TransmitterDataItem : MonoBehaviour 
    {
        [SerializeField] private UnityEngine.UI.Toggle m_Toggle = null;
        [SerializeField] private Image m_Icon = null;
        [SerializeField] private Image m_Background = null;
        [SerializeField] private Image m_ColorBar = null;
        [SerializeField] private Tooltip m_Tooltip = null;

        public UnityEngine.UI.Toggle toggle
            {
                get { return m_Toggle; }
            }

        public TransmitterID id
            {
                get { return m_Id; }
            }

        public void SetTransmitter(TransmitterID inId, string inName)
            {
                // Stored first because the metadata lookup below reads the id property, not inId.
                m_Id = inId;
                
                Color color;
                Sprite icon;
                TransmitterMetadata resource = Singleton<RobotManager>.I.transmitterManager.resources.GetTransmitterMetadata(id);
                icon = resource.icon;
                color = resource.mainColor;

                // Each visual part is optional; a missing reference only skips that step.
                if (m_Tooltip != null)
                {
                    m_Tooltip.title = Singleton<RobotManager>.I.transmitterManager.GetName(inId, inName);
                    m_Tooltip.description = Singleton<RobotManager>.I.transmitterManager.resources.GetCategoryName(TransmitterUtil.GetCategoryForID(inId));
                }

                if (m_ColorBar != null)
                {
                    m_ColorBar.color = color;
                }

                if (m_Background != null)
                {
                    // The background takes the transmitter colour but keeps its own alpha, so a
                    // translucent background stays translucent.
                    color.a = m_Background.color.a;
                    m_Background.color = color;
                }

                if (m_Icon != null)
                {
                    m_Icon.sprite = icon;
                }
            }
        
        private TransmitterID m_Id = TransmitterID.Invalid;
    }
}
