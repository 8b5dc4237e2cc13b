/*
 * Gathers item transforms supplied by an IItemViewSource and parents them under this view, or
 * under a parent the source names. Reload first hands the previous items back, restoring each
 * item's original parent before asking the source to recycle it. It then rebuilds from the
 * source's current count and raises onReload with the new list. m_Slots and m_Items are parallel
 * lists that share indices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Lorbetor
{
    public struct ItemViewItemInfo
    {
        public RectTransform itemRect;
        public RectTransform parent;
        public object userData;

        public ItemViewItemInfo(RectTransform inItemRect, RectTransform inParent, object inUserData)
        {
            itemRect = inItemRect;
            parent = inParent;
            userData = inUserData;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ItemView : MonoBehaviour
    {
        #region Items

        private ReadOnlyCollection<RectTransform> m_ItemsRO = null;

        public ReadOnlyCollection<RectTransform> items
        {
            // The wrapper is built once and views m_Items directly, so it reflects later reloads
            // without being rebuilt.
            get { return m_ItemsRO != null ? m_ItemsRO : (m_ItemsRO = new ReadOnlyCollection<RectTransform>(m_Items)); }
        }

        #endregion // Items

        #region Events

        public event Action<IReadOnlyList<RectTransform>> onReload = null;

        #endregion // Events

        #region Source

        private List<Slot> m_Slots = new List<Slot>();
        private List<RectTransform> m_Items = new List<RectTransform>();

        public IItemViewSource source { get; set; }

        [ContextMenu("Reload")]
        public void Reload()
        {
            if (source == null)
            {
                Debug.LogWarning("[ItemView] No source assigned.");
                return;
            }

            for (int i = 0; i < m_Slots.Count; ++i)
            {
                // Restoring the parent first returns the item to where the source had it; userData
                // is the value the source returned with that item.
                m_Items[i].SetParent(m_Slots[i].originalParent);
                source.RecycleItem(m_Items[i], m_Slots[i].userData);
            }
            m_Slots.Clear();
            m_Items.Clear();

            var trans = (RectTransform)transform;
            {
                int count = source.GetItemCount();
                for (int i = 0; i < count; ++i)
                {
                    var info = source.GetItem(i);
                    m_Slots.Add(new Slot() { userData = info.userData, originalParent = info.itemRect.parent });
                    m_Items.Add(info.itemRect);
                    // Passing false keeps the local position, rotation and scale rather than the
                    // world ones, so the item lays out relative to its new parent.
                    info.itemRect.SetParent((info.parent != null ? info.parent : trans), false);
                }
            }

            if (onReload != null)
                onReload(m_Items);
        }

        #endregion // Source

        #region Types

        private struct Slot
        {
            public object userData;
            public Transform originalParent;
        }

        #endregion // Types
    }
}
