/*
 * Tracks which faces of the preview's snap target sit inside this trigger and keeps pooled face
 * highlights sized to where each face overlaps an aligned zone of the preview. Init stores the
 * preview's zones with one ZoneData each. Trigger callbacks add a TargetData on enter and mark it
 * on exit or disable. UpdateHighlights, called by the owner, allocates, moves, recolours or frees
 * highlights and drops marked entries. Every highlight comes from the SnapPreviewPool, and OnFree
 * returns the ones still held before clearing all three lists for reuse.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Trigger that displays previews for allowed snap zone configurations.
    /// </summary>
    public class SnapZonePreview : MonoBehaviour, IPooledObject<SnapZonePreview>, ISnapZonePreview
    {
        [SerializeField] private BoxCollider m_BoxCollider = null;

        private SnapPreviewPool m_Pool;
        private SnapPreview m_SnapPreview;

        #region References

        /// <summary>
        /// Current preview's box collider.
        /// </summary>
        public BoxCollider boxCollider { get { return m_BoxCollider; } }

        /// <summary>
        /// References should be configured here.
        /// </summary>
        public void Init(SnapPreviewPool inPool, SnapPreview inPreview, IReadOnlyList<SnapZoneBase> inZones)
        {
            m_Pool = inPool;
            m_SnapPreview = inPreview;
            // m_SnapZones and m_ZoneData stay index-aligned: ZoneData i is built from zone i, and
            // every lookup by index relies on that. Init appends, so on reuse it depends on OnFree
            // having cleared both lists.
            m_SnapZones.AddRange(inZones);

            for (int iZone = 0; iZone < m_SnapZones.Count; ++iZone)
            {
                m_ZoneData.Add(new ZoneData(m_SnapZones[iZone].cachedTransform, transform, m_SnapPreview.transform));
            }
        }

        /// <summary>
        /// Returns the transform data of the referenced SnapZone.
        /// </summary>
        public ZoneData? GetReferenceTransform(Collider snap)
        {
            // Linear search by collider identity; returns null when the collider belongs to none
            // of this preview's zones.
            for (int iZone = 0; iZone < m_SnapZones.Count; ++iZone)
            {
                if (m_SnapZones[iZone].boxCollider == snap)
                {
                    return m_ZoneData[iZone];
                }
            }
            return null;

        }

        #endregion //References

        #region Highlights

        /// <summary>
        /// Resets target highlights.
        /// </summary>
        public void FreeHighlights()
        {
            // Walks backwards so RemoveAt does not skip entries. Unmarked entries stay tracked
            // with highlightIsAllocated cleared, so the next UpdateHighlights allocates fresh
            // highlights for them.
            for (int iTarget = m_TargetData.Count - 1; iTarget >= 0; --iTarget)
            {
                var targetData = m_TargetData[iTarget];

                var targetHighlight = targetData.snapHighlight;
                if (targetData.highlightIsAllocated)
                {
                    FreeHighlight(targetHighlight);
                    targetData.highlightIsAllocated = false;
                }

                if (targetData.markedForRemoval)
                {
                    m_TargetData.RemoveAt(iTarget);
                }
                else
                {
                    m_TargetData[iTarget] = targetData;
                }
            }
        }

        /// <summary>
        /// Caches current highlights
        /// </summary>
        public void GetHighlights(List<SnapHighlight> outHighlights)
        {
            // Entries marked for removal are skipped even if they still hold highlights, and
            // outHighlights is appended to, not cleared.
            for (int iTarget = 0; iTarget < m_TargetData.Count; ++iTarget)
            {
                if (m_TargetData[iTarget].highlightIsAllocated && !m_TargetData[iTarget].markedForRemoval)
                {
                    outHighlights.Add(m_TargetData[iTarget].snapHighlight);
                }
            }
        }

        /// <summary>
        /// When the trigger is disabled, remove any highlight
        /// </summary>
        void OnDisable()
        {
            // Only marks the entries; their pooled highlights stay out until UpdateHighlights,
            // FreeHighlights or OnFree returns them.
            for (int iTarget = m_TargetData.Count - 1; iTarget >= 0 ; --iTarget)
            {
                var targetData = m_TargetData[iTarget];
                targetData.markedForRemoval = true;
                m_TargetData[iTarget] = targetData;
            }
        }

        /// <summary>
        /// Whenever a collider enters the trigger, store the collider as a TargetData.
        /// FaceSnaps state is dependent on the status of TargetData.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            // Only face-snap colliders on the preview's snap target are tracked. Each enter adds a
            // new entry, even for a face already tracked. A collider without a SnapZone gets a
            // null targetZone, which UpdateHighlights drops.
            if (other.gameObject.layer == Layers.faceSnap
            && other.attachedRigidbody == m_SnapPreview.snapTarget)
            {
                SnapHighlight highlight = new SnapHighlight() { targetZone = other.GetComponent<SnapZone>()};
                TargetData trackedZone = new TargetData()
                {
                    highlightIsAllocated = false,
                    markedForRemoval = false,
                    snapHighlight = highlight
                };
                m_TargetData.Add(trackedZone);
            }
        }

        /// <summary>
        /// Whenever a collider exits the trigger, try to find a tracked TargetData and mark it for future removal.
        /// FaceSnaps state is dependent on the status of TargetData.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == Layers.faceSnap)
            {
                for (int iTarget = m_TargetData.Count - 1; iTarget >= 0; --iTarget)
                {
                    var targetData = m_TargetData[iTarget];

                    // Walks from the newest entry and marks only the first unmarked match, so each
                    // exit pairs with one earlier enter of that collider.
                    if (!targetData.markedForRemoval && targetData.snapHighlight.targetZone.boxCollider == other)
                    {
                        targetData.markedForRemoval = true;
                        m_TargetData[iTarget] = targetData;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// UpdateHighlight() updates the state of all tracked TargetData, and determines their next state.
        /// TargetData status is passed over to SnapPreview, which display visual feedback for players.
        /// </summary>
        public void UpdateHighlights()
        {
            // For each entry, a marked entry or a missing zone frees its highlight and is dropped.
            // Otherwise, a valid alignment allocates highlights for an unallocated entry or
            // updates allocated ones. An invalid alignment frees them but keeps the entry for
            // later steps. The backwards order lets RemoveAt run inside the loop.
            for (int iTarget = m_TargetData.Count - 1; iTarget >= 0; --iTarget)
            {
                var targetData = m_TargetData[iTarget];

                var targetHighlight = m_TargetData[iTarget].snapHighlight;
                SnapZoneBase targetZone = targetHighlight.targetZone;

                // If there's no snapZone being tracked anymore, remove the target from the list.
                if (targetData.markedForRemoval || !targetZone)
                {
                    if (targetData.highlightIsAllocated)
                    {
                        FreeHighlight(targetHighlight);
                    }
                    m_TargetData.RemoveAt(iTarget);
                    continue;
                }

                BoxCollider targetCollider = targetZone.boxCollider;

                int alignedIdx = GetAlignedReferenceIndex(targetZone);
                // Alignment is invalid when no preview zone lines up with the face or when the
                // face's body is no longer the snap target; isColliding only picks the valid or
                // invalid colour.
                bool invalidAlignment = alignedIdx == -1 || targetCollider.attachedRigidbody != m_SnapPreview.snapTarget;
                bool previewIsTrigger = !m_SnapPreview.isColliding;  

                // Attempt to allocate a highlight if there isn't one, and this is a valid target.
                if (!targetData.highlightIsAllocated && !invalidAlignment)
                {
                    AddHighlight(ref targetHighlight, alignedIdx, previewIsTrigger);
                    targetData.highlightIsAllocated = true;
                }

                // Remove the highlight if it's allocated but the configuration is invalid.
                
                else if (targetData.highlightIsAllocated && invalidAlignment)
                {
                    FreeHighlight(targetHighlight);
                    targetData.highlightIsAllocated = false;
                }

                // Update the highlight.
                else if (targetData.highlightIsAllocated && !invalidAlignment)
                {
                    UpdateHighlightAt(ref targetHighlight, alignedIdx, previewIsTrigger);
                }

                // TargetData is a struct copied out of the list, so the updated highlight and flag
                // must be stored back or the allocation would be lost.
                targetData.snapHighlight = targetHighlight;
                m_TargetData[iTarget] = targetData;
            }
        }

        /// <summary>
        /// Allocates a highlight for the preview and the highlight's target.
        /// </summary>
        private void AddHighlight(ref SnapHighlight highlight, int snapIdx, bool inValid)
        {
            // Allocates two pooled highlights: one under the target face's collider transform and
            // one under the aligned preview zone. refIdx is set first, so UpdateHighlightAt does
            // not reparent the one just allocated there.
            highlight.targetHighlight = m_Pool.AllocFaceHighlight(highlight.targetZone.boxCollider.transform);
            highlight.refIdx = snapIdx;
            highlight.snapZone = m_SnapZones[snapIdx];
            highlight.snapHighlight = m_Pool.AllocFaceHighlight(m_SnapZones[snapIdx].cachedTransform);
            UpdateHighlightAt(ref highlight, snapIdx, inValid);
        }

        /// <summary>
        /// Updates a highlight's position & size for the preview and the highlight's target.
        /// Called every frame to ensure the highlight is synced during physics simulation.
        /// </summary>
        private void UpdateHighlightAt(ref SnapHighlight highlight, int snapIdx, bool inValid)
        {

            // if the current snapzone doesn't match the highlight's snapzone, reparent the highlight.
            if (highlight.refIdx != snapIdx)
            {
                // Passing false keeps the highlight's local position, rotation and scale, placing
                // it relative to the newly aligned zone.
                highlight.snapHighlight.transform.SetParent(m_SnapZones[snapIdx].cachedTransform, false);
                highlight.refIdx = snapIdx;
                highlight.snapZone = m_SnapZones[snapIdx];
            }

            // Zone from SnapPreview
            SnapZoneBase previewZone = highlight.snapZone;
            // Zone from target
            SnapZoneBase targetZone = highlight.targetZone;

            ZoneData previewZoneTransform = m_ZoneData[snapIdx];

            // The preview face becomes a rectangle in the preview collider's local XY, built from
            // centre and size, and the Vector2 casts drop z. For example, centre (0,0) and size
            // (2,1) give x from -1 to 1 and y from -0.5 to 0.5.
            BoxCollider previewCollider = previewZone.boxCollider;

            // Get bounds for the preview
            Rect previewBounds = new Rect((Vector2)(previewCollider.center - previewCollider.size * 0.5f), previewCollider.size);

            BoxCollider targetCollider = targetZone.boxCollider;

            // Get transformed bounds for the highlight 
            Vector2 targetOrigin = previewZoneTransform.InverseTransformPoint(targetZone.cachedTransform.position);
            targetOrigin = new Vector2(
                MathUtil.RoundToNearest(targetOrigin.x, 0.01f),
                MathUtil.RoundToNearest(targetOrigin.y, 0.01f)
            );
            // The target collider's size is carried through world space into the aligned zone's
            // frame. A zone turned about its normal can give negative components, hence the Abs
            // before the rectangle is built.
            Vector2 targetSize = previewZoneTransform.InverseTransformVector(targetZone.cachedTransform.TransformVector(targetCollider.size));
            targetSize = new Vector2(
                MathUtil.RoundToNearest(Mathf.Abs(targetSize.x), 0.01f),
                MathUtil.RoundToNearest(Mathf.Abs(targetSize.y), 0.01f)
            );

            Rect targetSnapZoneBounds = new Rect(targetOrigin - targetSize * 0.5f, targetSize);

            // Get the proportional difference between the two transformed bounds.
            Vector2 boundsMin = new Vector2(Mathf.Max(previewBounds.xMin, targetSnapZoneBounds.xMin), Mathf.Max(previewBounds.yMin, targetSnapZoneBounds.yMin));
            Vector2 boundsMax = new Vector2(Mathf.Min(previewBounds.xMax, targetSnapZoneBounds.xMax), Mathf.Min(previewBounds.yMax, targetSnapZoneBounds.yMax));
            // The intersection takes the max of the mins and the min of the maxes: preview x -1..1
            // and target x 0..2 give 0..1, width 1. A width or height below 0.95 hides both
            // highlights, and rectangles that miss each other give negative sizes that fail the
            // same test.
            Rect snapBounds = new Rect(boundsMin, boundsMax - boundsMin);
            if (snapBounds.size.x < 0.95 || snapBounds.size.y < 0.95) // Suspiciously small to be considered valid.
            {
                highlight.SetHighlightsActive(false);
                return;
            }
            highlight.snapBounds = new Bounds(snapBounds.center, new Vector3(snapBounds.size.x, snapBounds.size.y, 1f));

            // snapBounds stays in the aligned zone's frame. targetBounds is the same area carried
            // into the target face's local frame with z flattened, so each zone can run Overlaps
            // in its own space.
            Vector3 targetBoundsOrigin = targetZone.cachedTransform.InverseTransformPoint(previewZoneTransform.TransformPoint(highlight.snapBounds.center));
            targetBoundsOrigin.z = 0;
            Vector3 targetBoundsSize = targetZone.cachedTransform.InverseTransformVector(previewZoneTransform.TransformVector(highlight.snapBounds.size));
            targetBoundsSize = new Vector3(Mathf.Abs(targetBoundsSize.x), Mathf.Abs(targetBoundsSize.y), 1f);
            highlight.targetBounds = new Bounds(targetBoundsOrigin, targetBoundsSize);

            if (!highlight.snapZone.Overlaps(ref highlight.snapBounds) ||
                !highlight.targetZone.Overlaps(ref highlight.targetBounds))
            {
                highlight.SetHighlightsActive(false);
                return;
            }
            highlight.SetHighlightsActive(true);

            // Validity is determined by state of the highlight target.
            Color color = inValid ? m_Pool.validHighlightColor : m_Pool.invalidHighlightColor;

            // Both sprites get the overlap size in their own parent's frame and the same colour,
            // so the preview face and the target face show one matching patch.
            highlight.snapHighlight.transform.localPosition = snapBounds.center;
            SpriteRenderer targetSprite = (SpriteRenderer)highlight.snapHighlight.renderer;
            targetSprite.color = color;
            targetSprite.size = snapBounds.size;

            // Update target info.
            highlight.targetHighlight.transform.localPosition = targetBoundsOrigin;
            SpriteRenderer snapSprite = (SpriteRenderer)highlight.targetHighlight.renderer;
            snapSprite.color = color;
            snapSprite.size = targetBoundsSize;
        }

        /// <summary>
        /// Frees a preview from the pool.
        /// </summary>
        private void FreeHighlight(SnapHighlight highlight)
        {
            // Each half is returned after its own presence check. The copy's references are left
            // as they are, so callers must clear highlightIsAllocated to avoid freeing them twice.
            if (highlight.targetHighlight)
            {
                m_Pool.FreeFaceHighlight(highlight.targetHighlight);
            }
            if (highlight.snapHighlight)
            {
                m_Pool.FreeFaceHighlight(highlight.snapHighlight);
            }
        }

        /// <summary>
        /// Returns the index of the first zone whose face is aligned with the given zone, or -1 if there is none.
        /// </summary>
        private int GetAlignedReferenceIndex(SnapZoneBase other)
        {
            // Returns the first zone in list order that passes four tests in turn. The face's
            // forward must point along the zone's -z, so the faces are opposed. Its position must
            // lie within 0.05 of the zone plane, its up must match a zone axis, and ZoneData must
            // confirm grid alignment.
            for (int iZone = 0; iZone < m_SnapZones.Count; ++iZone)
            {
                // Normals pointing on the same direction 
                if (Vector3.Dot(Vector3.back, m_ZoneData[iZone].InverseTransformDirection(other.cachedTransform.forward)) > SnapAlignment.PreviewDotThres)
                {
                    // z position within threshold
                    if (Mathf.Abs(m_ZoneData[iZone].InverseTransformPoint(other.cachedTransform.position).z) < 0.05f)
                    {
                        // up is forward/back
                        Vector3 aZoneUp = m_ZoneData[iZone].InverseTransformDirection(other.cachedTransform.up);
                        // A component above 0.95 puts the face's up within about 18 degrees of the
                        // zone's x or y axis, so any quarter-turn of the face passes.
                        if (Mathf.Abs(aZoneUp.x) > 0.95f || Mathf.Abs(aZoneUp.y) > 0.95f)
                        {
                            if (m_ZoneData[iZone].IsGridAligned(m_SnapZones[iZone].gridOffset, other.cachedTransform, other.gridOffset))
                            {
                                return iZone;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        #endregion //Highlights

        #region IPooledObject

        void IPooledObject<SnapZonePreview>.OnConstruct(IPool<SnapZonePreview> inPool)
        { }

        void IPooledObject<SnapZonePreview>.OnDestruct()
        { }

        void IPooledObject<SnapZonePreview>.OnAlloc()
        { }

        /// <summary>
        /// Returns every highlight still held, including those of entries marked for removal, then
        /// clears all three lists so a later Init starts empty.
        /// </summary>
        void IPooledObject<SnapZonePreview>.OnFree()
        {
            for (int t = 0, c = m_TargetData.Count; t < c; ++t)
            {
                if (m_TargetData[t].highlightIsAllocated)
                {
                    FreeHighlight(m_TargetData[t].snapHighlight);
                }
            }

            m_ZoneData.Clear();
            m_SnapZones.Clear();
            m_TargetData.Clear();
        }

        #endregion // IPooledObject

        private List<SnapZoneBase> m_SnapZones = new List<SnapZoneBase>();
        /// <summary>
        /// Tracked faces in enter order; entries are removed in UpdateHighlights, FreeHighlights or
        /// OnFree, never in the trigger callbacks.
        /// </summary>
        private List<TargetData> m_TargetData = new List<TargetData>(8);
        private List<ZoneData> m_ZoneData = new List<ZoneData>();

        public struct TargetData
        {
            /// <summary>
            /// Highlight is ready to be shipped off to the pool.
            /// The removal is handled at the end of the SnapZonePreview.UpdateHighlights to allow iteration.
            /// </summary>
            public bool markedForRemoval;

            /// <summary>
            /// Indicates at what point in the SnapPreview.UpdateHighlights lifecycle the highlight is at.
            /// </summary>
            public bool highlightIsAllocated; 

            /// <summary>
            /// Holds the ghost highlight.
            /// </summary>
            public SnapHighlight snapHighlight;

            public enum Status
            {
                MarkedForAllocation = 0,
                Allocated = 1,
                MarkedForRemoval = 2,
                Hidden = 3,
            }
        }

    }
}
