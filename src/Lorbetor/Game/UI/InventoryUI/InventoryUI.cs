/*
 * Builds an inventory panel that preloads one button per enabled asset into a hidden pool and
 * rebuilds the shown asset list whenever the category, subcategory, search, filter or lock states
 * change. Preload must run first, because it fills m_CategoryListUI, which InitViews and
 * ReloadCategories read. Category toggles set m_ParentNode and currentNode, and Reload then fills
 * m_CurrentAssets in unlocked, other-state, locked order. The item view pulls entries page by page
 * through the IItemViewSource members, which move pooled buttons from m_ButtonTable under page
 * transforms and record them in m_PageToButtons so page open and close events reach them.
 */
using System;
using TMPro;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BeauRoutine;
using UnityEngine;
using System.Collections;
using BeauUtil;
using System.Linq;
using UnityEngine.UI;
using BeauPools;
using Lorbetor;
using Algebraic;
using BeauCast;

namespace Lorbetor {
    public abstract class InventoryUI<DatabaseT, AssetNodeT, AssetT, ButtonT, FilterUIT, FilterT, FilterFlagT, FilterItemT> : MonoBehaviour, IPreloader, IItemViewSource, IInventoryUI 
        where DatabaseT : InventoryDatabase<AssetNodeT, AssetT> 
        where AssetNodeT : TreeNode<AssetT>, new()
        where AssetT : InventoryMetadata
        where ButtonT : InventoryButton<ButtonT, AssetT>
        where FilterUIT : InventoryFilterUI<FilterT, FilterFlagT, AssetT, FilterItemT> 
        where FilterT : IInventoryFilter<FilterFlagT, AssetT> 
        where FilterFlagT : Enum
        where FilterItemT : FilterItem<FilterFlagT>
        {
        [Header("Platform")]
        [SerializeField] protected PlatformMode m_PlatformMode;

        [Header("Categories")]
        [SerializeField] protected TextMeshProUGUI m_Title = default;
        [SerializeField] protected Image m_Icon = default;
        [SerializeField] protected CategoryListUI m_CategoryListUI = default;
        [SerializeField] protected CategoryListUI m_SubcategoryListUI = default;

        [Header("Filter")]
        [SerializeField] protected FilterUIT m_FilterUI = default;
        /// <summary>
        /// When true, locked categories are hidden and the lock table is passed to asset queries;
        /// changing it through hideLockedItems triggers ReloadAll.
        /// </summary>
        [SerializeField] protected bool m_HideLockedItems = false;

        [Header("Pages")]
        [SerializeField] private int m_ButtonsPerPage = 4;
        [SerializeField] protected ItemView m_ItemView = default;
        [SerializeField] protected string m_EmptyPageText = "No Parts";
        [SerializeField] protected ButtonT m_ButtonTemplate = default;
        [SerializeField] private BadgeNode m_DummyItemNode = default;
        [SerializeField] private Transform m_DummyItemParent = default;
        [SerializeField] protected PagesControl m_Pages = default;
        [SerializeField] protected Transform m_PoolRoot = default;
        [SerializeField] protected BadgedToggleItem m_Toggle = default;

        /// <summary>
        /// Keyed by asset hashId; holds one button per asset, reused across every reload, and
        /// buttons are only deactivated here, never destroyed.
        /// </summary>
        protected Dictionary<int, ButtonT> m_ButtonTable = new Dictionary<int, ButtonT>();
        /// <summary>
        /// Page index to the buttons currently parented under that page; cleared on each Reload and
        /// refilled as the item view requests items.
        /// </summary>
        protected Dictionary<int, List<ButtonT>> m_PageToButtons = new Dictionary<int, List<ButtonT>>();
        protected List<AssetT> m_CurrentAssets = new List<AssetT>();
        /// <summary>
        /// Entries are only appended, never removed, by the code here.
        /// </summary>
        protected List<int> m_OldFeaturedItems = new List<int>();
        /// <summary>
        /// Top-level category last toggled on; currentNode may instead be one of its subcategories.
        /// </summary>
        protected InventoryCategoryNode m_ParentNode;
        protected PrefabPool<ButtonT> m_ButtonPool;

        /// <summary>
        /// m_CachedParent and m_CachedNode save the selection when a search forces the first
        /// category on, and are restored and cleared when the search becomes empty.
        /// </summary>
        private InventoryCategoryNode m_CachedParent;
        private InventoryCategoryNode m_CachedNode;
        private bool m_ViewsInitialized;
        private Messenger m_Messenger;

        protected abstract DatabaseT database { get; }
        protected InventoryCategoryNode currentNode {
            get;
            private set;
        }
        protected abstract LockStateTable lockStateTable { get; }
        public bool hideLockedItems {
            get {
                return m_HideLockedItems;
            }
            // Reloads only on an actual change, so assigning the current value does nothing.
            set {
                if (m_HideLockedItems != value) {
                    m_HideLockedItems = value;
                    ReloadAll();
                }
            }
        }

        protected abstract bool FilterAsset(IInventoryFilter<FilterFlagT, AssetT> inFilter, AssetT inAsset);
        protected abstract void OnCategoryChanged(CategoryItem inItem);

        /// <summary>
        /// Hooks up the category, filter, lock table and page events; OnDestroy removes the first
        /// three subscriptions.
        /// </summary>
        protected virtual void Awake() {
            m_CategoryListUI.onCategoryChanged += OnCategoryToggle;
            if (m_SubcategoryListUI) {
                m_SubcategoryListUI.onCategoryChanged += OnSubcategoryToggle;
            }

            if (m_FilterUI) {
                m_FilterUI.onFilterChanged += OnFilterChanged;
            }
            lockStateTable.onChanged += OnLockTableChange;
            // Deactivating the pool root hides every button parented under it without disabling
            // each one.
            m_PoolRoot.gameObject.SetActive(false);

            m_Pages.OnPageOpen.AddListener(OnPageOpen);
            m_Pages.OnPageClose.AddListener(OnPageClose);

            m_Messenger = Messenger.Require(this)
                .Register(InventoryManager.Message.ReloadAllInventories, ReloadAll)
                .Register<InventoryMetadata>(ChallengeManager.Message.Cmd_SetOldFeaturedItems, SetOldFeaturedItems);
        }

        /// <summary>
        /// Ignores metadata from other inventories and assets without a button, and marks only the
        /// button's own node as featured.
        /// </summary>
        private void SetOldFeaturedItems(InventoryMetadata inMeta) {
            if (inMeta.inventoryId == database.inventoryId) {
                ButtonT button;
                if (m_ButtonTable.TryGetValue(inMeta.hashId, out button)) {
                    button.node.SetNonPropogatingBadge(BadgeID.Featured, true);
                    m_OldFeaturedItems.Add(inMeta.hashId);
                }
                    
            }
        }

        protected virtual void OnEnable() {
            InitViews();
        }

        /// <summary>
        /// Uses the toggle when one is assigned so its own on/off handling applies; otherwise
        /// activates the panel directly.
        /// </summary>
        public void SetVisible(bool inVisible) {
            if(m_Toggle != null) {
                m_Toggle.selectable.isOn = inVisible;
            } else {
                gameObject.SetActive(inVisible);
            }
        }

        private void OnDestroy() {
            if (m_CategoryListUI) {
                m_CategoryListUI.onCategoryChanged -= OnCategoryToggle;
            }

            if (m_SubcategoryListUI) {
                m_SubcategoryListUI.onCategoryChanged -= OnSubcategoryToggle;
            }

            if (m_FilterUI) {
                m_FilterUI.onFilterChanged -= OnFilterChanged;
            }
            if(InventoryManager.Exists) {
                lockStateTable.onChanged -= OnLockTableChange;
            }
            
        }

        #region IPreloader

        int IPreloader.preloadPriority => 0;

        /// <summary>
        /// The returned future is linked to the routine started on inHost and completes with true
        /// once every button has been created.
        /// </summary>
        Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
            Future<bool> future = Future.Create<bool>();
            future.LinkTo(Routine.Start(inHost, PreloadImpl(future)));
            return future;
        }

