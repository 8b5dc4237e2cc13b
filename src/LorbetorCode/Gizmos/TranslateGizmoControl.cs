/*
 * Slides the selected robot along one gizmo axis while the hand drags that axis's handle, snapping
 * to the robot's scale unless Shift is held. OnDragStart fixes the gizmo's start pose, the grab
 * offset and the robot's offset from the gizmo. OnDrag projects the hand into the start frame and
 * moves both the gizmo and the robot. OnDragEnd commits the build edit opened at the start.
 */
using Cinemachine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    public class TranslateGizmoControl : GizmoControl
    {
        [SerializeField] private GameObject m_XHandle = null, m_YHandle = null, m_ZHandle = null;
        
        private Vector3 m_StartPos;
        private Quaternion m_StartRot;
        private Vector3 m_SelectionOffset;

        /// <summary>
        /// Last applied axis value; it starts at 0, so a drag that never leaves the start value
        /// moves nothing.
        /// </summary>
        private float m_lastValue;

        private int m_HandleAxis;
        
        override protected TransformGizmo.Mode gizmoMode
        {
            get { return TransformGizmo.Mode.Translate; }
        }

        override protected Robot OnDragStart(Hand inHand, Interactable inHandle)
        {
            // prepare for manual build edit
            Singleton<RobotManager>.I.TryPrepareBuildEdit();

            m_HandleAxis = GetHandleAxis(m_Handle.gameObject);

            m_StartPos = m_Gizmo.transform.position;
            m_StartRot = m_Gizmo.transform.rotation;

            Vector3 dir = inHand.hoverSphereTransform.position - m_StartPos;
            // Hand positions are measured in the gizmo's starting frame, so the drag axis stays
            // fixed for the whole drag.
            dir = Quaternion.Inverse(m_StartRot) * dir;
            // The offset keeps the handle under the grab point: a handle at local 1.0 grabbed at
            // 1.3 gives -0.3, so moving the hand to 2.3 puts the axis value at 2.0. A non-axis
            // handle gets 0.
            m_Offset = (m_HandleAxis == -1 ? 0 : m_Handle.transform.localPosition[m_HandleAxis] - dir[m_HandleAxis]);

            m_lastValue = 0;

            bool force = true;
            Robot target = m_Selection.BuildSelectionRobot(ref force);
            m_SelectionOffset = target.cachedTransform.position - m_StartPos;
            return target;
        }

        override protected void OnDrag(Hand inHand, Interactable inHandle)
        {
            bool shift = HotKey.GetShift();

            Vector3 dir = inHand.hoverSphereTransform.position - m_StartPos;
            dir = Quaternion.Inverse(m_StartRot) * dir;

            float target = dir[m_HandleAxis] + m_Offset;
            // Without Shift the value rounds to a multiple of the robot's scale, so 0.7 becomes
            // 0.5 at scale 0.5.
            if (!shift)
                target = MathUtil.RoundToNearest(target, targetRobot.scale);
            
            // Writes only when the value changes, so snapped drags move in whole steps.
            if (target != m_lastValue)
            {
                Vector3 targetDir = Vector3.zero;
                targetDir[m_HandleAxis] = target;

                Vector3 targetPos = m_StartRot * targetDir + m_StartPos;
                m_Gizmo.transform.position = targetPos;

                targetRobot.cachedTransform.position = targetPos + m_SelectionOffset;
                m_lastValue = target;
            }
        }

        override protected void OnDragEnd()
        {
            // commit manual build edit
            Singleton<RobotManager>.I.TryCommitBuildEdit();
        }

        override protected void UpdateActiveHandles()
        {
            m_XHandle.SetActive((axisMask & AxisMask.X) == AxisMask.X);
            m_YHandle.SetActive((axisMask & AxisMask.Y) == AxisMask.Y);
            m_ZHandle.SetActive((axisMask & AxisMask.Z) == AxisMask.Z);
        }

        public override bool IsHandle(GameObject inObject)
        {
            return inObject == m_XHandle || inObject == m_YHandle || inObject == m_ZHandle || inObject == m_PivotHandle;
        }

        /// <summary>
        /// 0, 1 and 2 index the x, y and z of a Vector3; -1 means the object is not an axis handle.
        /// </summary>
        private int GetHandleAxis(GameObject inObject)
        {
            if (inObject == m_XHandle) return 0;
            else if (inObject == m_YHandle) return 1;
            else if (inObject == m_ZHandle) return 2;
            else return -1;
        }
    }
}
