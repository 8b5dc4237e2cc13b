/*
 * Lays out list items across pages. Each item's parent is the page holding its index, and
 * PagesControl is sized before the base list populates. Removed items are deactivated and moved
 * under the clear parent, or under this object if there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// UI for displaying item lists with pagination.
	/// </summary>
	public abstract class PagedListUI<ItemT, DataT> : ListUI<ItemT, DataT> where ItemT : Component {
		[SerializeField] int m_ItemsPerPage = 10;
		[SerializeField] PagesControl m_Pages = null;
		[SerializeField] Transform m_ClearParent = null;

		protected int itemsPerPage { get { return m_ItemsPerPage; } }
		public PagesControl pagesControl { get { return m_Pages; } }

		#region ListUI

		/// <summary>
		/// Integer division maps an index to its page. With 10 items per page, index 23 goes on
		/// page 2.
		/// </summary>
		protected override Transform GetItemParentAt(int inIndex) {
			int pageIndex = inIndex / m_ItemsPerPage;
			return m_Pages.GetPage(pageIndex);
		}

		protected override Transform GetClearParent() {
			return m_ClearParent;
		}

		public override void Populate(IEnumerable<DataT> inDataList) {
			if (m_Pages == null) {
				throw new NullReferenceException("Pages UI is null for PagesListUI.");
			}

			// The data is enumerated once here to count it and again by the base Populate, so it
			// must be re-enumerable.
			m_Pages.Clear(m_ClearParent ?? transform);
			int dataListCount = inDataList.Count();
			m_Pages.SetCount(m_ItemsPerPage, dataListCount);

			base.Populate(inDataList);
		}

		/// <summary>
		/// Items not in the list are ignored. A removed item is cleared, hidden and reparented out
		/// of the pages.
		/// </summary>
		public void RemoveItem(ItemT inItem) {
			if (items.Contains(inItem)) {
				ClearItem(inItem);
				inItem.gameObject.SetActive(false);
				inItem.transform.SetParent(m_ClearParent ?? transform);
			}
		}
		#endregion // ListUI
	}
}
