/*
 * Drives a pooled trigger volume that mirrors a snap zone while a part is being positioned, and
 * shows where that zone would meet the zones it overlaps. Init copies the zone's box and records a
 * ZoneData for this transform, its parent and the SnapPreview. Trigger callbacks on the target
 * layer record each overlapping SnapVolume, with its alignment delegate and last result, and
 * report enter and exit to the SnapPreview. UpdateHighlights then re-checks alignment and adds,
 * resizes or frees paired highlight renderers taken from the SnapPreviewPool. OnFree hands every
 * renderer back and clears both lists so the object can be allocated again.
 */
using System.Collections.Generic;
using BeauPools;
using UnityEngine;
using Filament.Debugging;
using Filament.Math;

namespace Lorbetor
{
    public class SnapVolumePreview : MonoBehaviour, ISnapZonePreview, IPooledObject<SnapVolumePreview>
    {
        [SerializeField]
        BoxCollider m_BoxCollider;

        /// <summary>
        /// Volumes overlapping this trigger on the target layer, each with the alignment result
        /// last seen; entries leave on trigger exit, when their volume is destroyed, on disable and
        /// on free.
        /// </summary>
        private List<SnapTarget> m_TargetZones = new List<SnapTarget>();

        private SnapZoneBase m_SnapZone;
        private SnapPreview m_SnapPreview;
        private int m_TargetLayer;
        private SnapPreviewPool m_Pool;
        private Part m_Part;
        /// <summary>
        /// Highlight pairs looked up by target zone; IndexOfHighlight returns the first match only,
        /// so one pair per target zone is assumed.
        /// </summary>
        private List<SnapHighlight> m_Highlights = new List<SnapHighlight>();

        /// <summary>
        /// The pose recorded at Init, handed out by GetReferenceTransform.
        /// </summary>
        private ZoneData m_ZoneData;

        public BoxCollider boxCollider { get { return m_BoxCollider; } }

        /// <summary>
        /// Must run before any trigger or highlight call, since those use m_SnapZone, m_SnapPreview
        /// and m_Pool. Copying size and center makes this trigger cover the zone's local volume,
        /// and ZoneData records the local pose as it is at this moment.
        /// </summary>
        public void Init(SnapPreviewPool inPool, SnapPreview inPreview, SnapZoneBase inZone, int inTargetLayer, Part inPart)
        {
            m_Pool = inPool;
            m_SnapPreview = inPreview;
            m_SnapZone = inZone;
            m_BoxCollider.size = inZone.boxCollider.size;
            m_BoxCollider.center = inZone.boxCollider.center;
            m_TargetLayer = inTargetLayer;
            m_ZoneData = new ZoneData(transform, transform.parent, m_SnapPreview.transform);
            m_Part = inPart;
        }

        #region ISnapZonePreview

        /// <summary>
        /// Gives the recorded pose only for the mirrored zone's own collider; any other collider
        /// yields null.
        /// </summary>
        public ZoneData? GetReferenceTransform(Collider snap)
        {
            if (m_SnapZone.boxCollider == snap)
                return m_ZoneData;
            return null;
        }

        public void FreeHighlights()
        {
            // Walks backwards so each RemoveAt leaves the indices still to be visited unchanged.
            for (int i = m_Highlights.Count - 1; i >= 0; --i)
            {
                RemoveHighlightAt(i);
            }
        }

        public void GetHighlights(List<SnapHighlight> outHighlights)
        {
            // Appends, so clearing outHighlights beforehand is the caller's job.
            outHighlights.AddRange(m_Highlights);
        }

        #endregion // ISnapZonePreview

        #region Collision

