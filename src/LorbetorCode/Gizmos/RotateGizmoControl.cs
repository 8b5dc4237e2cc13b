/*
 * Rotates the selected robot around one handle's axis while the hand drags. The gizmo follows the
 * raw angle, and the robot follows the same angle snapped to 90 degrees unless Shift is held.
 * OnDragStart records the starting rotations, the robot's offset from the gizmo centre and the
 * hand direction. OnDrag accumulates the angle frame by frame, and OnDragEnd commits the build
 * edit opened at the start.
 */
using Cinemachine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    public class RotateGizmoControl : GizmoControl
    {
        [SerializeField] private GameObject m_XHandle = null, m_YHandle = null, m_ZHandle = null;

        private Vector3 m_LastVector;
        
        private Quaternion m_StartGizmoRot;
        private Quaternion m_StartSelectionRot;
        private Vector3 m_SelectionOffset;

        private Vector3 m_Axis;
        private float m_Angle;

        private const float k_SnapAngle = 90.0f;

        override protected TransformGizmo.Mode gizmoMode
        {
            get { return TransformGizmo.Mode.Rotate; }
        }

        override protected Robot OnDragStart(Hand inHand, Interactable inHandle)
        {
            // prepare for manual build edit
            Singleton<RobotManager>.I.TryPrepareBuildEdit();

            Vector3 gizmoPos = m_Gizmo.transform.position;

            m_LastVector = inHand.hoverSphereTransform.position - gizmoPos;
            
            // The handle's forward vector stays the rotation axis for the whole drag.
            m_Axis = inHandle.transform.forward;

            m_StartGizmoRot = m_Gizmo.transform.rotation;

            bool force = true;
            Robot target = m_Selection.BuildSelectionRobot(ref force);
            m_StartSelectionRot = target.cachedTransform.rotation;
            m_SelectionOffset = target.cachedTransform.position - gizmoPos;

            m_Angle = 0;
            return target;
        }

        override protected void OnDrag(Hand inHand, Interactable inHandle)
        {
            bool shift = HotKey.GetShift();

            Vector3 gizmoPos = m_Gizmo.transform.position;

            Vector3 dir = inHand.hoverSphereTransform.position - gizmoPos;

            // Summing small signed steps lets the total pass 180 degrees; a full circle around the
            // axis gives 360, which a single angle between the start and current vectors could
            // not.
            m_Angle += Vector3.SignedAngle(m_LastVector, dir, m_Axis);

            float target = m_Angle;

            if (!shift)
            {
                // Snaps to the nearest multiple of 90, so an angle of 40 gives 0 and 50 gives 90.
                target = MathUtil.RoundToNearest(m_Angle, k_SnapAngle);
            }

            m_Gizmo.transform.rotation = Quaternion.AngleAxis(m_Angle, m_Axis) * m_StartGizmoRot;

            Quaternion targetRot = Quaternion.AngleAxis(target, m_Axis);
            // The offset is rotated about the gizmo centre so the robot orbits the pivot instead
            // of turning in place.
            Vector3 targetPos = targetRot * m_SelectionOffset + gizmoPos;
            targetRobot.cachedTransform.SetPositionAndRotation(targetPos, targetRot * m_StartSelectionRot);
            m_LastVector = dir;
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
    }
}
