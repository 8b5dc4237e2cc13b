/*
 * Implements a popup color palette. Preset swatches, a reset button (Color.clear), an advanced
 * picker and a vertex eyedropper all report a choice through OnColorPicked. A marker object,
 * m_CurrentSelected, sits over whichever swatch matches the current color. Open seeds the preview
 * and the advanced picker with the caller's color and places the marker; Close hides the palette
 * and raises OnClose. While the eyedropper is active, the palette pushes itself as a hotkey
 * context, binds BackQuote to cancel, and stops both popups from closing on an outside click.
 */
using System;
using AdvancedColorPicker;
using UnityEngine;
using UnityEngine.UI;
using BeauRoutine;
using BeauUtil;

namespace Lorbetor
{
    public class ColorPalettePickerUI : MonoBehaviour, IHotKeyContext
    {
        /// <summary>
        /// Filled by OnValidate from this GameObject. When it is null, Open and Close toggle the
        /// GameObject instead.
        /// </summary>
        [SerializeField] [ReadOnly] private PopUp m_Popup = null;

        [SerializeField] private Image m_CurrentColorImage = null;
        [SerializeField] private Transform m_ColorsParent = null;
        [SerializeField] private Button m_ResetColorButton = null;
        [SerializeField] private Transform m_ResetButtonCircle = null;
        [SerializeField] private GameObject m_CurrentSelected = null;
        [SerializeField] private PopUp m_AdvancedPopup = null;
        [SerializeField] private Button m_EyeDropperButton = null;
        [SerializeField] private ColorPicker m_AdvColorPicker = null;
        [SerializeField] private ColorEyedropper m_AdvColorEyedropper = null;
        [SerializeField] private VertexColorEyedropper m_VertexColorEyedropper = null;

        /// <summary>
        /// Gathered in the editor by OnValidate from m_ColorsParent's children. Awake wires only
        /// these buttons.
        /// </summary>
        [SerializeField] [ReadOnly] private PaletteColorButton[] m_ColorButtons = null;
        public System.Action<Color> OnColorPicked;
        public System.Action OnClose;

        public PopUp Popup
        {
            get { return m_Popup; }
        }

        private void OnValidate()
        {
            m_Popup = GetComponent<PopUp>();

            if (m_ColorsParent != null)
            {
                m_ColorButtons = m_ColorsParent.GetComponentsInChildren<PaletteColorButton>();
            }
        }

        private void Awake()
        {
            foreach (var colorButton in m_ColorButtons)
            {
                // Each iteration's foreach variable is captured on its own, so every listener
                // passes its own button.
                colorButton.Button.onClick.AddListener(() => { OnColorButtonClicked(colorButton); });
            }

            m_ResetColorButton.onClick.AddListener(OnResetButtonClicked);
            m_AdvColorPicker.OnColorChanged.AddListener(OnAdvancedColorChange);

            m_VertexColorEyedropper.OnActivated += OnEyedropperActivated;
            m_VertexColorEyedropper.OnDeactivated += OnEyeDropperDeactivated;

            m_EyeDropperButton.onClick.AddListener(() => {
                // The eyedropper samples through the active player's first hand.
                m_VertexColorEyedropper.Activate(PlayerManager.activePlayer.hands[0]);
            });

            // When the advanced popup closes, the marker moves to the swatch matching the advanced
            // color, or is hidden if none matches.
            m_AdvancedPopup.OnClose += () =>
            {
                FindSelectedColor(m_AdvColorPicker.CurrentColor);
            };
        }

        private void OnEyedropperActivated()
        {
            HotKeyManager inputManager = BeauUtil.Singleton<HotKeyManager>.I;
            // The context, and a listener owned by this object, are removed with the same
            // arguments in OnEyeDropperDeactivated.
            inputManager.PushContext(this);
            inputManager.AddListener(HotKeyCode.BackQuote, HotKeyEvent.Down, DeactiveEyeDropper, this);
            // Keeps an outside click from closing either popup while a color is being sampled.
            m_AdvancedPopup.SetForceOffPopupCloseClick(true);
            m_Popup.SetForceOffPopupCloseClick(true);
        }

