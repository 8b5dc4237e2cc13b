/*
 * Drop-down list that builds on ListUI: an open button shows the item container, and picking an
 * item reports its data and hides the list again. Each time the list opens, every item's valid
 * flag is recomputed from validateItemCallback. While the list is open, a late-update handler
 * closes it on any mouse button press outside the container. All show and hide actions act on one
 * container, m_ListRoot, or the component's own transform when that is unset. Subclasses supply
 * the per-item style through GetItemStyle.
 */
using System;
using System.Collections.ObjectModel;
using BeauUtil.Debugger;
using BeauUtil.Tags;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BeauRoutine;
using BeauUtil;
using UnityEngine.Profiling;
using UpdateDispatching;

namespace Lorbetor
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class PopUpListUI<ItemT, DataT> : ListUI<ItemT, DataT>, ILateUpdateHandler where ItemT : ListItem<DataT>
    {
        [SerializeField] private Button m_OpenButton = null;
        [SerializeField] private Transform m_ListRoot = null;

        /// <summary>
        /// Optional filter that Open calls once per item. With no filter set, every item is marked
        /// valid.
        /// </summary>
        public Func<DataT, Boolean> validateItemCallback;
        protected abstract IListItemStyle GetItemStyle(DataT inData);
        public event Action<DataT> onSelectItem;

        protected virtual void Awake()
        {
            if (m_OpenButton != null)
            {
                m_OpenButton.onClick.AddListener(Open);
            }
            
            // The list starts hidden, and it is only shown through Open.
            GetItemParentAt(0).gameObject.SetActive(false);
        }
        
        void ILateUpdateHandler.OnLateUpdate()
        {
            // Runs only while the list is open. A press of the left, right or middle mouse button
            // outside the container's screen rectangle closes the list.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                Boolean bInside = RectTransformUtility.RectangleContainsScreenPoint((RectTransform)GetItemParentAt(0), Input.mousePosition);
                if (!bInside)
                {
                    Close();
                }
            }
        }

        #region ListUI

        protected override void InitItem(ItemT inItem)
        {
            if (inItem.button != null)
            {
                // The lambda captures this item, so a click always reports the data the item holds
                // at the moment of the click.
                inItem.button.onClick.AddListener(() => OnItemClick(inItem));
            }
        }

        protected override void UpdateItem(ItemT inItem, DataT inData)
        {
            inItem.data = inData;
            // The style is looked up again on every data update, so reused items restyle to match
            // their new data.
            var style = GetItemStyle(inItem.data);
            inItem.SetStyle(style);
        }

        protected override void ClearItem(ItemT inItem)
        {
            // Resetting data to its default keeps a cleared item from reporting stale data if it
            // is clicked.
            inItem.data = default;
        }

        protected override Transform GetItemParentAt(Int32 inIndex)
        {
            // The index is ignored: every item shares one parent, which is also the container that
            // gets shown and hidden.
            return m_ListRoot ?? transform;
        }

        #endregion // ListUI
        
        public void Open()
        {
            GetItemParentAt(0).gameObject.SetActive(true);

            ReadOnlyCollection<ItemT> items = this.items;
            if (validateItemCallback != null)
            {
                // Validity is computed only here, so data changes made while the list is already
                // open do not update it.
                for (Int32 i = 0; i < items.Count; i++)
                {
                    items[i].valid = validateItemCallback(items[i].data);
                }
            }
            else
            {
                for (Int32 i = 0; i < items.Count; i++)
                {
                    items[i].valid = true;
                }
            }

            UpdateContract.RegisterLateUpdate(this);
        }
        
        public void Close()
        {
            GetItemParentAt(0).gameObject.SetActive(false);
            UpdateContract.DeregisterLateUpdate(this);
        }

        private void OnItemClick(ListItem<DataT> inItem)
        {
            // Listeners get the data before the list closes.
            onSelectItem?.Invoke(inItem.data);
            Close();
        }
    
    }
}
