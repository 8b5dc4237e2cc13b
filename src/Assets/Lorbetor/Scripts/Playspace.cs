/*
 * Holds the global playspace state: the active build zone, whether live mode is on, and pausing.
 * The static accessors forward to the single current instance, so with no instance they return
 * null or false and the setters do nothing. A live-mode request passes a gate check and, unless
 * forced, an untrusted-script prompt. It then switches either at once or through a coroutine that
 * sends the Pre, WillChange, Changed and Post messages a frame apart. While live, a late update
 * adds elapsed time into the _LiveTime shader global, and hard pause keeps time and audio frozen
 * until it is released.
 */
using System.Collections;
using BeauCast;
using BeauData;
using BeauUtil;
using I2.Loc;
using RuleScript.Data;
using Lorbetor;
using Lorbetor.Rendering;
using UnityEngine;
using UpdateDispatching;
using RSQueryAttrib = RuleScript.RSQueryAttribute;
using RSActionAttrib = RuleScript.RSActionAttribute;
using RSTriggerAttrib = RuleScript.RSTriggerAttribute;
using RSParam = RuleScript.RSParameterAttribute;
using BeauRoutine.Extensions;
using Beaudio;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using BeauRoutine;

namespace Lorbetor
{
    public class Playspace : MonoBehaviour, IPreloader, ILateUpdateHandler, IHotKeyContext
    {
        static Playspace() {
            // Reading a Message field forces Message's static initializers to run, so its message
            // types are declared as soon as Playspace's own statics are first used.
            Message.LiveModeChanged.GetHashCode();
        }
        
        /// <summary>
        /// Set in Awake and OnEnable and cleared in OnDestroy only by the instance it points to, so
        /// the most recently enabled Playspace is the one the static API reaches.
        /// </summary>
        private static Playspace s_Instance;

        /// <summary>
        /// The queries and actions below are exposed to rule scripts under the given ids and read
        /// or write the same state as the static API.
        /// </summary>
        static class Queries {
            [RSQueryAttrib("playspace:live-mode", Name = "Lorbetor/Playspace/Live Mode", Description = "Returns if live mode is currently active")]
            static private bool IsLiveMode() {
                return Playspace.liveMode;
            }

            [RSQueryAttrib("playspace:platform-mode", Name = "Lorbetor/Playspace/Platform Mode", Description = "Returns the current platform mode")]
            static private PlatformMode PlatformMode() {
                return Platform.mode;
            }
        }

        static class Actions {
            [RSActionAttrib("playspace:set-live-mode", Name = "Lorbetor/Playspace/Set Live Mode", Description = "Sets the current live mode")]
            static private void SetLiveMode([RSParam("Live Mode")] bool inbLiveMode, [RSParam("Instant Transition")] bool inbInstant) {
                Playspace.SetLiveMode(inbLiveMode, inbInstant);
            }

            [RSActionAttrib("playspace:set-platform-mode", Name = "Lorbetor/Playspace/Set Platform Mode", Description = "Sets the current platform mode")]
            static private void SetPlatformMode([RSParam("Platform Mode")] PlatformMode inPlatform) {
                Platform.SetMode(inPlatform);
            }
        }

        static public class Triggers {
            [RSTriggerAttrib("playspace:platform-mode-changed", Name = "Lorbetor/Playspace/Platform Mode Changed", Global = true, Description = "Broadcasts when the platform mode changes", ParameterType = typeof(PlatformMode), ParameterName = "Platform Mode")]
            static public readonly RSTriggerId PlatformModeChanged;

            [RSTriggerAttrib("playspace:live-mode-changed", Name = "Lorbetor/Playspace/Live Mode Changed", Global = true, Description = "Broadcasts when live mode changes", ParameterType = typeof(bool), ParameterName = "Live Mode")]
            static public readonly RSTriggerId LiveModeChanged;

            [RSTriggerAttrib("playspace:live-mode-activated", Name = "Lorbetor/Playspace/Live Mode Activated", Global = true, Description = "Broadcasts when live mode is activated")]
            static public readonly RSTriggerId LiveModeActivated;

            [RSTriggerAttrib("playspace:live-mode-deactivated", Name = "Lorbetor/Playspace/Live Mode Deactivated", Global = true, Description = "Broadcasts when live mode is deactivated")]
            static public readonly RSTriggerId LiveModeDeactivated;
        }

        #region Inspector