        private void DeactiveEyeDropper()
        {
            m_VertexColorEyedropper.Deactivate();
        }

        private void OnEyeDropperDeactivated()
        {
            HotKeyManager inputManager = BeauUtil.Singleton<HotKeyManager>.I;
            inputManager.RemoveContext(this);
            inputManager.RemoveListener(HotKeyCode.BackQuote, HotKeyEvent.Down, DeactiveEyeDropper, this);
            // Turning close-on-click back on is queued through Routine.StartCall rather than done
            // inline.
            Routine.StartCall(() => {
                m_Popup.SetForceOffPopupCloseClick(false);
                m_AdvancedPopup.SetForceOffPopupCloseClick(false);
            });
        }

        private void OnAdvancedColorChange(Color inColor)
        {
            // Subscribers receive the picker's CurrentColor, while the preview takes inColor.
            OnColorPicked?.Invoke(m_AdvColorPicker.CurrentColor);
            m_CurrentColorImage.color = inColor;

            // An advanced edit made with the advanced popup open hides the marker, because the
            // color may no longer be a swatch. The marker is re-placed when that popup closes.
            if(m_CurrentSelected.activeInHierarchy && m_AdvancedPopup.gameObject.activeInHierarchy)
            {
                m_CurrentSelected.SetActive(false);
            }
        }

        private void OnResetButtonClicked()
        {
            m_CurrentSelected.SetActive(true);
            m_CurrentSelected.transform.position = m_ResetButtonCircle.position;
            // Clear stands for "reset", and FindSelectedColor maps it back to the reset button.
            m_CurrentColorImage.color = Color.clear;
            OnColorPicked?.Invoke(Color.clear);
        }

        private void OnColorButtonClicked(PaletteColorButton colorButton)
        {
            m_CurrentSelected.SetActive(true);
            m_CurrentSelected.transform.position = colorButton.transform.position;
            // The swatch's color comes from its Image and is also pushed into the advanced picker
            // so the two stay in step.
            Color col = colorButton.GetComponent<Image>().color;
            m_CurrentColorImage.color = col;
            m_AdvColorPicker.CurrentColor = col;
            OnColorPicked?.Invoke(col);
        }

        private void FindSelectedColor(Color inColor)
        {
            bool isFound = false;

            // Only the RGB hex string is compared, so inColor's alpha plays no part in matching a
            // swatch.
            string colorHTML = ColorUtility.ToHtmlStringRGB(inColor);

            // Checked before the swatch loop because clear has RGB 000000, the same string a black
            // color gives.
            if (inColor == Color.clear)
            {
                m_CurrentSelected.SetActive(true);
                m_CurrentSelected.transform.position = m_ResetButtonCircle.position;
                isFound = true;
            }
            else
            {
                // The first swatch whose ColorHTML matches wins.
                for (int i = 0; i < m_ColorButtons.Length; i++)
                {
                    if (colorHTML.Equals(m_ColorButtons[i].ColorHTML))
                    {
                        m_CurrentSelected.SetActive(true);
                        m_CurrentSelected.transform.position = m_ColorButtons[i].transform.position;
                        isFound = true;
                        break;
                    }
                }
            }

            if (!isFound)
            {
                m_CurrentSelected.SetActive(false);
            }
        }

        /// <summary>
        /// The popup is shown first, then the preview, picker and marker are set from the caller's
        /// color.
        /// </summary>
        public void Open(Color inOldColor)
        {
            if (m_Popup != null)
            {
                m_Popup.Open();
            }
            else
            {
                gameObject.SetActive(true);
            }

            m_CurrentColorImage.color = inOldColor;
            m_AdvColorPicker.CurrentColor = inOldColor;
            FindSelectedColor(inOldColor);
        }

        public void Close()
        {
            if (m_Popup != null)
            {
                m_Popup.Close();
            }
            else
            {
                gameObject.SetActive(false);
            }

            // Raised whether the popup or the GameObject fallback did the closing.
            OnClose?.Invoke();
        }
    }
}
