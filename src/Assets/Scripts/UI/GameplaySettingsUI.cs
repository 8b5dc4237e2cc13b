/*
 * Runs a settings panel that picks the language and, after confirmation, resets gameplay or HUD
 * settings. Awake fills the dropdown once, with index i always standing for the i-th language
 * code. Each time the panel is enabled, the dropdown is re-synced from the stored setting. Picking
 * a language only stores its code. ValidateRestartNeeded then compares the running language with
 * the stored one and shows a restart notice in both languages when they differ.
 */
using System.Collections;
using System.Collections.Generic;
using BeauPools;
using BeauUtil;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class GameplaySettingsUI : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown m_LanguageDropdown = null;
        [SerializeField] private TMP_Text m_RestartNeededText = null;

        [SerializeField] private Button m_ResetHUDButton = null;
        [SerializeField] private LocalizedString m_ResetHUDMessage = null;

        [SerializeField] private Button m_ResetButton = null;
        [SerializeField] private TMP_Text m_ResetButtonText = null;
        [SerializeField] private LocalizedString m_ResetTitle = null;
        [SerializeField] private LocalizedString m_ResetMessage = null;

        /// <summary>
        /// Parallel lists from the localization manager: entry i of each describes the same
        /// language, and the dropdown options are built in that same order.
        /// </summary>
        private IList<string> m_Languages;
        private IList<string> m_LanguageCodes;

        private void Awake() {
            InitLanguageDropdown();

            m_ResetHUDButton.onClick.AddListener(OnResetHUDClick);
        }

        private void OnEnable() {
            // The reset listener is added here and removed in OnDisable, while the HUD reset
            // listener is added once in Awake.
            m_ResetButton.onClick.AddListener(OnResetClick);
            m_ResetButtonText.text = m_ResetTitle;
            BindLanguageDropdown();
        }

        private void OnDisable() {
            m_ResetButton.onClick.RemoveListener(OnResetClick);
            
            if (GameSettings.available) {
                GameSettings.properties.languageCode.OnValueChanged -= OnLanguageChanged;
            }
        }

        private void InitLanguageDropdown() {
            m_Languages = LocalizationManager.GetAllLanguages();
            m_LanguageCodes = LocalizationManager.GetAllLanguagesCode();

            using(PooledList<TMP_Dropdown.OptionData> options = PooledList<TMP_Dropdown.OptionData>.Create()) {
                for(int i = 0; i < m_LanguageCodes.Count; i++) {
                    // Each option name is translated into its own language, so every language is
                    // listed in its own words whatever the current language is.
                    string language = LocalizationManager.GetTranslation("settings/" + m_LanguageCodes[i], overrideLanguage: m_Languages[i]);
                    options.Add(new TMP_Dropdown.OptionData(language));
                }

                m_LanguageDropdown.AddOptions(options);
            }

            m_LanguageDropdown.onValueChanged.AddListener(OnLanguageDropdownChanged);
        }

        private void BindLanguageDropdown() {
            StringProperty property = GameSettings.properties.languageCode;

            // SetValueWithoutNotify keeps this sync from firing OnLanguageDropdownChanged and
            // writing the value straight back.
            m_LanguageDropdown.SetValueWithoutNotify(m_LanguageCodes.IndexOf(property.Value));
            property.OnValueChanged += OnLanguageChanged;

            ValidateRestartNeeded();
        }

        private void ValidateRestartNeeded() {
            string currentCode = LocalizationManager.CurrentLanguageCode;
            string settingsCode = GameSettings.properties.languageCode.Value;

            bool needsRestart = false;

            // An empty setting means the device language is used. It is resolved to a supported
            // language, falling back to the first listed one, and then compared by code with the
            // running language.
            if(string.IsNullOrEmpty(settingsCode)) {
                string supported = LocalizationManager.GetSupportedLanguage(LocalizationManager.GetCurrentDeviceLanguage(false), false);
                if (string.IsNullOrEmpty(supported)) {
                    supported = m_Languages[0];
                }
                string supportedCode = LocalizationManager.GetLanguageCode(supported);
                needsRestart = currentCode != supportedCode;
            } else {
                needsRestart = currentCode != settingsCode;
            }

            string localized = LocalizationManager.GetTranslation("settings/requires_restart", overrideLanguage: LocalizationManager.GetLanguageFromCode(currentCode, true));
            string settings = LocalizationManager.GetTranslation("settings/requires_restart", overrideLanguage: LocalizationManager.GetLanguageFromCode(settingsCode, true));
            m_RestartNeededText.gameObject.SetActive(needsRestart);
            // The notice is written in both the running and the chosen language. If the two
            // translations match it appears once, otherwise as "running / chosen".
            m_RestartNeededText.text = localized == settings ? localized : localized + " / " + settings;
        }

        private void OnResetClick() {
            ConfirmPanel confirmPanel = ConfirmPanelGetter.current;
            if(confirmPanel != null) {
                confirmPanel.Open((bool confirmed) => {
                    if(confirmed) {
                        GameSettings.ResetGameplay();
                        ValidateRestartNeeded();
                    }
                }, m_ResetMessage);
            }
        }

        private void OnResetHUDClick() {
            ConfirmPanel confirmPanel = ConfirmPanelGetter.current;
            if (confirmPanel != null) {
                confirmPanel.Open((bool confirmed) => {
                    if (confirmed) {
                        GameSettings.ResetHUD();
                    }
                }, m_ResetHUDMessage);
            }
        }

        private void OnLanguageChanged(string inCode) {
            // The code passed in is ignored, and the property is read again instead.
            string code = GameSettings.properties.languageCode.Value;
            m_LanguageDropdown.SetValueWithoutNotify(m_LanguageCodes.IndexOf(code));
            ValidateRestartNeeded();
        }

        private void OnLanguageDropdownChanged(int inIndex) {
            GameSettings.properties.languageCode.Value = m_LanguageCodes[inIndex];
            ValidateRestartNeeded();
            
        }
    }
}
