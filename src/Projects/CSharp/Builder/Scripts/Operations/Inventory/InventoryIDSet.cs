/*
 * Serialized list of string ids within one inventory, used for membership tests.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Some assets of one inventory, by id.
    /// </summary>
    [Serializable]
    public class InventoryIDSet
    {
        [SerializeField] private InventoryID m_InventoryId = InventoryID.Parts;
        [SerializeField] private string[] m_Ids = new string[0];

        public InventoryID inventoryId { get { return m_InventoryId; } }

        public string[] ids { get { return m_Ids; } }

        /// <summary>
        /// If the asset is in the set.
        /// </summary>
        public bool Contains(IInventoryMetadata inMetadata)
        {
            // Matches only when the inventory is the same and the exact id string is in the array;
            // null metadata is never contained. Example: a Props asset whose id is listed in a
            // Parts set is not contained.
            return inMetadata != null && inMetadata.inventoryId == m_InventoryId && Array.IndexOf(m_Ids, inMetadata.id) >= 0;
        }
    }
}
