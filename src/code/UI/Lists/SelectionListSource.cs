/*
 * Generic base for paged, pooled selection lists, where a subclass maps data to item views and
 * this class handles pooling, paging and selection. Populate copies and sorts the data, sizes the
 * page control and reloads the item view. The view then calls back through IItemViewSource to
 * allocate, fill and recycle items page by page. Items whose InitItem returns a toggle join the
 * toggle group, and changes in the group's selected indexes are turned back into the matching data
 * entries and reported.
 */
using System.Collections;
using System.Collections.Generic;
using BeauPools;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public abstract class SelectionListSource<ItemT, DataT> : MonoBehaviour, IItemViewSource where ItemT : MonoBehaviour
    {
        [SerializeField] private int m_PoolSize = 16;
        /// <summary>
        /// Used both to size the page control and to map an item index to its page.
        /// </summary>
        [SerializeField] private int m_ItemsPerPage = 6;
        [SerializeField] private ItemView m_ListView = null;
        [SerializeField] private SelectionToggleGroup m_ToggleGroup = null;
        [SerializeField] private PagesControl m_Pages = null;
        [SerializeField] private ItemT m_ItemTemplate = null;
        [SerializeField] private Transform m_PoolRoot = null;
        
        private PrefabPool<ItemT> m_ItemPool;
        private List<DataT> m_DataList = new List<DataT>();
        private List<DataT> m_SelectedData = new List<DataT>();
        /// <summary>
        /// Read-only wrapper over m_SelectedData, built lazily on first use and then reused.
        /// </summary>
        private IReadOnlyList<DataT> m_SelectedDataRO;

        protected abstract UnityEngine.UI.Toggle InitItem(int inIndex, ItemT inItem, DataT inData);
        protected abstract UnityEngine.UI.Toggle ClearItem(ItemT inItem);

        protected abstract void OnToggleSelectionChanged(IReadOnlyList<DataT> inSelectedData);

        public event System.Action<IReadOnlyList<DataT>> onSelectionChanged;

        public IReadOnlyList<DataT> selectedData
            {
                // The wrapper is a live view, so callers that hold it see later selection changes
                // rather than a snapshot.
                get { return m_SelectedDataRO ?? (m_SelectedDataRO = new System.Collections.ObjectModel.ReadOnlyCollection<DataT>(m_SelectedData)); }
            }

        private void Awake()
            {
                // The pool root is switched off so pooled items waiting there stay hidden.
                m_PoolRoot.gameObject.SetActive(false);
                
                m_ListView.source = this;
                // Populate and the item callbacks both use this pool, so they depend on Awake
                // having run.
                m_ItemPool = new PrefabPool<ItemT>(m_PoolSize, m_ItemTemplate, m_PoolRoot, null, true, true);
                if (m_ToggleGroup != null)
                {
                    m_ToggleGroup.onSelectionChanged.AddListener(OnToggleSelectionChanged);
                }
            }

        public void Populate(IEnumerable<DataT> inDataList)
            {
                if (m_ToggleGroup != null)
                {
                    // Selection is cleared first so group indexes from the old data cannot point
                    // into the new list.
                    m_ToggleGroup.Deselect();
                }

                m_DataList.Clear();
                // A null sequence leaves the list empty, so the view gets zero items and the pages
                // are sized for zero.
                if (inDataList != null)
                {
                    m_DataList.AddRange(inDataList);
                    Sort(m_DataList);
                }

                m_Pages.SetCount(m_ItemsPerPage, m_DataList.Count);
                m_ListView.Reload();
            }
        
        protected virtual void Sort(List<DataT> inDataList) { }

        int IItemViewSource.GetItemCount()
            {
                return m_DataList.Count;
            }

        ItemViewItemInfo IItemViewSource.GetItem(int index)
            {
                ItemViewItemInfo item = new ItemViewItemInfo();
                
                // Items are laid out page by page; with 6 per page, index 7 goes on page 1 as its
                // second item.
                int pageIndex = index / m_ItemsPerPage;
                item.parent = (RectTransform) m_Pages.GetPage(pageIndex);
                ItemT egg = m_ItemPool.Alloc(item.parent);
                // The subclass decides whether the item is selectable by returning its toggle, or
                // null.
                UnityEngine.UI.Toggle toggle = InitItem(index, egg, m_DataList[index]);
                if (m_ToggleGroup != null && toggle != null)
                {
                    m_ToggleGroup.AddToggle(toggle);
                }
                item.itemRect = (RectTransform) egg.transform;
                // The item is kept as user data so RecycleItem can get it back without a lookup.
                item.userData = egg;
		
                return item;
            }

        void IItemViewSource.RecycleItem(RectTransform itemRect, object userData)
            {
                ItemT egg = (ItemT) userData;
                UnityEngine.UI.Toggle toggle = ClearItem(egg);
                if (m_ToggleGroup != null && toggle != null)
                {
                    m_ToggleGroup.RemoveToggle(toggle);
                }
		
                // Freed only after the subclass has cleared it and its toggle has left the group.
                m_ItemPool.Free(egg);
            }

        private void OnToggleSelectionChanged(IReadOnlyList<int> inSelectedIndexes)
            {
                m_SelectedData.Clear();

                for(int i = 0; i < inSelectedIndexes.Count; i++)
                {
                    // Group indexes are positions in m_DataList, so they match only the data from
                    // the last Populate.
                    m_SelectedData.Add(m_DataList[inSelectedIndexes[i]]);
                }
                
                if (onSelectionChanged != null)
                {
                    OnToggleSelectionChanged(selectedData);
                    onSelectionChanged(selectedData);
                }
            }

        public void SetSelectedIndexes(ICollection<int> inIndexes)
            {
                if (m_ToggleGroup != null)
                {
                    m_ToggleGroup.SetSelectedIndexes(inIndexes);

                    if (m_ToggleGroup.selectedIndexes.Count != 0)
                    {
                        // Shows the page holding the first selected index; index 13 with 6 per
                        // page opens page 2.
                        int pageIndex = m_ToggleGroup.selectedIndexes[0] / m_ItemsPerPage;
                        m_Pages.pageIndex = pageIndex;
                    }
                }
            }

        public void SetSelectedIndex(int inIndex)
            {
                if (m_ToggleGroup != null)
                {
                    m_ToggleGroup.SetSelectedIndex(inIndex);
                    
                    if (m_ToggleGroup.selectedIndexes.Count != 0)
                    {
                        int pageIndex = m_ToggleGroup.selectedIndexes[0] / m_ItemsPerPage;
                        m_Pages.pageIndex = pageIndex;
                    }
                }
            }
    }
}
