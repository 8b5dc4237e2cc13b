/*
 * Captures a rigidbody's pose in world or local space so that Reset can put it back later and
 * Activate can hand the body to the simulation; the constructor takes the snapshot at once.
 */
using UnityEngine;


namespace Lorbetor {
    public struct RigidbodyState
    {
        public Rigidbody rigidbody;
        Vector3 position;
        Quaternion rotation;
        bool worldSpace;
        public RigidbodyState(Rigidbody inRB, bool inWorldSpace)
        {
            rigidbody = inRB;
            worldSpace = inWorldSpace;
            position = Vector3.zero;
            rotation = Quaternion.identity;
            // A struct constructor must assign every field before it calls an instance method,
            // which is why position and rotation get defaults before Pull.
            Pull();
        }

        /// <summary>
        /// Because this is a struct, calling Pull on a copy, such as a List element read through
        /// its indexer, leaves the stored snapshot unchanged.
        /// </summary>
        public void Pull()
        {
            Transform transform = rigidbody.transform;
            if (worldSpace)
            {
                position = transform.position;
                rotation = transform.rotation;
            }
            else
            {
                position = transform.localPosition;
                rotation = transform.localRotation;
            }
        }

        public void Reset()
        {
            // The body is left kinematic with zero velocity; only Activate hands it back to
            // physics.
            rigidbody.isKinematic = true;
            Transform transform = rigidbody.transform;
            if (worldSpace)
            {
                transform.SetPositionAndRotation(position, rotation);
            }
            else
            {
                transform.localPosition = position;
                transform.localRotation = rotation;
            }

            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.velocity = Vector3.zero;
        }

        public void Activate(bool inbStartKinematic = false, bool inbWakeUp = false)
        {
            rigidbody.isKinematic = inbStartKinematic;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.velocity = Vector3.zero;

            if (inbWakeUp)
                rigidbody.WakeUp();
            else
                rigidbody.Sleep();
        }
    }
}