        private IEnumerator PreloadImpl(Future<bool> inFuture) {
            yield return InitializeButtons(inFuture);
            inFuture.Complete(true);
        }

        #endregion

        /// <summary>
        /// Dedupes the assets so each hashId maps to one instance, attaches a dummy badge node
        /// under each category's badge node, then creates buttons over frames. Progress is i /
        /// count, so with 10 assets it reaches 0.9 on the last item and the future's completion
        /// marks the end.
        /// </summary>
        protected virtual IEnumerator InitializeButtons(Future<bool> inFuture) {
            List<InventoryCategoryNode> categories = new List<InventoryCategoryNode>();
            List<AssetT> assets = new List<AssetT>();
            database.FindEnabledCategories(categories, InventoryManager.GetAssetPlatform(m_PlatformMode));
            database.FindEnabledAssets(assets, InventoryManager.GetAssetPlatform(m_PlatformMode));
            assets = assets.Distinct().ToList();
            if (m_CategoryListUI != null && database != null) {
                m_CategoryListUI.Populate(categories, m_PlatformMode, database.inventoryId);
            }
            yield return Async.ForEach(m_CategoryListUI.items, (cat) => {
                GameObject.Instantiate(m_DummyItemNode, m_DummyItemParent).parent = cat.badgeNode;
            });
            yield return Async.ForEach(assets, (i, asset) => {
                // Created under the hidden pool root, so the button stays invisible until
                // AllocButton moves it onto a page.
                m_ButtonTable[asset.hashId] = GameObject.Instantiate(GetTemplateButton(asset), m_PoolRoot);
                m_ButtonTable[asset.hashId].Init(asset, m_PlatformMode, OnSpawnButtonInteraction);
                inFuture.SetProgress((float)i / assets.Count);
            }); 
        }

