/*
 * Fills an ItemView with one pooled CampaignItemUI per campaign in the progression config, and
 * forwards the selected campaign to the challenge list. Awake wires the view, the pool, the toggle
 * group and a listener that stores the scene parameter sent on menu activation. Start then loads
 * using whatever parameter arrived, or none. The view calls GetItemCount and GetItem to build
 * entries and RecycleItem to return them. Selection indices from the toggle group are used
 * directly as indexes into m_ActiveItems, so items must be added in the order the group numbers
 * its toggles.
 */
using System.Collections.Generic;
using Algebraic;
using BeauCast;
using BeauPools;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public partial class CampaignSourceUI : MonoBehaviour, IItemViewSource
    {
        #region Inspector

        [SerializeField] private Transform m_PoolRoot = null;
        [SerializeField] private ProgressionConfig m_ProgressionConfig = default;
        [SerializeField] private CampaignItemUI m_CampaignItem = null;
        [SerializeField] private ChallengeSelectSource m_ChallengeSource = null;
        [SerializeField] private ItemView m_ItemView = null;
        [SerializeField] private bool m_AutoLoadFirstCampaign = true;
        [SerializeField] private SelectionToggleGroup m_ToggleGroup = null;

        #endregion // Inspector

        private PrefabPool<CampaignItemUI> m_ItemPool;
        /// <summary>
        /// Records each allocated item with its campaign and toggle, in allocation order.
        /// </summary>
        private List<Item> m_ActiveItems;
        private struct Item
        {
            public CampaignItemUI item;
            public Campaign campaign;
            public Toggle toggle;

            public Item(CampaignItemUI item, Campaign campaign, Toggle toggle)
            {
                this.item = item;
                this.campaign = campaign;
                this.toggle = toggle;
            }
        }

        private Messenger m_Messenger;
        /// <summary>
        /// Defaults to no parameter, so Start loads with nothing chosen unless a SceneActivation
        /// message has set it.
        /// </summary>
        private Option<MainMenuSceneParameter> m_SceneParam = Unit.unit;

        private void Awake()
        {
            m_ItemView.source = this;
            // Hides the pool root so the prewarmed instances parked under it stay invisible.
            m_PoolRoot.gameObject.SetActive(false);
            m_ActiveItems = new List<Item>();
            // Three instances of the item prefab are created ahead of time under the hidden root.
            m_ItemPool = new PrefabPool<CampaignItemUI>(3, m_CampaignItem, m_PoolRoot);
            m_ItemPool.Prewarm();

            m_ToggleGroup.onSelectionChanged.AddListener(SelectCampaign);
            m_Messenger = Messenger.Require(this)
                .Register<Option<MainMenuSceneParameter>>(MainMenuManager.Message.SceneActivation, (param) => 
                {
                    m_SceneParam = param;
                });
        }

        private void Start()
        {
            // Runs in Start, after Awake has registered for SceneActivation, so a parameter
            // received in between is used.
            LoadScene(m_SceneParam);

        }

        private void LoadScene(Option<MainMenuSceneParameter> param) 
        {
            // With a parameter, its campaign (or null if it has none) and its challenge are passed
            // on. Without one, both are null.
            param.Match(
                menuParam => Load(menuParam.campaign.@return(_ => null), menuParam.challenge),
                () => Load(null, null)
                );
        }

        private void SelectCampaign(IReadOnlyList<int> inSelected)
        {
            if (inSelected.Count > 0)
            {
                // Only the first selected index is used. An empty selection leaves the challenge
                // list unchanged.
                int selected = System.Linq.Enumerable.First(inSelected);
                Item i = m_ActiveItems[selected];
                m_ChallengeSource.LoadCampaign(i.campaign);
            }
        }

        int IItemViewSource.GetItemCount()
        {
            // The count comes from the config, not the pool, so every campaign gets an entry.
            return m_ProgressionConfig.campaigns.Count;
        }

        ItemViewItemInfo IItemViewSource.GetItem(int index)
        {
            ItemViewItemInfo info = new ItemViewItemInfo();
            info.parent = null;

            // The instance is allocated under the ItemView's transform, and info.parent stays
            // null.
            CampaignItemUI inst = m_ItemPool.Alloc(m_ItemView.transform);
            var campaign = m_ProgressionConfig.campaigns[index];

            m_ToggleGroup.AddToggle(inst.toggle);
            inst.LoadUI(campaign);
            info.itemRect = (RectTransform)inst.transform;
            m_ActiveItems.Add(new Item(inst, campaign, inst.toggle));
            // The instance is stored as userData so RecycleItem can return the same object to the
            // pool.
            info.userData = inst;
            return info;
        }

        void IItemViewSource.RecycleItem(RectTransform itemRect, object userData)
        {
            // Getting an instance of the item
            CampaignItemUI inst = userData as CampaignItemUI;
            if (inst != null)
            {
                // Removing the item from the ui
                inst.FreeUI();

                // Freeing it
                m_ItemPool.Free(inst);
            }
            else
            {
                Debug.LogWarning($"[CampaignSourceUI] userData is not a CampaignItemUI. Instead it is a {userData.GetType()}");
            }
        }
    }
}
