/*
 * Keeps pre-sized pools of the preview objects used while showing snaps: the root preview, zone,
 * zone-ref and volume markers, one collider-preview pool per collider shape, and face and rod
 * highlight renderers. Pools are built on first use by either Awake or the preload routine. The
 * preload routine then fills them step by step and reports progress over all pools combined. Each
 * Alloc method takes from its matching pool and parents or sets up the instance, and each Free
 * method returns it to that same pool. The class also holds the shared highlight colours and
 * lazily built rod-highlight property blocks.
 */
using System.Collections;
using BeauPools;
using BeauRoutine;
using UnityEngine;
using UnityEngine.Scripting;

namespace Lorbetor {
    public class SnapPreviewPool : MonoBehaviour, IPreloader {

        #region Inspector

        /// <summary>
        /// Parent of every pooled instance. Awake deactivates it, so instances waiting in the pools
        /// stay inactive.
        /// </summary>
        [SerializeField, Color(ColorPalette.SummerSkyBlue)]
        private Transform m_PoolRoot = null;
        [SerializeField, Color(ColorPalette.SummerSkyBlue)]
        private SnapPreview m_PreviewPrefab = null;

        [Header("Snaps")]

        [SerializeField, Color(ColorPalette.CornflowerBlue)]
        private SnapZonePreview m_ZonePrefab = null;
        [SerializeField, Color(ColorPalette.CornflowerBlue)]
        private Transform m_ZoneRefPrefab = null;
        [SerializeField, Color(ColorPalette.CornflowerBlue)]
        private SnapVolumePreview m_VolumePrefab = null;

        [Header("Colliders")]

        [SerializeField, Color(ColorPalette.CornflowerBlue)]
        private ColliderPreview m_BoxPrefab = null;
        [SerializeField, Color(ColorPalette.CornflowerBlue)]
        private ColliderPreview m_SpherePrefab = null;
        [SerializeField, Color(ColorPalette.CornflowerBlue)]
        private ColliderPreview m_CapsulePrefab = null;
        [SerializeField, Color(ColorPalette.CornflowerBlue)]
        private ColliderPreview m_MeshPrefab = null;

        [Header("Highlights")]

        [SerializeField, Color(ColorPalette.SummerSkyBlue)]
        private Color m_ValidHighlightColor = Color.green;
        [SerializeField, Color(ColorPalette.SummerSkyBlue)]
        private Color m_InvalidHighlightColor = Color.red;
        /// <summary>
        /// Replaces the alpha of both highlight colours, but only inside the rod property blocks.
        /// The plain colour getters keep each colour's own alpha.
        /// </summary>
        [SerializeField]
        private float m_RodHighlightAlpha = 0.6f;
        [SerializeField, Color(ColorPalette.SummerSkyBlue)]
        private PoolableRenderer m_FaceHighlight = null;
        [SerializeField, Color(ColorPalette.SummerSkyBlue)]
        private PoolableRenderer m_RodHighlight = null;
        
        #endregion

        // pools

        private PrefabPool<SnapPreview> m_PreviewPool;
        private PrefabPool<SnapZonePreview> m_ZonePool;
        private PrefabPool<Transform> m_ZoneRefPool;
        private PrefabPool<SnapVolumePreview> m_VolumePool;
        private PrefabPool<ColliderPreview> m_BoxPool;
        private PrefabPool<ColliderPreview> m_SpherePool;
        private PrefabPool<ColliderPreview> m_CapsulePool;
        private PrefabPool<ColliderPreview > m_MeshPool;
        private PrefabPool<PoolableRenderer> m_FaceHighlightPool;
        private PrefabPool<PoolableRenderer> m_RodHighlightPool;

        // shared resources

        private MaterialPropertyBlock m_ValidRodBlock;
        private MaterialPropertyBlock m_InvalidRodBlock;

        /// <summary>
        /// Built on the first read and cached from then on. For example, green (0,1,0,1) with alpha
        /// 0.6 is written to _BaseColor as (0,1,0,0.6). Inspector edits made after the first read
        /// don't reach a block that already exists. Every caller gets the same instance.
        /// </summary>
        public MaterialPropertyBlock validRodHighlightBlock {
            get {
                if (m_ValidRodBlock == null) {
                    m_ValidRodBlock = new MaterialPropertyBlock();
                    Color baseCol = m_ValidHighlightColor;
                    baseCol.a = m_RodHighlightAlpha;
                    m_ValidRodBlock.SetColor("_BaseColor", baseCol);
                }
                return m_ValidRodBlock;
            }
        }

