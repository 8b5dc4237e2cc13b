/*
 * Draws one transmitter action row: a name kept in sync with the action's name, a select toggle,
 * an options toggle and two tinted backgrounds. SetAction binds or unbinds the action and shows
 * the row only when the action is already added. RefreshColors derives both background colors from
 * one base color. It must be called again after actionColor or newActionColor change, while the
 * options toggle calls it on its own.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TransmitterActionItem : MonoBehaviour
    {
        [SerializeField] private Toggle m_OptionsToggle = null;
        [SerializeField] private Toggle m_SelectToggle = null;
        [SerializeField] private Image m_Background = null;
        [SerializeField] private Image m_SelectedBackground = null;
        [SerializeField] private Image m_OptionsBackground = null;
        [SerializeField] private TextMeshProUGUI m_NameText = null;
        [SerializeField] private float m_BackgroundAlpha = 1.0f;
        [SerializeField] private float m_SelectedBackgroundAlpha = 1.0f;

        // Properties

        public Toggle optionsToggle
        {
            get { return m_OptionsToggle; }
        }

        public Toggle selectToggle
        {
            get { return m_SelectToggle; }
        }

        public Image selectedBackground
        {
            get { return m_SelectedBackground; }
        }

        public Color newActionColor { get; set; }

        public Color actionColor { get; set; }

        public TransmitterAction action { get; private set; }

        // Lifecycle events

        private void Awake()
        {
            m_OptionsToggle.onValueChanged.AddListener(OnOptionsToggleChanged);
        }

        // Methods

        public void SetAction(TransmitterAction inData, bool inAdded)
        {
            // The subscription on the previous action is dropped first so that a replaced action
            // can no longer rename this row.
            if (action != null)
            {
                action.name.OnValueChanged -= OnNameChanged;
            }

            action = inData;
            if (action != null)
            {
                m_NameText.text = action.name.Value;
                m_SelectedBackground.enabled = true;
                inData.name.OnValueChanged += OnNameChanged;
            }
            else
            {
                m_SelectedBackground.enabled = false;
            }

            // The row is hidden while the action is absent or is only being added.
            gameObject.SetActive(inAdded);
            RefreshColors();
        }

        private void OnNameChanged(String inValue)
        {
            m_NameText.text = inValue;
        }

        private Color GetBackgroundColor()
        {
            if (m_OptionsToggle.isOn)
            {
                // An open options panel overrides the action colors with the options background's
                // color.
                return m_OptionsBackground.color;
            }

            return action != null ? actionColor : newActionColor;
        }

        public void RefreshColors()
        {
            Color c = GetBackgroundColor();
            Single alpha = c.a;
            // Both backgrounds share the base RGB and scale its alpha. For example, a base alpha
            // of 0.8 with m_BackgroundAlpha 0.5 gives 0.4, and with m_SelectedBackgroundAlpha 1
            // gives 0.8.
            c.a = alpha * m_BackgroundAlpha;
            m_Background.color = c;
            c.a = alpha * m_SelectedBackgroundAlpha;
            m_SelectedBackground.color = c;
        }

        private void OnOptionsToggleChanged(Boolean inValue)
        {
            RefreshColors();
        }
    }
}