        void OnDisable()
        {
            // Drops tracked targets without sending exit notifications or freeing highlights;
            // those stay until FreeHighlights or OnFree.
            m_TargetZones.Clear();
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == m_TargetLayer)
            {
                // A collider on the target layer is expected to carry a SnapVolume.
                SnapVolume volume = other.GetComponent<SnapVolume>();
                // The delegate is chosen once here and stored, so IsAligned re-checks each target
                // with the same rule.
                SnapAlignment.IsPreviewAlignedDelegate isAlignedDel = SnapAlignment.GetRodPreviewDelegate(m_SnapZone, volume);
                bool isAligned = isAlignedDel(m_SnapZone, volume, transform);
                // Only a misaligned overlap counts as a collider contact for the SnapPreview;
                // IsAligned sends the matching enter or exit later when alignment flips, so the
                // calls stay paired.
                if (!isAligned)
                {
                    m_SnapPreview.OnColliderEnter(m_SnapZone.boxCollider, volume.boxCollider);
                }
                // The part-level enter is sent whatever the alignment.
                m_SnapPreview.OnSnapVolumeTargetPartEnter(m_Part, volume.part);

                m_TargetZones.Add(new SnapTarget(volume, isAlignedDel, isAligned));
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == m_TargetLayer)
            {
                for (int i = 0; i < m_TargetZones.Count; ++i)
                {
                    if (m_TargetZones[i].zone.boxCollider == other)
                    {
                        // Exit mirrors the stored state: it is sent only if the last recorded
                        // result was misaligned, which is exactly when an enter was sent.
                        if (!m_TargetZones[i].isAligned)
                        {
                            m_SnapPreview.OnColliderExit(m_SnapZone.boxCollider, m_TargetZones[i].zone.boxCollider);
                        }
                        int highlightIdx = IndexOfHighlight(m_TargetZones[i].zone);
                        if (highlightIdx != -1)
                        {
                            RemoveHighlightAt(highlightIdx);
                        }
                        m_SnapPreview.OnSnapVolumeTargetPartExit(m_Part, m_TargetZones[i].zone.part);
                        m_TargetZones.RemoveAt(i);
                        // Only the first matching entry is removed, and breaking stops the loop
                        // right after RemoveAt shifts the list.
                        break;
                    }
                }
            }
        }

        #endregion // Collision

        #region Highlights

        /// <summary>
        /// Runs backwards so targets can be dropped mid-loop. A target gets Valid when its
        /// rigidbody is the SnapPreview's snap target and the preview is colliding, Tracking when
        /// it is the snap target but not colliding, and None otherwise.
        /// </summary>
        public void UpdateHighlights()
        {
            for (int i = m_TargetZones.Count - 1; i >= 0; --i)
            {
                SnapVolume zone = m_TargetZones[i].zone;

                // Unity's bool check is false for destroyed objects, so destroyed volumes are
                // dropped here.
                if (!zone)
                {
                    m_SnapPreview.OnSnapVolumeTargetPartExit(m_Part, m_TargetZones[i].zone.part);
                    m_TargetZones.RemoveAt(i);
                    continue;
                }

                int highlightIdx = IndexOfHighlight(zone);
                // IsAligned also stores the new result and may notify the SnapPreview, so it is
                // called exactly once per target per pass.
                bool isAlignedNow = IsAligned(i);
                SnapPreview.HighlightStatus highlightCode = zone.boxCollider.attachedRigidbody == m_SnapPreview.snapTarget ?
                    (m_SnapPreview.isColliding ? SnapPreview.HighlightStatus.Valid : SnapPreview.HighlightStatus.Tracking) : SnapPreview.HighlightStatus.None;

                // If there is no pair yet and the target is aligned with a status other than None,
                // allocate one. An aligned target with status None and no pair is left alone.
                if (highlightIdx == -1 && isAlignedNow && highlightCode != SnapPreview.HighlightStatus.None)
                {
                    AddHighlight(zone, highlightCode);
                    continue;
                }

                if (highlightIdx != -1)
                {
                    // An existing pair is freed once the target is misaligned or no longer the
                    // snap target.
                    if (!isAlignedNow || highlightCode == SnapPreview.HighlightStatus.None)
                    {
                        RemoveHighlightAt(highlightIdx);
                        continue;
                    }
                }

                // Otherwise an existing pair is refreshed, as its status may have moved between
                // Valid and Tracking.
                if (highlightIdx != -1 && isAlignedNow)
                {
                    UpdateHighlightAt(highlightIdx, highlightCode);
                    continue;
                }
            }
        }

        /// <summary>
        /// Allocates two pooled renderers, one with the target zone's transform and one with this
        /// preview's snap zone transform, then sizes them through UpdateHighlightAt on the entry
        /// just appended.
        /// </summary>
        void AddHighlight(SnapZoneBase zone, SnapPreview.HighlightStatus uiCode)
        {
            SnapHighlight highlight = new SnapHighlight();
            highlight.targetZone = zone;
            highlight.targetHighlight = m_Pool.AllocRodHighlight(zone.cachedTransform);
            highlight.snapZone = m_SnapZone;
            highlight.snapHighlight = m_Pool.AllocRodHighlight(m_SnapZone.cachedTransform);

            m_Highlights.Add(highlight);

            UpdateHighlightAt(m_Highlights.Count - 1, uiCode);
        }

