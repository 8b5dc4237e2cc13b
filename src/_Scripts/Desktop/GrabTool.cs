/*
 * Lets the desktop hand select frozen build parts and drag them around the build zone.
 * OnDragSelectionStart opens a build edit, wraps the selection in a drag robot and attaches it to
 * the hand. OnDragSelection then moves the hand each frame, either over a world-axis plane facing
 * the camera or, while Control is held, by rotating it around the robot. OnDragSelectionEnd
 * detaches the robot and commits the edit. m_BottomOffset and m_Origin are shared across these
 * steps to keep the robot's bottom from sinking below the build zone.
 */
using System.Collections.Generic;
using BeauCast;
using BeauData;
using BeauRoutine;
using BeauUtil;
using Beaudio;
using UnityEngine;

namespace Lorbetor {
    public class GrabTool : SelectTool<PartSelection, Part> {

        /// <summary>
        /// Reading Message.Split forces the nested Message class to run its static initializer, so
        /// all its message types are declared as soon as GrabTool is first used.
        /// </summary>
        static GrabTool() {
            Message.Split.GetHashCode();
        }

        #region Messages

        static public class Message {
            static public readonly MsgType Split = MsgType.Declare("GrabTool.Split").Immediate().Discard().Editor("GrabTool/Split");
            static public readonly MsgType<Vector3> ScrollWheelUsed = MsgType.Declare<Vector3>("GrabTool.ScrollWheelUsed").Immediate().Discard();

            static public readonly MsgType<bool> CanDetach = MsgType.Declare<bool>("GrabTool.CanDetach").Immediate().Force();
        }
        #endregion // Messages

        // selection
        protected PartSelection m_Selection;

        // rotating
        private bool m_Rotating;

        // gizmo
        protected TransformGizmo m_Gizmo;

        // mouse axis lock
        private AxisMask m_MouseAxisLock;

        // restriction
        private Vector3 m_Origin;

        // dragging
        protected float m_BottomOffset;
        /// <summary>
        /// Set through the CanDetach message on the hand's messenger; while it is false,
        /// Alt-dragging never splits parts off.
        /// </summary>
        private bool m_canDetach = true;

        private Messenger m_Messenger;

        #region Overrides

        protected override PartSelection selection { get { return m_Selection ?? (m_Selection = Singleton<RobotManager>.I.partSelection); } }
        protected override int selectMask { get { return (1 << Layers.frozen | 1 << Layers.frozenRod); } }
        public override DesktopTool.ToolType toolType { get { return DesktopTool.ToolType.Grab; } }
        /// <summary>
        /// Ending is refused while any drag is active, including handle drags counted by
        /// subclasses.
        /// </summary>
        public override bool canEnd { get { return !dragging; } }

        #endregion // Overrides

        #region DesktopTool

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);

            m_Gizmo = TransformGizmo.I;
            m_MouseAxisLock = AxisMask.XyzStandardLock;
            // Floor height for DragHand: the active build zone's position, or the world origin
            // when there is none.
            m_Origin = Playspace.activeBuildZone != null ? Playspace.activeBuildZone.transform.position : Vector3.zero;

