/*
 * Describes a box-shaped snap zone that places its snap pivots on a unit grid filling the box
 * collider. It forwards trigger enter and exit events from colliders on the rod-snap layers to the
 * shared snap arbiter. It also finds the closest pivot pair between itself and another zone by
 * snapping positions onto the grid. Its overrides supply the joint relationship, joint type and
 * alignment used for snaps into it.
 */
using System;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor {
    [RequireComponent(typeof(Collider))]
    public class SnapVolume : SnapZoneBase {
        [SerializeField, Color(ColorPalette.Amber)]
        private JointRelationship m_OverrideJointRelationship = JointRelationship.Parent;
        [SerializeField, Color(ColorPalette.Amber)]
        [FormerlySerializedAs("m_DefaultJointType")]
        private JointType m_OverrideJointType = JointType.Fixed;
        [SerializeField, Color(ColorPalette.Orange)]
        private SnapAlignment.Alignment m_Alignment;

        #region SnapZone

        public JointRelationship overrideJointRelationship {
            get { return m_OverrideJointRelationship; }
        }

        public JointType overrideJointType {
            get { return m_OverrideJointType; }
        }

        public override SnapAlignment.Alignment alignment {
            get { return m_Alignment; }
        }

        #endregion // SnapZone

        #region Messages

        private void OnTriggerEnter(Collider other) {
            // Shifts 1 by the other object's layer index and tests that bit against the mask, so
            // only colliders on rod-snap layers reach the arbiter.
            if ((Layers.rodSnapLayerMask & (1 << other.gameObject.layer)) != 0) {
                Singleton<SnapArbiter>.I.SnapEnter(this, other);
            }
        }

        private void OnTriggerExit(Collider other) {
            // Uses the same mask as the enter handler, so every forwarded enter has a matching
            // exit.
            if ((Layers.rodSnapLayerMask & (1 << other.gameObject.layer)) != 0) {
                Singleton<SnapArbiter>.I.SnapExit(this, other);
            }
        }

        #endregion // Messages

        #region Migration

        public override void ResizePivots() {
            BoxCollider collider = m_Collider;
            int idx = 0;

            // The rounded size minus one is the span between the first and last pivot on each
            // axis. For example, a size of 3 gives 2, so pivots sit at center-1, center and
            // center+1.
            Vector3 rounded = new Vector3(Mathf.Round(collider.size.x) - 1, Mathf.Round(collider.size.y) - 1, Mathf.Round(collider.size.z) - 1);
            Vector3 halfDiff = rounded * 0.5f;
            Vector3 min = collider.center - halfDiff;
            Vector3 max = collider.center + halfDiff;

            bounds = new GridBounds(min, min + rounded);
            Vector3 halfround = rounded * 0.5f;
            // This is the fractional part of half the span. A size of 3 gives 1, so the offset is
            // 0; a size of 2 gives 0.5, so the offset is 0.5 and pivots sit on half units.
            gridOffset = halfround - new Vector3(Mathf.Floor(halfround.x), Mathf.Floor(halfround.y), Mathf.Floor(halfround.z));

            int xAxis = Mathf.RoundToInt(collider.size.x);
            int yAxis = Mathf.RoundToInt(collider.size.y);
            int zAxis = Mathf.RoundToInt(collider.size.z);

            // Head parts list pivots upward from min, and all other parts list them downward from
            // max. The order matters because placeIndex 0 selects the first pivot.
            bool headFacingPositive = part.partType == PartType.Head;
            Vector3 pivotPos;
            for(int x = 0; x < xAxis; x++) {
                for(int y = 0; y < yAxis; y++) {
                    for(int z = 0; z < zAxis; z++) {
                        // Flattened x-major index, so idx runs 0, 1, 2 and so on in loop order.
                        idx = x * (yAxis * zAxis) + y * zAxis + z;
                        if (headFacingPositive) {
                            pivotPos = new Vector3(min.x + x, min.y + y, min.z + z);
                        } else {
                            pivotPos = new Vector3(max.x - x, max.y - y, max.z - z);
                        }
                        // Overwrites existing entries in place and appends only when the list is
                        // shorter.
                        if (idx >= pivots.Count) {
                            pivots.Add(pivotPos);
                        } else {
                            pivots[idx] = pivotPos;
                        }
                    }
                }
            }
            // Drops entries left over from a larger earlier size.
            if (idx + 1 < pivots.Count) {
                pivots.RemoveRange(idx + 1, pivots.Count - (idx + 1));
            }

            placeIndex = pivots.Count == 0 ? -1 : 0;
        }

        /// <summary>
        /// Volumes have no shallow mode, so this has no effect.
        /// </summary>
        public override void SetShallow(bool inShallow) { }   // do nothing

        #endregion // Migration

        #region SnapZoneBase

        /// <summary>
        /// Returns a squared distance. pA is in this zone's local space and pB is in b's local
        /// space.
        /// </summary>
        public override float FindClosestPivots(out Vector3 pA, SnapZoneBase b, out Vector3 pB) {
            SnapZoneBase a = this;

            float best = float.MaxValue;
            pA = Vector3.zero;
            pB = Vector3.zero;
            // When each zone has a single pivot, the distance is measured between their world
            // positions.
            if (a.pivots.Count == 1 && b.pivots.Count == 1) {
                pA = a.pivots[0];
                pB = b.pivots[0];
                return (b.cachedTransform.TransformPoint(pB) - a.cachedTransform.TransformPoint(pA)).sqrMagnitude;
            }

            // Loops over the zone with fewer pivots and treats the other zone as a continuous grid
            // inside its bounds.
            bool swapped = a.pivots.Count > b.pivots.Count;
            if (swapped) {
                Ref.Swap(ref a, ref b);
            }

            Vector3 bOffset = b.gridOffset;
            GridBounds bBounds = b.bounds;
            for (int i = 0; i < a.pivots.Count; i++) {
                Vector3 pivotPosInB = b.cachedTransform.InverseTransformPoint(a.cachedTransform.TransformPoint(a.pivots[i]));
                // Removes the offset, rounds to the nearest whole unit, restores the offset, then
                // clamps into the bounds. For example, 0.7 with offset 0.5 rounds 0.2 to 0, giving
                // 0.5.
                Vector3 tryPosB = new Vector3(Mathf.Clamp(Mathf.Round(pivotPosInB.x - bOffset.x) + bOffset.x, bBounds.min.x, bBounds.max.x), Mathf.Clamp(Mathf.Round(pivotPosInB.y - bOffset.y) + bOffset.y, bBounds.min.y, bBounds.max.y), Mathf.Clamp(Mathf.Round(pivotPosInB.z - bOffset.z) + bOffset.z, bBounds.min.z, bBounds.max.z));
                // This distance is measured in b's local space, not world space.
                float dist = (pivotPosInB - tryPosB).sqrMagnitude;

                if (dist < best) {
                    best = dist;
                    pA = a.pivots[i];
                    pB = tryPosB;
                }
            }

            // Swaps the results back so pA still belongs to this zone and pB to the argument.
            if (swapped) {
                Ref.Swap(ref pA, ref pB);
            }
            return best;
        }

        public override bool FindClosestLocalPivot(Vector3 pos, out Vector3 pivot) {
            // Volumes don't support this lookup; any call throws.
            throw new NotSupportedException();
        }

        #endregion // SnapZoneBase
    }
}
