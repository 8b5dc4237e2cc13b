/*
 * Fills a scrolling ItemView with the rows of one campaign's challenge groups, and plays the
 * bit-progress animations for them. LoadCampaign walks the campaign's branches and builds an
 * ordered list of groups, each with the first row index it owns, then reloads the ItemView.
 * GetItem maps a row index back to its group and loads a pooled divider, repair button, unlock
 * group or challenge item for it. Each load queues an animation and may record newly reached
 * challenges. It also registers a reload listener that redoes the load on the same instance. When
 * all queued animations end, the new-challenge popup shows, the bit values are re-read, and every
 * row replays while they still differ.
 */
using BeauCast;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Lorbetor
{
    /// <summary>
    /// Row layout: an ordinary group owns one divider row, one unlock-group row, then one row per
    /// challenge. A repair group owns only its button row.
    /// </summary>
    public class ChallengeSelectSource : MonoBehaviour, IItemViewSource
    {
        /// <summary>
        /// Cmd_LoadCampaign is routed to LoadCampaign through the registration in Awake.
        /// FinishedBitAnimations is sent once the stale and current bit values match after the
        /// popups. Cmd_ScrollToNewChallenges is sent after the scroll position is reset.
        /// </summary>
        public static class Message
        {
            static public MsgType<Campaign> Cmd_LoadCampaign = MsgType.Declare<Campaign>("ChallengeSelectSource.Cmd_LoadCampaign");
            public static MsgType FinishedBitAnimations = MsgType.Declare("ChallengeSelectSource.FinishedBitAnimations").Force().Immediate ();
            public static MsgType Cmd_ScrollToNewChallenges = MsgType.Declare("ChallengeSelectSource.Cmd_ScrollToNewChallenges").Force ();
        }

        /// <summary>
        /// One group of rows. startingRowUI is its first row in the flat list that ItemView sees,
        /// and GetItem counts every row of the group from there.
        /// </summary>
        private class ChallengeGroupData
        {
            /// <summary>
            /// Header rows in front of a group's challenges: the divider row and the unlock-group
            /// row. GetItem subtracts this to turn a row index into a challenge index.
            /// </summary>
            static public int rowOffsetDueToHeaders
            {
                get { return 2; }
            }

            public List<ChallengeMetadata> challenges = new List<ChallengeMetadata>();
            public CampaignGroupNode data;
            public int startingRowUI;
            public Campaign campaign;
            /// <summary>
            /// Set by AddChallengeGroup after construction. A true value means the group's
            /// challenges get no rows of their own, though the list is still filled.
            /// </summary>
            public bool IsLorbetorRepairGroup;

            public ChallengeGroupData(CampaignGroupNode data, List<ChallengeMetadata> challenges, int startingRowUI, Campaign campaign)
            {
                this.data = data;
                this.challenges = challenges;
                this.startingRowUI = startingRowUI;
                this.campaign = campaign;
                this.IsLorbetorRepairGroup = false;
            }
        }


        #region Inspector

        [Header("UI References")]
        [SerializeField] TextMeshProUGUI m_TitleText = null;
        [SerializeField] ItemView m_ItemView = null;

        [Header("Templates")]
        [SerializeField] ChallengeSelectItem m_ChallengeSelectItem = null;
        [SerializeField] LorbetorRepairSelectionGroup m_LorbetorRepairGroupItem = null;
        [SerializeField] ChallengeUIBitsDivider_Anim m_UIBitsDivider = null;
        [SerializeField] ChallengeUITitleDivider_Anim m_UITitleDivider = null;
        [SerializeField] ChallengeGroupUI m_ChallengeGroupScript = null;
        [SerializeField] InventoryGroupUI m_UnlockGroupTemplate = null;
        [SerializeField] ChallengeUIObjective_Anim m_RequiredObjectiveIconTemplate = null;
        [SerializeField] ChallengeUIObjective_Anim m_SecretObjectiveIconTemplate = null;

        [Header("Pooling")]
        [SerializeField] private Transform m_PoolRoot = null;
        [SerializeField] private ObjectiveIconPoolSO m_RequiredObjectiveIconPool = null;
        [SerializeField] private ObjectiveIconPoolSO m_SecretObjectiveIconPool = null;

        [Header("Misc")]
        [SerializeField] private ScrollRect m_ScrollView;
        [SerializeField] private ChallengesNewUIAnim m_NewChallengePopUp;

        #endregion

        private PrefabPool<ChallengeSelectItem> m_ChallengeItemPool;
        private PrefabPool<LorbetorRepairSelectionGroup> m_LorbetorRepairGroupItemPool;
        private PrefabPool<ChallengeGroupUI> m_GroupPool;
        private PrefabPool<InventoryGroupUI> m_UnlockGroupPool;
        private PrefabPool<ChallengeUIBitsDivider_Anim> m_BitDividerPool;
        private PrefabPool<ChallengeUITitleDivider_Anim> m_TitleDividerPool;
        /// <summary>
        /// Kept in ascending startingRowUI order because AddChallengeGroup appends as the row total
        /// grows. GetItem depends on this order.
        /// </summary>
        private List<ChallengeGroupData> m_ChallengeGroups = new List<ChallengeGroupData>();

        // This is the total number of rows (both headers and challenges) that we expect ItemView to create.
        private int m_TotalRowsUI = 0;
        /// <summary>
        /// A bit requirement r counts as newly reached when m_StaleBits &lt; r &lt;= m_CurrentBits.
        /// For example, with stale 10 and current 25, a requirement of 20 is new, 5 is already
        /// reached and 30 is still locked.
        /// </summary>
        private int m_StaleBits = 0;
        private int m_CurrentBits = 0;
        /// <summary>
        /// Holds one listener per allocated row, each of which reruns that row's Load method.
        /// Invoking it re-queues all animations and new-challenge entries with the current bit
        /// values. LoadCampaign clears it.
        /// </summary>
        private UnityEvent m_ReloadUI = new UnityEvent();
        private List<IEnumerator> m_LoadingAnimations = new List<IEnumerator>();
        private List<ChallengeMetadata> m_NewChallenges = new List<ChallengeMetadata>();
        private Messenger m_Messenger;
        /// <summary>
        /// Latches true on the first write in UpdateNextRequiredAmount. Nothing in this class sets
        /// it back to false.
        /// </summary>
        private bool m_UpdateMinRequired = false;
        private bool m_MuteLorbetorRepairGroup;


        /// <summary>
        /// Builds and prewarms every pool, points the ItemView at this source and registers the
        /// message handlers. The pools must exist before the ItemView asks for items.
        /// </summary>
        private void Awake()
        {
            m_ItemView.source = this;

            // The pool root is made inactive first, so prewarmed instances parked under it stay
            // hidden.
            m_PoolRoot.gameObject.SetActive(false);
            m_ChallengeItemPool = new PrefabPool<ChallengeSelectItem>(15, m_ChallengeSelectItem, m_PoolRoot);
            m_LorbetorRepairGroupItemPool = new PrefabPool<LorbetorRepairSelectionGroup>(5, m_LorbetorRepairGroupItem, m_PoolRoot);
            m_BitDividerPool = new PrefabPool<ChallengeUIBitsDivider_Anim>(6, m_UIBitsDivider, m_PoolRoot);
            m_TitleDividerPool = new PrefabPool<ChallengeUITitleDivider_Anim>(6, m_UITitleDivider, m_PoolRoot);
            m_GroupPool = new PrefabPool<ChallengeGroupUI>(6, m_ChallengeGroupScript, m_PoolRoot);
            m_UnlockGroupPool = new PrefabPool<InventoryGroupUI>(18, m_UnlockGroupTemplate, m_PoolRoot);

            Pool.Prewarm(m_LorbetorRepairGroupItemPool);
            Pool.Prewarm(m_ChallengeItemPool);
            Pool.Prewarm(m_BitDividerPool);
            Pool.Prewarm(m_TitleDividerPool);
            Pool.Prewarm(m_GroupPool);
            Pool.Prewarm(m_UnlockGroupPool);

            // Create pools
            m_RequiredObjectiveIconPool.Initialize(30, m_RequiredObjectiveIconTemplate, m_PoolRoot);
            m_SecretObjectiveIconPool.Initialize(24, m_SecretObjectiveIconTemplate, m_PoolRoot);

            // Takes a first snapshot of the bit values, so rows loaded before any LoadCampaign
            // call still have numbers to compare.
            m_StaleBits = BitManager.GetBitsSeenInChallengeSelect(out m_CurrentBits);
            m_Messenger = Messenger.Require(this)
                .Register<Campaign>(Message.Cmd_LoadCampaign, this.LoadCampaign)
                .Register(MainMenuManager.Message.Cmd_MuteLorbetorRepairGroup, this.MuteLorbetorRepairGroup);
        }
        
        /// <summary>
        /// Only sets the flag. It affects repair buttons allocated afterwards, because Mute is
        /// applied at allocation and not on reload.
        /// </summary>
        private void MuteLorbetorRepairGroup()
        {
            m_MuteLorbetorRepairGroup = true;
        }

        /// <summary>
        /// Replays every row's loader with the bit snapshot that ShowNewChallenges has just read.
        /// The lists are cleared first so that this pass's animations and new challenges replace
        /// the previous pass's rather than add to them.
        /// </summary>
        private void UpdateBit()
        {
            m_LoadingAnimations.Clear();
            m_NewChallenges.Clear();


            m_ReloadUI.Invoke();

            // Now wait until all the anims are done before displaying any popups.

            IEnumerator loadBoth =  m_LoadingAnimations.Aggregate(NoAnimations(), (l, r) => {
                return Routine.Combine( l, r);
            });

            // The popup waits for every combined animation to finish. The chain then continues in
            // ShowNewChallenges.
            Routine.Start(loadBoth)
                .OnComplete(()=> { ShowNewChallenges(m_NewChallenges);  });
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
           
        }

        /// <summary>
        /// Rebuilds everything for a campaign. It resets the groups, listeners and row count, then
        /// adds one group per top-level branch. If a branch has child branches, the first child
        /// becomes a repair group that follows it.
        /// </summary>
        public void LoadCampaign(Campaign inCampaign)
        { 
            m_ChallengeGroups.Clear();
            // Drops the reload closures that point at the previous campaign's rows.
            m_ReloadUI.RemoveAllListeners();

            m_LoadingAnimations.Clear();
            m_NewChallenges.Clear();

            m_TotalRowsUI = 0;

            using (PooledList<CampaignGroupNode> childBranches = PooledList<CampaignGroupNode>.Create())
            {
                inCampaign.GetChildBranches(childBranches, false, null);
                foreach (CampaignGroupNode child in childBranches)
                {
                    AddChallengeGroup(inCampaign, child);

                    using (PooledList<CampaignGroupNode> grandChildren = PooledList<CampaignGroupNode>.Create())
                    {
                        inCampaign.GetChildBranches(grandChildren, false, child);
                        if (grandChildren.Count<CampaignGroupNode>() > 0)
                        {
                            CampaignGroupNode repairbranch = grandChildren[0];
                            // The repair branch's data gets SetRequiredBits with the parent
                            // branch's data before the repair group is built from it.
                            repairbranch.data.SetRequiredBits(child.data);

                            AddChallengeGroup(inCampaign, repairbranch, true);
                        }
                    }
                }
            }

            // Refreshes the bit snapshot before Reload, so the rows load against current values.
            m_StaleBits = BitManager.GetBitsSeenInChallengeSelect(out m_CurrentBits);
            m_ItemView.Reload();
            m_TitleText.text = inCampaign.title;

            // Reads m_LoadingAnimations right after Reload, so it only combines what the row loads
            // queued by that point.
            IEnumerator loadBoth =  m_LoadingAnimations.Aggregate(NoAnimations(), (l, r) => {
                return Routine.Combine(l, r);
            });


            // ExecuteWhileDisabled keeps the chain, and with it the popup and the later
            // broadcasts, running even if this component is disabled meanwhile. The routine in
            // UpdateBit is started without it.
            Routine loadRoutine = Routine.Start(loadBoth).ExecuteWhileDisabled();
                
                loadRoutine.OnComplete(()=> {
                    ShowNewChallenges( m_NewChallenges);
                });

            Routine.Start (InitScroll ());
            
        }

        /// <summary>
        /// Records the current row total as the group's first row, then advances the total. For
        /// example, an ordinary group of 3 challenges starting at row 0 takes rows 0–4. A repair
        /// group after it takes only row 5, and the next group starts at row 6.
        /// </summary>
        void AddChallengeGroup(Campaign inCampaign, CampaignGroupNode inNode, bool inIsLorbetorRepairGroup = false)
        {
            var group = new ChallengeGroupData(inNode, new List<ChallengeMetadata>(), m_TotalRowsUI, inCampaign);
            inCampaign.FindLeafDataByDepth(group.challenges, inNode, 1, true, false);
            group.IsLorbetorRepairGroup = inIsLorbetorRepairGroup;
            m_ChallengeGroups.Add(group);

            if (inIsLorbetorRepairGroup)
            {
                //this is minus one HACK so that it can be placed before the stale bits. 
                m_TotalRowsUI += ChallengeGroupData.rowOffsetDueToHeaders - 1;
                return;
            }

            

            m_TotalRowsUI += group.challenges.Count + ChallengeGroupData.rowOffsetDueToHeaders;
        }


        private static IEnumerator NoAnimations()
        {
            yield break;
        }

        /// <summary>
        /// After three frames, sets the scroll to its top (normalized y = 1), then broadcasts
        /// Cmd_ScrollToNewChallenges. The broadcast must come after the reset.
        /// </summary>
        private IEnumerator InitScroll()
        {
            yield return Routine.WaitFrames(3);

            m_ScrollView.normalizedPosition = Vector2.up;
            m_Messenger.Broadcast(Message.Cmd_ScrollToNewChallenges);
        }

        /// <summary>
        /// The parameter shadows the field, and both callers pass that field. After the popup, the
        /// bits are re-read. If stale and current still differ, every row replays and this method
        /// runs again when the new animations finish. Otherwise FinishedBitAnimations ends the
        /// cycle.
        /// </summary>
        private void ShowNewChallenges(List<ChallengeMetadata> m_NewChallenges)
        {
            if (m_NewChallenges.Any())
            {
                m_NewChallengePopUp.ShowMenu(m_NewChallenges.Select(a => a.title));
            }
            m_StaleBits = BitManager.GetBitsSeenInChallengeSelect(out m_CurrentBits);
            if (m_StaleBits != m_CurrentBits)
            {
                UpdateBit();
            }
            else
            {
                m_Messenger.Broadcast(Message.FinishedBitAnimations);
            }
        }

        ItemViewItemInfo IItemViewSource.GetItem(int index)
        {
            ItemViewItemInfo info = new ItemViewItemInfo();
            info.parent = null;

            // Finds the last group whose first row is at or before index. Because starts ascend,
            // that group contains the row. With starts 0 (3 challenges), 5 (repair) and 6, index 3
            // maps to group 0 and challenge 3 - 2 = 1.
            ChallengeGroupData lastGroup = m_ChallengeGroups.Last(group => group.startingRowUI <= index);
            if (lastGroup != null)
            {
                if (index == lastGroup.startingRowUI)
                {
                    // isUnavailable is checked before the repair flag, so an unavailable group
                    // always shows the title divider in its first row.
                    if (lastGroup.data.data.isUnavailable)
                        AllocateTitleDivider(out info.itemRect, out info.userData);
                    else if(lastGroup.IsLorbetorRepairGroup)
                        AllocateLorbetorRepairButton(lastGroup, out info.itemRect, out info.userData);
                    else
                        AllocateBitDivider(lastGroup, out info.itemRect, out info.userData);
                }
                else if (index == lastGroup.startingRowUI + 1)
                {
                    AllocateUnlockGroup(lastGroup, out info.itemRect, out info.userData);
                }
                else if(!lastGroup.IsLorbetorRepairGroup)
                {
                    int childIndex = index -
                        (lastGroup.startingRowUI + ChallengeGroupData.rowOffsetDueToHeaders);

                    AllocateChallengeItem(lastGroup.challenges[childIndex], lastGroup, out info.itemRect, out info.userData);
                }
            }
            else
            {
                info.itemRect = null;
                info.userData = null;

                Debug.LogWarning(string.Format("[ChallengeSelectSource] Index out of range: ItemView {0} attempting to access UI item at index too high relevative to campaign data.", m_ItemView));
            }

            return info;
        }

        /// <summary>
        /// Allocates from the pool under the ItemView transform, loads the item once, and registers
        /// a reload listener that reloads the same instance. The listener's out values are
        /// discarded because the row is already placed.
        /// </summary>
        private void AllocateLorbetorRepairButton(ChallengeGroupData inChallengeGroup, out RectTransform itemRect, out object userData)
        {
            LorbetorRepairSelectionGroup roborepairbutton = m_LorbetorRepairGroupItemPool.Alloc(m_ItemView.transform);

            roborepairbutton.Mute(m_MuteLorbetorRepairGroup);

            LoadLorbetorRepairButton(roborepairbutton, inChallengeGroup, out itemRect, out userData);

            m_ReloadUI.AddListener(() =>
            {
                RectTransform reloadRect;
                object reloadData;
                LoadLorbetorRepairButton(roborepairbutton, inChallengeGroup, out reloadRect, out reloadData);
            });
        }

        private void LoadLorbetorRepairButton(LorbetorRepairSelectionGroup roborepairbutton, ChallengeGroupData inChallengeGroup, out RectTransform itemRect, out object userData)
        {
            // Queues the button's animation with the group's requirement and both bit values. If
            // that requirement was crossed between stale and current, all of the group's
            // challenges are added to the popup list. With stale 10, current 25 and a requirement
            // of 20, every challenge is added.
            uint requiredBits = inChallengeGroup.data.data.requiredBits;

            m_LoadingAnimations.Add(roborepairbutton.LoadUI(inChallengeGroup.challenges, inChallengeGroup.campaign, (int)requiredBits, m_StaleBits, m_CurrentBits, inChallengeGroup.data.data.displayName));

            if (m_StaleBits < requiredBits
                && requiredBits <= m_CurrentBits)
            {

                foreach (var challenge in inChallengeGroup.challenges)
                {
                    m_NewChallenges.Add(challenge);
                }
            }
            userData = roborepairbutton;
            itemRect = roborepairbutton.transform as RectTransform;
        }

        private void AllocateBitDivider(ChallengeGroupData inChallengeGroup, out RectTransform itemRect, out object userData)
        {
            ChallengeUIBitsDivider_Anim bitDivider = m_BitDividerPool.Alloc(m_ItemView.transform);

            LoadBitDivider(bitDivider, inChallengeGroup, out itemRect, out userData);

            m_ReloadUI.AddListener(() =>
            {
                RectTransform reloadRect;
                object reloadData;
                LoadBitDivider(bitDivider, inChallengeGroup, out reloadRect, out reloadData);
            });
        }

        /// <summary>
        /// Marks the divider complete when current bits reach the requirement. For example, with a
        /// requirement of 20, current 25 gives complete and current 12 gives incomplete.
        /// </summary>
        private void LoadBitDivider(ChallengeUIBitsDivider_Anim bitDivider, ChallengeGroupData inChallengeGroup, out RectTransform itemRect, out object userData)
        {
            uint requiredBits = inChallengeGroup.data.data.requiredBits;

            // Called before the divider state is set, so the popup info can record the first
            // requirement still out of reach.
            UpdateNextRequiredAmount(requiredBits);
            //adds challenge anim divider

            bitDivider.LoadUI((int)requiredBits);
            if (m_CurrentBits >= requiredBits)
            {
                bitDivider.SetComplete();
            }
            else
            {
                bitDivider.SetIncomplete();
            }

            userData = bitDivider;
            itemRect = bitDivider.transform as RectTransform;
            // A zero requirement hides the divider, but its row still counts in m_TotalRowsUI.
            // RecycleItem reactivates it before it goes back to the pool.
            itemRect.gameObject.SetActive(requiredBits != 0);
        }

        private void AllocateTitleDivider(out RectTransform itemRect, out object userData)
        {
            ChallengeUITitleDivider_Anim titleDivider = m_TitleDividerPool.Alloc(m_ItemView.transform);

            LoadTitleDivider(titleDivider, out itemRect, out userData);

            m_ReloadUI.AddListener(() =>
            {
                RectTransform reloadRect;
                object reloadData;
                LoadTitleDivider(titleDivider, out reloadRect, out reloadData);
            });
        }

        /// <summary>
        /// A title divider has no data to load. Reload only makes it active again.
        /// </summary>
        private void LoadTitleDivider(ChallengeUITitleDivider_Anim titleDivider, out RectTransform itemRect, out object userData)
        {
            userData = titleDivider;
            itemRect = titleDivider.transform as RectTransform;
            itemRect.gameObject.SetActive(true);
        }

        private void AllocateUnlockGroup(ChallengeGroupData inChallengeGroup, out RectTransform itemRect, out object userData)
        {
            ChallengeGroupUI unlockGroupUI = m_GroupPool.Alloc(m_ItemView.transform);

            LoadUnlockGroup(unlockGroupUI, inChallengeGroup, out itemRect, out userData);

            m_ReloadUI.AddListener(() =>
            {
                RectTransform reloadRect;
                object reloadData;
                LoadUnlockGroup(unlockGroupUI, inChallengeGroup, out reloadRect, out reloadData);
            });
        }

        /// <summary>
        /// The unlock pool is passed in so the group UI can draw its InventoryGroupUI children from
        /// it.
        /// </summary>
        private void LoadUnlockGroup(ChallengeGroupUI unlockGroupUI, ChallengeGroupData inChallengeGroup, out RectTransform itemRect, out object userData)
        {
            InventoryGroup[] inventoryGroups = inChallengeGroup.data.data.unlockGroups;

            unlockGroupUI.LoadUI(inventoryGroups, m_UnlockGroupPool, (int)inChallengeGroup.data.data.requiredBits, m_StaleBits, m_CurrentBits);

            itemRect = unlockGroupUI.transform as RectTransform;
            userData = unlockGroupUI;
        }

        private void AllocateChallengeItem(ChallengeMetadata inChallengeMetadata, ChallengeGroupData inGroupData, out RectTransform itemRect, out object userData)
        {
            ChallengeSelectItem challengeItem = null;
            ChallengeTag challengeSO = inChallengeMetadata.challengeTag;

            challengeItem = m_ChallengeItemPool.Alloc(m_ItemView.transform);
      
            LoadChallengeItem(challengeItem, inChallengeMetadata, inGroupData, out itemRect, out userData);

            m_ReloadUI.AddListener(() => {
                RectTransform reloadRect;
                object reloadData;
                LoadChallengeItem(challengeItem, inChallengeMetadata, inGroupData, out reloadRect, out reloadData);
            });
        }
        private void LoadChallengeItem(ChallengeSelectItem challengeItem, ChallengeMetadata inChallengeMetadata, ChallengeGroupData inGroupData, out RectTransform itemRect, out object userData)
        {
            int requireBits = (int)inGroupData.data.data.requiredBits;

            // The animation is queued before the newness check, and each challenge is tested on
            // its own against the group's requirement.
            m_LoadingAnimations.Add(challengeItem.LoadUI(inChallengeMetadata, inGroupData.campaign, requireBits, m_StaleBits, m_CurrentBits, inGroupData.data.data.isUnavailable));

            if(m_StaleBits < requireBits
                && requireBits <= m_CurrentBits)
            {
                m_NewChallenges.Add(inChallengeMetadata);
            }
            
           

            itemRect = challengeItem.transform as RectTransform;
            userData = challengeItem;
        }

        /// <summary>
        /// The count that AddChallengeGroup accumulated. It must agree with the row ranges that
        /// GetItem resolves.
        /// </summary>
        int IItemViewSource.GetItemCount()
        {
            return m_TotalRowsUI;
        }

        /// <summary>
        /// Finds the item's type by trying each cast; the first that succeeds decides which pool
        /// takes it. Items are reactivated before freeing because loads may have hidden them.
        /// userData of any other type is left untouched.
        /// </summary>
        void IItemViewSource.RecycleItem(RectTransform itemRect, object userData)
        {
            ChallengeSelectItem item = userData as ChallengeSelectItem;
            ChallengeUIBitsDivider_Anim bitItem = userData as ChallengeUIBitsDivider_Anim;
            ChallengeUITitleDivider_Anim titleFItem = userData as ChallengeUITitleDivider_Anim;
            ChallengeGroupUI unlockItem = userData as ChallengeGroupUI;
            LorbetorRepairSelectionGroup roborepairItem = userData as LorbetorRepairSelectionGroup;
            if (item != null)
            {
                item.gameObject.SetActive(true);
                item.FreeUI();
                m_ChallengeItemPool.Free(item);
            }
            else if (bitItem != null)
            {
                bitItem.gameObject.SetActive(true);
                m_BitDividerPool.Free(bitItem);
            }
            else if(titleFItem != null)
            {
                titleFItem.gameObject.SetActive(true);
                m_TitleDividerPool.Free(titleFItem);
            }
            else if(unlockItem != null)
            {
                unlockItem.gameObject.SetActive(true);
                unlockItem.FreeUI();
                this.m_GroupPool.Free(unlockItem);
            }
            else if(roborepairItem != null)
            {
                roborepairItem.gameObject.SetActive(true);
                roborepairItem.FreeUI();
                m_LorbetorRepairGroupItemPool.Free(roborepairItem);
            }
        }

        //only update if it is the lowest required
        private void UpdateNextRequiredAmount(uint inRequired)
        {
            // Writes the static popup values only for a requirement above current bits, and only
            // once, because of the latch. With current 12 and dividers needing 10, 20 and 30
            // loaded in that order, 10 is skipped and 20 is recorded with last amount 12.
            if (inRequired > m_CurrentBits && !m_UpdateMinRequired)
            {
                LorbetorRepairPopUpInfo.m_NextRequiredAmount = inRequired;
                LorbetorRepairPopUpInfo.m_LastCurrentAmount = m_CurrentBits;
                m_UpdateMinRequired = true;
            }
        }
    }

    /// <summary>
    /// Shows one inventory group's icon and title with a locked, unlocked or unlocking state,
    /// chosen by comparing its bit requirement against the stale and current bit values.
    /// </summary>
    public class InventoryGroupUI : MonoBehaviour
    {
        [SerializeField] TMP_Text m_GroupTitle = null;
        [SerializeField] Image m_GroupIcon = null;
        [SerializeField] ChallengeUIGoup_Anim m_Anim = null;

        /// <summary>
        /// With stale 10 and current 25, a requirement of 5 shows unlocked, 20 animates and unlocks
        /// the group in InventoryManager, and 30 shows locked. Every load in the middle case calls
        /// UnlockInventoryGroup again, including reload passes.
        /// </summary>
        public void LoadUI(InventoryGroup inGroup, int inRequiredBits, int staleBits, int currentBits)
        {
            m_GroupIcon.sprite = inGroup.icon;
            m_GroupTitle.text = inGroup.title;

            //show progress chase
            if (staleBits <= currentBits)
            {
                //already unlocked
                if (inRequiredBits <= staleBits)
                {
                    //show color and default
                    m_Anim.SetUnlocked();
                }
                //currently earned one
                else if (inRequiredBits <= currentBits)
                {
                    //show animation
                    m_Anim.AnimateUnlock();
                    //unlock these
                    InventoryManager.I.UnlockInventoryGroup(inGroup);
                }
                //not earned
                else
                {
                    //show locked
                    m_Anim.SetLocked();
                }
            }
            //already animated before
            else
            {
                //don't animate
                if (currentBits <= inRequiredBits)
                {
                    //show locked
                    m_Anim.SetLocked();
                }
                else
                {
                    //show unlock
                    m_Anim.SetUnlocked();
                }
            }
        }
    }
}
