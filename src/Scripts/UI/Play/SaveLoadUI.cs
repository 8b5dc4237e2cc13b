/*
 * Runs a save/load panel: it lists saved files, lets the user pick one or type a name, writes
 * saves with a rendered preview image, loads the selected file, and exposes workshop upload,
 * unsubscribe and page buttons. Subclasses supply the directory, file pattern, path mapping,
 * reading, writing and preview rendering through the abstract members. Awake wires button and
 * browser callbacks, and OnEnable resets the name and selection. The browser calls back into
 * GetFiles, which builds a cached list until ReloadFiles or a delete empties it. Saving sets
 * m_Saving, waits until the preview is marked valid, reads its pixels, runs the subclass Write
 * coroutine, then unlocks the file's controls and reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BeauRoutine;
using BeauUtil;
using I2.Loc;
using Lorbetor.Preview;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// Acts as the browser's file source when none is assigned, and as a hot-key context on
    /// ChromeOS.
    /// </summary>
    public abstract class SaveLoadUI : MonoBehaviour, IFileBrowserSource, IHotKeyContext
    {
        /// <summary>
        /// ChromeOS pushes the hot-key context, renders the preview on enable and opens the
        /// keyboard; Desktop renders only when saving and invalidates the preview afterwards.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_Plaform")] protected PlatformMode m_Platform = PlatformMode.ChromeOS;

        [Space]

        [SerializeField] private FileBrowser m_Browser = null;
        /// <summary>
        /// Its text drives browser selection and search, and it passes through
        /// IOUtil.ValidateFileName before any path is built from it.
        /// </summary>
        [SerializeField] private KeyboardField m_NameField = null;
        
        [Space]

        [SerializeField] private RawImage m_PreviewImage = null;
        [SerializeField] protected Button m_LoadButton = null;
        /// <summary>
        /// Hidden in Awake and shown again only by selection handling while SteamManager is
        /// initialized.
        /// </summary>
        [SerializeField] protected Button m_UploadButton = null;
        [SerializeField] private Button m_UnsubscribeButton = null;
        [SerializeField] private Button m_WoskshopButton = null;

        [Space]

        [SerializeField] private Button m_SaveButton = null;
        [SerializeField] private Button m_OverwriteButton = null;
        [SerializeField, FormerlySerializedAs("m_CancelOverwriteButton")] private Button m_ClearButton = null;
        [SerializeField] private GameObject m_OverwriteBackground = null;
        /// <summary>
        /// Asks before overwriting and returns the tags passed to the save.
        /// </summary>
        [SerializeField] private OverwritePopup m_ConfirmPopup = null;

        [Space]
        [SerializeField] private Button m_DirectoryButton = null;
        [SerializeField] private TextMeshProUGUI m_DirectoryLabel = null;

        [Space]
        [SerializeField] private LocalizedString m_DeleteMessage = null;
        [SerializeField] private LocalizedString m_UnsubscribeMessage = null;

        /// <summary>
        /// Null when nothing is selected; load, overwrite and unsubscribe read it.
        /// </summary>
        protected FileItem m_SelectedItem;
        /// <summary>
        /// Created in Awake and destroyed in OnDestroy; the subclass renders into it and saves read
        /// its pixels.
        /// </summary>
        private RenderTexture m_PreviewTarget;

        /// <summary>
        /// Raw pixel bytes read back from m_PreviewTarget by MarkPreviewValid and SaveRoutine;
        /// handed to Write and to the overwrite popup.
        /// </summary>
        protected byte[] m_PreviewCache;

        /// <summary>
        /// False from RenderPreview() until the subclass calls MarkPreviewValid; SaveRoutine waits
        /// on it.
        /// </summary>
        private bool m_ValidPreview;
        /// <summary>
        /// True for the whole save so ValidateSaveButton keeps the save button disabled.
        /// </summary>
        private bool m_Saving;
        /// <summary>
        /// An empty list means the next GetFiles rescans the disk.
        /// </summary>
        private List<FileBrowser.FileInfo> m_CachedFiles = new List<FileBrowser.FileInfo>();
        /// <summary>
        /// Enabled only while upload is not interactable.
        /// </summary>
        private Tooltip m_UploadTooltip;

        [SerializeField]
        protected SteamWorkshop m_steamWorkshop = null;

        #region Controls

        protected abstract string directory { get; }
        protected abstract string searchPattern { get; }


        protected abstract void OnReload();
        protected abstract void GetPreview(string inPath, Func<Texture, FileItem> setPreview);
        protected abstract string GetInitialName();
        protected abstract void GetAdditionalFiles(IList<FileBrowser.FileInfo> ioFiles);
        protected abstract void CheckOldFiles();
        /// <summary>
        /// Maps a validated name to a path; GetSavePath uses it for selecting, finding and writing.
        /// </summary>
        protected abstract string GetFilePath(string inName);
        protected abstract void OnSelectionChanged(FileItem inItem);
        protected abstract bool Delete(string inPath);
        /// <summary>
        /// Receives the selected item's path, or null with no selection, not the typed name.
        /// </summary>
        protected abstract bool CanSave(string inName);

        /// <summary>
        /// Yielded by SaveRoutine with the full path from GetSavePath; tags are null for a plain
        /// save.
        /// </summary>
        protected abstract IEnumerator Write(string inName, byte[] inPreviewData, List<Guid> inTags);
        protected abstract void Read(string inFile);
        /// <summary>
        /// The subclass must call MarkPreviewValid when done, or SaveRoutine never finishes.
        /// </summary>
        protected abstract void RenderPreview(RenderTexture inTarget);

        protected FileBrowser browser { get { return m_Browser; }}
        protected string saveName { get { return IOUtil.ValidateFileName(m_NameField.text); } }
        protected bool validPreview { get { return m_ValidPreview; } }

        #endregion // Controls

        #region Unity Events

        protected virtual void Awake()
        {
            // 512 by 512 colour target with no depth buffer and 4x multisampling.
            m_PreviewTarget = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            m_PreviewTarget.antiAliasing = 4;

            if (m_Browser != null)
            {
                m_Browser.deleteMessage = m_DeleteMessage;
                m_Browser.unsubscribeMessage = m_UnsubscribeMessage;
                m_Browser.onSelectionChanged += OnBrowserSelectionChanged;
                m_Browser.deleteFileDelegate = RequestDeleteFile;
                if (m_Browser.itemView != null)
                {
                    // After the subclass reacts to a reload, the save button is re-evaluated
                    // because selection and CanSave can change.
                    m_Browser.itemView.onReload += (_) =>
                    {
                        OnReload();
                        ValidateSaveButton();
                    };
                }
                // A source assigned in the inspector is kept; only otherwise does this panel
                // supply the files.
                if (m_Browser.source == null)
                {
                    m_Browser.source = this;
                }
            }
            else
            {
                Debug.LogWarning("[SaveLoadUI] File browser is null.");
            }

            if (m_LoadButton != null)
            {
                m_LoadButton.onClick.AddListener(OnLoadClicked);
            }

            if (m_UploadButton != null)
            {
                m_UploadButton.onClick.AddListener(OnUploadClicked);
                m_UploadTooltip = m_UploadButton.gameObject.GetComponent<Tooltip>();
                m_UploadButton.gameObject.SetActive(false);
            }

            if (m_UnsubscribeButton != null)
            {
                m_UnsubscribeButton.onClick.AddListener(OnUnsubscribedClick);
            }

            if (m_WoskshopButton != null)
            {
                m_WoskshopButton.onClick.AddListener(OpenWorkshop);
            }

            if (m_DirectoryLabel != null)
            {
                // Shows the absolute form of the possibly relative directory.
                m_DirectoryLabel.text = Path.GetFullPath(directory);
            }

            if (m_DirectoryButton != null)
            {
                m_DirectoryButton.onClick.AddListener(OnDirectoryClicked);
            }


            if (m_NameField != null)
            {
                m_NameField.onTextChanged.AddListener(OnNameValueChanged);
            }

            if (m_SaveButton != null)
            {
                m_SaveButton.onClick.AddListener(OnSaveClick);
            }

            if (m_OverwriteButton != null)
            {
                m_OverwriteButton.onClick.AddListener(OnOverwriteClick);
                // Overwrite, clear and background stay hidden until ValidateSaveButton decides.
                m_OverwriteButton.gameObject.SetActive(false);
            }

            if (m_ClearButton != null)
            {
                m_ClearButton.onClick.AddListener(OnClearClick);
                m_ClearButton.gameObject.SetActive(false);
            }

            if (m_OverwriteBackground != null)
            {
                m_OverwriteBackground.SetActive(false);
            }
        }

        protected virtual void OnDestroy()
        {
            if (m_PreviewTarget)
            {
                Destroy(m_PreviewTarget);
            }
        }

        protected virtual void OnEnable()
        {
            // On ChromeOS the preview starts rendering right away so a save rarely has to wait for
            // it.
            if (m_Platform == PlatformMode.ChromeOS)
            {
                HotKeyManager.I.PushContext(this);
                RenderPreview();
            }

            m_steamWorkshop.UpdateSubscribedRobots();
            
            // Resets the name to the subclass's initial name, clears the search, selects the file
            // at that name's path if present, then recomputes the save controls.
            Routine.StartCall(
                () =>
                    {
                        m_NameField.text = GetInitialName();
                        m_Browser.searchString = "";
                        m_Browser.Select(GetSavePath());
                        ValidateSaveButton();

                        if (m_Platform == PlatformMode.ChromeOS)
                        {
                            m_NameField.OpenKeyboard();
                        }
                    });

            m_WoskshopButton.gameObject.SetActive(true);
        }

        protected virtual void OnDisable()
        {
            // Removes the context only while the manager still exists.
            if (m_Platform == PlatformMode.ChromeOS && HotKeyManager.Exists)
            {
                HotKeyManager.I.RemoveContext(this);
            }
        }
        
        #endregion // Unity Events

        #region File Browser

        /// <summary>
        /// Builds the cache only when it is empty. Each immediate subfolder of the directory is
        /// scanned with searchPattern, and a file counts only if its name without extension equals
        /// the folder name and a sibling with the IOUtil.RobotMetaExt extension exists: Rover/Rover
        /// plus its meta file is listed, Rover/Other is skipped.
        /// </summary>
        void IFileBrowserSource.GetFiles(List<FileBrowser.FileInfo> outFiles)
        {
            if (m_CachedFiles.Count == 0)
            {
                CheckOldFiles();

                if (Directory.Exists(directory))
                {
                    var directories = Directory.GetDirectories(directory);



                    foreach (var directoryName in directories)
                    {
                        var files = Directory.GetFiles(directoryName, searchPattern);

                        foreach (string file in files)
                        {
                            // Every cached path uses the alternate separator, so a backslash path
                            // becomes forward slashes.
                            string path = file.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                            if (Path.GetFileName(directoryName) == Path.GetFileNameWithoutExtension(path) && File.Exists(Path.ChangeExtension(path, IOUtil.RobotMetaExt)))
                            {
                                m_CachedFiles.Add(new FileBrowser.FileInfo(path, File.GetLastWriteTime(path), false, false, false));
                            }
                        }
                        // Newest first by last write time.
                        m_CachedFiles.Sort((a, b) => b.writeTime.CompareTo(a.writeTime));
                    }
                }

                // Called after sorting, so nothing added by the subclass or the workshop is
                // reordered here.
                GetAdditionalFiles(m_CachedFiles);

                if (m_steamWorkshop != null)
                {
                    m_steamWorkshop.GetWorkshopFiles(m_CachedFiles);
                }
            }

            // The caller gets a copy, so it never holds the cache list itself.
            outFiles.Clear();
            outFiles.AddRange(m_CachedFiles);
        }

        void IFileBrowserSource.GetPreview(string inPath, Func<Texture, FileItem> setPreview)
        {
            GetPreview(inPath, setPreview);
        }

        protected void ReloadFiles()
        {
            if (m_Browser != null)
            {
                // Emptying the cache first makes the browser's reload rescan the disk.
                m_CachedFiles.Clear();
                m_Browser.Reload(); 
            }
        }

        #endregion // File Browser

        #region Saving

        protected string GetSavePath()
        {
            return GetFilePath(IOUtil.ValidateFileName(m_NameField.text));
        }

        private void OnBrowserSelectionChanged(FileItem inItem)
        {
            bool hasItem = inItem != null;
            m_SelectedItem = inItem;

            // Only updates the name while the user is not typing, and without notifying, so
            // OnNameValueChanged does not re-run selection or search.
            if (!m_NameField.isFocused)
            {
                if (hasItem)
                {
                    m_NameField.SetTextWithoutNotify(inItem.fileName);
                }
            }

            m_LoadButton.gameObject.SetActive(hasItem);

            // Upload shows for a writable item that is either not on the workshop (ID 0) or
            // created by the current user; a subscribed read-only item hides it.
            if (SteamManager.initialized)
                m_UploadButton.gameObject.SetActive(hasItem && !inItem.readOnly && (inItem.workshopID == 0 || inItem.creatorID == SteamManager.GetUserID()));

            if (hasItem)
            {
                SetUploadAndLoadInteractable(!inItem.BlockUpload);
            }
            else
            {
                SetUploadAndLoadInteractable(false);
            }

            // Unsubscribe only applies to read-only items with a workshop ID.
            m_UnsubscribeButton.gameObject.SetActive(hasItem && inItem.workshopID > 0 && inItem.readOnly);
            // With no selection, ChromeOS shows the live render target and Desktop hides the
            // image.
            SetPreview(hasItem ? inItem.preview : (m_Platform == PlatformMode.ChromeOS ? m_PreviewTarget : null));

            // Runs after m_SelectedItem is set because ValidateSaveButton reads it.
            ValidateSaveButton();
            OnSelectionChanged(inItem);
        }

        /// <summary>
        /// Clears the name and the cache before the subclass deletes, so the next listing rescans
        /// the disk.
        /// </summary>
        private bool RequestDeleteFile(string inPath)
        {
            m_NameField.text = null;
            m_CachedFiles.Clear();
            return Delete(inPath);
        }

        protected void SetUploadAndLoadInteractable(bool inValue)
        {
            m_UploadButton.interactable = inValue;
            if(m_UploadTooltip != null)
                m_UploadTooltip.enabled = !inValue;

            // When disabling, the load button is hidden unless the current challenge is Interior
            // or the skip setting is null or true; for example, skip set to false outside Interior
            // hides it.
            if (!Playspace.challengeManager.IsCurrentChallengeOfType(ChallengeTag.Interior) &&
                !inValue && 
                GameSettings.properties.skipRobotValidation != null &&
                !GameSettings.properties.skipRobotValidation.Value)
            {
                m_LoadButton.gameObject.SetActive(false);
            }
            else
            {
                m_LoadButton.gameObject.SetActive(m_SelectedItem != null);
            }
        }

        /// <summary>
        /// An empty name deselects through Select(null); otherwise the file at the typed name's
        /// path is selected, and if none exists the text becomes the browser's search filter.
        /// </summary>
        private void OnNameValueChanged(KeyboardField inField)
        {
            bool empty = string.IsNullOrEmpty(inField.text);
            bool foundFile = m_Browser.Select(empty ? null : GetSavePath());
            m_ClearButton.gameObject.SetActive(!empty);

            if (!foundFile)
            {
                m_Browser.searchString = inField.text;
            }
        }

        /// <summary>
        /// With a name, CanSave true, not saving and a writable selected item, the overwrite button
        /// and background replace the save button. If CanSave is false, the save button shows but
        /// cannot be clicked.
        /// </summary>
        protected void ValidateSaveButton()
        {
            bool hasName = !string.IsNullOrEmpty(m_NameField.text);
            bool interactable = hasName && CanSave(m_SelectedItem != null ? m_SelectedItem.path : null) && !m_Saving;
            m_SaveButton.interactable = interactable;
            bool overwriteSave = interactable && m_SelectedItem != null && !m_SelectedItem.readOnly;
            m_SaveButton.gameObject.SetActive(!overwriteSave);
            m_OverwriteButton.gameObject.SetActive(overwriteSave);
            m_OverwriteBackground.SetActive(overwriteSave);
            m_ClearButton.gameObject.SetActive(hasName);
        }

        private void OnSaveClick()
        {
            Save(null);
        }

        private void OnOverwriteClick()
        {
            if (m_ConfirmPopup == null)
            {
                Debug.Log("[FileBrowser] Current confirm panel is null.");
                return;
            }

            // Reads m_SelectedItem.tags, so a selection is required; the overwrite button only
            // appears when one exists.
            m_ConfirmPopup.Open(m_NameField.text, GetSavePath(), (confirmed) =>
            {
                if (confirmed)
                {
                    Save(m_ConfirmPopup.OverwriteTags);
                }
            }, m_SelectedItem.tags, m_PreviewCache);
        }

        private void Save(List<Guid> inTags)
        {
            // Set before validating so the save button disables at once.
            m_Saving = true;
            ValidateSaveButton();
            // The target file's delete, unsubscribe and toggle are locked during the write and
            // unlocked in SaveRoutine.
            var file = m_Browser.FindItem(GetSavePath());
            if (file != null)
            {
                file.deleteButton.interactable = false;
                file.unsubscribeButton.interactable = false;
                file.toggle.interactable = false;
            }

            // Desktop renders here; ChromeOS reuses the render started in OnEnable.
            if (m_Platform == PlatformMode.Desktop)
            {
                RenderPreview();
            }
            
            Routine.Start(this, SaveRoutine(inTags));
        }

        private IEnumerator SaveRoutine(List<Guid> inTags)
        {
            // Waits for the subclass to call MarkPreviewValid.
            while (!m_ValidPreview)
            {
                yield return null;
            }

            m_PreviewCache = null;

            // The pixel readback reports through a callback, so the flag is polled before writing.
            bool bufferFilled = false;
            PreviewUtil.GetRenderTextureData(m_PreviewTarget, (buffer) =>
            {
                m_PreviewCache = buffer;
                bufferFilled = true;
            });

            while (!bufferFilled)
            {
                yield return null;
            }

            // The path is taken now, so a name edit during the waits changes where the file is
            // written.
            yield return Write(GetSavePath(), m_PreviewCache, inTags);

            if (m_Platform == PlatformMode.Desktop)
            {
                // Desktop forces a fresh render on the next save; ChromeOS keeps the preview valid
                // and reuses it.
                m_ValidPreview = false;
            }

            m_Saving = false;
            var file = m_Browser.FindItem(GetSavePath());
            if (file != null)
            {
                file.deleteButton.interactable = true;
                file.unsubscribeButton.interactable = true;
                file.toggle.interactable = true;
            }
            // Rescans so the new or updated file shows in the list.
            ReloadFiles();
        }

        #endregion // Saving

        #region Loading

        private void OnLoadClicked()
        {
            Read(m_SelectedItem.path);
            m_Browser.Deselect();
        }

        private void OnUploadClicked()
        {
            if (m_steamWorkshop != null)
                m_steamWorkshop.UploadClicked(m_SelectedItem);
            else
                Debug.LogError("[SaveLoadUI] SteamWorkshop script missing");
        }

        private void OnUnsubscribedClick()
        {
            if (m_steamWorkshop != null)
            {
                if(m_SelectedItem != null)
                    browser.OnUnsubcribeClick(m_SelectedItem);
            }
            else
                Debug.LogError("[SaveLoadUI] SteamWorkshop script missing");
        }

        private void OnDirectoryClicked()
        {
            // Created if missing so the opened location exists.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            Application.OpenURL("file://" + directory);
        }

        private void OnClearClick()
        {
            m_NameField.text = null;
            m_Browser.ClearSearchString();
        }

        #endregion // Loading

        #region Preview

        /// <summary>
        /// The preview counts as invalid until the subclass calls MarkPreviewValid.
        /// </summary>
        protected void RenderPreview()
        {
            m_ValidPreview = false;
            RenderPreview(m_PreviewTarget);
        }

        protected void SetPreview(Texture inPreview)
        {
            m_PreviewImage.texture = inPreview;
            // A null texture hides the image.
            m_PreviewImage.gameObject.SetActive(inPreview != null);
        }

        protected void MarkPreviewValid()
        {
            m_ValidPreview = true;

            if (m_PreviewTarget != null)
            {
                // Caches the pixels so the overwrite popup has bytes before any save.
                PreviewUtil.GetRenderTextureData(m_PreviewTarget, (buffer) =>
                {
                    m_PreviewCache = buffer;
                });
            }
        }

        #endregion // Preview

        private void OpenWorkshop()
        {
            if (m_steamWorkshop != null)
                m_steamWorkshop.GoToWorkshopPage();
        }
        
        public void ReloadForFilter()
        {
            // Leaves m_CachedFiles untouched, so filter and sort changes do not rescan the disk.
            m_Browser.Reload(false);
        }

        public void SetIncludeSteam(bool inValue)
        {
            // The filter setters only set flags; they take effect on the next ReloadForFilter.
            m_Browser.includeSubscriptions = inValue;
        }

        public void SetIncludePlayerMade(bool inValue)
        {
            m_Browser.includePlayer = inValue;
        }

        public void SetIncludeDev(bool inValue)
        {
            m_Browser.includeDev = inValue;
        }

        public void SetSortMethod(FileBrowser.SortMethod inMethod)
        {
            // Changing the sort reloads at once, unlike the include setters.
            m_Browser.selectedSortMethod = inMethod;
            ReloadForFilter();
        }
    }
}