            m_Messenger = Messenger.Require(inHand);
            m_Messenger.Register<bool>(Message.CanDetach, CanDetach);
        }

        private void CanDetach(bool inValue) {
            m_canDetach = inValue;
        }

        protected override void GetHotKeyListeners(List<DesktopTool.HotKeyListener> outList)
        {
            base.GetHotKeyListeners(outList);

            // Every hot key runs only when CanHandleHotKey allows it; commands that change the
            // build are wrapped in TryPrepareBuildEdit and TryCommitBuildEdit, and Delete does
            // nothing on an empty selection.
            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.Delete, HotKeyEvent.Down, () =>
            {
                if (selection.objects.Count != 0)
                {
                    m_RobotMgr.TryPrepareBuildEdit();
                    selection.Trash();
                    m_RobotMgr.TryCommitBuildEdit();
                }
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.C, HotKeyEvent.Down, () =>
            {
                m_RobotMgr.CopySelectionToPasteboard();
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.V, HotKeyEvent.Down, () =>
            {
                m_RobotMgr.PasteFromPasteboard();
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.D, HotKeyEvent.Down, () =>
            {
                m_RobotMgr.DuplicateSelection();
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.L, HotKeyEvent.Down, () =>
            {
                m_RobotMgr.TryPrepareBuildEdit();
                selection.Group();
                m_RobotMgr.TryCommitBuildEdit();
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.K, HotKeyEvent.Down, () =>
            {
                m_RobotMgr.TryPrepareBuildEdit();
                selection.Ungroup();
                m_RobotMgr.TryCommitBuildEdit();
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.J, HotKeyEvent.Down, () =>
            {
                if (selection.count != 0)
                {
                    AlignSelectionToWorldAxes();
                }
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.I, HotKeyEvent.Down, () =>
            {
                if (selection.count != 0)
                {
                    MoveToGround.MoveSelectionToGround();
                }
            }, CanHandleHotKey));
        }

        #endregion // DesktopTool

        #region SelectTool

        protected override void OnDoubleClickedSelectable(Part inSelectable) {
            // A double click selects the whole split group the clicked part belongs to, not just
            // that part.
            selection.Add(inSelectable.robot.FindSplitGroup(inSelectable));
        }

        protected override void OnDragSelectionStart(Part inSelectable)
        {
            // Opens the build edit that OnDragSelectionEnd commits; the commit only happens there
            // when a part is passed in.
            m_RobotMgr.TryPrepareBuildEdit();

            // Splitting needs Alt held, detaching allowed by message and the hand's canCtrlSplit;
            // BuildSelectionRobot takes the flag by reference, so the Split broadcast below
            // follows the value it leaves.
            bool bSplit = HotKey.GetModifiers(ModifierMask.Alt) && m_canDetach && m_Hand.canCtrlSplit;
            Robot dragRobot = selection.BuildSelectionRobot(ref bSplit);

            if (!ReferenceEquals(dragRobot, null))
            {
                m_Hand.transform.rotation = Quaternion.identity;
                inSelectable.robot.throwable.stayAttached = true;
                inSelectable.attachThrowable.ForceAttach(m_Hand);
                // Automatic posing stops so this tool alone positions the hand until
                // OnDragSelectionEnd turns it back on.
                m_Hand.updatePoseAutomatically = false;
                m_Hand.ResetHeldInteractionDistance();
                m_Hand.HoverLock(inSelectable.interactable);

                m_BottomOffset = GetBottomOffest(inSelectable.robot, m_Hand);

                if (bSplit)
                {
                    Messenger.Root.Broadcast(Message.Split);
                    AudioEngine.PostEvent(1097633991, null);
                }
            }
            else
            {
                Debug.Log("[GrabTool] No drag robot created.");
            }
        }

        protected override void OnDragSelection(Part inSelectable)
        {
            // Nothing is moved while the hand holds nothing.
            if (!m_Hand.isEmpty)
            {
                // Control switches the drag into rotation: releasing it ends rotation and
                // realigns, holding it rotates when the hand allows, and DragHand runs only on
                // frames with no rotation active.
                bool rotationHotKeyPressed = (HotKey.GetModifierMask() & ModifierMask.Control) != 0;

                // rotating state
                if (m_Rotating && !rotationHotKeyPressed)
                {
                    EndRotating(inSelectable);
                }
                else if (rotationHotKeyPressed && m_Hand.canAltRotate)
                {
                    RotateHand(inSelectable.robot, m_Hand);
                }

                // drag hand if not rotating
                if (!m_Rotating)
                {
                    DragHand(inSelectable.robot);
                }
            }
        }

        protected override void OnDragSelectionEnd(Part inSelectable)
        {
            if (m_Rotating)
            {
                EndRotating(inSelectable);
            }

            // reset physics
            if (inSelectable != null)
            {
                inSelectable.robot.throwable.stayAttached = false;
                inSelectable.robot.throwable.DetachFromHands();
                m_Hand.HoverUnlock(inSelectable.interactable);

                // Closes the build edit opened in OnDragSelectionStart.
                m_RobotMgr.TryCommitBuildEdit();
            }

            DisableStandardInteractions();
            m_Hand.updatePoseAutomatically = true;
        }

        protected override Part GetSelectableForCollider(Collider inCollider)
        {
            Part part = inCollider.GetComponentInParent<ISelectable>() as Part;
            // Parts belonging to a multi-part resolve to that multi-part, so the whole unit is
            // selected.
            return part.multiPart ?? part;
        }

        protected override void AddToBoxSelection(HashSet<Part> inBoxSelection, Part inSelectable)
        {
            // Grouped parts enter and leave a box selection together: touching one part of a group
            // adds or removes every part of it.
            if (inSelectable.group == null)
            {
                inBoxSelection.Add(inSelectable);
            }
            else
            {
                for (int i = 0; i < inSelectable.group.parts.Count; i++)
                {
                    inBoxSelection.Add(inSelectable.group.parts[i]);
                }
            }
        }

        protected override void RemoveFromBoxSelection(HashSet<Part> inBoxSelection, Part inSelectable)
        {
            if (inSelectable.group == null)
            {
                inBoxSelection.Remove(inSelectable);
            }
            else
            {
                var groupParts = inSelectable.group.parts;

                for (int i = 0; i < groupParts.Count; i++)
                {
                    inBoxSelection.Remove(groupParts[i]);
                }
            }
        }

        #endregion // SelectTool

        #region Utility

        static public float GetBottomOffest(Robot inRobot, DesktopHand inHand)
        {
            // Negative when the robot's lowest collider is below the hand anchor: bounds.min.y of
            // 1.0 with the anchor at 1.8 gives -0.8, so the bottom hangs 0.8 under the hand.
            Bounds bounds = RobotUtil.CalculateWorldColliderBounds(inRobot.parts);
            Vector3 hand = inRobot.throwable.cachedTransform.TransformPoint(inRobot.throwable.GetHandAnchor(inHand));
            return bounds.min.y - hand.y;
        }

        protected Vector3 GetClosestAxisVector(Vector3 inVector, out int outAxisIndex)
        {
            outAxisIndex = -1;
            // Returns the signed unit world axis with the largest absolute component: (0.3, -0.8,
            // 0.5) gives index 1 and (0, -1, 0); on a tie the earlier axis wins because the
            // comparison is strict.
            float comp = 0;

            for (int i = 0; i < 3; i++)
            {
                float v = inVector[i];
                if (Mathf.Abs(v) > Mathf.Abs(comp))
                {
                    comp = v;
                    outAxisIndex = i;
                }
            }

            Vector3 normal = Vector3.zero;
            normal[outAxisIndex] = Mathf.Sign(comp);
            return normal;
        }

        #endregion // Utility

        #region Drag and Rotate

        protected void DragHand(Robot inRobot)
        {
            Vector3 lookVector = m_Hand.player.cameraController.transform.forward;
            Vector3 mousePosition = Input.mousePosition;

            int axis;
            Vector3 axisNormal = GetClosestAxisVector(lookVector, out axis);

            // The plane's normal is the world axis most aligned with the camera view, and it
            // passes through the hand's coordinate on that axis; looking mostly along +z gives
            // plane z = hand.z, so the mouse moves the hand over x and y at its current depth.
            Vector3 normal = Vector3.zero;
            normal[axis] = m_Hand.transform.position[axis];
            Plane plane = new Plane(axisNormal, normal);

            Ray ray = m_Hand.player.cameraController.camera.ScreenPointToRay(mousePosition);

            Vector3 newPosition = m_Hand.transform.position;
            float dist;
            // If the mouse ray misses the plane, the hand keeps its current position for this
            // frame.
            if (plane.Raycast(ray, out dist))
            {
                newPosition = ray.GetPoint(dist);
            }

            float scroll = Input.GetAxis("Mouse ScrollWheel");

            // Without Shift, scrolling over the camera's viewport pushes the robot along the
            // chosen axis by shifting its hand anchor; the step is scroll times 4 rounded with the
            // robot's scale, and the shift is broadcast through ScrollWheelUsed.
            if (!HotKey.GetShift())
            {
                if (m_Hand.player.cameraController.camera.pixelRect.Contains(mousePosition) && scroll != 0)
                {
                    float multiplier = MathUtil.RoundToNearest(scroll * 4f, inRobot.scale);
                    Vector3 posMod = axisNormal;
                    posMod[axis] *= multiplier;
                    posMod = inRobot.throwable.cachedTransform.InverseTransformVector(posMod);
                    Vector3 anchor = inRobot.throwable.GetHandAnchor(m_Hand) - posMod;
                    inRobot.throwable.SetHandAnchor(m_Hand, anchor);

                    Messenger.Root.Broadcast(Message.ScrollWheelUsed, posMod * inRobot.scale);
                }
            }

            float newBottom = newPosition.y + m_BottomOffset;
            // Keeps the robot's bottom on or above the origin height: with origin y 0, offset -0.5
            // and newPosition.y 0.3, newBottom is -0.2, so y rises by 0.2 to 0.5 and the bottom
            // lands at 0.
            if (newBottom <= m_Origin.y)
            {
                newPosition.y += m_Origin.y - newBottom;
            }

            m_Hand.transform.position = newPosition;
        }

        private void RotateHand(Robot inRobot, DesktopHand inHand)
        {
            var mouseMove = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
            var mouseMoveX = Mathf.Abs(mouseMove.x);
            var mouseMoveY = Mathf.Abs(mouseMove.y);

            // The rotation axis is picked from the first non-zero mouse movement and held until
            // EndRotating resets it: when the Shift/Control modifier check is true it becomes
            // IndividualPart, otherwise the larger movement wins, so (0.4, -0.1) locks to X.
            if (m_MouseAxisLock == AxisMask.XyzStandardLock)
            {
                if (mouseMoveX > 0 || mouseMoveY > 0)
                {
                    m_MouseAxisLock = (HotKey.GetModifiers(ModifierMask.Shift | ModifierMask.Control)) ?
                        AxisMask.IndividualPart : (mouseMoveX >= mouseMoveY) ? AxisMask.X : AxisMask.Y;
                }
            }

            if (!m_Rotating)
            {
                m_Rotating = true;
                // The system cursor stays hidden for the whole rotation and is shown again in
                // EndRotating.
                SystemCursor.visible = false;
            }

            Camera cam = inHand.player.cameraController.camera;
            Quaternion camRot = cam.transform.rotation;
            // Rotations pivot on the robot's bounds centre in world space, at 3 degrees per unit
            // of mouse axis input.
            Vector3 lorbetorCenter = inRobot.cachedTransform.TransformPoint(inRobot.bounds.center);

            switch (m_MouseAxisLock)
            {
                case AxisMask.X:
                    m_Hand.transform.RotateAround(lorbetorCenter, Vector3.up, mouseMove.x * -3f);
                    break;

                case AxisMask.Y:
                    Vector3 cameraRight = camRot * Vector3.right;
                    SnapAlignment.SnapVector(ref cameraRight);

                    m_Hand.transform.RotateAround(lorbetorCenter, cameraRight, mouseMove.y * 3f);
                    break;

                case AxisMask.IndividualPart:
                    Vector3 camForward = camRot * Vector3.right;
                    SnapAlignment.SnapVector(ref camForward);
                    Vector3 axis = Vector3.Cross(camForward, Vector3.up);

                    m_Hand.transform.RotateAround(lorbetorCenter, axis, mouseMove.x * -3f);
                    break;
            }

            m_Hand.ResetHeldInteractionDistance();
            // The cursor is kept over the hand's screen position, so dragging resumes from the
            // robot's position when rotation ends.
            SystemCursor.position = SystemCursor.WorldToCursorPosition(m_Hand.transform.position, cam);
        }

        private void EndRotating(Part inPart)
        {
            // Reset so the next rotation picks its axis afresh.
            m_MouseAxisLock = AxisMask.XyzStandardLock;
            m_Rotating = false;
            Throwable throwable = inPart.robot.throwable;

            if (!ReferenceEquals(inPart, null))
            {
                // Snaps the robot to world axes, recomputes the bottom offset for the new
                // orientation and puts the hand back on the robot's anchor before DragHand
                // reapplies the plane and floor.
                inPart.robot.AlignToWorldAxes(inPart);
                m_BottomOffset = GetBottomOffest(inPart.robot, m_Hand);

                m_Hand.transform.position = throwable.cachedTransform.TransformPoint(throwable.GetHandAnchor(m_Hand));
            }

            m_Hand.ResetHeldInteractionDistance();
            SystemCursor.visible = true;
            SystemCursor.position = SystemCursor.WorldToCursorPosition(m_Hand.transform.position, m_Hand.player.cameraController.camera);
            DragHand(inPart.robot);

            if (!ReferenceEquals(inPart, null))
            {
                throwable.UpdateTransform();
            }
        }

        #endregion // Drag and Rotate

        protected void AlignSelectionToWorldAxes()
        {
            m_RobotMgr.TryPrepareBuildEdit();

            // The last selected part is the reference: its robot is aligned to world axes, and the
            // selection centre is found relative to its transform.
            Part part = selection.objects[selection.count - 1];
            Vector3 zero = selection.FindCenter(part.cachedTransform);
            Robot robot = part.robot;

            bool copy = false;
            Robot selectionRobot = selection.BuildSelectionRobot(ref copy);
            Transform selectionTransform = selectionRobot.cachedTransform;
            // The centre is recorded in the selection robot's local space before aligning, so
            // afterwards it can be compared with where that same local point ended up.
            Vector3 localPosition = selectionTransform.InverseTransformPoint(zero);
            part.robot.AlignToWorldAxes(part);

            Vector3 newLocal = selectionTransform.TransformPoint(localPosition);
            // Moves the selection back by the drift of its centre: if the centre point went from
            // (1, 0, 0) to (1.2, 0, 0) during alignment, the transform shifts back by 0.2 in x.
            selectionTransform.position = zero - (newLocal - selectionTransform.position);

            // When the selection robot is a separate one built for the selection, its parts are
            // passed back to the original robot through SplitPartsToRobot.
            if (robot != selectionRobot)
            {
                selectionRobot.SplitPartsToRobot(robot, selectionRobot.parts);
            }

            BuildZone buildZone = Playspace.activeBuildZone;
            if (buildZone != null)
            {
                buildZone.Validate();
            }

            // The build zone is revalidated and the gizmo refreshed after the move, before the
            // edit is committed.
            m_Gizmo.activeControl?.UpdateGizmo();

            m_RobotMgr.TryCommitBuildEdit();
        }
    }
}