        /// <summary>
        /// Same lazy build as the valid block, using the invalid colour with the rod alpha.
        /// </summary>
        public MaterialPropertyBlock invalidRodHighlightBlock {
            get {
                if (m_InvalidRodBlock == null) {
                    m_InvalidRodBlock = new MaterialPropertyBlock();
                    Color baseCol = m_InvalidHighlightColor;
                    baseCol.a = m_RodHighlightAlpha;
                    m_InvalidRodBlock.SetColor("_BaseColor", baseCol);
                }
                return m_InvalidRodBlock;
            }
        }

        public Color validHighlightColor { get { return m_ValidHighlightColor; } }
        public Color invalidHighlightColor { get { return m_InvalidHighlightColor; } }

        #region Messages

        private void Awake() {
            // Deactivated before any pool is filled, so every pooled instance created under it
            // starts out inactive.
            m_PoolRoot.gameObject.SetActive(false);
            
            // Pools are built here as well, so the Alloc methods work even if Preload is never
            // called.
            EnsurePools();
        }

        /// <summary>
        /// Only creates pools that are still null, so the second caller (Awake or PreloadImpl)
        /// changes nothing. The zone pool must be built before the ref, volume and box pools,
        /// because their sizes are read from its Capacity.
        /// </summary>
        private void EnsurePools() {
            if (m_PreviewPool == null) {
                m_PreviewPool = new PrefabPool<SnapPreview>(4, m_PreviewPrefab, m_PoolRoot, null);
            }
            if (m_ZonePool == null) {
                m_ZonePool = new PrefabPool<SnapZonePreview>(256, m_ZonePrefab, m_PoolRoot, null);
            }
            if (m_ZoneRefPool == null) {
                // Six refs per zone slot, so a capacity of 256 gives 1536.
                m_ZoneRefPool = new PrefabPool<Transform>(m_ZonePool.Capacity * 6, m_ZoneRefPrefab, m_PoolRoot, null);
            }
            if (m_VolumePool == null) {
                m_VolumePool = new PrefabPool<SnapVolumePreview>(m_ZonePool.Capacity, m_VolumePrefab, m_PoolRoot, null);
            }
            if (m_BoxPool == null) {
                m_BoxPool = new PrefabPool<ColliderPreview>(m_ZonePool.Capacity, m_BoxPrefab, m_PoolRoot, null);
            }
            if (m_SpherePool == null) {
                m_SpherePool = new PrefabPool<ColliderPreview>(128, m_SpherePrefab, m_PoolRoot, null);
            }
            if (m_CapsulePool == null) {
                m_CapsulePool = new PrefabPool<ColliderPreview>(64, m_CapsulePrefab, m_PoolRoot, null);
            }
            if (m_MeshPool == null) {
                m_MeshPool = new PrefabPool<ColliderPreview>(128, m_MeshPrefab, m_PoolRoot, null);
            }
            if (m_FaceHighlightPool == null) {
                m_FaceHighlightPool = new PrefabPool<PoolableRenderer>(256, m_FaceHighlight, m_PoolRoot, null);
            }
            if (m_RodHighlightPool == null) {
                m_RodHighlightPool = new PrefabPool<PoolableRenderer>(128, m_RodHighlight, m_PoolRoot, null);
            }
        }

        #endregion // Messages

        #region IPreloader

