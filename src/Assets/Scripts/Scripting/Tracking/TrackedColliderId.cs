/*
 * Identifies one collider in one zone, together with its rigidbody, entity, contact detector and
 * optional context, all resolved once at construction. Equals compares by reference. ShouldTrack
 * tells whether the collider is still worth following.
 */
using BeauUtil;
using UnityEngine;

namespace Lorbetor.Scripting.Tracking
{
    /// <summary>
    /// Trakced Collider identifier.
    /// </summary>
    public struct TrackedColliderId : System.IEquatable<TrackedColliderId>
    {
        public readonly int ZoneId;
        public readonly Collider Collider;
        public readonly Rigidbody Rigidbody;
        public readonly RSEntity Entity;
        public readonly RobotContactDetector RobotContact;
        public readonly object Context;

        public TrackedColliderId(int inZoneId, Collider inCollider, object inContext = null)
        {
            ZoneId = inZoneId;
            Collider = inCollider;
            // Rigidbody and contact detector are looked up from the collider here. They are
            // readonly and not refreshed if the collider later joins another body.
            Rigidbody = !UnityHelper.IsReferenceNull(inCollider) ? inCollider.attachedRigidbody : null;
            RobotContact = !UnityHelper.IsReferenceNull(Rigidbody) ? Rigidbody.GetComponent<RobotContactDetector>() : null;
            // This overload finds the entity from the collider; the other overload takes it from
            // the caller.
            Entity = !UnityHelper.IsReferenceNull(inCollider) ? RSEntity.Find(inCollider) : null;
            Context = inContext;
        }

        public TrackedColliderId(int inZoneId, Collider inCollider, RSEntity inEntity, object inContext = null)
        {
            ZoneId = inZoneId;
            Collider = inCollider;
            Rigidbody = !UnityHelper.IsReferenceNull(inCollider) ? inCollider.attachedRigidbody : null;
            RobotContact = !UnityHelper.IsReferenceNull(Rigidbody) ? Rigidbody.GetComponent<RobotContactDetector>() : null;
            Entity = inEntity;
            Context = inContext;
        }

        public bool Equals(TrackedColliderId other)
        {
            // Zone, collider, rigidbody and entity compare by reference. Context uses the object
            // == operator, which is reference equality, so two boxes of the same value differ.
            // RobotContact is not compared.
            return ZoneId == other.ZoneId && ReferenceEquals(Collider, other.Collider) && ReferenceEquals(Rigidbody, other.Rigidbody) && ReferenceEquals(Entity, other.Entity) && Context == other.Context;
        }

        public bool ShouldTrack()
        {
            bool colliderValid = !UnityHelper.IsReferenceNull(Collider);
            bool rbValid = !UnityHelper.IsReferenceNull(Rigidbody);
            bool entityValid = !UnityHelper.IsReferenceNull(Entity);
            // An id with no collider, rigidbody or entity, such as the default value, is never
            // tracked.
            if (!colliderValid && !rbValid && !entityValid)
            {
                return false;
            }
            // Each reference that was set must still pass its bool check and be active: active in
            // the hierarchy for the collider and rigidbody, and IsActive for the entity. Unity's
            // bool check fails for destroyed colliders and rigidbodies. Unset references are
            // skipped.
            if (colliderValid)
            {
                if (!Collider || !Collider.gameObject.activeInHierarchy)
                {
                    return false;
                }
            }
            if (rbValid)
            {
                if (!Rigidbody || !Rigidbody.gameObject.activeInHierarchy)
                {
                    return false;
                }
            }
            if (entityValid)
            {
                if (!Entity || !Entity.IsActive())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
