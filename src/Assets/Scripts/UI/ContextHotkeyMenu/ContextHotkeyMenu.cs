using System;
using System.Collections.Generic;
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The build's right-click menu: where a select tool's right click ends, on something or on nothing, it lists the
    /// actions for it (ContextHotKeyHelper) and runs the one picked.
    /// </summary>
    public class ContextHotkeyMenu : MonoBehaviour
    {
        /// <summary>
        /// An action of the menu, with the text and shortcut that its item shows.
        /// </summary>
        [Serializable]
        public struct Entry
        {
            public ContextHotKeyMenuData.HotKeyMenuAction action;
            public ContextHotKeyMenuData data;
        }

        [SerializeField] private RectTransform m_Holder = null;
        [SerializeField] private ContextHotkeyMenuItem m_ItemTemplate = null;
        [SerializeField] private Entry[] m_SelectableEntries = null;
        [SerializeField] private Entry[] m_VoidEntries = null;

        private readonly List<ContextHotkeyMenuItem> m_Items = new List<ContextHotkeyMenuItem>();

        private void Awake()
        {
            Messenger.Require(this)
                .Register<ISelectable>(SelectTool.SelectMessage.OnRightClickFinishSelectable, (inSelectable) => Open(m_SelectableEntries, inSelectable))
                .Register(SelectTool.SelectMessage.OnRightClickFinishVoid, () => Open(m_VoidEntries, null));
            m_ItemTemplate.gameObject.SetActive(false);
            m_Holder.gameObject.SetActive(false);
        }

        private void Open(Entry[] inEntries, ISelectable inClicked)
        {
            Close();
            foreach (Entry entry in inEntries)
            {
                Action action = ContextHotKeyHelper.GetActionForMenuAction(entry.action, inClicked);
                ContextHotkeyMenuItem item = Instantiate(m_ItemTemplate, m_Holder);
                item.name = entry.action.ToString();
                item.gameObject.SetActive(true);
                item.SetContent(entry.data, action == null ? (Action) null : () => { Close(); action(); }, action != null);
                m_Items.Add(item);
            }
            m_Holder.position = Input.mousePosition;
            m_Holder.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes the menu.
        /// </summary>
        public void Close()
        {
            foreach (ContextHotkeyMenuItem item in m_Items)
                Destroy(item.gameObject);
            m_Items.Clear();
            m_Holder.gameObject.SetActive(false);
        }
    }
}
