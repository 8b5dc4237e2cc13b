/*
 * Adds shift and control selection to a toggle and swaps the VR hand's hover tool while the toggle
 * is pointed at. The flags are raised only while ShiftSelect or ControlSelect flips isOn, so a
 * toggle listener that reads them during that change sees true. On desktop XR, holding the keys
 * also counts. A hand pointer entering installs a ShiftSelectTool as that hand's UI tool, and
 * leaving restores the active context's default tool.
 */
using BeauUtil;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor {
    [RequireComponent(typeof(Toggle))]
    public class ShiftSelection : MonoBehaviour, IHoverToolProvider, IPointerEnterHandler, IPointerExitHandler, IShiftSelect {
        [SerializeField] private Toggle m_Toggle = null;

        private bool m_ShiftSelecting = false;
        public bool isShiftSelecting { get { return (Platform.mode == PlatformMode.DesktopXR && HotKey.GetShift()) || m_ShiftSelecting; } }

        public void ShiftSelect() {
            m_ShiftSelecting = true;
            m_Toggle.isOn = !m_Toggle.isOn;
            m_ShiftSelecting = false;
        }

        private bool m_ControlSelecting = false;
        public bool isControlSelecting { get { return (Platform.mode == PlatformMode.DesktopXR && HotKey.GetModifiers(ModifierMask.Command)) || m_ControlSelecting; } }

        public void ControlSelect() {
            m_ControlSelecting = true;
            m_Toggle.isOn = !m_Toggle.isOn;
            m_ControlSelecting = false;
        }

        public bool isSelected { get { return m_Toggle.isOn; } }

        public VRTool GetHoverTool() {
            return new ShiftSelectTool(this);
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData inData) {
            if (inData.IsHandPointer()) {
                inData.GetHand().UI.tool = GetHoverTool();
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData inData) {
            if (inData.IsHandPointer()) {
                VRHandBase hand = inData.GetHand();
                VRPlayerContext context = PlayerManager.vrPlayer.activeContext;
                hand.UI.tool = context.GetDefaultTool(hand);
            }
        }
    }
}
