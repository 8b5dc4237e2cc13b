/*
 * Shows files from an IFileBrowserSource as pooled, paged, selectable items. Reload pulls every
 * file from the source, filters by search text (name or tag names) and by the dev, subscription
 * and player flags, sorts, clears the reported selection, sizes the pages, and asks the item view
 * to rebuild. The view then calls GetItem for every slot: displayed files get pooled file items,
 * and the remaining slots on the last page get empty placeholders. RecycleItem returns both kinds
 * to their pools. Preload warms both pools with progress. Delete and unsubscribe buttons confirm
 * through a panel, remove the file, reload the same page and broadcast workshop messages.
 */
using BeauPools;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BeauCast;
using UnityEngine.UI;

namespace Lorbetor {
    public class FileBrowser : MonoBehaviour, IItemViewSource, IPreloader {
        
        public enum SortMethod {
            DateModifiedNewest,
            DateModifiedLatest,
            AplhaDecreasing,
            AplhaIncreasing
        }

        /// <summary>
        /// name is the file name without extension and is used for search and alphabetic sorting;
        /// dev and sub mark categories, and a file with neither counts as a player file.
        /// </summary>
        public struct FileInfo
        {
            public string name;
            public string path;
            public DateTime writeTime;
            public bool readOnly;
            public bool dev;
            public bool sub;

            public FileInfo(string inPath, DateTime inWriteTime, bool inReadOnly, bool isDev = false, bool isSub = false) {
                // For "Saves/bot.json" this gives "bot".
                name = Path.GetFileNameWithoutExtension(inPath);
                path = inPath;
                writeTime = inWriteTime;
                readOnly = inReadOnly;
                dev = isDev;
                sub = isSub;
            }
        }


        public delegate void ItemDelegate(FileItem inItem);
        /// <summary>
        /// Returns whether the file was really removed; when no delegate is set, File.Delete is
        /// used and deletion is assumed.
        /// </summary>
        public delegate bool DeleteFileDelegate(string inPath);
        #region Inspector
        [SerializeField] private ItemView m_View = null;
        [SerializeField] private PagesControl m_Pages = null;
        [SerializeField] private Transform m_PoolRoot = null;
        /// <summary>
        /// Sets both page size and pool sizes.
        /// </summary>
        [SerializeField] private int m_ItemsPerPage = 8;
        [SerializeField] private RectTransform m_EmptyTemplate = null;
        [SerializeField] private FileItem m_ItemTemplate = null;
        [SerializeField] private SelectionToggleGroup m_ToggleGroup = null;
        [SerializeField] private RobotTagLibrary m_TagLibrary = null;
        #endregion
        public PagesControl pages { get { return m_Pages; } }
        public event ItemDelegate onSelectionChanged;
        public DeleteFileDelegate deleteFileDelegate;
        private IFileBrowserSource m_Source;
        private string m_SearchString;
        private PrefabPool<RectTransform> m_EmptyPool;
        private PrefabPool<FileItem> m_ItemPool;
        /// <summary>
        /// Total slots reported to the view: pages times items per page, so it includes empty
        /// placeholders.
        /// </summary>
        private int m_ItemCount;
        
        /// <summary>
        /// Set when a reload is put off because the browser is inactive or its source changed;
        /// cleared at the end of a full Reload.
        /// </summary>
        private bool m_Dirty;

        List<FileInfo> m_AllFiles = new List<FileInfo>();
        List<FileInfo> m_DisplayFiles = new List<FileInfo>();
        List<FileItem> m_Items = new List<FileItem>();

        /// <summary>
        /// These filters apply only when some but not all are on; all on or all off shows every
        /// category when there is no search.
        /// </summary>
        [System.NonSerialized] public bool includeSubscriptions;
        [System.NonSerialized] public bool includeDev;
        [System.NonSerialized] public bool includePlayer;
        [System.NonSerialized] public SortMethod selectedSortMethod;

