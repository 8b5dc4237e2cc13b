/*
 * Exposes a destructible object's breaking to RuleScript. The object is reached through the cached
 * DestructibleObjectDetector's obj. While the entity executes, the object's onBreak raises a
 * trigger on this entity and a global broadcast that carries the entity. StartExecuting and
 * StopExecuting attach and detach that handler. CacheRefs must fill m_Detector first, because
 * every member dereferences m_Detector.obj. The queries and actions read and write the object's
 * broken and invincible state directly.
 */
using System;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [RSComponent("breakable")]
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Environment/RS Breakable")]
    public class RSBreakable : RSComponent
    {
        /// <summary>
        /// Each field is tied to its trigger id string and editor metadata through the RSTrigger
        /// attribute. OnBroken and OnEntityBreak are the two this class raises from OnBreak.
        /// </summary>
        static public class Triggers
        {
            /// <summary>
            /// Triggers when this entity breaks
            /// </summary>
            [RSTrigger("breakable:on-broken", Name = "Lorbetor/Breakable/On Broken", Description = "Triggers when this entity breaks")]
            public static readonly RSTriggerId OnBroken = default;

            /// <summary>
            /// Broadcasted on a global channel when this entity breaks
            /// </summary>
            [RSTrigger("breakable:on-object-break", Name = "Lorbetor/Breakable/On Any Entity Break", Global = true, Description = "Broadcasts when any breakable entity breaks",
                ParameterType = typeof(RSEntity), ParameterName = "Broken Entity")]
            public static readonly RSTriggerId OnEntityBreak = default;

            /// <summary>
            /// Broadcasted when any breakable object gets broken.
            /// Parameter: Damage Amount (float)
            /// </summary>
            [RSTrigger("breakable:on-any-break", Name = "Lorbetor/Breakable/On Any Destructible Object Break", Global = true, Description = "Broadcasts when any breakable object (including non-entities) breaks",
                ParameterType = typeof(float), ParameterName = "Damage Amount")]
            public static readonly RSTriggerId OnAnyObjectBreak = default;

            /// <summary>
            /// Broadcasted when the robot breaks any object.
            /// </summary>
            [RSTrigger("breakable:on-robot-break-obj", Name = "Lorbetor/Breakable/On Robot Break Object", Global = true, Description = "Broadcasts when the robot breaks an object")]
            public static readonly RSTriggerId OnRobotBreakObject = default;
        }

        /// <summary>
        /// Hidden from the inspector and filled by CacheComponentRef during CacheRefs rather than
        /// assigned by hand.
        /// </summary>
        [SerializeField, HideInEditor]
        private DestructibleObjectDetector m_Detector = null;

        public override void StartExecuting()
        {
            base.StartExecuting();

            // Subscribed only while executing. It must be balanced by the removal in
            // StopExecuting, or a second StartExecuting would register OnBreak twice and fire both
            // triggers twice per break.
            m_Detector.obj.onBreak += OnBreak;
        }

        public override void StopExecuting()
        {
            base.StopExecuting();

            m_Detector.obj.onBreak -= OnBreak;
        }

        /// <summary>
        /// The local trigger fires first for this entity's own rules. The global broadcast follows
        /// and passes Entity as the RSEntity parameter its declaration expects.
        /// </summary>
        private void OnBreak()
        {
            Entity.Trigger(Triggers.OnBroken);
            Entity.Broadcast(Triggers.OnEntityBreak, Entity);
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();
            this.CacheComponentRef(ref m_Detector);
        }

        #region Queries and Actions

        [RSQuery("breakable:is-broken", Name = "Lorbetor/Breakable/Is Broken", Description = "Returns if the breakable entity is broken")]
        private bool IsBroken()
        {
            return m_Detector.obj.isBroken;
        }

        [RSQuery("breakable:is-invincible", Name = "Lorbetor/Breakable/Is Invincible", Description = "Returns if the breakable entity is currently invincible")]
        private bool IsInvincible()
        {
            return m_Detector.obj.invincible;
        }

        [RSAction("breakable:break", Name = "Lorbetor/Breakable/Break", Description = "Attempts to break the breakable entity, if it is not already broken")]
        private void Break()
        {
            // Raised through the object itself, so any resulting onBreak reaches OnBreak only
            // while the handler is attached.
            m_Detector.obj.Break();
        }

        [RSAction("breakable:set-invincible", Name = "Lorbetor/Breakable/Set Invincible", Description = "Sets the invincible state of the breakable entity")]
        private void SetInvincible([RSParameter("Invincible State")] bool inbInvincible)
        {
            // Writes straight through to the object, so the value persists after the component
            // stops executing.
            m_Detector.obj.invincible = inbInvincible;
        }

        #endregion // Queries and Actions
    }
}
