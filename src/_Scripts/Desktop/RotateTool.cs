/*
 * A gizmo tool in rotate mode that finds a dragged ring's point by intersecting the mouse ray with
 * the ring's plane.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Rotates the selection with the rotation gizmo.
    /// </summary>
    public class RotateTool : DesktopGizmoTool
    {
        public RotateTool() : base(TransformGizmo.Mode.Rotate)
        {
        }

        /// <summary>
        /// A ring is dragged round in its own plane, across the axis that it turns about (the handle's forward);
        /// the pivot handle drags as the other gizmos' handles do.
        /// </summary>
        protected override bool GetHandlePlanePosition(DesktopViewport inViewport, Camera inCamera, Transform inHandle, Vector3 inGizmoStart, out Vector3 outPos)
        {
            if (m_Gizmo.activeControl.IsPivotHandle(inHandle.gameObject))
            {
                return base.GetHandlePlanePosition(inViewport, inCamera, inHandle, inGizmoStart, out outPos);
            }

            Ray mouseRay = inCamera.ScreenPointToRay(Input.mousePosition);
            Plane ringPlane = new Plane(inHandle.forward, inGizmoStart);
            float enter;
            // The ray must not be nearly parallel to the ring's plane (its absolute dot with the
            // axis must exceed 0.13) and must hit the plane in front of the camera. Otherwise the
            // method returns false with a zero position.
            if (Mathf.Abs(Vector3.Dot(mouseRay.direction, inHandle.forward)) > 0.13f && ringPlane.Raycast(mouseRay, out enter) && enter > 0)
            {
                outPos = mouseRay.GetPoint(enter);
                return true;
            }

            outPos = Vector3.zero;
            return false;
        }
    }
}
