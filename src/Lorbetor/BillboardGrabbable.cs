/*
 * Places and orients a held object each frame so that its grab point stays on the hand's target
 * anchor and its forward axis points away from the player's camera. HandAttachedUpdate detaches
 * the object once the interaction button is released. While the object is attached, it solves for
 * a horizontal rotation axis and a reach length from the head-to-target vector and the scaled grab
 * offset. When the geometry has no answer, it keeps the current rotation. The results are kept in
 * fields so that OnDrawGizmos can draw the solution in the editor.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor
{
    /// <summary>Experimentally makes the grabbable always face the player.</summary>
    public class BillboardGrabbable : Grabbable
    {
        private Vector3 m_Head;
        private Vector3 m_Target;
        private Vector3 m_Pos;
        private Vector3 m_Up;
        private Vector3 m_RotAxis;
        private float m_MagOffset;
        private bool m_Solvable;
        public override void HandAttachedUpdate(Hand hand)
        {
            if (!hand.GetStandardInteractionButton())
            {
                hand.DetachObject(gameObject, false);
            }

            if (m_IsAttached)
            {
                // Get the default rotation back if we can
                Quaternion rot = m_Transform.rotation;

                // Get y-vertical values in world space
                m_Target = GetTargetAnchorPosition();
                m_Head = PlayerManager.activePlayer.cameraTransform.position;

                // Should be grabbed in our local space
                Vector3 anchor = GetHeldAnchor();
                // The local anchor is scaled by lossyScale so its offsets are in world units;
                // rotation is not applied here.
                anchor.Scale(m_Transform.lossyScale);

                // Transform from world space -> point of grab space
                Vector3 headToTargetDelta = m_Target - m_Head;
                // If either horizontal component is exactly zero, the solve is skipped and the
                // rotation-preserving fallback below is used.
                if (headToTargetDelta.x != 0 && headToTargetDelta.z != 0)
                {
                    Vector3 newDir, rotAxis;
                    // The tangent is the grab offset across the object's local forward axis, while
                    // its z part (the distance along forward) is later subtracted from the reach
                    // length.
                    Vector3 tangent = anchor;
                    tangent.z = 0.0f;
                    m_MagOffset = anchor.z;

                    // True target mag
                    float mag = headToTargetDelta.magnitude;

                    // Get shift around the axis before shifting by horizontal
                    float top_angle_base = Mathf.Abs(Mathf.Asin(tangent.x / mag));
                    float top_angle = Vector3.Angle(headToTargetDelta, Vector3.up) * Mathf.Deg2Rad;

                    Vector3 flatCompressed = headToTargetDelta;
                    flatCompressed.y = 0;
                    // When the delta is within top_angle_base of straight up or down, the
                    // horizontal length is at most |tangent.x|, so the Asin below would get an
                    // argument of one or more.
                    if (top_angle <= top_angle_base || Mathf.PI - top_angle <= top_angle_base)
                    {
                        m_Solvable = false;

                        // In the singularity we can't resolve an axis of rotation
                        // Fall back to 2 dims
                        rotAxis = -flatCompressed;
                    }
                    else
                    {
                        m_Solvable = true;
                        // Turns the horizontal direction about world up so that the line from the
                        // head passes tangent.x to the side of the target; rotAxis is then that
                        // direction turned 90 degrees in the horizontal plane.
                        flatCompressed = Quaternion.AngleAxis(
                                -Mathf.Asin(tangent.x / flatCompressed.magnitude) * Mathf.Rad2Deg
                            , Vector3.up) * flatCompressed;
                        rotAxis = new Vector3(-flatCompressed.z, 0, flatCompressed.x);
                    }

                    rotAxis.Normalize();

                    // Default to doing rotation at grab point (straight lines/no twisting)

                    // Figure out how much to slide down it
                    float offsetMag = tangent.magnitude;
                    // Pythagoras removes the sideways offset: mag 5 with offset 3 gives 4. This
                    // needs offsetMag no greater than mag, or Sqrt returns NaN.
                    float sin_base = Mathf.Sqrt(mag * mag - offsetMag * offsetMag);

                    // The tilt angle accounts for the vertical offset tangent.y across the
                    // distance sin_base.
                    float sin = -Mathf.Atan(tangent.y / sin_base);

                    Vector3 proj = Vector3.ProjectOnPlane(headToTargetDelta, rotAxis);
                    newDir = Quaternion.AngleAxis(sin * Mathf.Rad2Deg, rotAxis) * proj;

                    // The direction is rescaled to sin_base minus the forward offset, so sin_base
                    // 4 and m_MagOffset 0.5 put the origin 3.5 from the head.
                    newDir *= (sin_base - m_MagOffset) / proj.magnitude;

                    // The length is zero when sin_base equals m_MagOffset, and LookRotation needs
                    // a non-zero forward vector.
                    if (newDir.sqrMagnitude > 0)
                    {
                        m_Up = Vector3.Cross(rotAxis, newDir.sqrMagnitude > 0 ? newDir : Vector3.up);
                        m_Pos = m_Head + newDir;
                        // Create new rotation based on the desired results
                        // Update grab position to still be at the same place
                        rot = Quaternion.LookRotation(newDir, m_Up);
                    }
                    else
                    {
                        // Keeps the current rotation and shifts the origin so that the rotated
                        // anchor lands exactly on the target.
                        m_Pos = m_Target - (rot * anchor);
                    }
                }
                else
                {
                    m_Pos = m_Target - (rot * anchor);
                    m_Solvable = false;
                }
                m_Transform.SetPositionAndRotation(m_Pos, rot);
            }
        }

        private void OnDrawGizmos()
        {
            if (Application.isPlaying && m_IsAttached)
            {
                // Extends from the head through m_Pos by m_MagOffset to rebuild the grab point.
                var pd = m_Pos - m_Head;
                var m = pd.magnitude;
                Vector3 newpos = pd * ((m + m_MagOffset) / m);
                var pos = m_Head + newpos;

                // Green means the head-to-grab direction is perpendicular to the grab-to-target
                // direction, within 0.0001 in cosine.
                if (Mathf.Abs(Vector3.Dot(newpos.normalized, (m_Target - pos).normalized)) < 0.0001f)
                {
                    Gizmos.color = Color.green;
                }
                else
                {
                    Gizmos.color = Color.red;
                }

                Gizmos.DrawLine(m_Head, pos);
                Gizmos.DrawLine(pos, m_Target);
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(m_Head, m_Target);

                Gizmos.color = Color.blue;
                Gizmos.DrawLine(pos, pos + m_Up.normalized);

                Gizmos.DrawLine(m_Head, m_Head + m_RotAxis.normalized * 2);

                // The sphere at the object's origin shows whether the off-vertical branch produced
                // the solution.
                Gizmos.color = m_Solvable ? Color.green : Color.red;
                Gizmos.DrawSphere(m_Pos, .25f);
            }
        }
    }
}
