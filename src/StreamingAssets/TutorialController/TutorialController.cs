/*
 * Drives one tutorial from start to end. StartTutorial holds back the configured hot keys, context
 * tips and Alt/Ctrl moves by broadcasting on the object's messenger, then starts a routine. The
 * routine waits for each objective in order and applies its unlocks, and it runs the panel's step
 * animations when a UI exists. EndTutorial is the single exit, whether the tutorial completed, was
 * skipped through Cmd_Skip, or was aborted by a restart or destroy. It stops every objective,
 * gives back everything held back, and reports the mode in Ended. Listeners learn the current
 * restrictions only from these broadcasts, so every change ends in a message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Runs a tutorial: its objectives one after the other, each shown in the tutorial panel and completed
    /// by the player's action. While it runs it holds back some hot keys, command tips and moves;
    /// each objective's unlocks give them back.
    /// </summary>
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// Passed in Ended so listeners can tell a finished tutorial from a skipped or interrupted
        /// one.
        /// </summary>
        public enum EndMode
        {
            /// <summary>Every objective was completed.</summary>
            Complete,
            /// <summary>The player skipped the tutorial.</summary>
            Skip,
            /// <summary>The tutorial was stopped before its end (the scene left).</summary>
            Abort
        }

        static public class Message
        {
            public struct EndArgs
            {
                public Guid tutorialId;
                public EndMode mode;

                public EndArgs(Guid inTutorialId, EndMode inMode)
                {
                    tutorialId = inTutorialId;
                    mode = inMode;
                }
            }

            /// <summary>
            /// Started carries the tutorial id; Ended carries the same id together with the
            /// EndMode.
            /// </summary>
            static public readonly MsgType<Guid> Started = MsgType.Declare<Guid>("TutorialController.Started").Immediate();
            static public readonly MsgType<EndArgs> Ended = MsgType.Declare<EndArgs>("TutorialController.Ended").Immediate();
            /// <summary>
            /// Broadcasting Cmd_Skip to this object's messenger ends the tutorial with
            /// EndMode.Skip.
            /// </summary>
            static public readonly MsgType Cmd_Skip = MsgType.Declare("TutorialController.Cmd_Skip").Immediate();

            static public readonly MsgType HotKeysDisabled = MsgType.Declare("TutorialController.HotKeysDisabled").Immediate();
            /// <summary>
            /// Each ContextDisabled broadcast carries the whole list of tips still hidden, so an
            /// empty array means none are hidden.
            /// </summary>
            static public readonly MsgType<ContextHotKeyHUDData[]> ContextDisabled = MsgType.Declare<ContextHotKeyHUDData[]>("TutorialController.ContextDisabled").Immediate();
            static public readonly MsgType MenuActionsEnabled = MsgType.Declare("TutorialController.MenuActionsEnabled").Immediate();
            static public readonly MsgType<bool> CanRotateWithAlt = MsgType.Declare<bool>("TutorialController.CanRotateWithAlt").Immediate();
            static public readonly MsgType<bool> CanSplitWithCtrl = MsgType.Declare<bool>("TutorialController.CanSplitWithCtrl").Immediate();
            static public readonly MsgType ShowResetButton = MsgType.Declare("TutorialController.ShowResetButton").Immediate();
            static public readonly MsgType HideResetButton = MsgType.Declare("TutorialController.HideResetButton").Immediate();
        }

        #region Inspector

        /// <summary>
        /// The objectives are run strictly in array order, and each one must be complete before the
        /// next one starts listening.
        /// </summary>
        [SerializeField, Tooltip("The tutorial's steps, in order")] private TutorialObjective[] m_Objectives = new TutorialObjective[0];

        [Header("Held back until unlocked")]
        [SerializeField] private HotKeyCode[] m_DisabledHotKeys = new HotKeyCode[0];
        [SerializeField] private ContextHotKeyHUDData[] m_DisabledContextTips = new ContextHotKeyHUDData[0];
        [SerializeField] private bool m_DisableRotateWithAlt = false;
        [SerializeField] private bool m_DisableSplitWithCtrl = false;

        #endregion // Inspector

        /// <summary>
        /// This id is stored at start so that Ended reports the same id that Started did.
        /// </summary>
        private Guid m_TutorialId;
        private Routine m_Routine;
        private Messenger m_Messenger;
        /// <summary>
        /// Holds a working copy of m_DisabledContextTips. Unlocks remove entries from it, while the
        /// serialized array stays unchanged for the next run.
        /// </summary>
        private readonly List<ContextHotKeyHUDData> m_HiddenTips = new List<ContextHotKeyHUDData>();

        /// <summary>
        /// If the tutorial is running.
        /// </summary>
        public bool isRunning { get; private set; }

        #region Unity Events

        private void Awake()
        {
            // The messenger is only set here, so StartTutorial and EndTutorial must not run before
            // Awake.
            m_Messenger = Messenger.Require(this)
                .Register(Message.Cmd_Skip, OnSkip);
        }

        private void OnDestroy()
        {
            // Aborting on destroy makes GiveBack run, so keys and moves are not left held back
            // after the scene goes away.
            if (isRunning)
                EndTutorial(EndMode.Abort);
        }

        #endregion // Unity Events

        /// <summary>
        /// Starts the tutorial with the given id.
        /// </summary>
        public void StartTutorial(Guid inTutorialId)
        {
            // When a tutorial is already running, it gets its own Ended (Abort) under its old id
            // before the new id is stored and Started is sent.
            if (isRunning)
                EndTutorial(EndMode.Abort);

            m_TutorialId = inTutorialId;
            isRunning = true;

            // The restrictions are broadcast before Started, so listeners for Started already see
            // the held-back state.
            HoldBack();
            m_Messenger.Broadcast(Message.Started, inTutorialId);
            // Replace puts the new routine on m_Routine, hosted by this component.
            m_Routine.Replace(this, TutorialRoutine());
        }

        /// <summary>
        /// Ends the tutorial, gives back what it held back and reports how it ended.
        /// </summary>
        public void EndTutorial(EndMode inMode)
        {
            if (!isRunning)
                return;

            // isRunning is cleared first, so a nested call to EndTutorial returns at once and
            // Ended is sent only once per run.
            isRunning = false;
            m_Routine.Stop();

            for (int i = 0; i < m_Objectives.Length; ++i)
            {
                // The Unity bool check skips objectives that are unassigned or destroyed.
                if (m_Objectives[i])
                    m_Objectives[i].StopListening();
            }

            GiveBack();

            TutorialUI ui = GetUI();
            if (ui)
                ui.HideTutorialInitTips();

            m_Messenger.Broadcast(Message.Ended, new Message.EndArgs(m_TutorialId, inMode));
        }

        private void OnSkip()
        {
            EndTutorial(EndMode.Skip);
        }

        private IEnumerator TutorialRoutine()
        {
            int count = m_Objectives.Length;
            TutorialUI ui = GetUI();

            if (count > 0 && ui)
                ui.ShowTutorial(m_Objectives[0].instruction, count);

            // Each objective is reset and starts listening only when its turn comes, and its
            // completion is polled once a frame.
            for (int i = 0; i < count; ++i)
            {
                TutorialObjective objective = m_Objectives[i];
                objective.ResetObjective();
                objective.StartListening();

                while (!objective.isComplete)
                    yield return null;

                // Unlocks apply the moment the objective completes, before the completion
                // animation plays.
                Unlock(objective.unlocks);

                if (ui)
                {
                    // The step and instruction animations play only when a UI was found at the
                    // start. Without a UI, objectives follow each other with no delay.
                    yield return ui.CompleteStepRoutine(i, count);
                    if (i + 1 < count)
                        yield return ui.SetInstructionRoutine(m_Objectives[i + 1].instruction, i + 1, count);
                }
            }

            // The routine ends through the same path as a skip, so everything held back is given
            // back here too.
            EndTutorial(EndMode.Complete);
        }

        #region Unlocks

        private void HoldBack()
        {
            HotKeyManager hotKeys = Singleton<HotKeyManager>.I;
            for (int i = 0; i < m_DisabledHotKeys.Length; ++i)
                hotKeys.SetKeyCodeDisabled(m_DisabledHotKeys[i], true);
            if (m_DisabledHotKeys.Length > 0)
                m_Messenger.Broadcast(Message.HotKeysDisabled);

            m_HiddenTips.Clear();
            m_HiddenTips.AddRange(m_DisabledContextTips);
            // The tips array is broadcast even when it is empty, which also clears any hidden list
            // left over from earlier.
            m_Messenger.Broadcast(Message.ContextDisabled, m_HiddenTips.ToArray());

            if (m_DisableRotateWithAlt)
                m_Messenger.Broadcast(Message.CanRotateWithAlt, false);
            if (m_DisableSplitWithCtrl)
                m_Messenger.Broadcast(Message.CanSplitWithCtrl, false);
        }

        private void Unlock(TutorialObjectiveUnlocks inUnlocks)
        {
            if (!inUnlocks || inUnlocks.data == null)
                return;

            TutorialUnlock[] unlocks = inUnlocks.data;
            for (int i = 0; i < unlocks.Length; ++i)
            {
                TutorialUnlock unlock = unlocks[i];
                // Unlock types not handled here do nothing. A HotKeys unlock turns its keys back
                // on even if they are not in m_DisabledHotKeys.
                switch (unlock.type)
                {
                    case TutorialUnlock.Type.HotKeys:
                        if (unlock.hotKeys != null)
                        {
                            for (int j = 0; j < unlock.hotKeys.Length; ++j)
                                Singleton<HotKeyManager>.I.SetKeyCodeDisabled(unlock.hotKeys[j], false);
                        }
                        break;

                    case TutorialUnlock.Type.ContextTips:
                        if (unlock.contextTips != null)
                        {
                            for (int j = 0; j < unlock.contextTips.Length; ++j)
                                m_HiddenTips.Remove(unlock.contextTips[j]);
                        }
                        m_Messenger.Broadcast(Message.ContextDisabled, m_HiddenTips.ToArray());
                        break;

                    case TutorialUnlock.Type.MenuActions:
                        m_Messenger.Broadcast(Message.MenuActionsEnabled);
                        break;

                    case TutorialUnlock.Type.RotateWithAlt:
                        m_Messenger.Broadcast(Message.CanRotateWithAlt, true);
                        break;

                    case TutorialUnlock.Type.SplitWithCtrl:
                        m_Messenger.Broadcast(Message.CanSplitWithCtrl, true);
                        break;

                    case TutorialUnlock.Type.ResetButton:
                        m_Messenger.Broadcast(Message.ShowResetButton);
                        break;
                }
            }
        }

        private void GiveBack()
        {
            // The manager may already be gone when this runs during destroy, so the hot keys are
            // restored only if it still exists.
            if (Singleton<HotKeyManager>.Exists)
            {
                // Every configured hot key is re-enabled, whether or not an objective had already
                // unlocked it.
                for (int i = 0; i < m_DisabledHotKeys.Length; ++i)
                    Singleton<HotKeyManager>.I.SetKeyCodeDisabled(m_DisabledHotKeys[i], false);
            }

            m_HiddenTips.Clear();
            m_Messenger.Broadcast(Message.ContextDisabled, m_HiddenTips.ToArray());

            // Alt and Ctrl are given back only if this tutorial took them, which leaves any
            // restriction set elsewhere alone. The reset button is always hidden, even if no
            // unlock ever showed it.
            if (m_DisableRotateWithAlt)
                m_Messenger.Broadcast(Message.CanRotateWithAlt, true);
            if (m_DisableSplitWithCtrl)
                m_Messenger.Broadcast(Message.CanSplitWithCtrl, true);
            m_Messenger.Broadcast(Message.HideResetButton);
        }

        #endregion // Unlocks

        static private TutorialUI GetUI()
        {
            IPlayer player = PlayerManager.activePlayer;
            // Returns null when there is no active player or that player has no UI, and every
            // caller checks for this.
            return player != null && player.playerUI != null ? player.playerUI.tutorialUI : null;
        }
    }
}
