/*
 * Inventory panel for parts. It supplies the parts database and lock-state table, chooses a button
 * template for each part, and widens the filter so that Featured and New also match new,
 * previously featured or newly unlocked parts. The OpenCosmetics message switches the panel's
 * toggle on and jumps to the first cosmetic category.
 */
using System.Linq;

using Algebraic;
using BeauRoutine;
using BeauUtil;

using UnityEngine;
using UnityEngine.UI;
using BeauCast;

namespace Lorbetor
{
    public sealed class PartsUI : InventoryUI<PartsDatabase, PartMetadataNode, PartMetadata, PartButton, PartFilterUI, PartsDatabase.Filter, PartFilterFlags, PartFilterItem>
    {
        public static class Message
        {
            public static readonly MsgType OpenCosmetics = MsgType.Declare("PartsUI.OpenCosmetics").Force();
        }

        // Inspector

        [SerializeField] public SingletonButton m_SingletonButtonTemplate = null;

        // Attributes

        private LockStateTable m_CachedLockStateTable = null;

        // Accessors

        protected override PartsDatabase database { get { return InventoryManager.I.partsDatabase; } }

        protected override LockStateTable lockStateTable
        {
            get
            {
                // Fetched from the inventory manager on first access and reused afterwards.
                if (m_CachedLockStateTable is null)
                    m_CachedLockStateTable = InventoryManager.I.partsLockStateTable;

                return m_CachedLockStateTable;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            Messenger.Require(this).Register(PartsUI.Message.OpenCosmetics, OpenCosmetics);
        }

        private void OpenCosmetics()
        {
            // Sets isOn only when a toggle is present; otherwise nothing happens.
            m_Toggle.isToggle.Match((a) => a.isOn = true, () => { });

            m_CategoryListUI.items
                .FirstOrNone((a) => a.databaseNode.data.isCosmetic)
                .Match(SetCategory, () => { });
        }

        protected override bool FilterAsset(IInventoryFilter<PartFilterFlags, PartMetadata> inFilter, PartMetadata inAsset)
        {
            var isIncluded = inFilter.Filter(inAsset);

            // if showing only featured, then also check to see if the asset is new
            if (inFilter.GetFlag(PartFilterFlags.Featured)
                && (InventoryManager.I.partsLockStateTable.GetState(inAsset.hashId) == LockState.New
                   || m_OldFeaturedItems.Contains(inAsset.hashId)))
            {
                isIncluded = true;
            }

            if (inFilter.GetFlag(PartFilterFlags.New)
                && InventoryManager.I.partsLockStateTable.GetState(inAsset.hashId) == LockState.NewlyUnlocked)
            {
                isIncluded = true;
            }

            return isIncluded;
        }

        protected override PartButton GetTemplateButton(PartMetadata partMetadata)
        {
            // Singleton parts use the SingletonButton template, and all other parts use the
            // regular button template.
            if (!partMetadata.isSingleton)
            {
                return m_ButtonTemplate;
            }
            else
            {
                return m_SingletonButtonTemplate;
            }
        }

        protected override void OnCategoryChanged(CategoryItem inItem)
        {
        }
    }
}
