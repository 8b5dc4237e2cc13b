/*
 * Holds one boolean for a rule-script entity and exposes it through a query, three set actions and
 * three triggers. The value starts from the inspector's initial value on initialization and goes
 * back to it when execution stops. Every action goes through SetValue. SetValue fires nothing when
 * the value is unchanged. On a real change it fires the set-true or set-false trigger first and
 * then the changed trigger.
 */
using System;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Logic/RS Bool")]
    [RSComponent("bool")]
    public sealed class RSBool : RSComponent
    {
        static public class Triggers
        {
            [RSTrigger("bool:on-value-changed", Name = "Logic/Bool/On Value Changed", Description = "Triggers when the bool value changes", ParameterType = typeof(bool), ParameterName = "Value")]
            static public readonly RSTriggerId OnChanged = default;

            [RSTrigger("bool:on-set-false", Name = "Logic/Bool/On Set False", Description = "Triggers when the bool value is set to false")]
            static public readonly RSTriggerId OnSetFalse = default;

            [RSTrigger("counter:on-set-true", Name = "Logic/Bool/On Set True", Description = "Triggers when the bool value is set to true")]
            static public readonly RSTriggerId OnSetTrue = default;
        }

        #region Inspector

        [SerializeField, Tooltip("Initial bool value")]
        private bool m_InitialValue = false;

        #endregion // Inspector

        #region State

        /// <summary>
        /// Runtime value, kept out of Unity serialization and marked for rule-script persistence
        /// under the key currentValue. Only SetValue and the lifecycle resets write it.
        /// </summary>
        [NonSerialized, RSPersistField("currentValue")]
        private bool m_CurrentValue;

        #endregion // State

        #region Lifecycle

        public override void OnInitialized()
        {
            base.OnInitialized();

            m_CurrentValue = m_InitialValue;
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
        }

        public override void StopExecuting()
        {
            // Restored before the base call, so the next run starts from the inspector value and
            // not from the last value set.
            m_CurrentValue = m_InitialValue;
            base.StopExecuting();
        }

        #endregion // Lifecycle

        #region Queries

        [RSQuery("bool:current-value", Name = "Logic/Bool/Current Value", Description = "Returns the current bool value")]
        public bool CurrentValue()
        {
            return m_CurrentValue;
        }

        #endregion // Queries

        #region Actions

        [RSAction("bool:set-true", Name = "Logic/Bool/Set True", Description = "Sets the bool value to true")]
        public void SetTrue()
        {
            SetValue(true);
        }

        [RSAction("bool:set-false", Name = "Logic/Bool/Set False", Description = "Sets the bool value to false")]
        public void SetFalse()
        {
            SetValue(false);
        }

        [RSAction("bool:set-value", Name = "Logic/Bool/Set Value", Description = "Sets the bool value to the given value")]
        public void SetValue([RSParameter("Value")] bool inbValue)
        {
            // Setting the same value again does nothing, and no trigger fires.
            if (m_CurrentValue == inbValue)
            {
                return;
            }

            m_CurrentValue = inbValue;
            if (inbValue)
            {
                Entity.Trigger(Triggers.OnSetTrue, null);
            }
            else
            {
                Entity.Trigger(Triggers.OnSetFalse, null);
            }

            // A handler of the set-true or set-false trigger may call SetValue itself. If it
            // flipped the value back, the nested call has already raised its own changed trigger,
            // so this one is skipped. Example: SetTrue fires OnSetTrue, and a handler calls
            // SetFalse. The nested call raises OnSetFalse and OnChanged(false). Back here
            // m_CurrentValue is false, so no OnChanged(true) follows.
            if (m_CurrentValue == inbValue)
            {
                Entity.Trigger(Triggers.OnChanged, m_CurrentValue);
            }
        }

        #endregion // Actions
    }
}
