/*
 * Binds the sound and music sliders to the shared game-settings volume properties while the panel
 * is enabled, and offers an audio reset that asks for confirmation first. OnEnable and OnDisable
 * pair the slider binding with adding and removing the reset listener.
 */
using BeauRoutine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class AudioSettingsUI : MonoBehaviour
    {
        [SerializeField] private PropertySlider m_SoundSlider;
        [SerializeField] private PropertySlider m_MusicSlider;
        [SerializeField] private Button m_ResetButton;
        [SerializeField] private TMP_Text m_ResetButtonText;
        [SerializeField] private LocalizedString m_ResetTitle;
        [SerializeField] private LocalizedString m_ResetMessage;

        private void OnEnable()
        {
            var props = GameSettings.properties;

            m_SoundSlider.SetProperty(props.soundVolume);
            m_MusicSlider.SetProperty(props.musicVolume);

            m_ResetButton.onClick.AddListener(OnResetClick);
            m_ResetButtonText.text = m_ResetTitle;
        }

        private void OnDisable()
        {
            // Sliders are unbound only while GameSettings reports itself available. The click
            // listener is removed either way, so it never outlives the enabled period.
            if (GameSettings.available)
            {
                m_SoundSlider.SetProperty(null);
                m_MusicSlider.SetProperty(null);
            }

            m_ResetButton.onClick.RemoveListener(OnResetClick);
        }

        private void OnResetClick()
        {
            ConfirmPanel confirmPanel = ConfirmPanelGetter.current;
            if (confirmPanel != null)
            {
                // The reset runs only if the player confirms. With no current confirm panel, the
                // click does nothing.
                confirmPanel.Open((bool confirmed) => {
                    if (confirmed)
                    {
                        GameSettings.ResetAudio();
                    }
                }, m_ResetMessage, 0u);
            }
        }
    }
}