        public int itemsPerPage { get { return m_ItemsPerPage; } }
        // Source of all information for this view.
        public IFileBrowserSource source {
            get { return m_Source; }
            // Reloads at once only while active; otherwise Reload marks the list dirty.
            set {
                if (m_Source != value) {
                    m_Source = value;
                    m_Dirty = true;
                    if (isActiveAndEnabled) {
                        Reload();
                    }
                }
            }
        }

        /// String to search file name by
        public string searchString {
            get { return m_SearchString; }
            set {
                if (m_SearchString != value) {
                    // Stored lowercased, so matching against lowercased names and tags is
                    // case-insensitive.
                    m_SearchString = IOUtil.ValidateFileName(value?.ToLower());
                    Reload();
                }
            }
        }

        // Message displayed in deletion confirm prompt
        public string deleteMessage { get; set; }

        // Message displayed in workshop unsubscription confirm prompt
        public string unsubscribeMessage { get; set; }

        // Item view
        public ItemView itemView { get { return m_View; } }

        // List of all items
        public IReadOnlyList<FileItem> items { get { return m_Items; } }

        #region Unity Events

        /// <summary>
        /// The pool root is hidden so that idle pooled items never show.
        /// </summary>
        protected virtual void Awake() {
            EnsurePools();

            if (m_View != null) {
                m_View.source = this;
            }
            else {
                Debug.LogWarning("[FileBrowser] Item view is null.");
            }

            if (m_PoolRoot != null) {
                m_PoolRoot.gameObject.SetActive(false);
            }
            else {
                Debug.LogWarning("[FileBrowser] Pool root is null.");
            }

            if (m_ToggleGroup != null) {
                m_ToggleGroup.onSelectionChanged.AddListener(OnToggleGroupChanged);
            }
            else {
                Debug.LogWarning("[FileBrowser] Toggle group is null.");
            }
        }

        #endregion // Unity Events

        #region IPreloader

        int IPreloader.preloadPriority { get { return 0 ; } }
        
        Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
            // Runs PreloadImpl as a routine on the host, and the returned future completes with
            // true when both pools are warmed.
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private IEnumerator PreloadImpl(Future<bool> inFuture) {
            EnsurePools();
            int emptyCap = m_EmptyPool.Capacity;
            // A float, so progress divides fractionally; with 8 items per page the caps are 8 and
            // 128, and after the empties progress is 8/136, about 0.06.
            float totalCap = emptyCap + m_ItemPool.Capacity;

            yield return Async.For(0, m_EmptyPool.Capacity, (i) => {
                int cur = i + 1;
                m_EmptyPool.Prewarm(cur);
                inFuture.SetProgress(cur / totalCap);

            }, AsyncFlags.HighPriority);

            yield return Async.For(0, m_ItemPool.Capacity, (i) => {
                int cur = i + 1;
                m_ItemPool.Prewarm(cur);
                inFuture.SetProgress((emptyCap + cur) / totalCap);

            }, AsyncFlags.HighPriority);

            inFuture.Complete(true);
        }

        #endregion // IPreloader

        /// <summary>
        /// Creates the pools only once, and is called from both Awake and PreloadImpl so whichever
        /// runs first builds them. Empties hold one page, since placeholders only pad a page, while
        /// items hold sixteen pages' worth (128 at 8 per page).
        /// </summary>
        private void EnsurePools() {
            if (m_EmptyPool == null) {
                m_EmptyPool = new PrefabPool<RectTransform>(m_ItemsPerPage, m_EmptyTemplate, m_PoolRoot);
            }

            if (m_ItemPool == null)
            {
                m_ItemPool = new PrefabPool<FileItem>(m_ItemsPerPage * 16, m_ItemTemplate, m_PoolRoot);
            }
        }

        // Clears search string.
        public void ClearSearchString() {
            // Does not reload; the cleared search takes effect at the next Reload.
            m_SearchString = null;
        }

