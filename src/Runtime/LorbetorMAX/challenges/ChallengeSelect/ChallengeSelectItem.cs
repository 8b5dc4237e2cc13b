/*
 * Drives one entry in the challenge list: it shows a challenge's title, art and objective
 * progress, picks a locked, unlocking or unlocked look from bit counts, and broadcasts
 * LoadPopupMenu when selected. LoadUI returns a routine that must be run, and FreeUI clears the
 * item for reuse and marks the next load as recycled. It also listens for FinishedBitAnimations,
 * whose flag is passed on to the popup, and for the scroll command, which scrolls the list to this
 * item when it has a finished objective whose bit is uncollected.
 */
using System.Collections;
using System.Collections.Generic;
using BeauCast;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using I2.Loc;
using Lorbetor;
using static Lorbetor.GameModes.GameModeMetadata;
using Lorbetor.Progression;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Lorbetor
{
    internal class ChallengeSelectItem: MonoBehaviour
    {
        [SerializeField] private Button m_SelectButton;
        [SerializeField] private TMP_Text m_TitleText;
        [SerializeField] private TMP_Text m_DescriptionText;
        [SerializeField] private Image m_FeaturedPartImage;
        [SerializeField] private Image m_FeaturedPartBackground;
        [SerializeField] private Image m_CampaignImage;
        [SerializeField] private Image m_ThumbnailImage;
        [SerializeField] private Image m_ThumbnailBackground;
        [SerializeField] private ObjectiveCompletionUI m_ObjectiveCompletion;
        [SerializeField] private ChallengeUIItem_Anim m_ChallengeAnim;
        [SerializeField] private ScrollRect m_ScrollRect;
        [SerializeField] private RectTransform m_UnavailableOverlay;

        private bool m_Loaded = false;

        private bool m_Recycled = false;
        
        private Messenger m_Messenger;

        private ChallengeMetadata m_Challenge;

        private Campaign m_Campaign;

        private bool m_IntroAnimationFinished;

        public static class Message
        {
            /// <summary>
            /// Carries the selected challenge, its campaign and whether the intro animation has
            /// finished, which the popup uses to enable its Play button.
            /// </summary>
            public static readonly MsgType<PopUpArguments> LoadPopupMenu = MsgType.Declare<PopUpArguments>("ChallengeSelectItem.LoadPopupMenu").Force().Immediate();
            public struct PopUpArguments
            {
                public ChallengeMetadata challenge;
                public Campaign campaign;
                public bool IntroAnimationFinished;
            }
        }
        void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register(ChallengeSelectSource.Message.FinishedBitAnimations, () => { m_IntroAnimationFinished = true;})
                .Register(ChallengeSelectSource.Message.Cmd_ScrollToNewChallenges, OnScrollCommand);
            if (m_SelectButton != null)
            {
                m_SelectButton.onClick.AddListener(LoadPopup);
            }
        }

        /// <summary>
        /// Being an iterator, none of this body runs until the routine is first stepped; the state
        /// flags are updated on that first step, before waiting on the objective routine.
        /// </summary>
        public IEnumerator LoadUI(ChallengeMetadata inChallengeMetadata, Campaign inCampaign, int inRequiredBits, int staleBits, int currentBits, bool inIsUnavailable = false)
        {
            m_TitleText.text = inChallengeMetadata.title;

            if (m_DescriptionText != null)
            {
                m_DescriptionText.text = inChallengeMetadata.description;
            }

            m_CampaignImage.sprite = inChallengeMetadata.thumbnail;

            if (inChallengeMetadata.featuredGroupOption.TryGetValue(out var group))
            {
                m_FeaturedPartImage.sprite = group.icon;
            }
            else
            {
                m_FeaturedPartImage.sprite = null;
            }
            
            m_CampaignImage.sprite = inCampaign.logo;
            m_ThumbnailImage.sprite = inChallengeMetadata.thumbnail;

            IEnumerator objectiveRoutine = null;

            m_Challenge = inChallengeMetadata;
            m_Campaign = inCampaign;
            
            HideNullImage(m_CampaignImage);
            HideNullImage(m_ThumbnailImage, m_ThumbnailBackground);
            HideNullImage(m_FeaturedPartImage, m_FeaturedPartBackground);

            if (!m_Loaded)
            {
                //When the scene first loads, initialize all items to locked
                m_ChallengeAnim.SetLocked();
            }

            if (inIsUnavailable)
            {
                m_ChallengeAnim.SetLocked();
                m_UnavailableOverlay.gameObject.SetActive(true);
            }
            else
            {
                // The look is chosen from three bit counts. With required 10, stale 5 and current
                // 12 the unlock animates; with stale 12 and current 12 the item is set unlocked at
                // once; with current 8 it stays locked. When stale exceeds current none of these
                // runs and the previous look is kept.
                if (staleBits <= currentBits)
                {
                    if (currentBits < inRequiredBits)
                    {
                        m_ChallengeAnim.SetLocked();
                    }

                    //(light UI, seen faded version previously, have enough bits now)
                    if (staleBits < inRequiredBits && inRequiredBits <= currentBits)
                    {
                        objectiveRoutine = m_ChallengeAnim.AnimateUnlock();
                    }

                    //(light UI, already seen light version)
                    if (inRequiredBits <= staleBits)
                    {
                        m_ChallengeAnim.SetUnlocked();

                    }
                }
            }

            if (objectiveRoutine == null)
            {
                // m_Recycled is true only on the first load after FreeUI and is passed on to the
                // objective display.
                objectiveRoutine = m_ObjectiveCompletion.LoadUI(inChallengeMetadata, inCampaign, m_Recycled);
            }
            else
            {
                //Run both animations parallel
                objectiveRoutine = Routine.Combine(objectiveRoutine, m_ObjectiveCompletion.LoadUI(inChallengeMetadata, inCampaign, m_Recycled));
            }


            m_Loaded = true;
            m_Recycled = false;
            yield return objectiveRoutine;
        }

        private void HideNullImage(Image inImage, Image inBackground = null)
        {
            // Disables the Image component rather than its GameObject; a background, when given,
            // follows the same state.
            inImage.enabled = inImage.sprite != null;

            if (inBackground)
            {
                inBackground.enabled = inImage.enabled;
            }
        }

        public void FreeUI()
        {
            // Clears the objective display and forgets the challenge, so a scroll command received
            // while the item is free returns early.
            m_ObjectiveCompletion.clear();
            m_Loaded = false;
            m_Recycled = true;
            m_Campaign = null;
            m_Challenge = null;
        }

        private void LoadPopup()
        {
            // Sends the state from the last LoadUI; after FreeUI both challenge and campaign are
            // null.
            m_Messenger?.Broadcast(Message.LoadPopupMenu, new Message.PopUpArguments()
            {
                challenge = m_Challenge,
                campaign = m_Campaign,
                IntroAnimationFinished = m_IntroAnimationFinished
            });
        }

        private void OnScrollCommand()
        {
            if (m_Campaign == null || m_Challenge == null)
            {
                return;
            }

            if (ProgressionManager.I.data.GetObjectiveData(m_Campaign.id, m_Challenge.id, out var list))
            {
                foreach (var objective in list)
                {
                    // ScrollHere may be queued once per qualifying objective; every call computes
                    // the same position.
                    if (objective.IsComplete && !objective.bitCollected)
                    {
                        Routine.StartCall(ScrollHere);
                    }
                }
            }
        }

        [ContextMenu("ScrollHere")]
        private void ScrollHere()
        {
            RectTransform rt = transform as RectTransform;
            // The scrollable range is the parent's height minus the viewport height. Parent 1000,
            // viewport 400 and item y of -300 give 300/600 = 0.5, so the position becomes 1 - 0.5
            // = 0.5, where 1 is the top.
            var totalHeight = (transform.parent as RectTransform).sizeDelta.y - m_ScrollRect.viewport.rect.height;
            var normalized = -rt.localPosition.y / totalHeight;
            m_ScrollRect.verticalNormalizedPosition = 1f - normalized;
        }
    }
}