        /// <summary>
        /// Seconds for the fade to black before a live-mode change on handheld VR, and again for
        /// the fade back afterwards.
        /// </summary>
        [SerializeField] private float m_VRLiveModeFadeDuration = 0.15f;
        /// <summary>
        /// Low-pass amount for paused audio when SetPaused is given no value; resuming always sets
        /// the low-pass back to 0.
        /// </summary>
        [SerializeField] private float m_DefaultPauseLowPass = 0.82f;
        /// <summary>
        /// Used by InitBuildZone when no zone is active yet; if it is null, the first BuildZone
        /// found in the scene is used instead.
        /// </summary>
        [SerializeField] private BuildZone m_StartingBuildZone = null;
        [SerializeField] private ChallengeManager m_ChallengeManager = null;
        [SerializeField] private PropManager m_PropManager = null;
        [SerializeField] private LocalizedString m_WaitingOnScriptMsg = null;

        #endregion

        #region State

        private BuildZone m_ActiveBuildZone;
        private bool m_LiveMode;

        private Messenger m_Messenger;
        /// <summary>
        /// Handle of the async live-mode change; while it exists, CanEnterLiveModeSync refuses any
        /// further change.
        /// </summary>
        private Routine m_LiveChangeRoutine;
        /// <summary>
        /// Seconds spent in the current mode, reset to 0 on every mode change and advanced only
        /// while the late update is registered.
        /// </summary>
        private float m_LiveModeDuration;
        /// <summary>
        /// Tracks late-update registration so register and deregister calls stay paired across
        /// ChangeLiveTime and OnDisable.
        /// </summary>
        private bool m_UpdateIsRegistered = false;
        private bool m_DisableSwitchingModes = false;
        /// <summary>
        /// While true, SetPaused cannot unpause and every live-mode change is refused.
        /// </summary>
        private bool m_HardPause = false;

        #endregion

        public static BuildZone activeBuildZone {
            get { return s_Instance?.m_ActiveBuildZone; }
            // Assigning goes through SetActiveBuildZoneInternal, which ends the old zone and
            // starts the new one; assigning the current zone does nothing.
            set { s_Instance?.SetActiveBuildZoneInternal(value); }
        }

        public static ChallengeManager challengeManager {
            get { return s_Instance?.m_ChallengeManager; }
        }

        public static PropManager propManager {
            get { return s_Instance?.m_PropManager; }
        }

        public static bool liveMode {
            get { return s_Instance != null && s_Instance.m_LiveMode; }
        }

        public static void SetLiveMode(bool inMode, bool inInstantForce = false) {
            s_Instance?.SetLiveModeInternal(inMode, inInstantForce);
        }

        public static bool IsHardPaused {
            get { return s_Instance != null && s_Instance.m_HardPause; }
        }

        public static bool paused {
            // Reads Unity's time scale directly, so any other code that sets timeScale to 0 also
            // counts as paused here.
            get { return UnityEngine.Time.timeScale == 0; }
        }

        public static void SetPaused(bool inPaused, bool inNotify = true, float? inMusicLowPass = null) {
            // The OR with hard pause means SetPaused(false) leaves the game paused while hard
            // pause holds. The null-conditional skips evaluating the arguments when there is no
            // instance, so m_HardPause is never read through null.
            s_Instance?.SetPausedInternal(inPaused || s_Instance.m_HardPause, inNotify, inMusicLowPass);
        }

        #region Unity Events

        private void Awake()
        {
            // These registrations let other code drive hard pause and the tutorial mode lock by
            // broadcasting the Message types declared below.
            m_Messenger = Messenger.Require(this)
                .Register(SceneLoader.Message.WillLoad, OnSceneWillLoad)
                .Register<bool>(Message.SetHardPause, SetHardPause)
                .Register<bool>(Message.DisableSwitchDuringTutorial, DisableSwitchDuringTutorial);
            
            s_Instance = this;
            // Highlights start enabled; the private SetLiveMode(bool) turns them off while live
            // mode is on.
            RenderHighlightObjectsPass.enabled = true;
        }

        private void DisableSwitchDuringTutorial(bool inValue) {
            m_DisableSwitchingModes = inValue;
        }

        #endregion // Unity Events

        #region IPreloader

        int IPreloader.preloadPriority {
            get { return 100; }
        }

