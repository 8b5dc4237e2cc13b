/*
 * Drives the robot save and load browser. It lists saved robot files plus the prebuilt robots from
 * the streaming assets manifest, checks each listed robot against the player's part lock states
 * and deprecated parts, and hands loads, saves and deletes to the RobotManager singleton. Robot
 * metadata comes from the shared RobotMetadataCache; when a cached entry has no part ids, the full
 * robot data is read through a throttled GZIP load queue instead. Validation runs one browser page
 * at a time as a low-priority async loop, and m_lastValidatedIndex records how far it has reached.
 * Awake wires up messages, button clicks and the lock-table change event, and Preload can fill the
 * metadata cache for every listed file ahead of time.
 */
using BeauCast;
using BeauData;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using BeauUtil.Variants;
using Lorbetor.LorbetorCode.Runtime;
using static Lorbetor.FileBrowser;
using I2.Loc;
using RuleScript;
using RuleScript.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class RobotSaveLoadUI : SaveLoadUI, IPreloader {
        /// <summary>
        /// Message types this UI broadcasts or listens for; Awake registers handlers for Sort,
        /// SetListenToEscapeKey and SetUploadButtonText.
        /// </summary>
        static public class Message {
            static public readonly MsgType<bool> EnabledChanged = MsgType.Declare<bool>("RobotSaveLoadUI.EnabledChanged");
            static public readonly MsgType Saved = MsgType.Declare("RobotSaveLoadUI.Saved");
            static public readonly MsgType Load = MsgType.Declare("RobotSaveLoadUI.Loaded");
            static public readonly MsgType<SortMethod> Sort = MsgType.Declare<SortMethod>("RobotSaveLoadUI.Sort");
            static public readonly MsgType<bool> SetListenToEscapeKey = MsgType.Declare<bool>("RobotSaveLoadUI.SetListenToEscapeKey").Immediate().Discard();
            static public readonly MsgType<bool> SetUploadButtonText = MsgType.Declare<bool>("RobotSaveLoadUI.SetUploadButtonText").Immediate().Discard();
        }

        #region Inspector

        [SerializeField] private Button                         m_PackageRobotButton = null;
        [SerializeField] private Button                         m_PrebuiltButton = null;
        [SerializeField] private Button                         m_LorbetorRepairButton = null;
        [SerializeField] private StreamingAssetsManifest        m_StreamingAssets = null;
        [SerializeField] private RobotMetadataUI                m_MetadataUI = null;
        [SerializeField] private BadgedToggleItem               m_Toggle = null;
        [SerializeField] private TMP_InputField                 m_Description = null;
        [SerializeField] private TextMeshProUGUI                m_TagText = null;
        [SerializeField] private LocalizedString                m_UploadString = null;
        [SerializeField] private LocalizedString                m_ReuploadString = null;
        [SerializeField] private RobotTag                       m_ScriptedTag = null;

        #endregion // Inspector

        /// <summary>
        /// Both limits are passed to the robot data LoadQueue built in Awake, as its request and
        /// deserialization limits.
        /// </summary>
        private const int k_MaxMetadatRequests = 5;
        private const int k_MaxMetadatDeserializations = 5;

        /// <summary>
        /// Paths of robots that passed validation; ValidateRobots uses this set to mark those items
        /// valid again on reload without waiting for a new check.
        /// </summary>
        private HashSet<string> m_ValidRobotPaths = new HashSet<string>();
        private Messenger m_Messenger;
        private AsyncHandle m_ValidateOperation;
        /// <summary>
        /// Built once in Awake from the string hash codes of the prebuilt robots' full paths;
        /// IsPrebuilt looks a path's hash up here.
        /// </summary>
        private HashSet<int> m_PrebuiltPathHashes;
        private LoadQueue<RobotData> m_RobotDataQueue;
        /// <summary>
        /// Starts true so that the first GetLockStateSet call fetches a set; the lock table's
        /// onChanged event sets it to true again.
        /// </summary>
        private bool m_LockStateSetIsDirty = true;
        private ReadonlyLockStateSet m_CachedLockStateSet;
        private RobotMetadataCache m_MetadataCache;
        /// <summary>
        /// One past the highest browser index that ValidateRobotsOnPage has validated; OnReload
        /// resets it to 0.
        /// </summary>
        private int m_lastValidatedIndex;

        protected override string directory {
            get { return IOUtil.SteamRobotsDirectory; }
        }

        private string oldDirectory {
            get { return IOUtil.OldRobotsDirectory; }
        }

        protected override string searchPattern {
            get { return "*." + IOUtil.RobotExt; }
        }

        public int preloadPriority { get { return 0; } }

        private void MarkLockStateSetDirty()
        {
            m_LockStateSetIsDirty = true;
        }

        /// <summary>
        /// Fetches a new set from the InventoryManager's parts lock table and stores it whenever
        /// the dirty flag is set or the cached set is null; otherwise it returns the cached set.
        /// </summary>
        private ReadonlyLockStateSet GetLockStateSet()
        {
            if (m_LockStateSetIsDirty || m_CachedLockStateSet.isNull)
            {
                var results = Singleton<InventoryManager>.I.partsLockStateTable.GetLockStateSet();
                m_CachedLockStateSet = results;
                return results;
            }

            return m_CachedLockStateSet;
        }

        protected override void Awake() {
            // The cache is fetched here only if Preload has not already assigned it.
            if( m_MetadataCache == null ) {
                m_MetadataCache = Singleton<RobotManager>.I.metadataCache;
            }

            // Used by ValidateItem when a metadata entry has no part ids, so the whole robot file
            // has to be read as GZIP data.
            m_RobotDataQueue = new LoadQueue<RobotData>(null, k_MaxMetadatRequests, k_MaxMetadatDeserializations, Serializer.Format.GZIP);
            // m_StreamingAssets must be assigned, or this line throws; only an identical full path
            // string produces a matching hash later.
            m_PrebuiltPathHashes = new HashSet<int>(m_StreamingAssets.prebuiltRobots.Select(a => a.fullPath.GetHashCode()));
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register(RobotManager.Message.CanSaveChanged, OnCanSaveRobotChanged)
                .Register<SortMethod>(Message.Sort, SetSortMethod)
                .Register<bool>(Message.SetListenToEscapeKey, SetListenToEscapeKey)
                .Register<bool>(Message.SetUploadButtonText, SetUploadButtonText)
                .Register<bool>(RobotManager.Message.EditableChanged, (bool editable)=> {m_LoadButton.interactable = editable;});

            m_Messenger.Register<FileItem>(SteamWorkshop.Message.UpdateCachedMetaData, UpdateCachedMetaData)
                .Register(SteamWorkshop.Message.ReloadFiles, ReloadFiles);

            // Removed again in OnDestroy, so the lock table stops calling into this UI once it is
            // gone.
            Singleton<InventoryManager>.I.partsLockStateTable.onChanged += MarkLockStateSetDirty;

            // Validation only covers one page, so opening a page starts validation for that page.
            if (browser != null) {
                browser.pages.OnPageOpen.AddListener(ValidateRobotsOnPage);
            }
            // Does nothing without a selection; if packaging fails it logs an error, and if it
            // succeeds it opens the folder that holds the exported file.
            m_PackageRobotButton.onClick.AddListener(() => {
                if (m_SelectedItem != null)
                    RobotManager.ExportRobotPackage(m_SelectedItem.path, () => { PlayerLog.Error("-Packaging failed-"); }, (file) => { Application.OpenURL(Path.GetDirectoryName(file)); });
            });
            // This button and the repair button both copy the selected robot's folder; they differ
            // only in the boolean they pass.
            m_PrebuiltButton.onClick.AddListener(() => {
                if (m_SelectedItem != null)
                    RobotManager.CopyFilesToPrebuiltDirectory(Path.GetDirectoryName(m_SelectedItem.path), false);
            });
            m_LorbetorRepairButton.onClick.AddListener(()=> {
                if( m_SelectedItem != null )
                    RobotManager.CopyFilesToPrebuiltDirectory( Path.GetDirectoryName(m_SelectedItem.path), true );
            });
			// Called last, so the cache, queue and listeners set up above already exist when base
			// initialization runs.
			base.Awake();
		}

        /// <summary>
        /// True shows the upload string and false shows the reupload string, written to the first
        /// TextMeshProUGUI found under the upload button.
        /// </summary>
        private void SetUploadButtonText(bool inValue)
        {
            if (inValue)
                m_UploadButton.GetComponentInChildren<TextMeshProUGUI>().text = m_UploadString;
            else
                m_UploadButton.GetComponentInChildren<TextMeshProUGUI>().text = m_ReuploadString;
        }

        /// <summary>
        /// Adds or removes Close as an AltGr key-down listener owned by this object; OnEnable
        /// passes true and OnDisable passes false, so the listener only lives while the UI is
        /// enabled.
        /// </summary>
        private void SetListenToEscapeKey(bool inValue) {
            if (inValue) {
                Singleton<HotKeyManager>.I.AddListener(HotKeyCode.AltGr, HotKeyEvent.Down, Close, this);
            } else {
				Singleton<HotKeyManager>.I.RemoveListener(HotKeyCode.AltGr, HotKeyEvent.Down, Close, this);
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            m_Messenger.Broadcast(Message.EnabledChanged, true);
            // Loading is allowed only while the RobotManager is not processing and there is either
            // no build robot or an editable one.
            m_LoadButton.interactable = !Singleton<RobotManager>.I.isProcessing && (Singleton<RobotManager>.I.buildRobot == null || Singleton<RobotManager>.I.buildRobot.isEditable);
            SetListenToEscapeKey(true);
        }

        protected override void OnDisable() {
            // During teardown the root messenger or the HotKeyManager may already be gone, so each
            // step is guarded.
            if (Messenger.Root)
                m_Messenger.Broadcast(Message.EnabledChanged, false);
            if (Singleton<HotKeyManager>.Exists) {
                SetListenToEscapeKey(false);
            }
            base.OnDisable();
        }

        /// <summary>
        /// Every reload starts again from index 0, then either marks all items valid or validates
        /// again.
        /// </summary>
        protected override void OnReload() {
            m_lastValidatedIndex = 0;
            if (GameSettings.properties.skipRobotValidation.Value) {
                SkipValidation();
            } else {
                ValidateRobots();
            }
        }

        protected override void OnDestroy() {
            // Pending robot data loads are dropped so their callbacks do not run after the UI is
            // destroyed.
            m_RobotDataQueue.Clear();

            if (Singleton<InventoryManager>.Exists)
                Singleton<InventoryManager>.I.partsLockStateTable.onChanged -= MarkLockStateSetDirty;

			base.OnDestroy();
        }

        protected override string GetInitialName() {
            return Singleton<RobotManager>.I.buildRobotName;
        }

        protected override void GetAdditionalFiles(IList<FileBrowser.FileInfo> ioFiles) {
            IReadOnlyList<StreamingAssetPath> assetPaths = m_StreamingAssets.prebuiltRobots;
            // Nothing is added when the manifest has no prebuilt robots.
            if (assetPaths != null && assetPaths.Count > 0) {
                for (int i = 0; i < assetPaths.Count; ++i) {
                    string fullPath = assetPaths[i].fullPath;
                    ioFiles.Add(new FileBrowser.FileInfo(fullPath, File.GetLastWriteTime(fullPath), true, true, false));
                }
            }
        }

        /// <summary>
        /// Metadata arrives asynchronously, and setPreview returns the list item for the path, or
        /// null, in which case nothing more is done. If the item is selected by the time the data
        /// arrives, the large preview, the writable state and the metadata panel are refreshed too,
        /// because the selection may have happened before the data was loaded.
        /// </summary>
        protected override void GetPreview(string inPath, Func<Texture, FileItem> setPreview) {
            m_MetadataCache.Get(inPath, (inData) => {
                FileItem item = setPreview(inData.preview);
                if (item != null) {
                    item.m_LorbetorPreBuiltIcon.gameObject.SetActive(IsPrebuilt(inPath, inData));
                    if (item.isSelected) {
                        SetPreview(inData.preview);
                        m_MetadataUI.SetWritable(!item.readOnly, item.m_LorbetorPreBuiltIcon.gameObject.activeSelf);
                        ShowMetadata(inData, item);
                    }
                }
            });
        }

        /// <summary>
        /// inData is not used; the result depends only on the hash of inPath.
        /// </summary>
        private bool IsPrebuilt(string inPath, RobotMetadata inData) {
            return m_PrebuiltPathHashes.Contains(inPath.GetHashCode());
        }

        /// <summary>
        /// An item that is valid and not deprecated is added to m_ValidRobotPaths and marked valid;
        /// any other item is removed and marked invalid, along with its deprecated flag. The button
        /// state changes only when the item is the current selection. Clearing loading stops
        /// ValidateRobotsOnPage from retrying the item.
        /// </summary>
        private void FinishItemValidation(FileItem inItem, bool isValid, bool isDeprecated = false, bool inBlockUpload = false) {
            if (isValid && !isDeprecated) {
                m_ValidRobotPaths.Add(inItem.path);
                inItem.MakeValid();
            } else {
                m_ValidRobotPaths.Remove(inItem.path);
                inItem.MakeInvalid(isDeprecated);
            }
            inItem.BlockUpload = inBlockUpload;
            if (m_SelectedItem == inItem) {
                SetUploadAndLoadInteractable(!inItem.BlockUpload);
            }
            inItem.loading = false;
        }

        /// <summary>
        /// First copies the scripted flag, workshop and creator ids, description and tags from the
        /// metadata into the item. Validity then comes from the cached part ids, or from the full
        /// robot data when there are none: the robot is valid when none of its parts is locked.
        /// Outside a scripted-robot challenge, deprecated parts make the item invalid and block
        /// upload. Inside one, the item is always valid and deprecated parts only block upload.
        /// </summary>
        private void ValidateItem(FileItem inItem) {
            m_MetadataCache.Get(inItem.path, (inData) => {
                inItem.isScripted = inData.isScripted;
                // Keeps the scripted tag on the metadata in step with its isScripted flag, so the
                // tags copied below show it.
                Guid id = m_ScriptedTag.id;
                if (inData.isScripted) {
                    inData.AddUniqueTag(id);
                }
                else {
                    inData.RemoveTag(id);
                }
                inItem.workshopID = inData.workshopID;
                inItem.creatorID = inData.creatorID;
                inItem.description = inData.description;
                inData.GetTags(inItem.tags);
                // Only writable items that already carry a workshop id are checked against Steam.
                if (inData.workshopID != 0 && !inItem.readOnly && m_steamWorkshop != null) {
                    m_steamWorkshop.CheckIfOnSteam(inItem);
                }
                if (inData.partIds != null) {
                    // For example, part ids {3, 7} with part 7 locked give isValid false.
                    bool isValid = !inData.partIds.Any(GetLockStateSet().IsLocked);

                    // In a scripted challenge, deprecated parts only block upload
                    if (!Playspace.challengeManager.IsCurrentChallengeOfType(ChallengeTag.ScriptedRobot))
                    {
                        bool isDeprecated = HasDeprecatedParts(Singleton<InventoryManager>.I.partsDatabase, inData.partIds);
                        FinishItemValidation(inItem, isValid, isDeprecated, inBlockUpload: isDeprecated);
                    }
                    else
                    {
                        FinishItemValidation(inItem, true, false, inBlockUpload: HasDeprecatedParts(Singleton<InventoryManager>.I.partsDatabase, inData.partIds));
                    }
                } else {
                    // Without cached part ids, the robot file is loaded through the throttled
                    // queue, and the same checks run against each part's hashId.
                    m_RobotDataQueue.Enqueue(inItem.path, new RobotData(), (inDataPath, inRobotData) => {
                        bool isValid = !inRobotData.parts.Any(a => GetLockStateSet().IsLocked(a.hashId));

                        if (!Playspace.challengeManager.IsCurrentChallengeOfType(ChallengeTag.ScriptedRobot))
                        {
                            bool isDeprecated = inRobotData.HasDeprecatedParts(Singleton<InventoryManager>.I.partsDatabase);
                            FinishItemValidation(inItem, isValid, isDeprecated, inBlockUpload: isDeprecated);
                        }
                        else
                        {
                            FinishItemValidation(inItem, true, false, inBlockUpload: inRobotData.HasDeprecatedParts(Singleton<InventoryManager>.I.partsDatabase));
                        }
                    });
                }
            });
        }

        /// <summary>
        /// A part counts as deprecated when its id is not in the database at all, or when its leaf
        /// node exists but is disabled. The method returns at the first such part and returns false
        /// for an empty list.
        /// </summary>
        private bool HasDeprecatedParts(PartsDatabase inDatabase, IReadOnlyList<int> inIDs) {
            foreach (int id in inIDs) {
                PartMetadata metadata = inDatabase.FindAsset(id);
                if (metadata == null) {
                    return true;
                }
                PartMetadataNode node = inDatabase.FindLeaf(d => d.hashId == metadata.hashId, true);
                if (node != null && !node.enabled) {
                    return true;
                }
            }
            return false;
        }

        #region Proper Validation

        private void ValidateRobots() {
            if (m_ValidRobotPaths == null) {
                m_ValidRobotPaths.Clear();
                foreach (FileItem item in browser.items) {
                    item.MarkWaitingForValidation();
                }
            } else {
                // Items already known to be valid are shown as valid at once; all others wait for
                // the page validation that follows.
                foreach (FileItem item in browser.items) {
                    if (m_ValidRobotPaths.Contains(item.path)) {
                        item.MakeValid();
                    } else {
                        item.MarkWaitingForValidation();
                    }
                }
            }
            ValidateRobotsOnPage(browser.pages.pageIndex);
        }

        private void ValidateRobotsOnPage(int inPage) {
            if (GameSettings.properties.skipRobotValidation.Value) {
                return;
            }

            // Any loop still running for an earlier page is cancelled, so only the newly opened
            // page is validated.
            m_ValidateOperation.Cancel();
            // For example, page 2 with 12 items per page covers indices 24 up to 36, and indices
            // past the item count are skipped.
            int baseIndex = inPage * browser.itemsPerPage;

            m_ValidateOperation = Async.For(baseIndex, baseIndex + browser.itemsPerPage, (index) => {
                if (browser.items.Count > index) {
                    // Validate items past the last validated index, or items still flagged as loading.
                    if (index >= m_lastValidatedIndex || browser.items[index].loading) {
                        ValidateItem(browser.items[index]);
                        m_lastValidatedIndex = index + 1;
                    }
                }
            }, AsyncFlags.LowPriority);
        }

        #endregion // Proper Validation

        #region Skip Validation

        /// <summary>
        /// Marks every item valid without touching m_ValidRobotPaths or reading any metadata.
        /// </summary>
        private void SkipValidation() {
            foreach (FileItem item in browser.items) {
                item.MakeValid();
            }
        }

        #endregion // Skip Validation

        protected override string GetFilePath(string inName) {
            return IOUtil.GetRobotPath(inName);
        }

        protected override void Read(string inFile) {
            // When Steam is running and the selection is a read-only workshop robot by the current
            // user with no matching local folder, the player is offered a local copy before
            // loading.
            if (SteamManager.initialized && m_SelectedItem.readOnly && !Directory.Exists(IOUtil.SteamRobotsDirectory + "/" + Path.GetFileNameWithoutExtension(m_SelectedItem.fileName)) && m_SelectedItem.workshopID != 0 && m_SelectedItem.creatorID == SteamManager.GetUserID())
                m_steamWorkshop.AskMakeLocalCopy(Path.GetDirectoryName(m_SelectedItem.path));

            // The load uses the skip-validation setting and whether a scripted-robot challenge is
            // active, then turns the toggle off and broadcasts Load.
            m_MetadataCache.Get(inFile, (inMetadata) => {
                bool skipValidation = GameSettings.properties.skipRobotValidation.Value;
                bool isScripted = Playspace.challengeManager.IsCurrentChallengeOfType(ChallengeTag.ScriptedRobot);
                Singleton<RobotManager>.I.Load(inFile, inMetadata, false, skipValidation, isScripted);
				if ( m_Toggle != null )
					m_Toggle.selectable.isOn = false;
				Messenger.Root.Broadcast(Message.Load);
            });
        }

        protected override bool CanSave(string inFile) {
            return Singleton<RobotManager>.I.canSave;
        }

        private void OnCanSaveRobotChanged(bool inCanSave) {
            ValidateSaveButton();
            // In VR, a stale preview is rendered again whenever the save state changes.
            if (m_Platform == PlatformMode.VR && !validPreview) {
                RenderPreview();
            }
        }

        /// <summary>
        /// Waits until the Save callback fires, ignoring both success flags, then waits one more
        /// frame and broadcasts Saved; if the callback never fires, the coroutine never ends.
        /// </summary>
        protected override IEnumerator Write(string inFile, byte[] inPreviewData, List<Guid> inTags) {
            bool writing = true;
            Singleton<RobotManager>.I.Save(inFile, saveName, inPreviewData, (success, metaSuccess) => {
                writing = false;
            },inTags, m_Description.text);
            while (writing)
                yield return null;

            yield return null;
            Messenger.Root.Broadcast(Message.Saved);
        }

        protected override bool Delete(string inPath) {
            Singleton<RobotManager>.I.Delete(inPath);
			// Each robot lives in its own folder, so that folder is removed once it holds no
			// files; the method always returns true.
			string path = Path.GetDirectoryName(inPath);
			if (Directory.Exists(path) && Directory.GetFiles(path).Length == 0) { Directory.Delete(path); }
			return true;
        }

        protected override void RenderPreview(RenderTexture inTarget) {
            // A preview that cannot be rendered is still marked valid, so the UI does not keep
            // waiting for it.
            if (!Singleton<RobotManager>.I.RenderPreview(inTarget, (_) => MarkPreviewValid())) {
                Debug.LogWarning("[RobotSaveLoadUI] Cannot create preview. RobotManger's build robot is null.");
                MarkPreviewValid();
            }
        }

		protected override void OnSelectionChanged(FileItem inItem) {
            // With no selection, the export buttons are hidden and the metadata panel is cleared;
            // otherwise the buttons follow the showExportButtons setting.
            if (inItem == null) {
				m_PackageRobotButton.gameObject.SetActive(false);
				m_PrebuiltButton.gameObject.SetActive(false);
				m_LorbetorRepairButton.gameObject.SetActive(false);
                ShowMetadata(null);
                return;
			}
			m_PackageRobotButton.gameObject.SetActive(GameSettings.properties.showExportButtons.Value);
			m_PrebuiltButton.gameObject.SetActive(GameSettings.properties.showExportButtons.Value);
			m_LorbetorRepairButton.gameObject.SetActive(GameSettings.properties.showExportButtons.Value);

            m_MetadataUI.SetWritable(!inItem.readOnly, inItem.m_LorbetorPreBuiltIcon.gameObject.activeSelf);
			m_MetadataCache.Get(inItem.path, (inData)=>{
                ShowMetadata(inData, inItem);
            });
		}

        private void ShowMetadata(RobotMetadata inData, FileItem inItem = null) {
            m_MetadataUI.SetMetadata(inData, inItem);
        }

        private void Close() {
            m_Toggle.selectable.isOn = false;
        }

        /// <summary>
        /// Moves each flat file in the old directory into a folder named after the file, inside the
        /// current directory; a file named Bot with any extension ends up in directory/Bot/ under
        /// its own validated name. A file whose destination already exists stays where it is, and
        /// the old directory is deleted only once it is empty.
        /// </summary>
        protected override void CheckOldFiles() {
            if (Directory.Exists(oldDirectory)) {
                if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }
                foreach (string path in Directory.GetFiles(oldDirectory)) {
                    string folder = directory + "/" + IOUtil.ValidateFileName(Path.GetFileNameWithoutExtension(path));
                    if (!Directory.Exists(folder)) { Directory.CreateDirectory(folder); }
                    if (!File.Exists(folder + "/" + IOUtil.ValidateFileName(Path.GetFileName(path)))) { File.Move(path, folder + "/" + IOUtil.ValidateFileName(Path.GetFileName(path))); }
                }
                if (Directory.GetFiles(oldDirectory).Length == 0 && Directory.GetDirectories(oldDirectory).Length == 0) { Directory.Delete(oldDirectory); }
            }
        }

		/// <summary>
		/// Writes the item's workshop id, creator id and description back into the cached metadata
		/// when the Steam workshop reports a change.
		/// </summary>
		private void UpdateCachedMetaData(FileItem inItem) {
            m_MetadataCache.Get(inItem.path, (inData)=>{
                inData.SetWorkshopID(inItem.workshopID, inItem.creatorID);
                inData.SetDescription(inItem.description);
            });
		}

        public Future<bool> Preload(MonoBehaviour inHost) {
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        /// <summary>
        /// Assigns the metadata cache and the browser source, then waits for each existing file's
        /// metadata in turn before completing the future with true.
        /// </summary>
        private IEnumerator PreloadImpl(Future<bool> inFuture) {
            Debug.Log("[Preloader] Preloading Robots");

            m_MetadataCache = Singleton<RobotManager>.I.metadataCache;
            if (browser.source == null) {
                browser.source = this;
            }
            foreach(var file in browser.GetFiles()) {
                string filePath = file.path;
                if (File.Exists(filePath)) {
                    yield return m_MetadataCache.Get(filePath, (inData) => { });
                }
            }
            inFuture.Complete(true);
        }
    }
}
