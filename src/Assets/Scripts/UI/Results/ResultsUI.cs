/*
 * Runs the end-of-challenge results screen. Open fills the objective lists, penalty rows,
 * game-mode results and score meter, then starts OpenRoutine. OpenRoutine loads a robot preview,
 * enables Done through CheckName and animates newly earned bits into the bit total. Done, or the
 * SaveGame hotkey, either saves first or runs ShipItSequence, which stops that routine, plays the
 * ship animation and loads the main menu. Replay, or the MainMenu hotkey, replays the challenge.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beaudio;
using BeauCast;
using BeauData;
using BeauRoutine;
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ResultsUI : MonoBehaviour, IHotKeyContext
    {
        [SerializeField] ResultsObjectiveUIList m_RequiredUI = null;
        [SerializeField] ResultsObjectiveUIList m_OptionalUI = null;
        [SerializeField] TMP_Text m_PenaltyScore = null;
        [SerializeField] GameObject[] m_PenaltyRowObjects = null;
        [SerializeField] GameModes.GameModeResultsList m_GameModesUI = null;
        [SerializeField] Turntable m_RobotMount = null;
        [SerializeField] Button m_ReplayButton = null;
        [SerializeField] Button m_DoneButton = null;
        [SerializeField] Tooltip m_DoneButtonTooltip = null;
        [SerializeField] Toggle m_SaveOnContinue = null;
        /// <summary>
        /// Seconds OpenRoutine waits before the first bit grows, unless shipping starts sooner.
        /// </summary>
        [SerializeField, Range(0, 2)] private float m_delayBeforeCollectingBits = 1f;
        [SerializeField, Range(0, 1)] private float m_delayBetweenCollectingBits = 0.4f;
        [SerializeField] ResultsSaveUI m_SaveUI = null;
        [SerializeField] Animator m_Animator = null;
        [SerializeField] ResultsScoreMeter m_ScoreMeter = null;
        [SerializeField] private BitTotalAnim m_BitTotal = null;
        [SerializeField] TagBadgeUI m_TagBadgeUI = null;
        [SerializeField] KeyboardField m_DescriptionField = null;
        private Messenger m_Messenger;
        private Routine m_OpenRoutine;
        private Robot m_Robot;
        /// <summary>
        /// True only while ShipItSequence plays the ship animation; OpenRoutine's opening wait ends
        /// early when it is set.
        /// </summary>
        private bool m_StartedShipping;

        private ObjectiveResults m_Results;

        private ChallengeMetadata m_ChallengeMetadata;
        private TogglePropertyBinding m_SaveOnContinueBinding;

        #region Messages

        static public class Message
        {
            static public readonly MsgType OnCollectBit = MsgType.Declare("ResultsUI.OnCollectBit");
            static public readonly MsgType OnShipIt = MsgType.Declare("ResultsUI.OnShipIt");
            static public readonly MsgType OnReplay = MsgType.Declare("ResultsUI.OnReplay");
            static public readonly MsgType OnReplayForce = MsgType.Declare("ResultsUI.OnReplayForce").Force();
            static public readonly MsgType OnSequenceFinished = MsgType.Declare("ResultsUI.OnSequenceFinished");
            static public readonly MsgType<bool> SetContext = MsgType.Declare<bool>("ResultsUI.SetContext");
            static public readonly MsgType ShipIt = MsgType.Declare("ResultsUI.ShipIt").Immediate();
        }

        #endregion // Messages

        #region Unity Events

        protected void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<bool>(Message.SetContext, SetContext)
                .Register(Message.ShipIt, ShipIt);

            m_ReplayButton.onClick.AddListener(OnReplayClick);
            m_DoneButton.onClick.AddListener(OnDoneClick);
        }

        protected void OnEnable()
        {
            m_DescriptionField.gameObject.SetActive(true);
            m_SaveOnContinueBinding.Bind(m_SaveOnContinue, GameSettings.properties.saveOnContinue);
            SetContext(true);
        }

        private void OnDisable()
        {
            m_SaveOnContinueBinding.Unbind();
            SetContext(false);
        }

        #endregion // Unity Events

        /// <summary>
        /// Clearing the mount and robot makes the next OpenRoutine fetch the build robot again and
        /// reload its preview.
        /// </summary>
        private void ResetResults()
        {
            m_RobotMount.Clear();
            m_Robot = null;
            m_ChallengeMetadata = null;
        }

        #region Open/Close

        public void Open(ObjectiveResults inResults, Campaign inCampaign, ChallengeMetadata challenge, int previousScore)
        {
            RobotTag tag = challenge.GetRobotTag();
            if (tag != null)
            {
                m_TagBadgeUI.SetBadge(tag.tagBadge, tag.badgeColor, tag.tag);
                m_TagBadgeUI.gameObject.SetActive(true);
            }

            m_Results = inResults;

            m_ChallengeMetadata = challenge;

            m_RequiredUI.Init(inCampaign.scoreData);
            m_OptionalUI.Init(inCampaign.scoreData);
            m_BitTotal.Init();

            ObjectiveUIMethods.PopulateObjectives(inResults, m_RequiredUI, m_OptionalUI);

            ScoreCalculations scoreCalculations = inResults.DoCalculations(inCampaign.scoreData);

            foreach (GameObject v in m_PenaltyRowObjects)
            {
                // Rows show only when the penalty meter value is at least 0.01, e.g. 0.005 hides
                // them and 0.25 shows them.
                v.SetActive(inResults.penaltyMeterValue >= 0.01f);
            }

            m_PenaltyScore.SetText("{0}", scoreCalculations.totalPenaltyDeduction);
            // Done is disabled here and is enabled again by CheckName once OpenRoutine has loaded
            // the robot preview.
            m_DoneButton.interactable = false;
            m_DoneButtonTooltip.enabled = true;

            if (challenge.challengeTag != ChallengeTag.Freeplay)
            {
                gameObject.SetActive(true);
            }

            m_SaveUI.Reset(true);

            ObjectiveUIMethods.SetBitAnimStatus(m_RequiredUI.items.Select(a => a.item), m_OptionalUI.items.Select(a => a.item));

            m_GameModesUI.Populate(inResults.gameModes);

            // These are the bits to award now: objectives complete in this run, not already
            // recorded as complete and not blocked. OnReplayClick and ShipItSequence reuse the
            // same filter to reparent these bits.
            List<ObjectiveItem> collected = m_RequiredUI.items.Concat(m_OptionalUI.items).Select(a => a.item)
                .Where(item => item.Objective.IsComplete() && !item.Objective.recordedAsComplete && !item.Objective.blocked).ToList();

            // The meter hands back the fill and bit-send animations for OpenRoutine to play in
            // order, plus whether the score itself animates.
            m_ScoreMeter.Init(scoreCalculations.totalScore, previousScore, challenge.gameplaySettings.bitThresholds, m_BitTotal.bitTarget, out var fillAnim, out var sendBitAnim, out var animateScore);
            if (collected.Any() || animateScore)
            {
                m_BitTotal.Show();
            }

            // Replace stops any routine still running from an earlier Open before it starts the
            // new one.
            m_OpenRoutine.Replace(this, OpenRoutine(collected, fillAnim, sendBitAnim)).SetPhase(RoutinePhase.Manual);

            m_SaveUI.AddObjectiveTags(m_ChallengeMetadata, m_Results);
        }

        private IEnumerator OpenRoutine(IEnumerable<ObjectiveItem> collectibles, IEnumerator fillAnim, IEnumerator sendBitAnim)
        {
            if (m_Robot == null)
            {
                // Lazily takes the current build robot; ResetResults nulls it, so each Open after
                // Close fetches it again.
                m_Robot = RobotManager.I.buildRobot;
            }

            // The preview loads only once per mount, so a second Open without a Close reuses the
            // loaded one.
            if (!m_RobotMount.loaded && m_Robot != null)
            {
                RobotData m_RobotData = m_Robot.GetData(Playspace.activeBuildZone?.transform);
                yield return m_RobotMount.LoadPreview(m_RobotData);
            }

            CheckName();

            // Ends after m_delayBeforeCollectingBits or as soon as shipping starts, whichever
            // comes first.
            yield return Routine.Race(
                Routine.WaitSeconds(m_delayBeforeCollectingBits),
                Routine.WaitCondition(() => { return m_StartedShipping; })
                );

            foreach (ObjectiveItem item in collectibles)
            {
                // Reparenting to this object's parent with world position kept leaves the bit
                // where it is on screen but lets it move outside the objective list.
                item.bitAnimation.transform.SetParent(this.transform.parent, true);
                item.bitAnimation.GrowBit();

                yield return Routine.WaitSeconds(m_delayBetweenCollectingBits);
            }

            yield return fillAnim;

            foreach (ObjectiveItem item in collectibles)
            {
                // Each flight runs as its own routine, so the bits overlap; OnCollectBit fires as
                // each one lands on the bit target.
                Routine.Start(this, item.bitAnimation.PlayFlyTo(m_BitTotal.bitTarget)).SetPhase(RoutinePhase.Manual).OnComplete(
                    () =>
                    {
                        m_Messenger.Broadcast(Message.OnCollectBit);
                    });


                yield return Routine.WaitRealSeconds(0.1f);
            }

            yield return sendBitAnim;

            foreach (ObjectiveItem item in collectibles)
            {
                item.bitAnimation.transform.SetParent(item.transform, true);
            }
        }

        public void Close()
        {
            m_OpenRoutine.Stop();
            ResetResults();
            gameObject.SetActive(false);
        }

        #endregion // Open/Close

        #region Event Handiling

        private void OnReplayClick()
        {
            m_Messenger.Broadcast(Message.OnReplay);
            m_Messenger.Broadcast(Message.OnReplayForce);
            // The open routine may have left bits under the parent, so they are moved back to
            // their items first.
            foreach (ObjectiveItem item in m_RequiredUI.items.Concat(m_OptionalUI.items).Select(a => a.item).Where(item => item.Objective.IsComplete() && !item.Objective.recordedAsComplete && !item.Objective.blocked))
            {
                item.bitAnimation.transform.SetParent(item.transform, true);
            }

            // The hotkey calls this handler directly, so this interactable check gates the actual
            // replay command.
            if (m_ReplayButton.IsInteractable())
            {
                Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_PlayChallenge);
            }
        }

        private void OnDoneClick()
        {
            // With save-on-continue on and no save made yet, this click only starts the save and
            // does not ship.
            if (m_SaveOnContinue.isOn && !m_SaveUI.saved)
            {
                m_SaveUI.OnSaveClicked(true);
                return;
            }
            ShipIt();
        }

        /// <summary>
        /// Reached from OnDoneClick or from the ShipIt message. OnShipIt is broadcast either way,
        /// but the sequence starts only while Done is interactable.
        /// </summary>
        private void ShipIt()
        {
            m_Messenger.Broadcast(Message.OnShipIt);

            if (m_DoneButton.IsInteractable())
            {
                m_TagBadgeUI.gameObject.SetActive(false);
                HotKeyManager.I.SetContextActive(this, false);
                Routine.Start(this, ShipItSequence()).SetPhase(RoutinePhase.Manual);
            }
        }

        private IEnumerator ShipItSequence()
        {
            m_ReplayButton.interactable = m_DoneButton.interactable = false;
            m_DescriptionField.gameObject.SetActive(false);

            // This stops the opening animation wherever it is, so bits may be mid-flight or still
            // under the parent; the loop below returns them to their items.
            m_OpenRoutine.Stop();

            foreach (ObjectiveItem item in m_RequiredUI.items.Concat(m_OptionalUI.items).Select(a => a.item).Where(item => item.Objective.IsComplete() && !item.Objective.recordedAsComplete && !item.Objective.blocked))
            {
                item.bitAnimation.transform.SetParent(item.transform, true);
            }

            yield return null;

            m_Animator.SetTrigger("ShipIt");
            m_StartedShipping = true;
            // BeauRoutine treats a float yield as a delay in seconds. The sound posts half a
            // second into the animation, and the menu loads one second after that.
            yield return .5f;
            AudioEngine.PostEvent(786053948, AudioObject.Require(this));
            yield return 1f;
            m_StartedShipping = false;

            Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_LoadMainMenu);
        }

        /// <summary>
        /// True pushes this hotkey context and maps SaveGame to Done and MainMenu to Replay. False
        /// removes them, but only while a HotKeyManager still exists.
        /// </summary>
        private void SetContext(bool inValue)
        {
            HotKeyManager instance = HotKeyManager.I;

            if (inValue)
            {
                instance.PushContext(this);

                instance.AddListener(HotKeyCode.SaveGame, HotKeyEvent.Down, OnDoneClick, this);
                instance.AddListener(HotKeyCode.MainMenu, HotKeyEvent.Down, OnReplayClick, this);
            }
            else if (HotKeyManager.Exists)
            {
                instance.RemoveContext(this);
                instance.RemoveListener(HotKeyCode.SaveGame, HotKeyEvent.Down, OnDoneClick, this);
                instance.RemoveListener(HotKeyCode.MainMenu, HotKeyEvent.Down, OnReplayClick, this);
            }
        }

        /// <summary>
        /// Done stays disabled, with its tooltip shown, when save-on-continue is on and the save
        /// name is empty or whitespace, e.g. "  ". Otherwise Done is enabled and the tooltip is
        /// hidden.
        /// </summary>
        public void CheckName()
        {
            if (string.IsNullOrWhiteSpace(m_SaveUI.GetSaveName()) && m_SaveOnContinue.isOn)
            {
                m_DoneButton.interactable = false;
                m_DoneButtonTooltip.enabled = true;
            }
            else
            {
                m_DoneButton.interactable = true;
                m_DoneButtonTooltip.enabled = false;
            }
        }

        #endregion // Event Handling
    }
}