        int IPreloader.preloadPriority { get { return 0; } }

        Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
            // Runs PreloadImpl as a routine hosted on inHost and hands back the future that the
            // routine completes.
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private IEnumerator PreloadImpl(Future<bool> inFuture) {
            // Covers the case where Preload runs before this object's Awake.
            EnsurePools();

            // This total is the divisor for progress. If each Capacity equals the size passed in
            // EnsurePools, it is 4+256+1536+256+256+128+64+128+256+128 = 3012.
            int totalCap = m_PreviewPool.Capacity + m_ZonePool.Capacity + m_ZoneRefPool.Capacity + m_VolumePool.Capacity + m_BoxPool.Capacity + m_SpherePool.Capacity + m_CapsulePool.Capacity + m_MeshPool.Capacity + m_FaceHighlightPool.Capacity + m_RodHighlightPool.Capacity;
            // Counts the instances covered by pools already prewarmed, so progress keeps rising
            // across pools instead of restarting at zero.
            int offset = 0;

            // Each pool is finished before the next starts. The offset additions must follow the
            // same order as the Prewarm calls.
            yield return Prewarm(m_PreviewPool, offset, totalCap, inFuture);
            offset += m_PreviewPool.Capacity;

            yield return Prewarm(m_ZonePool, offset, totalCap, inFuture);
            offset += m_ZonePool.Capacity;

            yield return Prewarm(m_ZoneRefPool, offset, totalCap, inFuture);
            offset += m_ZoneRefPool.Capacity;

            yield return Prewarm(m_VolumePool, offset, totalCap, inFuture);
            offset += m_VolumePool.Capacity;

            yield return Prewarm(m_BoxPool, offset, totalCap, inFuture);
            offset += m_BoxPool.Capacity;

            yield return Prewarm(m_SpherePool, offset, totalCap, inFuture);
            offset += m_SpherePool.Capacity;

            yield return Prewarm(m_CapsulePool, offset, totalCap, inFuture);
            offset += m_CapsulePool.Capacity;

            yield return Prewarm(m_MeshPool, offset, totalCap, inFuture);
            offset += m_MeshPool.Capacity;

            yield return Prewarm(m_FaceHighlightPool, offset, totalCap, inFuture);
            offset += m_FaceHighlightPool.Capacity;

            yield return Prewarm(m_RodHighlightPool, offset, totalCap, inFuture);

            // Completes with true only after every pool has been filled; no path completes with
            // false.
            inFuture.Complete(true);
        }

        /// <summary>
        /// Spreads the filling of one pool over a high-priority async loop, with one step per
        /// instance.
        /// </summary>
        private IEnumerator Prewarm<T>(PrefabPool<T> inPool, int inProgressOffset, int inTotalCapacity, Future<bool> inFuture) where T : Component {
            return Async.For(0, inPool.Capacity, (i) => {
                // Using i+1 makes each step fill the pool up to i+1 instances and sets progress to
                // offset+i+1. For example, the zone pool's first step at offset 4 reports 5/3012,
                // and its last step reaches exactly offset+Capacity.
                int index = i + 1;
                inPool.Prewarm(index);
                inFuture.SetProgress((float) (inProgressOffset + index) / inTotalCapacity);
            }, AsyncFlags.HighPriority);
        }

        #endregion // IPreloader

        #region Alloc

        /// <summary>
        /// Allocates a preview object.
        /// </summary>
        public SnapPreview AllocPreviewObject() {
            return m_PreviewPool.Alloc();
        }

        /// <summary>
        /// Frees a preview object.
        /// </summary>
        public void FreePreviewObject(SnapPreview inPreview) {
            m_PreviewPool.Free(inPreview);
        }

        /// <summary>
        /// Allocates a zone.
        /// </summary>
        public SnapZonePreview AllocZone(Transform inParent) {
            // Places the zone under the caller's transform. The same object must be handed back to
            // FreeZone.
            return m_ZonePool.Alloc(inParent);
        }

        /// <summary>
        /// Frees a zone.
        /// </summary>
        public void FreeZone(SnapZonePreview inZone) {
            m_ZonePool.Free(inZone);
        }

        /// <summary>
        /// Allocates a zone ref.
        /// </summary>
        public Transform AllocZoneRef(Transform inParent) {
            return m_ZoneRefPool.Alloc(inParent);
        }

        /// <summary>
        /// Frees a zone ref.
        /// </summary>
        public void FreeZoneRef(Transform inRef) {
            m_ZoneRefPool.Free(inRef);
        }

        /// <summary>
        /// Allocates a volume.
        /// </summary>
        public SnapVolumePreview AllocVolume(Transform inParent) {
            return m_VolumePool.Alloc(inParent);
        }

        /// <summary>
        /// Frees a volume.
        /// </summary>
        public void FreeVolume(SnapVolumePreview inVolume) {
            m_VolumePool.Free(inVolume);
        }

