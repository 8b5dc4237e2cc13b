/*
 * Detects physical collisions against robot parts and decides whether each one counts, working as
 * the robot-specific half of RSAbstractCollisionDetector. ValidateCollision turns a hit collider
 * into a TrackedColliderId that carries the zone, the collider, the robot's RSEntity and the Part
 * as its context. EvaluateInstantFilters reads that Part back out of the id to test its prefab id
 * and part type. EvaluateImpactFilters tests each Collision on its own: impulse strength, the
 * other body's spin and the collider's object name. Every filter must pass for the method to
 * return true.
 */
using System;
using BeauData;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using EasyBuildSystem.Features.Scripts.Core.Base.PropertySystem;
using EasyBuildSystem.Features.Scripts.Core.Base.Toolbox;
using static PhysicsUtil;
using Lorbetor.Properties;
using Lorbetor.Scripting.Filters;
using Lorbetor.Scripting.Tracking;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor.Scripting
{
    [RSComponent("robot-collision-detector"), AddComponentMenu("Scripting/Triggers/RS Robot Collision Detector")]
    public class RSRobotCollisionDetector : RSAbstractCollisionDetector
    {
        #region Inspector

        /// <summary>
        /// A closed, non-generic subclass gives the inspector a concrete [Serializable] type for
        /// filtering on PartType.
        /// </summary>
        [Serializable]
        private class PartTypeFilterParams : EnumFilterParams<PartType> { }

        [Header("Impact Filters")]

        [SerializeField, Tooltip("Filter by the collision impulse")]
        private FloatFilterParams m_ImpulseFilter = new FloatFilterParams();

        [SerializeField, Tooltip("Filter by the angular velocity of colliding object (only works if colliding object has a rigidbody)")]
        private FloatFilterParams m_AngularVelFilter = new FloatFilterParams();

        [SerializeField, Tooltip("Filter by the name of the collider")]
        private StringFilterParams m_ColliderNameFilter = new StringFilterParams();

        [Header("Entity Filters")]

        [SerializeField, Tooltip("Filter by the prefab name of the colliding part")]
        private StringFilterParams m_PartPrefabFilter = new StringFilterParams();

        [SerializeField, Tooltip("Filter by the type of the colliding part")]
        private PartTypeFilterParams m_PartTypeFilter = new PartTypeFilterParams();

        #endregion // Inspector

        protected override bool EvaluateInstantFilters(Collision inEntry, TrackedColliderId inId)
        {
            // Context holds the Part that ValidateCollision stored in the id, so this cast relies
            // on ids built there.
            Part part = (Part) inId.Context;
            if (UnityHelper.IsReferenceNull(part))
            {
                return false;
            }

            // The part's metadata id is what is compared against the prefab-name filter.
            if (!m_PartPrefabFilter.Evaluate(part.metadata.id))
            {
                return false;
            }

            if (!m_PartTypeFilter.Evaluate(part.partType))
            {
                return false;
            }

            return true;
        }

        protected override bool ValidateCollision(int inZoneIndex, Collision inCollision, out TrackedColliderId outObjectId)
        {
            // GetComponentInParent also searches the collider's ancestors, so a collider on a
            // child object still resolves to the Part above it.
            Part part = inCollision.collider.GetComponentInParent<Part>();
            if (UnityHelper.IsReferenceNull(part) || UnityHelper.IsReferenceNull(part.roBit))
            {
                outObjectId = default;
                return false;
            }

            // The entity is taken from the robot root (roBit), not the part, so every part of one
            // robot reports the same entity.
            RSEntity entity = (RSEntity) part.roBit.GetComponent<RSEntityProxy>();
            if (UnityHelper.IsReferenceNull(entity))
            {
                outObjectId = default;
                return false;
            }

            // The part goes in as the context that EvaluateInstantFilters later casts back.
            outObjectId = new TrackedColliderId(inZoneIndex, inCollision.collider, entity, part);
            return true;
        }

        protected override bool EvaluateImpactFilters(Collision inImpact)
        {
            if (!m_ImpulseFilter.Evaluate(inImpact.impulse.magnitude))
            {
                return false;
            }

            // Collision.rigidbody is null when the other collider has no rigidbody; the filter is
            // then given 0 instead of being skipped.
            if (!m_AngularVelFilter.Evaluate(inImpact.rigidbody ? (inImpact.rigidbody.angularVelocity.magnitude) : 0f))
            {
                return false;
            }

            // This is the name of the GameObject that owns the collider, which may be a child of
            // the part rather than the part itself.
            if (!m_ColliderNameFilter.Evaluate(inImpact.collider.gameObject.name))
            {
                return false;
            }

            return true;
        }
    } // class RSRobotCollisionDetector
} // namespace Scripting
