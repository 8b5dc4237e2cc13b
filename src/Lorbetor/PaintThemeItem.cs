/*
 * Shows one paint theme as a row or preview. SetContent copies the name, guid, colour swatches and
 * pattern texture from a PaintTheme. Toggle and trash events pass the item itself to its
 * callbacks, so owners map back to the theme through ThemeId. Init wires the listeners once and
 * may run before Awake.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Lorbetor.Materials;

namespace Lorbetor {
  public class PaintThemeItem : MonoBehaviour {
    #region Inspector

    /// <summary>
    /// Filled from the same object in OnValidate, so it is set in the editor and not at runtime.
    /// </summary>
    [SerializeField, ReadOnly] private Toggle m_Toggle;

    [Header("Optional Fields")]
    [SerializeField] private Image[] m_ColorImages = new Image[5];
    [SerializeField] private TextMeshProUGUI m_NameText = null;
    [SerializeField] private RawImage m_TextureImage = null;
    [SerializeField] private Button m_DeleteThemeButton = null;
    #endregion // Inspector
    
    public Action<bool, PaintThemeItem> OnToggleValueChanged;
    public Action<PaintThemeItem> OnTrashClicked;

    private string m_ThemeGuid;
    private string m_FileName;
    
    private bool m_IsInitialized;
    
    public string ThemeId { get { return m_ThemeGuid; } }
    public string FileName { get { return m_FileName; } }

    private void OnValidate() {
      m_Toggle = GetComponent<Toggle>();
    }

    private void Awake() {      
      Init();
    }

    public void Init() {
      // Guards against adding the listeners twice when Init is called both by an owner and by
      // Awake.
      if (m_IsInitialized) {
        return;
      }
      
      m_IsInitialized = true;

      if (m_Toggle != null) {
        m_Toggle.isOn = false;
        m_Toggle.onValueChanged.AddListener(isOn => {
          OnToggleValueChanged?.Invoke(isOn, this);
        });
      }

      if (m_DeleteThemeButton != null) {
        m_DeleteThemeButton.onClick.AddListener(() => {
          OnTrashClicked?.Invoke(this);
        });
      }
    }

    public void SetContent(PaintTheme inPaintTheme) {
      if (m_NameText != null) {
        m_NameText.text = inPaintTheme.themeName;
      }
      
      m_ThemeGuid = inPaintTheme.themeGuid;

      // Slot 0 is skipped, so swatch i shows slot i+1. With 5 images and 4 slots, images 0–2 take
      // slots 1–3 and images 3–4 become clear.
      int i = 0;
      for (; i < m_ColorImages.Length; i++) {
        if (i < inPaintTheme.definition.colorSlots.Length - 1) {
          m_ColorImages[i].color = inPaintTheme.definition.colorSlots[i + 1].Color;
        } else {
          break;
        }
      }

      for (; i < m_ColorImages.Length; i++) {
        m_ColorImages[i].color = Color.clear;
      }
      
      if (m_TextureImage != null) {
        m_TextureImage.texture = MaterialDatabase.GetPattern(inPaintTheme.themePatternId).mainTexture;
      }

      // Holds the raw theme name, not a validated file name.
      m_FileName = inPaintTheme.themeName;
    }

    public void SetToggleCallback(Action<bool, PaintThemeItem> inOnToggleValueChanged) {
      // Replaces any earlier callback instead of adding to it.
      OnToggleValueChanged = inOnToggleValueChanged;
    }
    
    public void SetTrashCallback(Action<PaintThemeItem> inOnTrashClicked) {
      OnTrashClicked = inOnTrashClicked;
    }

    public void SelectAndNotify() {
      // Turning it off first makes onValueChanged fire true even when it was already on.
      if (m_Toggle.isOn) {
        m_Toggle.isOn = false;
      }
      m_Toggle.isOn = true;
    }
    
    public void Deselect() {
      m_Toggle.isOn = false;
    }
  }
} // namespace Lorbetor