        /// <summary>
        /// Allocates a collider preview for the given collider.
        /// </summary>
        public ColliderPreview AllocCollider(SnapPreview inPreview, Collider inCollider, Transform inParent, Part inPart) {
            // Stays null for any collider type other than the four handled below, and then null is
            // returned, so callers must check.
            ColliderPreview preview = null;
            // Picks the pool by the collider's runtime type, then copies that collider's shape
            // into the preview.
            switch(inCollider) {
                case BoxCollider bx: {
                    // Parented under inPreview's transform, and the scale maths below relies on
                    // that parent.
                    preview = m_BoxPool.Alloc(inPreview.transform);
                    preview.CopyBoxCollider(bx);
                    break;
                }

                case SphereCollider sp: {
                    preview = m_SpherePool.Alloc(inPreview.transform);
                    preview.CopySphereCollider(sp);
                    break;
                }

                case CapsuleCollider cap: {
                    preview = m_CapsulePool.Alloc(inPreview.transform);
                    preview.CopyCapsuleCollider(cap);
                    break;
                }

                case MeshCollider mesh: {
                    preview = m_MeshPool.Alloc(inPreview.transform);
                    preview.CopyMeshCollider(mesh);
                    break;
                }
            }

            if (preview != null) {
                preview.Init(inPreview, inCollider.gameObject.layer, inPart);
                // Matches the source collider's world position and rotation.
                preview.transform.SetPositionAndRotation(inCollider.transform.position, inCollider.transform.rotation);
                // Dividing the collider's world scale by the parent's world scale, axis by axis,
                // gives a local scale with the same world size. For example, a collider scale of 2
                // under a preview scale of 0.5 gives a local scale of 4.
                preview.transform.localScale = new Vector3(inCollider.transform.lossyScale.x / inPreview.transform.lossyScale.x, inCollider.transform.lossyScale.y / inPreview.transform.lossyScale.y, inCollider.transform.lossyScale.z / inPreview.transform.lossyScale.z);
            }
            return preview;
        }

        /// <summary>
        /// Frees a collider preview.
        /// </summary>
        public void FreeCollider(ColliderPreview inCollider) {
            // The pool is chosen from the type of collider the preview holds, so it has to be the
            // type it was allocated with. For any other type, nothing is freed.
            var col = inCollider.collider;
            switch(col) {
                case BoxCollider _: {
                    m_BoxPool.Free(inCollider);
                    break;
                }

                case SphereCollider _: {
                    m_SpherePool.Free(inCollider);
                    break;
                }

                case CapsuleCollider _: {
                    m_CapsulePool.Free(inCollider);
                    break;
                }

                case MeshCollider _: {
                    m_MeshPool.Free(inCollider);
                    break;
                }
            }
        }

        /// <summary>
        /// Allocates a highlight for a face.
        /// </summary>
        public PoolableRenderer AllocFaceHighlight(Transform inParent) {
            // Allocated without a parent, then reparented with worldPositionStays false, so the
            // local values carry over. Scale and rotation are reset here, but local position is
            // left unchanged.
            var highlight = m_FaceHighlightPool.Alloc();
            highlight.transform.SetParent(inParent, false);
            highlight.transform.localScale = Vector3.one;
            highlight.transform.localRotation = Quaternion.identity;
            return highlight;
        }

        /// <summary>
        /// Frees a highlight for a face.
        /// </summary>
        public void FreeFaceHighlight(PoolableRenderer inRenderer) {
            m_FaceHighlightPool.Free(inRenderer);
        }

        /// <summary>
        /// Allocates a highlight for a rod.
        /// </summary>
        public PoolableRenderer AllocRodHighlight(Transform inParent) {
            // Same setup as the face highlight, drawing from the rod pool instead.
            var highlight = m_RodHighlightPool.Alloc();
            highlight.transform.SetParent(inParent, false);
            highlight.transform.localScale = Vector3.one;
            highlight.transform.localRotation = Quaternion.identity;
            return highlight;
        }

        /// <summary>
        /// Frees a highlight for a rod.
        /// </summary>
        public void FreeRodHighlight(PoolableRenderer inRenderer) {
            m_RodHighlightPool.Free(inRenderer);
        }

        #endregion // Alloc
    }
}
