/*
 * Keeps one instance reachable through static accessors and activates the desktop or VR player to
 * match the platform mode. Awake deactivates both players, and nothing is activated until the
 * ActivatePlayer coroutine has waited on Platform and set m_Activated. After that, the will-change
 * message deactivates the outgoing player and the changed message activates the incoming one. When
 * live mode ends or the build zone changes, the manager moves itself onto the active build zone.
 */
using System.Collections;
using I2.Loc;
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Sets up and tears down platform-specific players.
    /// </summary>
    public class PlayerManager : MonoBehaviour
    {
        /// <summary>
        /// With no instance, the statics return null, and ActivatePlayer returns a null enumerator.
        /// </summary>
        static private PlayerManager s_Instance;
        static public IPlayer activePlayer { get { return s_Instance?.m_ActivePlayer; } }
        static public DesktopPlayer desktopPlayer { get { return s_Instance?.m_DesktopPlayer; } }
        static public VRPlayer vrPlayer { get { return s_Instance?.m_VRPlayer; } }
        static public IEnumerator ActivatePlayer() { return s_Instance?.ActivatePlayerInternal(); }
        static public IPlayer GetPlayer(PlatformMode inPlatform) { return s_Instance?.GetPlayerInternal(inPlatform); }

        [SerializeField] private DesktopPlayer m_DesktopPlayer = null;
        [SerializeField] private VRPlayer m_VRPlayer = null;
        [SerializeField] private LocalizedString m_FailedVRMessage = default;

        private Messenger m_Messenger;
        private IPlayer m_ActivePlayer;
        /// <summary>
        /// Holds the mode asked for by the last will-change message. It is reset to
        /// (PlatformMode)255 after each change is handled, so only a new request can be reported as
        /// failed.
        /// </summary>
        private PlatformMode m_ChangeToMode = (PlatformMode) 255;
        /// <summary>
        /// Stays false until ActivatePlayerInternal runs, so mode messages before then are ignored.
        /// </summary>
        private bool m_Activated;

        #region Unity Events

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<PlatformMode>(Platform.Message.ModeWillChange, OnPlatformModeWillChange)
                .Register<PlatformMode>(Platform.Message.ModeChanged, OnPlatformModeChanged)
                .Register<BuildZone>(Playspace.Message.ActiveBuildZoneChanged, OnBuildZoneChanged)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

            s_Instance = this;

            if (vrPlayer)
            {
                vrPlayer.DeactivatePlayer();
            }

            if (desktopPlayer)
            {
                desktopPlayer.DeactivatePlayer();
            }
        }

        private void OnEnable()
        {
            // if we're getting reenabled after a play-mode assembly reload
            s_Instance = this;
        }

        private void OnDestroy()
        {
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        #endregion // Unity Events

        /// <summary>
        /// Any mode other than Desktop maps to the VR player.
        /// </summary>
        private IPlayer GetPlayerInternal(PlatformMode inMode)
        {
            if (inMode == PlatformMode.Desktop)
            {
                return desktopPlayer;
            }
            else
            {
                return vrPlayer;
            }
        }

        /// <summary>
        /// Waits on Platform before the first activation, and does nothing if a player is already
        /// active.
        /// </summary>
        private IEnumerator ActivatePlayerInternal()
        {
            yield return Platform.Wait();

            if (activePlayer == null)
            {
                m_Activated = true;
                OnPlatformModeChanged(Platform.mode);
            }
        }

        #region Messages

        private void OnPlatformModeWillChange(PlatformMode inMode)
        {
            if (m_Activated)
            {
                m_ChangeToMode = inMode;

                // Only players that don't match the target mode are deactivated, so a switch to
                // the current mode keeps that player running.
                if (inMode != PlatformMode.VR)
                {
                    vrPlayer?.DeactivatePlayer();
                }

                if (inMode != PlatformMode.Desktop)
                {
                    desktopPlayer?.DeactivatePlayer();
                }

                // When the target player has a UI, live mode is turned off before the switch.
                if (GetPlayer(inMode)?.playerUI != null)
                {
                    Playspace.SetLiveMode(false, true);
                }
            }
        }

        private void OnPlatformModeChanged(PlatformMode inMode)
        {
            if (m_Activated)
            {
                if (inMode == PlatformMode.VR)
                {
                    vrPlayer?.ActivatePlayer();
                    m_ActivePlayer = vrPlayer;
                }
                else if (inMode == PlatformMode.Desktop)
                {
                    desktopPlayer?.ActivatePlayer();
                    m_ActivePlayer = desktopPlayer;
                }

                // A requested switch to VR that ends in another mode logs the localized failure
                // message.
                if (m_ChangeToMode != inMode && m_ChangeToMode == PlatformMode.VR)
                {
                    PlayerLog.Error((string)m_FailedVRMessage);
                }

                m_ChangeToMode = (PlatformMode) 255;
            }
        }

        private void OnBuildZoneChanged(BuildZone inBuildZone)
        {
            TryMoveToActiveBuildZone(inBuildZone, Playspace.liveMode);
        }

        private void OnLiveModeChanged(bool inLive)
        {
            TryMoveToActiveBuildZone(Playspace.activeBuildZone, inLive);
        }

        /// <summary>
        /// Only in build mode with a zone does the manager take the zone's position and rotation;
        /// in live mode it stays where it is.
        /// </summary>
        private void TryMoveToActiveBuildZone(BuildZone inBuildZone, bool inLiveMode)
        {
            if (!inLiveMode && inBuildZone != null)
            {
                transform.SetPositionAndRotation(inBuildZone.transform.position, inBuildZone.transform.rotation);
            }
        }

        #endregion // Messages
    }
}
