/*
 * Coordinates RuleScript for one scene. While enabled, it sits in a static map keyed by scene
 * handle, which is how Instance finds it. In play mode, Initialize loads the shared RSLibrary,
 * using a routine or immediately if it is already scanned. It then subscribes to game messages,
 * builds the RSEnvironment over the entity and table managers, reads the scene's saved data and
 * initializes the entities. Message handlers turn game events into trigger broadcasts. Destroy
 * reverses this: it saves entity disk data, unsubscribes, destroys the environment, then deletes
 * persist files for scenes queued for reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BeauCast;
using BeauData;
using BeauRoutine;
using RuleScript;
using RuleScript.Data;
using RuleScript.Metadata;
using RuleScript.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UI = UnityEngine.UI;

namespace Lorbetor.Scripting {
    /// <summary>
    /// System for Lorbetor's Rule Scripting System
    /// </summary>
    [DisallowMultipleComponent, ExecuteAlways]
    public sealed class RSSystem : MonoBehaviour, ISerializationCallbackReceiver {
        #region Inspector

        [Header("Components")]
        [SerializeField, Tooltip("Logging utility")] private RSLogger m_Logger = null;
        [SerializeField, Tooltip("Entity manager")] private RSEntityMgr m_EntityMgr = null;
        [SerializeField, Tooltip("RuleTable manager")] private RSTableMgr m_TableMgr = null;

        [Header("Settings")]
        [SerializeField, Tooltip("If set, the system will initialize when Unity's Awake message processes for this object")] private bool m_InitializeOnAwake = true;
        /// <summary>
        /// PrewarmPools gets this value and half of it, so the default 128 prewarms with 128 and
        /// 64.
        /// </summary>
        [SerializeField, Tooltip("Amount of resources to dedicate to internal RuleScript pooling")] private int m_PoolSize = 128;

        [Header("Info")]
        [SerializeField, ReadOnly] private string m_SceneId = null;
        /// <summary>
        /// Stored in the persist file; ReadPersistData discards data whose version differs.
        /// </summary>
        [SerializeField, ReadOnly] private ushort m_SceneVersion = 1;
        /// <summary>
        /// Null before initialization finishes and after Destroy; Initialize, Destroy and Broadcast
        /// treat it as the initialized flag.
        /// </summary>
        [NonSerialized] private RSEnvironment m_Environment = null;

        #endregion // Inspector

        /// <summary>
        /// Runs ProcessActionQueue; a new routine starts only when none is running.
        /// </summary>
        [NonSerialized] private Routine m_ActionProcessRoutine;

        /// <summary>
        /// Not serialized by Unity; rebuilt from m_SceneId after every deserialization.
        /// </summary>
        private Guid m_SceneGuid;
        [NonSerialized] private List<Action> m_ActionQueue = new List<Action>();
        /// <summary>
        /// Entity disk data keyed by the hash of each entity's id, filled by ReadPersistData and
        /// WritePersistData and saved as one file per scene.
        /// </summary>
        private RSPersistSystemData m_PersistData = new RSPersistSystemData();
        /// <summary>
        /// Shared by every RSSystem and scanned once, by whichever of the async or blocking loaders
        /// completes first.
        /// </summary>
        private static RSLibrary s_Library;
        /// <summary>
        /// One entry per scene handle, added in OnEnable and removed in OnDisable.
        /// </summary>
        private static Dictionary<int, RSSystem> s_Instances = new Dictionary<int, RSSystem>();

        #region Accessors

        /// <summary>
        /// Underlying entity manager.
        /// </summary>
        public RSEntityMgr Entities { get { return m_EntityMgr; } }

        /// <summary>
        /// Underlying rule table manager.
        /// </summary>
        public RSTableMgr Tables { get { return m_TableMgr; } }

        /// <summary>
        /// Scene GUID.
        /// </summary>
        public Guid sceneGuid {
            get { return m_SceneGuid; }
        }

        /// <summary>
        /// If set, the system will initialize when Unity's Awake message processes for this object.
        /// </summary>
        public bool InitializeOnAwake { get { return m_InitializeOnAwake; } }

        #endregion // Accessors

        #region Lifecycle

        private Routine m_InitializeRoutine;
        /// <summary>
        /// Assigned only in play-mode OnEnable; FinishInitializing uses it, so initialization has
        /// to follow OnEnable.
        /// </summary>
        private Messenger m_Messenger;

        /// <summary>
        /// Initializes the RS System Manually.
        /// </summary>
        public IEnumerator Initialize() {
            // Does nothing if the environment already exists or an initialization routine is still
            // pending, so repeated calls don't initialize twice.
            if (m_Environment == null && !m_InitializeRoutine) {
                if (s_Library == null) {
                    // Without a library, initialization runs as a routine hosted on this
                    // component, and the caller may yield on the returned wait; otherwise it
                    // finishes synchronously and null is returned.
                    return m_InitializeRoutine.Replace(this, InitializeRoutine()).Wait();
                } else {
                    m_InitializeRoutine.Stop();
                    FinishInitializing();
                }
            }
            return null;
        }

        private IEnumerator InitializeRoutine() {
            yield return InitializeLibrary();

            FinishInitializing();
        }

        private void FinishInitializing() {
            // Subscriptions come first, then the environment, then the saved data, and only then
            // the entity manager, so entity initialization callbacks run with the environment and
            // disk data in place.
            m_Messenger
                .Register<PlatformMode>(Platform.Message.ModeChanged, OnPlatformModeChanged)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                .Register<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, OnRequiredObjectivesStateChanged)
                .Register(ObjectivesManager.Message.Updated, OnObjectivesUpdated)
                .Register<float>(DestructibleObject.Message.Destroyed, OnDestructibleBreak)
                .Register(DestructibleObject.Message.RobotDestroyObject, OnRobotDestroyObject)
                .Register(SceneLoader.Message.WillLoad, OnSceneWillLoad);

            // Initialize environment + runtime
            m_Environment = new RSEnvironment(s_Library, m_EntityMgr, m_TableMgr, m_Logger);
            m_Environment.PrewarmPools(m_PoolSize, m_PoolSize / 2);

            // restore persist data
            ReadPersistData();

            // Initialize entity manager
            m_EntityMgr.Initialize();
        }

        /// <summary>
        /// Destroys the RS System.
        /// </summary>
        public void Destroy() {
            // Stops any pending initialization so it cannot build an environment after teardown.
            m_InitializeRoutine.Stop();

            // Skipped when initialization never finished, so repeated calls from OnDisable, scene
            // load and quit save and tear down only once.
            if (m_Environment != null) {
                // commit persist data
                WritePersistData();

                // Mirrors the registrations in FinishInitializing one for one.
                m_Messenger
                    .Deregister<PlatformMode>(Platform.Message.ModeChanged, OnPlatformModeChanged)
                    .Deregister<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                    .Deregister<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, OnRequiredObjectivesStateChanged)
                    .Deregister(ObjectivesManager.Message.Updated, OnObjectivesUpdated)
                    .Deregister<float>(DestructibleObject.Message.Destroyed, OnDestructibleBreak)
                    .Deregister(DestructibleObject.Message.RobotDestroyObject, OnRobotDestroyObject)
                    .Deregister(SceneLoader.Message.WillLoad, OnSceneWillLoad);

                // destroy environment
                m_Environment.Destroy();
                m_Environment = null;
            }

            // Runs after the save above, so a scene queued for reset also loses the file just
            // written.
            CheckReset();
        }

        private void OnEnable() {
            // Dictionary.Add throws if another enabled RSSystem already holds this scene's handle,
            // so only one can be enabled per scene.
            s_Instances.Add(gameObject.scene.handle, this);

            // Edit mode initialization
            if (!Application.IsPlaying(this)) {
                // In edit mode only the entity lookup is built: no messenger, environment or
                // persist IO.
                m_EntityMgr.EnsureLookup();
                return;
            }

            m_Messenger = Messenger.Require(this);

            if (m_InitializeOnAwake) {
                Initialize();
            }
        }

        private void OnDisable() {
            // Teardown runs before the instance leaves the map.
            Destroy();

            s_Instances.Remove(gameObject.scene.handle);
        }

        #endregion // Lifecycle

        #region Actions

        /// <summary>
        /// Enqueues the given action as a low-priority main-thread task.
        /// </summary>
        public void EnqueueAction(Action inAction) {
            m_ActionQueue.Add(inAction);

            // Only one processing routine is started; later enqueues join the same pending batch.
            if (!m_ActionProcessRoutine) {
                m_ActionProcessRoutine = Routine.StartCall(this, ProcessActionQueue);
            }
        }

        private void ProcessActionQueue() {
            // Count is re-read on each pass, so an action enqueued by a running action executes in
            // the same batch before the list is cleared; null entries are skipped.
            for (int i = 0; i < m_ActionQueue.Count; i++) {
                m_ActionQueue[i]?.Invoke();
            }

            m_ActionQueue.Clear();
        }

        #endregion // Actions

        #region Triggers

        private void OnLiveModeChanged(bool inLive) {
            // Deactivation broadcasts at once; only activation is deferred.
            if (inLive) {
                // wait to broadcast, to ensure we broadcast on roundstart for lorbetor
                Routine.StartCall(BroadcastLiveModeChanges, inLive);
            } else {
                BroadcastLiveModeChanges(inLive);
            }
        }

        private void BroadcastLiveModeChanges(bool inbLiveMode) {
            // Sends the general change trigger with the new value first, then the specific
            // activated or deactivated trigger.
            Broadcast(Playspace.Triggers.LiveModeChanged, inbLiveMode);
            if (inbLiveMode) {
                Broadcast(Playspace.Triggers.LiveModeActivated);
            } else {
                Broadcast(Playspace.Triggers.LiveModeDeactivated);
            }
        }

        private void OnPlatformModeChanged(PlatformMode inMode) {
            Broadcast(Playspace.Triggers.PlatformModeChanged, inMode);
        }

        private void OnObjectivesUpdated() {
            Broadcast(ObjectivesManager.Triggers.Updated);
        }

        private void OnRequiredObjectivesStateChanged(ObjectiveResults inResults) {
            // Completion is checked before failure, so a result that reports both broadcasts
            // RequiredComplete.
            if (inResults.IsCompleted()) {
                Broadcast(ObjectivesManager.Triggers.RequiredComplete);
            } else if (inResults.IsFailed()) {
                Broadcast(ObjectivesManager.Triggers.RequiredFailed);
            } else {
                Broadcast(ObjectivesManager.Triggers.RequiredIncomplete);
            }
        }

        private void OnDestructibleBreak(float inAmount) {
            Broadcast(RSBreakable.Triggers.OnAnyObjectBreak, inAmount);
        }

        private void OnRobotDestroyObject() {
            Broadcast(RSBreakable.Triggers.OnRobotBreakObject, null);
        }

        /// <summary>
        /// Tears down before the load, so entity data is saved while the entities still exist.
        /// </summary>
        private void OnSceneWillLoad() {
            Destroy();
        }

        private void OnApplicationQuit() {
            Destroy();
        }

        #endregion // Triggers

        #region Broadcast

        /// <summary>
        /// Invokes a trigger, performing the corresponding event.
        /// </summary>
        public void Broadcast(RSTriggerId inTriggerId, object inArgument = null, bool inbForce = false) {
            // Triggers sent before initialization finishes or after teardown are logged and
            // dropped, not queued.
            if (m_Environment != null && m_Environment.Entities.IsReady()) {
                m_Environment.Broadcast(inTriggerId, inArgument, inbForce);
            } else {
                Debug.LogError("Cannot broadcast when environment is not set up");
            }
        }

        #endregion // Broadcast

        #region Persistent Data

        /// <summary>
        /// Persists the given entity's data.
        /// </summary>
        public bool PersistEntityData(RSEntity inEntity, int inFlags, bool inFromDisk, ref RSPersistEntityData ioData) {
            // Loads the library synchronously because this may be called before the async
            // initialization has finished.
            InitializeLibraryBlocking();

            if (inFromDisk) {
                // Reads the cached disk data, not the file; on a miss TryGetValue leaves ioData at
                // its default and false is returned.
                return m_PersistData.Entities.TryGetValue(inEntity.Id.GetHashCode(), out ioData);
            } else {
                // Otherwise captures the entity's current state into ioData.
                return ScriptUtils.Persist(s_Library, inEntity, inFlags, ref ioData);
            }
        }

        /// <summary>
        /// Applies the given state data to the given entity.
        /// </summary>
        public bool RestoreEntityData(RSPersistEntityData inEntityData, RSEntity inEntity, int inFlags) {
            // Needs m_Environment, which exists only between FinishInitializing and Destroy.
            return ScriptUtils.Restore(m_Environment, inEntityData, inEntity, inFlags);
        }

        /// <summary>
        /// Clears the given entity's disk persist data.
        /// </summary>
        public bool ClearDiskEntityData(RSEntity inEntity) {
            // Uses the same id-hash key as the read and write paths; returns false if the entity
            // had no entry.
            return m_PersistData.Entities.Remove(inEntity.Id.GetHashCode());
        }

        #endregion // Persistent Data

        #region Persist IO

        private bool ReadPersistData() {
            // Without a scene id nothing is read, and m_PersistData keeps whatever it held.
            if (string.IsNullOrEmpty(m_SceneId)) {
                return false;
            }

            // Moves any files from the shared directory into the profile directory first, so the
            // read below finds them.
            CheckOldFiles();

            string path = SteamPersistDataPath("dat");
            // Succeeds only if the file exists, deserializes and carries the current scene
            // version.
            if (File.Exists(path) && Serializer.ReadFile(ref m_PersistData, path) && m_PersistData.SceneVersion == m_SceneVersion) {
                return true;
            }

            // Any other outcome resets the data to the current version instead of keeping a failed
            // or mismatched read.
            m_PersistData.Reset(m_SceneVersion);
            return false;
        }

        private bool WritePersistData() {
            if (string.IsNullOrEmpty(m_SceneId)) {
                return false;
            }

            // Merges into the existing dictionary, so entries for entities without disk data this
            // time, including those loaded from disk, are kept.
            foreach(var entity in m_EntityMgr.Lookup.AllEntities()) {
                RSPersist persist;
                RSPersistEntityData data;
                // Only entities with an RSPersist component that reports disk data are saved.
                if (entity.TryGetComponent(out persist) && persist.TryGetDiskData(out data)) {
                    int hashGuid = entity.Id.GetHashCode();
                    m_PersistData.Entities[hashGuid] = data;
                }
            }

            // Nothing is written when there are no entries, so a scene with no persisted entities
            // leaves no file.
            if (m_PersistData.Entities.Count > 0) {
                string dirPath = SteamPersistDirectoryPath();
                if (!Directory.Exists(dirPath)) {
                    Directory.CreateDirectory(dirPath);
                }

                Serializer.WriteFile(m_PersistData, SteamPersistDataPath("dat"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles both the .dat file and its JSON sibling; a file is moved only when the profile
        /// directory has none, so existing profile data is never overwritten.
        /// </summary>
        private void CheckOldFiles() {
            string steamFile = SteamPersistDataPath("dat");
            string path = PersistDataPath("dat");
            if (!Directory.Exists(SteamPersistDirectoryPath())) {
                Directory.CreateDirectory(SteamPersistDirectoryPath());
            }
            if (File.Exists(path) && !File.Exists(steamFile)) {
                File.Move(path, steamFile);
            }
            steamFile = Path.ChangeExtension(steamFile, IOUtil.JSONExt);
            path = Path.ChangeExtension(path, IOUtil.JSONExt);
            if (File.Exists(path) && !File.Exists(steamFile)) {
                File.Move(path, steamFile);
            }
            // The old directory is removed only when it holds no files and no subdirectories.
            if (Directory.Exists(PersistDirectoryPath()) && Directory.GetFiles(PersistDirectoryPath()).Length == 0 && Directory.GetDirectories(PersistDirectoryPath()).Length == 0) {
                Directory.Delete(PersistDirectoryPath());
            }
        }

        private string PersistDataPath(string inExt) {
            // For example, scene id "abc" with "dat" gives persistentDataPath/RSSystem/abc.dat.
            return Path.Combine(PersistDirectoryPath(), Path.ChangeExtension(m_SceneId, inExt));
        }

        private string PersistDirectoryPath() {
            return Path.Combine(Application.persistentDataPath.Replace('\\', '/'), "RSSystem");
        }
        
        private string SteamPersistDirectoryPath()
        {
            // IOUtil.ProfileNameDirectory is concatenated straight onto the base path, so any
            // separator has to come from that value itself.
            return Path.Combine(Application.persistentDataPath.Replace('\\', '/') + IOUtil.ProfileNameDirectory, "RSSystem");
        }

        private string SteamPersistDataPath(string inExt)
        {
            return Path.Combine(SteamPersistDirectoryPath(), Path.ChangeExtension(m_SceneId, inExt));
        }

         public static void DeletePersistData(string inSceneID) {
            // Builds the same profile path by concatenation, so it works without an RSSystem
            // instance.
            string steamDirPath = Application.persistentDataPath.Replace('\\', '/') + IOUtil.ProfileNameDirectory + "/RSSystem/";
            string steamPath = steamDirPath + inSceneID + ".dat";
            string steamPath2 = steamDirPath + inSceneID + ".json";

            if (File.Exists(steamPath)) {
                File.Delete(steamPath);
            }

            if (File.Exists(steamPath2)) {
                File.Delete(steamPath2);
            }

            // The cloud copy of the .dat file is deleted only when SteamManager is initialized.
            if (SteamManager.initialized) {
                SteamManager.DeleteFileFromCloud(SteamManager.k_RemoteRSSystemPath + inSceneID + ".dat");
            }
        }

        /// <summary>
        /// Scene ids queued by AddRSSystemToReset and drained by CheckReset whenever any RSSystem
        /// is destroyed.
        /// </summary>
        private static HashSet<string> s_RSSystemsToReset = new HashSet<string>();

        private void CheckReset() {
            foreach (string file in s_RSSystemsToReset) {
                DeletePersistData(file);
            }

            // Cleared after one pass, so each queued id is deleted once.
            s_RSSystemsToReset.Clear();
        }

        public static void AddRSSystemToReset(string inSceneGuid) {
            s_RSSystemsToReset.Add(inSceneGuid);
        }

        #endregion // Persist IO

        #region Lookup

        /// <summary>
        /// Returns the RS System for the given scene.
        /// </summary>
        static public RSSystem Instance(Scene inScene) {
            RSSystem system;
            // TryGetValue leaves system null when no RSSystem is enabled in that scene.
            s_Instances.TryGetValue(inScene.handle, out system);
            return system;
        }

        /// <summary>
        /// Returns the RS System for the given object's associated scene.
        /// </summary>
        static public RSSystem Instance(GameObject inGameObject) {
            RSSystem system;
            s_Instances.TryGetValue(inGameObject.scene.handle, out system);
            return system;
        }

        /// <summary>
        /// Returns the RS System for the given object's associated scene.
        /// </summary>
        static public RSSystem Instance(Component inComponent) {
            RSSystem system;
            s_Instances.TryGetValue(inComponent.gameObject.scene.handle, out system);
            return system;
        }

        #endregion // Lookup

        #region Library

        /// <summary>
        /// RuleScript Assembly Information
        /// </summary>
        static public RSLibrary Library {
            get { return s_Library; }
        }

        /// <summary>
        /// Initializes the RuleScript Assembly Information.
        /// </summary>
        static public IEnumerator InitializeLibrary() {
            if (s_Library != null) {
                yield break;
            }

            RSLibrary lib = new RSLibrary(typeof(RSEntity));
            yield return Async.Schedule(lib.ScanAssembliesAsync());
            // Assigned only after the scan completes, so readers never see a partly scanned
            // library.
            s_Library = lib;
        }

        /// <summary>
        /// Initializes RuleScript Assembly Information, synchronously.
        /// </summary>
        static public void InitializeLibraryBlocking() {
            if (s_Library != null) {
                return;
            }

            RSLibrary lib = new RSLibrary(typeof(RSEntity));
            lib.ScanAssemblies();
            s_Library = lib;
        }

        #endregion // Library

        #region ISerializationCallbackReceiver

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }

        void ISerializationCallbackReceiver.OnAfterDeserialize() {
            CreateSceneGuid();
        }

        private void CreateSceneGuid() {
            // An empty id leaves m_SceneGuid at its previous value.
            if (string.IsNullOrEmpty(m_SceneId)) {
                return;
            }

            try {
                m_SceneGuid = new Guid(m_SceneId);
            }
            catch (Exception e) {
                // An id that does not parse as a Guid logs two warnings and leaves m_SceneGuid
                // unchanged.
                Debug.LogWarning("[RSSystem] Unable to deserialize Scene Guid String: " + m_SceneId);
                Debug.LogWarning(string.Format("[RSSystem] Error: {0}", e));
            }
        }

        #endregion // ISerializationCallbackReceiver
    }
}
