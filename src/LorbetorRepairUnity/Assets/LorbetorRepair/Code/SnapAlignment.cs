/*
 * Decides when two snap zones line up and poses a copy of a robot so that they meet. GetDelegates
 * chooses volume rules when either zone is a SnapVolume and face rules otherwise; a caller tests
 * the IsAligned rule, then calls the Align rule. Each Align rule works out the world rotation the
 * moving zone should have, then Place poses the snap transform so that the zone gets that rotation
 * and its pivot lands on the anchor's pivot. Face rules turn the zone face to face with the
 * anchor. Volume rules snap the zone to the nearest quarter turns of the anchor's frame. Grid
 * checks accept a point when each local coordinate is within GridTolerance of a whole number.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Rules for lining up two snap zones: when two zones count as aligned, and how a robot is moved so that they meet.
    /// Face zones (SnapZone) meet face to face; volumes (SnapVolume, rods and their holes) meet along their axes.
    /// All pivots lie on a grid of unit spacing in their zone's space.
    /// </summary>
    static public class SnapAlignment
    {
        /// <summary>
        /// How a zone may turn to line up with another.
        /// </summary>
        public enum Alignment
        {
            /// <summary>
            /// Every axis lines up, in quarter turns.
            /// </summary>
            Normal,

            /// <summary>
            /// Only the forward axis lines up (either way); the roll snaps to quarter turns.
            /// </summary>
            OneAxis,
        }

        /// <summary>
        /// Moves snapTransform (a copy of originalTransform) so that its zone's pivot meets the anchor zone's pivot.
        /// </summary>
        public delegate void AlignDelegate(Transform originalTransform, Transform snapTransform, AlignmentData snapData, Vector3 snapPivot, Transform anchorTransform, Transform anchor, Vector3 anchorPivot, bool parent);

        /// <summary>
        /// If two zones face each other closely enough to snap.
        /// </summary>
        public delegate bool IsAlignedDelegate(SnapZoneBase zoneA, SnapZoneBase zoneB);

        /// <summary>
        /// If a zone, placed at the preview transform, lines up with a volume.
        /// </summary>
        public delegate bool IsPreviewAlignedDelegate(SnapZoneBase zone, SnapVolume volume, Transform previewTransform);

        /// <summary>
        /// Smallest dot product of two directions that count as lined up in a preview (already snapped).
        /// </summary>
        public const float PreviewDotThres = 0.95f;

        /// <summary>
        /// Smallest dot product of two directions that count as lined up while the player moves a robot.
        /// </summary>
        public const float AlignDotThres = 0.7f;

        /// <summary>
        /// Largest distance from the grid that counts as on the grid.
        /// </summary>
        public const float GridTolerance = 0.05f;

        /// <summary>
        /// The delegates are made once, so GetDelegates hands back the same instances and builds no
        /// new delegate per call.
        /// </summary>
        static private readonly IsAlignedDelegate s_IsFaceAligned = IsFaceAligned;
        static private readonly AlignDelegate s_AlignFace = AlignFace;
        static private readonly IsAlignedDelegate s_IsVolumeAligned = IsVolumeAligned;
        static private readonly AlignDelegate s_AlignVolume = AlignVolume;
        static private readonly IsPreviewAlignedDelegate s_IsRodPreviewAligned = IsRodPreviewAligned;

        /// <summary>
        /// Picks the rules for two zones.
        /// </summary>
        static public void GetDelegates(SnapZoneBase a, SnapZoneBase b, out IsAlignedDelegate outIsAligned, out AlignDelegate outAlign)
        {
            // If either zone is null, both outputs are null, so callers must check before
            // invoking.
            if (a == null || b == null)
            {
                outIsAligned = null;
                outAlign = null;
                return;
            }

            // Volume rules win as soon as one side is a volume, even when the other is a face
            // zone.
            if (a is SnapVolume || b is SnapVolume)
            {
                outIsAligned = s_IsVolumeAligned;
                outAlign = s_AlignVolume;
            }
            else
            {
                outIsAligned = s_IsFaceAligned;
                outAlign = s_AlignFace;
            }
        }

        /// <summary>
        /// Picks the rule telling if a zone's preview lines up with a volume.
        /// </summary>
        static public IsPreviewAlignedDelegate GetRodPreviewDelegate(SnapZoneBase inZone, SnapVolume inVolume)
        {
            // Neither argument is read; the same delegate is always returned.
            return s_IsRodPreviewAligned;
        }

        #region Grid

        /// <summary>
        /// If the world point lies on b's grid, offset by offsetB.
        /// </summary>
        static public bool IsAlignedToGrid(Vector3 inWorldPoint, Transform b, Vector3 offsetB)
        {
            // Example: offsetB (0.5, 0, 0) and a local point (2.52, 1, 0) give (2.02, 1, 0), which
            // is within 0.05 of whole numbers on each axis, so the result is true.
            Vector3 local = b.InverseTransformPoint(inWorldPoint) - offsetB;
            return IsNearInteger(local.x) && IsNearInteger(local.y) && IsNearInteger(local.z);
        }

        /// <summary>
        /// If a's grid (offset by offsetA) lies on b's grid (offset by offsetB).
        /// </summary>
        static public bool IsAlignedToGrid(Transform a, Vector3 offsetA, Transform b, Vector3 offsetB)
        {
            return IsAlignedToGrid(a.TransformPoint(offsetA), b, offsetB);
        }

        static private bool IsNearInteger(float inValue)
        {
            // The test is strict, so a coordinate exactly 0.05 off fails.
            return Mathf.Abs(inValue - Mathf.Round(inValue)) < GridTolerance;
        }

        /// <summary>
        /// Snaps a direction to the world axis closest to it, keeping its length.
        /// </summary>
        static public void SnapVector(ref Vector3 ioVector)
        {
            float length = ioVector.magnitude;
            // A zero vector has no closest axis and is left as it is.
            if (length <= 0)
                return;

            float ax = Mathf.Abs(ioVector.x), ay = Mathf.Abs(ioVector.y), az = Mathf.Abs(ioVector.z);
            // Ties favour x, then y. Example: (1, 1, 0) becomes (1.414, 0, 0), and (-0.2, -0.9,
            // 0.3) becomes about (0, -0.95, 0).
            if (ax >= ay && ax >= az)
                ioVector = new Vector3(Mathf.Sign(ioVector.x) * length, 0, 0);
            else if (ay >= az)
                ioVector = new Vector3(0, Mathf.Sign(ioVector.y) * length, 0);
            else
                ioVector = new Vector3(0, 0, Mathf.Sign(ioVector.z) * length);
        }

        /// <summary>
        /// Of b's four in-plane axes around its normal, the one closest to the given direction.
        /// </summary>
        static private Vector3 ClosestAxisAround(Transform b, Vector3 inDirection)
        {
            // The four candidates all lie across b's forward; on a tie the earlier one (up, right,
            // -up, -right) is kept.
            Vector3 best = b.up;
            float bestDot = Vector3.Dot(best, inDirection);
            Vector3 candidate = b.right;
            float dot = Vector3.Dot(candidate, inDirection);
            if (dot > bestDot) { best = candidate; bestDot = dot; }
            candidate = -b.up;
            dot = Vector3.Dot(candidate, inDirection);
            if (dot > bestDot) { best = candidate; bestDot = dot; }
            candidate = -b.right;
            dot = Vector3.Dot(candidate, inDirection);
            if (dot > bestDot) { best = candidate; }
            return best;
        }

        /// <summary>
        /// Snaps a rotation, given relative to a reference frame, to the closest quarter turns of that frame.
        /// </summary>
        static private Quaternion SnapRotationTo(Quaternion inRotation, Quaternion inFrame)
        {
            // Working relative to the frame makes SnapVector's world axes stand for the frame's
            // own axes.
            Quaternion relative = Quaternion.Inverse(inFrame) * inRotation;
            Vector3 forward = relative * Vector3.forward;
            Vector3 up = relative * Vector3.up;
            SnapVector(ref forward);
            // Once forward lies on one axis, taking out up's part along it leaves up with no part
            // on that axis. Snapping it then picks one of the other axes, so LookRotation gets two
            // axes at right angles.
            Vector3 upOnPlane = up - Vector3.Dot(up, forward.normalized) * forward.normalized;
            // When up runs along the snapped forward, nothing is left after the projection, so the
            // relative right is used instead.
            if (upOnPlane.sqrMagnitude < 0.0001f)
                upOnPlane = relative * Vector3.right;
            SnapVector(ref upOnPlane);
            return inFrame * Quaternion.LookRotation(forward, upOnPlane);
        }

        #endregion // Grid

        #region Faces

        static private bool IsFaceAligned(SnapZoneBase zoneA, SnapZoneBase zoneB)
        {
            // A missing zone never counts as aligned.
            if (!zoneA || !zoneB)
                return false;
            // The faces must point at each other: a's forward against b's back with a dot above
            // 0.7, an angle under about 45.6°.
            return Vector3.Dot(zoneA.cachedTransform.forward, -zoneB.cachedTransform.forward) > AlignDotThres;
        }

        static private void AlignFace(Transform originalTransform, Transform snapTransform, AlignmentData snapData, Vector3 snapPivot, Transform anchorTransform, Transform anchor, Vector3 anchorPivot, bool parent)
        {
            // the zone as it is now on the original robot
            Quaternion currentZoneRot = originalTransform.rotation * snapData.localToPreviewRotation;
            Vector3 currentUp = currentZoneRot * Vector3.up;

            // face to face, the zone's up on one of the anchor's in-plane axes
            Quaternion targetZoneRot = Quaternion.LookRotation(-anchor.forward, ClosestAxisAround(anchor, currentUp));
            Place(originalTransform, snapTransform, snapData, snapPivot, targetZoneRot, anchorTransform, anchor.TransformPoint(anchorPivot), parent);
        }

        #endregion // Faces

        #region Volumes

        static private bool IsVolumeAligned(SnapZoneBase zoneA, SnapZoneBase zoneB)
        {
            if (!zoneA || !zoneB)
                return false;
            float dot = Vector3.Dot(zoneA.cachedTransform.forward, zoneB.cachedTransform.forward);
            // The absolute value lets a rod line up with its hole from either end.
            return Mathf.Abs(dot) > AlignDotThres;
        }

        static private void AlignVolume(Transform originalTransform, Transform snapTransform, AlignmentData snapData, Vector3 snapPivot, Transform anchorTransform, Transform anchor, Vector3 anchorPivot, bool parent)
        {
            Quaternion currentZoneRot = originalTransform.rotation * snapData.localToPreviewRotation;
            // The zone keeps whichever quarter-turn pose of the anchor's frame is closest to its
            // current rotation.
            Quaternion targetZoneRot = SnapRotationTo(currentZoneRot, anchor.rotation);
            Place(originalTransform, snapTransform, snapData, snapPivot, targetZoneRot, anchorTransform, anchor.TransformPoint(anchorPivot), parent);
        }

        static private bool IsRodPreviewAligned(SnapZoneBase zone, SnapVolume volume, Transform previewTransform)
        {
            if (!zone || !volume || !previewTransform)
                return false;

            Transform target = volume.cachedTransform;
            float forwardDot = Vector3.Dot(previewTransform.forward, target.forward);
            // One side being OneAxis is enough to use the looser rule.
            bool oneAxis = zone.alignment == SnapAlignment.Alignment.OneAxis || volume.alignment == SnapAlignment.Alignment.OneAxis;
            if (oneAxis)
            {
                // Only the forward axes are compared, either way round, within about 18.2° (dot
                // 0.95).
                if (Mathf.Abs(forwardDot) < PreviewDotThres)
                    return false;
            }
            else
            {
                // In Normal mode both forward and up must point the same way as the target's.
                if (forwardDot < PreviewDotThres || Vector3.Dot(previewTransform.up, target.up) < PreviewDotThres)
                    return false;
            }

            // The angles alone do not decide the result; the zones' offset grids must also
            // coincide.
            return IsAlignedToGrid(previewTransform, zone.gridOffset, target, volume.gridOffset);
        }

        #endregion // Volumes

        /// <summary>
        /// Poses snapTransform so that the zone (at snapData inside it) has the target rotation
        /// and its pivot lies on the anchor pivot.
        /// </summary>
        static private void Place(Transform originalTransform, Transform snapTransform, AlignmentData snapData, Vector3 snapPivot, Quaternion inTargetZoneRotation, Transform anchorTransform, Vector3 inAnchorPivotWorld, bool parent)
        {
            // The snap transform moves under the anchor keeping its world pose; when parent is
            // false, it stays under its current parent.
            if (parent && snapTransform.parent != anchorTransform)
                snapTransform.SetParent(anchorTransform, true);

            // the copy keeps the original's world scale
            Vector3 originalScale = originalTransform.lossyScale;
            Transform snapParent = snapTransform.parent;
            Vector3 parentScale = snapParent ? snapParent.lossyScale : Vector3.one;
            // Example: an original at world scale 2 under a parent of scale 0.5 gets local scale
            // 4. A zero parent axis takes the original's scale as is.
            snapTransform.localScale = new Vector3(
                parentScale.x != 0 ? originalScale.x / parentScale.x : originalScale.x,
                parentScale.y != 0 ? originalScale.y / parentScale.y : originalScale.y,
                parentScale.z != 0 ? originalScale.z / parentScale.z : originalScale.z);

            // Multiplying by the zone's inverse local rotation makes previewRotation *
            // localToPreviewRotation equal the target zone rotation.
            Quaternion previewRotation = inTargetZoneRotation * Quaternion.Inverse(snapData.localToPreviewRotation);
            Vector3 pivotInPreview = snapData.localToPreview.MultiplyPoint3x4(snapPivot);
            // The pivot is scaled by the original's world scale and rotated into world space.
            // Example: pivot (0, 0, 1), scale 2 and no rotation give (0, 0, 2), so an anchor pivot
            // at (5, 0, 0) puts the preview at (5, 0, -2).
            Vector3 pivotOffset = previewRotation * Vector3.Scale(originalScale, pivotInPreview);

            snapTransform.SetPositionAndRotation(inAnchorPivotWorld - pivotOffset, previewRotation);
        }
    }
}
