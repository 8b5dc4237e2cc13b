/*
 * One repair group in the selection menu. LoadUI runs as a coroutine: it shows the group's title,
 * sets the lock state by comparing bit counts, and loads one ObjectiveCompletionUI per challenge,
 * ending only when their animations and any unlock animation finish. UpdateLorbetorRepairPopUp
 * then turns the first-bit states into header data, stores it in LorbetorRepairPopUpInfo and
 * broadcasts it to the pop-up. A scroll command brings the group into view when one of its
 * challenges has a completed objective whose bit is uncollected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BeauCast;
using BeauRoutine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class LorbetorRepairSelectionGroup : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI m_TitleTextLoc;
        [SerializeField] Button m_SelectButton;
        [SerializeField] ScrollRect m_ScrollRect;
        [SerializeField] ChallengeUIItem_Anim m_ChallengeAnim;
        [SerializeField] ObjectiveCompletionUI[] m_ObjectiveCompletion;

        private bool m_Loaded;
        private List<ChallengeMetadata> m_Challenges;
        private Campaign m_Campaign;
        private Messenger m_Messenger;
        private bool m_Mute;

        void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger
            .Register(ChallengeSelectSource.Message.Cmd_ScrollToNewChallenges, OnScrollCommand);
        }
        public void Mute(bool inValue)
        {
            m_Mute = inValue;
        }

        /// <summary>
        /// Stops at the first challenge with a completed, uncollected objective, so at most one
        /// scroll starts per message; groups not yet loaded return at once.
        /// </summary>
        private void OnScrollCommand(Message inMessage)
        {
            bool isFound = false;
            if (m_Campaign == null || m_Challenges == null || m_Challenges.Count < 1)
            {
                return;
            }
            foreach (ChallengeMetadata metaData in m_Challenges)
            {
                if (ProgressionManager.I.data.GetObjectiveData(m_Campaign.id, metaData.id, out var data))
                {
                    foreach (var objective in data)
                    {
                        if (objective.IsComplete && !objective.bitCollected)
                        {
                            _ = Routine.StartCall(ScrollHere);
                            isFound = true;
                            break;
                        }
                    }
                    if (isFound)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// ContextMenu lets the scroll be run from the component's Inspector menu; the math is the
        /// same as LorbetorRepairSelectItem.ScrollHere.
        /// </summary>
        [ContextMenu("ScrollHere")]
        void ScrollHere()
        {
            RectTransform rect = (RectTransform)transform;
            RectTransform content = (RectTransform)transform.parent;
            float scrollMax = content.sizeDelta.y - m_ScrollRect.viewport.rect.height;
            float offsetFromTop = -rect.localPosition.y / scrollMax;
            m_ScrollRect.verticalNormalizedPosition = 1 - offsetFromTop;
        }

        /// <summary>
        /// Clearing m_Loaded makes the next LoadUI show the locked state before deciding; m_Mute
        /// stays true until Mute(false) is called.
        /// </summary>
        public void FreeUI()
        {
            m_Loaded = false;
            m_Mute = true;
        }

        public IEnumerator LoadUI(List<ChallengeMetadata> inChallengeMetadata, Campaign inCampaign, int inRequiredBits, int staleBits, int currentBits, string inDisplayName)
        {
            // Each challenge's completion widget gets one objective bit; m_ObjectiveCompletion
            // must have at least as many entries as there are challenges.
            for (int i = 0; i < inChallengeMetadata.Count; i++)
            {
                m_ObjectiveCompletion[i].EnableNumberOfObjectiveBits(1);
            }
            IEnumerator wait = null;

            m_Challenges = inChallengeMetadata;
            m_Campaign = inCampaign;

            if (!m_Loaded)//before load
            {
                m_ChallengeAnim.SetLocked();
            }

            m_TitleTextLoc.text = inDisplayName;

            // The lock state comes from three counts. With required 5: stale 3 and current 6
            // animate the unlock, stale 6 sets unlocked, and current 4 stays locked. When
            // staleBits exceeds currentBits none of these run, and only the before-load lock
            // applies.
            if (staleBits <= currentBits)
            {
                if (currentBits < inRequiredBits)
                {
                    m_ChallengeAnim.SetLocked();
                }
                if (staleBits < inRequiredBits && inRequiredBits <= currentBits)
                {
                    wait = m_ChallengeAnim.AnimateUnlock();
                }
                if (inRequiredBits <= staleBits)
                {
                    m_ChallengeAnim.SetUnlocked();
                }
            }

            for (int i = 0; i < inChallengeMetadata.Count; i++)
            {
                if (wait == null)
                {
                    // inForceReload is false, so a widget that is already loaded returns at once
                    // without replaying its animation.
                    wait = m_ObjectiveCompletion[i].LoadUI(inChallengeMetadata[i], inCampaign, false, m_Mute);

                }
                else
                {
                    // Combining keeps the unlock animation and every widget's load in one
                    // enumerator that the final yield waits on.
                    wait = Routine.Combine(wait, m_ObjectiveCompletion[i].LoadUI(inChallengeMetadata[i], inCampaign, false, m_Mute));
                }
            }
            m_Loaded = true;
            yield return wait;
        }
        /// <summary>
        /// Stores the group's header bit info in the static pop-up info and
        /// broadcasts it to the LorbetorRepair pop-up UI.
        /// </summary>
        public void UpdateLorbetorRepairPopUp()
        {
            // Collects the indices of widgets whose first bit is filled; with three challenges
            // where only 0 and 2 are filled, the header info becomes (3, [0, 2]).
            List<int> headerBitIndex = new List<int>();
            for (int i = 0; i < m_ObjectiveCompletion.Length; i++)
            {
                if (m_ObjectiveCompletion[i].IsFirstFilled())
                {
                    headerBitIndex.Add(i);
                }
            }
            //Assigns Static Values For LorbetorRepairPopUpUI with the group's campaign and challenges, sent with LoadChallenges
            LorbetorRepairPopUpInfo.m_GroupInfo = new Tuple<Campaign, List<ChallengeMetadata>>(m_Campaign, m_Challenges);
            //Assigns Static Values For LorbetorRepairPopUpUI to show top Header Bits in observer Message UpdateHeaderBits
            LorbetorRepairPopUpInfo.m_HeaderBitInfo = new Tuple<int, List<int>>(m_Challenges.Count, headerBitIndex);
            // The group data goes out first, then the header bits and the title, each using the
            // values just stored in LorbetorRepairPopUpInfo.
            Messenger.Root.Broadcast(LorbetorRepairSelectionSource.Message.LoadChallenges, LorbetorRepairPopUpInfo.m_GroupInfo);
            Messenger.Root.Broadcast(LorbetorRepairPopUpUI.Message.UpdateHeaderBits, LorbetorRepairPopUpInfo.m_HeaderBitInfo);
            Messenger.Root.Broadcast(LorbetorRepairPopUpUI.Message.UpdateHeaderTitleName, m_TitleTextLoc.text);
        }
    }
}
