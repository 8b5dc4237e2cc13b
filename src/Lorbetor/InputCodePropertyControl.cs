/*
 * Shows and edits an integer input code bound to one or more properties. It renders the code as a
 * name from TransmitterResources and lets the user pick a new key through a HotKeyPicker. For hand
 * categories on PC the value names a hand input whose real key lives in a HotKeyManager property,
 * so a pick rebinds that hot key after conflict and remap confirmations. Otherwise the picked
 * KeyCode is validated against the keyboard transmitter's actions and written straight into the
 * property as an int. Category, platform and the bound properties decide which path applies, and
 * any change to them re-resolves the hot key and redraws the text.
 */
using TMPro;
using UnityEngine;
using BeauPools;
using System.Collections.Generic;
using System;
using I2.Loc;
using BeauUtil;
using System.Linq;
using UnityEngine.Events;

namespace Lorbetor
{
    public class InputCodePropertyControl : PropertyControl<int>
    {
        public delegate bool ValidateInputCodeDelegate(int inInput);

        #region Inspector

        [SerializeField] private TextMeshProUGUI m_KeyText = null;
        [SerializeField] private HotKeyPicker m_KeyPicker = null;
        [SerializeField] private TransmitterResources m_TransmitterResources = null;
        [SerializeField] private LocalizedString m_SingleConflictMessage = "settings/key_conflict_single";
        [SerializeField] private LocalizedString m_MultipleConflictsMessage = "settings/key_conflict_multiple";
        #endregion // Inspector

        private PlatformMode m_PlatformMode = PlatformMode.PC;
        private TransmitterCategory m_Category = TransmitterCategory.Right;
        /// <summary>
        /// Non-null only when the category is a hand category, the platform is PC, properties are
        /// bound and HotKeyManager returned a property. While it is set, picking and validation
        /// follow the hot-key rebinding path instead of writing the int property.
        /// </summary>
        private HotKeyProperty m_HandHotKeyProperty;
        /// <summary>
        /// Position of the hand hot key inside m_HotKeyDatabaseCategory.hotKeys. It stays -1 until
        /// SetHotKeyDatabaseCategory finds a match, and both values are handed to the conflict
        /// search and the conflict message.
        /// </summary>
        private int m_HotKeyDatabaseCategoryIndex = -1;
        private KeyBindingsUI.Category m_HotKeyDatabaseCategory;
        private bool m_IsEditable = true;

        public PlatformMode platformMode {
            get { return m_PlatformMode; }
            set {
                // Both the hand lookup and the displayed name depend on the platform, so a real
                // change re-resolves the hot key and redraws the text; assigning the current value
                // does nothing.
                if (m_PlatformMode != value) {
                    m_PlatformMode = value;
                    UpdateHandProperty();
                    if (properties != null) {
                        OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
                    }
                }
            }
        }

        public TransmitterCategory category {
            get { return m_Category; }
            set {
                // Same refresh as platformMode, since the hand lookup and the name also depend on
                // the category.
                if (m_Category != value) {
                    m_Category = value;
                    UpdateHandProperty();
                    if (properties != null) {
                        OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
                    }
                }
            }
        }

        public bool isEditable {
            get { return m_IsEditable; }
            set { 
                if (m_IsEditable != value) {
                    m_IsEditable = value;

                    // A non-editable control hides the picker entirely rather than only disabling
                    // it.
                    if (m_KeyPicker) {
                        m_KeyPicker.isInteractable = value;
                        m_KeyPicker.gameObject.SetActive(m_IsEditable);
                    }
                }
            }
        }

        #region Overrides

        protected override void Awake() {
            base.Awake();

            if (m_KeyPicker) {
                m_KeyPicker.isInteractable = m_IsEditable;
                m_KeyPicker.gameObject.SetActive(m_IsEditable);
                // Start, pick and cancel open and close a pick session. Each closing path re-shows
                // the key text and calls EndEdit to match the BeginEdit in OnStartKeyPick.
                m_KeyPicker.onStarted.AddListener(OnStartKeyPick);
                m_KeyPicker.onPicked.AddListener(OnKeyPicked);
                m_KeyPicker.onCancelled.AddListener(OnCancelKeyPick);
                m_KeyPicker.validate = ValidateKey;
            }

            UpdateHandProperty();
        }

        #endregion

        /// <summary>
        /// Newly bound properties can name a different hand input, so the hot key is re-resolved
        /// before the text is redrawn.
        /// </summary>
        protected override void OnPropertiesChanged() {
            UpdateHandProperty();
            if (properties != null) {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
            }
        }