        /// <summary>
        /// Fits both renderers to the overlap of the two zone boxes. If the zones are off each
        /// other's grid, both are hidden but kept, so a later pass can show them again.
        /// </summary>
        void UpdateHighlightAt(int i, SnapPreview.HighlightStatus uiCode)
        {
            SnapHighlight highlight = m_Highlights[i];
            SnapZoneBase target = highlight.targetZone;

            if (!SnapAlignment.IsAlignedToGrid(transform, m_SnapZone.gridOffset, target.cachedTransform, target.gridOffset))
            {
                highlight.SetHighlightsActive(false);
                // SnapHighlight is a struct, so the changed copy must be written back into the
                // list.
                m_Highlights[i] = highlight;
                return;
            }
            highlight.SetHighlightsActive(true);

            BoxCollider snapCollider = m_SnapZone.boxCollider;
            // Init copied the zone's center and size onto this object, so these bounds describe
            // the preview's own volume in its local space.
            Bounds snapBounds = new Bounds(snapCollider.center, snapCollider.size);
            BoxCollider targetCollider = target.boxCollider;
            // The target box is taken from target-local space to world to preview-local space.
            // Under rotation the size can turn negative: (2,1,1) turned 90° about z becomes
            // (-1,2,1), hence the Abs to give (1,2,1).
            Vector3 tAB = transform.InverseTransformPoint(target.cachedTransform.TransformPoint(targetCollider.center));
            Vector3 tSZ = transform.InverseTransformVector(target.cachedTransform.TransformVector(targetCollider.size));
            tSZ = new Vector3(Mathf.Abs(tSZ.x), Mathf.Abs(tSZ.y), Mathf.Abs(tSZ.z));
            Bounds targetBounds = new Bounds(tAB, tSZ);

            // Larger of the minimums and smaller of the maximums on each axis give the overlap
            // box. For example, snap x [-1,1] and target x [0,3] give [0,1], so center 0.5 and
            // size 1.
            Vector3 min = new Vector3(Mathf.Max(snapBounds.min.x, targetBounds.min.x), Mathf.Max(snapBounds.min.y, targetBounds.min.y), Mathf.Max(snapBounds.min.z, targetBounds.min.z));
            Vector3 max = new Vector3(Mathf.Min(snapBounds.max.x, targetBounds.max.x), Mathf.Min(snapBounds.max.y, targetBounds.max.y), Mathf.Min(snapBounds.max.z, targetBounds.max.z));
            Bounds snapHighlightBounds = new Bounds(Vector3.Lerp(min, max, 0.5f), max - min);

            highlight.snapBounds = snapHighlightBounds;

            // Valid uses the valid block; Tracking and any other status use the invalid one.
            MaterialPropertyBlock block = uiCode == SnapPreview.HighlightStatus.Valid ? m_Pool.validRodHighlightBlock : m_Pool.invalidRodHighlightBlock;

            // The overlap center and size are carried into target-local space, again with Abs on
            // the size, to place the target renderer and fill targetBounds.
            Vector3 mySnapHighlightCenter = target.cachedTransform.InverseTransformPoint(transform.TransformPoint(snapHighlightBounds.center));
            highlight.targetHighlight.transform.localPosition = mySnapHighlightCenter;

            Vector3 tSHB = target.cachedTransform.InverseTransformVector(transform.TransformVector(snapHighlightBounds.size));
            tSHB = new Vector3(Mathf.Abs(tSHB.x), Mathf.Abs(tSHB.y), Mathf.Abs(tSHB.z));
            Bounds targetSnapHighlightBounds = new Bounds(mySnapHighlightCenter, tSHB);

            highlight.targetBounds = targetSnapHighlightBounds;

            highlight.targetHighlight.renderer.SetPropertyBlock(block);

            // For a OneAxis snap zone, the snap renderer stays unrotated and is stretched along z
            // to the longest overlap extent, and the target renderer is turned to match this
            // preview. Otherwise the roles swap. x and y scale always stay 1.
            if (m_SnapZone.alignment == SnapAlignment.Alignment.OneAxis)
            {
                highlight.snapHighlight.transform.localRotation = Quaternion.identity;
                highlight.snapHighlight.transform.localScale = new Vector3(1, 1, Mathf.Max(snapHighlightBounds.size.x, snapHighlightBounds.size.y, snapHighlightBounds.size.z));
                highlight.targetHighlight.transform.localRotation = Quaternion.Inverse(highlight.targetZone.cachedTransform.rotation) * transform.rotation;
                highlight.targetHighlight.transform.localScale = highlight.snapHighlight.transform.localScale;
            }
            else
            {
                highlight.targetHighlight.transform.localRotation = Quaternion.identity;
                highlight.targetHighlight.transform.localScale = new Vector3(1, 1, Mathf.Max(targetSnapHighlightBounds.size.x, targetSnapHighlightBounds.size.y, targetSnapHighlightBounds.size.z));
                highlight.snapHighlight.transform.localRotation = Quaternion.Inverse(transform.rotation) * highlight.targetZone.cachedTransform.rotation;
                highlight.snapHighlight.transform.localScale = highlight.targetHighlight.transform.localScale;
            }

            // The preview-space overlap center is used directly as the snap renderer's local
            // position.
            highlight.snapHighlight.transform.localPosition = snapHighlightBounds.center;
            highlight.snapHighlight.renderer.SetPropertyBlock(block);

            m_Highlights[i] = highlight;
        }

