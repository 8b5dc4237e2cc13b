/*
 * Fills one row of a context hotkey menu and turns pointer hover into a delayed callback. Either
 * SetContent overload clears the toggle's old listeners, wires the selection callback, sets the
 * label and shortcut text, and picks interactive or disabled colors. Both reset OnHover to null,
 * so a caller must assign OnHover after SetContent. Pointer enter starts a timed hover routine,
 * and pointer exit cancels it.
 */
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using UnityEngine.Events;
using I2.Loc;

namespace Lorbetor
{
    public class ContextHotkeyMenuItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Toggle m_Toggle;
        [SerializeField] private TMP_Text m_ActionText;
        [SerializeField] private TMP_Text m_HotkeyShortcutText;
        [SerializeField] private GameObject m_SubMenuArrow;
        [SerializeField, ReadOnly] private Color m_TextInterativeColor;
        [SerializeField] private Color m_TextDisabledColor;
        [SerializeField, ReadOnly] private Color m_ShortcutInterativeColor;
        [SerializeField] private Color m_ShortcutDisabledColor;
        private const float m_HoverDelay = 0.4f;
        private Routine m_HoverRoutine;
        public Action OnHover;

        public void SetContent(ContextHotKeyMenuData itemData, Action onSelected, bool toggleInteractable)
        {
            // Rows can be filled again, so earlier listeners are removed first; otherwise one
            // click would fire every callback the row ever held.
            m_Toggle.onValueChanged.RemoveAllListeners();

            if (onSelected != null)
            {
                // Fires only when the toggle turns on, not when it turns off.
                m_Toggle.onValueChanged.AddListener((bool on) => { if (on) { onSelected(); } });
            }

            m_ActionText.text = itemData.ActionLocalizationText;

            if (itemData.HasShortcut)
            {
                // Shows either the key name looked up from the hotkey manager or the stored
                // localization key string, depending on UseKeyCodeNameForShortcut.
                m_HotkeyShortcutText.text = itemData.UseKeyCodeNameForShortcut ? HotKeyManager.I.GetKeyName(itemData.ShortcutHotKeyCode) : itemData.ShortcutLocalizationKey;
            }
            else{
                m_HotkeyShortcutText.text = string.Empty;
            }

            // The submenu arrow appears only when the item has a submenu and can be interacted
            // with.
            m_SubMenuArrow.gameObject.SetActive(itemData.HasSubMenu && toggleInteractable);
            m_Toggle.interactable = toggleInteractable;

            m_ActionText.color = toggleInteractable ? m_TextInterativeColor : m_TextDisabledColor;
            m_HotkeyShortcutText.color = toggleInteractable ? m_ShortcutInterativeColor : m_ShortcutDisabledColor;

            OnHover = null;
        }

        public void SetContent(LocalizedString actionText, Action onSelected, bool toggleInteractable)
        {
            m_Toggle.onValueChanged.RemoveAllListeners();

            if (onSelected != null)
            {
                m_Toggle.onValueChanged.AddListener((bool on) => { if (on) { onSelected(); } });
            }

            m_ActionText.text = actionText;
            m_HotkeyShortcutText.text = string.Empty;

            m_SubMenuArrow.gameObject.SetActive(false);
            m_Toggle.interactable = toggleInteractable;

            m_ActionText.color = toggleInteractable ? m_TextInterativeColor : m_TextDisabledColor;
            m_HotkeyShortcutText.color = toggleInteractable ? m_ShortcutInterativeColor : m_ShortcutDisabledColor;

            OnHover = null;
        }

        #region IPointerEnterHandler
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Replace stops any pending hover routine before starting a new one, so quick re-entry
            // restarts the 0.4 second wait instead of queueing calls. OnHover is read when the
            // delay ends, not when the pointer enters.
            m_HoverRoutine.Replace(Routine.StartDelay(() => OnHover?.Invoke(), m_HoverDelay));
        }
#endregion
#region IPointerExitHandler
        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving before the delay ends cancels the hover callback.
            m_HoverRoutine.Stop();
        }
        #endregion
    }
}
