/*
 * Object that goes into an AttachZone when let go inside one and comes out when grabbed. It
 * subscribes once to its grabbable's pick-up and drop events: a pick-up detaches it from its
 * active zone, and a drop with no hand still holding it tries the zones it is inside, most
 * recently entered first, until one accepts. The zones maintain its hover list through
 * AddHoverZone and RemoveHoverZone and its activeZone through SetAttached and SetDetached, and
 * subclasses react through OnAttached and OnDetached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// An object that is put in an AttachZone by letting go of it inside the zone, and taken out by grabbing it again.
    /// </summary>
    public class Attachable : MonoBehaviour
    {
        [SerializeField]
        private GrabbableBase m_Grabbable;

        private readonly List<AttachZone> m_HoverZones = new List<AttachZone>(2);
        /// <summary>
        /// The grabbable whose events are subscribed, kept so OnDestroy removes the handlers from
        /// that same object.
        /// </summary>
        private GrabbableBase m_ListeningTo;

        /// <summary>
        /// Grabbable that carries this object.
        /// </summary>
        public GrabbableBase grabbable
        {
            get
            {
                // Looks up a component only when the field was never assigned; a destroyed
                // reference isn't replaced.
                if (ReferenceEquals(m_Grabbable, null))
                    m_Grabbable = GetComponent<GrabbableBase>();
                return m_Grabbable;
            }
        }

        /// <summary>
        /// Zone this object is attached to, if any.
        /// </summary>
        public AttachZone activeZone { get; private set; }

        /// <summary>
        /// Zones this object is inside of.
        /// </summary>
        public IReadOnlyList<AttachZone> hoverZones { get { return m_HoverZones; } }

        // listens from its first enable to its destruction (ignoring the grabbable while disabled), so that it keeps its place
        // ahead of the components after it: a Robot's drop must find it already in the zone it was let go in
        protected virtual void OnEnable()
        {
            GrabbableBase g = grabbable;
            // Subscribes once per grabbable, so re-enabling doesn't add the handlers twice; the
            // enabled checks in the handlers take the place of unsubscribing.
            if (g && !ReferenceEquals(m_ListeningTo, g))
            {
                g.onPickUp += OnPickedUp;
                g.onDrop += OnDropped;
                m_ListeningTo = g;
            }
        }

        protected virtual void OnDestroy()
        {
            // ReferenceEquals, so the handlers are removed even from a destroyed grabbable.
            if (!ReferenceEquals(m_ListeningTo, null))
            {
                m_ListeningTo.onPickUp -= OnPickedUp;
                m_ListeningTo.onDrop -= OnDropped;
                m_ListeningTo = null;
            }
        }

        protected virtual void OnDisable()
        {
            // Tells each live zone to forget this object, so no zone keeps counting it while it is
            // disabled; activeZone is kept.
            for (int i = m_HoverZones.Count - 1; i >= 0; --i)
            {
                if (m_HoverZones[i])
                    m_HoverZones[i].ForgetHover(this);
            }
            m_HoverZones.Clear();
        }

        internal void AddHoverZone(AttachZone inZone)
        {
            // Guards against adding the same zone twice.
            if (!m_HoverZones.Contains(inZone))
                m_HoverZones.Add(inZone);
        }

        internal void RemoveHoverZone(AttachZone inZone)
        {
            m_HoverZones.Remove(inZone);
        }

        internal void SetAttached(AttachZone inZone)
        {
            activeZone = inZone;
            OnAttached(inZone);
        }

        internal void SetDetached(AttachZone inZone)
        {
            // Clears activeZone only if it is this zone; OnDetached runs either way.
            if (activeZone == inZone)
                activeZone = null;
            OnDetached(inZone);
        }

        /// <summary>
        /// Called after the object is put in a zone.
        /// </summary>
        protected virtual void OnAttached(AttachZone inZone)
        {
        }

        /// <summary>
        /// Called after the object is taken out of a zone.
        /// </summary>
        protected virtual void OnDetached(AttachZone inZone)
        {
        }

        /// <summary>
        /// Leaves the active zone without telling its listeners.
        /// </summary>
        protected void ReleaseZoneSilently()
        {
            // activeZone is cleared even when the zone is already destroyed.
            if (activeZone)
                activeZone.ForgetObject(this);
            activeZone = null;
        }

        private void OnPickedUp(Hand inHand)
        {
            // The zone's TryDetachObject calls back SetDetached, which clears activeZone.
            if (enabled && activeZone)
                activeZone.TryDetachObject(inHand);
        }

        private void OnDropped(Hand inHand)
        {
            // Skips when disabled, already in a zone, or still held by another hand, as when let
            // go by one of two hands.
            if (!enabled || activeZone || grabbable.attachedHandCount > 0)
                return;

            // Most recently entered zone first; the first to accept wins, and its TryAttachObject
            // sets activeZone through SetAttached.
            for (int i = m_HoverZones.Count - 1; i >= 0; --i)
            {
                AttachZone zone = m_HoverZones[i];
                if (zone && zone.TryAttachObject(this))
                    return;
            }
        }
    }
}