        /// <summary>
        /// Override to pick a different template per asset; every button is cloned from this
        /// result.
        /// </summary>
        protected virtual ButtonT GetTemplateButton(AssetT asset) {
            return m_ButtonTemplate;
        }

        /// <summary>
        /// Runs once per instance even though OnEnable and Reload both call it; it points the item
        /// view at this source before the first category selection triggers a reload.
        /// </summary>
        protected void InitViews() {
            if (m_ViewsInitialized) {
                return;
            }
            m_ViewsInitialized = true;
            m_ItemView.source = this;
            if (m_FilterUI)
                m_FilterUI.Clear(false);
            ReloadCategories();
        }

        /// <summary>
        /// Hides locked categories only when hiding is on, then chooses the category to select.
        /// Among active items after the first, it picks the one matching m_ParentNode, or the first
        /// one when m_ParentNode is null. If none matches, it falls back to the first active item,
        /// including the first. Example: with no parent and items [first, A hidden, B], B is
        /// chosen. The choice is then applied by calling OnCategoryToggle directly instead of
        /// relying on the toggle event.
        /// </summary>
        public void ReloadCategories() {
            ReadOnlyCollection<CategoryItem> categories = m_CategoryListUI.items;
            CategoryItem firstSelected = null;
            foreach(CategoryItem item in categories) {
                var isLocked = lockStateTable.GetState(((InventoryCategory)item.databaseNode.data).hashId) == LockState.Locked;
                isLocked &= m_HideLockedItems;
                item.gameObject.SetActive(!isLocked);
            }

            foreach (CategoryItem item in categories.Skip(1).Where((a) => { return a.gameObject.activeSelf; })) {
                if (m_ParentNode == item.databaseNode || m_ParentNode == null) {
                    firstSelected = item;
                    break;
                }
            }
            if (firstSelected == null && categories.Count != 0) {
                firstSelected = categories.FirstOrDefault((a) => { return a.gameObject.activeSelf; });
            }
            if (firstSelected != null) {
                firstSelected.selectable.isOn = true;
                firstSelected.ValidateItem();
                OnCategoryToggle(firstSelected);
            }
        }