        // Reloads items based on the search string.
        public void Reload(bool inClearSearch = false, int inPage = 0) {
            // The search is cleared before the active check, so even a deferred reload loses it.
            if (inClearSearch) {
                m_SearchString = null;
            }

            // While inactive nothing is rebuilt; the dirty flag records that a reload is owed.
            if (!isActiveAndEnabled) {
                m_Dirty = true;
                return;
            }

            if (source == null) {
                Debug.LogWarning("[FileBrowser] Source is null.");
                return;
            }

            m_AllFiles.Clear();
            m_DisplayFiles.Clear();
            source.GetFiles(m_AllFiles);

            if (String.IsNullOrEmpty(m_SearchString)) {
                // All flags on or all flags off means no category filtering.
                if ((includeDev && includePlayer && includeSubscriptions) || (!includeDev && !includePlayer && !includeSubscriptions)) {
                    m_DisplayFiles.AddRange(m_AllFiles);
                }
                else {
                    foreach (FileInfo file in m_AllFiles) {
                        // The else-if chain adds a file flagged both sub and dev only once.
                        if (file.sub && includeSubscriptions) {
                            m_DisplayFiles.Add(file);
                        }
                        else if (file.dev && includeDev) {
                            m_DisplayFiles.Add(file);
                        }
                        else if (includePlayer && !file.sub && !file.dev) {
                            m_DisplayFiles.Add(file);
                        }
                    }
                }
            }
            else {
                // With a search, a file must match by name or by tag names and then pass the same
                // category checks; with no flag on, every match is shown.
                foreach (FileInfo file in m_AllFiles) {
                    if (file.name.ToLower().Contains(m_SearchString)) {
                        if (file.sub && includeSubscriptions) {
                            m_DisplayFiles.Add(file);
                        }
                        else if (file.dev && includeDev) {
                            m_DisplayFiles.Add(file);
                        }
                        else if (includePlayer && !file.sub && !file.dev) {
                            m_DisplayFiles.Add(file);
                        }
                        else if (!includeDev && !includePlayer && !includeSubscriptions) {
                            m_DisplayFiles.Add(file);
                        }
                    }
                    else {
                        
                        // A file whose name does not match is checked by its tags: tag names are
                        // joined with commas and lowercased, so tags "Fast" and "Red" become
                        // "fast,red" and match "red". The pooled lists are disposed at the end of
                        // the callback.
                        RobotManager.I.metadataCache.Get(file.path, (inData) => {
                            PooledList<Guid> curTags = PooledList<Guid>.Create();
                            inData.GetTags(curTags);

                            PooledList<string> curStrings = PooledList<string>.Create();
                            m_TagLibrary.GetStrings(curTags, curStrings);
                            if ((string.Join(",", curStrings)).ToLower().Contains(m_SearchString)) {
                                if (file.sub && includeSubscriptions) {
                                    m_DisplayFiles.Add(file);
                                }
                                else if (file.dev && includeDev) {
                                    m_DisplayFiles.Add(file);
                                }
                                else if (includePlayer && !file.sub && !file.dev) {
                                    m_DisplayFiles.Add(file);
                                }
                                else if (!includeDev && !includePlayer && !includeSubscriptions) {
                                    m_DisplayFiles.Add(file);
                                }
                            }
                            curTags.Dispose();
                            curStrings.Dispose();
                        });
                        
                    }
                }
            }

            // Newest puts later write times first and Latest earlier ones first; AplhaDecreasing
            // sorts names A to Z and AplhaIncreasing Z to A, using culture-aware string
            // comparison.
            switch (selectedSortMethod) {
                case SortMethod.DateModifiedNewest:
                    m_DisplayFiles.Sort((FileInfo a, FileInfo b) => b.writeTime.CompareTo(a.writeTime));
                    break;

                case SortMethod.DateModifiedLatest:
                    m_DisplayFiles.Sort((FileInfo a, FileInfo b) => a.writeTime.CompareTo(b.writeTime));
                    break;

                case SortMethod.AplhaDecreasing:
                    m_DisplayFiles.Sort((FileInfo a, FileInfo b) => a.name.CompareTo(b.name));                    
                    break;

                case SortMethod.AplhaIncreasing:
                    m_DisplayFiles.Sort((FileInfo a, FileInfo b) => b.name.CompareTo(a.name));
                    break;

            }

            // Items are about to be rebuilt, so listeners are told nothing is selected.
            if (onSelectionChanged != null) {
                onSelectionChanged(null);
            }


            m_Dirty = false;
            // An empty list still gets one page, so the view shows a page of placeholders.
            if (m_DisplayFiles.Count > 0)
            {
                m_Pages.SetCount(m_ItemsPerPage, m_DisplayFiles.Count);
            }
            else {
                m_Pages.count = 1;
            }
            // The page index is set after the count so it refers to the new page range.
            m_Pages.pageIndex = inPage;
            // Emptied here and refilled by GetItem as the view rebuilds, so m_Items only holds
            // items the view has allocated.
            m_Items.Clear();

            // With 10 files on 2 pages of 8 this is 16, so slots 10 to 15 become empty
            // placeholders.
            m_ItemCount = m_Pages.count * m_ItemsPerPage;
            m_View.Reload();
        }

