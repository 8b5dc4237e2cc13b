/*
 * Grab handle that redirects hands to another grabbable. Every route in, whether AttachToHand, a
 * hand attaching the handle itself, or an empty hand pressing the interaction button while
 * hovering, ends in ForceAttach, which raises onAttach and then attaches the target grabbable to
 * the hand. With no target set, hovering and AttachToHand do nothing, and a hand that takes the
 * handle keeps it.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A handle that hands grab in place of another grabbable: grabbing a part grabs its robot.
    /// </summary>
    public class AttachGrabbable : GrabbableBase, IHandHoverHandler
    {
        [SerializeField]
        private GrabbableBase m_Grabbable;

        public delegate void AttachDelegate(AttachGrabbable inAttach, Hand inHand);

        /// <summary>
        /// Called when a hand grabs through this handle, before the grabbable is attached.
        /// </summary>
        public event AttachDelegate onAttach;

        /// <summary>
        /// Grabbable attached to the hand in place of this.
        /// </summary>
        public GrabbableBase grabbable
        {
            get { return m_Grabbable; }
            set { m_Grabbable = value; }
        }

        /// <summary>
        /// Attaches the grabbable to the given hand, as if the hand grabbed this handle.
        /// </summary>
        public void ForceAttach(Hand inHand)
        {
            // ReferenceEquals catches a never-assigned field and the Unity bool check a destroyed
            // one; either way nothing is raised or attached.
            if (!inHand || ReferenceEquals(m_Grabbable, null) || !m_Grabbable)
                return;

            // Listeners run before the attach, so they can prepare the target first.
            if (onAttach != null)
                onAttach(this, inHand);
            m_Grabbable.AttachToHand(inHand);
        }

        #region GrabbableBase

        public override void AttachToHand(Hand inHand)
        {
            // Redirects instead of attaching the handle itself.
            ForceAttach(inHand);
        }

        public override void OnAttachedToHand(Hand inHand)
        {
            // the hand took this handle itself: give it the grabbable instead (if none, as for a singleton part, the hand keeps what it took)
            if (ReferenceEquals(m_Grabbable, null) || !m_Grabbable)
                return;
            // Releases the handle before attaching the target, so the hand doesn't hold both.
            inHand.DetachObject(gameObject, false);
            ForceAttach(inHand);
        }

        public override void OnDetachedFromHand(Hand inHand)
        {
        }

        public override void HandAttachedUpdate(Hand inHand)
        {
        }

        public override void OnHandFocusAcquired(Hand inHand)
        {
        }

        public override void OnHandFocusLost(Hand inHand)
        {
        }

        #endregion // GrabbableBase

        #region IHandHoverHandler

        void IHandHoverHandler.OnHandHoverBegin(Hand inHand)
        {
        }

        void IHandHoverHandler.HandHoverUpdate(Hand inHand)
        {
            // Attaches only for an enabled handle, an empty hand and the interaction button
            // reporting down; a full hand is ignored.
            if (enabled && inHand.isEmpty && inHand.GetStandardInteractionButtonDown())
                ForceAttach(inHand);
        }

        void IHandHoverHandler.OnHandHoverEnd(Hand inHand)
        {
        }

        #endregion // IHandHoverHandler
    }
}
