/*
 * Resizes one part by dragging the handle on one of its faces. Drag start prepares a build edit,
 * reads the axis and sign from the grabbed handle, and records the focused part's size, position
 * and rotation and the hand's position. Each drag frame turns the hand's movement since then into
 * the part's start frame and rounds it to whole grid units. That count sets the part's size on the
 * axis, and the whole target robot is moved so that the opposite face stays put. Drag end commits
 * the edit and broadcasts the part. Handles are placed half the part's size out from its centre
 * and shown only for a single selection whose resizer allows that face.
 */
using BeauCast;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Gizmo with a handle on each face of the selected part: dragging a handle resizes the part
    /// along that axis, in whole grid units, keeping the opposite face in place.
    /// </summary>
    public class ResizeGizmoControl : GizmoControl
    {
        /// <summary>
        /// Both messages go out on Messenger.Root. DragEnded carries the part that was dragged,
        /// which is null when no part was focused.
        /// </summary>
        static public class Message
        {
            static public readonly MsgType DragStarted = MsgType.Declare("ResizeGizmoControl.DragStarted").Immediate().Discard();
            static public readonly MsgType<Part> DragEnded = MsgType.Declare<Part>("ResizeGizmoControl.DragEnded").Immediate().Discard();
        }

        /// <summary>
        /// GetHandleAxis maps each of these objects to an axis and sign, so the fields must hold
        /// six different objects.
        /// </summary>
        [SerializeField] private GameObject m_XNegHandle = null, m_XPosHandle = null;
        [SerializeField] private GameObject m_YNegHandle = null, m_YPosHandle = null;
        [SerializeField] private GameObject m_ZNegHandle = null, m_ZPosHandle = null;
        /// <summary>
        /// Gap beyond the part's face, in world units; PlaceHandle divides it by the gizmo's scale.
        /// </summary>
        [SerializeField] private float m_HandleOffset = 0.25f;

        private Part m_Part;
        /// <summary>
        /// Axis index 0, 1 or 2 for x, y or z, or -1 when the grabbed object is not a face handle,
        /// such as the pivot handle.
        /// </summary>
        private int m_Axis;
        private int m_Sign;
        /// <summary>
        /// Snapshot taken at drag start; OnDrag always measures from it, so rounding never builds
        /// up across frames.
        /// </summary>
        private Vector3Int m_StartSize;
        private Vector3 m_StartPartPos;
        private Vector3 m_StartHandPos;
        private Quaternion m_StartRot;

        override protected TransformGizmo.Mode gizmoMode
        {
            get { return TransformGizmo.Mode.Resize; }
        }

        private Part focusedPart
        {
            // The last selected part is the focused one; an empty or missing selection gives null.
            get { return m_Selection != null && m_Selection.count > 0 ? m_Selection.objects[m_Selection.count - 1] : null; }
        }

        override protected Robot OnDragStart(Hand inHand, Interactable inHandle)
        {
            // Paired with TryCommitBuildEdit in OnDragEnd, which closes the edit however many
            // resizes happen in between.
            Singleton<RobotManager>.I.TryPrepareBuildEdit();

            GetHandleAxis(inHandle.gameObject, out m_Axis, out m_Sign);

            m_Part = focusedPart;
            bool force = true;
            Robot target = m_Selection.BuildSelectionRobot(ref force);

            // The start values are only recorded when there is a resizer; without one, OnDrag
            // returns at its first check.
            if (m_Part != null && m_Part.resizer != null)
            {
                m_StartSize = m_Part.resizer.size;
                m_StartPartPos = m_Part.cachedTransform.position;
                m_StartRot = m_Part.cachedTransform.rotation;
            }
            m_StartHandPos = inHand.hoverSphereTransform.position;

            Messenger.Root.Broadcast(Message.DragStarted);
            if (m_Part != null && m_Part.resizer != null)
                Messenger.Root.Broadcast(ResizeTool.Message.Started, new ResizeTool.Message.Args(m_Part.resizer, m_Axis));

            return target;
        }

        override protected void OnDrag(Hand inHand, Interactable inHandle)
        {
            // Dragging does nothing without a part or resizer, for a non-face handle, or when the
            // resizer does not allow this axis.
            if (m_Part == null || m_Part.resizer == null || m_Axis < 0 || !m_Part.resizer.GetResizableAxis(m_Axis))
                return;

            ResizerBase resizer = m_Part.resizer;
            // One grid unit is the robot's scale in world length; 1 is used when there is no
            // target robot.
            float unit = targetRobot != null ? targetRobot.scale : 1f;

            Vector3 move = Quaternion.Inverse(m_StartRot) * (inHand.hoverSphereTransform.position - m_StartHandPos);
            // Example: a negative X handle, robot scale 0.5, and the hand moves -0.8 along the
            // part's x. That gives -0.8 * -1 / 0.5 = 1.6, which rounds to 2, so the part grows by
            // two units.
            int delta = Mathf.RoundToInt(move[m_Axis] * m_Sign / unit);

            Vector3Int size = m_StartSize;
            // The size never drops below 1. Example: start size 3 with a delta of -5 gives 1.
            size[m_Axis] = Mathf.Max(1, m_StartSize[m_Axis] + delta);
            // When nothing changed, the resizer is not called and no Resized message is sent.
            if (size == resizer.size)
                return;

            // The resizer may return a size other than the one asked for, so the position below
            // uses newSize.
            Vector3Int newSize = resizer.Resize(size);

            // keep the opposite face where it was
            float grown = (newSize[m_Axis] - m_StartSize[m_Axis]) * unit * 0.5f * m_Sign;
            // The centre moves half the growth toward the dragged face. Example: x size 3 grows to
            // 5 on the positive handle with unit 1. Then grown = 2 * 1 * 0.5 = 1, so the centre
            // moves +1, the positive face +2, and the negative face stays.
            Vector3 offset = Vector3.zero;
            offset[m_Axis] = grown;
            Vector3 partPos = m_StartPartPos + m_StartRot * offset;
            // The whole robot is shifted by the gap between where the part should be and where it
            // is, so the rest of the robot moves with it. Without a target robot, nothing is
            // moved.
            if (targetRobot != null)
                targetRobot.cachedTransform.position += partPos - m_Part.cachedTransform.position;

            UpdateHandles();
            Messenger.Root.Broadcast(ResizeTool.Message.Resized, new ResizeTool.Message.Args(resizer, m_Axis));
        }

        override protected void OnDragEnd()
        {
            // Clearing m_Part makes any later OnDrag return at its first check until the next drag
            // start.
            Part part = m_Part;
            m_Part = null;

            Singleton<RobotManager>.I.TryCommitBuildEdit();

            Messenger.Root.Broadcast(ResizeTool.Message.Ended);
            Messenger.Root.Broadcast(Message.DragEnded, part);
        }

        override protected void UpdateActiveHandles()
        {
            Part part = focusedPart;
            ResizerBase resizer = part != null ? part.resizer : null;

            SetHandleActive(m_XNegHandle, resizer, AxisMask.X, AxisDirectionMask.X_NEG);
            SetHandleActive(m_XPosHandle, resizer, AxisMask.X, AxisDirectionMask.X_POS);
            SetHandleActive(m_YNegHandle, resizer, AxisMask.Y, AxisDirectionMask.Y_NEG);
            SetHandleActive(m_YPosHandle, resizer, AxisMask.Y, AxisDirectionMask.Y_POS);
            SetHandleActive(m_ZNegHandle, resizer, AxisMask.Z, AxisDirectionMask.Z_NEG);
            SetHandleActive(m_ZPosHandle, resizer, AxisMask.Z, AxisDirectionMask.Z_POS);
        }

        private void SetHandleActive(GameObject inHandle, ResizerBase inResizer, AxisMask inAxis, AxisDirectionMask inDirection)
        {
            // A handle shows only for exactly one selected part, when the gizmo's axisMask, the
            // resizer's resizeMask and its axisDirectionMask all include this face.
            bool active = inResizer != null && m_Selection.count == 1
                && (axisMask & inAxis) == inAxis
                && (inResizer.resizeMask & inAxis) == inAxis
                && (inResizer.axisDirectionMask & inDirection) == inDirection;
            inHandle.SetActive(active);
        }

        protected override void UpdateHandles()
        {
            base.UpdateHandles();

            Part part = focusedPart;
            // With no resizer, the handles are neither placed nor shown or hidden here.
            if (part == null || part.resizer == null)
                return;

            // resizing is along the part's own axes
            m_Gizmo.transform.rotation = part.cachedTransform.rotation;

            float unit = part.robot != null ? part.robot.scale : 1f;
            // Example: size (2, 1, 3) at robot scale 0.5 gives half (0.5, 0.25, 0.75).
            Vector3 half = (Vector3) part.resizer.size * (unit * 0.5f);
            // Only the x scale is read. Handle positions are divided by it to give local
            // positions, and a zero scale counts as 1 so there is no division by zero.
            float scale = transform.localScale.x != 0 ? transform.localScale.x : 1f;

            PlaceHandle(m_XNegHandle, 0, -1, half, scale);
            PlaceHandle(m_XPosHandle, 0, 1, half, scale);
            PlaceHandle(m_YNegHandle, 1, -1, half, scale);
            PlaceHandle(m_YPosHandle, 1, 1, half, scale);
            PlaceHandle(m_ZNegHandle, 2, -1, half, scale);
            PlaceHandle(m_ZPosHandle, 2, 1, half, scale);

            UpdateActiveHandles();
        }

        private void PlaceHandle(GameObject inHandle, int inAxis, int inSign, Vector3 inHalfSize, float inScale)
        {
            Vector3 pos = Vector3.zero;
            // Example: half x 0.5, offset 0.25, scale 2 and sign -1 give -(0.75) / 2 = -0.375.
            pos[inAxis] = inSign * (inHalfSize[inAxis] + m_HandleOffset) / inScale;
            inHandle.transform.localPosition = pos;
        }

        public override bool IsHandle(GameObject inObject)
        {
            // The pivot handle also counts as a handle, but GetHandleAxis gives it axis -1, so
            // dragging it resizes nothing.
            return inObject == m_XNegHandle || inObject == m_XPosHandle
                || inObject == m_YNegHandle || inObject == m_YPosHandle
                || inObject == m_ZNegHandle || inObject == m_ZPosHandle
                || inObject == m_PivotHandle;
        }

        private void GetHandleAxis(GameObject inObject, out int outAxis, out int outSign)
        {
            // Any object that is not a face handle keeps axis -1 and sign +1.
            outAxis = -1;
            outSign = 1;
            if (inObject == m_XNegHandle) { outAxis = 0; outSign = -1; }
            else if (inObject == m_XPosHandle) { outAxis = 0; }
            else if (inObject == m_YNegHandle) { outAxis = 1; outSign = -1; }
            else if (inObject == m_YPosHandle) { outAxis = 1; }
            else if (inObject == m_ZNegHandle) { outAxis = 2; outSign = -1; }
            else if (inObject == m_ZPosHandle) { outAxis = 2; }
        }
    }
}
