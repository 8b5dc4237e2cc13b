/*
 * A 0-to-1 signal with a separate active flag. The timed Activate and Deactivate ramp the value by
 * deltaTime over attack or decay seconds. The flag turns on only when the value reaches 1 and off
 * only when it reaches 0.
 */
using BeauUtil;
using RuleScript;

namespace Lorbetor.Scripting.Filters
{
    /// <summary>
    /// Wrapper class around a filter to hold a value.
    /// </summary>
    public struct FilterSignal
    {
        private float m_Value;
        private bool m_Active;

        public bool IsActive()
        {
            return m_Active;
        }

        public float Value()
        {
            return m_Value;
        }

        public void Activate()
        {
            m_Value = 1;
            m_Active = true;
        }

        public void Deactivate()
        {
            m_Value = 0;
            m_Active = false;
        }

        public void Activate(float inAttack, float inDeltaTime)
        {
            if (inAttack <= 0)
            {
                m_Value = 1f;
                m_Active = true;
                return;
            }

            // Example: attack 0.5 with deltaTime 0.1 adds 0.2 per call, so the signal becomes
            // active on the fifth call.
            if (m_Value < 1f)
            {
                m_Value += inDeltaTime / inAttack;
                if (m_Value >= 1f)
                {
                    m_Value = 1f;
                    m_Active = true;
                }
            }
        }

        public void Deactivate(float inDecay, float inDeltaTime)
        {
            if (inDecay <= 0)
            {
                m_Value = 0f;
                m_Active = false;
                return;
            }

            // The active flag stays set while the value decays, and clears only once the value
            // hits 0.
            if (m_Value > 0f)
            {
                m_Value -= inDeltaTime / inDecay;
                if (m_Value <= 0f)
                {
                    m_Value = 0f;
                    m_Active = false;
                }
            }
        }

        public void Reset()
        {
            m_Value = 0f;
            m_Active = false;
        }
    }
}
