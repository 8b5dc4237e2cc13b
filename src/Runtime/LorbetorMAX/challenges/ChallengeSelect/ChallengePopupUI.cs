/*
 * Fills a detail popup for one challenge when a ChallengeSelectItem broadcasts LoadPopupMenu, and
 * starts that challenge's scene from the Play button. The popup copies text and images from the
 * challenge metadata, lists its visible objectives, and reads saved progress for the check marks
 * and the budget and time results. Enabling the popup pushes a hotkey context so Escape and Enter
 * act as the Back and Play buttons, and broadcasts SetChallengeUIKeyListeners; disabling reverses
 * both.
 */
using System;
using System.Linq;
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
    public class ChallengePopupUI : MonoBehaviour, IHotKeyContext
    {
        [SerializeField] private TMP_Text m_TitleText;
        [SerializeField] private TMP_Text m_DescriptionText;
        [SerializeField] private Image m_ThumbnailImage;
        [SerializeField] private GameObject m_ThumbnailRoot;
        [SerializeField] private RawImage m_PreviewImage;
        [SerializeField] private Image m_FeaturedPartImage;
        [SerializeField] private GameObject m_FeaturedPartRoot;
        [SerializeField] private Button m_PlayButton;
        [SerializeField] private Button m_BackButton;
        [SerializeField] private Image m_CampaignImage;
        [SerializeField] private TMP_Text m_FeaturedPartText;
        [SerializeField] private ObjectiveCompletionUI m_ObjectiveCompletion;
        [SerializeField] private Image[] m_ObjectiveCheckMarks;
        [SerializeField] private TMP_Text[]  m_ObjectiveDescr;
        [SerializeField] private Sprite m_CheckedSprite;
        [SerializeField] private Sprite m_UncheckedSprite;
        [SerializeField] private Color m_CheckedColor;
        [SerializeField] private Color m_UnCheckedColor;
        [SerializeField] private TMP_Text m_BudgetDisplay;
        [SerializeField] private TMP_Text m_TimeDisplay;
        [SerializeField] string m_BudgetDefaultText = "$-";
        [SerializeField] string m_TimeDefaultText = "--:--";

        private Messenger m_Messenger;

        private ScenePath? m_Scene;

        private ChallengeMetadata m_Challenge;

        private Campaign m_Campaign;

        void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register(ChallengeSelectItem.Message.LoadPopupMenu, (ChallengeSelectItem.Message.PopUpArguments arg) =>
                {
                    LoadUI(arg.challenge, arg.campaign);
                    // Play stays disabled until the bit animations have finished; if they finish
                    // after the popup opens, the FinishedBitAnimations handler below enables it.
                    m_PlayButton.interactable = arg.IntroAnimationFinished;
                })
                .Register(ChallengeSelectSource.Message.FinishedBitAnimations, () =>
                {
                    m_PlayButton.interactable = true;
                });
            m_PlayButton.onClick.AddListener(LoadScene);
        }

        private void LoadUI(ChallengeMetadata inChallengeMetadata, Campaign inCampaign)
        {
            m_Campaign = inCampaign;
            m_Challenge = inChallengeMetadata;
            m_TitleText.text = inChallengeMetadata?.title;
            m_DescriptionText.text = inChallengeMetadata?.description;

            // featuredGroupOption is read with TryGetValue; with no featured group both icon and
            // title are cleared, so HideNullImage hides the featured part root.
            if (inChallengeMetadata != null && inChallengeMetadata.featuredGroupOption.TryGetValue(out var group))
            {
                m_FeaturedPartImage.sprite = group.icon;
                m_FeaturedPartText.text = group.title;
            }
            else
            {
                m_FeaturedPartImage.sprite = null;
                m_FeaturedPartText.text = null;
            }

            m_ThumbnailImage.sprite = inChallengeMetadata?.thumbnail;
            m_PreviewImage.texture = inChallengeMetadata.previewTexture;
            m_CampaignImage.sprite = inCampaign.logo;

            // Each root is shown only when its image got a sprite, so missing art hides the whole
            // frame rather than leaving an empty image.
            HideNullImage(m_FeaturedPartImage, m_FeaturedPartRoot);
            HideNullImage(m_ThumbnailImage, m_ThumbnailRoot);
            HideNullImage(m_CampaignImage, m_CampaignImage.gameObject);

            m_Scene = inChallengeMetadata?.scene;

            // Load challenge objectives, skipping secret ones
            int index = 1;
            // The Win objective always goes into slot 0; other non-secret objectives fill slots 1
            // upward in order, and any past the last slot are dropped. For objectives Win, A,
            // secret B, C with three slots the text is Win, A, C.
            foreach (IChallengeObjectiveMetadata objective in inChallengeMetadata!.objectives)
            {
                if (objective.info.Type == ChallengeObjectives.ObjectiveType.Win)
                {
                    m_ObjectiveDescr[0].text = objective.info.Description;
                    continue;
                }
                if(!objective.isSecret)
                {
                    if (m_ObjectiveDescr.Length > index)
                    { 
                        m_ObjectiveDescr[index++].text = objective.info.Description;
                    }
                }
            }

            // Saved progress is looked up by campaign id and challenge id; ObjectiveStatus gives
            // three flags that map to the three check marks by index.
            if (ProgressionManager.I.data.GetChallenge(inCampaign.id, inChallengeMetadata.id, out ChallengeProgressData data))
            {
                data.ObjectiveStatus(inChallengeMetadata, out bool status1, out bool status2, out bool status3);
                
                m_ObjectiveCheckMarks[0].sprite = status1 ? m_CheckedSprite : m_UncheckedSprite;
                m_ObjectiveCheckMarks[0].color = status1 ? m_CheckedColor : m_UnCheckedColor;
                m_ObjectiveCheckMarks[1].sprite = status2 ? m_CheckedSprite : m_UncheckedSprite;
                m_ObjectiveCheckMarks[1].color = status2 ? m_CheckedColor : m_UnCheckedColor;
                m_ObjectiveCheckMarks[2].sprite = status3 ? m_CheckedSprite : m_UncheckedSprite;
                m_ObjectiveCheckMarks[2].color = status3 ? m_CheckedColor : m_UnCheckedColor;

                // Uses the first extras entry for the Budget mode; with no such entry or no
                // per-mode data the text is set to null, not to the default text.
                m_BudgetDisplay.text = data.extras.FirstOrDefault(a => a.gameModeKey == GameModeKey.Budget)?.perModeData?.DisplayText();
                m_TimeDisplay.text = data.extras.FirstOrDefault(a => a.gameModeKey == GameModeKey.Time)?.perModeData?.DisplayText();
            }
            else// if no save data found
            {
                // Without save data every mark is unchecked and the serialized placeholder texts
                // are shown.
                m_ObjectiveCheckMarks[0].sprite = m_UncheckedSprite;
                m_ObjectiveCheckMarks[0].color = m_UnCheckedColor;
                m_ObjectiveCheckMarks[1].sprite = m_UncheckedSprite;
                m_ObjectiveCheckMarks[1].color = m_UnCheckedColor;
                m_ObjectiveCheckMarks[2].sprite = m_UncheckedSprite;
                m_ObjectiveCheckMarks[2].color = m_UnCheckedColor;

                m_BudgetDisplay.text = m_BudgetDefaultText;
                m_TimeDisplay.text = m_TimeDefaultText;
            }
            
            // The objective completion display runs as a separate routine, so LoadUI returns
            // before its animation ends.
            Routine.Start(m_ObjectiveCompletion.LoadUI(inChallengeMetadata, inCampaign, true, false));
        }

        private void HideNullImage(Image inImage, GameObject inRoot)
        {
            inRoot.SetActive(inImage.sprite != null);
        }

        private void LoadScene()
        {
            // Nothing happens until a challenge with a scene has been loaded; the relative path is
            // turned into its cooked path, and campaign and challenge travel to the new scene in a
            // ChallengeSceneParameter.
            if (m_Scene != null)
            {
                var path = Cooking.CookingUtil.GetCookedPath(m_Scene?.relativePath);
                SceneLoader.I.LoadScene(new ChallengeSceneParameter(m_Campaign, m_Challenge), path);
            }
        }

        private void SetKeyListeners(bool inValue)
        {
            // Without a HotKeyManager the method returns before the broadcast too, so no
            // SetChallengeUIKeyListeners message is sent.
            if (!HotKeyManager.Exists) return;
            var hotkeyManager = HotKeyManager.I;
            if (inValue)
            {
                hotkeyManager.PushContext(this);
                hotkeyManager.AddListener(HotKeyCode.ESCAPE, HotKeyEvent.Down, EscPressed, this);
                hotkeyManager.AddListener(HotKeyCode.RETURN, HotKeyEvent.Down, EnterPressed, this);
            }
            else
            {
                hotkeyManager.RemoveContext(this);
                hotkeyManager.RemoveListener(HotKeyCode.ESCAPE, HotKeyEvent.Down, EscPressed, this);
                hotkeyManager.RemoveListener(HotKeyCode.RETURN, HotKeyEvent.Down, EnterPressed, this);
            }
            // Broadcasts the opposite of inValue: false while the popup holds the key listeners,
            // true once it releases them.
            m_Messenger.Broadcast(ChallengesUI.Message.SetChallengeUIKeyListeners, !inValue);
        }

        /// <summary>
        /// Escape runs the Back button's click listeners when one is assigned.
        /// </summary>
        private void EscPressed()
        {
            if(m_BackButton != null)
            {
                m_BackButton.onClick.Invoke();
            }
        }

        private void EnterPressed()
        {
            if(m_PlayButton != null)
            {
                m_PlayButton.onClick.Invoke();
            }
        }
        
        /// <summary>
        /// OnEnable and OnDisable keep the hotkey context and listeners paired with the popup's
        /// active state.
        /// </summary>
        void OnEnable()
        {
            SetKeyListeners(true);
        }

        void OnDisable()
        {
            SetKeyListeners(false);
        }
    }
}
