/*
 * Builds a trigger collider that takes on the shape of another collider, shrunk slightly, and
 * passes its trigger contacts to a SnapPreview. Init must run before any trigger event, since both
 * handlers call into the stored SnapPreview and use the stored layer and part. Each Copy method
 * casts the serialized collider to its own shape, so the serialized collider must already be that
 * type or the cast throws. Every copy is forced to be a trigger, so it only reports overlaps and
 * never pushes other bodies.
 */
using UnityEngine;

namespace Lorbetor {
    public class ColliderPreview : MonoBehaviour {
        public Collider collider
        {
            get { return m_Collider; }
        }

        /// <summary>
        /// The box copy subtracts the inset from each full size, so 0.01 comes off each face: a
        /// 1×1×1 solid box becomes 0.98 on each axis. Sphere and capsule copies subtract it from
        /// the radius. Trigger sources shrink by the larger inset.
        /// </summary>
        private const float k_Inset = 0.02f;
        private const float k_TriggerInset = 0.05f;

        [SerializeField]
        private Collider m_Collider = null;

        private SnapPreview m_SnapPreview = null;
        private int m_TargetLayer = 0;

        private bool m_HasPartSnapVolume = false;
        private Part m_Part;

        private void OnTriggerEnter(Collider other) {
            // Only non-trigger colliders on the target layer count, so two previews never report
            // each other.
            if (!other.isTrigger && other.gameObject.layer == m_TargetLayer) {
                m_SnapPreview.OnColliderEnter(m_Collider, other);
            }

            // Rod contacts pair the two frozen layers in either order: a preview on frozenRod
            // reports frozen colliders, and a preview on frozen reports frozenRod ones. This check
            // is separate from the one above, so one contact can raise both callbacks.
            if (!other.isTrigger && m_TargetLayer == Layers.frozenRod && other.gameObject.layer == Layers.frozen ||
                !other.isTrigger && m_TargetLayer == Layers.frozen && other.gameObject.layer == Layers.frozenRod) {
                m_SnapPreview.OnRodColliderEnter(m_Part, other);
            }
        }

        private void OnTriggerExit(Collider other) {
            if (!other.isTrigger && other.gameObject.layer == m_TargetLayer) {
                m_SnapPreview.OnColliderExit(m_Collider, other);
            }

            if (!other.isTrigger && m_TargetLayer == Layers.frozenRod && other.gameObject.layer == Layers.frozen ||
                !other.isTrigger && m_TargetLayer == Layers.frozen && other.gameObject.layer == Layers.frozenRod) {
                m_SnapPreview.OnRodColliderExit(m_Part, other);
            }
        }

        /// <summary>
        /// Sets the callback target, the layer to report, and the part passed to the rod callbacks;
        /// the trigger handlers need all three.
        /// </summary>
        public void Init(SnapPreview inPreview, int inTargetLayer, Part inPart) {
            m_SnapPreview = inPreview;
            m_TargetLayer = inTargetLayer;
            m_Part = inPart;
        }

        public Collider CopyBoxCollider(BoxCollider inOther) {
            BoxCollider box = (BoxCollider)m_Collider;
            box.center = inOther.center;
            float inset = inOther.isTrigger ? k_TriggerInset : k_Inset;
            box.size = new Vector3(inOther.size.x - inset, inOther.size.y - inset, inOther.size.z - inset);
            box.isTrigger = true;
            return box;
        }

        public Collider CopySphereCollider(SphereCollider inOther) {
            SphereCollider sph = (SphereCollider)m_Collider;
            sph.center = inOther.center;
            sph.radius = inOther.radius - (inOther.isTrigger ? k_TriggerInset : k_Inset);
            sph.isTrigger = true;
            return sph;
        }

        public Collider CopyCapsuleCollider(CapsuleCollider inOther) {
            CapsuleCollider cap = (CapsuleCollider)m_Collider;
            cap.center = inOther.center;
            cap.radius = inOther.radius - (inOther.isTrigger ? k_TriggerInset : k_Inset);
            // Only the radius is inset; the height is copied unchanged.
            cap.height = inOther.height;
            cap.isTrigger = true;
            return cap;
        }

        public void CopyMeshCollider(MeshCollider inOther) {
            MeshCollider mesh = (MeshCollider)m_Collider;
            mesh.sharedMesh = inOther.sharedMesh;
            mesh.convex = inOther.convex;
            // The mesh is shared rather than shrunk, so the inset is taken from contactOffset
            // instead and floored at 0.0001: an offset of 0.01 minus the 0.02 inset gives 0.0001.
            // Unlike the other Copy methods, this returns nothing.
            mesh.contactOffset = Mathf.Max(inOther.contactOffset - (inOther.isTrigger ? k_TriggerInset : k_Inset), 0.0001f);
            mesh.isTrigger = true;
        }
    }
}
