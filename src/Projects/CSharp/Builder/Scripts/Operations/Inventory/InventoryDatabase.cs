/*
 * Holds an inventory as a flat array of category nodes, linked by parent ids up to the trunk (id
 * 0). The generic subclass adds a flat array of asset nodes. An asset is offered when three things
 * hold: its node is enabled for the platform, its parent category lies under the asked category,
 * and every category on the way up to the trunk is enabled and unlocked. The generic class also
 * adds a lazily built hash-id index for lookups and three asset searches that share IsOffered.
 * Lock states come from an optional LockStateTable; without one, nothing is filtered for locks.
 */
using System;
using System.Collections.Generic;
using Algebraic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// An inventory: a tree of categories (the trunk is id 0) with assets in them.
    /// Seen without the kind of its assets.
    /// </summary>
    public abstract class InventoryDatabase : ScriptableObject
    {
        /// <summary>
        /// Id of the trunk category: every top category is in it.
        /// </summary>
        public const int TrunkId = 0;

        /// <summary>
        /// Kept apart from m_Categories; FindCategory(TrunkId) returns it without searching the
        /// array.
        /// </summary>
        [SerializeField] protected InventoryCategoryNode m_Trunk = new InventoryCategoryNode();
        /// <summary>
        /// The tree shape comes only from each node's parent id. Null entries are skipped by every
        /// walk.
        /// </summary>
        [SerializeField] protected InventoryCategoryNode[] m_Categories = new InventoryCategoryNode[0];

        public abstract InventoryID inventoryId { get; }

        /// <summary>
        /// The root category.
        /// </summary>
        public InventoryCategoryNode trunk { get { return m_Trunk; } }

        /// <summary>
        /// Adds the hash ids of the enabled assets in the category (and its sub-categories), or in every category if null.
        /// With a lock state table, locked assets and locked categories are left out.
        /// </summary>
        public abstract void FindEnabledAssets(ICollection<int> outHashIds, AssetPlatformMode inPlatform, Option<LockStateTable> inLockStates, InventoryCategoryNode inNode);

        /// <summary>
        /// Adds the enabled top categories.
        /// </summary>
        public void FindEnabledCategories(List<InventoryCategoryNode> outCategories, AssetPlatformMode inPlatform)
        {
            FindEnabledCategories(outCategories, inPlatform, Option<LockStateTable>.None, null);
        }

        /// <summary>
        /// Adds the enabled categories directly in the given category (the top ones if null).
        /// With a lock state table, locked categories are left out.
        /// </summary>
        public void FindEnabledCategories(List<InventoryCategoryNode> outCategories, AssetPlatformMode inPlatform, Option<LockStateTable> inLockStates, InventoryCategoryNode inParent)
        {
            // A null parent asks for the top categories, whose parent id is the trunk's.
            int parentId = inParent != null ? inParent.id : TrunkId;
            // An absent option yields null, which turns lock filtering off.
            LockStateTable locks = inLockStates.@return(null);
            for (int i = 0; i < m_Categories.Length; ++i)
            {
                InventoryCategoryNode category = m_Categories[i];
                // Only direct children are listed, not deeper ones. An entry whose id equals the
                // asked parent id is skipped, so a node naming itself as parent never shows.
                if (category == null || category.parentId != parentId || category.id == parentId || !category.IsEnabledFor(inPlatform))
                    continue;
                // Categories without data cannot be looked up by lock, so they stay listed.
                if (locks != null && category.data != null && locks.GetState(category.data.hashId) == LockState.Locked)
                    continue;
                outCategories.Add(category);
            }
        }

        /// <summary>
        /// The category with the given id.
        /// </summary>
        public InventoryCategoryNode FindCategory(int inId)
        {
            // The trunk is answered first, so an array entry with id 0 is never returned here.
            if (inId == TrunkId)
                return m_Trunk;
            // Linear search; with duplicate ids, the first in the array wins.
            for (int i = 0; i < m_Categories.Length; ++i)
            {
                if (m_Categories[i] != null && m_Categories[i].id == inId)
                    return m_Categories[i];
            }
            return null;
        }

        /// <summary>
        /// If the category with the given id is the other one or in it.
        /// </summary>
        protected bool IsInCategory(int inCategoryId, InventoryCategoryNode inRoot)
        {
            // Null, the trunk, or a category flagged to list all assets contains every category,
            // so no walk is needed.
            if (inRoot == null || inRoot.id == TrunkId || (inRoot.data != null && inRoot.data.allAssets))
                return true;

            int id = inCategoryId;
            // Walks parent ids upward from the asked category. Example: the asset's parent is 5,
            // category 5 has parent 3, and the root id is 3. The first step finds 5 is not 3 and
            // moves to 3; the second step matches. Reaching the trunk, an unknown id, or more
            // steps than there are categories gives false.
            for (int depth = 0; depth <= m_Categories.Length && id != TrunkId; ++depth)
            {
                if (id == inRoot.id)
                    return true;
                InventoryCategoryNode category = FindCategory(id);
                if (category == null)
                    return false;
                id = category.parentId;
            }
            return false;
        }

        /// <summary>
        /// If the category with the given id, and every category it is in, is enabled and not locked.
        /// </summary>
        protected bool IsCategoryOpen(int inCategoryId, AssetPlatformMode inPlatform, LockStateTable inLockStates)
        {
            int id = inCategoryId;
            // Checks the category and each ancestor, stopping before the trunk, which is never
            // tested. An id of 0 passes at once, so assets placed directly in the trunk are always
            // open here.
            for (int depth = 0; depth <= m_Categories.Length && id != TrunkId; ++depth)
            {
                InventoryCategoryNode category = FindCategory(id);
                // A parent chain that points to a missing category counts as closed.
                if (category == null)
                    return false;
                if (!category.IsEnabledFor(inPlatform))
                    return false;
                if (inLockStates != null && category.data != null && inLockStates.GetState(category.data.hashId) == LockState.Locked)
                    return false;
                id = category.parentId;
            }
            return true;
        }
    }

    /// <summary>
    /// An inventory of assets of one kind: finds them by hash id, category, platform, lock state and search.
    /// </summary>
    public abstract class InventoryDatabase<TNode, TAsset> : InventoryDatabase
        where TNode : TreeNode<TAsset>, new()
        where TAsset : InventoryMetadata
    {
        /// <summary>
        /// Each node's parent id names its category.
        /// </summary>
        [SerializeField] protected TNode[] m_Assets = new TNode[0];

        /// <summary>
        /// Not serialized, so it starts null after loading and is built on the first lookup.
        /// </summary>
        [NonSerialized] private Dictionary<int, TNode> m_NodesByHash;

        /// <summary>
        /// Every asset node.
        /// </summary>
        public IReadOnlyList<TNode> assetNodes { get { return m_Assets; } }

        private Dictionary<int, TNode> nodesByHash
        {
            get
            {
                // Built once from m_Assets, leaving out null nodes or data. With duplicate hash
                // ids, the first node is kept. The index reflects m_Assets as it was at the first
                // lookup.
                if (m_NodesByHash == null)
                {
                    m_NodesByHash = new Dictionary<int, TNode>();
                    for (int i = 0; i < m_Assets.Length; ++i)
                    {
                        TNode node = m_Assets[i];
                        if (node != null && node.data != null && !m_NodesByHash.ContainsKey(node.data.hashId))
                            m_NodesByHash.Add(node.data.hashId, node);
                    }
                }
                return m_NodesByHash;
            }
        }

        #region Lookup

        /// <summary>
        /// The asset with the given hash id, or null.
        /// </summary>
        public TAsset FindAsset(int inHashId)
        {
            TNode node;
            // Goes through the hash index, so disabled and locked assets are found too.
            return nodesByHash.TryGetValue(inHashId, out node) ? node.data : null;
        }

        public bool HasAsset(int inHashId)
        {
            // True for any indexed asset, whatever its enabled, platform or lock state.
            return nodesByHash.ContainsKey(inHashId);
        }

        /// <summary>
        /// The first asset node whose asset matches; disabled nodes are included if asked.
        /// </summary>
        public TNode FindLeaf(Predicate<TAsset> inMatch, bool inbIncludeDisabled)
        {
            // Scans the array in order without using the hash index; the first match wins.
            for (int i = 0; i < m_Assets.Length; ++i)
            {
                TNode node = m_Assets[i];
                if (node == null || node.data == null || (!inbIncludeDisabled && !node.enabled))
                    continue;
                if (inMatch(node.data))
                    return node;
            }
            return null;
        }

        #endregion // Lookup

        #region Search

        /// <summary>
        /// Adds every enabled asset.
        /// </summary>
        public void FindEnabledAssets(ICollection<TAsset> outAssets, AssetPlatformMode inPlatform)
        {
            // No lock table and no category, so every enabled asset for the platform is added.
            FindEnabledAssets(outAssets, inPlatform, Option<LockStateTable>.None, null);
        }

        /// <summary>
        /// Adds the enabled assets in the category (and its sub-categories), or in every category if null.
        /// With a lock state table, locked assets and locked categories are left out.
        /// </summary>
        public void FindEnabledAssets(ICollection<TAsset> outAssets, AssetPlatformMode inPlatform, Option<LockStateTable> inLockStates, InventoryCategoryNode inNode)
        {
            LockStateTable locks = inLockStates.@return(null);
            for (int i = 0; i < m_Assets.Length; ++i)
            {
                TNode node = m_Assets[i];
                if (!IsOffered(node, inPlatform, locks, inNode))
                    continue;
                // IsOffered checks only the categories' locks; this line also drops an asset whose
                // own state is Locked.
                if (locks != null && locks.GetState(node.data.hashId) == LockState.Locked)
                    continue;
                outAssets.Add(node.data);
            }
        }

        /// <summary>
        /// Adds the enabled assets in the category (every category if null) whose name holds the search text
        /// and that pass the filter. Assets in locked categories are left out.
        /// </summary>
        public void FindEnabledAssets(ICollection<TAsset> outAssets, string inSearch, Predicate<TAsset> inFilter, AssetPlatformMode inPlatform, LockStateTable inLockStates, InventoryCategoryNode inNode)
        {
            // Whitespace-only text trims to empty and then filters nothing, as do null and empty
            // text.
            string search = string.IsNullOrEmpty(inSearch) ? null : inSearch.Trim();
            for (int i = 0; i < m_Assets.Length; ++i)
            {
                TNode node = m_Assets[i];
                // Only category locks filter here; unlike the other overloads, the asset's own
                // lock state is not read.
                if (!IsOffered(node, inPlatform, inLockStates, inNode))
                    continue;

                TAsset asset = node.data;
                if (!string.IsNullOrEmpty(search))
                {
                    string assetName = asset.displayName;
                    // Case-insensitive substring match on the display name: the search "wheel"
                    // matches "Big Wheel". An asset with a null name is left out.
                    if (assetName == null || assetName.IndexOf(search, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                }
                // A null filter lets every asset through.
                if (inFilter != null && !inFilter(asset))
                    continue;

                outAssets.Add(asset);
            }
        }

        /// <summary>
        /// Same selection as the asset overload above, but adds hash ids, for callers that do not
        /// know the asset type.
        /// </summary>
        public override void FindEnabledAssets(ICollection<int> outHashIds, AssetPlatformMode inPlatform, Option<LockStateTable> inLockStates, InventoryCategoryNode inNode)
        {
            LockStateTable locks = inLockStates.@return(null);
            for (int i = 0; i < m_Assets.Length; ++i)
            {
                TNode node = m_Assets[i];
                if (!IsOffered(node, inPlatform, locks, inNode))
                    continue;
                if (locks != null && locks.GetState(node.data.hashId) == LockState.Locked)
                    continue;
                outHashIds.Add(node.data.hashId);
            }
        }

        /// <summary>
        /// Shared test of the three searches. The node and its data must exist, the node must be
        /// enabled for the platform, its parent category must be inside the asked category, and
        /// that category chain must be open.
        /// </summary>
        private bool IsOffered(TNode inNode, AssetPlatformMode inPlatform, LockStateTable inLockStates, InventoryCategoryNode inCategory)
        {
            return inNode != null && inNode.data != null && inNode.IsEnabledFor(inPlatform)
                && IsInCategory(inNode.parentId, inCategory)
                && IsCategoryOpen(inNode.parentId, inPlatform, inLockStates);
        }

        #endregion // Search
    }
}
