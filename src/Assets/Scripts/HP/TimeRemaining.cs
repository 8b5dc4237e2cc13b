/*
 * Countdown value that only stores a start time and a duration, both read from Unity's Time.time.
 * Setting it again restarts the count.
 */
using BeauUtil;
using UnityEngine;
namespace Lorbetor.ContactTracing
{
    public struct TimeRemaining
    {
        private float m_StartingTime;
        private float m_Duration;

        public TimeRemaining(float inDuration)
        {
            m_StartingTime = Time.time;
            m_Duration = inDuration;
        }

        public void SetDuration(float inDuration)
        {
            m_StartingTime = Time.time;
            m_Duration = inDuration;
        }

        /// <summary>
        /// Goes below zero once the time is up: with a duration of 0.1 set at 5.0, Time.time 5.3
        /// gives -0.2.
        /// </summary>
        public float Value { get { return m_Duration + m_StartingTime - Time.time; } }
    }
}