        /// <summary>
        /// Both branches can run; while active with hiding off, a lock change leaves the current
        /// list as it is.
        /// </summary>
        private void OnLockTableChange() {
            if (m_HideLockedItems) {
                ReloadAll();
            }
            if (!isActiveAndEnabled) {
                Reload();
            }
        }

        /// <summary>
        /// ReloadCategories reloads through OnCategoryToggle and SetCategory when it changes the
        /// parent, so a second Reload is needed only when the parent stayed the same.
        /// </summary>
        public void ReloadAll() {
            InventoryCategoryNode currParent = m_ParentNode;
            this.ReloadCategories();
            // only reload if nothing changed
            if (currParent == m_ParentNode) {
                Reload();
            }
        }

        /// <summary>
        /// Does nothing until a database and a current node exist. A non-empty search or
        /// non-default filter always passes the lock table to the query; otherwise the lock table
        /// is passed only when locked items are hidden.
        /// </summary>
        private void Reload() {
            if (database == null || currentNode == null) {
                return;
            }
            InitViews();
            AssetPlatformMode platformMode = InventoryManager.GetAssetPlatform(m_PlatformMode);
            using (var assets = PooledList<AssetT>.Create()) {
                if (m_FilterUI &&
                    (!String.IsNullOrEmpty(m_FilterUI.search) || !m_FilterUI.IsFilterDefault())) {
                    Predicate<AssetT> isAssetOneOfFilter = (asset) => { return this.FilterAsset(m_FilterUI.filter, asset); };
                    database.FindEnabledAssets(assets, m_FilterUI.search, isAssetOneOfFilter, platformMode, lockStateTable, currentNode);
                } else {
                    var lockState = m_HideLockedItems ? lockStateTable : Option<LockStateTable>.None;
                    database.FindEnabledAssets(assets, platformMode, lockState, currentNode);
                }
                // These queries are lazy and run in the foreach below, inside the using block,
                // before the pooled list is released. Any state other than Unlocked or Locked
                // counts as the middle group, so states [Locked, Unlocked, other] become
                // [Unlocked, other, Locked].
                IEnumerable<AssetT> unlocked = assets.Where((a) => { return lockStateTable.GetState(a) == LockState.Unlocked; });
                IEnumerable<AssetT> sale = assets.Where((a) => { return lockStateTable.GetState(a) != LockState.Unlocked && lockStateTable.GetState(a) != LockState.Locked; });
                IEnumerable<AssetT> locked = assets.Where((a) => { return lockStateTable.GetState(a) == LockState.Locked; });
                m_CurrentAssets.Clear();
                foreach (AssetT asset in unlocked.Concat(sale).Concat(locked)) {
                    m_CurrentAssets.Add(asset);
                }
            }
            // An empty result still gets one page, so the page control never has zero pages.
            if (m_CurrentAssets.Count > 0) {
                m_Pages.SetCount(m_ButtonsPerPage, m_CurrentAssets.Count);
            } else {
                m_Pages.count = 1;
            }
            // The page map is cleared before the item view reload so GetItem can rebuild it;
            // buttons recycled during that reload find no entry and are simply freed.
            m_Pages.pageIndex = 0;
            m_PageToButtons.Clear();
            m_ItemView.Reload();
            // Page 0 is opened by hand because setting pageIndex here is not relied on to raise
            // OnPageOpen.
            OnPageOpen(0);
        }

        #region IItemViewSource

        int IItemViewSource.GetItemCount() {
            return m_CurrentAssets.Count;
        }

