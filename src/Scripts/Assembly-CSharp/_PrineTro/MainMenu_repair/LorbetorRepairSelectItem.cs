/*
 * One challenge row in the repair list. LoadUI shows the challenge's thumbnail, title and
 * description, marks completed objectives on its ObjectiveCompletionUI, and keeps the campaign and
 * challenge for later. A ScrollToNewChallenges message makes a loaded row scroll its ScrollRect to
 * itself when it has a completed objective whose bit is not yet collected. FreeUI drops the stored
 * pair, so the row then ignores that message.
 */
using BeauCast;
using BeauRoutine;
using BeauRoutine.Extensions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class LorbetorRepairSelectItem : MonoBehaviour
    {
        [SerializeField] TMP_Text m_TitleText;
        [SerializeField] TMP_Text m_DescriptionText;
        [SerializeField] Image m_ThumbnailImage;
        [SerializeField] ScrollRect m_ScrollRect;
        [SerializeField] ObjectiveCompletionUI m_ObjectiveCompletion;
        private Campaign m_Campaign;
        private ChallengeMetadata m_Challenge;
        private Messenger m_Messenger;

        void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger
            .Register(LorbetorRepairSelectionSource.Message.ScrollToNewChallenges, OnScrollCommand);
        }
        private void OnScrollCommand()
        {
            // Rows freed by FreeUI or never loaded skip the progression lookup.
            if (m_Campaign == null || m_Challenge == null)
            {
                return;
            }

            if (ProgressionManager.I.data.GetObjectiveData(m_Campaign.id, m_Challenge.id, out var data))
            {
                foreach (var objective in data)
                {
                    if (objective.IsComplete && !objective.bitCollected)
                    {
                        _ = Routine.StartCall(ScrollHere);
                    }
                }

            }
        }

        public void FreeUI()
        {
            m_ObjectiveCompletion.clear();
            m_Campaign = null;
            m_Challenge = null;
        }

        public void LoadUI(ChallengeMetadata inChallengeMetadata, Campaign inCampaign)
        {
            m_Campaign = inCampaign;
            m_Challenge = inChallengeMetadata;
            m_ThumbnailImage.sprite = inChallengeMetadata.thumbnail;
            m_TitleText.text = inChallengeMetadata.title;
            if(m_DescriptionText != null)
            {
                m_DescriptionText.text = inChallengeMetadata.description;
            }
            // Objective Completion
            if (ProgressionManager.I.data.GetObjectiveData(m_Campaign.id, m_Challenge.id, out var data))
            {
                foreach (var objective in data)
                {
                    if (objective.IsComplete)
                    {
                        // Every completed objective targets bit 0; the fill is animated, with
                        // sound, only when the bit is not yet collected.
                        m_ObjectiveCompletion.FillFirstBit(!objective.bitCollected);
                    }
                }
            }
        }

        public void ScrollHere()
        {
            // Assumes the row's parent is the scroll content and that its localPosition.y grows
            // more negative downward. Example: content height 1000 and viewport 400 give scrollMax
            // 600; a row at y = -300 yields an offset of 0.5, so verticalNormalizedPosition
            // becomes 0.5, where 1 is the top.
            RectTransform rect = (RectTransform)transform;
            RectTransform content = (RectTransform)transform.parent;
            float scrollMax = content.sizeDelta.y - m_ScrollRect.viewport.rect.height;
            float offsetFromTop = -rect.localPosition.y / scrollMax;
            m_ScrollRect.verticalNormalizedPosition = 1 - offsetFromTop;
        }
    }
}
