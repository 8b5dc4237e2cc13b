/*
 * Feeds a scrolling ItemView with one pooled row per challenge and tracks which row's toggle is
 * selected. A LoadChallenges message stores the campaign and challenge list and reloads the view.
 * The view then asks this source for the count, builds rows through GetItem and hands them back
 * through RecycleItem. Selecting a row enables the play button and broadcasts the chosen
 * challenge. While enabled, Escape and Return are bound to the back and play buttons, and
 * ChallengesUI is told to drop its own key listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BeauCast;
using BeauPools;

using BeauRoutine;

using BeauUtil;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor {
    public class LorbetorRepairSelectionSource : MonoBehaviour, IItemViewSource, IHotKeyContext {
        #region Inspector

        [SerializeField] private ItemView m_ItemView = null;
        [SerializeField] private LorbetorRepairSelectItem m_LorbetorRepairSelectItem = null;
        [SerializeField] private Transform m_PoolRoot = null;
        [SerializeField] private Button m_PlayButton = null;
        [SerializeField] private Button m_BackButton = null;
        [SerializeField] private ScrollRect m_ScrollView = null;

        #endregion // Inspector

        /// <summary>
        /// Collects one callback per allocated row that reloads that row's UI; it is emptied on
        /// every LoadChallenges, dropping callbacks tied to the previous list.
        /// </summary>
        private UnityEvent m_ReloadUI = new UnityEvent();

        private PrefabPool<LorbetorRepairSelectItem> m_LorbetorRepairItemPool = null;

        /// <summary>
        /// Row count reported to the view; 0 until the first LoadChallenges.
        /// </summary>
        private int m_TotalRowsUI;
        /// <summary>
        /// Toggles of the rows currently allocated, in allocation order; UpdateToggles uses a
        /// toggle's position here as its challenge index.
        /// </summary>
        private List<Toggle> m_ItemToggles = new List<Toggle>();

        private List<ChallengeMetadata> m_ChallengeList;
        private Campaign m_Campaign;

        private Messenger m_Messenger;

        private void Awake() {

            m_ItemView.source = this;

            // The pool root is kept inactive so pooled rows stay hidden until allocated.
            m_PoolRoot.gameObject.SetActive(false);
            m_LorbetorRepairItemPool = new PrefabPool<LorbetorRepairSelectItem>(15, m_LorbetorRepairSelectItem, m_PoolRoot);

            Pool.Prewarm(m_LorbetorRepairItemPool);

            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<Tuple<Campaign, List<ChallengeMetadata>>>(Message.LoadChallenges, LoadChallenges);
        }

        private void OnEnable() {
            Routine.Start(InitScroll());
            SetKeyListeners(true);
        }

        private void LoadChallenges(Tuple<Campaign, List<ChallengeMetadata>> inData) {
            m_Campaign = inData.Item1;
            m_ChallengeList = inData.Item2;

            m_ReloadUI.RemoveAllListeners();

            // Refresh UI
            m_TotalRowsUI = m_ChallengeList.Count;
            m_ItemView.Reload();
        }

        #region IItemViewSource

        public ItemViewItemInfo GetItem(int index) {
            ItemViewItemInfo info = default(ItemViewItemInfo);
            info.parent = null;

            // index must lie within the challenge list, which is null until LoadChallenges runs.
            AllocateChallengeItem(m_ChallengeList[index], out info.itemRect, out info.userData);

            return info;
        }

        private void AllocateChallengeItem(ChallengeMetadata inChallengeMetadata, out RectTransform itemRect, out object userData) {

            LorbetorRepairSelectItem challengeItem = m_LorbetorRepairItemPool.Alloc(m_ItemView.transform);

            LoadChallengeItem(challengeItem, inChallengeMetadata, out itemRect, out userData);
            m_ReloadUI.AddListener(() => {
                RectTransform reloadedRect;
                object reloadedData;
                LoadChallengeItem(challengeItem, inChallengeMetadata, out reloadedRect, out reloadedData);
            });
            Toggle challengeToggle = challengeItem.gameObject.GetComponent<Toggle>();
            if (challengeToggle != null) {
                // A reused pooled row may still carry an earlier selection, so its toggle is
                // cleared without firing its callbacks.
                challengeToggle.SetIsOnWithoutNotify(false);
                m_ItemToggles.Add(challengeToggle);
            }
        }

        private void LoadChallengeItem(LorbetorRepairSelectItem challengeItem, ChallengeMetadata inChallengeMetadata, out RectTransform itemRect, out object userData) {

            // Hook up ui to view
            challengeItem.LoadUI(inChallengeMetadata, m_Campaign);

            // RectTransform and userData
            itemRect = (RectTransform)challengeItem.transform;
            userData = challengeItem;
            // Activated explicitly because RecycleItem deactivates rows before returning them to
            // the pool.
            itemRect.gameObject.SetActive(true);
        }
        
        public int GetItemCount() {
            return m_TotalRowsUI;
        }

        public void RecycleItem(RectTransform itemRect, object userData) {
            LorbetorRepairSelectItem challengeItem = userData as LorbetorRepairSelectItem;
            if (challengeItem != null) {
                // Clean up and put back in pool
                challengeItem.gameObject.SetActive(false);

                challengeItem.FreeUI();
                m_LorbetorRepairItemPool.Free(challengeItem);
                Toggle challengeToggle = challengeItem.gameObject.GetComponent<Toggle>();
                if (challengeToggle != null) {
                    // Keeps m_ItemToggles limited to rows that are currently allocated.
                    m_ItemToggles.Remove(challengeToggle);
                }
            }
        }

        #endregion // IItemViewSource

        public void UpdateToggles(Toggle inToggle) {
            // Play is enabled only while the toggle that fired is on.
            m_PlayButton.interactable = inToggle.isOn;
            foreach (Toggle toggle in m_ItemToggles) {
                // Other toggles are turned off without notification, so their own callbacks do not
                // run. The fired toggle still triggers one broadcast of its challenge, whether it
                // was switched on or off.
                if (toggle != inToggle) {
                    toggle.SetIsOnWithoutNotify(false);
                    continue;
                }
                // Send Message To Info Window
                int itemIndex = m_ItemToggles.IndexOf(inToggle);
                m_Messenger.Broadcast(LorbetorRepairPopUpUI.Message.LoadSelectedChallenge, new Tuple<Campaign, ChallengeMetadata>(m_Campaign, m_ChallengeList[itemIndex]));
            }
        }

        private void OnDisable() {
            m_PlayButton.interactable = false;
            SetKeyListeners(false);
        }
        
        private IEnumerator InitScroll() {
            // After three frames the list is scrolled to its top, since Vector2.up is normalized
            // position (0, 1), and ScrollToNewChallenges is broadcast.
            yield return Routine.WaitFrames(3);
            m_ScrollView.normalizedPosition = Vector2.up;
            m_Messenger.Broadcast(Message.ScrollToNewChallenges);
        }

        #region Key Listeners

        private void SetKeyListeners(bool inValue) {
            // Without a HotKeyManager nothing is bound, and the ChallengesUI message below is not
            // sent either.
            if (!BeauUtil.Singleton<HotKeyManager>.Exists) {
                return;
            }
            HotKeyManager hotKeyManager = BeauUtil.Singleton<HotKeyManager>.I;

            if (inValue) {
                // The context is pushed before the listeners are added, and removed before they
                // are taken off.
                hotKeyManager.PushContext(this);
                hotKeyManager.AddListener(HotKeyCode.Escape, HotKeyEvent.Down, EscPressed, this);
                hotKeyManager.AddListener(HotKeyCode.Return, HotKeyEvent.Down, EnterPressed, this);
            }
            else {
                hotKeyManager.RemoveContext(this);
                hotKeyManager.RemoveListener(HotKeyCode.Escape, HotKeyEvent.Down, EscPressed, this);
                hotKeyManager.RemoveListener(HotKeyCode.Return, HotKeyEvent.Down, EnterPressed, this);
            }
            // ChallengesUI receives the opposite of inValue.
            m_Messenger.Broadcast(ChallengesUI.Message.SetChallengeUIKeyListeners, !inValue);
        }

        private void EscPressed() {
            if (m_BackButton != null) {
                m_BackButton.onClick.Invoke();
            }
        }

        private void EnterPressed() {
            // Return is ignored while Play is not interactable, for example after OnDisable.
            if (m_PlayButton != null && m_PlayButton.interactable) {
                m_PlayButton.onClick.Invoke();
            }
        }

        #endregion // Key Listeners
    
        #region Messages

        static public class Message {
            /// <summary>
            /// LoadChallenges carries the campaign together with its challenge list.
            /// </summary>
            static public MsgType<Tuple<Campaign, List<ChallengeMetadata>>> LoadChallenges = MsgType.Declare<Tuple<Campaign, List<ChallengeMetadata>>>("LorbetorRepairSelectionSource.LoadChallenges").Force().Immediate();
            static public MsgType ScrollToNewChallenges = MsgType.Declare("LorbetorRepairSelectionSource.ScrollToNewChallenges").Force();
        }

        #endregion // Messages
    }
}
