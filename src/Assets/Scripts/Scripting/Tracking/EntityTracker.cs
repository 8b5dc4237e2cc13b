/*
 * Pooled per-entity state for an entity that at least one collider currently passes for. The
 * reference count records how many passing colliders point at the entity. AddRef and RemoveRef
 * report the first and last reference, so the owner knows when to add or drop it. A timer
 * accumulates time while the entity exists, and CheckTimeInterval consumes it in threshold-sized
 * steps.
 */
using BeauPools;
using BeauUtil;
using Lorbetor.Scripting.Filters;
using UnityEngine;

namespace Lorbetor.Scripting.Tracking
{
    /// <summary>
    /// Tracks an entity, and its associated data.
    /// </summary>
    public sealed class EntityTracker : IPooledObject<EntityTracker>
    {
        private RSEntity m_Entity;
        private int m_RefCount = 0;
        private float m_TimerDuration = 0;

        #region Track

        /// <summary>
        /// Tracks an entity.
        /// </summary>
        public void Track(RSEntity inEntity)
        {
            m_Entity = inEntity;
        }

        /// <summary>
        /// Adds a reference.
        /// Returns if this is the first reference.
        /// </summary>
        public bool AddRef()
        {
            return ++m_RefCount == 1;
        }

        /// <summary>
        /// Removes a reference.
        /// Returns if there are no remaining refs.
        /// </summary>
        public bool RemoveRef()
        {
            return --m_RefCount == 0;
        }

        /// <summary>
        /// Evaluates if the tracker is active.
        /// </summary>
        public bool Update(float inDeltaTime)
        {
            // Once the entity fails its bool check, the count and timer are zeroed. Returning
            // false tells the owner to drop the tracker regardless of remaining references.
            if (!m_Entity)
            {
                m_RefCount = 0;
                m_TimerDuration = 0;
                return false;
            }

            m_TimerDuration += inDeltaTime;
            return true;
        }

        /// <summary>
        /// Returns if this is tracking the given entity.
        /// </summary>
        public bool IsTracking(RSEntity inEntity)
        {
            return ReferenceEquals(m_Entity, inEntity);
        }

        /// <summary>
        /// Returns the tracked entity.
        /// </summary>
        public RSEntity Entity()
        {
            return m_Entity;
        }

        /// <summary>
        /// Checks the important time interval.
        /// </summary>
        public bool CheckTimeInterval(float inThreshold)
        {
            // Example: threshold 2 with deltaTime 0.5 returns true on every fourth update,
            // resetting the timer each time. A threshold of 0 or less never fires and keeps the
            // timer at 0.
            if (inThreshold <= 0)
            {
                m_TimerDuration = 0; 
                return false;
            }
            if (m_TimerDuration >= inThreshold)
            {
                m_TimerDuration = 0;
                return true;
            }
            return false;
        }

        #endregion // Track

        #region IPooledObject

        void IPooledObject<EntityTracker>.OnAlloc()
        {
        }

        void IPooledObject<EntityTracker>.OnConstruct(IPool<EntityTracker> inPool)
        {
        }

        void IPooledObject<EntityTracker>.OnDestruct()
        {
        }

        void IPooledObject<EntityTracker>.OnFree()
        {
            m_Entity = null;
            m_RefCount = 0;
            m_TimerDuration = 0;
        }

        #endregion // IPooledObject
    }
}
