/*
 * Build-phase session for a challenge or a sandbox. On begin it sets up objectives, the inventory
 * mode, hotkeys, UI and music, and starts listening for live-mode switches. On end it settles the
 * featured parts according to completion, leaves sandbox mode and autosaves. Completion is read
 * from saved progress both at begin and at end, so finishing the challenge during the session
 * changes how the featured parts are left.
 */
using System;
using Algebraic;
using BeauCast;
using BeauUtil;
using Beaudio;

namespace Lorbetor {
    public class ChallengeSession : ISession {
        private ChallengeMetadata m_Metadata;
        private Option<Action> m_RestoreFeaturedGroup;
        private Messenger m_Messenger;

        private Option<Campaign> m_CampaignOpt = Option.None<Campaign>();

        public ChallengeSession(ChallengeMetadata inMetadata, Option<Campaign> inCampaignOpt, Messenger inMessenger) {
            m_Metadata = inMetadata;
            m_CampaignOpt = inCampaignOpt;
            m_Messenger = inMessenger;
        }

        /// <summary>
        /// False when there is no metadata; otherwise read from saved progression for this campaign
        /// option and challenge.
        /// </summary>
        private bool ChallengeIsComplete() {
            return m_Metadata != null && Singleton<ProgressionManager>.I.data.ChallengeIsComplete(m_CampaignOpt, m_Metadata);
        }

        void ISession.BeginSession() {
            m_Messenger.Broadcast(ObjectivesManager.Message.Cmd_Initialize);
            // For a challenge that is already complete, each item of its featured group is
            // broadcast as Cmd_SetOldFeaturedItems.
            if (ChallengeIsComplete()) {
                InventoryGroup featuredGroup;
                if (m_Metadata.featuredGroupOption.TryGetValue(out featuredGroup)) {
                    foreach (var item in featuredGroup.items) {
                        m_Messenger.Broadcast(ChallengeManager.Message.Cmd_SetOldFeaturedItems, item);
                    }
                }
            }
            // No campaign means a sandbox, so the inventory switches to sandbox mode unless it is
            // already there; EndSession switches it back.
            if (!m_CampaignOpt.IsSome() && !Singleton<InventoryManager>.I.isSandboxMode) {
                Singleton<InventoryManager>.I.SwitchToSandboxMode();
            }
            Singleton<HotKeyManager>.I.SetContextActive(null, true);
            Playspace.SetLiveMode(false, true);
            Playspace.SetPaused(false, true);
            // Sandbox challenges leave the parts panel as it is and skip re-enabling hotkeys, menu
            // actions and queued robot warnings.
            if (m_Metadata.challengeTag != ChallengeTag.Sandbox) {
                PlayerManager.activePlayer.playerUI.partsUI.SetVisible(true);
            }
            m_Messenger.Broadcast(MusicManager.Message.Cmd_PlayBuild);

            // Registered here and removed first in EndSession, so the music follows live mode only
            // while this session runs.
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

            if (m_Metadata.challengeTag != ChallengeTag.Sandbox) {
                Singleton<HotKeyManager>.I.ClearDisabledKeys();
                m_Messenger.Broadcast(TutorialController.Message.MenuActionsEnabled);
                m_Messenger.Broadcast(RobotManager.Message.DisplayQueuedWarning);
            }
        }

        void ISession.EndSession() {
            m_Messenger.Deregister<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            InventoryManager inventory = Singleton<InventoryManager>.I;
            InventoryGroup featuredGroup;
            if (m_Metadata.featuredGroupOption.TryGetValue(out featuredGroup)) {
                // Runs only for a challenge with a featured group. If the challenge is still
                // incomplete, the earlier part values are restored; if it is now complete, the
                // group is unlocked and the stored old values are dropped.
                if (!ChallengeIsComplete()) {
                    inventory.RestoreOldFeaturePartValues();
                } else {
                    inventory.SetLockState(featuredGroup, LockState.Unlocked);
                    inventory.ClearOldFeaturedPartValues();
                }
            }
            if (inventory.isSandboxMode) {
                inventory.SwitchFromSandboxMode();
            }

            // Autosave runs on both end and abort.
            TryAutosave();
        }

        void ISession.AbortSession() {
            TryAutosave();
        }

        private void TryAutosave() {
            // We want autosave even when challenge is abandoned.
            if (!Playspace.liveMode) {
                // Skipped in live mode, so only build-mode state is saved.
                Singleton<RobotManager>.I.Autosave(false);
            }
        }

        private void OnLiveModeChanged(bool inLive) {
            // Posts a transition sound and switches the music between the live and build tracks.
            if (inLive) {
                //Play build to live sound
                AudioEngine.PostEvent(826210139);
                m_Messenger.Broadcast(MusicManager.Message.Cmd_PlayLive);
            } else {
                //PLay live to build sound
                AudioEngine.PostEvent(-1732756890);
                m_Messenger.Broadcast(MusicManager.Message.Cmd_PlayBuild);
            }
        }
    }
}
