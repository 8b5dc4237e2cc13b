/*
 * Lets claws skip objects carrying an IgnoreClaw component, looked for on a collider's own object,
 * its parents, or the object of its attached rigidbody.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Marks an object that a claw does not grab.
    /// </summary>
    public class IgnoreClaw : MonoBehaviour
    {
        /// <summary>
        /// Returns if the given collider belongs to an object marked to be ignored by claws.
        /// </summary>
        static public bool IsColliderIgnorable(Collider inCollider)
        {
            if (inCollider.GetComponentInParent<IgnoreClaw>() != null)
                return true;

            // A collider without an attached rigidbody ends here with false.
            Rigidbody body = inCollider.attachedRigidbody;
            return body != null && body.GetComponent<IgnoreClaw>() != null;
        }
    }
}
