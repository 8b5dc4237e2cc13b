/*
 * Toolbar of toggles that mirrors and sets the VR player's tool mode. Clicking a toggle writes
 * that item's mode to the player. The ToolModeChanged message, plus a sync in OnEnable, checks the
 * matching toggle and lets all toggles be off when the mode is not on the bar. It also shows the
 * space selector next to the Translate or Rotate item.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class VRToolBarUI : AbstractToolBarUI
    {
        [SerializeField] private VRToolItem[] m_Items;

        protected override void InitItems()
        {
            m_Messenger.Register<VRToolMode>(VRPlayer.Message.ToolModeChanged, OnToolModeChanged);

            for (int i = 0; i < m_Items.Length; ++i)
            {
                m_Items[i].validate += ValidateItem;
            }
        }

        /// <summary>
        /// Resyncs the toggles to the player's current mode each time the bar is enabled.
        /// </summary>
        private void OnEnable()
        {
            OnToolModeChanged(PlayerManager.vrPlayer.toolMode);
        }

        protected override void OnToolToggle(Toggle inToggle)
        {
            for (int i = 0; i < m_Items.Length; ++i)
            {
                if (m_Items[i].selectable == inToggle)
                {
                    PlayerManager.vrPlayer.toolMode = m_Items[i].toolMode;
                    return;
                }
            }
        }

        protected override void SetToolsInteractable(bool inInteractable)
        {
            for (int i = 0; i < m_Items.Length; ++i)
            {
                m_Items[i].ValidateItem();
            }
        }

        private bool IsToolBarTool(VRToolMode inMode)
        {
            for (int i = 0; i < m_Items.Length; ++i)
            {
                if (inMode == m_Items[i].toolMode)
                    return true;
            }
            return false;
        }

        private void OnToolModeChanged(VRToolMode inMode)
        {
            bool isToolBarTool = IsToolBarTool(inMode);

            // When the mode is not one of the bar's tools, no toggle can be on, so the group must
            // allow switching off.
            m_ToggleGroup.allowSwitchOff = !isToolBarTool;
            
            VRToolItem selectedItem = null;
            for (int i = 0; i < m_Items.Length; ++i)
            {
                bool selected = (inMode == m_Items[i].toolMode);
                // Only toggles whose state changes are written, which avoids needless change
                // events.
                if (selected != m_Items[i].selectable.isOn)
                {
                    m_Items[i].selectable.isOn = selected;
                }

                if (selected)
                {
                    selectedItem = m_Items[i];
                }
            }

            if (inMode == VRToolMode.Translate || inMode == VRToolMode.Rotate)
            {
                m_SpaceUI.gameObject.SetActive(true);

                // When switching to translate/move tool,
                // reorder m_SpaceUI object to appear after selected option
                int spaceUIIndex = m_SpaceUI.transform.GetSiblingIndex();
                int toolIndex = selectedItem.transform.GetSiblingIndex();
                // Corrects for the sibling shift. With the selector at 1 and the tool at 3,
                // removing the selector moves the tool to 2, so index 3 lands right after it. With
                // the selector at 4 and the tool at 2, 2 + 1 = 3 is directly after the tool.
                if (spaceUIIndex > toolIndex)
                {
                    toolIndex += 1;
                }
                m_SpaceUI.transform.SetSiblingIndex(toolIndex);
            }
            else
            {
                m_SpaceUI.gameObject.SetActive(false);
            }


        }
    }

    public sealed class VRToolItem : BadgedToggleItem
    {
        [SerializeField] private VRToolMode m_ToolMode;
        public VRToolMode toolMode
        {
            get { return m_ToolMode; }
        }
    }
}
