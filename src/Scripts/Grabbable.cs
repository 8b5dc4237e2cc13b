/*
 * Makes an object grabbable with the standard trigger. A hand that is empty and hovering with the
 * trigger held, or that presses the trigger while hovering, attaches the object with no attachment
 * flags, so the object is never parented and is instead moved every frame. While it is held, the
 * hand's update asks GrabbableBase for a target pose from every gripping hand and applies it.
 * Releasing the trigger detaches the object. Attaching hover-locks the hand on nothing; detaching
 * unlocks it, then either glides the anchor toward a hand that still holds the object or marks the
 * object as no longer held.
 */
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Unity adds an Interactable where one is missing, and the base class caches it for its
    /// interactable property.
    /// </summary>
    [RequireComponent(typeof(Interactable))]
    public class Grabbable : GrabbableBase, IHandHoverHandler
    {
        private void OnDisable()
        {
            // Stops the snap tween so it no longer writes the held anchor while the component is
            // off.
            m_SnapRoutine.Stop();
        }

        public override void AttachToHand(Hand inHand)
        {
            // Flags 0 clears every AttachmentFlags bit, so the hand neither parents, snaps nor
            // detaches other objects; HandAttachedUpdate positions the object instead.
            inHand.AttachObject(this.gameObject, 0);
        }

        public override void DetachFromHands()
        {
            // Only a held object asks its hands to let go, so disabling an object nobody holds
            // calls nothing.
            if (m_IsAttached)
            {
	            base.DetachFromHands();
            }
        }

        public void OnHandHoverBegin(Hand hand)
        {
            if (enabled && hand.GetStandardInteractionButton() && hand.isEmpty && !IsHandAttached(hand))
            {
	            AttachToHand(hand);
            }
        }
        public void HandHoverUpdate(Hand hand)
        {
            // The press edge is used, so this attaches even when the hand already holds something,
            // stacking this object on top.
            if (enabled && hand.GetStandardInteractionButtonDown() && !IsHandAttached(hand))
            {
	            AttachToHand(hand);
            }
        }
        public void OnHandHoverEnd(Hand hand)
        {
        }

        public override void OnAttachedToHand(Hand hand)
        {
	        m_SnapRoutine.Stop();
	        AddAttachedHand(hand);
	        m_IsAttached = true;
	        InvokePickUp(hand);
	        // Locks hover on no target, which ends hover callbacks on whatever the hand was
	        // pointing at while it grips this object.
	        hand.HoverLock(null);
        }

        public override void HandAttachedUpdate(Hand hand)
        {
            // On release, DetachObject runs OnDetachedFromHand at once, which can clear
            // m_IsAttached before the check below, so a dropped object is not moved this frame.
            if (!hand.GetStandardInteractionButton())
            {
	            hand.DetachObject(gameObject, false);
            }

            if (m_IsAttached)
            {
                Vector3 newPos;
                Quaternion newRot;
                GetTargetPositionAndRotation(out newPos, out newRot);

                UpdateRotationalAnchors(newRot);

                cachedTransform.SetPositionAndRotation(newPos, newRot);
            }
        }

        public override void OnDetachedFromHand(Hand inHand)
        {
	        RemoveAttachedHand(inHand);

	        // Count is taken after removal, so exactly one remaining hand means a two-handed grip
	        // became one-handed and the anchor tweens to that hand's grab point; any other count
	        // stops the tween and marks the object released.
	        if (m_AttachedHands.Count == 1)
	        {
                InvokeDetach(inHand);
		        inHand.HoverUnlock(null);
		        SnapToAnchor();
	        }
	        else
	        {
		        m_SnapRoutine.Stop();
                m_IsAttached = false;
                InvokeDetach(inHand);
		        inHand.HoverUnlock(null);
	        }
		}

        public override void OnHandFocusAcquired(Hand inHand)
        {
        }

        public override void OnHandFocusLost(Hand inHand)
        {
        }
    }
}
