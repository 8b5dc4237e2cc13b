/*
 * Turns the grab tool into a translate, rotate or resize tool by setting the shared
 * TransformGizmo's mode and sending mouse input either to a gizmo handle or to the inherited
 * selection behaviour. A press on a hovered handle is stored in m_Handle. Once the mouse passes
 * the drag threshold, StartDragHandle fixes a drag plane through the gizmo's start position. After
 * that, each frame the hand is moved to where the mouse ray meets that plane before the active
 * gizmo control drags. Pivot handles instead move the robot through the inherited DragHand.
 */
using UnityEngine;
using BeauUtil;
using BeauRoutine;
using BeauPools;
using Beaudio;
using BeauCast;
using Lorbetor.Rendering;

namespace Lorbetor
{
    /// <summary>
    /// Provides functionality for using the transform gizmos.
    /// </summary>
    public class DesktopGizmoTool : GrabTool
    {
        #region Events

        static public class GizmoMessage
        {
            /// <summary>
            /// Broadcast on Messenger.Root from StartDragHandle once a handle drag has passed the
            /// threshold.
            /// </summary>
            static public readonly MsgType DragHandleStarted = MsgType.Declare("DesktopGizmoTool.DragHandleStarted").Discard().Immediate();
            static public readonly MsgType DragHandleEnded = MsgType.Declare("DesktopGizmoTool.DragHandleEnded").Discard().Immediate();
        }

        #endregion // Events

        private DesktopTool.ToolType m_ToolType;
        protected TransformGizmo.Mode m_Mode;

        /// <summary>
        /// True from the moment the threshold is crossed until mouse up; a non-null m_Handle alone
        /// only means a handle was pressed.
        /// </summary>
        protected bool m_DraggingHandle;
        protected Vector2 m_MouseStart;
        protected Interactable m_Handle;

        protected DesktopViewport m_Viewport;

        #region Overrides

        public override DesktopTool.ToolType toolType { get { return m_ToolType; } }
        public bool IsDraggingHandle { get { return m_DraggingHandle; } }
        /// <summary>
        /// Counts handle drags as dragging, so the inherited canEnd refuses to end the tool in the
        /// middle of one.
        /// </summary>
        protected override bool dragging { get { return base.dragging || m_DraggingHandle; } }

        #endregion // Overrides

        /// <summary>
        /// Gizmo world position frozen at drag start; every drag plane passes through it, so the
        /// plane stays put even as the gizmo follows the drag.
        /// </summary>
        private Vector3 m_GizmoStart;

        public DesktopGizmoTool(TransformGizmo.Mode inMode)
        {
            m_Mode = inMode;
            switch (m_Mode)
            {
                case TransformGizmo.Mode.Translate:
                    m_ToolType = DesktopTool.ToolType.Translate;
                    break;
                case TransformGizmo.Mode.Rotate:
                    m_ToolType = DesktopTool.ToolType.Rotate;
                    break;
                case TransformGizmo.Mode.Resize:
                    m_ToolType = DesktopTool.ToolType.Resize;
                    break;
            }
        }

        #region DesktopTool

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);

            m_Viewport = m_Hand.player.UI.viewport;
            m_DraggingHandle = false;
            m_MouseStart = Vector2.zero;
            m_Handle = null;

