/*
 * A pop-up panel that gets the selected challenge and its header data as messages, not direct
 * calls, and starts the challenge scene when the play button is pressed. Awake registers three
 * handlers: one for the title text, one for the header bits, and one for the campaign/challenge
 * pair that LoadScene later reads. The play button loads a scene only after a campaign, a
 * challenge and a scene have all arrived. Disabling the panel empties and hides every header bit,
 * so each showing starts from a blank header.
 */
using System;
using System.Collections.Generic;
using BeauCast;
using BeauRoutine;
using Cooking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class LorbetorRepairPopUpUI : MonoBehaviour
    {
        [SerializeField] Image m_ThumbnailImage;
        [SerializeField] TMP_Text m_TitleText;
        [SerializeField] ChallengeUIObjective_Anim[] m_HeaderBits;
        [SerializeField] Button m_PlayButton;
        private Messenger m_Messenger;
        private Campaign m_Campaign;
        private ChallengeMetadata m_Challenge;
        private ScenePath? m_Scene;

        public static class Message
        {
            public static MsgType<string> UpdateHeaderTitleName = MsgType.Declare<string>("LorbetorRepairPopUpUI.UpdateHeaderTitleName").Force().Immediate();
            public static MsgType<Tuple<int, List<int>>> UpdateHeaderBits = MsgType.Declare<Tuple<int, List<int>>>("LorbetorRepairPopUpUI.UpdateHeaderBits").Force().Immediate();
            public static MsgType<Tuple<Campaign,ChallengeMetadata>> LoadSelectedChallenge = MsgType.Declare<Tuple<Campaign, ChallengeMetadata>>("LorbetorRepairPopUpUI.LoadSelectedChallenge").Force().Immediate();
        }

        void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger
            .Register<Tuple<int, List<int>>>(LorbetorRepairPopUpUI.Message.UpdateHeaderBits, UpdateHeaderBits)
            .Register<string>(LorbetorRepairPopUpUI.Message.UpdateHeaderTitleName, UpdateHeaderTitle)
            .Register<Tuple<Campaign, ChallengeMetadata>>(LorbetorRepairPopUpUI.Message.LoadSelectedChallenge, LoadSelectedScene);

            if(m_PlayButton != null)
            {
                m_PlayButton.onClick.AddListener(LoadScene);
            }
        }

        /// <summary>
        /// Caches the pair for LoadScene; a null challenge leaves m_Scene null through the
        /// null-conditional, which keeps the play button inert.
        /// </summary>
        private void LoadSelectedScene(Tuple<Campaign, ChallengeMetadata> inValues)
        {
            m_Campaign = inValues.Item1;
            m_Challenge = inValues.Item2;
            m_Scene = inValues.Item2?.scene;
        }

        private void LoadScene()
        {

            // All three must be set; until a LoadSelectedChallenge message arrives, clicks do
            // nothing.
            if (m_Campaign != null && m_Scene.HasValue && m_Challenge != null)
            {
                string cookedPath = CookingUtil.GetCookedPath(m_Scene?.relativePath);
                SceneLoader.I.LoadScene(new ChallengeSceneParameter(m_Campaign, m_Challenge), cookedPath);
            }
        }

        private void OnDisable()
        {
            foreach (var bit in m_HeaderBits)
            {
                bit.SetEmpty();
                bit.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Shows the header bits and fills the collected ones.
        /// </summary>
        /// <param name="inValue"></param>
        private void UpdateHeaderBits(Tuple<int, List<int>> inValue)
        {
            // Item1 is how many bits to show and Item2 lists the indices to fill, e.g. (3, [0, 2])
            // shows bits 0 to 2 and fills 0 and 2; both must stay below m_HeaderBits.Length.
            // Nothing here hides or empties bits, which is why OnDisable resets them.
            for (int i = 0; i < inValue.Item1; i++)
            {
                m_HeaderBits[i].gameObject.SetActive(true);
            }
            foreach (var index in inValue.Item2)
            {
                m_HeaderBits[index].SetFilled();
            }
        }

        private void UpdateHeaderTitle(string inDisplayName)
        {
            m_TitleText.text = inDisplayName;
        }
    }
}
