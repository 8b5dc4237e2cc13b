/*
 * Shows inventory categories as a toggle list whose selection drives a title, an icon and a change
 * event. CategoryListUI.Populate records the platform, inventory and badge manager, hooks the
 * toggle group once and passes the nodes to the base list. The base list fills CategoryItem slots
 * through UpdateItem and empties them through ClearItem. Each CategoryItem caches the enabled
 * asset ids of its category for membership checks and can lazily build the list of its child
 * categories.
 */
using Algebraic;
using BeauPools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using BeauUtil;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public sealed class CategoryItem : BadgedToggleItem
    {
        [SerializeField] private BadgeNode m_BadgeNode = null;

        public BadgeNode badgeNode { get { return m_BadgeNode; } }
        public InventoryCategoryNode databaseNode { get { return m_DatabaseNode; } }

        private InventoryCategoryNode m_DatabaseNode;
        /// <summary>
        /// Ids of the category's enabled assets on the current platform, rebuilt on every Init;
        /// ContainsAsset answers from it with a hash lookup.
        /// </summary>
        private HashSet<int> m_Assets = new HashSet<int>();

        private List<InventoryCategoryNode> m_Children;

        public void Init(InventoryCategoryNode inNode, InventoryID inInventory, PlatformMode inPlatform)
        {
            m_DatabaseNode = inNode;
            var category = m_DatabaseNode.data; 
            
            SetIcon(category?.icon);
            SetText(category?.displayName);

            var db = Singleton<InventoryManager>.I.GetDatabase(inInventory);
            AssetPlatformMode mode = InventoryManager.GetAssetPlatform(inPlatform);

            // The pooled list is released when the using block ends, so its contents are copied
            // into a new set first.
            using (var list = PooledList<int>.Create())
            {
                db.FindEnabledAssets(list, mode, Option<LockStateTable>.None, inNode);
                m_Assets = new HashSet<int>(list);
            }

            if (tooltip != null)
            {
                tooltip.title = category?.displayName;
                tooltip.description = category?.description;
            }

            // Keeps the badge node's id equal to the category id each time the item is
            // reinitialized.
            if (m_Node != null)
            {
                m_Node.id = category.id;
            }
        }

        /// <summary>
        /// Resets the display and drops the database node; the asset set and the child cache are
        /// left as they are.
        /// </summary>
        public void Clear()
        {
            m_DatabaseNode = null;
            SetIcon(null);
            SetText(null);
            if (tooltip != null)
            {
                tooltip.title = string.Empty;
                tooltip.description = string.Empty;
            }
        }

        public bool ContainsAsset(int inAsset)
        {
            return m_Assets.Contains(inAsset);
        }

        private void OnDestroy()
        {
            Clear();
        }

        /// <summary>
        /// The list is built once and cached, so later calls return the same list whatever database
        /// or platform is passed. Until it is built, a null node or one with id 1 or below yields
        /// null. When two or more children are enabled, a node made from this category and the
        /// trunk's display-name key goes in at index 0: children A and B give [new node, A, B],
        /// while a lone child C gives just [C].
        /// </summary>
        public IList<InventoryCategoryNode> GetChildren<DatabaseT, AssetNodeT, AssetT>(DatabaseT inDB, AssetPlatformMode inPlatform)
            where DatabaseT : InventoryDatabase<AssetNodeT, AssetT>
            where AssetNodeT : TreeNode<AssetT>, new()
            where AssetT : InventoryMetadata
        {
            if (m_Children == null && m_DatabaseNode != null && m_DatabaseNode.id > 1)
            {
                m_Children = new List<InventoryCategoryNode>();
                inDB.FindEnabledCategories(m_Children, inPlatform, Option<LockStateTable>.None, m_DatabaseNode);
                if (m_Children.Count > 1)
                {
                    var allCategory = new InventoryCategoryNode(m_DatabaseNode, inDB.trunk.nodeData.GetDisplayNameKey());
                    m_Children.Insert(0, allCategory);
                }
            }

            return m_Children;
        }
    }
    
    public class CategoryListUI : ListUI<CategoryItem, InventoryCategoryNode>
    {
        [SerializeField] private TextMeshProUGUI m_Title = null;
        [SerializeField] private Image m_Icon = null;
        [SerializeField] private EventToggleGroup m_ToggleGroup = null;
        [NonSerialized] private bool m_ListeningToGroup = false;

        private PlatformMode m_Platform;
        private BadgeNodeManager m_NodeManager;

        private InventoryID m_InventoryId;

        /// <summary>
        /// Raised with the chosen item, or with null when the group reports no toggle.
        /// </summary>
        public event Action<CategoryItem> onCategoryChanged;

        /// <summary>
        /// Maps a toggle back to its item by reference. The event fires before the title and icon
        /// update, and a toggle not found in items changes nothing.
        /// </summary>
        private void OnToggleChanged(Toggle inToggle)
        {
            if (inToggle == null)
            {
                if (onCategoryChanged != null)
                    onCategoryChanged(null);
                return;
            }

            var items = this.items;
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].selectable == inToggle)
                {
                    if (onCategoryChanged != null)
                        onCategoryChanged(items[i]);
                    var category = items[i].databaseNode.data;
                    if (m_Title != null)
                        m_Title.text = category?.displayName;
                    if (m_Icon != null)
                        m_Icon.sprite = category?.icon;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Each item's toggle joins the shared group so its changes reach OnToggleChanged through
        /// the group's event.
        /// </summary>
        protected override void InitItem(CategoryItem inItem)
        {
            m_ToggleGroup.AddToggle(inItem.selectable);
        }

        /// <summary>
        /// Badge nodes are registered when an item is filled and deregistered in ClearItem, so each
        /// registration has one matching removal.
        /// </summary>
        protected override void UpdateItem(CategoryItem inItem, InventoryCategoryNode inData)
        {
            inItem.Init(inData, m_InventoryId, m_Platform);
            if (inItem.node != null)
            {
                m_NodeManager.Register(inItem.node);
            }
        }

        protected override void ClearItem(CategoryItem inItem)
        {
            inItem.Clear();
            if (inItem.node != null)
            {
                m_NodeManager.Deregister(inItem.node);
            }
        }

        /// <summary>
        /// The fields are set before base.Populate because UpdateItem reads them for every item.
        /// The flag keeps repeated calls from adding the listener twice, and the title then syncs
        /// to whichever toggle the group already holds.
        /// </summary>
        public void Populate(IEnumerable<InventoryCategoryNode> inNodes, PlatformMode inPlatform, InventoryID inInventory)
        {
            m_Platform = inPlatform;
            m_NodeManager = PlayerManager.GetPlayer(inPlatform).playerUI.badgeNodeManager;
            m_InventoryId = inInventory;

            if (!m_ListeningToGroup)
            {
                m_ToggleGroup.onToggleChanged.AddListener(OnToggleChanged);
                m_ListeningToGroup = true;
            }

            base.Populate(inNodes);
            UpdateTitle(m_ToggleGroup.currentToggle);
        }
        
        /// <summary>
        /// Does the same lookup as OnToggleChanged without raising the event, so populating does
        /// not announce a change.
        /// </summary>
        private void UpdateTitle(Toggle inToggle)
        {
            var items = this.items;
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].selectable == inToggle)
                {
                    var category = items[i].databaseNode.data;
                    if (m_Title != null)
                        m_Title.text = category?.displayName;
                    if (m_Icon != null)
                        m_Icon.sprite = category?.icon;
                    return;
                }
            }
        }

        /// <summary>
        /// With inbSkipAllCategory set, the first active item is passed over before matching;
        /// returns None when nothing matches.
        /// </summary>
        public Option<CategoryItem> FindItem(Func<CategoryItem, bool> match, bool inbSkipAllCategory = false)
        {
            return m_ActiveItems.Skip(inbSkipAllCategory ? 1 : 0).FirstOrNone(match);
        }
    }
}
