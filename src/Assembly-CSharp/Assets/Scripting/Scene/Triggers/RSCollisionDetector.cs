/*
 * Fills in the collision detector's filter steps with checks set in the inspector. Impact filters
 * look at the collision itself: its impulse and the other collider's name and orientation. Entity
 * filters then look at the RSEntity found for the other collider, if there is one.
 */
using BeauUtil;
using RuleScript;
using UnityEngine;
using Lorbetor.Scripting.Filters;
using Lorbetor.Scripting.Tracking;

namespace Lorbetor.Scripting
{
    [RSComponent("collision-detector")]
    [AddComponentMenu("Scripting/Triggers/RS Collision Detector")]
    public class RSCollisionDetector : RSAbstractCollisionDetector
    {
        #region Inspector

        [Header("Impact Filters")]

        [SerializeField]
        [Tooltip("Filter by the collision impulse")]
        private FloatFilterParams m_ImpulseFilter = new FloatFilterParams();

        [SerializeField]
        [Tooltip("Filter by the name of the collider")]
        private StringFilterParams m_ColliderNameFilter = new StringFilterParams();

        [SerializeField]
        [Tooltip("Filter by the orientation of the collider")]
        private OrientationAlignmentFilterParams m_OrientationFilter = new OrientationAlignmentFilterParams();

        [Header("Entity Filters")]

        [SerializeField]
        [Tooltip("Filter by the name of the entity")]
        private StringFilterParams m_EntityNameFilter = new StringFilterParams();

        [SerializeField]
        [Tooltip("Filter by the prefab name of the entity")]
        private StringFilterParams m_PrefabFilter = new StringFilterParams();

        [SerializeField]
        [Tooltip("Filter by the group of the entity")]
        private GroupFilterParams m_GroupFilter = new GroupFilterParams();

        [SerializeField]
        [Tooltip("Filter by an exact set of entities")]
        private EntityFilterParams m_EntityFilter = new EntityFilterParams();

        #endregion // Inspector

        /// <summary>
        /// Each of the four checks rejects a collision in two cases: there is no entity and the
        /// filter is enabled, or there is an entity and the filter rejects it. &amp;&amp; binds
        /// tighter than ||. So a collision with an object that has no RSEntity passes only if all
        /// four filters are disabled.
        /// </summary>
        protected override bool EvaluateInstantFilters(Collision inEntry, TrackedColliderId inId)
        {
            bool bHasNoEntity = inId.Entity.IsReferenceNull();
            if (bHasNoEntity && m_EntityNameFilter.Enabled || !bHasNoEntity && !m_EntityNameFilter.Evaluate(inId.Entity.Name))
                return false;

            if (bHasNoEntity && m_PrefabFilter.Enabled || !bHasNoEntity && !m_PrefabFilter.Evaluate(inId.Entity.Prefab))
                return false;

            if (bHasNoEntity && m_GroupFilter.Enabled || !bHasNoEntity && !m_GroupFilter.Evaluate(inId.Entity.Group))
                return false;

            if (bHasNoEntity && m_EntityFilter.Enabled || !bHasNoEntity && !m_EntityFilter.Evaluate(inId.Entity))
                return false;

            return true;
        }

        protected override bool ValidateCollision(int inZoneIndex, Collision inCollision, out TrackedColliderId outObjectId)
        {
            // inCollision.collider is the other object's collider. Find may return no entity, and
            // the id carries that null through.
            RSEntity entity = RSEntity.Find(inCollision.collider);
            outObjectId = new TrackedColliderId(inZoneIndex, inCollision.collider, entity, null);

            // Always accepts; filtering happens in the other two steps.
            return true;
        }

        protected override bool EvaluateImpactFilters(Collision inImpact)
        {
            // Checks run in order, and the first failure rejects the collision: impulse magnitude,
            // then the other collider's GameObject name, then its transform's orientation.
            if (!m_ImpulseFilter.Evaluate(inImpact.impulse.magnitude))
            {
                return false;
            }

            if (!m_ColliderNameFilter.Evaluate(inImpact.collider.gameObject.name))
            {
                return false;
            }

            if (!m_OrientationFilter.Evaluate(inImpact.collider.transform))
            {
                return false;
            }

            return true;
        }
    }
}
