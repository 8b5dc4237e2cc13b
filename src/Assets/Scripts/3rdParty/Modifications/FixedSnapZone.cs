/*
 * Snap zone whose pivots are a fixed list of serialized points in the zone's local space, rather
 * than computed ones. ResizePivots loads those points into the shared pivot list.
 * FindClosestLocalPivot then searches that list. The editor gizmo draws the points in local space
 * through the transform's matrix.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Lorbetor {
    public class FixedSnapZone : SnapZone {
        [SerializeField] Vector3[] m_SnapPoints;

        /// <summary>
        /// Replaces all current pivots with the serialized points, so repeated calls never
        /// duplicate entries.
        /// </summary>
        public override void ResizePivots() {
            m_Pivots.Clear();
            m_Pivots.AddRange(m_SnapPoints);
        }

        /// <summary>
        /// Linear scan by squared distance, which avoids a square root and still ranks points the
        /// same way. On a tie the earlier point wins. With no pivots it returns false and a zero
        /// pivot.
        /// </summary>
        public override bool FindClosestLocalPivot(Vector3 pos, out Vector3 pivot) {
            pivot = Vector3.zero;
            if (m_Pivots.Count == 0) {
                return false;
            }

            float closest = float.MaxValue;
            for (int i = 0, c = m_Pivots.Count; i < c; i++) {
                float mag = (m_Pivots[i] - pos).sqrMagnitude;
                if (mag < closest) {
                    closest = mag;
                    pivot = m_Pivots[i];
                }
            }
            return true;
        }

        private void OnDrawGizmosSelected() {
            // A short line along the zone's local forward axis, 0.2 units long, shows which way it
            // faces.
            var dir = m_Transform.TransformPoint(Vector3.forward * 0.2f);
            Gizmos.color = new Color(0.6f, 0.6f, 1f);
            Gizmos.DrawLine(m_Transform.position, dir);
            Gizmos.matrix = m_Transform.localToWorldMatrix;
            // Outside play mode the pivot list may not be filled yet, so the serialized points are
            // drawn directly.
            if (Application.isPlaying) {
                for (int i = 0; i < m_Pivots.Count; i++) {
                    Gizmos.DrawSphere(m_Pivots[i], 0.05f);
                }
            } else {
                for (int i = 0; i < m_SnapPoints.Length; i++) {
                    Gizmos.DrawSphere(m_SnapPoints[i], 0.05f);
                }
            }
        }
    }
}
