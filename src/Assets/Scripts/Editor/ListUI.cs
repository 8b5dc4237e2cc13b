/*
 * Builds a pooled UI list that maps a sequence of data onto reused copies of a template component.
 * Populate walks the data and reuses earlier instances by index. It creates new instances only
 * when the pool runs short, and hides and parks any surplus. Subclasses supply InitItem (once per
 * created instance), UpdateItem (for each data item on every populate) and ClearItem (for each
 * surplus instance). m_AllItems is the whole pool, and m_ActiveItems is the front part of it that
 * is currently shown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Lorbetor
{
    public abstract class ListUI<ItemT, DataT> : MonoBehaviour where ItemT : UnityEngine.Component
    {
        public event System.Action OnPopulate;

        private List<ItemT> m_AllItems = new List<ItemT>();
        protected List<ItemT> m_ActiveItems = new List<ItemT>();

        [SerializeField]
        private ItemT m_ItemTemplate;

        [SerializeField]
        private GameObject m_EmptyListPlaceholder;

        private ReadOnlyCollection<ItemT> m_ItemsReadOnly;

        public ReadOnlyCollection<ItemT> items
        {
            get
            {
                if (m_ItemsReadOnly == null)
                {
                    // The wrapper is built once and views m_ActiveItems directly, so anyone
                    // holding items sees the results of later Populate calls.
                    m_ItemsReadOnly = new ReadOnlyCollection<ItemT>(m_ActiveItems);
                }
                return m_ItemsReadOnly;
            }
        }

        public int itemCount
        {
            get { return m_ActiveItems.Count; }
        }

        protected abstract void InitItem(ItemT inItem);

        protected abstract void UpdateItem(ItemT inItem, DataT inData);

        protected abstract void ClearItem(ItemT inItem);

        protected virtual Transform GetItemParentAt(int inIndex) {
            return m_ItemTemplate.transform.parent;
        }

        protected virtual Transform GetClearParent() {
            return m_ItemTemplate.transform.parent;
        }

        public virtual void Populate(IEnumerable<DataT> inDataList)
        {
            if (m_ItemTemplate == null)
            {
                Debug.LogWarning("[ListUI] m_itemTemplate was null");
                return;
            }

            // The template is kept inactive so it is never shown as an entry. Clones copy its
            // inactive state and are switched on below.
            if (m_ItemTemplate.gameObject.activeSelf)
            {
                m_ItemTemplate.gameObject.SetActive(false);
            }

            // Only the active list is rebuilt here; m_AllItems keeps every instance created so
            // far. A null data list counts as empty, so every pooled item is cleared and the
            // placeholder is shown.
            m_ActiveItems.Clear();

            int index = 0;

            if (inDataList != null)
            {
                foreach (DataT data in inDataList)
                {
                    Transform parent = GetItemParentAt(index);

                    // create item if we don't have it
                    if (index >= m_AllItems.Count)
                    {
                        // The clone is still inactive when InitItem runs, so its components have
                        // not had Awake called yet at that point.
                        ItemT itemCream = Instantiate(m_ItemTemplate, parent);
                        InitItem(itemCream);
                        m_AllItems.Add(itemCream);
                    }
                    // reparent item if necessary
                    else if (parent != m_AllItems[index].transform.parent)
                    {
                        // Subclasses can return a different parent per index, so a reused instance
                        // is moved without keeping its world position.
                        m_AllItems[index].transform.SetParent(parent, false);
                    }

                    m_AllItems[index].gameObject.SetActive(true);
                    m_ActiveItems.Add(m_AllItems[index]);

                    UpdateItem(m_AllItems[index], data);

                    index++;
                }
            }

            // Example: with 5 pooled items and 3 data entries, items 0 to 2 are updated and items
            // 3 and 4 are cleared, hidden and moved to GetClearParent. A later call with 7 entries
            // reuses all 5 and instantiates 2 more.
            for (; index < m_AllItems.Count; ++index)
            {
                ClearItem(m_AllItems[index]);
                m_AllItems[index].gameObject.SetActive(false);
                m_AllItems[index].transform.SetParent(GetClearParent(), false);
            }

            if(m_EmptyListPlaceholder != null)
            {
                m_EmptyListPlaceholder.gameObject.SetActive(m_ActiveItems.Count == 0);
            }

            OnPopulate?.Invoke();
        }

        public ItemT FindItem(System.Predicate<ItemT> match)
        {
            return m_ActiveItems.Find(match);
        }
    }
}
