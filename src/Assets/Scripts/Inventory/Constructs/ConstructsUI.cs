/*
 * Construct inventory screen that adds a transmitter picker to the generic inventory UI. It tracks
 * every button it allocates, so a picked transmitter can be pushed to all of them, and it recolors
 * its own transmitter badge. When locked items are shown, it remembers the pick per category in
 * PlayerPrefs, keyed by the category node path. Switching category restores that saved pick or the
 * category's default. Opening, category changes and picks are broadcast on the root messenger.
 */
using System.Collections.Generic;
using BeauCast;
using BeauUtil;
using BeauUtil.Services;
using BeauUtil.Tags;
using BeauUtil.Variants;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ConstructsUI : InventoryUI<ConstructsDatabase, ConstructMetadataNode, ConstructMetadata, ConstructButton, ConstructFilterUI, ConstructsDatabase.Filter, ConstructFilterFlags, ConstructFilterItem>
    {
        public class Message
        {
            static public readonly MsgType Opened = MsgType.Declare("ConstructUI.Opened").Discard().Queue().Editor("ConstructUI/Opened");
            static public readonly MsgType<string> CategoryChanged = MsgType.Declare<string>("ConstructUI.CategoryChanged").Discard().Queue().Editor("ConstructUI/CategoryChanged");
            static public readonly MsgType<TransmitterID> TransmitterIDChanged = MsgType.Declare<TransmitterID>("ConstructUI.TransmitterIDChanged").Discard().Queue().Editor("ConstructUI/TransmitterIDChanged");
        }
        
        [Header("Transmitter Picker")]
        [SerializeField] private TransmitterIDPicker m_TransmitterPicker = null;
        [SerializeField] private Image m_TransmitterBackground = null;
        [SerializeField] private Image m_TransmitterIcon = null;

        private List<ConstructButton> m_ActiveItems = new List<ConstructButton>();

        private LockStateTable m_CachedLockStateTable;

        static ConstructsUI()
        {
            // Reading the field forces Message's static fields to initialise when this class does,
            // so the type is declared before any instance broadcasts it.
            Message.TransmitterIDChanged.GetHashCode();
        }

        #region Overrides

        protected override ConstructsDatabase database
        {
            get { return InventoryManager.I.constructsDatabase; }
        }
        
        protected override LockStateTable lockStateTable
        {
            get
            {
                // Looked up once and cached; if the manager returns null, it is looked up again on
                // the next access.
                if (m_CachedLockStateTable == null)
                {
                    m_CachedLockStateTable = InventoryManager.I.constructsLockStateTable;
                }
                return m_CachedLockStateTable;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The picker is initialised and its value applied before the listener is attached, so
            // the startup value is neither saved nor broadcast.
            m_TransmitterPicker.Init();
            UpdateTransmitters(m_TransmitterPicker.value);
            m_TransmitterPicker.onValueChanged.AddListener(OnTransmitterPicked);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            Messenger.Root.Broadcast(Message.Opened);
        }

        protected override ConstructButton AllocButton(ConstructMetadata inMetaData, Transform inParent)
        {
            ConstructButton button = base.AllocButton(inMetaData, inParent);
            // New buttons take the picker's current value, so they match the buttons already
            // shown.
            button.transmitterID = m_TransmitterPicker.value;
            // Tracked so UpdateTransmitters can reach it; FreeButton removes it again.
            m_ActiveItems.Add(button);
            return button;
        }

        protected override void FreeButton(ConstructButton inButton)
        {
            m_ActiveItems.Remove(inButton);
            base.FreeButton(inButton);
        }

        private void UpdateTransmitters(TransmitterID inID)
        {
            TransmitterMetadata metadata = RobotManager.I.transmitterManager.resources.GetTransmitterMetadata(inID);

            m_TransmitterBackground.color = metadata.mainColor;
            m_TransmitterIcon.sprite = metadata.icon;

            // Each button re-syncs only if its ID actually changes.
            for (int i = 0; i < m_ActiveItems.Count; i++)
            {
                m_ActiveItems[i].transmitterID = inID;
            }
        }

        private void OnTransmitterPicked(TransmitterID inID)
        {
            UpdateTransmitters(inID);
            
            // Saving only happens while locked items are shown, the same condition under which
            // OnCategoryChanged restores the pick.
            if (!hideLockedItems)
            {
                CategoryItem cat = FindCategoryItem(m_ParentNode);
                if (cat != null)
                {
                    // Keyed by the category node path, so each category keeps its own pick, stored
                    // as the enum's int value.
                    PlayerPrefs.SetInt(cat.node.path, (int) inID);
                }
            }
            Messenger.Root.Broadcast(Message.TransmitterIDChanged, inID);
        }

        protected override void OnCategoryChanged(CategoryItem inItem)
        {
            if (!hideLockedItems)
            {
                int defaultTransmitterID = (int) (inItem.databaseNode.data.defaultTransmitter);
                // Falls back to the category's default transmitter when nothing has been saved for
                // this path.
                TransmitterID pickedTransmitter = (TransmitterID) PlayerPrefs.GetInt(inItem.node.path, defaultTransmitterID);
                m_TransmitterPicker.value = pickedTransmitter;
            }
            // Broadcasts the category's data id, or null if any link in the chain is null.
            Messenger.Root.Broadcast(Message.CategoryChanged, inItem?.databaseNode?.data?.id);
        }

        protected override bool FilterAsset(IInventoryFilter<ConstructFilterFlags, ConstructMetadata> inFilter, ConstructMetadata inAsset)
        {
            // The filter itself decides whether the asset passes.
            return inFilter.Filter((ConstructMetadata) inAsset);
        }

        #endregion
    }
}
