/*
 * Keeps a clamped integer counter for a rule-script entity, with bounds and a start value set in
 * the inspector, and exposes it through queries, actions and three triggers. CacheRefs normalizes
 * the inspector values first, OnInitialized copies the initial value into the current one, and
 * StopExecuting resets it. Every action that changes the count goes through SetValue. SetValue
 * clamps the value, reports the change, reports reaching a bound and can snap back to the initial
 * value.
 */
using System;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Logic/RS Counter")]
    [RSComponent("counter")]
    public sealed class RSCounter : RSComponent
    {
        static public class Triggers
        {
            [RSTrigger("counter:on-value-changed", Name = "Logic/Counter/On Value Changed", Description = "Triggers when the counter value changes", ParameterType = typeof(int), ParameterName = "Value")]
            static public readonly RSTriggerId OnChanged = default;

            [RSTrigger("counter:on-reached-min", Name = "Logic/Counter/On Reached Min", Description = "Triggers when the counter value reaches its minimum value")]
            static public readonly RSTriggerId OnReachedMin = default;

            [RSTrigger("counter:on-reached-max", Name = "Logic/Counter/On Reached Max", Description = "Triggers when the counter value reaches its maximum value")]
            static public readonly RSTriggerId OnReachedMax = default;
        }

        #region Inspector

        [SerializeField, Tooltip("Initial counter value")]
        private int m_InitialValue = 1;

        [SerializeField, Tooltip("Minimum counter value")]
        private int m_MinValue = 0;

        [SerializeField, Tooltip("Maximum counter value")]
        private int m_MaxValue = 0;

        [SerializeField, Tooltip("If set, the counter will reset to the initial value when reaching the minimum or maximum")]
        private bool m_AutoReset = false;

        #endregion // Inspector

        #region State

        /// <summary>
        /// Runtime count, persisted through the rule-script persistence attribute and not through
        /// Unity serialization. SetValue keeps it within m_MinValue..m_MaxValue.
        /// </summary>
        [NonSerialized, RSPersistField]
        private int m_CurrentValue;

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
            m_CurrentValue = m_InitialValue;
            base.StopExecuting();
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();

            // The initial value is first raised to at least zero. The maximum is then raised to
            // the minimum when it lies below it, and the initial value is clamped into the
            // resulting range. Example with the defaults (initial 1, min 0, max 0): the initial
            // value is clamped down to 0.
            if (m_InitialValue < 0)
            {
                m_InitialValue = 0;
            }
            if (m_MaxValue < m_MinValue)
            {
                m_MaxValue = m_MinValue;
            }
            else if (m_MinValue > m_MaxValue)
            {
                m_MinValue = m_MaxValue;
            }
            if (m_InitialValue > m_MaxValue)
            {
                m_InitialValue = m_MaxValue;
            }
            else if (m_InitialValue < m_MinValue)
            {
                m_InitialValue = m_MinValue;
            }
        }

        #endregion // Lifecycle

        #region Queries

        [RSQuery("counter:initial-value", Name = "Logic/Counter/Initial Value", Description = "Returns the initial value of the counter")]
        public int InitialValue()
        {
            return m_InitialValue;
        }

        [RSQuery("counter:current-value", Name = "Logic/Counter/Current Value", Description = "Returns the current value of the counter")]
        public int CurrentValue()
        {
            return m_CurrentValue;
        }

        [RSQuery("counter:current-percent", Name = "Logic/Counter/Current Percent", Description = "Returns the current counter value's percent between the minimum and maximum values")]
        public float CurrentPercent()
        {
            // An empty range would divide by zero, so it reports 0. Otherwise the float cast
            // avoids integer division and the result is the share of the range covered: min 2, max
            // 10, current 6 gives 4 / 8 = 0.5.
            if (m_MaxValue == m_MinValue)
            {
                return 0;
            }
            return (float)(m_CurrentValue - m_MinValue) / (m_MaxValue - m_MinValue);
        }

        [RSQuery("counter:min-value", Name = "Logic/Counter/Min Value", Description = "Returns the minimum counter value")]
        public int MinValue()
        {
            return m_MinValue;
        }

        [RSQuery("counter:max-value", Name = "Logic/Counter/Max Value", Description = "Returns the maximum counter value")]
        public int MaxValue()
        {
            return m_MaxValue;
        }

        #endregion // Queries

        #region Actions

        [RSAction("counter:set-initial-value", Name = "Logic/Counter/Set Initial Value", Description = "Sets the initial counter value, and optionally resets the current value")]
        public void SetInitialValue([RSParameter("Value")] int inValue, [RSParameter("Reset Current Value")] bool inbResetCurrentValue = true)
        {
            // The new initial value is clamped into the bounds. If it equals the stored one, the
            // method returns before any reset, even when a reset was requested.
            inValue = Mathf.Clamp(inValue, m_MinValue, m_MaxValue);
            if (m_InitialValue == inValue)
            {
                return;
            }
            m_InitialValue = inValue;
            if (inbResetCurrentValue)
            {
                // Goes through SetValue, so the reset fires the usual change and bound triggers.
                SetValue(m_InitialValue);
            }
        }

        [RSAction("counter:increment", Name = "Logic/Counter/Increment", Description = "Increments the counter value by the specified amount")]
        public void Increment([RSParameter("Increment")] int inIncrement = 1)
        {
            // The sum may pass a bound, and SetValue's clamp pins it there. Example: current 3,
            // max 5, Increment(10) gives 13, which is stored as 5.
            SetValue(m_CurrentValue + inIncrement);
        }

        [RSAction("counter:decrement", Name = "Logic/Counter/Decrement", Description = "Decrements the counter value by the specified amount")]
        public void Decrement([RSParameter("Decrement")] int inDecrement = 1)
        {
            SetValue(m_CurrentValue - inDecrement);
        }

        [RSAction("counter:set-to-min", Name = "Logic/Counter/Set To Min", Description = "Sets the counter value to its mimimum value")]
        public void SetToMin()
        {
            SetValue(m_MinValue);
        }

        [RSAction("counter:set-to-max", Name = "Logic/Counter/Set To Max", Description = "Sets the counter value to its maximum value")]
        public void SetToMax()
        {
            SetValue(m_MaxValue);
        }

        [RSAction("counter:set-to-initial", Name = "Logic/Counter/Set To Initial", Description = "Sets the counter value to its initial value")]
        public void SetToInitial()
        {
            SetValue(m_InitialValue);
        }

        [RSAction("counter:set-value", Name = "Logic/Counter/Set Value", Description = "Sets the counter value to the given value")]
        public void SetValue([RSParameter("Value")] int inValue)
        {
            // The clamp runs before the equality check. Pushing further past a bound the counter
            // already sits on therefore fires nothing.
            inValue = Mathf.Clamp(inValue, m_MinValue, m_MaxValue);
            if (inValue == m_CurrentValue)
            {
                return;
            }
            m_CurrentValue = inValue;

            Entity.Trigger(Triggers.OnChanged, m_CurrentValue);

            // A handler of OnChanged may call back into the counter. If the value moved, the
            // nested call has already handled the bound checks, so this call stops.
            if (m_CurrentValue != inValue)
            {
                return;
            }

            // The maximum is tested first. When min equals max, reaching that value raises only
            // OnReachedMax.
            if (m_CurrentValue == m_MaxValue)
            {
                Entity.Trigger(Triggers.OnReachedMax, null);
                // Same guard after the bound trigger: a handler that changed the value also
                // prevents the auto reset.
                if (m_CurrentValue != inValue)
                {
                    return;
                }
                if (m_AutoReset)
                {
                    // Auto reset writes the field directly and does not call SetValue. The reset
                    // therefore raises only OnChanged, never a bound trigger, even when the
                    // initial value lies on a bound. Example: min 0, max 5, initial 1, current 4,
                    // Increment(1) gives OnChanged(5), OnReachedMax, then OnChanged(1).
                    m_CurrentValue = m_InitialValue;
                    Entity.Trigger(Triggers.OnChanged, m_CurrentValue);
                }
            }
            else if (m_CurrentValue == m_MinValue)
            {
                Entity.Trigger(Triggers.OnReachedMin, null);
                if (m_CurrentValue != inValue)
                {
                    return;
                }
                if (m_AutoReset)
                {
                    m_CurrentValue = m_InitialValue;
                    Entity.Trigger(Triggers.OnChanged, m_CurrentValue);
                }
            }
        }

        #endregion // Actions
    }
}
