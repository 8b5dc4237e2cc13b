/*
 * Shows a row of inventory tags, one per InventoryTagData, each placed under a chosen layout
 * group. As each item is filled, its flag is recorded in one of two lookup tables, keyed by part
 * flags or by construct flags, so callers can find the tag that is shown for a given flag.
 */
using System.Collections.Generic;

using Algebraic;
using BeauUtil;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Lorbetor
{
    public class InventoryTagList : ListUI<InventoryTagItem, InventoryTagData>
    {
        #region Inspector

        // The LayoutGroup To parent all the tags to
        [SerializeField]
        private LayoutGroup m_ParentGroup = null;

        #endregion // Inspector

        #region Tables

        // Tables that allow us to access instances by their flags
        private Dictionary<PartFilterFlags, InventoryTagItem> m_PartTable = new Dictionary<PartFilterFlags, InventoryTagItem>();
        /// <summary>
        /// Only items whose data carries a construct flag appear here; part flags go to the other
        /// table.
        /// </summary>
        private Dictionary<ConstructFilterFlags, InventoryTagItem> m_ConstructTable = new Dictionary<ConstructFilterFlags, InventoryTagItem>();

        public IReadOnlyDictionary<PartFilterFlags, InventoryTagItem> partTable
        {
            get
            {
                return m_PartTable;
            }
        }

        public IReadOnlyDictionary<ConstructFilterFlags, InventoryTagItem> constructTable
        {
            get
            {
                return m_ConstructTable;
            }
        }

        #endregion // Tables

        #region Abstract Functions

        // Called to Clear a list item
        protected override void ClearItem(InventoryTagItem inItem)
        {
        }

        // Called when the list item instance is created
        protected override void InitItem(InventoryTagItem inItem)
        {
            // Parenting each new instance under the group's transform lets the LayoutGroup arrange
            // it.
            inItem.transform.SetParent(m_ParentGroup.transform);
        }

        // Called to Populate a list item with the datum data.
        protected override void UpdateItem(InventoryTagItem inItem, InventoryTagData inData)
        {
            // The flags value holds one of two flag types, and Match runs only the branch for the
            // type it holds. Assigning by index overwrites any earlier item with the same flag, so
            // the last item filled with that flag wins.
            inData.flags.Match(
                (PartFilterFlags part) => m_PartTable[part] = inItem,               // Save the mapping of flag to item
                (ConstructFilterFlags cons) => m_ConstructTable[cons] = inItem      // Save the mapping of flag to item
            );

            inItem.text.text = inData.title;
            inItem.primaryGraphic.color = inData.primaryColor;
            inItem.secondaryGraphic.color = inData.secondaryColor;
        }
        #endregion // Abstract Functions
    }
}
