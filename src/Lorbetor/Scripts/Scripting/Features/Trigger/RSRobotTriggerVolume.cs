/*
 * Specializes the abstract trigger volume so that it tracks robot parts overlapping its zones.
 * ValidateCollider accepts only non-trigger colliders that belong to a Part on a robot with an
 * entity proxy, and it stores the Part as the id's context. EvaluateInstantFilters checks prefab
 * id and part type once, on entry. EvaluateContinuousFilter runs on every update for each filter
 * type, feeding speed, angular speed or elapsed time into a FilterSignal. A disabled or unhandled
 * filter always activates its signal, so only enabled filters can hold an entity back.
 * HasContinuousFilters tells the base whether any per-update evaluation is needed at all.
 */
using System;
using BeauData;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using static PhysicsUtil;
using Lorbetor.Properties;
using Lorbetor.Scripting.Filters;
using Lorbetor.Scripting.Tracking;
using RuleScript;
using RuleScript.Data;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor.Scripting
{
    [RSComponent("robot-trigger-volume"), AddComponentMenu("Scripting/Triggers/RS Robot Trigger Volume")]
    public class RSRobotTriggerVolume : RSAbstractTriggerVolume
    {
        #region Types

        /// <summary>
        /// A concrete serializable subclass, so the PartType enum filter can be edited in the
        /// inspector.
        /// </summary>
        [Serializable]
        private class PartTypeFilterParams : EnumFilterParams<PartType> { }

        #endregion // Types

        #region Inspector

        [Header("Enter Filters")]

        [SerializeField, Tooltip("Filter by the prefab name of the overlapping part")]
        private StringFilterParams m_PartPrefabFilter = new StringFilterParams();

        [SerializeField, Tooltip("Filter by the type of the overlapping part")]
        private PartTypeFilterParams m_PartTypeFilter = new PartTypeFilterParams();

        [Header("Continuous Filters")]

        [SerializeField, Tooltip("Filter by the speed of the overlapping rigidbody")]
        private FloatFilterParamsWithEnvelope m_SpeedFilter = new FloatFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by the angular speed of the overlapping rigidbody")]
        private FloatFilterParamsWithEnvelope m_AngularSpeedFilter = new FloatFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Require the rigidbody to overlap for a specific number of seconds")]
        private DurationFilterParams m_DurationFilter = new DurationFilterParams();

        #endregion // Inspector

        /// <summary>
        /// base.OnInitialized is what creates m_EntitySet, so the prewarm call must come after it.
        /// </summary>
        public override void OnInitialized()
        {
            base.OnInitialized();
            m_EntitySet.PrewarmPools(128, 1);
        }

        #region Overrides

        protected override bool EvaluateInstantFilters(Collider inEntry, TrackedColliderId inId)
        {
            Part part = (Part) inId.Context;
            if (UnityHelper.IsReferenceNull(part))
            {
                return false;
            }

            // The null-conditional hands the filter null when a part has no metadata, instead of
            // throwing.
            if (!m_PartPrefabFilter.Evaluate(part.metadata?.id))
            {
                return false;
            }

            if (!m_PartTypeFilter.Evaluate(part.partType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called through the entity set's configuration, with the filter index cast to
        /// ContinuousFilterType; this method may only activate or adjust ioSignal, never remove the
        /// entity itself.
        /// </summary>
        protected override void EvaluateContinuousFilter(TrackedColliderId inObject, ContinuousFilterType inFilterType, ref FilterSignal ioSignal, float inDeltaTime)
        {
            switch(inFilterType)
            {
                case ContinuousFilterType.Physics_Speed:
                    // A disabled filter activates the signal at once, so it never blocks an
                    // entity.
                    if (!m_SpeedFilter.Enabled)
                    {
                        ioSignal.Activate();
                        break;
                    }

                    float speed = 0;
                    // An object without a rigidbody is measured as speed 0.
                    if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                        speed = inObject.Rigidbody.velocity.magnitude;
                    // The elapsed time is passed along with the measurement, so the filter's
                    // evaluation can depend on how long a value has held.
                    m_SpeedFilter.Evaluate(speed, ref ioSignal, inDeltaTime);
                    break;

                case ContinuousFilterType.Physics_AngularSpeed:
                    if (!m_AngularSpeedFilter.Enabled)
                    {
                        ioSignal.Activate();
                        break;
                    }

                    float angularSpeed = 0;
                    if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                        angularSpeed = inObject.Rigidbody.angularVelocity.magnitude;
                    m_AngularSpeedFilter.Evaluate(angularSpeed, ref ioSignal, inDeltaTime);
                    break;

                // The duration filter reads no object state; it only accumulates inDeltaTime into
                // the signal.
                case ContinuousFilterType.Time:
                    if (!m_DurationFilter.Enabled)
                    {
                        ioSignal.Activate();
                        break;
                    }

                    m_DurationFilter.Evaluate(ref ioSignal, inDeltaTime);
                    break;

                // Types this class doesn't handle, such as Physics_Direction or
                // Transform_DistanceTo, always pass.
                default:
                    ioSignal.Activate();
                    break;
            }
        }

        /// <summary>
        /// The base caches this result in OnInitialized and CacheRefs, so toggling Enabled at any
        /// other time has no effect until the next recache.
        /// </summary>
        protected override bool HasContinuousFilters()
        {
            return m_SpeedFilter.Enabled || m_AngularSpeedFilter.Enabled || m_DurationFilter.Enabled;
        }

        protected override bool ValidateCollider(int inZoneIndex, Collider inCollider, out TrackedColliderId outObjectId)
        {
            Part part = inCollider.GetComponentInParent<Part>();
            // Trigger colliders are rejected, so only solid part colliders register; a part's own
            // sensor volumes overlapping this zone are ignored.
            if (UnityHelper.IsReferenceNull(part) || UnityHelper.IsReferenceNull(part.roBit) || inCollider.isTrigger)
            {
                outObjectId = default;
                return false;
            }

            // As in entry filtering, the entity comes from the robot root, so all parts of one
            // robot map to one entity.
            RSEntity entity = (RSEntity) part.roBit.GetComponent<RSEntityProxy>();
            if (UnityHelper.IsReferenceNull(entity))
            {
                outObjectId = default;
                return false;
            }

            outObjectId = new TrackedColliderId(inZoneIndex, inCollider, entity, part);
            return true;
        }

        /// <summary>
        /// Sized to match the 128 used in the prewarm call; the base passes it to each zone
        /// listener as its initial occupant capacity.
        /// </summary>
        protected override int GetInitialOccupantCapacity()
        {
            return 128;
        }

        #endregion // Overrides
    } // class RSRobotTriggerVolume
} // namespace Scripting
