/*
 * Keeps a contact timer for one rigidbody and spreads contact with robots from body to body. A
 * static registry maps each live rigidbody to its log, so a collision with another tracked body
 * finds that body's log. While any robot is touching, the time remaining stays at the full limit.
 * When the last robot leaves, a countdown starts from that limit. Touching another tracked body
 * pulls this log's timer up to the larger of the two values, capped at the limit. Init must run
 * before collisions are reported, and Destroy removes the entry from the registry.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Lorbetor.ContactTracing
{
    public class RobotContactLog : IRobotContactLog
    {
        private HashSet<IRobotContactLog> m_ConnectedLogs = new HashSet<IRobotContactLog>();

        private TimeRemaining m_TimeRemaining;

        /// <summary>
        /// The number of robot bodies touching right now. Enter adds one and exit takes one away.
        /// </summary>
        private int m_LorbetorContactCount = 0;

        private Rigidbody m_Rigidbody;
        /// <summary>
        /// Shared by all logs; an entry added by Init stays until Destroy removes it.
        /// </summary>
        private static Dictionary<Rigidbody, IRobotContactLog> s_LiveRigidbodies = new Dictionary<Rigidbody,IRobotContactLog>();

        private float m_TimeLimit;
        public float TimeRemaining()
        {
            // With no robot touching, the countdown is used. A log that was never set returns
            // -Time.time, so it never counts.
            if (m_LorbetorContactCount <= 0)
            {
                return m_TimeRemaining.Value;
            }

            return m_TimeLimit;
        }

        public void Contact(IRobotContactLog inLog)
        {
            // With a limit of 0.1, if the other log reads 0.1 and this one reads -2, max gives 0.1
            // and min keeps it at 0.1, so the countdown restarts from 0.1.
            m_TimeRemaining.SetDuration(Mathf.Min(Mathf.Max(inLog.TimeRemaining(), this.TimeRemaining()), m_TimeLimit));

        }

        public bool IsDirty()
        {
            return this.TimeRemaining() > 0;
        }

        public void Init(Rigidbody inRigidbody, float inTimeLimit)
        {
            m_TimeLimit = inTimeLimit;
            m_Rigidbody = inRigidbody;
            // A rigidbody that is registered twice only logs a warning; the newer log replaces the
            // older one.
            if(s_LiveRigidbodies.ContainsKey(m_Rigidbody))
            {
                Debug.LogWarning(string.Format("[{0}] Rigidbody: {1} already accounted for by a contact log.",GetType(), m_Rigidbody));
            }
            s_LiveRigidbodies[m_Rigidbody] = this;
        }

        internal void Destroy()
        {
            s_LiveRigidbodies.Remove(m_Rigidbody);
        }

        public void OnCollisionEnter(Rigidbody otherRigidbody)
        {
            if (RoBit.IsRobitRigidbody(otherRigidbody))
            {
                m_LorbetorContactCount++;
            }
            else
            {
                IRobotContactLog overlappedLog;
                if (s_LiveRigidbodies.TryGetValue(otherRigidbody, out overlappedLog))
                {
                    m_ConnectedLogs.Add(overlappedLog);
                    // Pulls in the other body's timer as soon as the two touch.
                    Contact(overlappedLog);
                }
            }

            // On every enter, this log's timer is pushed to each connected log, so robot contact
            // spreads to bodies already touching this one.
            foreach (var connectedLog in m_ConnectedLogs)
            {
                connectedLog.Contact(this);
            }
        }

        public void OnCollisionExit(Rigidbody otherRigidbody)
        {
            if (RoBit.IsRobitRigidbody(otherRigidbody))
            {
                m_LorbetorContactCount--; 
                // Restarts the countdown at the full limit when a robot leaves, even if other
                // robots are still touching.
                m_TimeRemaining.SetDuration(m_TimeLimit);
            }
            else
            {
                IRobotContactLog overlappedLog;
                if (s_LiveRigidbodies.TryGetValue(otherRigidbody, out overlappedLog))
                {
                    m_ConnectedLogs.Remove(overlappedLog);
                }
            }
        }

        public void Reset()
        {
            // Forgets any robot contacts and sets the countdown to zero, so the log stops counting
            // at once.
            m_LorbetorContactCount = 0;
            m_TimeRemaining.SetDuration(0f);
        }
    }
}
