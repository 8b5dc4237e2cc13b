/*
 * Keeps a grabbable tag returning to the parent and local pose it had at startup. Start records
 * the parent, local position and local rotation, then calls ResetParent to snap back to them, and
 * OnEnable repeats that snap once those values exist. When a hand lets go, the detach callback
 * reparents the tag under the recorded parent, and the other hand callbacks do nothing.
 */
using UnityEngine;

namespace Lorbetor
{
    public class FundingTag : MonoBehaviour, IHandAttachHandler
    {
        private GameObject _originalParent;
        private Vector3 _originalPosition;
        private Quaternion _originalRotation;
        private void Start()
        {
            _originalParent = gameObject.transform.parent.gameObject;
            _originalPosition = transform.localPosition;
            _originalRotation = transform.localRotation;
            ResetParent();
        }

        private void OnEnable()
        {
            // This is skipped on the first enable, which runs before Start has recorded the
            // parent, so only later re-enables reset the pose.
            if (_originalParent)
            {
                ResetParent();
            }
        }

        public void ResetParent()
        {
            // Hands are released and both velocities are cleared first, so the rigidbody does not
            // carry motion from a throw into the restored pose.
            GetComponent<Grabbable>().DetachFromHands();
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            GetComponentInChildren<Collider>().enabled = false; // temporarily disable our collider while we position, otherwise we have a physics problem
            if (_originalParent)
            {
                transform.SetParent(_originalParent.transform);
            }

            transform.localPosition = _originalPosition;
            transform.localRotation = _originalRotation;
            GetComponentInChildren<Collider>().enabled = true;
        }

        public void OnDetachedFromHand(Hand hand)
        {
            transform.SetParent(_originalParent.transform);
        }

        public void OnAttachedToHand(Hand inHand)
        {

        }

        public void HandAttachedUpdate(Hand inHand)
        {

        }
        
        public void OnHandFocusAcquired(Hand inHand)
        {

        }

        public void OnHandFocusLost(Hand inHand)
        {

        }
    }
}