        protected override void OnPropertiesValueChanged(int inValue, bool inIsMixed) {
            if (m_KeyText != null) {
                if (inIsMixed) {
                    m_KeyText.text = MixedValueText;
                    return;
                }
                // The name depends on value, category and platform together, which is why the
                // category and platform setters redraw on change.
                m_KeyText.text = m_TransmitterResources.GetInputCodeName(inValue, m_Category, m_PlatformMode);
            }
        }

        private void UpdateHandProperty() {
            // Unsubscribe the previous hot key first so a stale property no longer redraws this
            // control after the value, category or platform changes.
            if (m_HandHotKeyProperty != null) {
                m_HandHotKeyProperty.OnValueChanged -= OnHandHotKeyChanged;
            }

            if (TransmitterUtil.IsHandCategory(m_Category) && m_PlatformMode == PlatformMode.PC && properties != null) {
                HotKeyManager hk = Singleton<HotKeyManager>.I;
                // The stored integer is reinterpreted as a HandInputCode and mapped, together with
                // the category, to the hot key that holds the actual key binding.
                HotKeyCode handHotKeyCode = hk.GetHandTransmitterCode(m_Category, (HandInputCode)properties.Value);
                m_HandHotKeyProperty = hk.GetProperty(handHotKeyCode);

                if (m_HandHotKeyProperty != null) {
                    // Subscribing makes the text follow the hot key whenever it is rebound, not
                    // only when it is rebound through this control.
                    m_HandHotKeyProperty.OnValueChanged += OnHandHotKeyChanged;
                }
                SetHotKeyDatabaseCategory(hk);
            }
            else {
                m_HandHotKeyProperty = null;
            }
        }

        /// <summary>
        /// Finds which group of the default hot-key database holds the hand hot key. It records
        /// that group's leaf list and the hot key's position in it for FindConflictingHotKeyInfo
        /// and GetConflictMessage.
        /// </summary>
        private void SetHotKeyDatabaseCategory(HotKeyManager hk) {
            HotKeysDatabase db = GameSettings.defaultHotKeys;
            using (PooledList <DatabaseCategoryNode> nodes = PooledList<DatabaseCategoryNode>.Create()) {
                List<HotKeyMetadata> hotKeys = new List<HotKeyMetadata>();

                db.GetChildBranches(nodes, false);

                for (int i = 0; i < nodes.Count; i++) {
                    // One list is reused for every branch and cleared each time, so hotKeys only
                    // ever holds the current branch's leaves.
                    hotKeys.Clear();

                    db.FindLeafData(hotKeys, false, nodes[i]);
                    for (int j = 0; j < hotKeys.Count; j++) {
                        // Matching is by property identity: the entry wanted is the one whose
                        // HotKeyManager property is the same instance as the hand property.
                        if (m_HandHotKeyProperty == hk.GetProperty(hotKeys[j].hotKey.code)) {
                            KeyBindingsUI.Category category = new KeyBindingsUI.Category
                            {
                                row = 0,
                                data = nodes[i].data,
                                hotKeys = hotKeys
                            };
                            m_HotKeyDatabaseCategory = category;
                            m_HotKeyDatabaseCategoryIndex = j;
                            // Returning at once keeps the stored list intact, because continuing
                            // the loop would clear the very list the category now references. With
                            // no match, both fields keep their earlier values.
                            return;
                        }
                    }
                }
            }
        }

        private void OnHandHotKeyChanged(HotKey inHotKey) {
            if (properties != null) {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
            }
        }

        private void OnStartKeyPick() {
            // The key text stays hidden for the whole pick session, and every path that ends the
            // session must show it again.
            m_KeyText.gameObject.SetActive(false);
            BeginEdit();
        }

