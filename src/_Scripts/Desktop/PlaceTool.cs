/*
 * A desktop tool that spawns the part from an inventory button into the hand and drops it into the
 * scene when the player lets go of the mouse. Start spawns and anchors the part, then runs
 * PlaceRoutine. Each frame, the routine updates whether the part could snap onto any robot and
 * watches for a cancel, a press and a release. Whenever the routine exits, it asks the desktop
 * player to restore its tool. End keeps a dropped robot and trashes one that was never placed.
 */
using System.Collections;
using System.Linq;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Places an item taken from the inventory: the new part follows the mouse
    /// and is dropped (and snapped) on the next click. Cancelling throws it away.
    /// </summary>
    public class PlaceTool : DesktopTool
    {
        static public class Message
        {
            /// <summary>
            /// Broadcast on the root messenger only when canSnap flips, not every frame.
            /// </summary>
            static public readonly MsgType SnapTargetChanged = MsgType.Declare("PlaceTool.SnapTargetChanged").Immediate().Discard();
        }

        private readonly IInventoryButton m_Button;
        private Robot m_Robot;
        private Routine m_Routine;
        /// <summary>
        /// Set only by Place. End reads it to decide whether the spawned robot is kept.
        /// </summary>
        private bool m_Placed;
        private bool m_CanSnap;

        public PlaceTool(IInventoryButton inButton)
        {
            m_Button = inButton;
        }

        #region DesktopTool

        public override ToolType toolType { get { return ToolType.Place; } }

        public override bool canEnd { get { return true; } }

        public override bool canCancel { get { return true; } }

        /// <summary>
        /// If the placed item would snap onto another robot if dropped now.
        /// </summary>
        public bool canSnap { get { return m_CanSnap; } }

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);

            m_Placed = false;
            m_CanSnap = false;

            m_Hand.ResetInteractionDistance();
            Part part = m_Button != null ? m_Button.Spawn(m_Hand) : null;
            m_Robot = part != null ? part.robot : null;

            // Nothing was spawned, so the tool gives way at once. m_Robot stays null, so End
            // trashes nothing.
            if (m_Robot == null)
            {
                Routine.StartCall(PlayerManager.desktopPlayer.RestoreTool);
                return;
            }

            // the button spawns the part where the button is on the screen's canvas: the hand holds it by its centre, under the pointer
            m_Robot.throwable.SetHandAnchor(m_Hand, m_Robot.cachedTransform.InverseTransformPoint(part.worldCenter));
            // isDragging is read now, at spawn time, to choose between drag-and-drop and
            // click-to-place.
            m_Routine.Replace(m_Hand, PlaceRoutine(m_Button.isDragging));
        }

        public override void End()
        {
            m_Routine.Stop();

            if (!m_Placed && m_Robot != null)
            {
                // still held: Trash lets go of it once it is no longer editable, so that it joins no build robot
                m_Robot.Trash();
            }

            m_Robot = null;
            SetCanSnap(false);

            base.End();
        }

        #endregion // DesktopTool

        private IEnumerator PlaceRoutine(bool inDragged)
        {
            HotKeyManager hotKeys = Singleton<HotKeyManager>.I;

            // dragged out of the inventory: dropped where the mouse is let go
            // clicked in the inventory: dropped on the next click in the viewport
            bool waitingForPress = !inDragged;
            while (true)
            {
                yield return null;

                // If anything else lets go of the robot, the routine ends without placing it.
                if (m_Robot == null || !m_Robot.isHeld)
                    break;

                // Every robot of the manager is tried each frame. A null case from FindCase counts
                // as no snap.
                SetCanSnap(m_RobotMgr.robots.Any((r) => Singleton<SnapArbiter>.I.FindCase(m_Robot, r)?.canSnap == true));

                // Escape or a right click cancels: the loop ends with m_Placed still false, so End
                // trashes the robot.
                if (hotKeys.GetDown(HotKeyCode.Escape) || Input.GetMouseButtonDown(1))
                    break;

                if (waitingForPress)
                {
                    // A press over UI, where the hover state is not Normal, is ignored, so clicks
                    // on the inventory do not start the drop.
                    if (Input.GetMouseButtonDown(0) && m_Hand.hoverState == DesktopHand.HoverState.Normal)
                        waitingForPress = false;
                    continue;
                }

                // On release, the robot is placed only when the mouse is over the viewport.
                // Released over UI, the item is thrown away.
                if (!Input.GetMouseButton(0))
                {
                    if (m_Hand.hoverState == DesktopHand.HoverState.Normal)
                        Place();
                    break;
                }
            }

            Routine.StartCall(PlayerManager.desktopPlayer.RestoreTool);
        }

        private void Place()
        {
            m_RobotMgr.TryPrepareBuildEdit();
            m_Robot.throwable.DetachFromHands();
            m_RobotMgr.TryCommitBuildEdit();
            m_Placed = true;
        }

        private void SetCanSnap(bool inCanSnap)
        {
            if (m_CanSnap != inCanSnap)
            {
                m_CanSnap = inCanSnap;
                if (Messenger.Root)
                    Messenger.Root.Broadcast(Message.SnapTargetChanged);
            }
        }
    }
}
