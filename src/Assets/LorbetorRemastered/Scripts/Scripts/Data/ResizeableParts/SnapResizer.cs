/*
 * Keeps a part's six face snap zones matching the size of the parent's resizer. OnValidate sorts
 * the SnapZone children into six slots by which side of centre they sit on. Awake shrinks each
 * zone's collider by m_Inset and subscribes to onResize. Each resize then slides every zone along
 * its axis by half the size change and grows its collider by the change on the other two axes.
 */
using System;
using Filament.Utils;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    /**********************************************************************/
    public class SnapResizer : MonoBehaviour
    {
        /// <summary>
        /// Pairs a zone with its local position at validation time; a null zone records zero.
        /// </summary>
        [Serializable]
        public struct SnapPos : IEquatable<SnapPos>
        {
            public SnapZone zone;
            public Vector3 pos;

            public SnapPos(SnapZone inZone)
            {
                zone = inZone;
                pos = (inZone) ? inZone.transform.localPosition : Vector3.zero;
            }

            public bool Equals(SnapPos other)
            {
                return zone == other.zone && pos == other.pos;
            }
        }

        [SerializeField]
        private float m_Inset = 0.01f;

        /// <summary>
        /// Indexed by GetIndex in the order X negative, X positive, Y negative and so on; empty
        /// slots hold a null zone and are skipped.
        /// </summary>
        [SerializeField]
        private SnapPos[] m_Snaps = new SnapPos[6];

        [SerializeField]
        private ResizerBase m_ResizerComp;

        private static int GetIndex(int axis, int side)
        {
            // Example: axis 1 (Y) on side 1 (positive) gives slot 3.
            return axis * 2 + side;
        }

        private void OnValidate()
        {
            // Reads the resizer from the direct parent, so transform.parent must exist when
            // validating.
            var resizerComp = transform.parent.GetComponent<ResizerBase>();
            if (resizerComp != m_ResizerComp)
            {
                m_ResizerComp = resizerComp;
            }
            
            foreach (Transform child in transform)
            {
                var zone = child.GetComponent<SnapZone>();
                
                if (zone == null)
                {
                    continue;
                }

                Vector3 lp = child.localPosition;

                // A child within 0.1 of centre on an axis claims no slot for that axis. A child
                // off centre on two or three axes fills a slot for each, and a later child on the
                // same side replaces an earlier one.
                if (lp.x < -0.1f)
                {
                    int index = GetIndex(0, 0);
                    var snap = new SnapPos(zone);
                    if (!snap.Equals(m_Snaps[index]))
                        m_Snaps[index] = snap;
                }
                else if (lp.x > 0.1f)
                {
                    int index = GetIndex(0, 1);
                    var snap = new SnapPos(zone);
                    if (!snap.Equals(m_Snaps[index]))
                        m_Snaps[index] = snap;
                }

                if (lp.y < -0.1f)
                {
                    int index = GetIndex(1, 0);
                    var snap = new SnapPos(zone);
                    if (!snap.Equals(m_Snaps[index]))
                        m_Snaps[index] = snap;
                }
                else if (lp.y > 0.1f)
                {
                    int index = GetIndex(1, 1);
                    var snap = new SnapPos(zone);
                    if (!snap.Equals(m_Snaps[index]))
                        m_Snaps[index] = snap;
                }

                if (lp.z < -0.1f)
                {
                    int index = GetIndex(2, 0);
                    var snap = new SnapPos(zone);
                    if (!snap.Equals(m_Snaps[index]))
                        m_Snaps[index] = snap;
                }
                else if (lp.z > 0.1f)
                {
                    int index = GetIndex(2, 1);
                    var snap = new SnapPos(zone);
                    if (!snap.Equals(m_Snaps[index]))
                        m_Snaps[index] = snap;
                }
            }
        }

        private void Awake()
        {
            if (m_ResizerComp != null)
            {
                m_ResizerComp.onResize += OnResize;
            }

            for (int i = 0; i < 6; ++i)
            {
                if (m_Snaps[i].zone == null) continue;
                
                var col = m_Snaps[i].zone.boxCollider;
                Vector3 size = col.size;
                // Only the collider's local x and y shrink, once per Awake.
                size.x -= m_Inset;
                size.y -= m_Inset;
                col.size = size;
            }
        }

        private void OnResize(Vector3Int inOldSize, Vector3Int inNewSize)
        {
            var delta = inNewSize - inOldSize;
            // Each face moves by half the change, so opposite faces together separate by the full
            // delta.
            var deltaAlt = (Vector3)delta * 0.5f;

            for (int i = 0; i < 3; ++i)
            {
                int u = ((i + 1) % 3);
                // u and v are the other two axes in cyclic order: Y and Z for i = 0, Z and X for i
                // = 1, X and Y for i = 2.
                int v = ((i + 2) % 3);

                float du = delta[u];
                float dv = delta[v];
                
                // negative axis

                ref var negSnap = ref m_Snaps[GetIndex(i, 0)];

                if (negSnap.zone != null)
                {
                    var pos = negSnap.zone.cachedTransform.localPosition;
                    pos[i] -= deltaAlt[i];
                    negSnap.zone.cachedTransform.localPosition = pos;

                    var col = negSnap.zone.boxCollider;
                    Vector3 size = col.size;
                    // Collider x and y grow by the change on u and v, so each zone's local x and y
                    // must line up with those axes. Example: delta (2, 0, 4) moves the X faces 1
                    // unit outward each, adds 0 to size.x and adds 4 to size.y.
                    size.x += du;
                    size.y += dv;
                    col.size = size;

                    negSnap.zone.ResizePivots();
                }

                // positive axis

                ref var posSnap = ref m_Snaps[GetIndex(i, 1)];

                if (posSnap.zone != null)
                {
                    var pos = posSnap.zone.cachedTransform.localPosition;
                    pos[i] += deltaAlt[i];
                    posSnap.zone.cachedTransform.localPosition = pos;

                    var col = posSnap.zone.boxCollider;
                    Vector3 size = col.size;
                    size.x += du;
                    size.y += dv;
                    col.size = size;

                    posSnap.zone.ResizePivots();
                }
            }
        }
    }
}
