/*
 * Detects a back-and-forth sawing motion of one entity's rigidbodies inside this trigger zone and
 * raises rule-script triggers when it starts and ends. Trigger callbacks count how many of each
 * saw rigidbody's colliders are inside. Each registered fixed update measures every counted body's
 * speed along the saw axis relative to the zone body, smooths it, and checks the saw's up axis
 * against the zone's. The per-step result drives attack and decay timers that flip isSawing;
 * StartExecuting resets this state and registers the update, and StopExecuting unregisters it.
 */
using System.Collections.Generic;
using BeauRoutine;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor.Scripting
{
	public class RSSawTrigger : RSComponent, IFixedUpdateHandler
	{
        [SerializeField]
        private RSEntity m_Saw = null;

        [SerializeField]
        private Rigidbody m_ZoneBody = null;

        /// <summary>
        /// Zone body position at the previous update; differencing against it gives the zone
        /// velocity that is subtracted, so moving the whole zone does not count as sawing.
        /// </summary>
        private Vector3 m_LastZonePosition = Vector3.zero;

        [SerializeField]
        private Vector3 m_SawAxis = Vector3.forward;

        [SerializeField]
        private float m_VelocityThreshold = 10f;

        /// <summary>
        /// Seconds of unbroken sawing before OnStartSawing fires.
        /// </summary>
        [SerializeField]
        private float m_Attack = 1f;

        /// <summary>
        /// Seconds without any sawing before OnEndSawing fires.
        /// </summary>
        [SerializeField]
        private float m_Decay = 1f;

        [SerializeField]
        private Vector3 m_SawUpAxis = -Vector3.right;

        [SerializeField]
        private Vector3 m_ZoneUpAxis = Vector3.forward;

        [SerializeField]
        private float m_OreintationThreshold = 90f;

        private Routine m_SawingRoutine;
        private float timeOfLastSawing;
        private float timeOfLastNotSawing;

        private List<RigidbodyTracker> m_ActiveRigidbodies = new List<RigidbodyTracker>();

        /// <summary>
        /// One entry per saw rigidbody. collidersInZone counts that body's colliders currently
        /// inside, since a body with several colliders gets an enter and an exit for each one.
        /// Entries stay at zero rather than being removed, and are cleared only on disable or
        /// start.
        /// </summary>
        private struct RigidbodyTracker
        {

            public Rigidbody rb;
            public int collidersInZone;
            public Vector3 lastPosition;
            public float smoothedProjectedVelocity;
            public float projectedDeltaVelocity;

            public RigidbodyTracker(Rigidbody rb, int collidersInZone, Vector3 lastPosition)
            {
                this.rb = rb;
                this.collidersInZone = collidersInZone;
                this.lastPosition = lastPosition;
                this.smoothedProjectedVelocity = 0f;
                this.projectedDeltaVelocity = 0f;
            }
        }

        [RSTrigger("saw-trigger:on-start", Name = "Triggers/Sawing/On Start Sawing", Description = "Triggered When Sawing Starts" )]
        static public readonly RSTriggerId OnStartSawing;

        [RSTrigger("saw-trigger:on-end", Name = "Triggers/Sawing/On End Sawing", Description = "Triggered When Sawing Ends")]
        static public readonly RSTriggerId OnEndSawing;

        public bool isSawing { get; private set; }

        [RSQuery("saw-trigger:is-sawing", Description = "Is the sawing motion happening", Name = "Triggers/Sawing/Is Sawing")]
		public bool RSIsBowing()
		{
            return isSawing;
		}

        private void OnTriggerEnter(Collider other)
        {
            var robit = RSEntity.Find(other);

            // See if we collided with the saw
            if (robit == m_Saw)
            {
                bool foundExisting = false;

                for (int i = 0; i < m_ActiveRigidbodies.Count; ++i)
                {
                    var tracker = m_ActiveRigidbodies[i];
                    if (tracker.rb == other.attachedRigidbody)
                    {
                        tracker.collidersInZone++;
                        m_ActiveRigidbodies[i] = tracker;
                        foundExisting = true;
                    }
                }

                if (!foundExisting)
                {
                    m_ActiveRigidbodies.Add(new RigidbodyTracker(other.attachedRigidbody, 1, other.attachedRigidbody.position));
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            var robit = RSEntity.Find(other);
            if (robit == m_Saw)
            {
                for (int i = 0; i < m_ActiveRigidbodies.Count; ++i)
                {
                    var tracker = m_ActiveRigidbodies[i];
                    if (tracker.rb == other.attachedRigidbody)
                    {
                        tracker.collidersInZone--;
                        m_ActiveRigidbodies[i] = tracker;
                    }
                }
            }
        }

        private void OnDisable()
        {
            m_ActiveRigidbodies.Clear();
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
            timeOfLastSawing = Time.time;
            timeOfLastNotSawing = Time.time;
            m_ActiveRigidbodies.Clear();
            isSawing = false;
            // Captures the zone position so the first update does not measure zone velocity from
            // the zero default.
            m_LastZonePosition = m_ZoneBody.position;
            UpdateContract.RegisterFixedUpdate(this);
        }

        public override void StopExecuting()
        {
            base.StopExecuting();
            UpdateContract.DeregisterFixedUpdate(this);
        }

        private bool IsSawing(RigidbodyTracker inTracker, out RigidbodyTracker updatedTracker)
        {
            // Both velocities are finite differences over the fixed step. Example: the body moves
            // 0.3 along the saw axis while the zone moves 0.1 in a 0.02 s step, giving a relative
            // speed of 10 before smoothing.
            Vector3 rbVelocity = (inTracker.rb.position - inTracker.lastPosition) / Time.fixedDeltaTime;
            Vector3 zoneVelocity = (m_ZoneBody.position - m_LastZonePosition) / Time.fixedDeltaTime;
            Vector3 saw = m_Saw.transform.TransformDirection(m_SawAxis).normalized;
            Vector3 deltaVelocity = rbVelocity - zoneVelocity;
            float absDelta = Mathf.Abs(Vector3.Dot(saw, deltaVelocity));
            // SmoothDamp eases toward the raw speed with a 0.1 s smoothing time, so a single jerk
            // does not cross m_VelocityThreshold; projectedDeltaVelocity carries the damper's rate
            // between steps.
            float projVel = Mathf.SmoothDamp(inTracker.smoothedProjectedVelocity, absDelta, ref inTracker.projectedDeltaVelocity, 0.1f);
            bool isSawingVelocity = projVel > m_VelocityThreshold;

            Vector3 sawUpAxis = m_Saw.transform.TransformDirection(m_SawUpAxis).normalized;
            Vector3 zoneUpAxis = transform.TransformDirection(m_ZoneUpAxis).normalized;
            bool isSawingOrientation = Vector3.Angle(sawUpAxis, zoneUpAxis) < m_OreintationThreshold;
            
            inTracker.lastPosition = inTracker.rb.position;
            inTracker.smoothedProjectedVelocity = projVel;
            // RigidbodyTracker is a struct taken out of the list, so the caller must write this
            // updated copy back.
            updatedTracker = inTracker;
            return isSawingVelocity && isSawingOrientation;
        }

        void IFixedUpdateHandler.OnFixedUpdate()
        {
            bool isSawingNow = false;
            for (int i = 0; i < m_ActiveRigidbodies.Count; ++i)
            {
                RigidbodyTracker tracker = m_ActiveRigidbodies[i];
                // The |= still evaluates every tracker after one is found sawing. The && skips
                // IsSawing for bodies with no colliders inside, so their lastPosition and
                // smoothing stay as they were at the last measured step.
                isSawingNow |= tracker.collidersInZone > 0 && IsSawing(tracker, out tracker);
                m_ActiveRigidbodies[i] = tracker;
            }

            m_LastZonePosition = m_ZoneBody.position;

            // Each timestamp records the last step in that state. With m_Attack 1, sawing must be
            // seen on every step for over 1 s, because any non-sawing step resets
            // timeOfLastNotSawing.
            timeOfLastSawing = isSawingNow ? Time.time : timeOfLastSawing;
            timeOfLastNotSawing = isSawingNow? timeOfLastNotSawing : Time.time;

            if (isSawing && (Time.time - timeOfLastSawing) > m_Decay)
            {
                isSawing = false;
                Entity.Trigger(OnEndSawing);
            }

            if (!isSawing && (Time.time - timeOfLastNotSawing) > m_Attack)
            {
                isSawing = true;
                Entity.Trigger(OnStartSawing);
            }
        }
    }
}
