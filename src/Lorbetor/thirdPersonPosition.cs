/*
 * A grabbable that keeps a line renderer's second point on itself. On release, it snaps to its
 * anchor if one hand remains, or returns to the parent it had at Start once no hands remain.
 */
using UnityEngine;

namespace Lorbetor {
    public class thirdPersonPosition : Grabbable {
        public LineRenderer line;
        private Transform _parent;

        private void Start() {
            _parent = transform.parent;
        }

        private void Update() {
            // The position is converted into the line's local space before it is set.
            line.SetPosition(1, line.transform.InverseTransformPoint(transform.position));
        }

        public override void OnDetachedFromHand( Hand inHand )
        {
            RemoveAttachedHand(inHand);

            // The count is checked after the hand is removed, so a count of 1 means another hand
            // still holds the object.
            if (m_AttachedHands.Count == 1)
            {
                InvokeDetach(inHand);
                inHand.HoverUnlock(null);
                SnapToAnchor();
            }
            else {

                m_SnapRoutine.Stop();
                m_IsAttached = false;

                InvokeDetach(inHand);
                inHand.HoverUnlock(null);
                if (m_AttachedHands.Count == 0) {
                    transform.SetParent(_parent);
                }
            }
        }
    }
}