        private void OnEnable() {
        }

        #region IItemViewSource

        int IItemViewSource.GetItemCount() {
            return m_ItemCount;
        }

        ItemViewItemInfo IItemViewSource.GetItem(int index) {
            ItemViewItemInfo info = new ItemViewItemInfo();
            // Slot 9 with 8 per page goes on page 1.
            int page = index / m_ItemsPerPage;

            info.parent = (RectTransform)m_Pages.GetPage(page);
            if (index < m_DisplayFiles.Count) {
                FileItem item = m_ItemPool.Alloc(info.parent);
                item.SetFile(m_DisplayFiles[index]);

                string path = item.path;
                // m_Items and the toggle group are both added to here in the same order, so toggle
                // index i refers to m_Items[i] in OnToggleGroupChanged.
                m_Items.Add(item);

                // The callback looks the item up by path instead of using the captured item, so a
                // preview that arrives after the item was recycled or reused for another file is
                // dropped; it returns the item found, or null.
                source.GetPreview(path, (texture) => {
                    FileItem findItem = FindItem(path);
                    if (findItem != null) {
                        findItem.preview = texture;
                    }
                    return findItem;
                });

                // Pooled items are reused, so these listeners are removed in RecycleItem.
                item.deleteButton.onClick.AddListener(() => { OnDeleteClick(item); });
                item.unsubscribeButton.onClick.AddListener(() => { OnUnsubcribeClick(item); });
                
                // Reset before joining the group, so a reused item does not keep an old selection.
                item.toggle.isOn = false;
                m_ToggleGroup.AddToggle(item.toggle);
                info.itemRect = (RectTransform)item.transform;
                info.userData = item;
                
            }
            else {
                RectTransform emptyItem = m_EmptyPool.Alloc(info.parent);
                info.itemRect = emptyItem;
                info.userData = emptyItem;
            }

            return info;
        }

        void IItemViewSource.RecycleItem(RectTransform itemRect, object userData) {
            // File items carry themselves as user data and placeholders their RectTransform; this
            // undoes what GetItem set up.
            FileItem item = userData as FileItem;
            if(item != null) {
                item.deleteButton.onClick.RemoveAllListeners();
                item.unsubscribeButton.onClick.RemoveAllListeners();
                m_ToggleGroup.RemoveToggle(item.toggle);
                m_ItemPool.Free(item);
            } else {
                m_EmptyPool.Free(itemRect);
            }
        }

        #endregion // IItemViewSource

        #region Deleting

        private void OnDeleteClick(FileItem inItem) {
            if (File.Exists(inItem.path)) {
                // Captured before the prompt opens, for the workshop check after deletion.
                var readOnly = inItem.readOnly;
                if(inItem.workshopID != 0) {
                    Messenger.Root.Broadcast(SteamWorkshop.Message.CheckIfOnSteam, inItem);
                }
                
                // Without a confirm panel nothing is deleted.
                ConfirmPanel panel = ConfirmPanelGetter.current;       
                if(panel == null) {           
                    Debug.Log("[FileBrowser] Current confirm panel is null.");
                    return;
                }
                // Selects the item while the prompt is open.
                inItem.toggle.isOn = true;
                panel.Open((bool confirmed) => {
                    if (confirmed) {
                        bool didDelete = false;
                        if (deleteFileDelegate != null) {
                            didDelete = deleteFileDelegate(inItem.path);
                        }
                        else {
                            didDelete = true;
                            File.Delete(inItem.path);
                        }

                        if (didDelete) {
                            inItem.toggle.isOn = false;
                            // Reloads on the current page so the user stays where they were.
                            int page = m_Pages.pageIndex;
                            Reload(inPage: page);
                            // Only asks the workshop to delete an upload that isn't read-only and
                            // was created by the current Steam user.
                            if (!readOnly && inItem.workshopID != 0 && inItem.creatorID == SteamManager.GetUserID()) {
                                Messenger.Root.Broadcast(SteamWorkshop.Message.DeleteFromWorkshop, inItem.workshopID);
                            }
                        }
                    }
                }, deleteMessage);
            }
            else {
                Debug.Log("[FileBrowser] Cannot delete. File does not exist. " + inItem.path);
            }
        }