        /// <summary>
        /// Index 5 with 4 buttons per page gives page 1, so its button is parented under that page
        /// and recorded against page 1.
        /// </summary>
        ItemViewItemInfo IItemViewSource.GetItem(int index) {
            ItemViewItemInfo info = new ItemViewItemInfo();
            int pageIndex = index / m_ButtonsPerPage;
            info.parent = (RectTransform)m_Pages.GetPage(pageIndex);
            var button = AllocButton(m_CurrentAssets[index], info.parent);
            AddButtonToPage(button, pageIndex);
            info.itemRect = (RectTransform)button.transform;
            info.userData = button;
            return info;
        }

        /// <summary>
        /// userData that is not a ButtonT is ignored and leaves the page map untouched.
        /// </summary>
        void IItemViewSource.RecycleItem(RectTransform itemRect, object userData) {
            ButtonT button = userData as ButtonT;
            if (button != null) {
                RemoveFromPage(button);
                FreeButton(button);
            }
        }

        #endregion

        private void AddButtonToPage(ButtonT inButton, int inPageIndex) {
            if (!m_PageToButtons.ContainsKey(inPageIndex)) {
                m_PageToButtons[inPageIndex] = new List<ButtonT>();
            }
            m_PageToButtons[inPageIndex].Add(inButton);
        }

        /// <summary>
        /// Finds the page from the button's current parent, so it must run before FreeButton moves
        /// the button back to the pool root.
        /// </summary>
        private void RemoveFromPage(ButtonT inButton) {
            int pageIndex = m_Pages.GetPageIndex(inButton.transform.parent);
            if (m_PageToButtons.ContainsKey(pageIndex)) {
                m_PageToButtons[pageIndex].Remove(inButton);
            }
        }

        private void OnPageOpen(int index) {
            OnPage(index, (a) => a.OnPageOpen());
        }

        private void OnPageClose(int index) {
            OnPage(index, (a) => a.OnPageClose());
        }

        /// <summary>
        /// Pages that have no allocated buttons are skipped without error.
        /// </summary>
        private void OnPage(int index, Action<ButtonT> inOnPage) {
            if (!m_PageToButtons.ContainsKey(index)) {
                return;
            }
            m_PageToButtons[index].ForEach(inOnPage);
        }

        /// <summary>
        /// Creates a button on demand for assets missed by preloading, then activates it and moves
        /// it under the page.
        /// </summary>
        protected virtual ButtonT AllocButton(AssetT inMetaData, Transform inParent) {
            int hash = inMetaData.hashId;
            if (!m_ButtonTable.ContainsKey(hash)) {
                var newButton = GameObject.Instantiate(GetTemplateButton(inMetaData), m_PoolRoot);
                m_ButtonTable[hash] = newButton;
                m_ButtonTable[hash].Init(inMetaData, m_PlatformMode, OnSpawnButtonInteraction);
            }
            ButtonT button = m_ButtonTable[hash];
            button.gameObject.SetActive(true);
            button.transform.SetParent(inParent);
            return button;
        }