        Future<bool> IPreloader.Preload(MonoBehaviour inHost)
        {
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private IEnumerator PreloadImpl(Future<bool> inFuture)
        {
            // Build-zone setup is the whole preload, so the future completes during the routine's
            // first step.
            InitBuildZone();

            inFuture.Complete(true);
            yield break;
        }

        #endregion // IPreloader

        #region Internal

        private void SetActiveBuildZoneInternal(BuildZone inZone)
        {
            // Switching from A to B calls A.EndBuildZone, broadcasts ActiveBuildZoneChanged with
            // B, then calls B.StartBuildZone, so listeners see B before it has started. Passing
            // null only ends the old zone and broadcasts null.
            if (m_ActiveBuildZone != inZone)
            {
                if(m_ActiveBuildZone != null) {
                    m_ActiveBuildZone.EndBuildZone();
                }
                m_ActiveBuildZone = inZone;
                m_Messenger.Broadcast(Message.ActiveBuildZoneChanged, m_ActiveBuildZone);
                if(m_ActiveBuildZone != null) {
                    m_ActiveBuildZone.StartBuildZone();
                }
            }
        }

        private void InitBuildZone()
        {
            // Leaves in place any zone that was already assigned through the activeBuildZone
            // setter before preload.
            if (activeBuildZone == null)
            {
                if (m_StartingBuildZone != null)
                {
                    activeBuildZone = m_StartingBuildZone;
                }
                else
                {
                    activeBuildZone = FindObjectOfType<BuildZone>();
                }
            }
        }

        private void OnEnable() {
            s_Instance = this;
        }

        private void OnDisable() {
            // Clearing the flag along with deregistering lets ChangeLiveTime register again on the
            // next entry into live mode.
            if (m_UpdateIsRegistered) {
                m_UpdateIsRegistered = false;
                UpdateContract.DeregisterLateUpdate(this);
            }
        }

        private void OnDestroy()
        {
            // The guard keeps a newer instance's registration when an older instance is destroyed
            // after it.
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        private void SetPausedInternal(bool inPaused, bool inNotify, float? inMusicLowPass)
        {
            // The chosen value only matters when pausing, because resuming sets the low-pass to 0.
            float pauseLowPass = inMusicLowPass ?? m_DefaultPauseLowPass;

            // Captured before timeScale changes so the broadcast fires only on a real transition;
            // for example, pausing twice broadcasts once.
            bool wasPaused = paused;
            UnityEngine.Time.timeScale = inPaused ? 0 : 1;
            // The audio ids are passed through as given: two of them are paused, and the third
            // gets the low-pass while paused.
            AudioEngine.Settings.SetPause(-1989719168, inPaused);
            AudioEngine.Settings.SetPause(1363395118, inPaused);
            AudioEngine.Settings.SetLowPass(1778600877, inPaused ? pauseLowPass : 0);

            // Broadcasts only when notification was requested, the paused state actually flipped,
            // and the messenger evaluates to true.
            if (inNotify && wasPaused != inPaused && m_Messenger)
            {
                m_Messenger.Broadcast(Message.PausedChanged, inPaused);
            }
        }

        private bool CanEnterLiveModeSync(bool inMode, bool inBoundsCheck) {
            // Refuses while hard-paused, while the tutorial lock is on, when already in the
            // requested mode, or while an async change is still running.
            if (m_HardPause || m_DisableSwitchingModes || inMode == m_LiveMode || m_LiveChangeRoutine.Exists()) {
                return false;
            }

            if (inMode) {
                // Only entering live mode is blocked by robot processing and by zone bounds;
                // leaving is allowed once the checks above pass.
                if (RobotManager.Exists && RobotManager.I.isProcessing) {
                    return false;
                }

                // Passes when bounds enforcement is off, when there is no active zone, or when
                // Validate returns true; with no zone the null-conditional yields null, which is
                // not false. Otherwise the zone flashes and entry is refused.
                if (inBoundsCheck && !(!GameSettings.properties.enforceBuildZoneBounds.Value || m_ActiveBuildZone?.Validate() != false)) {
                    m_ActiveBuildZone?.Flash();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Always ends in exactly one of Continue or Cancel. The untrusted-script prompt appears
        /// only when the robot manager exists and its script manager is enabled, and the prompt
        /// then decides which callback runs.
        /// </summary>
        private void CanEnterLiveModeAsync(bool inMode, System.Action Continue, System.Action Cancel) {
            if (CanEnterLiveModeSync(inMode, true)) {
                if (RobotManager.Exists && RobotManager.I.scriptManager.enabled) {
                    RobotManager.I.scriptManager.PromptForUntrustedScripts(Continue, Cancel);
                } else {
                    Continue();
                }
            } else {
                Cancel();
            }
        }

        /// <summary>
        /// The instant path sends all four messages in one call, in the same order the routine
        /// uses, and hides the zone at once while live or shows it when leaving.
        /// </summary>
        private void SetLiveModeSync(bool inMode) {
            m_Messenger.Broadcast(Message.LiveModeWillChangePre, inMode);
            m_Messenger.Broadcast(Message.LiveModeWillChange, inMode);

            if (m_ActiveBuildZone != null) {
                m_ActiveBuildZone.SetVisibleInstant(!inMode);
            }
            
            // Resolves to the private one-argument SetLiveMode, which only stores the flag and
            // toggles highlights; it does not go back through the public static gate.
            SetLiveMode(inMode);

            m_Messenger.Broadcast(Message.LiveModeChanged, inMode);
            m_Messenger.Broadcast(Message.LiveModeChangedPost, inMode);

            ChangeLiveTime(inMode);
        }

        private void SetLiveModeAsync(bool inMode)
        {
            // This instance stays pushed as a hotkey context for the whole transition;
            // LiveModeChangeRoutine removes it as its last step.
            HotKeyManager.I.PushContext(this);
            // The routine is kept in the handle that CanEnterLiveModeSync checks, so no second
            // change can start until this one finishes.
            m_LiveChangeRoutine.Replace(this, LiveModeChangeRoutine(inMode));
            // The live timer restarts when the transition begins, before the flag flips.
            ChangeLiveTime(inMode);
        }

        private void SetLiveModeInternal(bool inMode, bool inInstantForce) {
            if (inInstantForce) {
                // Instant changes skip both the bounds check and the untrusted-script prompt.
                if (CanEnterLiveModeSync(inMode, false)) {
                    SetLiveModeSync(inMode);
                }
            } else {
                // Cancel is a no-op, so a refused request is dropped with nothing visible apart
                // from a possible zone flash.
                CanEnterLiveModeAsync(inMode, () => SetLiveModeAsync(inMode), Combinators.C.Nop);
            }
        }

        private void ChangeLiveTime(bool inMode) {
            // Every mode change first resets the shader timer to 0.
            SyncLiveTime(0);

            // Going live registers the late update if it is not yet registered; otherwise an
            // existing registration is removed, so after leaving live mode the timer stays at 0.
            if (inMode && !m_UpdateIsRegistered) {
                m_UpdateIsRegistered = true;
                UpdateContract.RegisterLateUpdate(this);
            } else if (m_UpdateIsRegistered) {
                m_UpdateIsRegistered = false;
                UpdateContract.DeregisterLateUpdate(this);
            }
        }

        void ILateUpdateHandler.OnLateUpdate() {
            // Adds the routine delta on each late update; for example, at 60 fps the duration
            // reaches about 1 after a second.
            SyncLiveTime(m_LiveModeDuration + BeauRoutine.Routine.DeltaTime);
        }
        
        private void SyncLiveTime(float inLiveModeDuration) {
            m_LiveModeDuration = inLiveModeDuration;
            // Packs four rates of the same clock into one vector; at 10 seconds live this gives
            // (10, 0.5, 20, 30).
            Vector4 liveTime = new Vector4(m_LiveModeDuration, m_LiveModeDuration / 20f, m_LiveModeDuration * 2f, m_LiveModeDuration * 3f);
            Shader.SetGlobalVector("_LiveTime", liveTime);
        }

        private IEnumerator LiveModeChangeRoutine(bool inMode)
        {
            bool fade = false;

            // On handheld VR the change is hidden behind a fade to black, which is waited out
            // before any message is sent.
            if (Platform.mode == PlatformMode.HandheldVR)
            {
                fade = true;
                RenderFadePass.Fade(Color.black, m_VRLiveModeFadeDuration);

                yield return m_VRLiveModeFadeDuration;
            }

            m_Messenger.Broadcast(Message.LiveModeWillChangePre, inMode);

            if (RobotManager.Exists)
            {
                if (inMode)
                {
                    // Autosaves only when entering live mode, not when leaving.
                    RobotManager.I.Autosave(false, true);
                }

                if (RobotManager.I.scriptManager.scriptsActive)
                {
                    // Gives running scripts 0.05 seconds of frames to finish. If they are still
                    // running, a waiting message is logged and hard pause freezes time and blocks
                    // other mode changes; the routine then waits for the scripts to stop before
                    // releasing hard pause.
                    float timeout = 0.05f;
                    while (timeout > 0 && RobotManager.I.scriptManager.scriptsActive) {
                        timeout -= Time.deltaTime;
                        yield return null;
                    }

                    if (timeout <= 0) {
                        // Uses fixed text when the localized string converts to null.
                        PlayerLog.Log((string)m_WaitingOnScriptMsg != null ? m_WaitingOnScriptMsg.ToString() : "*waiting on script to finish...*");
                        SetHardPause(true);
                        yield return Routine.WaitCondition(() => !RobotManager.I.scriptManager.scriptsActive, 0);
                        SetHardPause(false);
                    }
                }
            } else {
                // With no robot manager, still waits one frame before sending WillChange.
                yield return null;
            }

            m_Messenger.Broadcast(Message.LiveModeWillChange, inMode);

            // Each yield of null below puts a frame between stages, so the flag flips, Changed and
            // Post each come one frame after the step before.
            yield return null;

            SetLiveMode(inMode);

            yield return null;

            m_Messenger.Broadcast(Message.LiveModeChanged, inMode);
       
            yield return null;

            m_Messenger.Broadcast(Message.LiveModeChangedPost, inMode);

            // Fades back in over the same duration used for the fade out.
            if (fade)
            {
                RenderFadePass.Fade(Color.clear, m_VRLiveModeFadeDuration);
                yield return m_VRLiveModeFadeDuration;
            }

            // The hotkey context pushed in SetLiveModeAsync is released only after the whole
            // sequence, including the VR fade-in.
            HotKeyManager.I.RemoveContext(this);
        }

        private void SetLiveMode(bool inMode) {
            m_LiveMode = inMode;
            RenderHighlightObjectsPass.enabled = !inMode;
        }

        private void OnSceneWillLoad()
        {
            // Unpauses on scene load by calling the internal method directly, which bypasses the
            // hard-pause OR in SetPaused; m_HardPause itself is left unchanged.
            SetPausedInternal(false, true, null);
        }

        private void SetHardPause(bool inValue) {
            Debug.Log("[Playspace] Set m_HardPause to: " + inValue);
            // The flag is set before SetPaused is called, so clearing it lets the unpause through
            // and setting it forces a pause.
            m_HardPause = inValue;
            SetPaused(inValue, true);
        }

        #endregion // Internal

        #region Message Types

        static public class Message
        {
            /// <summary>
            /// All messages are Immediate; the Pre and Post variants bracket WillChange and Changed
            /// for listeners that must run before or after the others.
            /// </summary>
            static public readonly MsgType<bool> LiveModeWillChangePre = MsgType.Declare<bool>(nameof(Playspace) + ".LiveModeWillChangePre").Force().Immediate();
            static public readonly MsgType<bool> LiveModeWillChange = MsgType.Declare<bool>(nameof(Playspace) + ".LiveModeWillChange").Force().Immediate().Editor(nameof(Playspace) + "/LiveModeWillChange");
            static public readonly MsgType<bool> LiveModeChanged = MsgType.Declare<bool>(nameof(Playspace) + ".LiveModeChanged").Force().Immediate().Editor(nameof(Playspace) + "/LiveModeChanged");
            static public readonly MsgType<bool> LiveModeChangedPost = MsgType.Declare<bool>(nameof(Playspace) + ".LiveModeChangedPost").Force().Immediate().Editor(nameof(Playspace) + "/LiveModeChangedPost");
            static public readonly MsgType<BuildZone> ActiveBuildZoneChanged = MsgType.Declare<BuildZone>(nameof(Playspace) + ".ActiveBuildZoneChanged").Force().Immediate().Editor(nameof(Playspace) + "/ActiveBuildZoneChanged");
            static public readonly MsgType<bool> PausedChanged = MsgType.Declare<bool>(nameof(Playspace) + ".PauseChanged").Force().Immediate().Editor(nameof(Playspace) + "/PauseChanged");

            static public readonly MsgType<bool> SetHardPause = MsgType.Declare<bool>(nameof(Playspace) + ".SetHardPause").Force().Immediate();
            static public readonly MsgType<bool> DisableSwitchDuringTutorial = MsgType.Declare<bool>(nameof(Playspace) + ".DisableSwitchDuringTutorial").Force().Immediate();
        }

        #endregion // Message Types
    }
}
