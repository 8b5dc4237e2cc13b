/*
 * A toggle that opens a shared ColorPalettePickerUI and shows the chosen color in a preview image.
 * Turning it on opens the palette seeded with the preview color and subscribes UpdateDisplay and
 * the caller's callback to OnColorPicked. Turning it off closes the palette and unsubscribes the
 * same pair. Init can be called again to swap the callbacks and index, but the palette and the
 * toggle listener are bound only the first time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ColorPickerButton : MonoBehaviour
    {
        [SerializeField] [ReadOnly] private Toggle m_Toggle = null;
        [SerializeField] private Image m_ColorPreviewImage = null;

        private System.Action<Color> OnColorPicked;
        private System.Action<int> OnToggleOn;
        private ColorPalettePickerUI m_PaletteUI;
        /// <summary>
        /// Handed back to OnToggleOn; stays -1 when the caller passes none.
        /// </summary>
        private int m_ColorIdx = -1;
        private bool m_IsInitialized = false;

        public Toggle Toggle
        {
            get { return m_Toggle; }
        }

        private void OnValidate()
        {
            m_Toggle = GetComponent<Toggle>();
        }

        public void Init(ColorPalettePickerUI paletteUI, System.Action<Color> inOnColorPicked, int colorIdx = -1, System.Action<int> inOnToggleOn = null)
        {
            OnColorPicked = inOnColorPicked;
            m_ColorIdx = colorIdx;
            OnToggleOn = inOnToggleOn;

            // Prevents OnToggle being added twice. Later Init calls also leave m_PaletteUI
            // unchanged.
            if (!m_IsInitialized)
            {
                m_PaletteUI = paletteUI;
                m_Toggle.onValueChanged.AddListener(OnToggle);
                m_IsInitialized = true;
            }
        }

        private void OnToggle(bool isOn)
        {
            if (isOn)
            {
                // Tells the popup which toggle controls it before opening.
                m_PaletteUI.Popup.SetControlToggle(m_Toggle);
                m_PaletteUI.Open(m_ColorPreviewImage.color);
                m_PaletteUI.OnColorPicked += UpdateDisplay;
                m_PaletteUI.OnColorPicked += OnColorPicked;
                OnToggleOn?.Invoke(m_ColorIdx);
            }
            else
            {
                m_PaletteUI.Close();
                // Removes the handlers added when toggled on, so picked colors reach this button
                // only while it is on.
                m_PaletteUI.OnColorPicked -= UpdateDisplay;
                m_PaletteUI.OnColorPicked -= OnColorPicked;
            }
        }

        public void UpdateDisplay(Color inColor)
        {
            m_ColorPreviewImage.color = inColor;
        }
    }
}
