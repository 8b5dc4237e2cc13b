/*
 * Tracks whether every robot lies inside a box-shaped build zone and drives an animator and
 * out-of-bounds messages from that. StartBuildZone and EndBuildZone switch the zone on and off and
 * register or deregister the live-mode, pickup, drop and edit messages. While a robot is held
 * outside live mode, a polling routine rechecks robots; drops and edits run a full Validate
 * instead. Every check writes the inBounds setter, which touches the animator and broadcasts only
 * when the value flips.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using Filament.Debugging;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor
{
    public class BuildZone : MonoBehaviour {
        public static class Message {
            public static readonly MsgType<bool> InBoundsChanged = MsgType.Declare<bool>("BuildZone.InBoundsChanged").Immediate().Discard();
        }

        /// <summary>
        /// Values written to the animator's ActiveState integer.
        /// </summary>
        private const int k_InactiveState = 0;
        private const int k_InBoundsState = 1;
        private const int k_OutBoundsState = 2;

        /// <summary>
        /// Animator parameter hashes are shared by all zones. Zero means they have not been
        /// computed yet, so the first StartBuildZone fills them.
        /// </summary>
        private static int s_ActiveStateHash;
        private static int s_LiveStateHash;
        private static int s_BoundsVisibleHash;
        private static int s_FlashHash;
        private static int s_HideInstantHash;

        [SerializeField] private BoxCollider m_Zone = null;
        [SerializeField] private Animator m_Animator = null;
        [SerializeField] private LocalizedString m_OutOfBoundsMessage = null;
        [SerializeField] private UnityEvent m_OnActivated = new UnityEvent();
        [SerializeField] private UnityEvent m_OnDeactivated = new UnityEvent();

        private bool m_IsActiveZone = false;
        private Messenger m_Messenger;
        private bool m_InBounds = true;
        private Routine m_BoundsRoutine;
        /// <summary>
        /// Result of the previous drop or edit check, used so the message shows only when that
        /// check goes from in to out.
        /// </summary>
        private bool m_PreviousMsgCheckInBounds = true;
        /// <summary>
        /// Count of held robots. StartBuildZone seeds it from RobotManager, then pickup and drop
        /// messages adjust it.
        /// </summary>
        private int m_HeldRobotCount;
        private RobotManager m_RobotMgr;

        public UnityEvent onActivated { get { return m_OnActivated; } }
        public UnityEvent onDeactivated { get { return m_OnDeactivated; } }

        public bool isActiveZone { get { return m_IsActiveZone; } }
        public bool inBounds 
        {
            get { 
                return m_InBounds; 
            } 
            private set {
                // Writing the same value again does nothing, so InBoundsChanged is broadcast only
                // on real transitions.
                if (m_InBounds != value) {
                    m_InBounds = value;
                    m_Animator.SetInteger(s_ActiveStateHash, m_InBounds ? k_InBoundsState : k_OutBoundsState);
                    m_Messenger.Broadcast(Message.InBoundsChanged, m_InBounds);
                }
            }
        }

        /// <summary>
        /// Built from the collider's center and size, which are in the collider's local space.
        /// </summary>
        public Bounds bounds { get { return new Bounds(m_Zone.center, m_Zone.size); } }

        public void StartBuildZone() {
            // A second call is a no-op, which keeps message registration and the settings
            // subscription from doubling.
            if (m_IsActiveZone) {
                return;
            }

            m_RobotMgr = Singleton<RobotManager>.I;
            if (!m_Messenger) {
                m_Messenger = Messenger.Require(this);
            }
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                .Register<Robot>(RobotManager.Message.RobotPickedUp, OnRobotPickedUp)
                .Register<RobotManager.Message.DropArgs>(RobotManager.Message.RobotDropped, OnRobotDropped)
                .Register<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited, OnRobotEdited);

            // Robots may already be held when the zone starts. For example, one held robot outside
            // live mode starts polling right away.
            m_HeldRobotCount = m_RobotMgr.heldCount;
            if (m_HeldRobotCount != 0 && !Playspace.liveMode) {
                m_BoundsRoutine.Replace(this, BoundsRoutine()).SetPhase(RoutinePhase.CustomUpdate);
            }

            if (s_ActiveStateHash == 0) {
                s_ActiveStateHash = Animator.StringToHash("ActiveState");
                s_LiveStateHash = Animator.StringToHash("LiveState");
                s_BoundsVisibleHash = Animator.StringToHash("BoundsVisible");
                s_FlashHash = Animator.StringToHash("Flash");
                s_HideInstantHash = Animator.StringToHash("HideBoundsInstant");
            }

            m_Animator.SetInteger(s_ActiveStateHash, k_InBoundsState);
            m_Animator.SetBool(s_LiveStateHash, Playspace.liveMode);
            m_Animator.SetBool(s_BoundsVisibleHash, GameSettings.properties.showBuildZoneBounds.Value);

            m_IsActiveZone = true;
            m_OnActivated.Invoke();

            GameSettings.properties.showBuildZoneBounds.OnValueChanged += OnShowBoundsChanged;
        }

        public void EndBuildZone() {
            if (!m_IsActiveZone) {
                return;
            }

            m_BoundsRoutine.Stop();
            m_Messenger.Deregister<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                .Deregister<Robot>(RobotManager.Message.RobotPickedUp, OnRobotPickedUp)
                .Deregister<RobotManager.Message.DropArgs>(RobotManager.Message.RobotDropped, OnRobotDropped)
                .Deregister<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited, OnRobotEdited);

            m_Animator.SetInteger(s_ActiveStateHash, k_InactiveState);
            m_IsActiveZone = false;
            m_OnDeactivated.Invoke();

            GameSettings.properties.showBuildZoneBounds.OnValueChanged -= OnShowBoundsChanged;
        }
        
        private void Start() {
            // A zone not started by the time Unity calls Start raises onDeactivated, so listeners
            // begin in the inactive state.
            if (!m_IsActiveZone) {
                m_OnDeactivated.Invoke();
            }
        }

        private void OnDestroy() {
            // Only an active zone holds the settings subscription, and GameSettings may already be
            // gone during teardown.
            if (m_IsActiveZone && GameSettings.available) {
                GameSettings.properties.showBuildZoneBounds.OnValueChanged -= OnShowBoundsChanged;
            }
        }

        private void OnLiveModeChanged(bool inLive) {
            // Live mode never polls. Leaving live mode resumes polling only while robots are still
            // held.
            if (inLive)
            {
                m_BoundsRoutine.Stop();
            }
            else if(m_HeldRobotCount != 0)
            {
                m_BoundsRoutine.Replace(this, BoundsRoutine()).SetPhase(RoutinePhase.LateUpdate);
            }
            m_Animator.SetBool(s_LiveStateHash, inLive);
        }

        private void OnRobotPickedUp(Robot inRobot) {
            ++m_HeldRobotCount;
            // Only the first pickup starts polling. For example, picking up two robots starts the
            // routine at a count of 1 and only counts at 2.
            if (m_HeldRobotCount == 1 && !Playspace.liveMode) {
                m_BoundsRoutine.Replace(this, BoundsRoutine()).SetPhase(RoutinePhase.LateUpdate);
            }
        }

        private void OnRobotDropped(RobotManager.Message.DropArgs inArgs) {
            --m_HeldRobotCount;
            // Clamped at zero so the count cannot go negative. Polling stops once nothing is held.
            if (m_HeldRobotCount <= 0) {
                m_HeldRobotCount = 0;
                m_BoundsRoutine.Stop();
            }
            // After the last drop outside live mode, all robots are revalidated and the message
            // check runs, through Routine.StartCall rather than inline.
            if (!Playspace.liveMode && m_HeldRobotCount == 0) {
                Routine.StartCall(() => {
                    Validate();
                    DropOrEditCheckToDisplayBoundsMessage();
                });
            }
        }

        private void OnRobotEdited(RobotManager.Message.EditArgs inArgs) {
            // Transform, resize or flagless edits trigger a full check. An edit of Transform alone
            // may show the message, while any edit that includes Resize validates silently.
            if (inArgs.HasEdits(Robot.EditMask.Transform | Robot.EditMask.Resize) || inArgs.edits == 0) {
                Validate();
                if (!inArgs.HasEdits(Robot.EditMask.Resize)) {
                    DropOrEditCheckToDisplayBoundsMessage();
                }
            }
        }

        private void OnShowBoundsChanged(bool inValue) {
            m_Animator.SetBool(s_BoundsVisibleHash, inValue);
        }

        private void DropOrEditCheckToDisplayBoundsMessage()
        {
            // With results in, out, out, the message shows once, on the second check. The field
            // starts true, so a first check that is out also shows it.
            if(!inBounds && m_PreviousMsgCheckInBounds)
            {
                DisplayOutOfBoundsMessage();
            }
            m_PreviousMsgCheckInBounds = inBounds;
        }

        private System.Collections.IEnumerator BoundsRoutine() {
            while (true) {
                ValidateHeld();
                // BeauRoutine treats a yielded float as a wait in seconds, so robots are rechecked
                // about five times a second.
                yield return 0.2f;
            }
        }

        private void ValidateHeld() {
            ReadOnlyCollection<Robot> robots = m_RobotMgr.robots;
            Bounds bounds = new Bounds(m_Zone.center, m_Zone.size);
            bool inBounds = true;
            for (int i = 0; i < robots.Count; i++) {
                Robot robot = robots[i];
                // Held robots are tested against the zone on every pass. The others count as out
                // only if they already carry invalid highlights, so they are not retested here.
                if (robot.isHeld) {
                    inBounds &= robot.ValidateBounds(m_Zone.transform, bounds, false);
                } else {
                    inBounds &= !robot.AnyInvalidHighlights();
                }
            }
            this.inBounds = inBounds;
        }

        public bool Validate() {
            ReadOnlyCollection<Robot> robots = m_RobotMgr.robots;
            Bounds bounds = new Bounds(m_Zone.center, m_Zone.size);
            // Starts true and is ANDed per robot. One robot outside makes the zone out of bounds,
            // and an empty list counts as in bounds.
            bool inBounds = true;
            for (int i = 0; i < robots.Count; i++) {
                Robot robot = robots[i];
                inBounds &= robot.ValidateBounds(m_Zone.transform, bounds, false);
            }
            this.inBounds = inBounds;
            return inBounds;
        }

        public void Flash() {
            // Only an out-of-bounds zone flashes and logs the message; when the zone is in bounds
            // this does nothing.
            if (!m_InBounds) {
                m_Animator.SetTrigger(s_FlashHash);
                DisplayOutOfBoundsMessage();
            }
        }

        private void DisplayOutOfBoundsMessage() {
            // Falls back to fixed English text when the localized string yields null.
            PlayerLog.Error((string)m_OutOfBoundsMessage != null ? m_OutOfBoundsMessage.ToString() : "Parts are outside the build zone");
        }

        public void SetVisibleInstant(bool inVisible) {
            // Jumps straight to the named state on animator layer 1.
            m_Animator.Play(inVisible ? "BoundsVisible" : "BoundsInvisible", 1);
        }
    }
}
