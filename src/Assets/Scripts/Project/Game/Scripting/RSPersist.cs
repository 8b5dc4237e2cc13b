/*
 * Snapshots an entity's state through RSSystem and puts it back later, keeping two snapshots. One
 * is taken in OnPreInitialize, before any other changes, and the other is the last one stored.
 * Continuous mode stores a snapshot whenever the playspace is about to leave live mode, and every
 * exit from live mode restores the last snapshot, falling back to the initial one. With disk
 * storage, the last snapshot is also loaded from disk during pre-initialization and restored once
 * initialization finishes. The restore trigger is queued on RSSystem rather than fired inline.
 */
using RuleScript;
using UnityEngine;
using static Lorbetor.Playspace;
using RuleScript.Runtime;
using BeauUtil;
using System;
using RuleScript.Data;
using BeauPools;

namespace Lorbetor.Scripting {
    [RSComponent("persist"), DisallowMultipleComponent, AddComponentMenu("Scripting/Persistence/RS Persist")]
    public sealed class RSPersist : RSComponent {
        #region Enums

        /// <summary>
        /// Specifies the persisting mode to use.
        /// </summary>
        public enum PersistMode : int
        {
            /// <summary>
            /// Entity will be cached anytime live mode is exited.
            /// </summary>
            Continuous,

            /// <summary>
            /// Entity will only be cached manually.
            /// </summary>
            Manual
        }

        /// <summary>
        /// Specifies the persist flags to use.
        /// </summary>
        [Flags]
        public enum PersistFlags : int {
            /// <summary>
            /// Cast to int and passed to RSSystem for both persisting and restoring, so it selects
            /// which extra data the snapshots cover.
            /// </summary>
            Transform = 0x01
        }

        /// <summary>
        /// Specifies the storage medium to use.
        /// </summary>
        public enum PersistStorage : int {
            /// <summary>
            /// Persist is stored on disk, between playthroughs.
            /// </summary>
            Disk,

            /// <summary>
            /// Persist is stored in the save data, and loaded on Continue.
            /// </summary>
            Memory
        }

        #endregion // Enums

        #region Definitions

        private const PersistFlags DefaultPersistFlags = PersistFlags.Transform;
        
        /// <summary>
        /// Triggers
        /// </summary>
        static public class Triggers {
            [RSTrigger("persist:on-restore", Name = "Persistence/On Restore", Description = "Triggers when the entity is restored from persist data")]
            static public readonly RSTriggerId OnRestore;
        }

        #endregion // Definitions

        #region Inspector

        [SerializeField, Tooltip("When the entity should persist")] private PersistMode m_Mode = PersistMode.Continuous;
        [SerializeField, Tooltip("Where the entity should persist")] private PersistStorage m_Storage = PersistStorage.Disk;
        [SerializeField, AutoEnum, Tooltip("Specifies what additional data should be persisted")] private PersistFlags m_Flags = DefaultPersistFlags;

        #endregion // Inspector

        #region Data

        /// <summary>
        /// Tells whether m_LastEntityData holds usable data. Clear resets only this flag, leaving
        /// the old snapshot object to be reused by the next Persist.
        /// </summary>
        [NonSerialized] private bool m_UseLastData = false;
        [NonSerialized] private RSPersistEntityData m_LastEntityData;
        [NonSerialized] private RSPersistEntityData m_InitialEntityData;

        #endregion // Data

        #region RSComponent

        public override int Priority
        {
            get
            {
                return -1000000;
            }
        }

        public override void OnPreInitialize()
        {
            base.OnPreInitialize();

            // Taken before registering handlers or loading from disk, so it records the entity as
            // authored and serves as the fallback for Restore.
            GeneratePersist(ref m_InitialEntityData, false);

            // Both registrations are undone in OnDestroyed.
            Entity.OnExitedLiveMode += TryRestore;
            Entity.Messenger.Register<bool>(Playspace.Message.LiveModeWillChangePre, OnLiveModePreChange);

            // Sets m_UseLastData only when storage is Disk and RSSystem reports that data was
            // loaded.
            TryPersistFromDisk();
        }

        public override void OnInitialized()
        {
            base.OnInitialized();

            // Memory storage does not restore here; in this component it is restored only when the
            // entity exits live mode.
            if (m_Storage == PersistStorage.Disk)
            {
                TryRestore();
            }
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
        }

