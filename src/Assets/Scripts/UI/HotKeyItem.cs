/*
 * Runs one row of a key-binding list: a name label plus primary and alternate key pickers, all
 * bound to a single HotKeyProperty. Init subscribes to the property so both labels follow its
 * value, and Clear or OnDestroy drops that subscription. When a picker reports a key, the
 * HotKeyManager is asked for conflicts within this row's category. If there are conflicts a
 * confirm panel decides; otherwise the key is stored at once. The primary and alternate paths
 * mirror each other and differ only in which HotKey fields and label they touch.
 */
using BeauUtil;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    public class HotKeyItem : MonoBehaviour
    {
        [SerializeField] private HotKeyPicker m_Picker = null;
        [SerializeField] private TextMeshProUGUI m_PickerLabel = null;
        [SerializeField] private HotKeyPicker m_AltPicker = null;
        [SerializeField] private TextMeshProUGUI m_AltPickerLabel = null;
        [SerializeField] private TextMeshProUGUI m_NameLabel = null;
        [SerializeField] private LocalizedString m_SingleConflictMessage = "settings/key_conflict_single";
        [SerializeField] private LocalizedString m_MultipleConflictsMessage = "settings/key_conflict_multiple";
        
        /// <summary>
        /// m_Category and m_CategoryIndex identify this row to the conflict search. The conflict
        /// message also looks up conflicting bindings in m_Category's hot key list.
        /// </summary>
        private KeyCodeNames m_Names;
        private HotKeyProperty m_Property;
        private KeyBindingsUI.Category m_Category;
        private int m_CategoryIndex;

        private void Awake() {
            m_Picker.onStarted.AddListener(OnPickStarted);
            m_Picker.onPicked.AddListener(OnPicked);
            m_Picker.onCancelled.AddListener(OnCancelled);
            m_AltPicker.onStarted.AddListener(OnAltPickStarted);
            m_AltPicker.onPicked.AddListener(OnAltPicked);
            m_AltPicker.onCancelled.AddListener(OnAltCancelled);
        }

        private void OnDestroy() {
            Clear();
        }

        public void Init(HotKeyProperty inProperty, HotKeyMetadata inMetadata,  KeyCodeNames inNames, KeyBindingsUI.Category inCategory, int inCategoryIndex) {
            // Nothing is rebound when the same property is passed again, so the names, category
            // and index from that call are ignored as well.
            if (m_Property != inProperty) {
                if (m_Property != null) {
                    m_Property.OnValueChanged -= OnPropertyChanged;
                }

                m_Property = inProperty;
                m_Names = inNames;
                m_Category = inCategory;
                m_CategoryIndex = inCategoryIndex;

                if (m_Property != null) {
                    m_Property.OnValueChanged += OnPropertyChanged;
                    // Called directly so the labels show the current binding before any change
                    // arrives.
                    OnPropertyChanged(m_Property.Value);

                    m_Picker.isInteractable = true;
                    m_AltPicker.isInteractable = true;
                    m_NameLabel.text = inMetadata != null ? inMetadata.displayName : "[No Metadata]";
                } else {
                    m_NameLabel.text = "[No Property]";
                    m_Picker.isInteractable = false;
                    m_PickerLabel.text = null;
                    m_AltPicker.isInteractable = false;
                    m_AltPickerLabel.text = null;
                }
            }
        }

        public void Clear() {
            // Unsubscribing stops a destroyed or reused row from receiving further updates from
            // the property.
            if (m_Property != null) {
                m_Property.OnValueChanged -= OnPropertyChanged;
                m_Property = null;
            }
            m_Names = null;
        }

        private void OnPropertyChanged(HotKey inHotKey) {
            // Labels are refreshed only while names are set, so after Clear, property changes no
            // longer touch them.
            if (m_Names != null) {
                m_PickerLabel.text = m_Names.GetName(inHotKey);
                m_AltPickerLabel.text = m_Names.GetAltName(inHotKey);
            }
        }

        private void OnPickStarted() {
            // The label stays hidden while a key is being picked; the set and cancel paths show it
            // again.
            m_PickerLabel.gameObject.SetActive(false);
        }

        private void OnPicked(KeyCode inKey, ModifierMask inModifers) {
            KeyConflictInfo conflictInfo = Singleton<HotKeyManager>.I.FindConflictingHotKeyInfo(inKey, inModifers, m_Category, m_CategoryIndex);

            if (conflictInfo.numberOfConflicts > 0)
            {
                ConfirmPanel confirmPanel = ConfirmPanelGetter.current;

                

                // With no confirm panel the pick is dropped: nothing is stored and the binding
                // stays as it was.
                if (confirmPanel == null)
                {
                    Debug.Log("[KeyBindingUI] Current confirm panel is null.");
                    return;
                }

                string conflictMessage = GetConflictMessage(conflictInfo);

                confirmPanel.Open(
                    (bool confirmed) =>
                    {
                        if (confirmed)
                        {
                            SetPickedKeyCode(inKey, inModifers);
                        }
                        else
                        {
                            // Declining the conflict is handled the same way as a cancelled pick.
                            OnCancelled();
                        }
                    },
                    conflictMessage
                );
            } else
            {
                SetPickedKeyCode(inKey, inModifers);
            }
        }

        private void SetPickedKeyCode(KeyCode inKey, ModifierMask inModifers)
        {
            m_PickerLabel.gameObject.SetActive(true);
            // The new key is stored only when HotKey.GetModifierFlag returns ModifierMask.None for
            // it; otherwise the label reappears and the old binding stays. The value is copied,
            // edited and assigned back through Value, which is what updates the property.
            if (m_Property != null && HotKey.GetModifierFlag(inKey, inModifers) == ModifierMask.None) {
                HotKey key = m_Property.Value;
                key.key = inKey;
                key.modifiers = inModifers;
                m_Property.Value = key;
            }
        }

        private void OnCancelled() {
            m_PickerLabel.gameObject.SetActive(true);
        }

        private void OnAltPickStarted() {
            m_AltPickerLabel.gameObject.SetActive(false);
        }

        private void OnAltPicked(KeyCode inKey, ModifierMask inModifers) {
            KeyConflictInfo conflictInfo = Singleton<HotKeyManager>.I.FindConflictingHotKeyInfo(inKey, inModifers, m_Category, m_CategoryIndex);

            if (conflictInfo.numberOfConflicts > 0)
            {
                ConfirmPanel confirmPanel = ConfirmPanelGetter.current;

                

                if (confirmPanel == null)
                {
                    Debug.Log("[KeyBindingUI] Current confirm panel is null.");
                    return;
                }

                string conflictMessage = GetConflictMessage(conflictInfo);

                confirmPanel.Open(
                    (bool confirmed) =>
                    {
                        if (confirmed)
                        {
                            SetPickedAltKeyCode(inKey, inModifers);
                        }
                        else
                        {
                            OnAltCancelled();
                        }
                    },
                    conflictMessage
                );
            } else
            {
                SetPickedAltKeyCode(inKey, inModifers);
            }
        }

        private void SetPickedAltKeyCode(KeyCode inKey, ModifierMask inModifers)
        {
            m_AltPickerLabel.gameObject.SetActive(true);
            if (m_Property != null && HotKey.GetModifierFlag(inKey, inModifers) == ModifierMask.None)
            {
                HotKey key = m_Property.Value;
                key.altKey = inKey;
                key.altModifiers = inModifers;
                m_Property.Value = key;
            }
        }

        private void OnAltCancelled() {
            m_AltPickerLabel.gameObject.SetActive(true);
        }

        private string GetConflictMessage(KeyConflictInfo conflictInfo)
        {
            string conflictHotKeyBindingName;

            // The conflicting binding's name comes from this category's list at
            // singleConflictIndex. Its alternate name is used when the conflict is with an
            // alternate key.
            conflictHotKeyBindingName =
                ((conflictInfo.isAlt)
                ? m_Names.GetAltName(Singleton<HotKeyManager>.I.GetProperty(m_Category.hotKeys[conflictInfo.singleConflictIndex].hotKey.code).Value)
                : m_Names.GetName(Singleton<HotKeyManager>.I.GetProperty(m_Category.hotKeys[conflictInfo.singleConflictIndex].hotKey.code).Value));

            if (conflictInfo.numberOfConflicts == 1) 
            {
                // One conflict fills two placeholders, the key name and the binding's display
                // name. Several conflicts fill only the key name, and zero gives an empty string.
                return string.Format(m_SingleConflictMessage, conflictHotKeyBindingName, m_Category.hotKeys[conflictInfo.singleConflictIndex].displayName);
            } else if (conflictInfo.numberOfConflicts > 1)
            {
                return string.Format(m_MultipleConflictsMessage, conflictHotKeyBindingName);
            }

            return "";
        }
    }
}
