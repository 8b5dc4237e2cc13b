/*
 * Category data and its tree node for an inventory. InventoryCategory holds serialized settings
 * and exposes them read-only. Its second constructor copies another category under a new
 * display-name key. InventoryCategoryNode uses that constructor to build an extra node standing
 * for a whole category. That node has the same id, its own id as parent, the source's enabled flag
 * and platforms, and copied data under the new name.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A category of an inventory: its name, icon and description.
    /// </summary>
    [Serializable]
    public class InventoryCategory : ITreeNodeData
    {
        [SerializeField] private string m_Id = null;
        [SerializeField] private LocalizedString m_DisplayName;
        [SerializeField] private LocalizedString m_Description;
        [SerializeField] private Sprite m_Icon = null;
        [SerializeField] private bool m_IsCosmetic = false;
        [SerializeField, Tooltip("Lists every asset of the inventory, not only its own")] private bool m_AllAssets = false;
        [SerializeField] private TransmitterID m_DefaultTransmitter = TransmitterID.Left1;

        public InventoryCategory() { }

        /// <summary>
        /// inSource may be null; then only the display name is set and every other field keeps its
        /// default.
        /// </summary>
        public InventoryCategory(InventoryCategory inSource, string inDisplayNameKey)
        {
            if (inSource != null)
            {
                m_Id = inSource.m_Id;
                m_Description = inSource.m_Description;
                m_Icon = inSource.m_Icon;
                m_IsCosmetic = inSource.m_IsCosmetic;
                m_AllAssets = inSource.m_AllAssets;
                m_DefaultTransmitter = inSource.m_DefaultTransmitter;
            }
            // The display name is never copied from the source; it is always rebuilt from the
            // given key.
            m_DisplayName = new LocalizedString(inDisplayNameKey);
        }

        public string id { get { return m_Id; } }

        /// <summary>
        /// Hash of the id: the category's key in lock state tables.
        /// </summary>
        public int hashId { get { return InventoryMetadata.HashOf(m_Id); } }

        public string displayName { get { return m_DisplayName; } }
        public string description { get { return m_Description; } }
        public Sprite icon { get { return m_Icon; } }
        public bool isCosmetic { get { return m_IsCosmetic; } }

        /// <summary>
        /// If the category lists every asset of its inventory.
        /// </summary>
        public bool allAssets { get { return m_AllAssets; } }

        /// <summary>
        /// Transmitter given to constructs spawned from this category.
        /// </summary>
        public TransmitterID defaultTransmitter { get { return m_DefaultTransmitter; } }

        #region ITreeNodeData

        /// <summary>
        /// Explicit, so the leaf flag is only visible through ITreeNodeData; categories are always
        /// branches.
        /// </summary>
        bool ITreeNodeData.isLeafData { get { return false; } }

        public void SetDisplayNameKey(string inNameKey)
        {
            m_DisplayName = new LocalizedString(inNameKey);
        }

        public string GetDisplayNameKey()
        {
            // Returns the key the name was built from, not the displayed string that displayName
            // gives.
            return m_DisplayName.mTerm;
        }

        #endregion // ITreeNodeData
    }

    /// <summary>
    /// A category node of an inventory database.
    /// </summary>
    [Serializable]
    public class InventoryCategoryNode : TreeNode<InventoryCategory>
    {
        public InventoryCategoryNode() { }

        /// <summary>
        /// A node standing for the whole of a category ("All"), under the given display name.
        /// </summary>
        public InventoryCategoryNode(InventoryCategoryNode inCategory, string inDisplayNameKey)
        {
            // inCategory must not be null. Because its parent id equals its own id, this node
            // would never be listed by FindEnabledCategories if placed among the categories.
            m_Id = inCategory.id;
            m_ParentId = inCategory.id;
            m_Enabled = inCategory.enabled;
            m_Platforms = inCategory.platforms;
            m_Data = new InventoryCategory(inCategory.data, inDisplayNameKey);
        }
    }
}