            m_Gizmo.mode = m_Mode;
        }

        public override void End()
        {
            m_Routine.Stop();
            m_Gizmo.mode = TransformGizmo.Mode.None;

            // Ending mid-drag still runs the drag teardown, so the hot key context, hand pose and
            // interaction state are restored before the base cleanup.
            if (m_DraggingHandle)
            {
                EndDragHandle();
            }

            base.End();
        }

        #endregion // DesktopTool

        #region Mouse

        protected override void OnMouseDown()
        {
            // check if this is a sizing handle
            if (m_Hand.hoveringInteractable && m_Gizmo.activeControl.IsHandle(m_Hand.hoveringInteractable.gameObject))
            {
                // Only the start position and handle are stored here; the drag itself begins in
                // OnMouse after the threshold, so a plain click on a handle moves nothing.
                m_MouseStart = Input.mousePosition;
                m_Handle = m_Hand.hoveringInteractable;
            }

            // if there's no resize handler ...
            if (m_Handle == null)
            {
                base.OnMouseDown();
            }
        }

        protected override void OnMouse()
        {
            if (!ReferenceEquals(m_Handle, null) && m_Selection.count > 0)
            {
                // check for drag start
                if (!m_DraggingHandle)
                {
                    // Comparing squared distances avoids a square root; for example, a squared
                    // threshold of 25 is met by a move of 3 px right and 4 px up (9 + 16).
                    if (((Vector2)Input.mousePosition - m_MouseStart).sqrMagnitude >= m_DragThresholdSq)
                    {
                        m_DraggingHandle = true;
                        StartDragHandle();
                    }
                }

                // update drag
                if (m_DraggingHandle)
                {
                    // A pivot handle moves the target robot itself with the same plane-and-floor
                    // logic as a part drag, then lets the gizmo update from the new hand position.
                    if (m_Gizmo.activeControl.IsPivotHandle(m_Handle.gameObject))
                    {
                        Robot robot = m_Gizmo.activeControl.targetRobot;
                        DragHand(robot);
                        m_Gizmo.activeControl?.Drag(m_Hand, m_Handle);
                    }
                    else
                    {
                        DragHandle();
                    }
                }
            }
            else
            {
                base.OnMouse();
            }
        }

        protected override void OnMouseUp()
        {
            // A release that ends a handle drag skips the base release handling; any other release
            // goes to the base as usual.
            if (m_DraggingHandle)
            {
                m_DraggingHandle = false;
                EndDragHandle();
            }
            else
            {
                base.OnMouseUp();
            }

            // Cleared on every release so the next press starts with no stale handle, which
            // OnMouseDown relies on when deciding whether to call the base.
            m_Handle = null;
        }

        #endregion // Mouse

        #region Drag Handle

        protected virtual void StartDragHandle()
        {
            // disable interactions
            Singleton<HotKeyManager>.I.PushContext(m_Hand);
            m_Hand.updatePoseAutomatically = false;
            // Releases any standard-interaction disable this hand holds through DesktopTool's
            // shared handle table; EndDragHandle takes it again.
            EnableStandardInteractions();

            // calculate out origin point
            m_GizmoStart = m_Gizmo.transform.position;
            Vector3 initialPlanePos;
            if (GetHandlePlanePosition(m_Viewport, m_Camera, m_Handle.transform, m_GizmoStart, out initialPlanePos))
            {
                m_Hand.transform.position = initialPlanePos;
            }

            m_Gizmo.activeControl?.StartDrag(m_Hand, m_Handle);

            // store offset if dragging robot pivot handle
            if (m_Gizmo.activeControl.IsPivotHandle(m_Handle.gameObject))
            {
                Robot robot = m_Gizmo.activeControl.targetRobot;
                // The bottom offset lets DragHand keep the robot's lowest collider above the build
                // zone origin while the pivot is dragged.
                m_BottomOffset = GrabTool.GetBottomOffest(robot, m_Hand);
            }
            
            Messenger.Root.Broadcast(GizmoMessage.DragHandleStarted);
        }

        /// <summary>
        /// Runs each frame for a non-pivot handle; frames where the mouse ray hits neither plane
        /// are skipped, leaving hand and gizmo unchanged.
        /// </summary>
        protected virtual void DragHandle()
        {
            Vector3 newPlanePos;
            if (GetHandlePlanePosition(m_Viewport, m_Camera, m_Handle.transform, m_GizmoStart, out newPlanePos))
            {
                m_Hand.transform.position = newPlanePos;
                m_Gizmo.activeControl?.Drag(m_Hand, m_Handle);
            }
        }

        protected virtual void EndDragHandle()
        {
            m_Gizmo.activeControl?.EndDrag(m_Hand, m_Handle);

            m_Hand.updatePoseAutomatically = true;
            DisableStandardInteractions();
            if (Singleton<HotKeyManager>.Exists)
            {
                Singleton<HotKeyManager>.I.RemoveContext(m_Hand);
            }

            Messenger.Root.Broadcast(GizmoMessage.DragHandleEnded);
        }

        protected virtual bool GetHandlePlanePosition(DesktopViewport inViewport, Camera inCamera, Transform inHandle, Vector3 inGizmoStart, out Vector3 outPos)
        {
            m_Viewport.GetCenterRay(m_Camera);
            Ray mouseRay = inCamera.ScreenPointToRay(Input.mousePosition);

            Vector3 handleUp = inHandle.up;
            Vector3 handleRight = inHandle.right;
            // Each absolute dot is the cosine between the ray and a plane normal; near zero means
            // the ray runs almost along that plane, so a hit would land far away.
            float upGrabLineDot = Mathf.Abs(Vector3.Dot(mouseRay.direction, handleUp));
            float rightGrabLineDot = Mathf.Abs(Vector3.Dot(mouseRay.direction, handleRight));
            
            // The up plane is tried only when it faces the ray better than the right plane and
            // exceeds 0.13; dots of 0.6 and 0.3 pick up, while 0.1 and 0.05 pick neither.
            if (upGrabLineDot > rightGrabLineDot && upGrabLineDot > 0.13f)
            {
                Plane upPlane = new Plane(handleUp, inGizmoStart);
                float enter;
                if (upPlane.Raycast(mouseRay, out enter) && enter > 0)
                {
                    outPos = mouseRay.GetPoint(enter);
                    return true;
                }
            }
                
            if (rightGrabLineDot > 0.13f)
            {
                Plane rightPlane = new Plane(handleRight, inGizmoStart);
                float enter;
                if (rightPlane.Raycast(mouseRay, out enter) && enter > 0)
                {
                    outPos = mouseRay.GetPoint(enter);
                    return true;
                }
            }

            outPos = Vector3.zero;
            return false;
        }

        #endregion // Drag Handle
    }
}
