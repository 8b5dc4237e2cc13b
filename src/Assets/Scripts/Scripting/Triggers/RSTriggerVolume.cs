/*
 * Trigger volume that only admits colliders belonging to an RSEntity and gates them through
 * configurable filters. ValidateCollider rejects colliders without an entity.
 * EvaluateInstantFilters checks the name, prefab, group and entity filters for each candidate.
 * EvaluateContinuousFilter is called per filter type with a time step and drives a FilterSignal
 * for each tracked collider. A disabled continuous filter always activates its signal, so it never
 * holds an occupant back, and HasContinuousFilters reports whether any of them are enabled.
 */
using System;
using BeauRoutine;
using BeauUtil;
using Lorbetor.Scripting.Filters;
using Lorbetor.Scripting.Tracking;
using RuleScript;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor.Scripting
{
    [RSComponent("trigger-volume")]
    [AddComponentMenu("Scripting/Triggers/RS Trigger Volume")]
    public class RSTriggerVolume : RSAbstractTriggerVolume
    {
        #region State

        #region Serialized

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the field name m_NameFilter loading into
        /// this field.
        /// </summary>
        [Header("Enter Filters"), SerializeField, FormerlySerializedAs("m_NameFilter"), Tooltip("Filter by the name of the overlapping entity")]
        private StringFilterParams m_EntityNameFilter = new StringFilterParams();

        [SerializeField, Tooltip("Filter by the name of the overlapping collider")]
        private StringFilterParams m_ColliderNameFilter = new StringFilterParams();

        [SerializeField, Tooltip("Filter by the prefab name of the overlapping entity")]
        private StringFilterParams m_PrefabFilter = new StringFilterParams();

        [SerializeField, Tooltip("Filter by the group of the overlapping entity")]
        private GroupFilterParams m_GroupFilter = new GroupFilterParams();

        [SerializeField, Tooltip("Filter by an exact set of entities")]
        private EntityFilterParams m_EntityFilter = new EntityFilterParams();

        /// <summary>
        /// Unlike the enter filters above, which return a plain pass or fail, these take a time
        /// step and write into a FilterSignal through EvaluateContinuousFilter.
        /// </summary>
        [Header("Continuous Filters"), SerializeField, Tooltip("Filter by the speed of the overlapping rigidbody")]
        private FloatFilterParamsWithEnvelope m_SpeedFilter = new FloatFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by the angular speed of the overlapping rigidbody")]
        private FloatFilterParamsWithEnvelope m_AngularSpeedFilter = new FloatFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by the resting state of the overlapping rigidbody")]
        private BoolFilterParamsWithEnvelope m_RestingFilter = new BoolFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by the direction of the overlapping rigidbody")]
        private VectorAlignmentFilterParamsWithEnvelope m_DirectionFilter = new VectorAlignmentFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by the orientation of the overlapping collider")]
        private OrientationAlignmentFilterParamsWithEnvelope m_OrientationFilter = new OrientationAlignmentFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by the direction from this entity to the overlapping collider")]
        private VectorAlignmentFilterParamsWithEnvelope m_DirectionTowardsFilter = new VectorAlignmentFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by the distance between this entity and the overlapping collider")]
        private FloatFilterParamsWithEnvelope m_DistanceTowardsFilter = new FloatFilterParamsWithEnvelope();

        [SerializeField, Tooltip("Filter by whether or not the overlapping rigidbody is in contact with the robot")]
        private BoolFilterParamsWithEnvelope m_NotInContactWithRobotFilter = new BoolFilterParamsWithEnvelope();

        /// <summary>
        /// FormerlySerializedAs keeps values saved as m_TimeFilter loading here; in the Time case
        /// this filter is driven by elapsed time alone.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_TimeFilter"), Tooltip("Require the rigidbody to overlap for a specific number of seconds")]
        private DurationFilterParams m_DurationFilter = new DurationFilterParams();

        #endregion // Serialized

        #endregion // State

        #region Logic

        public override void OnInitialized()
        {
            base.OnInitialized();

            // Prewarms the inherited entity set's pools with the arguments 8 and 4, after base
            // initialization has run.
            m_EntitySet.PrewarmPools(8, 4);
        }

        protected override bool EvaluateInstantFilters(Collider inEntry, TrackedColliderId inId)
        {
            // The filters run in a fixed order, and the first failure rejects the collider and
            // skips the later checks, so all five must pass to return true.
            if (!m_EntityNameFilter.Evaluate(inId.Entity.Name))
                return false;

            if (!m_ColliderNameFilter.Evaluate(inEntry.gameObject.name))
                return false;

            if (!m_PrefabFilter.Evaluate(inId.Entity.Prefab))
                return false;

            if (!m_GroupFilter.Evaluate(inId.Entity.Group))
                return false;

            if (!m_EntityFilter.Evaluate(inId.Entity))
                return false;

            return true;
        }

        protected override void EvaluateContinuousFilter(TrackedColliderId inObject, ContinuousFilterType inFilterType, ref FilterSignal ioSignal, float inDeltaTime)
        {
            // Every branch leaves ioSignal set. An enabled filter writes it through its own
            // Evaluate, while a disabled filter or an unknown type activates it so that it does
            // not block.
            switch(inFilterType)
            {
                #region Physics

                case ContinuousFilterType.Physics_Speed:
                    {
                        if (!m_SpeedFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        // With no rigidbody the speed is taken as 0, so an enabled speed filter
                        // still evaluates a value instead of being skipped.
                        float speed = 0;
                        if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                        {
                            Vector3 velocity = inObject.Rigidbody.velocity;
                            speed = velocity.magnitude;
                        }

                        m_SpeedFilter.Evaluate(speed, ref ioSignal, inDeltaTime);
                        break;
                    }

                case ContinuousFilterType.Physics_AngularSpeed:
                    {
                        if (!m_AngularSpeedFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        // Same fallback as the speed case: the angular speed is 0 when there is no
                        // rigidbody.
                        float speed = 0;
                        if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                        {
                            Vector3 angularVelocity = inObject.Rigidbody.angularVelocity;
                            speed = angularVelocity.magnitude;
                        }

                        m_AngularSpeedFilter.Evaluate(speed, ref ioSignal, inDeltaTime);
                        break;
                    }

                case ContinuousFilterType.Physics_Resting:
                    {
                        if (!m_RestingFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        // A collider without a rigidbody counts as resting; otherwise the
                        // rigidbody's sleep state decides.
                        bool bResting = true;
                        if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                            bResting = inObject.Rigidbody.IsSleeping();

                        m_RestingFilter.Evaluate(bResting, ref ioSignal, inDeltaTime);
                        break;
                    }

                case ContinuousFilterType.Physics_Direction:
                    {
                        if (!m_DirectionFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        Vector3 velocity = default(Vector3);
                        if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                        {
                            velocity = inObject.Rigidbody.velocity;
                            // A squared speed of 0.02 or less, which is a speed of about 0.14
                            // units per second, is treated as having no direction of travel. In
                            // that case the signal is deactivated using the filter's decay and the
                            // alignment test is skipped.
                            if (velocity.sqrMagnitude <= 0.02f)
                            {
                                ioSignal.Deactivate(m_DirectionFilter.Envelope.Decay, inDeltaTime);
                                break;
                            }

                            m_DirectionFilter.Evaluate(velocity, ref ioSignal, inDeltaTime);
                        }
                        else
                        {
                            // Without a rigidbody there is no velocity, so the collider's forward
                            // axis is used as the direction instead.
                            velocity = inObject.Collider.transform.forward;
                            m_DirectionFilter.Evaluate(velocity, ref ioSignal, inDeltaTime);
                        }
                        break;
                    }

                case ContinuousFilterType.Physics_RobotContact:
                    {
                        if (!m_NotInContactWithRobotFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        // A missing robot contact reference counts as not in contact, so the
                        // filter receives true in that case.
                        bool bInContact = false;
                        if (!UnityHelper.IsReferenceNull(inObject.RobotContact))
                            bInContact = inObject.RobotContact.InContact();

                        m_NotInContactWithRobotFilter.Evaluate(!bInContact, ref ioSignal, inDeltaTime);
                        break;
                    }

                #endregion // Physics

                #region Transform

                case ContinuousFilterType.Transform_Orientation:
                    {
                        if (!m_OrientationFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        // Uses the collider's own transform, so a child collider is judged by its
                        // own orientation rather than by its parent's.
                        Transform transform = inObject.Collider.transform;
                        m_OrientationFilter.Evaluate(transform, ref ioSignal, inDeltaTime);
                        break;
                    }

                case ContinuousFilterType.Transform_DirectionTo:
                    {
                        if (!m_DirectionTowardsFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        Vector3 objectPos;
                        // The rigidbody's world center of mass is used as the object's position
                        // when there is one; otherwise the collider's transform position is used.
                        if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                            objectPos = inObject.Rigidbody.worldCenterOfMass;
                        else
                            objectPos = inObject.Collider.transform.position;

                        // Points from this volume toward the object. Normalize leaves a zero
                        // vector if the two positions coincide.
                        Vector3 dirTo = objectPos - transform.position;
                        dirTo.Normalize();

                        m_DirectionTowardsFilter.Evaluate(dirTo, ref ioSignal, inDeltaTime);
                        break;
                    }

                case ContinuousFilterType.Transform_DistanceTo:
                    {
                        if (!m_DistanceTowardsFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        Vector3 objectPos;
                        if (!UnityHelper.IsReferenceNull(inObject.Rigidbody))
                            objectPos = inObject.Rigidbody.worldCenterOfMass;
                        else
                            objectPos = inObject.Collider.transform.position;

                        // The direction is reversed compared with the previous case, but only its
                        // length is used, so the result is the same: a volume at (0,0,0) and an
                        // object at (3,4,0) give a distance of 5.
                        Vector3 dirTo = transform.position - objectPos;
                        float distance = dirTo.magnitude;

                        m_DistanceTowardsFilter.Evaluate(distance, ref ioSignal, inDeltaTime);
                        break;
                    }

                #endregion // Transform

                #region Misc

                case ContinuousFilterType.Time:
                    {
                        if (!m_DurationFilter.Enabled)
                        {
                            ioSignal.Activate();
                            break;
                        }

                        // The duration filter takes no sampled value, only the time step.
                        m_DurationFilter.Evaluate(ref ioSignal, inDeltaTime);
                        break;
                    }

                #endregion // Misc

                default:
                    {
                        ioSignal.Activate();
                        break;
                    }
            }
        }

        protected override bool HasContinuousFilters()
        {
            // True when any continuous filter is enabled; a disabled filter would only activate
            // its signal anyway.
            return m_SpeedFilter.Enabled
                || m_AngularSpeedFilter.Enabled
                || m_RestingFilter.Enabled
                || m_DirectionFilter.Enabled
                || m_NotInContactWithRobotFilter.Enabled
                || m_OrientationFilter.Enabled
                || m_DirectionFilter.Enabled
                || m_OrientationFilter.Enabled
                || m_DirectionTowardsFilter.Enabled
                || m_DistanceTowardsFilter.Enabled
                || m_DurationFilter.Enabled;
        }

        protected override bool ValidateCollider(int inZoneIndex, Collider inCollider, out TrackedColliderId outObjectId)
        {
            // Colliders that do not resolve to an RSEntity are rejected, and outObjectId is left
            // at its default.
            RSEntity entity = RSEntity.Find(inCollider);
            if (UnityHelper.IsReferenceNull(entity))
            {
                outObjectId = default(TrackedColliderId);
                return false;
            }

            // Records the zone index, collider and entity; the last constructor argument is passed
            // as null.
            outObjectId = new TrackedColliderId(inZoneIndex, inCollider, entity, null);
            return true;
        }

        protected override int GetInitialOccupantCapacity()
        {
            // Fixed starting capacity for the occupant collection, reported to the base class.
            return 32;
        }

        #endregion // Logic
    }
}
