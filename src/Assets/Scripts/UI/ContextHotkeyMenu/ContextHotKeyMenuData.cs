/*
 * An asset holding the display settings of one context menu item: the localized action label,
 * whether and how a shortcut is shown, and whether the item opens a submenu. The shortcut text
 * comes from the bound hot key's key name or from a localized string, chosen by
 * UseKeyCodeNameForShortcut. Both values matter only when HasShortcut is set. The LocalizedString
 * fields are exposed as strings through I2's conversion.
 */
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// An item of the build's context menu: its text and the shortcut it shows.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/UI/Context Hot Key Menu Data", fileName = "ContextHotKeyMenuData")]
    public class ContextHotKeyMenuData : ScriptableObject
    {
        /// <summary>
        /// What a menu item does (see ContextHotKeyHelper.GetActionForMenuAction).
        /// </summary>
        public enum HotKeyMenuAction
        {
            /// <summary>
            /// Unity stores these in assets by numeric value. Inserting or reordering values
            /// changes what existing assets and entries point to.
            /// </summary>
            SelectAll,
            CameraReset,
            Undo,
            Redo,
            ThreeDView,
            FixAllToGround,
            ClearScene,
            FocusCamera,
            Copy,
            Paste,
            Clear,
            GroupSelection,
            UngroupSelection,
            PropertiesPanel,
            ControlsPanel,
            Detach,
            Rename,
            AddPart
        }

        [SerializeField] private LocalizedString m_ActionLocalizationText;
        [SerializeField] private bool m_HasShortcut = false;
        [SerializeField, Tooltip("Show the name of the key bound to the hot key, rather than the text below")] private bool m_UseKeyCodeNameForShortcut = true;
        /// <summary>
        /// This is used when UseKeyCodeNameForShortcut is set; Null means no key is bound.
        /// </summary>
        [SerializeField] private HotKeyCode m_ShortcutHotKeyCode = HotKeyCode.Null;
        /// <summary>
        /// This is the text shown instead of a key name when UseKeyCodeNameForShortcut is off.
        /// </summary>
        [SerializeField] private LocalizedString m_ShortcutLocalizationKey;
        [SerializeField] private bool m_HasSubMenu = false;

        public string ActionLocalizationText { get { return m_ActionLocalizationText; } }
        public bool HasShortcut { get { return m_HasShortcut; } }
        public bool UseKeyCodeNameForShortcut { get { return m_UseKeyCodeNameForShortcut; } }
        public HotKeyCode ShortcutHotKeyCode { get { return m_ShortcutHotKeyCode; } }
        public string ShortcutLocalizationKey { get { return m_ShortcutLocalizationKey; } }
        public bool HasSubMenu { get { return m_HasSubMenu; } }
    }
}
