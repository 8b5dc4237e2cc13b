/*
 * Bridges a DestructibleJoint to RuleScript and remembers whether the joint has broken. When the
 * joint's onBreak fires while executing, m_Broken is set, a local trigger fires and a global
 * broadcast carries the entity. m_Broken is a persisted field. If it is true when execution
 * starts, the joints are broken again to match. StopExecuting detaches the handler and clears the
 * flag.
 */
using System;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [RSComponent("breakable-joint")]
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Environment/RS Breakable Joint")]
    public class RSBreakableJoint : RSComponent
    {
        static public class Triggers
        {
            /// <summary>
            /// Triggers when this entity breaks
            /// </summary>
            [RSTrigger("breakable-joint:on-broken", Name = "Lorbetor/Breakable Joint/On Broken", Description = "Triggers when this breakable joint entity breaks")]
            public static readonly RSTriggerId OnBroken = default;

            /// <summary>
            /// Broadcasted on a global channel when this entity breaks
            /// </summary>
            [RSTrigger("breakable-joint:on-joint-break", Name = "Lorbetor/Breakable Joint/On Joint Break", Global = true, Description = "Broadcasts when any breakable joint entity breaks",
                ParameterType = typeof(RSEntity), ParameterName = "Broken Joint's Entity")]
            public static readonly RSTriggerId OnJointBreak = default;
        }

        [SerializeField, HideInEditor]
        private DestructibleJoint m_Joint = null;

        /// <summary>
        /// Persisted through RSPersistField but kept out of Unity serialization, so its only
        /// sources are OnBreak and persisted state.
        /// </summary>
        [NonSerialized, RSPersistField]
        private bool m_Broken;

        public override void StartExecuting()
        {
            base.StartExecuting();

            m_Joint.onBreak += OnBreak;

            // Runs after the handler is attached. If BreakJoints raises onBreak here, OnBreak
            // keeps m_Broken true and fires both triggers again.
            if (m_Broken)
            {
                m_Joint.BreakJoints();
            }
        }

        public override void StopExecuting()
        {
            base.StopExecuting();

            m_Joint.onBreak -= OnBreak;
            // Cleared on stop, so a later StartExecuting re-breaks the joints only if the flag is
            // set again before then.
            m_Broken = false;
        }

        private void OnBreak()
        {
            // Set before the triggers so rules reacting to them already see the flag as true.
            m_Broken = true;

            Entity.Trigger(Triggers.OnBroken);
            Entity.Broadcast(Triggers.OnJointBreak, Entity);
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();
            this.CacheComponentRef(ref m_Joint);
        }

        #region Queries and Actions

        [RSQuery("breakable-joint:is-broken", Name = "Lorbetor/Breakable Joint/Is Broken", Description = "Returns if the breakable joint is broken")]
        private bool IsBroken()
        {
            // Reads the joint's own state, not m_Broken, so it also reflects breaks that happened
            // while not executing.
            return m_Joint.isBroken;
        }

        [RSAction("breakable-joint:break", Name = "Lorbetor/Breakable Joint/Break", Description = "Attempts to break the breakable joint")]
        private void Break()
        {
            m_Joint.BreakJoints();
        }

        #endregion // Queries and Actions
    }
}