        /// <summary>
        /// The button stays in m_ButtonTable; it is only cleaned up, reparented to the hidden pool
        /// root and deactivated.
        /// </summary>
        protected virtual void FreeButton(ButtonT inButton) {
            inButton.CleanUp();
            inButton.transform.SetParent(m_PoolRoot, false);
            inButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// On desktop the button becomes a placement tool; otherwise the part spawns in the
        /// button's current hand, switching the VR player to select mode first when that hand is a
        /// VRHandBase with its attachment locked.
        /// </summary>
        private void OnSpawnButtonInteraction(ButtonT inPartButton) {
            if (m_PlatformMode == PlatformMode.Desktop) {
                PlayerManager.desktopPlayer.tool = new PlaceTool(inPartButton);
            } else {
                if (inPartButton.currentHand.attachmentLocked && inPartButton.currentHand is VRHandBase) {
                    PlayerManager.vrPlayer.toolMode = VRToolMode.Select;
                }
                inPartButton.Spawn(inPartButton.currentHand);
            }
        }

        /// <summary>
        /// Linear search returning the first item whose display name matches exactly, or null.
        /// </summary>
        public CategoryItem GetToggleForCategoryName(string inName) {
            ReadOnlyCollection<CategoryItem> categories = m_CategoryListUI.items;
            for (int i = 0; i < categories.Count; i++) {
                if (categories[i].databaseNode.data.displayName == inName) {
                    return categories[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Makes the parent node itself current first; the subcategory list is shown only for more
        /// than one child. Turning its first item on then lets OnSubcategoryToggle move currentNode
        /// to that child, and with one child or none the parent stays current.
        /// </summary>
        private void OnCategoryToggle(CategoryItem inToggle) {
            m_ParentNode = inToggle.databaseNode;
            SetCategory(inToggle);
            var subcategories = inToggle.GetChildren<DatabaseT, AssetNodeT, AssetT>(this.database, InventoryManager.GetAssetPlatform(m_PlatformMode));
            if (m_SubcategoryListUI) {
                if (subcategories != null && subcategories.Count > 1) {
                    m_SubcategoryListUI.gameObject.SetActive(true);
                    m_SubcategoryListUI.Populate(subcategories, m_PlatformMode, database.inventoryId);
                    m_SubcategoryListUI.items[0].selectable.isOn = true;
                } else {
                    m_SubcategoryListUI.gameObject.SetActive(false);
                }
            }
            if (m_Title) {
                m_Title.text = inToggle.databaseNode.data.displayName;
            }
            if (m_Icon) {
                m_Icon.sprite = inToggle.databaseNode.data.icon;
            }
        }

        private void OnSubcategoryToggle(CategoryItem inItem) {
            SetCategory(inItem);
        }

        /// <summary>
        /// Reselecting the current node is a no-op, so toggles that fire again do not reload.
        /// Reload runs before OnCategoryChanged, so subclasses see m_CurrentAssets already rebuilt.
        /// </summary>
        protected virtual void SetCategory(CategoryItem inItem) {
            if (inItem.databaseNode == currentNode) {
                return;
            }
            if (m_FilterUI && inItem.databaseNode.id != 1) {
                m_FilterUI.ClearSearch(false);
            }
            if (inItem == null) {
                currentNode = m_ParentNode;
            } else {
                currentNode = inItem.databaseNode;
            }
            Reload();
            OnCategoryChanged(inItem);
        }

        /// <summary>
        /// With search text and the first category off, the selection is saved and the first
        /// category is turned on, whose toggle event performs the reload. When the search clears, a
        /// saved selection that differs from the current one is restored by turning on the parent
        /// and then the child, and the cache is cleared; otherwise the list simply reloads.
        /// </summary>
        private void OnFilterChanged(FilterT inFilter, string inSearch) {
            if (!string.IsNullOrEmpty(inSearch)) {
                CategoryItem featuredToggle = m_CategoryListUI.items[0];
                if (featuredToggle.selectable.isOn) {
                    Reload();
                } else {
                    m_CachedParent = m_ParentNode;
                    m_CachedNode = currentNode;
                    featuredToggle.selectable.isOn = true;
                }
            } else {
                if (m_CachedNode == currentNode || m_CachedNode == null) {
                    Reload();
                } else {
                    if (m_CachedNode != null) {
                        CategoryItem parent = FindCategoryItem(m_CachedParent);
                        if (parent != null) {
                            parent.selectable.isOn = true;
                        }
                        CategoryItem child = FindCategoryItem(m_CachedNode);
                        if (child != null) {
                            child.selectable.isOn = true;
                        }
                        m_CachedNode = null;
                        m_CachedParent = null;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the top list first, then the subcategory list, and returns null when neither
        /// holds the node.
        /// </summary>
        protected CategoryItem FindCategoryItem(InventoryCategoryNode inNode) {
            Option<CategoryItem> category = m_CategoryListUI.FindItem((it) => it.databaseNode == inNode, false);
            if (!category.IsSome() && m_SubcategoryListUI != null) {
                category = m_SubcategoryListUI.FindItem((it) => it.databaseNode == inNode, false);
            }
            return category.Match((a) => { return a; }, (_) => { return null; });
        }
    }
}
