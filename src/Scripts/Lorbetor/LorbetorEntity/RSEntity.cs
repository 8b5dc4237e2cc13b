/*
 * Connects a Unity GameObject to the RuleScript runtime as an entity. It caches its RSComponents,
 * transform and rule table, registers itself with the system's entity manager, and exposes
 * transform queries and actions that rule scripts reach by their string ids. The IRSRuntimeEntity
 * hooks form its lifecycle: InitializeTable builds the runtime rule table, and OnPreInitialize
 * captures the starting active state and local transform and subscribes to live mode messages.
 * OnInitialize and OnPostInitialize then notify the components in priority order and start
 * execution, and OnDestroyed undoes all of it. The later hooks depend on state that
 * OnPreInitialize sets, so it must run before them. When the live-mode-only flag is set, execution
 * waits for Playspace live mode, and leaving live mode puts the rules, the active state and the
 * transform back to their captured values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BeauData;
using BeauCast;
using BeauPools;
using BeauUtil;
using BeauUtil.Variants;
using BeauRoutine;
using RuleScript;
using RuleScript.Data;
using RuleScript.Metadata;
using RuleScript.Runtime;
using RuleScript.Library;
using UnityEngine;

namespace Lorbetor.Scripting {
    /// <summary>
    /// ExecuteAlways makes Awake, OnEnable and OnDisable run in the editor too, which is why each
    /// of those callbacks checks Application.IsPlaying before acting. DisallowMultipleComponent
    /// keeps one entity per GameObject, so GetComponent&lt;RSEntity&gt; in Find resolves to that
    /// one.
    /// </summary>
    [DisallowMultipleComponent, ExecuteAlways, AddComponentMenu("Scripting/RS Entity")]
    public sealed class RSEntity : MonoBehaviour, IRSRuntimeEntity, IRSEntity, ICacheRefs, IPooledObject<RSEntity>, IRSCustomPersistDataProvider {
        #region Inspector

        /// <summary>
        /// The prefab name can be edited only in prefab mode. It is exposed read-only through
        /// Prefab and IRSEntity.Prefab, and nothing in this class assigns it at runtime.
        /// </summary>
        [Header("Prefab Settings")]

        [Tooltip("Name of this entity's prefab, for use in lookups"), SerializeField, PrefabModeOnly]
        private string m_PrefabName = string.Empty;

        /// <summary>
        /// m_Id starts as RSEntityId.Null and changes only through the explicit IRSEntity.Id
        /// setter. IsAlive treats a Null id as not alive even while the Unity object still exists.
        /// </summary>
        [Header("Entity Settings")]

        [SerializeField]
        private RSEntityId m_Id = RSEntityId.Null;

        /// <summary>
        /// Name and group are writable through the IRSEntity interface but read-only through the
        /// public Name and Group properties.
        /// </summary>
        [Tooltip("Entity name, for use in lookups"), SerializeField]
        private string m_EntityName = string.Empty;

        [Tooltip("Group for this entity, for use in lookups"), SerializeField]
        private RSGroupId m_EntityGroup = RSGroupId.Null;

        /// <summary>
        /// This flag steers the whole lifecycle. It selects ActiveStateMask, decides whether
        /// OnPreInitialize subscribes to live mode messages, and decides whether OnPostInitialize
        /// starts execution at once or locks the entity and waits.
        /// </summary>
        [Header("Lorbetor Settings")]

        [Tooltip("If set:\n" +
            " - After initialization, no rules will be processed until Live Mode starts.\n" +
            " - Once Live Mode stops, all RSComponents will be reset and rules stop processing again.")]
        [SerializeField]
        private bool m_LiveModeOnly = true;

        /// <summary>
        /// The same phase is reported both as UpdatePhase and as IRSRuntimeEntity.ExecutionPhase.
        /// </summary>
        [Tooltip("Timing that governs when rule tables update"), SerializeField]
        private RoutinePhase m_UpdatePhase = RoutinePhase.Update;

        private const string LIVE_MODE_TOOLTIP = "If set:\n" +
            " - After initialization, no rules will be processed until Live Mode starts.\n" +
            " - Once Live Mode stops, all RSComponents will be reset and rules stop processing again.";

        /// <summary>
        /// m_Transform and m_Components are filled by CacheRefs during play-mode Awake. m_Manager
        /// is assigned in this class only through the IRSEntity.Manager setter.
        /// </summary>
        [SerializeField, BeauUtil.HideInEditor] private Transform m_Transform;
        /// <summary>
        /// Sorted by descending Priority in CacheRefs. Every lifecycle loop walks it directly in
        /// that order, so it must be filled before any of those hooks or live mode handlers run.
        /// </summary>
        [SerializeField, HideInInspector] private RSComponent[] m_Components;
        [SerializeField, BeauUtil.HideInEditor] private RSEntityMgr m_Manager;
        /// <summary>
        /// If this is left empty, CacheRefs falls back to an RSRuleTable on the same GameObject.
        /// InitializeTable reads its TableData only once, when the runtime table is first created.
        /// </summary>
        [SerializeField, Tooltip("Rule table that governs this object's behavior")]
        private RSRuleTable m_RuleTable;

        /// <summary>
        /// Backing store for LinksAccessor. It may be null, and every accessor method treats null
        /// as an empty set of links.
        /// </summary>
        [SerializeField, Tooltip("Set of links to other entities")]
        private EntityLink[] m_EntityLinks;

        #endregion // Inspector

        /// <summary>
        /// Created by InitializeTable and dropped by DestroyTable. OnLiveModeChanged calls ResetAll
        /// on it when live mode ends, so it must exist whenever that message can arrive.
        /// </summary>
        [NonSerialized] private RSRuntimeRuleTable m_RuntimeTable;
        [NonSerialized] private Messenger m_Messenger;
        /// <summary>
        /// Records whether any activation change has happened since OnPreInitialize. If none has by
        /// OnPostInitialize, that hook sends the Activated trigger itself, so an entity that starts
        /// active still reports it once.
        /// </summary>
        [NonSerialized] private bool m_ActiveStateInitialized;
        /// <summary>
        /// InternalSetActive compares against this flag, so a request for the current state does
        /// nothing and fires no triggers.
        /// </summary>
        [NonSerialized] private bool m_InternalActive = false;

        /// <summary>
        /// Set while a live-mode-only entity is waiting for live mode or has left it. SetLocked
        /// only flips this flag and reports whether it changed.
        /// </summary>
        [NonSerialized] private bool m_InternalLocked;
        [NonSerialized] private bool m_Destroyed;
        /// <summary>
        /// Active state saved in OnPreInitialize, and saved again in OnPostInitialize when the
        /// entity must wait for live mode. It is reapplied through SetActive when live mode ends.
        /// </summary>
        [NonSerialized] private bool m_RestoreActiveState;


        /// <summary>
        /// While set, every query, action, persistence call and reset uses this transform instead
        /// of m_Transform.
        /// </summary>
        [NonSerialized] private Transform m_OverrideTransform;
        /// <summary>
        /// m_TransformReset is the entity's own local state, captured in OnPreInitialize.
        /// m_OverrideTransformReset is the override's local state, captured when OverrideTransform
        /// is called.
        /// </summary>
        [NonSerialized] private TransformState m_TransformReset, m_OverrideTransformReset;

        /// <summary>
        /// m_InternalAwakened guards InternalAwake so its play-mode setup runs once, even though
        /// both Awake and OnPreInitialize call it.
        /// </summary>
        [NonSerialized] private bool m_UnityAwakened = false;
        [NonSerialized] private bool m_InternalAwakened = false;
        /// <summary>
        /// True between StartExecuting and StopExecuting on the components. This keeps each of
        /// those calls to one per transition across live mode changes and destruction.
        /// </summary>
        [NonSerialized] private bool m_IsExecuting = false;

        /// <summary>
        /// Set by the pool hooks. m_InPool is true from OnConstruct until OnAlloc and again after
        /// OnFree, and while it is true InternalAwake skips registration.
        /// </summary>
        [NonSerialized] private IPool<RSEntity> m_Pool;
        [NonSerialized] private bool m_InPool;

        [NonSerialized] private LinksAccessor m_LinksAccessor;

        #region Identification

        public RSEntityId Id { get { return m_Id; } }
        public string Prefab { get { return m_PrefabName; } }
        public string Name { get { return m_EntityName; } }
        public RSGroupId Group { get { return m_EntityGroup; } }

        #endregion // Identification

        #region Script

        public RSEntityMgr Manager { get { return m_Manager; } }
        public RSRuntimeRuleTable RuleTable { get { return m_RuntimeTable; } }
        public Messenger Messenger { get { return m_Messenger; } }
        public RoutinePhase UpdatePhase { get { return m_UpdatePhase; } }

        #endregion // Script

        #region Transform

        /// <summary>
        /// Cached transform reference
        /// </summary>
        public Transform CachedTransform {
            // Unity's overloaded bool test means a destroyed override transform also falls back to
            // m_Transform.
            get {
                return m_OverrideTransform ? m_OverrideTransform : m_Transform;
            }
        }

        /// <summary>
        /// Cached transform reset value
        /// </summary>
        public TransformState CachedTransformReset {
            // Uses the same test as CachedTransform, so the reset state always belongs to
            // whichever transform that property returns.
            get {
                return m_OverrideTransform ? m_OverrideTransformReset : m_TransformReset;
            }
        }

        #endregion // Transform

        #region Links

        public IRSRuntimeEntityLinkSet<RSEntity> Links {
            // Created on first access and then kept. It reads m_EntityLinks through the entity on
            // every call, so later replacements of the array are seen.
            get { return m_LinksAccessor ?? (m_LinksAccessor = new LinksAccessor(this)); }
        }

        [Serializable]
        private class EntityLink : RSRuntimeEntityLink<RSEntity> {
            /// <summary>
            /// Serializable so the link array can be filled in the inspector. The target entity and
            /// the link name are passed to the base link type.
            /// </summary>
            public EntityLink(RSEntity inEntity, string inName) : base(inEntity, inName) { }
        }

        #endregion // Links

        #region Queries

        /// <summary>
        /// Every query reads from CachedTransform, so an active override redirects all of them.
        /// </summary>
        [RSQuery("transform:position", Name = "Transform/Position/World", Description="Returns the position of the entity in world space")]
        private Vector3 GetWorldPosition() {
            return CachedTransform.position;
        }

        [RSQuery("transform:local-position", Name = "Transform/Position/Local", Description = "Returns the position of the entity in local space")]
        private Vector3 GetLocalPosition() {
            return CachedTransform.localPosition;
        }

        [RSQuery("transform:position-axis", Name = "Transform/Position/On Axis", Description = "Returns the position of the entity on one axis in the given space")]
        private float GetPositionAxis([RSParameter("Axis")] Axis inAxis, [RSParameter("Space")] Space inSpace = Space.World) {
            return CachedTransform.GetPositionAxis(inAxis, inSpace);
        }

        [RSQuery("transform:rotation", Name = "Transform/Rotation/World", Description = "Returns the euler rotation of the entity in world space")]
        private Vector3 GetWorldRotation() {
            return CachedTransform.eulerAngles;
        }

        [RSQuery("transform:local-rotation", Name = "Transform/Rotation/Local", Description = "Returns the euler rotation of the entity in local space")]
        private Vector3 GetLocalRotation() {
            return CachedTransform.localEulerAngles;
        }

        [RSQuery("transform:rotation-axis", Name = "Transform/Rotation/On Axis", Description = "Returns the euler rotation of the entity on one axis in the given space space")]
        private float GetRotationAxis([RSParameter("Axis")] Axis inAxis, [RSParameter("Space")] Space inSpace = Space.World) {
            return CachedTransform.GetRotationAxis(inAxis, inSpace);
        }

        [RSQuery("transform:scale", Name = "Transform/Scale/Local", Description = "Returns the scale of the entity")]
        private Vector3 GetScale() {
            return CachedTransform.GetScale();
        }

        [RSQuery("transform:scale-axis", Name = "Transform/Scale/On Axis", Description = "Returns the scale of the entity on one axis")]
        private float GetScaleAxis([RSParameter("Axis")] Axis inAxis) {
            return CachedTransform.GetScaleAxis(inAxis);
        }

        [RSQuery("transform:distance-to-position", Name = "Transform/Distance/To Position", Description = "Returns the distance from this entity's position to the given world position")]
        private float GetDistanceToPosition([RSParameter("World Position")] Vector3 inPosition) {
            return Vector3.Distance(CachedTransform.position, inPosition);
        }

        [RSQuery("transform:distance-to-entity", Name = "Transform/Distance/To Entity", Description = "Returns the distance from this entity's position to another entity's position")]
        private float GetDistanceToEntity(IScriptContext inContext, [RSParameter("Entity", NotNull = true)] RSEntity inEntity) {
            if (inEntity) {
                return GetDistanceToPosition(inEntity.CachedTransform.position);
            }

            inContext.Logger.Error("Cannot get distance to null entity");
            return float.PositiveInfinity;
        }

        [RSQuery("transform:vector-to-position", Name = "Transform/Vector/To Position", Description = "Returns the vector from this entity's position to the given world position")]
        private Vector3 GetVectorToPosition([RSParameter("World Position")] Vector3 inPosition) {
            Vector3 start = CachedTransform.position;
            return inPosition - start;
        }

        [RSQuery("transform:normalized-vector-to-position", Name = "Transform/Vector/To Position (Normalized)", Description = "Returns a normalized vector from this entity's position to the given world position")]
        private Vector3 GetNormalizedVectorToPosition([RSParameter("World Position")] Vector3 inPosition, [RSParameter("Magnitude")] float inMagnitude = 1) {
            Vector3 start = CachedTransform.position;
            Vector3 delta = inPosition - start;
            delta.Normalize();
            return delta * inMagnitude;
        }

        [RSQuery("transform:vector-to-entity", Name = "Transform/Vector/To Entity", Description = "Returns a vector from this entity's position to another entity's position")]
        private Vector3 GetVectorToEntity(IScriptContext inContext, [RSParameter("Entity", NotNull = true)] RSEntity inEntity) {
            if (inEntity) {
                return GetVectorToPosition(inEntity.CachedTransform.position);
            }

            inContext.Logger.Error("Cannot get distance to null entity");
            return Vector3.zero;
        }

        [RSQuery("transform:normalized-vector-to-entity", Name = "Transform/Vector/To Entity (Normalized)", Description = "Returns a normalized vector from this entity's position to another entity's position")]
        private Vector3 GetNormalizedVectorToEntity(IScriptContext inContext, [RSParameter("Entity", NotNull = true)] RSEntity inEntity, [RSParameter("Magnitude")] float inMagnitude = 1) {
            if (inEntity) {
                return GetNormalizedVectorToPosition(inEntity.CachedTransform.position, inMagnitude);
            }

            inContext.Logger.Error("Cannot get distance to null entity");
            return Vector3.zero;
        }

        [RSQuery("transform:alignment-to-vector", Name = "Transform/Alignment/To Vector", Description = "Returns how aligned the entity's orientation is to the given world space vector.\nReturned value is between -1 for perfectly unaligned to 1 for perfectly aligned")]
        private float GetAlignmentToVector([RSParameter("Source Vector")] TransformVector inSource = TransformVector.Forward, [RSParameter("Vector")] Vector3 inVector = default) {
            Vector3 src = CachedTransform.GetVector(inSource);
            inVector.Normalize();

            return Vector3.Dot(src, inVector);
        }

        [RSQuery("transform:alignment-towards-position", Name = "Transform/Alignment/Towards Position", Description = "Returns how aligned the entity's orientation is to the vector from the entity to the given world position.\nReturned value is between -1 for perfectly unaligned to 1 for perfectly aligned")]
        private float GetAlignmentTowardsPosition([RSParameter("Source Vector")] TransformVector inSource = TransformVector.Forward, [RSParameter("World Position")] Vector3 inPosition = default) {
            Vector3 towards = inPosition - CachedTransform.position;
            towards.Normalize();

            return GetAlignmentToVector(inSource, towards);
        }

        [RSQuery("transform:alignment-towards-entity-position", Name = "Transform/Alignment/Towards Entity Position", Description = "Returns how aligned the entity's orientation is to the vector from the entity to another entity.\nReturned value is between -1 for perfectly unaligned to 1 for perfectly aligned")]
        private float GetAlignmentTowardsEntityPosition(IScriptContext inContext, [RSParameter("Source Vector")] TransformVector inSource = TransformVector.Forward, [RSParameter("Entity", NotNull = true)] RSEntity inEntity = null) {
            if (inEntity) {
                return GetAlignmentTowardsPosition(inSource, inEntity.CachedTransform.position);
            }

            inContext.Logger.Error("Cannot get position to null entity");
            return float.PositiveInfinity;
        }

        [RSQuery("transform:transform-vector", Name = "Transform/Vector/Transform Vector", Description = "Returns an entity's orientation vector, normalized to a specific length")]
        private Vector3 GetTransformVector([RSParameter("Source Vector")] TransformVector inSource = TransformVector.Forward, [RSParameter("Magnitude")] float inMagnitude = 1) {
            Vector3 source = CachedTransform.GetVector(inSource);
            return source * inMagnitude;
        }

        #endregion // Queries

        #region Actions

        /// <summary>
        /// Each action writes through CachedTransform, so while an override is set the entity's own
        /// transform is not touched.
        /// </summary>
        [RSAction("transform:set-position", Name = "Transform/Position/Set World", Description = "Sets the entity's position in world space")]
        private void SetWorldPosition([RSParameter("Position")] Vector3 inPosition) {
            CachedTransform.position = inPosition;
        }

        [RSAction("transform:offset-position", Name = "Transform/Position/Offset World", Description = "Moves the entity's position in world space")]
        private void OffsetWorldPosition([RSParameter("Offset")] Vector3 inOffset) {
            CachedTransform.position += inOffset;
        }

        [RSAction("transform:set-local-position", Name = "Transform/Position/Set Local", Description = "Sets the entity's position in local space")]
        private void SetLocalPosition([RSParameter("Position")] Vector3 inPosition) {
            CachedTransform.localPosition = inPosition;
        }

        [RSAction("transform:offset-local-position", Name = "Transform/Position/Offset Local", Description = "Moves the entity's position in local space")]
        private void OffsetLocalPosition([RSParameter("Offset")] Vector3 inOffset) {
            CachedTransform.localPosition += inOffset;
        }

        [RSAction("transform:set-position-on-axis", Name = "Transform/Position/Set On Axis", Description = "Sets the entity's position on one axis in the given space")]
        private void SetPositionOnAxis([RSParameter("Position on Axis")] float inPosition, [RSParameter("Axis")] Axis inAxis, [RSParameter("Space")] Space inSpace = Space.World) {
            CachedTransform.SetPosition(inPosition, inAxis, inSpace);
        }

        [RSAction("transform:set-rotation", Name = "Transform/Rotation/Set World", Description = "Sets the entity's euler rotation in world space")]
        private void SetWorldRotation([RSParameter("Rotation")] Vector3 inRotation) {
            CachedTransform.eulerAngles = inRotation;
        }

        [RSAction("transform:offset-rotation", Name = "Transform/Rotation/Offset World", Description = "Rotates the entity's euler rotation in world space")]
        private void OffsetWorldRotation([RSParameter("Rotation")] Vector3 inRotation) {
            // Pre-multiplying applies the offset about world axes. A 90 degree Y offset on an
            // entity already tilted 90 degrees about X turns it about world Y, not its tilted
            // local Y.
            CachedTransform.rotation = Quaternion.Euler(inRotation) * CachedTransform.rotation;
        }

        [RSAction("transform:set-local-rotation", Name = "Transform/Rotation/Set Local", Description = "Sets the entity's euler rotation in local space")]
        private void SetLocalRotation([RSParameter("Rotation")] Vector3 inRotation) {
            CachedTransform.localEulerAngles = inRotation;
        }

        [RSAction("transform:offset-local-rotation", Name = "Transform/Rotation/Offset Local", Description = "Rotates the entity's euler rotation in local space")]
        private void OffsetLocalRotation([RSParameter("Rotation")] Vector3 inRotation) {
            // Post-multiplying applies the offset in the entity's own local frame, after its
            // current local rotation.
            CachedTransform.localRotation *= Quaternion.Euler(inRotation);
        }

        [RSAction("transform:set-rotation-on-axis", Name = "Transform/Rotation/Set On Axis", Description = "Sets the entity's euler rotation on one axis in the given space")]
        private void SetRotationOnAxis([RSParameter("Rotation on Axis")] float inRotation, [RSParameter("Axis")] Axis inAxis, [RSParameter("Space")] Space inSpace = Space.World) {
            CachedTransform.SetRotation(inRotation, inAxis, inSpace);
        }

        [RSAction("transform:set-scale", Name = "Transform/Scale/Set Local", Description = "Sets the entity's scale")]
        private void SetScale([RSParameter("Scale")] Vector3 inScale) {
            CachedTransform.SetScale(inScale);
        }

        [RSAction("transform:set-scale-on-axis", Name = "Transform/Scale/Set On Axis", Description = "Sets the entity's scale on one axis")]
        private void SetScaleOnAxis([RSParameter("Scale on Axis")] float inScale, [RSParameter("Axis")] Axis inAxis) {
            CachedTransform.SetScale(inScale, inAxis);
        }

        #endregion // Actions

        #region Readonly Data

        public PlayMode ActiveStateMask {
            // Live-mode-only entities report Playing alone, and all others report the Playing |
            // Edit flag combination.
            get { return (m_LiveModeOnly ? PlayMode.Playing : PlayMode.Playing | PlayMode.Edit); }
        }

        #endregion // Readonly Data

        #region Events

        /// <summary>
        /// The Entering and Exiting events fire from OnLiveModeWillChange before the switch. The
        /// Entered and Exited events fire from OnLiveModeChanged after it. All four fire only for
        /// live-mode-only entities.
        /// </summary>
        public event Action OnEnteringLiveMode;
        public event Action OnEnteredLiveMode;
        public event Action OnExitingLiveMode;
        public event Action OnExitedLiveMode;

        #endregion // Events

        #region IRSEntity

        public bool IsInvalid() {
            // Set by both Unity's OnDestroy and the runtime OnDestroyed hook, so this turns true
            // on whichever runs first.
            return m_Destroyed;
        }

        #endregion // IRSEntity

        #region Unity Callbacks

        private void Awake() {
            // InternalAwake runs before the Unity flag is set.
            InternalAwake();
            m_UnityAwakened = true;
        }

        private void InternalAwake() {
            if (m_InternalAwakened) {
                return;
            }
            // Outside play mode this only registers and returns, leaving m_InternalAwakened false.
            // Messenger creation and CacheRefs therefore happen only in play, where the setup can
            // still run once later.
            if (!Application.IsPlaying(this)) {
                if (!m_InPool) {
                    RegisterToSystem();
                }
                return;
            }

            // The messenger is created before CacheRefs and registration so it already exists when
            // OnPreInitialize checks for it.
            m_Messenger = Messenger.Require(this);
            ((ICacheRefs) this).CacheRefs();

            // Registration is skipped when a manager is already assigned or while the entity sits
            // unallocated in a pool. OnAlloc registers pooled entities instead.
            if (!m_Manager && !m_InPool) {
                RegisterToSystem();
            }

            m_InternalAwakened = true;
        }

        private void OnEnable() {
            if (!Application.IsPlaying(this)) {
                return;
            }
            // Until the manager reports ready, enabling and disabling are ignored here, and
            // OnPreInitialize later reads activeSelf directly.
            if (!m_Manager || !m_Manager.IsReady()) {
                return;
            }

            // changeGO is false because Unity has already changed the GameObject. Notify is true
            // so scripts still receive the ActiveChanged and Activated triggers.
            InternalSetActive(true, false, true);
        }

        private void OnDisable() {
            if (!Application.IsPlaying(this)) {
                return;
            }
            if (!m_Manager || !m_Manager.IsReady()) {
                return;
            }

            InternalSetActive(false, false, true);
        }

        private void OnDestroy() {
            // Deregistration happens only if a manager was assigned. m_Destroyed also stops
            // InternalSetActive from touching the GameObject from now on.
            m_Destroyed = true;
            if (m_Manager) {
                m_Manager.DeregisterEntity(this);
            }
        }

        private void OnLiveModeWillChange() {
            if (!m_LiveModeOnly) {
                return;
            }

            // This runs before the flag flips, so Playspace.liveMode still holds the old value:
            // false here means live mode is about to start.
            if (!Playspace.liveMode) {
                OnEnteringLiveMode?.Invoke();
            } else {
                OnExitingLiveMode?.Invoke();
            }
        }

        private void OnLiveModeChanged(bool bLiveMode) {
            if (!m_LiveModeOnly) {
                return;
            }

            // Entering live mode unlocks the entity and starts its components, once. Leaving runs
            // the reverse in a fixed order: lock, restore the saved active state, reset every rule
            // in the runtime table, stop the components, then restore the transform.
            if (bLiveMode) {
                SetLocked(false);
                if (!m_IsExecuting) {
                    m_IsExecuting = true;
                    foreach (var comp in m_Components) {
                        comp.StartExecuting();
                    }
                }
                OnEnteredLiveMode?.Invoke();
            } else {
                SetLocked(true);
                // SetActive changes the GameObject and sends triggers, and does nothing when the
                // saved state already matches.
                SetActive(m_RestoreActiveState);
                m_RuntimeTable.ResetAll();
                if (m_IsExecuting) {
                    m_IsExecuting = false;
                    foreach (var comp in m_Components) {
                        comp.StopExecuting();
                    }
                }
                // Applies to whichever transform CachedTransform returns. An override is therefore
                // reset to its state at the time OverrideTransform was called.
                CachedTransformReset.Apply(CachedTransform, TransformProperties.All);
                OnExitedLiveMode?.Invoke();
            }
        }

        #endregion // Unity Callbacks

        #region IRSEntity

        public T GetRSComponent<T>() where T : IRSRuntimeComponent {
            // Unity's GetComponent finds any component on this GameObject that implements T, not
            // only those in m_Components.
            return GetComponent<T>();
        }

        public IReadOnlyList<IRSRuntimeComponent> GetRSComponents() {
            // Returns the cached array itself, so callers see components in descending priority
            // order.
            return m_Components;
        }

        #endregion // IRSEntity

        #region Activation

        public bool IsActive() {
            return m_InternalActive;
        }

        public bool SetActive(bool inbActive) {
            // Both forms change the GameObject; SetActiveWithoutNotify skips the triggers. Each
            // returns true only when the state actually changed.
            return InternalSetActive(inbActive, true, true);
        }

        public bool SetActiveWithoutNotify(bool inbActive) {
            return InternalSetActive(inbActive, true, false);
        }

        #endregion // Activation

        #region Locking

        public bool IsLocked() {
            return m_InternalLocked;
        }

        public bool SetLocked(bool inbLocked) {
            if (m_InternalLocked == inbLocked) {
                return false;
            }
            m_InternalLocked = inbLocked;
            return true;
        }

        #endregion // Locking

        #region Internal Activation

        /// <summary>
        /// The flag is updated before gameObject.SetActive. For example, SetActive(false) on an
        /// active entity clears the flag and deactivates the GameObject, and Unity's resulting
        /// OnDisable finds the state already false and returns early. Only then are
        /// ActiveChanged(false) and Deactivated triggered.
        /// </summary>
        private bool InternalSetActive(bool inbActive, bool inbChangeGO, bool inbNotify) {
            if (m_InternalActive == inbActive) {
                return false;
            }
            m_ActiveStateInitialized = true;
            m_InternalActive = inbActive;

            // Skipped once the entity is destroyed, and when activeSelf already matches.
            if (inbChangeGO && !m_Destroyed && gameObject.activeSelf != inbActive) {
                gameObject.SetActive(inbActive);
            }

            if (inbNotify) {
                // ActiveChanged carries the new value and goes first, followed by the specific
                // Activated or Deactivated trigger.
                this.Trigger(BaseTriggers.Entity_ActiveChanged, inbActive, false);
                if (inbActive) {
                    this.Trigger(BaseTriggers.Entity_Activated, null);
                } else {
                    this.Trigger(BaseTriggers.Entity_Deactivated, null);
                }
            }

            return true;
        }

        #endregion // Internal Activation

        #region Registration

        public bool RegisterToSystem() {
            // A missing system or a missing entity manager returns false, the same as a refused
            // registration.
            RSSystem system = RSSystem.Instance(this);

            if (system != null && system.Entities != null && system.Entities.RegisterEntity(this)) {
                return true;
            }

            return false;
        }

        public bool DeregisterFromSystem() {
            // Unity's bool test is false for a destroyed component, so no deregistration is
            // attempted then.
            if (!this) {
                return false;
            }

            RSSystem system = RSSystem.Instance(this);

            if (system != null && system.Entities != null) {
                if (system.Entities.DeregisterEntity(this)) {
                    return true;
                }
            }

            return false;
        }

        #endregion // Registration

        #region Transform

        /// <summary>
        /// Overrides this entity's transform with the given one.
        /// </summary>
        public void OverrideTransform(Transform inOverride) {
            m_OverrideTransform = inOverride;
            // Snapshots the override's local state at the moment of this call. That snapshot is
            // what live-mode exit and destruction restore while the override is in place.
            m_OverrideTransformReset = TransformState.LocalState(m_OverrideTransform);
        }

        /// <summary>
        /// Clears any transform override.
        /// </summary>
        public void ClearTransformOverride() {
            // After clearing, CachedTransform and CachedTransformReset fall back to m_Transform
            // and m_TransformReset.
            m_OverrideTransform = null;
            m_OverrideTransformReset = default(TransformState);
        }

        #endregion // Transform

        #region IRSRuntimeEntity

        bool IRSRuntimeEntity.IsAlive() {
            // Requires both a live Unity object and a non-Null id.
            return this && m_Id != RSEntityId.Null;
        }

        IRSRuntimeComponent IRSRuntimeEntity.GetRSComponent(Type inType) {
            // GetComponent returns null when no such component exists, and null casts without
            // error. A component of that type that is not an IRSRuntimeComponent throws
            // InvalidCastException.
            return (IRSRuntimeComponent) GetComponent(inType);
        }

        MonoBehaviour IRSRuntimeEntity.ProxyObject {
            get { return this; }
        }

        RoutinePhase IRSRuntimeEntity.ExecutionPhase {
            get { return m_UpdatePhase; }
        }

        IRSRuntimeEntityLinkSet<IRSRuntimeEntity> IRSRuntimeEntity.Links {
            get { return Links; }
        }

        IRSRuntimeEntityMgr IRSRuntimeEntity.Manager {
            get { return m_Manager; }
        }

        void IRSRuntimeEntity.InitializeTable() {
            // Does nothing while a table exists. Without an RSRuleTable, the runtime table is
            // created but not initialized with data.
            if (m_RuntimeTable == null) {
                m_RuntimeTable = new RSRuntimeRuleTable(this);

                if (m_RuleTable != null) {
                    m_RuntimeTable.Initialize(m_RuleTable.TableData);
                }
            }
        }

        void IRSRuntimeEntity.DestroyTable() {
            // Destroys the table and clears the field, so a later InitializeTable builds a fresh
            // one.
            if (m_RuntimeTable != null) {
                m_RuntimeTable.Destroy();
                m_RuntimeTable = null;
            }
        }

        void IRSRuntimeEntity.OnPreInitialize() {
            // InternalAwake is guarded, so this call does nothing if it has already completed in
            // play mode.
            InternalAwake();

            // Covers the edit-mode path, where InternalAwake returns before it creates the
            // messenger.
            if (!m_Messenger) {
                m_Messenger = Messenger.Require(this);
            }

            // The active state comes straight from activeSelf, without triggers.
            // m_ActiveStateInitialized is cleared so that OnPostInitialize can send the initial
            // Activated.
            m_InternalActive = gameObject.activeSelf;
            m_RestoreActiveState = m_InternalActive;
            m_ActiveStateInitialized = false;

            // Snapshot of the entity's own transform, used by live-mode exit and destruction
            // resets.
            m_TransformReset = TransformState.LocalState(m_Transform);

            if (m_LiveModeOnly) {
                // The bool handler is cast to MsgTypedHandler<bool> to select the typed overload.
                // OnDestroyed deregisters with the same cast so the matching handlers are removed.
                m_Messenger.Register(Playspace.Message.LiveModeChangedPost, (MsgTypedHandler<bool>) OnLiveModeChanged)
                    .Register(Playspace.Message.LiveModeWillChange, OnLiveModeWillChange);
            }

            foreach (var comp in m_Components) {
                comp.OnPreInitialize();
            }
        }

        void IRSRuntimeEntity.OnInitialize() {
            // Components are all notified before the Initialized trigger fires.
            foreach (var comp in m_Components) {
                comp.OnInitialized();
            }

            this.Trigger(BaseTriggers.Entity_Initialized, null);
        }

        void IRSRuntimeEntity.OnPostInitialize() {
            if (!m_ActiveStateInitialized) {
                m_ActiveStateInitialized = true;
                if (m_InternalActive) {
                    this.Trigger(BaseTriggers.Entity_Activated, null);
                }
            }

            bool bLiveMode = Playspace.liveMode;

            // Execution starts now unless the entity is live-mode-only and live mode is off. For
            // example, with m_LiveModeOnly true and liveMode false, no StartExecuting is sent and
            // IsLocked becomes true. A later LiveModeChangedPost(true) then unlocks the entity and
            // starts its components.
            if (!m_LiveModeOnly || bLiveMode) {
                m_IsExecuting = true;
                foreach (var comp in m_Components) {
                    comp.StartExecuting();
                }
            } else {
                m_RestoreActiveState = m_InternalActive;
                m_IsExecuting = false;
                SetLocked(true);
            }
        }

        void IRSRuntimeEntity.OnDestroyed() {
            // Setting m_Destroyed first means the SetActive(false) below only clears the flag and
            // fires the triggers, without touching the GameObject.
            m_Destroyed = true;
            if (m_LiveModeOnly) {
                m_Messenger.Deregister(Playspace.Message.LiveModeChangedPost, (MsgTypedHandler<bool>) OnLiveModeChanged)
                    .Deregister(Playspace.Message.LiveModeWillChange, OnLiveModeWillChange);
            }

            SetActive(false);
            this.Trigger(BaseTriggers.Entity_Destroyed, null);

            // Components are stopped before they receive OnDestroyed.
            if (m_IsExecuting) {
                m_IsExecuting = false;
                foreach (var comp in m_Components) {
                    comp.StopExecuting();
                }
            }

            foreach (var comp in m_Components) {
                comp.OnDestroyed();
            }

            // Checked with Unity's bool test because the transform may already be destroyed.
            if (CachedTransform) {
                CachedTransformReset.Apply(CachedTransform, TransformProperties.All);
            }

            // The messenger is destroyed last, after the deregistration above has used it.
            if (m_Messenger != null) {
                m_Messenger.Destroy();
                m_Messenger = null;
            }
        }

        #endregion // IRSRuntimeEntity

        #region IRSEntity

        RSEntityId IRSEntity.Id {
            get {
                return m_Id;
            }
            set {
                // This setter is the only place in this class that changes m_Id.
                m_Id = value;
            }
        }

        string IRSEntity.Prefab {
            get {
                return m_PrefabName;
            }
        }

        string IRSEntity.Name {
            get {
                return m_EntityName;
            }
            set {
                m_EntityName = value;
            }
        }

        RSGroupId IRSEntity.Group {
            get {
                return m_EntityGroup;
            }
            set {
                m_EntityGroup = value;
            }
        }

        IRSEntityMgr IRSEntity.Manager {
            get {
                return m_Manager;
            }
            set {
                // The value is cast to RSEntityMgr, so a different IRSEntityMgr type throws
                // InvalidCastException, while null passes through.
                m_Manager = (RSEntityMgr) value;
            }
        }

        IEnumerable<Type> IRSEntity.GetRSComponentTypes(RSLibrary inLibrary) {
            // The library argument is not consulted; the types come from ScriptUtils for this
            // entity.
            return ScriptUtils.GetRSComponentTypes(this);
        }

        IRSEntityLinkSet IRSEntity.Links {
            get { return Links; }
        }

        #endregion // IRSEntity

        #region ICacheRefs

        void ICacheRefs.CacheRefs() {
            // The comparator reverses CompareTo so higher Priority comes first: priorities 1, 5, 3
            // become 5, 3, 1. Array.Sort is not stable, so components with equal priority have no
            // guaranteed order.
            m_Components = GetComponents<RSComponent>();
            Array.Sort(m_Components, (a, b) => { return b.Priority.CompareTo(a.Priority); });

            m_Transform = transform;
            if (!m_RuleTable) {
                m_RuleTable = GetComponent<RSRuleTable>();
            }
        }

        #endregion // ICacheRefs

        #region IPooledObject

        void IPooledObject<RSEntity>.OnConstruct(IPool<RSEntity> inPool) {
            // Marks the entity as pooled so InternalAwake skips registration. OnAlloc clears the
            // mark and registers, and OnFree deregisters and marks it pooled again.
            m_Pool = inPool;
            m_InPool = true;
        }

        void IPooledObject<RSEntity>.OnDestruct() {
            m_Pool = null;
        }

        void IPooledObject<RSEntity>.OnAlloc() {
            m_InPool = false;
            RegisterToSystem();
        }

        void IPooledObject<RSEntity>.OnFree() {
            if (m_Manager) {
                m_Manager.DeregisterEntity(this);
            }
            m_InPool = true;
        }

        #endregion // IPooledObject

        #region IRSCustomPersistDataProvider

        /// <summary>
        /// Persisted snapshot of a local transform, gated by the Transform bit in Flags. Without
        /// that bit, CopyFrom, CopyTo and Serialize all skip the vectors, and any values left from
        /// earlier use remain.
        /// </summary>
        private class CustomData : IRSCustomPersistData, ISerializedObject, ISerializedVersion, ICopyCloneable<IRSCustomPersistData> {
            public RSPersist.PersistFlags Flags;

            public Vector3 LocalPosition;
            public Vector3 LocalScale;
            public Vector3 LocalEulerAngles;

            public void CopyFrom(Transform inTransform) {
                if ((Flags & RSPersist.PersistFlags.Transform) != 0) {
                    LocalPosition = inTransform.localPosition;
                    LocalScale = inTransform.localScale;
                    LocalEulerAngles = inTransform.localEulerAngles;
                }
            }

            public void CopyTo(Transform ioTransform) {
                if ((Flags & RSPersist.PersistFlags.Transform) != 0) {
                    ioTransform.localPosition = LocalPosition;
                    ioTransform.localScale = LocalScale;
                    ioTransform.localEulerAngles = LocalEulerAngles;
                }
            }

            #region ISerializedObject

            ushort ISerializedVersion.Version { get { return 1; } }

            void ISerializedObject.Serialize(Serializer ioSerializer) {
                // Flags are handled first because they decide whether the vectors follow. Flags
                // without the Transform bit produce a record holding only the flags.
                ioSerializer.Enum("flags", ref Flags);
                if ((Flags & RSPersist.PersistFlags.Transform) != 0) {
                    ioSerializer.Serialize("pos", ref LocalPosition);
                    ioSerializer.Serialize("scale", ref LocalScale);
                    ioSerializer.Serialize("rot", ref LocalEulerAngles);
                }
            }

            #endregion // ISerializedObject

            #region ICopyCloneable

            IRSCustomPersistData ICopyCloneable<IRSCustomPersistData>.Clone() {
                // Clone builds a fresh instance and fills it through CopyFrom, so both copy the
                // same four fields.
                var result = new CustomData();
                ((ICopyCloneable<IRSCustomPersistData>)result).CopyFrom(this);
                return result;
            }

            void ICopyCloneable<IRSCustomPersistData>.CopyFrom(IRSCustomPersistData inClone) {
                // The cast means any other IRSCustomPersistData type throws InvalidCastException
                // here.
                CustomData clone = (CustomData) inClone;
                this.Flags = clone.Flags;
                this.LocalPosition = clone.LocalPosition;
                this.LocalScale = clone.LocalScale;
                this.LocalEulerAngles = clone.LocalEulerAngles;
            }

            #endregion // ICopyCloneable
        }

        void IRSCustomPersistDataProvider.GetCustomPersistData(ref IRSCustomPersistData ioObject, int inFlags) {
            // The object returned by ScriptUtils.CacheObject is filled in place. Flags arrive as
            // an int and are cast to PersistFlags before CopyFrom reads them.
            var self = ScriptUtils.CacheObject<CustomData, IRSCustomPersistData>(ref ioObject);
            self.Flags = (RSPersist.PersistFlags) inFlags;

            self.CopyFrom(CachedTransform);
        }

        void IRSCustomPersistDataProvider.RestoreCustomPersistData(IRSCustomPersistData inObject, int inFlags, IScriptContext inContext) {
            // Restoration follows the flags stored in the data, not inFlags. A null object
            // restores nothing.
            var self = (CustomData) inObject;
            if (self != null) {
                self.CopyTo(CachedTransform);
            }
        }

        #endregion // IRSCustomPersistDataProvider

        #region Lookups

        public static RSEntity Find(GameObject inGameObject) {
            // Search order: the entity on the object, then a proxy on the object, then each again
            // through GetComponentInParent, which also checks the object itself before its
            // parents.
            if (BeauUtil.UnityHelper.IsReferenceNull(inGameObject)) {
                return null;
            }

            RSEntity entity = inGameObject.GetComponent<RSEntity>();
            if (UnityHelper.IsReferenceNull(entity)) {
                entity = (RSEntity) inGameObject.GetComponent<RSEntityProxy>();
            }
            if (UnityHelper.IsReferenceNull(entity)) {
                entity = inGameObject.GetComponentInParent<RSEntity>();
            }
            if (UnityHelper.IsReferenceNull(entity)) {
                entity = (RSEntity) inGameObject.GetComponentInParent<RSEntityProxy>();
            }

            return entity;
        }

        public static RSEntity Find(Component inComponent) {
            // Same search as the GameObject overload, starting from the component's GameObject.
            if (BeauUtil.UnityHelper.IsReferenceNull(inComponent)) {
                return null;
            }

            RSEntity entity = inComponent.GetComponent<RSEntity>();
            if (UnityHelper.IsReferenceNull(entity)) {
                entity = (RSEntity) inComponent.GetComponent<RSEntityProxy>();
            }
            if (UnityHelper.IsReferenceNull(entity)) {
                entity = inComponent.GetComponentInParent<RSEntity>();
            }
            if (UnityHelper.IsReferenceNull(entity)) {
                entity = (RSEntity) inComponent.GetComponentInParent<RSEntityProxy>();
            }
            return entity;
        }

        #endregion // Lookups

        /// <summary>
        /// Reads and writes the owner's m_EntityLinks through m_Source, so the serialized array
        /// stays the only store for links.
        /// </summary>
        private sealed class LinksAccessor : IRSRuntimeEntityLinkSet<RSEntity>, IRSEntityLinkSet {
            private readonly RSEntity m_Source;

            public LinksAccessor(RSEntity inSource) {
                m_Source = inSource;
            }

            public int Count {
                // Counts every stored link, including those whose entity is null.
                get { return m_Source.m_EntityLinks == null ? 0 : m_Source.m_EntityLinks.Length; }
            }

            #region IRSEntityLinkSet

            IEnumerable<KeyValuePair<RSEntityId, string>> IRSEntityLinkSet.AllLinks() {
                if (m_Source.m_EntityLinks != null) {
                    foreach (var link in m_Source.m_EntityLinks) {
                        // Links with a null entity are skipped, so this can yield fewer pairs than
                        // Count.
                        if (link.Entity != null) {
                            yield return new KeyValuePair<RSEntityId, string>(link.Entity.Id, link.Name);
                        }
                    }
                }
            }

            bool IRSEntityLinkSet.AddLink(RSEntityId inEntity, string inLinkId) {
                // With no manager or no lookup, the entity resolves to null and the link is stored
                // with a null target. A pair matching both entity and name already present is
                // refused.
                var entity = m_Source.Manager?.Lookup?.EntityWithId(inEntity);
                if (IndexOf(entity, inLinkId) >= 0) {
                    return false;
                }

                ArrayUtils.Add(ref m_Source.m_EntityLinks, new EntityLink(entity, inLinkId));
                return true;
            }

            bool IRSEntityLinkSet.Clear() {
                // Returns false when the array is null or already empty.
                if (m_Source.m_EntityLinks != null && m_Source.m_EntityLinks.Length > 0) {
                    ArrayUtils.Clear(ref m_Source.m_EntityLinks);
                    return true;
                }
                return false;
            }

            IEnumerable<RSEntityId> IRSEntityLinkSet.EntitiesWithLink(StringSlice inLinkId) {
                foreach (RSEntity entity in EntitiesWithLink(inLinkId)) {
                    // Null or destroyed targets are skipped by Unity's bool test.
                    if (entity) {
                        yield return entity.Id;
                    }
                }
            }

            RSEntityId IRSEntityLinkSet.EntityWithLink(StringSlice inLinkId) {
                RSEntity entity = EntityWithLink(inLinkId);
                // Returns the first matching link's entity id, or RSEntityId.Null when there is
                // none or its target is destroyed.
                return entity ? entity.Id : RSEntityId.Null;
            }

            bool IRSEntityLinkSet.RemoveAllLinks(RSEntityId inEntity) {
                var entity = m_Source.Manager?.Lookup?.EntityWithId(inEntity);
                if (m_Source.m_EntityLinks == null) {
                    return false;
                }

                // Works on a copy, removing from the end so the remaining indices stay valid. The
                // array is replaced only if something was removed. An id that does not resolve
                // removes the links that have no target.
                List<EntityLink> newLinks = new List<EntityLink>(m_Source.m_EntityLinks);
                bool bChanged = false;
                for (int i = newLinks.Count - 1; i >= 0; i--) {
                    if (newLinks[i].Entity == entity) {
                        newLinks.RemoveAt(i);
                        bChanged = true;
                    }
                }

                if (bChanged) {
                    m_Source.m_EntityLinks = newLinks.ToArray();
                }

                return bChanged;
            }

            bool IRSEntityLinkSet.RemoveAllLinks(string inLinkId) {
                if (m_Source.m_EntityLinks == null) {
                    return false;
                }

                List<EntityLink> newLinks = new List<EntityLink>(m_Source.m_EntityLinks);
                bool bChanged = false;
                for (int i = newLinks.Count - 1; i >= 0; i--) {
                    // Names are compared by exact string equality.
                    if (newLinks[i].Name == inLinkId) {
                        newLinks.RemoveAt(i);
                        bChanged = true;
                    }
                }

                if (bChanged) {
                    m_Source.m_EntityLinks = newLinks.ToArray();
                }

                return bChanged;
            }

            bool IRSEntityLinkSet.RemoveLink(RSEntityId inEntity, string inLinkId) {
                var entity = m_Source.Manager?.Lookup?.EntityWithId(inEntity);
                // Removes only the first link that matches both entity and name.
                int index = IndexOf(entity, inLinkId);
                if (index < 0) {
                    return false;
                }

                ArrayUtils.RemoveAt(ref m_Source.m_EntityLinks, index);
                return true;
            }

            #endregion // IRSEntityLinkSet

            #region IRSRuntimeEntityLinkSet

            public RSEntity EntityWithLink(StringSlice inLinkId) {
                if (m_Source.m_EntityLinks == null) {
                    return null;
                }

                // Returns the first link in array order whose name matches; later links with the
                // same name are ignored.
                for (int i = 0; i < m_Source.m_EntityLinks.Length; ++i) {
                    if (m_Source.m_EntityLinks[i].Name == inLinkId) {
                        return m_Source.m_EntityLinks[i].Entity;
                    }
                }

                return null;
            }

            public IEnumerable<RSEntity> EntitiesWithLink(StringSlice inLinkId) {
                // As an iterator, this runs its null check on the first MoveNext, not at the call.
                // Each step re-reads m_Source.m_EntityLinks, so an array replaced mid-iteration is
                // read from then on.
                if (m_Source.m_EntityLinks == null) {
                    yield break;
                }

                for (int i = 0; i < m_Source.m_EntityLinks.Length; ++i) {
                    if (m_Source.m_EntityLinks[i].Name == inLinkId) {
                        yield return m_Source.m_EntityLinks[i].Entity;
                    }
                }
            }

            #endregion // IRSRuntimeEntityLinkSet

            /// <summary>
            /// Returns the index of the link with the given name and entity.
            /// </summary>
            private int IndexOf(RSEntity inEntity, string inLinkId) {
                // Both entity and name must match. Returns -1 when the array is null or nothing
                // matches.
                if (m_Source.m_EntityLinks == null) {
                    return -1;
                }

                for (int i = 0; i < m_Source.m_EntityLinks.Length; ++i) {
                    if (m_Source.m_EntityLinks[i].Entity == inEntity && m_Source.m_EntityLinks[i].Name == inLinkId) {
                        return i;
                    }
                }

                return -1;
            }
        }
    }
}
