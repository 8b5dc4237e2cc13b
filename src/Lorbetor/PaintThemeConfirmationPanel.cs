/*
 * Modal yes/no panel for paint-theme actions, built on AbstractConfirmPanel<bool>. Each public
 * Open method picks one of three layouts: a single theme preview with a message, an old-versus-new
 * overwrite comparison, or text only. It fills or hides the texts, shows either the green or the
 * red confirm button with the label, and then calls OpenImpl under the parent transform. Either
 * confirm button answers true and cancel answers false, and the base class passes that answer to
 * the handler.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
  public class PaintThemeConfirmationPanel : AbstractConfirmPanel<bool> {
    #region Inspector
    
    [Header("Buttons")]
    [SerializeField] private Button m_GreenConfirmButton = null;
    [SerializeField] private Button m_RedConfirmButton = null;
    [SerializeField] private Button m_CancelButton = null;
    
    [Header("Info Display")]
    [SerializeField] private GameObject m_MainContentObject = null;
    [SerializeField] private GameObject m_OverwriteContentObject = null;
    
    [SerializeField] private PaintThemeItem m_PaintThemeDisplay = null;
    [SerializeField] private PaintThemeItem m_PaintThemeDisplayOverwriteNew = null;
    [SerializeField] private PaintThemeItem m_PaintThemeDisplayOverwriteOld = null;
    
    [SerializeField] private TextMeshProUGUI m_PaintThemeTitle = null;
    [SerializeField] private TextMeshProUGUI m_PaintMessageText = null;
    [SerializeField] private TextMeshProUGUI m_TopText = null;
    [SerializeField] private TextMeshProUGUI m_HelperText = null;
    
    [SerializeField] private TextMeshProUGUI m_GreenButtonText = null;
    [SerializeField] private TextMeshProUGUI m_RedButtonText = null;
    
    [Header("Localization")]
    [SerializeField] private LocalizedString m_SaveLabel = null;
    [SerializeField] private LocalizedString m_OverwriteLabel = null;
    [SerializeField] private LocalizedString m_ConfirmLabel = null;
    [SerializeField] private LocalizedString m_DeleteLabel = null;
    #endregion // Inspector

    #region AbstractConfirmPanel
    /// <summary>
    /// SetButtons leaves exactly one of green or red active, so this returns the visible one: red
    /// when green is hidden.
    /// </summary>
    protected override Button confirmButton {
      get
      {
        if (!m_GreenConfirmButton.gameObject.activeInHierarchy) {
          return m_RedConfirmButton;
        }
        return m_GreenConfirmButton;
      }
    }

    protected override Button cancelButton {
      get { return m_CancelButton; }
    }

    /// <summary>
    /// The cancel button is optional and is yielded only when assigned, using Unity's object truth
    /// test.
    /// </summary>
    protected override IEnumerable<Button> Buttons() {
      yield return m_GreenConfirmButton;
      yield return m_RedConfirmButton;
      if ((bool)m_CancelButton) {
        yield return m_CancelButton;
      }
    }

    /// <summary>
    /// Any other button logs and answers false, the same as cancel.
    /// </summary>
    protected override bool GetOutCome(Button button) {
      if (button == m_GreenConfirmButton || button == m_RedConfirmButton) {
        return true;
      } else if (button == m_CancelButton) {
        return false;
      } else {
        Debug.Log(string.Format("[{0}] Missmatched button sent to confirm panel: {1}.", GetType(), button));
        return false;
      }
    }
    #endregion // AbstractConfirmPanel
    
    /// <summary>
    /// Save and the themed generic confirm share one layout and differ only in their label.
    /// </summary>
    public void OpenSaveConfirm(System.Action<bool> handler, PaintTheme inTheme, string messageText, uint timeout = 0) {
      OpenAsPaintTheme_Internal(handler, inTheme, messageText, m_SaveLabel, true, timeout);
    }
    
    public void OpenOverwriteConfirm(System.Action<bool> handler, PaintTheme inNewTheme, PaintTheme inOldTheme, uint timeout = 0) {
      OpenAsPaintThemeOverwrite_Internal(handler, inNewTheme, inOldTheme, m_OverwriteLabel, true, timeout);
    }
    
    /// <summary>
    /// Delete uses the text-only layout with a red button; the message goes in the top text.
    /// </summary>
    public void OpenDeleteConfirm(System.Action<bool> handler, string messageText, string helperText, uint timeout = 0) {
      OpenAsGenericMessage_Internal(handler, messageText, helperText, m_DeleteLabel, false, timeout);
    }
    
    public void OpenGenericConfirm(System.Action<bool> handler, PaintTheme inTheme, string messageText, uint timeout = 0) {
      OpenAsPaintTheme_Internal(handler, inTheme, messageText, m_ConfirmLabel, true, timeout);
    }
    
    /// <summary>
    /// The caller picks the button colour here; the helper text is always hidden.
    /// </summary>
    public void OpenGenericConfirm(System.Action<bool> handler, string messageText, bool isGreen, uint timeout = 0) {
      OpenAsGenericMessage_Internal(handler, messageText, string.Empty, m_ConfirmLabel, isGreen, timeout);
    }
    
    /// <summary>
    /// Hides the main content and shows the new and old previews; the message and helper texts are
    /// cleared.
    /// </summary>
    private void OpenAsPaintThemeOverwrite_Internal(System.Action<bool> handler, PaintTheme inNewTheme, PaintTheme inOldTheme, string confirmText, bool isGreen, uint timeout = 0) {
      m_MainContentObject.SetActive(false);
      m_OverwriteContentObject.SetActive(true);
      
      m_PaintThemeDisplayOverwriteNew.gameObject.SetActive(true);
      m_PaintThemeDisplayOverwriteNew.SetContent(inNewTheme);
      
      m_PaintThemeDisplayOverwriteOld.gameObject.SetActive(true);
      m_PaintThemeDisplayOverwriteOld.SetContent(inOldTheme);
      
      SetTextAndTmpActive(m_PaintMessageText, string.Empty);
      SetTextAndTmpActive(m_HelperText, string.Empty);
      SetButtons(confirmText, isGreen);
            
      // Every layout passes an empty string to OpenImpl, because the texts are already set above.
      OpenImpl(transform.parent, handler, string.Empty, timeout);
    }
    
    private void OpenAsPaintTheme_Internal(System.Action<bool> handler, PaintTheme inTheme, string messageText, string confirmText, bool isGreen, uint timeout = 0) {
      m_MainContentObject.SetActive(true);
      m_OverwriteContentObject.SetActive(false);

      m_PaintThemeDisplay.SetContent(inTheme);
      m_PaintThemeDisplay.gameObject.SetActive(true);

      SetTextAndTmpActive(m_PaintThemeTitle, inTheme.themeName);
      SetTextAndTmpActive(m_PaintMessageText, messageText);
      SetTextAndTmpActive(m_TopText, string.Empty);
      SetTextAndTmpActive(m_HelperText, string.Empty);
      SetButtons(confirmText, isGreen);

      OpenImpl(transform.parent, handler, string.Empty, timeout);
    }
    
    private void OpenAsGenericMessage_Internal(System.Action<bool> handler, string messageText, string helperText, string confirmText, bool isGreen, uint timeout = 0) {
      m_MainContentObject.SetActive(true);
      m_OverwriteContentObject.SetActive(false);

      m_PaintThemeDisplay.gameObject.SetActive(false);

      SetTextAndTmpActive(m_PaintThemeTitle, string.Empty);
      SetTextAndTmpActive(m_PaintMessageText, string.Empty);
      SetTextAndTmpActive(m_TopText, messageText);
      SetTextAndTmpActive(m_HelperText, helperText);
      SetButtons(confirmText, isGreen);

      OpenImpl(transform.parent, handler, string.Empty, timeout);
    }
    
    /// <summary>
    /// For example, isGreen false hides the green button and blanks its text, and shows red
    /// labelled with confirmText.
    /// </summary>
    private void SetButtons(string confirmText, bool isGreen) {
      m_GreenConfirmButton.gameObject.SetActive(isGreen);
      m_RedConfirmButton.gameObject.SetActive(!isGreen);

      m_GreenButtonText.text = isGreen ? confirmText : string.Empty;
      m_RedButtonText.text = !isGreen ? confirmText : string.Empty;
    }
    
    /// <summary>
    /// Null or empty text hides the label, so no text from an earlier open stays visible.
    /// </summary>
    private void SetTextAndTmpActive(TextMeshProUGUI inTmp, string inText) {
      inTmp.gameObject.SetActive(!string.IsNullOrEmpty(inText));
      inTmp.text = inText;
    }
  }
} // namespace Lorbetor
