/*
 * Keeps the desktop tool bar's toggles in step with the player's current tool. Clicking a toggle
 * sets the tool by its type. The ToolChanged message then turns the matching toggle on and the
 * others off. For the Translate or Rotate tool, it also places the inherited space button right
 * after the selected button.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ToolBarUI : AbstractToolBarUI
    {
        [SerializeField]
        DesktopToolItem[] m_Items = null;

        /////////////////////////////

        protected override void InitItems()
        {
            m_Messenger.Register(DesktopPlayer.Message.ToolChanged, OnToolChanged);

            // initalize the binds
            for (int i = 0; i < m_Items.Length; ++i)
            {
                // Items whose objects start inactive are marked as unavailable tools.
                m_Items[i].availableTool = m_Items[i].gameObject.activeSelf;
                m_Items[i].validate += ValidateItem;
            }
        }

        protected override void OnToolToggle(Toggle inToggle)
        {
            for (int i = 0; i < m_Items.Length; ++i)
            {
                // The first item whose toggle matches picks the tool; the items after it are not
                // checked.
                if (m_Items[i].selectable == inToggle)
                {
                    PlayerManager.desktopPlayer.SetToolByType(m_Items[i].toolType);
                    break;
                }
            }
        }

        protected override void SetToolsInteractable(bool inInteractable)
        {
            for (int i = 0; i < m_Items.Length; ++i)
            {
                // Each item re-runs its own validation to settle its state.
                m_Items[i].ValidateItem();
            }
        }

        private void OnToolChanged()
        {
            // Null when the player has no tool, and then it matches no item.
            var officialTool = PlayerManager.desktopPlayer.tool?.toolType;
            bool selected = false;

            for (int i = 0; i < m_Items.Length; ++i)
            {
                if (officialTool == m_Items[i].toolType)
                {
                    selected = true;
                    break;
                }
            }

            // Switch-off is allowed only when no button matches the tool, so the group may then
            // show every toggle off.
            m_ToggleGroup.allowSwitchOff = !selected;

            DesktopToolItem selectedItem = null;

            // for each button.. if it is the current tool, force the toggle on.
            for (int i = 0; i < m_Items.Length; ++i)
            {
                bool match = officialTool == m_Items[i].toolType;

                // each group should have one selected
                if (m_Items[i].selectable.isOn != match)
                {
                    m_Items[i].selectable.isOn = match;
                }



                // if it is the selected toggle, store the item
                if (match)
                {
                    selectedItem = m_Items[i];
                }
            }


            if (officialTool == DesktopTool.ToolType.Translate || officialTool == DesktopTool.ToolType.Rotate)
            {
                // show the space toolbutton
                m_SpaceUI.gameObject.SetActive(true);

                // get sibling index of space button
                int spaceIndex = m_SpaceUI.transform.GetSiblingIndex();

                // get sibling index of selected button
                int buttonIndex = selectedItem.transform.GetSiblingIndex();

                // Moving the space button to this index puts it right after the selected button.
                // With space at 2 and the button at 1, the index becomes 2. With space at 0 and
                // the button at 3, removing space shifts the button to 2 and space lands at 3.
                if (spaceIndex > buttonIndex)
                {
                    // if the spaceIndex is before, we are in icon mode. 
                    // Add one for behind position
                    buttonIndex++;
                }
                m_SpaceUI.transform.SetSiblingIndex(buttonIndex);
            }
            else
            {
                // hide the space button
                m_SpaceUI.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Returns the first item with this tool type, or null if none has it.
        /// </summary>
        public DesktopToolItem FindItem(DesktopTool.ToolType inType)
        {
            for (int i = 0; i < m_Items.Length; ++i)
            {
                if (m_Items[i].toolType == inType)
                {
                    return m_Items[i];
                }
            }

            return null;
        }
    }
}