        public void OnUnsubcribeClick(FileItem inItem) {
            // Unlike deletion, this does not check that the file exists first and needs a current
            // confirm panel; the unsubscribe broadcast happens only once Steam is initialized.
            ConfirmPanelGetter.current.Open((bool confirmed) => {
                if (confirmed) {
                    bool didDelete = false;
                    if(deleteFileDelegate != null) {
                        didDelete = deleteFileDelegate(inItem.path);
                    } else {
                        didDelete = true;
                        File.Delete(inItem.path);
                    }

                    if (didDelete) {
                        inItem.toggle.isOn = false;
                        int page = m_Pages.pageIndex;
                        Reload(inPage: page);
                        if (SteamManager.initialized) {
                            Messenger.Root.Broadcast(SteamWorkshop.Message.UnsubscribeItem, inItem.workshopID);
                        }
                    }
                }
            }, unsubscribeMessage);
        }

        #endregion // Deleting

        #region Browsing

        // Invoked when selection changes.
        private void OnToggleGroupChanged(IReadOnlyList<int> inSelectedIndexes) {
            if (onSelectionChanged != null) {
                // Only the first selected index is reported; an empty selection reports null.
                onSelectionChanged(inSelectedIndexes.Count == 0 ? null : m_Items[inSelectedIndexes[0]]);
            }
        }

        // Selects a file.
        public bool Select(string inFile) {
            // Matches the full path first, then falls back to matching just the file name, both
            // case-insensitively; only items the view has allocated are searched.
            var itemByPath = m_Items.Find((i) => String.Equals(i.path, inFile, StringComparison.OrdinalIgnoreCase));
            if (itemByPath == null)
            {
                itemByPath = m_Items.Find((i) => String.Equals(Path.GetFileName(i.path), Path.GetFileName(inFile), StringComparison.OrdinalIgnoreCase));
            }
            if (itemByPath != null)
            {
                // The page is switched only when the item was not already selected; the item's
                // parent is its page, as set in GetItem.
                if (!itemByPath.toggle.isOn)
                {
                    itemByPath.toggle.isOn = true;
                    var page = itemByPath.transform.parent;
                    var pageIndex = m_Pages.GetPageIndex(page);
                    m_Pages.pageIndex = pageIndex;
                }
                return true;
            }
            else
            {
                // An unknown file clears the current selection and returns false.
                Deselect();
                return false;
            }
        }

        // Deselects all items.
        public void Deselect() {
            m_ToggleGroup.Deselect();
        }

        // Finds a file browser item given a predicate to match with.
        public FileItem FindItem(Predicate<FileItem> inMatch) {
            return m_Items.Find(inMatch);
        }

        // Finds a file browser item given a file path.
        public FileItem FindItem(string inPath) {
            // Compares paths case-insensitively, as Select does.
            return m_Items.Find((itm) => String.Equals(itm.path, inPath, StringComparison.OrdinalIgnoreCase));
        }
        #endregion // Browsing

        public List<FileInfo> GetFiles()
        {
            m_AllFiles.Clear();
            // Returns the shared internal list unfiltered and unsorted, so the next Reload or
            // GetFiles overwrites what the caller holds.
            source.GetFiles(m_AllFiles);

            return m_AllFiles;
        }
    }
}
