/*
 * Tracks which colliders of T entries sit in zones and which entities those colliders bring in,
 * reporting entity changes through an IConfiguration. A caller checks an entry with CouldTrack,
 * passes the returned id to TryStartTracking, calls Update every step, and calls TryStopTracking
 * when the entry leaves. Each collider gets a pooled ColliderTracker whose signals decide whether
 * it passes. Moving into passing adds a reference to a pooled EntityTracker for its entity, and
 * moving out removes it. The entity is added on its first reference and removed on its last, or
 * when it disappears.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using BeauUtil;
using Lorbetor.Scripting.Filters;
using UnityEngine;

namespace Lorbetor.Scripting.Tracking
{
    /// <summary>
    /// Set of tracked entities, along with other units.
    /// </summary>
    public sealed class TrackedEntitySet<T> : IDisposable where T : class
    {
        private DynamicPool<ColliderTracker> m_ColliderTrackerPool;
        private DynamicPool<EntityTracker> m_EntityTrackerPool;

        private readonly IConfiguration m_Configuration;
        /// <summary>
        /// Read once from the configuration. Every collider tracker is built with this many
        /// signals, so later changes to FilterCount are not seen.
        /// </summary>
        private readonly int m_FilterCount;
        /// <summary>
        /// Created once so each update passes the same delegate instead of allocating a new one.
        /// </summary>
        private readonly EvaluateContinuousFilterDelegate m_ContinuousFilterDelegate;

        /// <summary>
        /// Colliders currently tracked.
        /// </summary>
        private List<ColliderTracker> m_ActiveColliders = new List<ColliderTracker>();

        /// <summary>
        /// Entities currently detected.
        /// </summary>
        private List<EntityTracker> m_ActiveEntities = new List<EntityTracker>();

        public TrackedEntitySet(IConfiguration inConfiguration)
        {
            m_Configuration = inConfiguration;
            // Assigned before the collider pool is created, because ConstructColliderTracker reads
            // it whenever the pool builds a tracker.
            m_FilterCount = inConfiguration.FilterCount;
            m_ColliderTrackerPool = new DynamicPool<ColliderTracker>(4, ConstructColliderTracker);
            m_EntityTrackerPool = new DynamicPool<EntityTracker>(4, Pool.DefaultConstructor<EntityTracker>());
            m_ContinuousFilterDelegate = new EvaluateContinuousFilterDelegate(m_Configuration.EvaluateContinuousFilter);
        }

        #region Pools

        /// <summary>
        /// Prewarms the object tracker pools.
        /// </summary>
        public void PrewarmPools(int inColliders, int inEntities)
        {
            m_ColliderTrackerPool.Prewarm(inColliders);
            m_EntityTrackerPool.Prewarm(inEntities);

            // Raises list capacity too, so adding up to these counts does not grow the lists.
            // Capacity is never lowered.
            if (m_ActiveColliders.Capacity < inColliders)
            {
                m_ActiveColliders.Capacity = inColliders;
            }

            if (m_ActiveEntities.Capacity < inEntities)
            {
                m_ActiveEntities.Capacity = inEntities;
            }
        }

        private ColliderTracker ConstructColliderTracker(IPool<ColliderTracker> inPool)
        {
            return new ColliderTracker(m_FilterCount);
        }

        #endregion // Pools

        #region Begin / End

        /// <summary>
        /// Returns if the given object could be tracked.
        /// </summary>
        public bool CouldTrack(int inZoneIndex, T inEntry, out TrackedColliderId outId)
        {
            // outId stays default when the collider is missing, already tracked in this zone, or
            // fails validation.
            outId = default(TrackedColliderId);
            Collider collider = m_Configuration.GetCollider(inEntry);
            if (UnityHelper.IsReferenceNull(collider))
            {
                return false;
            }

            int index;
            // An entry whose collider already has a tracker in this zone is rejected, so one
            // collider is tracked once per zone.
            if (GetColliderTracker(inZoneIndex, collider, out index) != null)
            {
                return false;
            }

            TrackedColliderId id;
            if (!m_Configuration.ValidateObject(inZoneIndex, inEntry, out id))
            {
                return false;
            }

            // Set before the instant filters run, so a caller still receives the validated id when
            // those filters reject the entry.
            outId = id;
            if (!m_Configuration.EvaluateInstantFilters(inEntry, id))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to start tracking the given collider.
        /// </summary>
        public bool TryStartTracking(TrackedColliderId inId)
        {
            // Does not look for an existing tracker itself; callers rely on CouldTrack to rule out
            // duplicates.
            ColliderTracker tracker = m_ColliderTrackerPool.Alloc();
            tracker.Track(inId);

            // In continuous mode, a first update with zero elapsed time evaluates the filters at
            // once. Zero-attack filters can pass immediately and add the entity, while enveloped
            // ones stay at 0. Without continuous mode, the tracker is kept unconditionally and
            // first passes on the next Update.
            if (m_Configuration.ShouldEvaluateContinuous() ? UpdateColliderTracker(tracker, 0) : true)
            {
                m_ActiveColliders.Add(tracker);
                return true;
            }
            else
            {
                // A collider that cannot be tracked goes back to the pool instead of being listed.
                m_ColliderTrackerPool.Free(tracker);
                return false;
            }
        }

        /// <summary>
        /// Attempts to stop tracking the given object.
        /// </summary>
        public bool TryStopTracking(int inZoneIndex, T inEntry)
        {
            Collider collider = m_Configuration.GetCollider(inEntry);
            if (UnityHelper.IsReferenceNull(collider))
            {
                return false;
            }
            return TryStopTrackingCollider(inZoneIndex, collider);
        }

        /// <summary>
        /// Attempts to stop tracking a collider.
        /// </summary>
        public bool TryStopTrackingCollider(int inZoneIndex, Collider inCollider)
        {
            int index;
            ColliderTracker existing = GetColliderTracker(inZoneIndex, inCollider, out index);
            if (existing != null)
            {
                // Entity and pass state are read before freeing, because OnFree clears them.
                var entity = existing.Entity();
                bool bPassed = existing.Passes();
                m_ActiveColliders.RemoveAt(index);
                m_ColliderTrackerPool.Free(existing);
                // Only a passing tracker holds a reference on its entity, so only then is one
                // released.
                if (bPassed)
                    RemoveEntity(entity);
                return true;
            }
            return false;
        }

        #endregion // Begin / End

        #region Update

        public void Update(float inDeltaTime)
        {
            // Entity trackers run first, so an entity added by this step's collider pass starts
            // its timer on the next Update.
            UpdateEntityTrackers(inDeltaTime, m_Configuration.IdleThreshold);
            UpdateColliderTrackers(inDeltaTime);
        }

        #endregion // Update

        #region Cleanup

        public void Dispose()
        {
            // Clears without entity callbacks before disposing the pools. The lists are then null,
            // so the set cannot be used afterwards.
            Clear(false);
            Ref.Dispose(ref m_ColliderTrackerPool);
            Ref.Dispose(ref m_EntityTrackerPool);
            m_ActiveColliders = null;
            m_ActiveEntities = null;
        }

        public void Clear(bool inbPerformCallbacks)
        {
            // Collider trackers are freed without releasing entity references, since the entity
            // trackers are then cleared all at once.
            ClearColliderTrackers();
            ClearEntityTrackers(inbPerformCallbacks);
        }

        #endregion // Cleanup

        #region Check

        /// <summary>
        /// Returns if this set contains the given entity.
        /// </summary>
        public bool ContainsEntity(RSEntity inEntity)
        {
            for (int i = m_ActiveEntities.Count - 1; i >= 0; --i)
            {
                if (m_ActiveEntities[i].IsTracking(inEntity))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsTrackingEntity(RSEntity inEntity)
        {
            // Checks collider trackers, passing or not, so an entity can be tracked here without
            // being in ContainedEntities.
            for(int i = m_ActiveColliders.Count - 1; i >= 0; --i)
            {
                if (ReferenceEquals(m_ActiveColliders[i].Entity(), inEntity)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the set of entities tracked.
        /// </summary>
        public IEnumerable<RSEntity> ContainedEntities()
        {
            // Enumerates the live list lazily, so changing the set while iterating throws from the
            // list enumerator.
            foreach (var entry in m_ActiveEntities)
            {
                yield return entry.Entity();
            }
        }

        /// <summary>
        /// Returns the number of entities in the tracking area.
        /// </summary>
        public int EntityCount
        {
            get { return m_ActiveEntities.Count; }
        }
        
        public ColliderTracker.DebugInfo[] GetColliderDebugInfo() {
            // Returns null rather than an empty array when no collider is tracked.
            if (m_ActiveColliders.Count == 0) {
                return null; 
            }
            ColliderTracker.DebugInfo[] info = new ColliderTracker.DebugInfo[m_ActiveColliders.Count];
            for(int i = 0; i < info.Length; i++) {
                info[i] = m_ActiveColliders[i].GetDebugInfo();
            }
            return info;
        }

        #endregion // Check

        #region Collider Tracking

        private ColliderTracker GetColliderTracker(int inZoneIndex, Collider inCollider, out int outIndex)
        {
            // Linear search from the end; outIndex is -1 when nothing matches.
            for(int i = m_ActiveColliders.Count - 1; i >= 0; --i)
            {
                ColliderTracker tracker = m_ActiveColliders[i];
                if (tracker.IsTracking(inZoneIndex, inCollider))
                {
                    outIndex = i;
                    return tracker;
                }
            }

            outIndex = -1;
            return null;
        }

        private void UpdateColliderTrackers(float inDeltaTime)
        {
            // The mode is checked once per call. Continuous mode runs the filters; the other mode
            // only checks that each collider is still trackable.
            if (m_Configuration.ShouldEvaluateContinuous())
            {
                int ct = m_ActiveColliders.Count;
                // Walking backwards keeps unvisited indices valid after RemoveAt. ct drops with
                // each of this loop's own removals, so the Count check ends the pass early only if
                // something else changed the list, such as a configuration callback.
                for (int i = ct - 1; i >= 0 && m_ActiveColliders.Count == ct; --i)
                {
                    ColliderTracker tracker = m_ActiveColliders[i];
                    if (!UpdateColliderTracker(tracker, inDeltaTime))
                    {
                        m_ActiveColliders.RemoveAt(i);
                        --ct;
                        m_ColliderTrackerPool.Free(tracker);
                    }
                }
            }
            else
            {
                int ct = m_ActiveColliders.Count;
                // Same backward walk and removal pattern as the continuous loop.
                for (int i = ct - 1; i >= 0 && m_ActiveColliders.Count == ct; --i)
                {
                    ColliderTracker tracker = m_ActiveColliders[i];
                    if (!UpdateColliderTrackerMinimal(tracker))
                    {
                        m_ActiveColliders.RemoveAt(i);
                        --ct;
                        m_ColliderTrackerPool.Free(tracker);
                    }
                }
            }
        }

        private bool UpdateColliderTracker(ColliderTracker inTracker, float inDeltaTime)
        {
            // Pass state is captured before the update so a change can be detected.
            bool bWasPass = inTracker.Passes();
            if (!inTracker.Update(m_ContinuousFilterDelegate, inDeltaTime))
            {
                // A tracker that lost its collider gives up the reference it held while passing.
                if (bWasPass)
                    RemoveEntity(inTracker.Entity());
                return false;
            }

            bool bPass = inTracker.Passes();
            RSEntity entity = inTracker.Entity();
            // Only transitions touch the entity: failing to passing adds one reference and the
            // reverse removes it. Each passing collider therefore accounts for one reference.
            if (bPass != bWasPass)
            {
                if (bPass)
                {
                    AddEntity(entity);
                }
                else
                {
                    RemoveEntity(entity);
                }
            }

            return true;
        }

        private bool UpdateColliderTrackerMinimal(ColliderTracker inTracker)
        {
            // With no filters to run, a trackable collider passes, so its first minimal update
            // adds its entity.
            bool bWasPass = inTracker.Passes();
            if (!inTracker.UpdateMinimal())
            {
                if (bWasPass)
                    RemoveEntity(inTracker.Entity());
                return false;
            }

            bool bPass = inTracker.Passes();
            RSEntity entity = inTracker.Entity();
            if (bPass != bWasPass)
            {
                if (bPass)
                {
                    AddEntity(entity);
                }
                else
                {
                    RemoveEntity(entity);
                }
            }

            return true;
        }

        private void ClearColliderTrackers()
        {
            foreach(var collider in m_ActiveColliders) {
                m_ColliderTrackerPool.Free(collider);
            }
            m_ActiveColliders.Clear();
        }

        #endregion // Collider Tracking

        #region Entity Tracking

        private void AddEntity(RSEntity inEntity)
        {
            int unused;
            // Example: two colliders of the same entity start passing. The first creates the
            // tracker and fires OnEntityAdded; the second only raises its count to 2.
            bool newEntry = GetEntityTracker(inEntity, true, out unused).AddRef();
            if (newEntry)
            {
                m_Configuration.OnEntityAdded(inEntity);
                // The count reported already includes any tracker just appended.
                m_Configuration.OnEntityCountUpdated(m_ActiveEntities.Count);
            }
        }

        private void RemoveEntity(RSEntity inEntity, bool inbForce = false)
        {
            int index;
            EntityTracker tracker = GetEntityTracker(inEntity, false, out index);
            // An entity without a tracker, such as one already dropped because it disappeared, is
            // ignored.
            if (tracker == null)
                return;
            
            // inbForce drops the entity whatever its count. Otherwise it goes only when the last
            // reference is released: 2 to 1 keeps it, and 1 to 0 removes it.
            if (inbForce || tracker.RemoveRef()) {
                m_ActiveEntities.RemoveAt(index);
                m_EntityTrackerPool.Free(tracker);
                m_Configuration.OnEntityRemoved(inEntity);
                m_Configuration.OnEntityCountUpdated(m_ActiveEntities.Count);
            }
        }

        private EntityTracker GetEntityTracker(RSEntity inEntity, bool inbCreate, out int outIndex)
        {
            for(int i = m_ActiveEntities.Count - 1; i >= 0; --i)
            {
                EntityTracker tracker = m_ActiveEntities[i];
                if (tracker.IsTracking(inEntity))
                {
                    outIndex = i;
                    return tracker;
                }
            }

            // When asked to create, the new tracker is appended with a count of 0 and outIndex
            // points at it. AddEntity then adds the first reference.
            if (inbCreate)
            {
                EntityTracker tracker = m_EntityTrackerPool.Alloc();
                tracker.Track(inEntity);
                m_ActiveEntities.Add(tracker);
                outIndex = m_ActiveEntities.Count - 1;
                return tracker;
            }

            outIndex = -1;
            return null;
        }

        private void UpdateEntityTrackers(float inDeltaTime, float inIdleThreshold)
        {
            int ct = m_ActiveEntities.Count;
            // Same backward walk and Count guard as the collider loop, since the callbacks below
            // can change the list.
            for (int i = ct - 1; i >= 0 && m_ActiveEntities.Count == ct; --i)
            {
                EntityTracker tracker = m_ActiveEntities[i];
                if (!UpdateEntityTracker(tracker, inDeltaTime, inIdleThreshold))
                {
                    // Read before freeing, because OnFree clears the entity. A vanished entity is
                    // removed whatever its reference count; collider trackers still passing for it
                    // later find no tracker and release nothing.
                    RSEntity entity = tracker.Entity();
                    m_ActiveEntities.RemoveAt(i);
                    --ct;
                    m_EntityTrackerPool.Free(tracker);
                    m_Configuration.OnEntityRemoved(entity);
                    m_Configuration.OnEntityCountUpdated(m_ActiveEntities.Count);
                }
            }
        }

        private bool UpdateEntityTracker(EntityTracker inTracker, float inDeltaTime, float inIdleThreshold)
        {
            if (!inTracker.Update(inDeltaTime))
            {
                return false;
            }

            // OnEntityIdle fires each time the accumulated time reaches IdleThreshold, and then
            // counting restarts.
            if (inTracker.CheckTimeInterval(inIdleThreshold))
            {
                m_Configuration.OnEntityIdle(inTracker.Entity());
            }

            return true;
        }

        private void ClearEntityTrackers(bool inbPerformCallbacks)
        {
            // An empty set returns without callbacks, not even a count of 0.
            if (m_ActiveEntities.Count == 0)
            {
                return;
            }

            if (inbPerformCallbacks)
            {
                // Entities are gathered into a set, which drops duplicates. Each is read before
                // its tracker is freed, since freeing clears the entity.
                using (PooledSet<RSEntity> set = PooledSet<RSEntity>.Create())
                {
                    foreach (var entry in m_ActiveEntities)
                    {
                        set.Add(entry.Entity());
                        m_EntityTrackerPool.Free(entry);
                    }
                    // The list is emptied before any callback runs, so callbacks see an empty set.
                    m_ActiveEntities.Clear();

                    foreach (var entry in set)
                    {
                        m_Configuration.OnEntityRemoved(entry);
                    }

                    m_Configuration.OnEntityCountUpdated(0);
                }
            }
            else
            {
                foreach (var entry in m_ActiveEntities)
                {
                    m_EntityTrackerPool.Free(entry);
                }
                m_ActiveEntities.Clear();
            }
        }

        #endregion // Entity Tracking

        #region Interfaces

        /// <summary>
        /// Supplies colliders, validation, filters and callbacks from the owner. The callbacks run
        /// inside this set's own calls and Update, while its lists are being changed.
        /// </summary>
        public interface IConfiguration
        {
            /// <summary>
            /// Returns the collider referenced by the given entry.
            /// </summary>
            Collider GetCollider(T inEntry);

            /// <summary>
            /// Validates the given entry.
            /// </summary>
            bool ValidateObject(int inZoneIndex, T inEntry, out TrackedColliderId outId);

            /// <summary>
            /// Evaluates the instant filters for a given entry.
            /// </summary>
            bool EvaluateInstantFilters(T inEntry, TrackedColliderId inId);

            /// <summary>
            /// Evaluates a continuous filter.
            /// </summary>
            void EvaluateContinuousFilter(TrackedColliderId inObject, int inFilterIndex, ref FilterSignal ioSignal, float inDeltaTime);

            /// <summary>
            /// Returns if the continuous filters should be evaluated per-frame/per-physics cycle.
            /// </summary>
            bool ShouldEvaluateContinuous();
            
            /// <summary>
            /// Called when an entity has been added.
            /// </summary>
            void OnEntityAdded(RSEntity inEntity);

            /// <summary>
            /// Called when an entity has become idle.
            /// </summary>
            void OnEntityIdle(RSEntity inEntity);

            /// <summary>
            /// Called when an entity has been removed.
            /// </summary>
            void OnEntityRemoved(RSEntity inEntity);

            /// <summary>
            /// Called when the entity count has changed.
            /// </summary>
            void OnEntityCountUpdated(int inCount);

            /// <summary>
            /// Number of filters to track.
            /// </summary>
            int FilterCount { get; }

            /// <summary>
            /// Threshold (in seconds) for an entity to be considered idle.
            /// </summary>
            float IdleThreshold { get; }
        }

        #endregion // Interfaces
    }
}
