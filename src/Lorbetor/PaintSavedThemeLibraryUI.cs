/*
 * Lists the user's saved paint themes, narrows them with a case-insensitive name search, and runs
 * the save, overwrite and delete flows through a confirmation panel. On enable it shows the cached
 * themes at once. It then starts one load routine per theme file on disk, all combined under a
 * single parent routine, and each finished load reruns the filter. When every load is done,
 * OnLoaded wires the trash buttons and schedules a cleanup that drops cached themes with no file.
 * The manager's CachedPaintThemes collection is the shared state that the list reads and that
 * save, delete and cleanup change. While a panel is open the optional popup ignores outside
 * clicks, and it is released only after the panel reports closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeauData;
using BeauRoutine;
using BeauUtil;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
  /// <summary>
  /// Holds content from a list of user avaliable paint themes
  /// </summary>
  public class PaintSavedThemeLibraryUI : MonoBehaviour {
    #region Variables
    
    #region Inspector

    [Header("Confirm Localization")]
    [SerializeField] private LocalizedString m_TrashThemeMessage = null;
    [SerializeField] private LocalizedString m_OverwriteMessage = null;
    [SerializeField] private LocalizedString m_SaveAsPresetMessage = null;
    [SerializeField] private LocalizedString m_RecommendedThemeName = null;
    
    [SerializeField] private ThemeListUI m_ThemeListUI = null;
    [SerializeField] private TextMeshProUGUI m_NoSavedThemesText = null;
    [SerializeField] private KeyboardField m_SearchNameField = null;
    [SerializeField] private Button m_ClearSearchButton = null;

    [Header("Optional Params")]
    [SerializeField] private PopUp m_Popup;
    #endregion // Inspector

    /// <summary>
    /// Lowered on every read, and theme names are lowered too, so search "Blu" matches "Deep BLUE".
    /// </summary>
    private string m_SearchName {
      get { return m_SearchNameField.text.ToLower(); }
    }
    
    private List<PaintTheme> m_DisplayPaintThemes = new List<PaintTheme>();

    public Action<PaintTheme> OnThemeSelected;
    
    private List<IEnumerator> m_LoadRoutines = new List<IEnumerator>();

    private Routine m_ParentLoadRoutine;
    private Routine m_CleanupCacheRoutine;

    private PaintThemeManager m_CachedManager;
    #endregion // Variables

    #region Properties

    public ThemeListUI ThemeListUI {
      get { return m_ThemeListUI; }
    }
    
    /// <summary>
    /// Init's manager wins if it was set before the first read; otherwise the RobotManager
    /// singleton's manager is cached on first use.
    /// </summary>
    private PaintThemeManager paintThemeMgr {
      get {
        if (m_CachedManager == null) {
          m_CachedManager = Singleton<RobotManager>.I.paintThemeManager;
        }

        return m_CachedManager;
      }
    }
    #endregion

    #region MonoBehaviour

    private void Awake() {
      m_ThemeListUI.OnThemeItemSelected += OnThemeItemSelected;

      // Every edit reruns the filter; the overload taking a KeyboardField only adapts this
      // listener's signature.
      m_SearchNameField.onTextChanged.AddListener(PopulateListBySearchCriteria);
      // Emptying the field empties the search, and the filter hides this button whenever the
      // search is empty.
      m_ClearSearchButton.onClick.AddListener(() => {
        m_SearchNameField.text = string.Empty;
      });
    }
    
    /// <summary>
    /// Manually set the paint theme manager before start
    /// </summary>
    public void Init(PaintThemeManager inPaintMgr) {
      m_CachedManager = inPaintMgr;
    }
    
    private void OnEnable() {
      // Filling from the cache first shows the list before any disk load finishes.
      PopulateListBySearchCriteria();
      LoadFromDirectoryAndPopulateList();

      if (m_Popup) {
        m_Popup.SetForceOffPopupCloseClick(false);
      }
    }
    #endregion

    private void PopulateListBySearchCriteria(KeyboardField inField) {
      PopulateListBySearchCriteria();
    }
    
    /// <summary>
    /// With an empty search the whole cache is shown and the clear button hidden; otherwise only
    /// the matching themes are shown and the button appears.
    /// </summary>
    private void PopulateListBySearchCriteria() {
      m_DisplayPaintThemes.Clear();
      
      if (!string.IsNullOrEmpty(m_SearchName)) {
        foreach (var paintTheme in paintThemeMgr.CachedPaintThemes) {
          if (paintTheme.themeName.ToLower().Contains(m_SearchName)) {
            m_DisplayPaintThemes.Add(paintTheme);
          }
        }

        m_ThemeListUI.Populate(m_DisplayPaintThemes);
        m_ClearSearchButton.gameObject.SetActive(true);
      } else {
        m_ThemeListUI.Populate(paintThemeMgr.CachedPaintThemes);
        m_ClearSearchButton.gameObject.SetActive(false);
      }
    }
    
    private void OnThemeItemSelected(PaintThemeItem inThemeItem) {
      // Items carry only the guid, so the theme is looked up again in the cache; if it has been
      // removed since the list was built, nothing is raised.
      PaintTheme paintTheme = paintThemeMgr.CachedPaintThemes.Where(x => x.themeGuid == inThemeItem.ThemeId).FirstOrDefault();
      
      if (paintTheme != null) {
        // The flag is set before subscribers receive the theme.
        paintTheme.RequiresOnRobotCheck = true;

        OnThemeSelected?.Invoke(paintTheme);
      }
    }
    
    public void BuildCache() {
      LoadFromDirectoryAndPopulateList();
    }
    
    /// <summary>
    /// Loads all paint themes from disk and populates the theme list
    /// </summary>
    private void LoadFromDirectoryAndPopulateList() {
      EnsureDirectory();
      
      // Get all files from the directory
      var files = Directory.GetFiles(IOUtil.PaintThemeDirectory);
      // Cleared on every run so that routines from an earlier call are not combined again.
      m_LoadRoutines.Clear();
      
      for (int i = 0; i < files.Length; i++) {
        var path = files[i];

        // Only files with the paint theme extension are loaded, compared case-sensitively; "a.txt"
        // is skipped.
        if (Path.GetExtension(path) != "." + IOUtil.PaintThemeExt) {
          continue;
        }

        // Each load gets the filter as its callback, so the list grows as each theme arrives.
        m_LoadRoutines.Add(paintThemeMgr.LoadPaintThemeForUI(path, PopulateListBySearchCriteria));
      }

      // With no theme files nothing runs asynchronously, so OnLoaded is called directly to show
      // the empty state.
      if (m_LoadRoutines.Count == 0) {
        OnLoaded();
        return;
      }

      // Replace swaps out any load still held by this handle, so repeated enables or BuildCache
      // calls do not stack loads.
      m_ParentLoadRoutine.Replace(Routine.Combine(m_LoadRoutines)).OnComplete(OnLoaded);
    }

    /// <summary>
    /// Asks for confirmation and saves the given paint theme to a file.
    /// </summary>
    public void CreateSavedThemeFileConfirmation(PaintTheme inTheme, bool checkForOverwrite = true) {
      // Set file name and path
      string fileName = inTheme.themeName;
      string filePath = GetFilePath(m_RecommendedThemeName);
      string recommendedFileName = Path.GetFileNameWithoutExtension(IOUtil.GetUniqueFilePath(filePath));

       // The true path only opens a panel; a confirmed answer calls back with false, and that call
       // goes straight to writing the file.
       if (checkForOverwrite) {
        var panel = ConfirmPanelGetter.currentPaintThemePanel;

        string validFilename = IOUtil.ValidateFileName(fileName);

        // If a file with the validated name exists, it is loaded so the overwrite panel can show
        // the old theme beside the new one.
        if (IOUtil.PaintThemePathExists(validFilename)) {
          paintThemeMgr.LoadThemeOneTime(IOUtil.GetPaintThemePath(validFilename),
            (PaintTheme existingTheme) => {
            ShowOverwritePanel(inTheme, existingTheme);
          });
        } else {
          OnOpenConfirmation();
          panel.OpenSaveConfirm((confirmed) => {
            if (confirmed) {
              CreateSavedThemeFileConfirmation(inTheme, false);
            }
            // Runs for both answers, so the popup lock is released even on cancel.
            OnConfirmationSelected();
          }, inTheme, m_SaveAsPresetMessage);
        }
      } else {
        CreateSavedThemeFile(inTheme);
      }
    }
    
    private void ShowOverwritePanel(PaintTheme inTheme, PaintTheme existingTheme) {
      OnOpenConfirmation();
      ConfirmPanelGetter.currentPaintThemePanel.OpenOverwriteConfirm((confirmed) => {
        if (confirmed) {
          CreateSavedThemeFileConfirmation(inTheme, false);
        }
        OnConfirmationSelected();
      }, inTheme, existingTheme);
    }
    
    private void CreateSavedThemeFile(PaintTheme inTheme) {
      // Set file name and path
      string fileName = inTheme.themeName;
      string filePath = GetFilePath(fileName);
      
      // Cached themes with the same name are dropped first, so saving under an existing name
      // replaces it and adds no duplicate.
      paintThemeMgr.CachedPaintThemes.RemoveWhere(pt => pt.themeName == inTheme.themeName);
      
      // A fresh customizable theme takes the colours and pattern, and this copy is what gets
      // cached.
      PaintTheme newPaintTheme = PaintTheme.CreateCustomizableTheme(inTheme.themeName);
      
      // Assign values to the new paint theme
      newPaintTheme.SetColorValuesFrom(inTheme.definition);
      newPaintTheme.themePatternId = inTheme.themePatternId;
      
      // Add to the cache manager. Done so we do not reload paint themes from disk
      paintThemeMgr.CachedPaintThemes.Add(newPaintTheme);
      
      // Only populate if we are the active menu
      if (gameObject.activeInHierarchy) {
        PopulateListBySearchCriteria();
      }
      
      // This should be after, since serialize causes a freeze
      IOUtil.SaveData(inTheme, filePath, Serializer.Format.Binary);
    }
    
    public void DeleteSavedThemeWithConfirmation(PaintThemeItem inTheme) {
      PaintThemeConfirmationPanel confirmationPanel = ConfirmPanelGetter.currentPaintThemePanel;
      // With no panel nothing changes, and the popup lock is never taken.
      if (confirmationPanel == null) {
        Debug.Log("[FileBrowser] Current confirm panel is null.");
        return;
      }

      OnOpenConfirmation();
      confirmationPanel.OpenDeleteConfirm((confirmed) => {
        if (confirmed) {
          DeleteTheme(inTheme);
        }
        OnConfirmationSelected();
      }, m_TrashThemeMessage, string.Empty);
    }
    
    private void DeleteTheme(PaintThemeItem inTheme) {
      PaintTheme paintTheme = paintThemeMgr.CachedPaintThemes.Where(x => x.themeGuid == inTheme.ThemeId).FirstOrDefault();

      if (paintTheme != null) {
        // The cache and list are updated before the file is removed from disk.
        paintThemeMgr.CachedPaintThemes.Remove(paintTheme);
        
        PopulateListBySearchCriteria();

        EnsureDirectory();
        // The file is found by the theme's name, so it must resolve through the same validation
        // that was used when saving.
        string path = GetFilePath(paintTheme.themeName);
        if (File.Exists(path)) {
          File.Delete(path);
        }
      } else {
        Debug.Log("[PaintSavedThemeLibraryUI] Problem deleting theme: " + inTheme.ThemeId);
      }
    }
    
    private void OnLoaded() {
      PopulateListBySearchCriteria();
      // The empty-state text shows only when nothing is cached after all loads.
      m_NoSavedThemesText.gameObject.SetActive(paintThemeMgr.CachedPaintThemes.Count == 0);
      
      // Only the items present now get the trash callback, and setting it replaces any earlier
      // one.
      foreach (PaintThemeItem item in m_ThemeListUI.items) {
        item.SetTrashCallback(DeleteSavedThemeWithConfirmation);
      }

      m_CleanupCacheRoutine.Replace(CleanupRoutine());
    }

    #region Helper Methods
    private string GetFilePath(string inNewThemeName) {
      EnsureDirectory();
      // Validating here makes save, lookup and delete map the same name to the same file.
      return IOUtil.GetPaintThemePath(IOUtil.ValidateFileName(inNewThemeName));
    }
    
    private void EnsureDirectory() {
      string paintThemesDir = IOUtil.PaintThemeDirectory;

      if (!Directory.Exists(paintThemesDir)) {
        Directory.CreateDirectory(paintThemesDir);
      }
    }
    #endregion // Helper Methods
    
    #region Routine

    /// <summary>
    /// Waits one frame, then drops cached themes whose file no longer exists, such as one deleted
    /// outside this UI, and refreshes the list.
    /// </summary>
    private IEnumerator CleanupRoutine() {
      yield return null;
      paintThemeMgr.CachedPaintThemes.RemoveWhere(pt => !IOUtil.PaintThemePathExists(IOUtil.ValidateFileName(pt.themeName)));
      PopulateListBySearchCriteria();
    }
    
    #endregion // Routine
    
    #region Helper Methods
    
    private void OnOpenConfirmation() {
      if (m_Popup) {
        m_Popup.SetForceOffPopupCloseClick(true);
      }
    }

    private void OnConfirmationSelected() {
      Routine.Start(OnConfirmationClosed());
    }

    /// <summary>
    /// The panel is captured when the routine starts, and the popup is released only after that
    /// panel's isOpen turns false.
    /// </summary>
    private IEnumerator OnConfirmationClosed() {
      var confirmPanel = ConfirmPanelGetter.currentPaintThemePanel;
      yield return Routine.WaitCondition(() => !confirmPanel.isOpen);

      if (m_Popup) {
        m_Popup.SetForceOffPopupCloseClick(false);
      }
    }
    #endregion // Helper Methods
  }
} // namespace Lorbetor
