/*
 * Forwards a BuildZone's activation and deactivation to RuleScript. While the entity executes,
 * listeners on the zone's onActivated and onDeactivated raise a local trigger for this entity.
 * Each also raises a global broadcast that carries the entity as its parameter. The listeners are
 * added in StartExecuting and removed in StopExecuting, and CacheRefs must fill m_BuildZone before
 * either runs. Activation from scripts goes through the shared Playspace.activeBuildZone rather
 * than through the zone directly.
 */
using System;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [RSComponent("buildzone")]
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Environment/RS Build Zone")]
    public class RSBuildZone : RSComponent
    {
        static public class Triggers
        {
            /// <summary>
            /// Triggered when this zone gets activated.
            /// </summary>
            [RSTrigger("buildzone:on-activated", Name = "Lorbetor/Build Zone/On Activated", Description = "Triggered when this build zone is activated")]
            public static readonly RSTriggerId OnActivated = default;

            /// <summary>
            /// Triggered when a zone gets activated.
            /// </summary>
            [RSTrigger("buildzone:on-entity-build-zone-activated", Name = "Lorbetor/Build Zone/On Any Entity Build Zone Activated", Global = true, Description = "Broadcasted when any build zone is activated",
                ParameterType = typeof(RSEntity), ParameterName = "Active Entity Build Zone")]
            public static readonly RSTriggerId OnEntityActivated = default;

            /// <summary>
            /// Triggered when this zone gets deactivated.
            /// </summary>
            [RSTrigger("buildzone:on-deactivated", Name = "Lorbetor/Build Zone/On Deactivated", Description = "Triggered when this build zone is deactivated")]
            public static readonly RSTriggerId OnDeactivated = default;

            /// <summary>
            /// Triggered when a zone gets deactivated.
            /// </summary>
            [RSTrigger("buildzone:on-entity-build-zone-deactivated", Name = "Lorbetor/Build Zone/On Any Entity Build Zone Deactivated", Global = true, Description = "Broadcasted when any build zone is deactivated",
                ParameterType = typeof(RSEntity), ParameterName = "Inactive Entity Build Zone")]
            public static readonly RSTriggerId OnEntityDeactivated = default;
        }

        /// <summary>
        /// Hidden from the inspector and filled by CacheComponentRef in CacheRefs.
        /// </summary>
        [SerializeField, HideInEditor]
        private BuildZone m_BuildZone = null;

        public override void StartExecuting()
        {
            base.StartExecuting();
            // Both listeners are added together and removed together in StopExecuting. Adding one
            // without the matching removal would leave this component reacting after execution
            // ends.
            m_BuildZone.onActivated.AddListener(OnActivated);
            m_BuildZone.onDeactivated.AddListener(OnDeactivated);
        }

        public override void StopExecuting()
        {
            base.StopExecuting();
            m_BuildZone.onActivated.RemoveListener(OnActivated);
            m_BuildZone.onDeactivated.RemoveListener(OnDeactivated);
        }

        /// <summary>
        /// Fires the local trigger first, then broadcasts with Entity as the "Active Entity Build
        /// Zone" parameter.
        /// </summary>
        private void OnActivated()
        {
            Entity.Trigger(Triggers.OnActivated);
            Entity.Broadcast(Triggers.OnEntityActivated, Entity);
        }

        /// <summary>
        /// Mirrors OnActivated with the deactivation pair of triggers.
        /// </summary>
        private void OnDeactivated()
        {
            Entity.Trigger(Triggers.OnDeactivated);
            Entity.Broadcast(Triggers.OnEntityDeactivated, Entity);
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();
            this.CacheComponentRef(ref m_BuildZone);
        }

        #region Queries and Actions

        [RSQuery("buildzone:is-active", Name = "Lorbetor/Build Zone/Is Active", Description = "Returns if this build zone is currently active")]
        public bool IsActive()
        {
            // Reads the zone's own flag, so it answers correctly even while the listeners are
            // detached.
            return m_BuildZone.isActiveZone;
        }

        [RSAction("buildzone:activate", Name = "Lorbetor/Build Zone/Activate", Description = "Activates this build zone, and deactivates other build zones")]
        public void Activate()
        {
            // Makes this zone the one held in Playspace.activeBuildZone, a single shared slot.
            // Whether the zone events then fire is up to that setter, and OnActivated sees them
            // only while this component executes.
            Playspace.activeBuildZone = m_BuildZone;
        }

        #endregion // Queries and Actions
    }
}
