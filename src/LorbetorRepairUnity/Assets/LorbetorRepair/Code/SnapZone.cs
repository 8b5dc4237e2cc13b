/*
 * Implements a flat snap zone whose pivots lie on a unit grid across the x–y face of its box
 * collider. Trigger enter and exit with colliders on the face-snap layer go to the SnapArbiter
 * singleton. ResizePivots, which SnapZoneBase runs on Awake and ResetPivots, fills the pivot list
 * and sets bounds and gridOffset. FindClosestLocalPivot then uses those to snap any local point
 * onto the grid. FindClosestPivots pairs this zone with another by the nearest pivots.
 */
using Filament.Debugging;
using UnityEngine;
using BeauUtil;
using Filament.Utils;
using Filament.Math;

namespace Lorbetor
{
    [RequireComponent(typeof(BoxCollider))]
    public class SnapZone : SnapZoneBase
    {
        public override SnapAlignment.Alignment alignment { get { return SnapAlignment.Alignment.Normal; } }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == Layers.faceSnap)
            {
                Singleton<SnapArbiter>.I.SnapEnter(this, other);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == Layers.faceSnap)
            {
                Singleton<SnapArbiter>.I.SnapExit(this, other);
            }
        }

        /// <summary>
        /// Lays out one pivot per rounded unit of collider width and height, with z always 0. For
        /// example, a 3×2 box centered at the origin gives size (2,1), min (-1,-0.5), gridOffset
        /// (0,0.5) and six pivots at x -1, 0, 1 and y ±0.5. Existing entries are overwritten in
        /// place, extra ones are appended, trailing leftovers are removed, and placeIndex is reset
        /// to 0, or -1 when there are no pivots.
        /// </summary>
        public override void ResizePivots()
        {
            int count = 0;

            Vector2 size = new Vector2(Mathf.Round(boxCollider.size.x) - 1, Mathf.Round(boxCollider.size.y) - 1);
            Vector2 min = new Vector2(m_Collider.center.x - (size.x * 0.5f), m_Collider.center.y - (size.y * 0.5f));
            bounds = new GridBounds(min, min + size);

            Vector2 halfSize = size * 0.5f;
            // gridOffset is the fractional part of half the span: an odd width gives 0 and an even
            // width gives 0.5, so pivots sit on integer or half-integer coordinates.
            gridOffset = halfSize - new Vector2(Mathf.Floor(halfSize.x), Mathf.Floor(halfSize.y));

            int xSize = Mathf.RoundToInt(m_Collider.size.x);
            int ySize = Mathf.RoundToInt(m_Collider.size.y);
            for (int x = 0; x < xSize; ++x)
            {
                for (int y = 0; y < ySize; ++y)
                {
                    count = (x * ySize) + y;
                    Vector3 pos = new Vector3(min.x + x, min.y + y, 0);
                    if (count >= pivots.Count)
                    {
                        m_Pivots.Add(pos);
                    }
                    else
                    {
                        m_Pivots[count] = pos;
                    }
                }
            }
            if (m_Pivots.Count > 0)
                m_Pivots.RemoveRange(count + 1, m_Pivots.Count - (count + 1));
            placeIndex = pivots.Count == 0 ? -1 : 0;
        }

        public override void SetShallow(bool inShallow)
        {
            // Only the depth changes: 0.25 when shallow and 0.8 otherwise.
            Vector3 size = m_Collider.size;
            size.z = inShallow ? 0.25f : 0.8f;
            m_Collider.size = size;
        }

        /// <summary>
        /// Never fails: it rounds relative to gridOffset, then clamps into bounds, and the pivot's
        /// z is always 0. With gridOffset.y 0.5 and y range [-0.5,0.5], y 0.2 gives round(-0.3) +
        /// 0.5 = 0.5.
        /// </summary>
        public override bool FindClosestLocalPivot(Vector3 pos, out Vector3 pivot)
        {
            pivot = new Vector3(Mathf.Clamp(Mathf.Round(pos.x - gridOffset.x) + gridOffset.x, bounds.min.x, bounds.max.x), Mathf.Clamp(Mathf.Round(pos.y - gridOffset.y) + gridOffset.y, bounds.min.y, bounds.max.y));

            return true;
        }

        /// <summary>
        /// Returns a squared distance, with pA always this zone's pivot and pB the other zone's.
        /// When each zone has one pivot, the distance is measured in world space. Otherwise each
        /// pivot of the zone with fewer pivots is taken into the other zone's space and matched
        /// there, with the distance in that local space. The result is float.MaxValue if no match
        /// is found.
        /// </summary>
        public override float FindClosestPivots(out Vector3 pA, SnapZoneBase b, out Vector3 pB)
        {
            SnapZoneBase a = this;
            float shortestDist = float.MaxValue;

            pA = Vector3.zero;
            pB = Vector3.zero;
            if (a.pivots.Count == 1 && b.pivots.Count == 1)
            {
                pA = a.pivots[0];
                pB = b.pivots[0];
                return Vector3.SqrMagnitude(b.cachedTransform.TransformPoint(pB) - a.cachedTransform.TransformPoint(pA));
            }

            bool flipped = a.pivots.Count > b.pivots.Count;
            if (flipped)
            {
                Ref.Swap(ref a, ref b);
            }

            for (int i = 0; i < a.pivots.Count; ++i)
            {
                Vector3 p;
                Vector3 aInBSpace = b.cachedTransform.InverseTransformPoint(a.cachedTransform.TransformPoint(a.pivots[i]));

                if (b.FindClosestLocalPivot(aInBSpace, out p))
                {
                    float dist = (aInBSpace - p).sqrMagnitude;
                    if (dist < shortestDist)
                    {
                        shortestDist = dist;
                        pA = a.pivots[i];
                        pB = p;
                    }
                }
            }

            if (flipped)
            {
                Ref.Swap(ref pA, ref pB);
            }

            return shortestDist;
        }

        /// <summary>
        /// Draws a short line along local forward and, in play mode, every pivot, with the one set
        /// by FindClosestPivotWithHighlight in red.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            var l = m_Transform.TransformPoint(Vector3.forward * 0.2f);
            Gizmos.DrawLine(m_Transform.position, l);

            if (Application.isPlaying)
            {
                for (int i = 0; i < m_Pivots.Count; ++i)
                {
                    if (zoneToHighlight != i)
                        Gizmos.color = new UnityEngine.Color(0.6f, 0.6f, 1);
                    else
                        Gizmos.color = Color.red;
                    Gizmos.DrawSphere(m_Transform.TransformPoint(m_Pivots[i]), 0.05f);
                }
            }
        }
    }
}
