/*
 * Fills a virtualized ItemView with the hotkey bindings from the default hotkey database, grouped
 * under category headers. Reload flattens the categories into one row sequence, with a header row
 * followed by one row per hotkey, and records each header's row. GetItem maps a row back to a
 * header or an item, drawing both from prefab pools, and RecycleItem returns them. A reset button
 * asks for confirmation and then resets all hotkeys.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using BeauUtil;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class KeyBindingsUI : MonoBehaviour, IItemViewSource
    {
        /// <summary>
        /// One group in the flattened list: row is the index of its header row, and its hotkeys
        /// occupy the rows right after it.
        /// </summary>
        public class Category
        {
            public Int32 row;
            public DatabaseCategory data;
            public List<HotKeyMetadata> hotKeys = new List<HotKeyMetadata>();
        }

        #region Inspector

        [SerializeField] private ItemView m_ListView;
        [SerializeField] private HotKeyItem m_ItemTemplate;
        [SerializeField] private TextMeshProUGUI m_HeaderTemplate;
        [SerializeField] private Transform m_PoolRoot;
        [SerializeField] private Button m_ResetButton;
        [SerializeField] private TMP_Text m_ResetButtonText;

        [SerializeField] private KeyCodeNames m_Names;
        [SerializeField] private LocalizedString m_ResetTitle;
        [SerializeField] private LocalizedString m_ResetMessage;

        #endregion // Inspector

        private PrefabPool<TextMeshProUGUI> m_HeaderPool;
        private PrefabPool<HotKeyItem> m_ItemPool;
        private List<Category> m_Categories = new List<Category>();
        private Int32 m_RowCount;

        #region Unity Events

        private void Awake()
        {
            m_ListView.source = this;

            // Pooled objects sit under an inactive root so idle instances stay hidden.
            m_PoolRoot.gameObject.SetActive(false);
            m_HeaderPool = new PrefabPool<TextMeshProUGUI>(8, m_HeaderTemplate, m_PoolRoot);
            m_ItemPool = new PrefabPool<HotKeyItem>(80, m_ItemTemplate, m_PoolRoot);

            Pool.Prewarm(m_HeaderPool);
            Pool.Prewarm(m_ItemPool);
        }

        private void Start()
        {
            // Runs in Start, after Awake has set up the pools and the list source.
            Reload();
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so the listener is never added twice across
            // enable cycles.
            m_ResetButton.onClick.AddListener(OnResetClick);
            m_ResetButtonText.text = m_ResetTitle;
        }

        private void OnDisable()
        {
            if (m_ResetButton)
            {
                m_ResetButton.onClick.RemoveListener(OnResetClick);
            }
        }

        #endregion // Unity Events

        private void Reload()
        {
            m_Categories.Clear();

            HotKeysDatabase defaultHotKeys = GameSettings.defaultHotKeys;

            m_RowCount = 0;

            using (PooledList<DatabaseCategoryNode> cats = PooledList<DatabaseCategoryNode>.Create())
            {
                defaultHotKeys.GetChildBranches(cats);

                for (Int32 catIndex = 0; catIndex < cats.Count; catIndex++)
                {
                    Category cat = new Category();
                    cat.row = m_RowCount;
                    cat.data = cats[catIndex].data;
                    defaultHotKeys.FindLeafData(cat.hotKeys, false, cats[catIndex]);
                    m_Categories.Add(cat);

                    // Each category takes one header row plus its hotkeys; with categories of 3
                    // and 2 keys, the headers land on rows 0 and 4 and m_RowCount ends at 7.
                    m_RowCount += cat.hotKeys.Count + 1;
                }
            }
            m_ListView.Reload();
        }

        #region IItemViewSource

        Int32 IItemViewSource.GetItemCount()
        {
            return m_RowCount;
        }

        ItemViewItemInfo IItemViewSource.GetItem(Int32 row)
        {
            ItemViewItemInfo itemViewInfo = default(ItemViewItemInfo);

            // Skips categories whose header lies above the row. Stopping on an equal row means a
            // header; otherwise the row belongs to the category before. In the 3-and-2 example,
            // row 4 stops at category 1 and is its header, while row 5 runs past both, so catIndex
            // is 2 and the item is category 1's entry 5 - (4 + 1) = 0.
            Int32 catIndex = 0;
            while (catIndex < m_Categories.Count && m_Categories[catIndex].row < row) ++catIndex;

            if (catIndex < m_Categories.Count && m_Categories[catIndex].row == row)
            {
                TextMeshProUGUI header = m_HeaderPool.Alloc(m_ListView.transform);

                header.text = m_Categories[catIndex].data.displayName;

                itemViewInfo.parent = null;
                itemViewInfo.itemRect = header.rectTransform;
                itemViewInfo.userData = header;
            }
            else
            {
                HotKeyItem item = m_ItemPool.Alloc(m_ListView.transform);
                Category category = m_Categories[catIndex - 1];
                Int32 categoryRow = row - (category.row + 1);

                // Init runs only when the offset falls within the category's hotkey list.
                if (categoryRow >= 0 && categoryRow < category.hotKeys.Count)
                {
                    HotKeyMetadata metadata = category.hotKeys[categoryRow];
                    HotKeyProperty hotKeyProperty = Singleton<HotKeyManager>.I.GetProperty(metadata.hotKey.code);

                    item.Init(hotKeyProperty, metadata, m_Names, category, categoryRow);
                }

                itemViewInfo.parent = null;
                itemViewInfo.itemRect = (RectTransform)item.transform;
                itemViewInfo.userData = item;
            }

            return itemViewInfo;
        }

        void IItemViewSource.RecycleItem(RectTransform item, System.Object userData)
        {
            // userData holds whatever GetItem stored, so its type tells which pool the object came
            // from; items are cleared before going back.
            if (userData is HotKeyItem)
            {
                HotKeyItem hotKeyItem = (HotKeyItem)userData;

                hotKeyItem.Clear();
                m_ItemPool.Free(hotKeyItem);
            }
            else if (userData is TextMeshProUGUI)
            {
                TextMeshProUGUI headerItem = (TextMeshProUGUI)userData;
                m_HeaderPool.Free(headerItem);
            }
        }

        private void OnResetClick()
        {
            var currentConfirmPanel = ConfirmPanelGetter.current;

            // Without a confirm panel, the reset is skipped and only logged.
            if (currentConfirmPanel == null)
            {
                Debug.Log("[KeyBindingUI] Current confirm panel is null.");
                return;
            }

            currentConfirmPanel.Open(x => {
                if (x)
                {
                    GameSettings.ResetHotKeys();
                }
            }, m_ResetMessage);
        }
        #endregion // IItemViewSource
    }
}
