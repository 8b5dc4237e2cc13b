/*
 * Trigger volume that tracks which Attachables are inside it and holds at most one of them. Enter
 * and exit events are counted per Attachable, since one object may have several colliders, and
 * only the first entry and last exit update the Attachable's hover list and raise onObjectEnter or
 * onObjectExit. Attachable calls TryAttachObject when dropped inside and TryDetachObject when
 * picked up, while ForgetObject and ForgetHover drop references without events. Disabling the zone
 * clears the hover state on both sides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A trigger volume that holds one Attachable: an object let go inside it is attached to it.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class AttachZone : MonoBehaviour
    {
        [SerializeField, Tooltip("Largest size of an object held in this zone; larger objects shrink to it.")]
        private float m_HoldSize = 0.3f;

        /// <summary>
        /// For each Attachable, how many of its colliders are inside; a key exists only while that
        /// count is at least one.
        /// </summary>
        private readonly Dictionary<Attachable, int> m_HoverCounts = new Dictionary<Attachable, int>();

        public delegate void AttachDelegate(Attachable inAttachable);
        public delegate void DetachDelegate(Attachable inAttachable, Hand inHand);

        public event AttachDelegate onAttachObject;
        public event DetachDelegate onDetachObject;
        public event AttachDelegate onObjectEnter;
        public event AttachDelegate onObjectExit;

        /// <summary>
        /// Decides if an object may be attached. Anything may be when null.
        /// </summary>
        public Func<Attachable, bool> canAttachDelegate;

        /// <summary>
        /// Object held by the zone.
        /// </summary>
        public Attachable attachedObject { get; private set; }

        /// <summary>
        /// Number of objects inside the zone.
        /// </summary>
        public int hoverObjectCount { get { return m_HoverCounts.Count; } }

        /// <summary>
        /// Largest size of a held object.
        /// </summary>
        public float holdSize { get { return m_HoldSize; } }

        /// <summary>
        /// Attaches the given object, if the zone is free and accepts it.
        /// </summary>
        public bool TryAttachObject(Attachable inAttachable)
        {
            // Fails when the zone is disabled, the object is null or destroyed, or anything is
            // already held, even the same object again.
            if (!enabled || !inAttachable || attachedObject)
                return false;

            // The delegate is asked only after those checks, so it sees only objects that could
            // otherwise attach.
            if (canAttachDelegate != null && !canAttachDelegate(inAttachable))
                return false;

            // The slot is filled before SetAttached and the event, so their handlers see the zone
            // already holding the object.
            attachedObject = inAttachable;
            inAttachable.SetAttached(this);
            if (onAttachObject != null)
                onAttachObject(inAttachable);
            return true;
        }

        /// <summary>
        /// Lets go of the held object. The hand is the one taking it out, if any.
        /// </summary>
        public bool TryDetachObject(Hand inHand)
        {
            Attachable attached = attachedObject;
            // ReferenceEquals rather than the Unity check, so a destroyed held object still frees
            // the slot.
            if (ReferenceEquals(attached, null))
                return false;

            attachedObject = null;
            // A destroyed object gets no SetDetached and no onDetachObject; only the slot is
            // cleared.
            if (attached)
            {
                attached.SetDetached(this);
                if (onDetachObject != null)
                    onDetachObject(attached, inHand);
            }
            return true;
        }

        /// <summary>
        /// Drops every reference to the object, telling no one.
        /// </summary>
        internal void ForgetObject(Attachable inAttachable)
        {
            // Clears the slot only if it holds this exact object; the Attachable's own activeZone
            // is left to the caller.
            if (ReferenceEquals(attachedObject, inAttachable))
                attachedObject = null;
            ForgetHover(inAttachable);
        }

        /// <summary>
        /// Forgets that the object is inside the zone, telling no one; a held object stays held.
        /// </summary>
        internal void ForgetHover(Attachable inAttachable)
        {
            // Drops the whole count at once, so later exits for this object are ignored and a
            // re-entry starts again from zero.
            m_HoverCounts.Remove(inAttachable);
        }

        private void OnDisable()
        {
            // Tells each live object it is no longer inside, skipping destroyed ones;
            // attachedObject is untouched, so a held object stays held.
            foreach (var attachable in new List<Attachable>(m_HoverCounts.Keys))
            {
                if (attachable)
                    attachable.RemoveHoverZone(this);
            }
            m_HoverCounts.Clear();
        }

        private void OnTriggerEnter(Collider other)
        {
            Attachable attachable = FindAttachable(other);
            // Disabled Attachables aren't counted; if one is enabled while inside, its later exit
            // finds no count and is ignored.
            if (!attachable || !attachable.enabled)
                return;

            int count;
            // TryGetValue leaves count at 0 for a new object, so the first collider makes it 1 and
            // fires enter; a second collider makes it 2 and fires nothing.
            m_HoverCounts.TryGetValue(attachable, out count);
            m_HoverCounts[attachable] = count + 1;
            if (count == 0)
            {
                attachable.AddHoverZone(this);
                if (onObjectEnter != null)
                    onObjectEnter(attachable);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            Attachable attachable = FindAttachable(other);
            int count;
            // Exits of objects never counted, or already forgotten, are ignored.
            if (!attachable || !m_HoverCounts.TryGetValue(attachable, out count))
                return;

            // Other colliders of the object are still inside, so it hasn't left.
            if (count > 1)
            {
                m_HoverCounts[attachable] = count - 1;
                return;
            }

            // The last collider has left: drop the entry, then tell the object and the listeners;
            // leaving doesn't detach a held object.
            m_HoverCounts.Remove(attachable);
            attachable.RemoveHoverZone(this);
            if (onObjectExit != null)
                onObjectExit(attachable);
        }

        static private Attachable FindAttachable(Collider inCollider)
        {
            // Prefers an Attachable on the collider's rigidbody, then the nearest one up the
            // hierarchy, as for a collider on a child of a rigidbody without one.
            Rigidbody body = inCollider.attachedRigidbody;
            Attachable attachable = body ? body.GetComponent<Attachable>() : null;
            if (!attachable)
                attachable = inCollider.GetComponentInParent<Attachable>();
            return attachable;
        }
    }
}
