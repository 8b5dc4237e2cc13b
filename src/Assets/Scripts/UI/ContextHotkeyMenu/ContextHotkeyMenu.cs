/*
 * Shows a right-click menu at the mouse, built from one of two entry lists depending on whether
 * the select tool's right click ended on a selectable or on empty space. Each entry gets an item
 * cloned from the hidden template. Its action comes from ContextHotKeyHelper, and picking it
 * closes the menu before running. An entry with no action gets no callback. Opening pushes this as
 * a hot key context and listens for Escape. Close undoes both, destroys the items and hides the
 * holder. Every Open runs Close first, so menus never stack.
 */
using System;
using System.Collections.Generic;
using BeauCast;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// The build's right-click menu: where a select tool's right click ends, on something or on nothing, it lists the
    /// actions for it (ContextHotKeyHelper) and runs the one picked; a press outside its items, or Escape, closes it.
    /// While open it takes the hot keys, as a confirm panel does: no other key's action runs under it.
    /// </summary>
    public class ContextHotkeyMenu : MonoBehaviour, IHotKeyContext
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
        /// <summary>
        /// Entries for a click on a selectable; m_VoidEntries are for a click on nothing.
        /// </summary>
        [SerializeField] private Entry[] m_SelectableEntries = null;
        [SerializeField] private Entry[] m_VoidEntries = null;

        private readonly List<ContextHotkeyMenuItem> m_Items = new List<ContextHotkeyMenuItem>();

        private void Awake()
        {
            Messenger.Require(this)
                .Register<ISelectable>(SelectTool.SelectMessage.OnRightClickFinishSelectable, (inSelectable) => Open(m_SelectableEntries, inSelectable))
                .Register(SelectTool.SelectMessage.OnRightClickFinishVoid, () => Open(m_VoidEntries, null));
            // The template only serves as a source for clones, so it stays hidden.
            m_ItemTemplate.gameObject.SetActive(false);
            m_Holder.gameObject.SetActive(false);
        }

        /// <summary>
        /// While open, a press outside its items (of any mouse button: a right click elsewhere opens it anew there) closes it.
        /// </summary>
        private void Update()
        {
            if (!m_Holder.gameObject.activeSelf)
                return;
            bool pressed = Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2);
            if (pressed && !IsMouseOverItems())
                Close();
        }

        private void OnDisable()
        {
            Close();
        }

        private bool IsMouseOverItems()
        {
            foreach (ContextHotkeyMenuItem item in m_Items)
                if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform) item.transform, Input.mousePosition))
                    return true;
            return false;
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
                // Close runs before the action, so anything the action opens is not torn down
                // right after. The last argument tells the item whether it has an action.
                item.SetContent(entry.data, action == null ? (Action) null : () => { Close(); action(); }, action != null);
                m_Items.Add(item);
            }
            // The holder is placed at the mouse before it is shown and pushed back on screen.
            m_Holder.position = Input.mousePosition;
            m_Holder.gameObject.SetActive(true);
            HotKeyManager hotKeys = HotKeyManager.I;
            hotKeys.PushContext(this);
            hotKeys.AddListener(HotKeyCode.Escape, HotKeyEvent.Down, Close, this);
            KeepOnScreen();
        }

        /// <summary>
        /// Moves the menu up and left by as much as its items reach past the screen's bottom and right edges.
        /// </summary>
        private void KeepOnScreen()
        {
            // The layout is rebuilt first so the item rects have their final sizes this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Holder);
            Vector3[] corners = new Vector3[4];
            Vector3 shift = Vector3.zero;
            foreach (ContextHotkeyMenuItem item in m_Items)
            {
                ((RectTransform) item.transform).GetWorldCorners(corners);
                // corners[2] is the top-right and corners[0] the bottom-left corner. For example,
                // an item ending at x 1950 on a 1920-wide screen gives a shift of -30, and a
                // bottom edge at -12 gives +12. Starting from zero, the menu never moves right or
                // down.
                shift.x = Mathf.Min(shift.x, Screen.width - corners[2].x);
                shift.y = Mathf.Max(shift.y, -corners[0].y);
            }
            m_Holder.position += shift;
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
            // Close also runs from OnDisable and on every Open, so the manager may be gone or this
            // context may never have been pushed.
            if (HotKeyManager.Exists)
            {
                HotKeyManager hotKeys = HotKeyManager.I;
                hotKeys.RemoveContext(this);
                hotKeys.RemoveListener(HotKeyCode.Escape, HotKeyEvent.Down, Close, this);
            }
        }
    }
}
