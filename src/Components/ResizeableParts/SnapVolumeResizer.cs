/*
 * Grows a snap volume's collider with the size changes of the nearest resizer on this object or
 * its parents. The links are made in OnValidate and Awake subscribes. Every resize adds the whole
 * size delta to the collider and rebuilds the volume's pivots.
 */
using Filament.Extensions;
using Filament.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    /**********************************************************************/
    [RequireComponent(typeof(SnapVolume))]
    public class SnapVolumeResizer : MonoBehaviour
    {
        [SerializeField]
        private SnapVolume m_Snap;

        [SerializeField, HideInInspector]
        private ResizerBase m_ResizerComp;

        private void OnValidate()
        {
            m_Snap = GetComponent<SnapVolume>();
            
            var comp = this.GetComponentInParent<ResizerBase>(true);
            // When no resizer is found, the previously stored one is kept.
            if (comp != null)
            {
                m_ResizerComp = comp;
            }
        }

        private void Awake()
        {
            if (m_ResizerComp != null)
            {
                m_ResizerComp.onResize += OnResize;
            }
        }

        private void OnResizeAxis(GridBounds inBounds, int inAxis)
        {
            var tr = m_Snap.transform;
            var newPos = tr.localPosition;
            newPos[inAxis] = Mathf.Lerp(inBounds.min[inAxis], inBounds.max[inAxis], 0.5f);

            var boxCollider = m_Snap.boxCollider;

            tr.localPosition = newPos;

            GridBounds rotatedBounds = tr.localRotation * inBounds;

            Vector3 size = boxCollider.size;
            size[inAxis] = rotatedBounds.max[inAxis] - rotatedBounds.min[inAxis] + 1;
            boxCollider.size = size;

            m_Snap.ResizePivots();
        }

        private void OnResize(Vector3Int inOldSize, Vector3Int inNewSize)
        {
            var delta = inNewSize - inOldSize;
            // The full delta is added on each axis, so a collider of (1, 1, 2) with delta (1, 0,
            // -1) becomes (2, 1, 1); the collider's rotation is not taken into account.
            m_Snap.boxCollider.size = m_Snap.boxCollider.size + delta;
            m_Snap.ResizePivots();
        }
    }
}
