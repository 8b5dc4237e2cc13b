/*
 * Base for scripted trigger volumes that watch one or more trigger colliders and fire RuleScript
 * triggers as entities come and go. Registering attaches one FilteredTriggerListener to each
 * distinct zone GameObject, each holding a FilterLambda that routes enter and exit events back
 * into this volume. Entered colliders go to a TrackedEntitySet, which calls back through
 * IConfiguration for validation, instant and continuous filters, and add, idle, remove and count
 * events; those events map onto the Triggers ids. Listeners are enabled only while the block is
 * executing and the component is active. Each late fixed update advances the set by the fixed
 * timestep and then lets the listeners process their occupants.
 */
using System;
using System.Collections.Generic;
using Beaudio;
using BeauData;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using Filament.Debugging;
using static PhysicsUtil;
using Lorbetor;
using Lorbetor.Scripting.Filters;
using Lorbetor.Scripting.Tracking;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent]
    public abstract class RSAbstractTriggerVolume : RSComponent, ILateFixedUpdateHandler, TrackedEntitySet<Collider>.IConfiguration
    {
        /// <summary>
        /// Binds a zone index to its owning volume and is handed to each listener; a
        /// default-constructed value has no context, so isAssigned reports false.
        /// </summary>
        public struct FilterLambda
        {
            private int m_Zone;
            private RSAbstractTriggerVolume m_Context;

            public FilterLambda(int zone, RSAbstractTriggerVolume context)
            {
                m_Zone = zone;
                m_Context = context;
            }

            public bool isAssigned { get { return m_Context != null; } }

            /// <summary>
            /// Only asks the set whether the collider could be tracked; until OnInitialized has
            /// created the set this returns false with a default id.
            /// </summary>
            public bool CanTrack(Collider inCollider, out TrackedColliderId outId)
            {
                if (m_Context.m_EntitySet != null)
                {
                    return m_Context.m_EntitySet.CouldTrack(m_Zone, inCollider, out outId);
                }
                else
                {
                    outId = default(TrackedColliderId);
                    return false;
                }
            }

            /// <summary>
            /// Goes through OnListenerTriggerEnter, so tracking only starts while executing and not
            /// suppressed.
            /// </summary>
            public void Track(TrackedColliderId inId)
            {
                m_Context.OnListenerTriggerEnter(inId);
            }

            /// <summary>
            /// The zone index travels with the collider, so the set can identify the exact record
            /// to stop tracking.
            /// </summary>
            public void UnTrack(Collider inCollider)
            {
                m_Context.OnListenerTriggerExit(m_Zone, inCollider);
            }
        }

        #region Inspector

        [SerializeField, Tooltip("Colliders to detect objects within")]
        protected Collider[] m_Zones;

        /// <summary>
        /// Exposed to the entity set as IdleThreshold.
        /// </summary>
        [SerializeField, Tooltip("If set, this will dispatch Idle triggers every [x] seconds while an entity is within the volume.")]
        protected float m_IdlePeriod = 0.1f;

        /// <summary>
        /// Controls two things: whether StopExecuting clears with exit triggers, and whether
        /// OnExitingLiveMode suppresses further enter and exit callbacks.
        /// </summary>
        [SerializeField, Tooltip("If set, Exit triggers will dispatch when exiting live mode")]
        private bool m_LiveModeExitTriggers = false;

        #endregion // Inspector

        #region State

        [NonSerialized]
        protected TrackedEntitySet<Collider> m_EntitySet;
        [NonSerialized]
        private List<FilteredTriggerListener> m_Listeners;
        /// <summary>
        /// While true, enter and exit callbacks are dropped; it is set in OnExitingLiveMode and
        /// reset in StopExecuting.
        /// </summary>
        [NonSerialized]
        private bool m_SuppressTriggers = false;
        /// <summary>
        /// Snapshot of HasContinuousFilters returned by ShouldEvaluateContinuous; it is refreshed
        /// only in OnInitialized and CacheRefs.
        /// </summary>
        [NonSerialized]
        private bool m_HasContinuousFiltersCached;

        #endregion // State

        #region Triggers

        /// <summary>
        /// Each id is fired from one IConfiguration callback below: added fires enter, idle fires
        /// idle, removed fires exit and count updates fire count change.
        /// </summary>
        static public class Triggers
        {
            [RSTrigger("trigger-volume:on-object-enter", Name = "Triggers/Trigger Volume/On Object Enter", Description = "Triggers when an entity enters and passes all filters", ParameterType = typeof(RSEntity), ParameterName = "Entity")]
            static public readonly RSTriggerId OnObjectEnter;

            [RSTrigger("trigger-volume:on-object-idle", Name = "Triggers/Trigger Volume/On Object Idle", Description = "Triggers periodically when an entity remains in the volume and passes all filters", ParameterType = typeof(RSEntity), ParameterName = "Entity")]
            static public readonly RSTriggerId OnObjectIdle;

            [RSTrigger("trigger-volume:on-object-count-change", Name = "Triggers/Trigger Volume/On Object Count Change", Description = "Triggers when the number of contained passing entities changes", ParameterType = typeof(int), ParameterName = "Count")]
            static public readonly RSTriggerId OnObjectCountChange;

            [RSTrigger("trigger-volume:on-object-exit", Name = "Triggers/Trigger Volume/On Object Exit", Description = "Triggers when an entity exits or fails any filters after entering", ParameterType = typeof(RSEntity), ParameterName = "Entity")]
            static public readonly RSTriggerId OnObjectExit;
        }

        #endregion // Triggers

        #region Filters

        /// <summary>
        /// Values are cast to int as filter indices, and MAX serves as the filter count, so
        /// reordering or inserting members shifts which index each filter receives.
        /// </summary>
        protected enum ContinuousFilterType : byte
        {
            Time,

            Physics_Speed,
            Physics_AngularSpeed,
            Physics_Direction,
            Physics_Resting,
            Physics_RobotContact,

            Transform_Orientation,
            Transform_DirectionTo,
            Transform_DistanceTo,

            MAX
        }

        /// <summary>
        /// Decides whether a collider in the given zone belongs to a trackable entity and builds
        /// its id; returning false keeps it out of the set.
        /// </summary>
        protected abstract bool ValidateCollider(int inZoneIndex, Collider inEntry, out TrackedColliderId outId);

        protected abstract bool EvaluateInstantFilters(Collider inEntry, TrackedColliderId inId);

        protected abstract void EvaluateContinuousFilter(TrackedColliderId inObject, ContinuousFilterType inFilterType, ref FilterSignal ioSignal, float inDeltaTime);

        protected abstract bool HasContinuousFilters();

        protected abstract int GetInitialOccupantCapacity();

        #endregion // Filters

        #region Unity Events

        /// <summary>
        /// Listeners are registered early but left disabled; the later call from OnInitialized hits
        /// the early-return guard.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            RegisterListeners();
            SetListenersActive(false);
        }

        private void OnEnable()
        {
            // m_IsExecuting comes from the base, so re-enabling the component only turns listeners
            // back on during execution.
            SetListenersActive(m_IsExecuting);
        }

        private void OnDisable()
        {
            // Tracked entities are cleared, passing m_IsExecuting as the flag that StopExecuting
            // fills from m_LiveModeExitTriggers.
            SetListenersActive(false);
            if (m_EntitySet != null)
                m_EntitySet.Clear(m_IsExecuting);
        }

        protected override void OnDestroy()
        {
            DeregisterListeners();
            base.OnDestroy();
        }

        #endregion // Unity Events

        #region Listeners

        private void RegisterListeners()
        {
            // Both Awake and OnInitialized call this method, so a second call must do nothing.
            if (m_Listeners != null)
                return;

            // With no zones set, the component's own collider is used if it is a trigger;
            // otherwise m_Listeners stays null and the volume detects nothing.
            if (m_Zones.Length == 0)
            {
                Collider collider = GetComponent<Collider>();
                if (collider != null && collider.isTrigger)
                    m_Zones = new Collider[] { collider };
                else
                    return;
            }

            int initialCapacity = GetInitialOccupantCapacity();

            m_Listeners = new List<FilteredTriggerListener>(m_Zones.Length);

            // The pooled set deduplicates GameObjects, so several zone colliders on one object
            // share a single listener that uses the first index. For example, zones [A on X, B on
            // X, C on Y] give listeners on X with Id 0 and Y with Id 2.
            using(var set = PooledSet<GameObject>.Create())
            {
                for (int i = 0; i < m_Zones.Length; i++)
                {
                    Collider collider = m_Zones[i];
                    GameObject obj = collider.gameObject;

                    if (set.Add(obj))
                    {
                        FilteredTriggerListener listener = obj.AddComponent<FilteredTriggerListener>();
                        m_Listeners.Add(listener);

                        // Id is the zone index, not the position in m_Listeners.
                        listener.Id = i;
                        listener.SetFilter(new FilterLambda(i, this));
                        listener.EnsureOccupantCapacity(initialCapacity);
                    }
                }
            }
        }

        private void DeregisterListeners()
        {
            if (m_Listeners != null)
            {
                for (int i = m_Listeners.Count - 1; i >= 0; i--)
                {
                    // Each listener drops its FilterLambda so it stops calling back into this
                    // volume.
                    m_Listeners[i].ReleaseFilter();
                }

                m_Listeners.Clear();
                m_Listeners = null;
            }
        }

        private void SetListenersActive(bool inbActive)
        {
            // Unity's bool conversion is false for a destroyed component, which guards calls made
            // during teardown.
            if (!this)
                return;

            if (m_Listeners != null)
            {
                for (int i = m_Listeners.Count - 1; i >= 0; i--)
                {
                    m_Listeners[i].enabled = inbActive;
                }
            }
        }

        #endregion // Listeners

        #region Callbacks

        private void OnListenerTriggerEnter(TrackedColliderId inId)
        {
            // Enters that arrive while not executing or while suppressed are dropped, not queued.
            if (m_IsExecuting && !m_SuppressTriggers)
            {
                m_EntitySet.TryStartTracking(inId);
            }
        }

        private void OnListenerTriggerExit(int inIndex, Collider inCollider)
        {
            // A destroyed collider compares false under Unity's operator, so its exit is ignored;
            // suppression also blocks exits even when not executing.
            if (!inCollider || m_SuppressTriggers)
                return;

            if (m_IsExecuting)
            {
                m_EntitySet.TryStopTracking(inIndex, inCollider);
            }
        }

        #endregion // Callbacks

        #region Block Interface

        public override void OnInitialized()
        {
            base.OnInitialized();

            // The set is created here rather than in Awake, so FilterLambda.CanTrack rejects
            // everything until initialization.
            m_EntitySet = new TrackedEntitySet<Collider>(this);
            RegisterListeners();
            SetListenersActive(false);
            m_HasContinuousFiltersCached = HasContinuousFilters();

            // Unsubscribed in OnDestroyed.
            Entity.OnExitingLiveMode += OnExitingLiveMode;
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
            UpdateContract.RegisterLateFixedUpdate(this);
            // isActiveAndEnabled keeps listeners off for a disabled component; OnEnable turns them
            // on later.
            SetListenersActive(isActiveAndEnabled);
        }

        public override void StopExecuting()
        {
            if (m_EntitySet != null)
                m_EntitySet.Clear(m_LiveModeExitTriggers);

            // Reset so that the next execution accepts triggers again.
            m_SuppressTriggers = false;

            UpdateContract.DeregisterLateFixedUpdate(this);
            SetListenersActive(false);
            base.StopExecuting();
        }

        public override void OnDestroyed()
        {
            Entity.OnExitingLiveMode -= OnExitingLiveMode;

            DeregisterListeners();

            // The null-conditional covers a destroy that arrives before OnInitialized created the
            // set.
            m_EntitySet?.Dispose();
            m_EntitySet = null;

            base.OnDestroyed();
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();

            m_HasContinuousFiltersCached = HasContinuousFilters();
        }

        #endregion // Block Interface

        #region Block Logic

        private void OnExitingLiveMode()
        {
            // When exit triggers are unwanted, the overlaps that end during shutdown stop
            // producing enter and exit events.
            m_SuppressTriggers = !m_LiveModeExitTriggers;
        }

        #endregion // Block Logic

        #region Queries

        [RSQuery("trigger-volume:object-count", Name = "Triggers/Trigger Volume/Object Count", Description="Returns the number of contained entities that pass all filters")]
        public int ObjectCount()
        {
            return m_EntitySet.EntityCount;
        }

        [RSQuery("trigger-volume:contains-object", Name = "Triggers/Trigger Volume/Contains Object", Description="Returns if the given entity is contained in the volume and passes all filters")]
        public bool ContainsObject([RSParameter("Entity")] RSEntity inEntity)
        {
            // A null entity is never contained; the same holds in TrackingObject.
            if (inEntity == null)
                return false;

            return m_EntitySet.ContainsEntity(inEntity);
        }

        [RSQuery("trigger-volume:tracking-object", Name = "Triggers/Trigger Volume/Tracking Object", Description="Returns if the given entity is being tracked by the volume. Does not have to be passing all filters")]
        public bool TrackingObject([RSParameter("Entity")] RSEntity inEntity)
        {
            if (inEntity == null)
                return false;

            return m_EntitySet.IsTrackingEntity(inEntity);
        }

        #endregion // Queries

        void ILateFixedUpdateHandler.OnLateFixedUpdate()
        {
            using (new AutoSyncScope(false))
            {
                // The set is advanced by the fixed timestep before the listeners process their
                // occupants.
                m_EntitySet?.Update(Time.fixedDeltaTime);
                
                if (m_Listeners != null)
                {
                    for (int i = m_Listeners.Count - 1; i >= 0; --i)
                    {
                        m_Listeners[i].ProcessOccupants();
                    }
                }
            }
        }

        #region TrackedEntitySet.IConfiguration

        /// <summary>
        /// MAX is the number of filter types, so indices run from 0 to MAX-1.
        /// </summary>
        int TrackedEntitySet<Collider>.IConfiguration.FilterCount { get { return (int) ContinuousFilterType.MAX; } }

        float TrackedEntitySet<Collider>.IConfiguration.IdleThreshold { get { return m_IdlePeriod; } }

        /// <summary>
        /// A trigger volume's entry already is its collider.
        /// </summary>
        Collider TrackedEntitySet<Collider>.IConfiguration.GetCollider(Collider inEntry) { return inEntry; }

        bool TrackedEntitySet<Collider>.IConfiguration.ValidateObject(int inZoneIndex, Collider inEntry, out TrackedColliderId outId) { return ValidateCollider(inZoneIndex, inEntry, out outId); }

        bool TrackedEntitySet<Collider>.IConfiguration.EvaluateInstantFilters(Collider inEntry, TrackedColliderId inId) { return EvaluateInstantFilters(inEntry, inId); }

        /// <summary>
        /// The set's int filter index is cast back to the enum for subclasses.
        /// </summary>
        void TrackedEntitySet<Collider>.IConfiguration.EvaluateContinuousFilter(TrackedColliderId inObject, int inFilterIndex, ref FilterSignal ioSignal, float inDeltaTime) { EvaluateContinuousFilter(inObject, (ContinuousFilterType) inFilterIndex, ref ioSignal, inDeltaTime); }

        void TrackedEntitySet<Collider>.IConfiguration.OnEntityAdded(RSEntity inEntity) { Entity.Trigger(Triggers.OnObjectEnter, inEntity); }

        /// <summary>
        /// Idle fires only when some script listens for it, which avoids a periodic dispatch that
        /// nothing handles.
        /// </summary>
        void TrackedEntitySet<Collider>.IConfiguration.OnEntityIdle(RSEntity inEntity) { if (Entity.IsListeningForTrigger(Triggers.OnObjectIdle)) Entity.Trigger(Triggers.OnObjectIdle, inEntity); }

        void TrackedEntitySet<Collider>.IConfiguration.OnEntityRemoved(RSEntity inEntity) { Entity.Trigger(Triggers.OnObjectExit, inEntity); }

        void TrackedEntitySet<Collider>.IConfiguration.OnEntityCountUpdated(int inCount) { Entity.Trigger(Triggers.OnObjectCountChange, inCount); }

        bool TrackedEntitySet<Collider>.IConfiguration.ShouldEvaluateContinuous() { return m_HasContinuousFiltersCached; }

        #endregion // TrackedEntitySet.IConfiguration
    } // class RSAbstractTriggerVolume
} // namespace Scripting
