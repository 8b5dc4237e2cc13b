/*
 * An Attachable that, when attached, scales itself uniformly so the largest side of its bounds
 * fits the zone's holdSize and moves itself so its bounds' center sits on the zone's position.
 * Detaching, or calling Clear, puts it back at the base scale. m_IsShrunk records which of the two
 * it is in, so onShrink and onGrow fire once per change and not on every attach or grow. The
 * bounds come from boundsDelegate when it is set, or otherwise from the child renderers converted
 * to local space.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// An Attachable that shrinks to fit the zone it is put in, and grows back when taken out.
    /// </summary>
    public class Shrinkable : Attachable
    {
        [SerializeField]
        private float m_BaseScale = 1f;

        private bool m_IsShrunk;

        /// <summary>
        /// Called when the object shrinks into a zone.
        /// </summary>
        public event Action onShrink;

        /// <summary>
        /// Called when the object grows back to its base scale.
        /// </summary>
        public event Action onGrow;

        /// <summary>
        /// Gives the object's bounds, in its own space. The renderers' bounds are used when null.
        /// </summary>
        public Func<Bounds> boundsDelegate;

        /// <summary>
        /// Uniform scale of the object when not shrunk.
        /// </summary>
        public float baseScale
        {
            get { return m_BaseScale; }
            set
            {
                // While shrunk the new value is only stored, and Grow applies it later.
                m_BaseScale = value;
                if (!m_IsShrunk)
                    transform.localScale = new Vector3(value, value, value);
            }
        }

        /// <summary>
        /// If the object is shrunk into a zone.
        /// </summary>
        public bool isShrunk { get { return m_IsShrunk; } }

        /// <summary>
        /// Leaves any zone and returns to the base scale.
        /// </summary>
        public void Clear()
        {
            // Grow runs whatever the release did, so Clear always ends at the base scale and not
            // shrunk.
            ReleaseZoneSilently();
            Grow();
        }

        protected override void OnAttached(AttachZone inZone)
        {
            Bounds localBounds = GetLocalBounds();
            // Local bounds exclude the object's own scale, so they are multiplied by the base
            // scale to measure the size at that scale. For example, bounds of 2×0.5×1 with base
            // 1.5 give a largest side of 3. A holdSize of 1 then gives factor 1/3 and scale 0.5.
            // Objects that already fit, or have zero size, keep factor 1, so they never grow.
            float largest = Mathf.Max(localBounds.size.x, Mathf.Max(localBounds.size.y, localBounds.size.z)) * m_BaseScale;
            float factor = (largest > inZone.holdSize && largest > 0) ? inZone.holdSize / largest : 1f;
            float scale = m_BaseScale * factor;

            Transform t = transform;
            t.localScale = new Vector3(scale, scale, scale);

            // center the object in the zone
            Vector3 worldCenter = t.TransformPoint(localBounds.center);
            t.position += inZone.transform.position - worldCenter;

            // Attaching again while already shrunk rescales and recenters the object but does not
            // fire onShrink a second time.
            if (!m_IsShrunk)
            {
                m_IsShrunk = true;
                if (onShrink != null)
                    onShrink();
            }
        }

        protected override void OnDetached(AttachZone inZone)
        {
            Grow();
        }

        private void Grow()
        {
            // The scale is always reset, but onGrow fires only when the object was shrunk.
            transform.localScale = new Vector3(m_BaseScale, m_BaseScale, m_BaseScale);
            if (m_IsShrunk)
            {
                m_IsShrunk = false;
                if (onGrow != null)
                    onGrow();
            }
        }

        private Bounds GetLocalBounds()
        {
            // The delegate takes priority, and its bounds must already be in the object's own
            // space.
            if (boundsDelegate != null)
                return boundsDelegate();

            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
                return new Bounds(Vector3.zero, Vector3.zero);

            Transform t = transform;
            Bounds world = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; ++i)
                world.Encapsulate(renderers[i].bounds);

            // Renderer bounds are world-aligned boxes. Transforming all 8 corners into local space
            // and enclosing them gives a local box that contains the object, and that box is
            // larger than the mesh when the object is rotated.
            Bounds local = new Bounds(t.InverseTransformPoint(world.center), Vector3.zero);
            Vector3 ext = world.extents;
            for (int i = 0; i < 8; ++i)
            {
                // Bits 0, 1 and 2 of i choose the sign of the x, y and z extents, so i from 0 to 7
                // visits each corner exactly once.
                Vector3 corner = world.center + new Vector3((i & 1) != 0 ? ext.x : -ext.x, (i & 2) != 0 ? ext.y : -ext.y, (i & 4) != 0 ? ext.z : -ext.z);
                local.Encapsulate(t.InverseTransformPoint(corner));
            }
            return local;
        }
    }
}