        public override void StopExecuting()
        {
            base.StopExecuting();
        }

        public override void OnDestroyed()
        {
            Entity.Messenger?.Deregister<bool>(Playspace.Message.LiveModeWillChangePre, OnLiveModePreChange);
            Entity.OnExitedLiveMode -= TryRestore;

            base.OnDestroyed();
        }

        #endregion // RSComponent

        #region Actions and Queries

        /// <summary>
        /// Returns if the entity has persisted
        /// </summary>
        [RSQuery("persist:has-data", Name = "Persistence/Has Data", Description = "Returns if the entity has persisted")]
        public bool HasData()
        {
            return m_UseLastData;
        }

        /// <summary>
        /// Manually persists the entity
        /// </summary>
        [RSAction("persist:store", Name = "Persistence/Save", Description = "Manually persists the entity")]
        public void Store()
        {
            Persist();
        }

        /// <summary>
        /// Manually clears the entity
        /// </summary>
        [RSAction("persist:clear", Name = "Persistence/Clear", Description = "Manually clears the entity persist data")]
        public void Clear()
        {
            // After clearing, HasData returns false and the next Restore falls back to the initial
            // snapshot. Stored disk data is removed only for disk storage.
            m_UseLastData = false;
            if (m_Storage == PersistStorage.Disk)
            {
                RSSystem.Instance(Entity).ClearDiskEntityData(Entity);
            }
        }

        #endregion // Actions and Queries

        #region State Control

        private void OnLiveModePreChange(bool inbNewLiveMode)
        {
            // Runs before the live mode switch. Only a switch to non-live mode in Continuous mode
            // stores a snapshot, so Manual mode keeps whatever Store last saved.
            if (!inbNewLiveMode && m_Mode == PersistMode.Continuous)
            {
                Persist();
            }
        }

        private void TryRestore()
        {
            Restore();
        }

        /// <summary>
        /// Tries to get data being persisted to disk.
        /// </summary>
        public bool TryGetDiskData(out RSPersistEntityData outData)
        {
            // Only disk storage yields data. Continuous mode refreshes the snapshot first, while
            // Manual mode returns the last stored one, or false if none exists.
            if (m_Storage == PersistStorage.Disk)
            {
                if (m_Mode == PersistMode.Continuous)
                {
                    Persist();
                }

                if (m_UseLastData)
                {
                    outData = m_LastEntityData;
                    return true;
                }
            }

            outData = null;
            return false;
        }

        private void GeneratePersist(ref RSPersistEntityData ioPersist, bool inFromDisk)
        {
            // Passing the snapshot by ref lets RSSystem fill an existing object or assign a new
            // one.
            RSSystem.Instance(Entity).PersistEntityData(Entity, (int) m_Flags, inFromDisk, ref ioPersist);
        }

        private bool EnqueueRestoreFromPersist(RSPersistEntityData inData)
        {
            if (inData != null)
            {
                RSSystem system = RSSystem.Instance(Entity);
                // The data is applied immediately, while the OnRestore trigger is queued through
                // RSSystem. Returning false for null lets Restore try its fallback.
                system.RestoreEntityData(inData, Entity, (int) m_Flags);
                system.EnqueueAction(DispatchRestore);
                return true;
            }

            return false;
        }

        private bool TryPersistFromDisk()
        {
            if (m_Storage == PersistStorage.Disk && RSSystem.Instance(Entity).PersistEntityData(Entity, (int) m_Flags, true, ref m_LastEntityData))
            {
                m_UseLastData = true;
                return true;
            }

            return false;
        }

        private void DispatchRestore()
        {
            Entity.Trigger(Triggers.OnRestore, null, true);
        }

        private void Persist()
        {
            GeneratePersist(ref m_LastEntityData, false);
            m_UseLastData = true;
        }

        private bool Restore()
        {
            // After Clear, m_UseLastData is false, so the initial snapshot is applied. If neither
            // snapshot exists, nothing is applied and false is returned.
            if (m_UseLastData && EnqueueRestoreFromPersist(m_LastEntityData))
            {
                return true;
            }

            return EnqueueRestoreFromPersist(m_InitialEntityData);
        }

        #endregion // State Control
    }
}
