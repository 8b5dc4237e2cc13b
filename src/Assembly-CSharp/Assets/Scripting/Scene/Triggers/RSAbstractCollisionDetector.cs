/*
 * Turns physics collisions on a set of zone colliders into rule-script impact triggers and leaves
 * the filter checks to subclasses. A CollisionListener component is added to each zone's
 * GameObject, or to its rigidbody's GameObject, and its enter events funnel into
 * OnListenerCollisionEnter. Listeners are active only while the script is executing and the
 * component is enabled. Each collision that passes the impact filters starts a cooldown of
 * m_MinDelay seconds. A fixed-update handler counts the cooldown down, and collisions during it
 * are dropped before any filter runs.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using BeauRoutine.Extensions;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using Lorbetor.Scripting.Tracking;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent]
    public abstract class RSAbstractCollisionDetector : RSComponent,
        IFixedUpdateHandler
    {
        static public class Triggers
        {
            [RSTrigger("collision-detector:on-object-impact", Name = "Triggers/Collision Detector/On Object Impact", Description = "Triggers when an entity impacts the collision detector", ParameterType = typeof(RSEntity), ParameterName = "Entity")]
            public readonly static RSTriggerId OnObjectImpact;

            [RSTrigger("collision-detector:on-impact", Name = "Triggers/Collision Detector/On Impact", Description = "Triggers when any rigidbody that passes all filters impacts the collision detector", ParameterType = typeof(float), ParameterName = "Impluse Applied")]
            public readonly static RSTriggerId OnImpact;

        }

        #region Inspector

        /// <summary>
        /// When this array is empty, the GameObject's own non-trigger collider is used instead.
        /// </summary>
        [SerializeField]
        [Tooltip("Colliders to detect collisions from")]
        protected Collider[] m_Zones = null;
        
        [SerializeField]
        [Tooltip("Minimum delay between successive collision events, in seconds")]
        protected float m_MinDelay = 0;

        #endregion // Inspector

        /// <summary>
        /// Listeners on GameObjects without a rigidbody receive collisions for that collider
        /// itself. Listeners on rigidbody GameObjects hear every collider of that body, so their
        /// events are checked against m_Zones before use.
        /// </summary>
        [NonSerialized] private List<CollisionListener> m_ColliderListeners;
        [NonSerialized] private List<CollisionListener> m_RigidbodyListeners;

        /// <summary>
        /// Remaining cooldown in seconds; zero or less means the next collision may be handled.
        /// </summary>
        [NonSerialized] private float m_CurrentDelay;

        #region Unity Callbacks

        protected override void Awake()
        {
            base.Awake();

            // Listeners start disabled until the script starts executing.
            RegisterListeners();
            SetListenersActive(false);
        }

        private void OnEnable()
        {
            // Enabling the component before execution starts leaves the listeners off.
            SetListenersActive(m_IsExecuting);
        }

        private void OnDisable()
        {
            SetListenersActive(false);
        }

        protected override void OnDestroy()
        {
            DeregisterListeners();
            base.OnDestroy();
        }

        private void RegisterListeners()
        {
            // Called from both Awake and OnInitialized; the null check keeps the second call from
            // adding another set of listener components.
            if (m_ColliderListeners != null)
                return;

            m_ColliderListeners = new List<CollisionListener>();
            m_RigidbodyListeners = new List<CollisionListener>();

            // Trigger colliders do not report collisions, so only a non-trigger collider serves as
            // the fallback. If there is none, the lists stay empty but non-null and nothing is
            // listened to.
            if (m_Zones.Length == 0)
            {
                Collider thisCollider = GetComponent<Collider>();
                if (thisCollider != null && !thisCollider.isTrigger)
                {
                    m_Zones = new Collider[] { thisCollider };
                }
                else
                {
                    return;
                }
            }

            using(var set = PooledSet<GameObject>.Create())
            {
                for (int i = 0; i < m_Zones.Length; ++i)
                {
                    Collider zone = m_Zones[i];
                    // Unity delivers collision events to the GameObject that holds the rigidbody,
                    // so for colliders attached to a body the listener goes on the body's
                    // GameObject.
                    Rigidbody zoneBody = zone.attachedRigidbody;

                    GameObject gobj = zoneBody.IsReferenceNull() ? zone.gameObject : zoneBody.gameObject;

                    // The set allows one listener per GameObject, so several zones on one
                    // rigidbody share a single listener and each collision is handled once.
                    if (set.Add(gobj))
                    {
                        CollisionListener listener = gobj.AddComponent<CollisionListener>();
                        listener.SetOccupantTracking(false);

                        if (!zoneBody.IsReferenceNull())
                        {
                            m_RigidbodyListeners.Add(listener);
                            listener.onCollisionEnter.AddListener(OnRigidbodyListenerCollisionEnter);
                        }
                        else
                        {
                            m_ColliderListeners.Add(listener);
                            listener.onCollisionEnter.AddListener(OnListenerCollisionEnter);
                        }
                    }
                }
            }
        }

        private void DeregisterListeners()
        {
            if (m_ColliderListeners != null)
            {
                // Removes the handlers from each listener, then drops the lists.
                for (int i = m_ColliderListeners.Count - 1; i >= 0; --i)
                {
                    m_ColliderListeners[i].onCollisionEnter.RemoveListener(OnListenerCollisionEnter);
                }

                m_ColliderListeners.Clear();
                m_ColliderListeners = null;
            }

            if (m_RigidbodyListeners != null)
            {
                for (int i = m_RigidbodyListeners.Count - 1; i >= 0; --i)
                {
                    m_RigidbodyListeners[i].onCollisionEnter.RemoveListener(OnRigidbodyListenerCollisionEnter);
                }

                m_RigidbodyListeners.Clear();
                m_RigidbodyListeners = null;
            }
        }

        private void SetListenersActive(bool inbActive)
        {
            // Unity's bool conversion is false for a destroyed component, which keeps the loops
            // from touching listeners during teardown.
            if (!this)
                return;

            if (m_ColliderListeners != null)
            {
                for (int i = m_ColliderListeners.Count - 1; i >= 0; --i)
                {
                    m_ColliderListeners[i].enabled = inbActive;
                }
            }

            if (m_RigidbodyListeners != null)
            {
                for (int i = m_RigidbodyListeners.Count - 1; i >= 0; --i)
                {
                    m_RigidbodyListeners[i].enabled = inbActive;
                }
            }
        }

        #endregion // Unity Callbacks

        #region Event Listeners

        private void OnRigidbodyListenerCollisionEnter(Collision inCollision)
        {
            // The collision may involve a collider of the body that is not a zone. The first
            // contact on a zone forwards the collision and returns, so several zone contacts still
            // produce one event.
            for (int i = inCollision.contactCount - 1; i >= 0; --i)
            {
                Collider thisCollider = inCollision.GetContact(i).thisCollider;
                if (Array.IndexOf(m_Zones, thisCollider) < 0)
                    continue;

                OnListenerCollisionEnter(inCollision);
                return;
            }
        }

        private void OnListenerCollisionEnter(Collision inCollision)
        {
            if (!m_IsExecuting)
                return;

            // The cooldown check runs before any filter.
            if (m_CurrentDelay > 0)
                return;

            if (!EvaluateImpactFilters(inCollision))
                return;

            // The cooldown starts once the impact filters pass, before the entity checks. A
            // collision that then fails ValidateCollision or the instant filters still blocks
            // later ones for m_MinDelay seconds.
            m_CurrentDelay = m_MinDelay;

            // -1 is passed as the zone index because the listener does not report which zone was
            // hit.
            if (!ValidateCollision(-1, inCollision, out var id))
                return;

            if (!EvaluateInstantFilters(inCollision, id))
                return;

            // OnImpact fires for every accepted collision and carries the impulse magnitude;
            // OnObjectImpact follows only when an entity was found.
            Entity.Trigger(Triggers.OnImpact, inCollision.impulse.magnitude);

            if (!id.Entity.IsReferenceNull())
            {
                Entity.Trigger(Triggers.OnObjectImpact, id.Entity);
            }
        }

        #endregion // Event Listeners

        #region Updates

        /// <summary>
        /// Runs first, on the raw collision; false drops the collision without starting the
        /// cooldown.
        /// </summary>
        protected abstract bool EvaluateImpactFilters(Collision inImpact);
        
        /// <summary>
        /// Builds the id for the other collider; false drops the collision after the cooldown has
        /// started.
        /// </summary>
        protected abstract bool ValidateCollision(int inZoneIndex, Collision inEntry, out TrackedColliderId outId);
        /// <summary>
        /// Runs last, on the id produced by ValidateCollision.
        /// </summary>
        protected abstract bool EvaluateInstantFilters(Collision inEntry, TrackedColliderId inId);

        #endregion // Updates

        #region Overrides

        public override void OnInitialized() {
            base.OnInitialized();
            RegisterListeners();
            SetListenersActive(false);
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
            // Fixed update is registered only while executing, so the cooldown holds its value
            // while the script is stopped.
            UpdateContract.RegisterFixedUpdate(this);
            // isActiveAndEnabled keeps the listeners off when the component or its GameObject is
            // inactive.
            SetListenersActive(isActiveAndEnabled);
        }

        public override void StopExecuting()
        {
            SetListenersActive(false);
            UpdateContract.DeregisterFixedUpdate(this);
            base.StopExecuting();
        }

        public override void OnDestroyed()
        {
            DeregisterListeners();
            base.OnDestroyed();
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();
        }

        #endregion // Overrides

        #region IUpdate

        /// <summary>
        /// Counts the cooldown down once per physics step. Example: m_MinDelay 0.1 with a fixed
        /// step of 0.02 s clears after about five steps. With m_MinDelay 0 the cooldown never
        /// becomes positive, and every collision is handled.
        /// </summary>
        void IFixedUpdateHandler.OnFixedUpdate()
        {
            if (m_CurrentDelay > 0)
                m_CurrentDelay -= Time.fixedDeltaTime;
        }

        #endregion // IUpdate
    }
}
