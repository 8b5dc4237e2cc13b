/*
 * Drives one challenge scene. It first works out which campaign and challenge the scene belongs
 * to. It then steps through a chain of sessions held by one SessionManager: intro, tutorial,
 * challenge and results. Each step starts on a message, often sent by the previous session when it
 * finishes. The campaign option and metadata are the shared state; every session and every
 * outgoing scene parameter is built from them, and they are filled in when the scene is activated.
 * A scene load ends the current session, and quitting the application aborts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Algebraic;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using Beaudio;
using Cinemachine;
using Cooking;
using Lorbetor.Scripting;
using Lorbetor.Rendering;
using UnityEngine;

namespace Lorbetor {
    public class ChallengeManager : MonoBehaviour {
        /// <summary>
        /// Message types this manager sends and answers. The Sum payloads carry either a campaign
        /// challenge parameter or a sandbox parameter, built by GetSceneParam.
        /// </summary>
        public static class Message {
            static public readonly MsgType Cmd_PlayIntro = MsgType.Declare("ChallengeManager.Intro").Immediate();
            static public readonly MsgType Cmd_StartTutorial = MsgType.Declare("ChallengeManager.Tutorial").Immediate();
            static public readonly MsgType Cmd_PlayChallenge = MsgType.Declare("ChallengeManager.Challenge").Immediate();
            static public readonly MsgType<ObjectiveResults> Cmd_ShowResults = MsgType.Declare<ObjectiveResults>("ChallengeManager.Results").Immediate();
            static public readonly MsgType Cmd_LoadMainMenu = MsgType.Declare("ChallengeManager.LoadMainMenu").Immediate();
            static public readonly MsgType<Messenger> Cmd_RequestSceneParameter = MsgType.Declare<Messenger>("ChallengeManager.RequestSceneParameter").Immediate();
            static public readonly MsgType Cmd_OpenGifts = MsgType.Declare("ChallengeManager.OpenGifts").Force().Immediate();
            static public readonly MsgType<InventoryMetadata> Cmd_SetOldFeaturedItems = MsgType.Declare<InventoryMetadata>("ChallengeManager.SetOldFeaturedItems").Force().Immediate();
            static public readonly MsgType<Sum<ChallengeSceneParameter, SandboxSceneParameter>> SceneParameter = MsgType.Declare<Sum<ChallengeSceneParameter, SandboxSceneParameter>>("ChallengeManager.SceneActivation").Immediate().Force();
            static public readonly MsgType<Tuple<RSObjective, Sum<ChallengeSceneParameter, SandboxSceneParameter>>> SaveObjective = MsgType.Declare<Tuple<RSObjective, Sum<ChallengeSceneParameter, SandboxSceneParameter>>>("ChallengeManager.SaveObjective");
            static public readonly MsgType<Tuple<ObjectiveResults, Sum<ChallengeSceneParameter, SandboxSceneParameter>>> SaveChallengeResults = MsgType.Declare<Tuple<ObjectiveResults, Sum<ChallengeSceneParameter, SandboxSceneParameter>>>("ChallengeManager.SaveChallengeResults").Immediate();
            static public readonly MsgType<Sum<ChallengeSceneParameter, SandboxSceneParameter>> UpdateObjectiveProgress = MsgType.Declare<Sum<ChallengeSceneParameter, SandboxSceneParameter>>("ChallengeManager.UpdateObjectiveProgress").Immediate();
            static public readonly MsgType Cmd_ResetRobot = MsgType.Declare("ChallengeManager.ResetRobot").Immediate();

        }

        /// <summary>
        /// A present campaign gives a ChallengeSceneParameter pairing it with the current metadata;
        /// no campaign gives a SandboxSceneParameter with only the metadata. Both read m_Metadata
        /// as it stands, so a call made before activation passes null metadata.
        /// </summary>
        private Sum<ChallengeSceneParameter, SandboxSceneParameter> GetSceneParam() {
            return m_Campaign.ToSum().Map(campaign => new ChallengeSceneParameter(campaign, m_Metadata), _ => new SandboxSceneParameter(m_Metadata));
        }




        #region Inspector

        /// <summary>
        /// Shown from Awake until InitRoutine has activated the player.
        /// </summary>
        [SerializeField] private Camera m_InitCamera = null;
        [SerializeField] private float m_FadeInDuration = 0.2f;
        [SerializeField] private IntroController m_IntroController = null;
        [SerializeField] private ChallengeMetadata m_FallbackMetadata = null;
        [SerializeField] private ProgressionConfig m_ProgressionConfig = null;


        #endregion // Inspector

        #region State

        /// <summary>
        /// None means a sandbox or an unresolved campaign; GetSceneParam and the sessions branch on
        /// this.
        /// </summary>
        private Option<Campaign> m_Campaign = Option.None<Campaign>();

        private ChallengeMetadata m_Metadata;

        #endregion // State

        /// <summary>
        /// Every step of the chain goes through Transition here, and OnSceneWillLoad passes null to
        /// leave the current session.
        /// </summary>
        private SessionManager m_SessionManager = new SessionManager();
        private Routine m_InitRoutine;
        private Messenger m_Messenger;

        private string GetUncookedScenePath() {
            return CookingUtil.GetUncookedPath(gameObject.scene.path);
        }

        private void Awake() {
            m_Messenger = Messenger.Require(this)
                .Register<ISceneParameter>(SceneLoader.Message.Activated, OnSceneActivated)
                .Register(Message.Cmd_PlayIntro, PlayIntro)
                .Register(Message.Cmd_StartTutorial, StartTutorial)
                .Register(Message.Cmd_PlayChallenge, PlayChallenge)
                .Register<ObjectiveResults>(Message.Cmd_ShowResults, ShowResults)
                .Register(Message.Cmd_LoadMainMenu, LoadMainMenu)
                .Register<Messenger>(Message.Cmd_RequestSceneParameter, SendSceneParameter)
                .Register(SceneLoader.Message.WillLoad, OnSceneWillLoad)
                .Register<RSObjective>(ObjectivesManager.Message.ObjectiveRankChanged, (RSObjective obj) => {
                    // Rank changes are rebroadcast with the current scene parameter, so listeners
                    // know which campaign or sandbox to save them under.
                    m_Messenger.Broadcast(Message.SaveObjective, Tuple.Create(obj, GetSceneParam()));
                }).Register(ChallengeManager.Message.Cmd_ResetRobot, ResetRepair);

            m_InitCamera.gameObject.SetActive(true);

            m_InitRoutine.Replace(this, InitRoutine());
            m_RobotManager = Singleton<RobotManager>.I;

        }

        private RobotManager m_RobotManager;

        /// <summary>
        /// Explicit challenge or sandbox parameters are taken as given. The editor default and any
        /// unrecognised parameter are resolved by looking up the scene's uncooked path in the
        /// progression config; the unrecognised case also logs a warning.
        /// </summary>
        private void OnSceneActivated(ISceneParameter inParam) {
            switch (inParam) {
                case ChallengeSceneParameter param: {
                        if (param.campaign != null) {
                            m_Campaign = Option.Some(param.campaign);
                        } else {
                            m_Campaign = Option.None<Campaign>();
                        }
                        m_Metadata = param.challenge;
                        break;
                    }
                case SandboxSceneParameter sandboxParam: {
                        m_Campaign = Option.None();
                        m_Metadata = sandboxParam.challengeMetadata;
                        break;
                    }
                case DefaultFromEditorParameter param:
                    FindDefaultSceneMetadata(GetUncookedScenePath(), out m_Campaign, out m_Metadata);

                    break;
                default:
                    FindDefaultSceneMetadata(GetUncookedScenePath(), out m_Campaign, out m_Metadata);
                    Debug.LogWarning("[ChallengeManager] Challenge loaded, but scene activation provided incorrect param");
                    break;
            }

            // Last resort when nothing matched or the parameter carried no challenge; the metadata
            // stays null only if the inspector fallback is also unset.
            if (m_Metadata == null) {
                m_Metadata = m_FallbackMetadata;
            }
        }

        /// <summary>
        /// Linear search. It pairs every leaf challenge of every campaign with Some(campaign), then
        /// every sandbox with None, and compares each scene's relative path to the given path.
        /// Campaign entries come first, so a scene listed both in a campaign and as a sandbox
        /// resolves to the campaign. With no match, FirstOrDefault returns the default tuple,
        /// leaving the metadata null for the caller's fallback.
        /// </summary>
        private void FindDefaultSceneMetadata(string m_ScenePath, out Option<Campaign> inCampaign, out ChallengeMetadata inMetadata) {
            (Option<Campaign> campaignOption, ChallengeMetadata metadata) = m_ProgressionConfig.campaigns
                .SelectMany(campaign => {
                    var leaves = new List<ChallengeMetadataNode>();
                    campaign.GetLeaves(leaves);
                    return leaves.Select(challenge => (Option.Some<Campaign>(campaign), challenge.data));
                }).Concat(m_ProgressionConfig.sandboxes.Select(challenge => (Option.None<Campaign>(), challenge)))
                .FirstOrDefault(tup => tup.Item2.scene.relativePath == m_ScenePath);

            inCampaign = campaignOption;
            inMetadata = metadata;

            // Normalizes a campaign option holding null to None, so IsSome in the sessions means a
            // real campaign.
            if (inCampaign.ContainsNull()) {
                inCampaign = Option.None();
            }
        }

        /// <summary>
        /// Startup order: wait for the scene load, activate the player, hide the init camera,
        /// publish the scene parameter, then begin the intro chain. When loadingIndex is -1, the
        /// screen is cut to black first and faded back in over m_FadeInDuration (0.2 s by default)
        /// once the intro has started.
        /// </summary>
        private IEnumerator InitRoutine() {
            SceneLoader loader = Singleton<SceneLoader>.I;
            if (loader.loadingIndex == -1) {
                RenderFadePass.Fade(Color.black, 0f);
            }
            yield return loader.WaitForLoad();
            yield return PlayerManager.ActivatePlayer();
            m_InitCamera.gameObject.SetActive(false);
            m_Messenger.Broadcast(Message.SceneParameter, GetSceneParam());
            PlayIntro();
            if (loader.loadingIndex == -1) {
                RenderFadePass.Fade(Color.clear, m_FadeInDuration);
            }
        }

        /// <summary>
        /// First link of the chain. If intros are skipped in settings or there is no intro
        /// controller, it goes straight to the tutorial step; otherwise IntroSession broadcasts
        /// Cmd_StartTutorial when the intro ends.
        /// </summary>
        private void PlayIntro() {
            if (!GameSettings.properties.skipLevelIntros.Value && m_IntroController != null) {
                var session = new IntroSession(m_IntroController, m_Metadata);
                m_SessionManager.Transition(session);
            } else {
                StartTutorial();
            }
        }

        private void StartTutorial() {
            // The tutorial is chosen per platform, and null metadata yields no tutorial. A
            // tutorial already marked complete is skipped; otherwise TutorialSession broadcasts
            // Cmd_PlayChallenge when it ends.
            TutorialMetadata tutorial = Platform.mode == PlatformMode.Desktop ? m_Metadata?.desktopTutorial : m_Metadata?.vrTutorial;
            if (tutorial != null && !ProgressionManager.IsTutorialComplete(tutorial.guid)) {
                var session = new TutorialSession(tutorial, m_Messenger);
                m_SessionManager.Transition(session);
            } else {
                PlayChallenge();
            }
        }

        private void PlayChallenge() {
            var session = new ChallengeSession(m_Metadata, m_Campaign, m_Messenger);
            m_SessionManager.Transition(session);
        }

        private void ShowResults(ObjectiveResults inResults) {
            // The session is built before SaveChallengeResults goes out, so its constructor reads
            // the high score as it was before this run. @return(null) unwraps the campaign option
            // and gives null for sandboxes.
            var session = new ResultsSession(inResults, m_Campaign.@return(null), m_Metadata);
            m_Messenger.Broadcast(Message.SaveChallengeResults, Tuple.Create(inResults, GetSceneParam()));
            // Objective progress is refreshed only after the results UI closes, through
            // ResultsSession.EndSession.
            session.OnClose.AddListener(() => {
                m_Messenger.Broadcast(Message.UpdateObjectiveProgress, GetSceneParam());
            });
            m_SessionManager.Transition(session);
        }

        private void LoadMainMenu() {
            // Loading still goes ahead with null metadata; only the warning marks the missing
            // challenge.
            if (m_Metadata == null) {
                Debug.LogWarning($"[ChallengeManager] Metadata has not been cached, as a result, main menu will not transistion to challenge select");
            }
            Singleton<SceneLoader>.I.LoadMainMenu(m_Campaign, m_Metadata);
        }

        /// <summary>
        /// Replies only to the requesting messenger, and only once metadata is known; an earlier
        /// request gets no reply.
        /// </summary>
        private void SendSceneParameter(Messenger inMessenger) {
            if (m_Metadata != null) {
                inMessenger.Send(ChallengeManager.Message.SceneParameter, GetSceneParam());
            }
        }

        private void OnSceneWillLoad() {
            // A new scene is about to load, so the current session is ended first.
            m_SessionManager.Transition(null);
        }

        private void OnApplicationQuit() {
            // On quit the session is aborted rather than ended; ChallengeSession autosaves in its
            // abort path.
            m_SessionManager.AbortSession();
        }

        /// <summary>
        /// Loads the challenge's preloaded robot, if it has one, from the repair robots folder as
        /// name plus ".lorbetor". The load itself runs later, inside the metadata cache callback.
        /// </summary>
        private void LoadPreloadRobot() {
            string outOfTutorialRobot;
            if (m_Metadata.preloadedRobotNameOption.TryGetValue(out outOfTutorialRobot)) {
                string path = IOUtil.LorbetorRepairRobotsDirectory + "/" + outOfTutorialRobot + ".lorbetor";
                m_RobotManager.metadataCache.Get(path, (inLorbetorMeta) => {
                    m_RobotManager.Load(path, inLorbetorMeta, false, false, false);
                });
            }
        }

        /// <summary>
        /// Restarts the current challenge: it leaves live mode, reloads the preloaded robot, then
        /// reruns the chain from the tutorial step, skipping the intro.
        /// </summary>
        private void ResetRepair() {
            if (Playspace.liveMode) {
                Playspace.SetLiveMode(false, false);
            }
            LoadPreloadRobot();
            StartTutorial();
        }

        /// <summary>
        /// Falls back to the inspector metadata when none is cached, and returns false when neither
        /// is set.
        /// </summary>
        public bool IsCurrentChallengeOfType(ChallengeTag inType) {
            if (m_Metadata != null) {
                return m_Metadata.challengeTag == inType;
            } else if (m_FallbackMetadata != null) {
                return m_FallbackMetadata.challengeTag == inType;
            } else {
                return false;
            }
        }
    }
}