        private void OnKeyPicked(KeyCode inKeyCode, ModifierMask inModifiers) {
            // Stays true unless a confirm panel is opened; in that case the panel callbacks close
            // the session instead.
            bool closeImmediately = true;
            if (m_HandHotKeyProperty != null) {
                if (inKeyCode != KeyCode.None) {
                    HotKey hotKey = m_HandHotKeyProperty.Value;
                    // Re-picking the current key when it has no modifiers changes nothing, so the
                    // session simply closes. Any other key, or a bound hot key that carries
                    // modifiers, goes through confirmation.
                    if (hotKey.key != inKeyCode || hotKey.modifiers != ModifierMask.None) {
                        closeImmediately = false;
                        string message = m_Category == TransmitterCategory.Left ? m_TransmitterResources.remapLeftHandInputString : m_TransmitterResources.remapRightHandInputString;
                        
                        ConfirmPanel confirmPanel = ConfirmPanelGetter.current;
                        // Second step is the remap confirmation. On yes the key is stored with
                        // modifiers cleared, so modifiers held during the pick are not kept. On
                        // either answer the session closes.
                        void SetHandHotKeyValue() {
                            confirmPanel?.Open((confirm) => {
                                if (confirm) {
                                    hotKey.key = inKeyCode;
                                    hotKey.modifiers = ModifierMask.None;
                                    m_HandHotKeyProperty.Value = hotKey;
                                }
                                m_KeyText.gameObject.SetActive(true);
                                EndEdit();
                            }, message);
                        }

                        // First step checks the picked key and modifiers against the recorded
                        // database category and index. A conflict adds a confirm panel before the
                        // remap one, and declining it closes the session without change.
                        KeyConflictInfo conflictInfo = Singleton<HotKeyManager>.I.FindConflictingHotKeyInfo(inKeyCode, inModifiers, m_HotKeyDatabaseCategory, m_HotKeyDatabaseCategoryIndex);
                        if (conflictInfo.numberOfConflicts != 0) {
                            confirmPanel?.Open((confirm) => {
                                if (confirm) {
                                    SetHandHotKeyValue();
                                }
                                else {
                                    m_KeyText.gameObject.SetActive(true);
                                    EndEdit();
                                }
                            }, GetConflictMessage(conflictInfo));
                        }
                        else {
                            SetHandHotKeyValue();
                        }
                    }
                }
            }
            else {
                if (properties != null && inKeyCode != KeyCode.None) {
                    // The KeyCode is stored directly as its integer value, and a None pick leaves
                    // the property unchanged; ValidateKey has already filtered the key.
                    properties.Value = (int) inKeyCode;
                }
            }

            if (closeImmediately) {
                m_KeyText.gameObject.SetActive(true);
                EndEdit();
            }
        }

        /// <summary>
        /// Builds the conflict text from the conflict at singleConflictIndex, using its current alt
        /// or primary key name as chosen by isAlt. One conflict fills the single message with the
        /// key name and display name. Three fill only the key name of the multiple message, and
        /// zero conflicts give an empty string.
        /// </summary>
        private string GetConflictMessage(KeyConflictInfo conflictInfo) {
            HotKey hk = Singleton<HotKeyManager>.I.GetProperty(m_HotKeyDatabaseCategory.hotKeys[conflictInfo.singleConflictIndex].hotKey.code).Value;
            string keyName = conflictInfo.isAlt ? Singleton<HotKeyManager>.I.GetAltKeyName(hk.code) : Singleton<HotKeyManager>.I.GetKeyName(hk.code);
            if (conflictInfo.numberOfConflicts == 1) {
                return string.Format(m_SingleConflictMessage, keyName, m_HotKeyDatabaseCategory.hotKeys[conflictInfo.singleConflictIndex].displayName);
            }
            else if (conflictInfo.numberOfConflicts > 1) {
                return string.Format(m_MultipleConflictsMessage, keyName);
            }
            return "";
        }

        private void OnCancelKeyPick() {
            m_KeyText.gameObject.SetActive(true);
            EndEdit();
        }

        /// <summary>
        /// Hand hot keys accept any key here, because OnKeyPicked handles conflicts through confirm
        /// panels. Otherwise the result starts as Cancel, so picking None or the key already stored
        /// closes the picker without change.
        /// </summary>
        private HotKeyPicker.ValidationResult ValidateKey(KeyCode inCode, ModifierMask inModifiers) {
            if (m_HandHotKeyProperty != null) {
                return HotKeyPicker.ValidationResult.Valid;
            }
            HotKeyPicker.ValidationResult validationResult = HotKeyPicker.ValidationResult.Cancel;

            if (inCode != KeyCode.None && properties.Value != (int) inCode) {
                TransmitterManager manager = Singleton<RobotManager>.I.transmitterManager;

                Transmitter transmitter = manager.GetTransmitter(TransmitterID.Keyboard);
                // A key already used by any keyboard transmitter action returns Retry and logs an
                // error, keeping the picker open. An unused key is Valid only if it is listed in
                // allowedKeyCodes, and Cancel otherwise.
                if (transmitter.actions.FindIndex((a) => a.inputCode.Value == (int) inCode) == -1) {
                    validationResult = manager.resources.allowedKeyCodes.Contains(inCode)
                        ? HotKeyPicker.ValidationResult.Valid
                        : HotKeyPicker.ValidationResult.Cancel;
                }
                else {
                    validationResult = HotKeyPicker.ValidationResult.Retry;
                    PlayerLog.Error(transmitter.manager.resources.keyInUseString);
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Starts a pick session from code instead of from a click on the picker.
        /// </summary>
        public void ActivateControl() {
            m_KeyPicker.ActivatePicker();
        }
    }
}