        int IndexOfHighlight(SnapZoneBase zone)
        {
            for (int i = 0; i < m_Highlights.Count; ++i)
            {
                if (m_Highlights[i].targetZone == zone)
                    return i;
            }

            return -1;
        }

        void RemoveHighlightAt(int i)
        {
            // Each renderer goes back to the pool only if it still exists, so destroyed renderers
            // are skipped; the entry is removed either way.
            if (m_Highlights[i].targetHighlight)
               m_Pool.FreeRodHighlight(m_Highlights[i].targetHighlight);
            if (m_Highlights[i].snapHighlight)
                m_Pool.FreeRodHighlight(m_Highlights[i].snapHighlight);
            m_Highlights.RemoveAt(i);
        }

        #endregion // Highlights

        #region Alignment

        /// <summary>
        /// Re-runs the stored delegate and writes the result back through a struct copy. It tells
        /// the SnapPreview about transitions: turning misaligned sends OnColliderEnter and returns
        /// false, and turning aligned sends OnColliderExit. That keeps the rule from the trigger
        /// callbacks that only misaligned overlaps are contacts.
        /// </summary>
        private bool IsAligned(int targetIndex)
        {
            SnapTarget targetStruct = m_TargetZones[targetIndex];
            bool isAlignedCache = m_TargetZones[targetIndex].isAligned;
            targetStruct.isAligned = targetStruct.isAlignedDel.Invoke(m_SnapZone, targetStruct.zone, transform);
            m_TargetZones[targetIndex] = targetStruct;
            if (!targetStruct.isAligned && isAlignedCache)
            {
                m_SnapPreview.OnColliderEnter(m_SnapZone.boxCollider, targetStruct.zone.boxCollider);
                return false;
            }
            if (targetStruct.isAligned && !isAlignedCache)
            {
                m_SnapPreview.OnColliderExit(m_SnapZone.boxCollider, targetStruct.zone.boxCollider);
            }
            return targetStruct.isAligned;
        }

        /// <summary>
        /// Stored by value in m_TargetZones, so updates need a read, change and write back, as
        /// IsAligned does.
        /// </summary>
        private struct SnapTarget
        {
            public SnapVolume zone;
            public SnapAlignment.IsPreviewAlignedDelegate isAlignedDel;
            public bool isAligned;

            public SnapTarget(SnapVolume inZone, SnapAlignment.IsPreviewAlignedDelegate inDelegate, bool inAligned)
            {
                zone = inZone;
                isAlignedDel = inDelegate;
                isAligned = inAligned;
            }
        }

        #endregion // Alignment

        #region Pooling

        void IPooledObject<SnapVolumePreview>.OnConstruct(IPool<SnapVolumePreview> inPool)
        {
        }

        void IPooledObject<SnapVolumePreview>.OnDestruct()
        {
        }

        void IPooledObject<SnapVolumePreview>.OnAlloc()
        {
        }

        /// <summary>
        /// Returns every highlight renderer and clears both lists, but sends no exit notifications
        /// to the SnapPreview.
        /// </summary>
        void IPooledObject<SnapVolumePreview>.OnFree()
        {
            for (int i = 0, count = m_Highlights.Count; i < count; ++i)
            {
                if (m_Highlights[i].targetHighlight)
                    m_Pool.FreeRodHighlight(m_Highlights[i].targetHighlight);
                if (m_Highlights[i].snapHighlight)
                    m_Pool.FreeRodHighlight(m_Highlights[i].snapHighlight);
            }
            m_Highlights.Clear();
            m_TargetZones.Clear();
        }

        #endregion // Pooling
    }
}
