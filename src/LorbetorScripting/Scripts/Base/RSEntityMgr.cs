/*
 * Keeps the scene's RSEntity list, gives each registered entity an id from m_IdAssigner and a
 * back-reference to this manager, and indexes entities in a lookup and a per-trigger listener map.
 * Initialize runs the entity callbacks in phases: every entity gets InitializeTable and
 * OnPreInitialize, then all get OnInitialize, then all get OnPostInitialize. Entities registered
 * later, while ready, run all four at once. Destroy deregisters in reverse order and clears ids
 * and manager links. The internal edit-time helpers drop missing entities, renumber ids and patch
 * references held by rule tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;
using BeauPools;

namespace Lorbetor.Scripting {
    [DisallowMultipleComponent]
    public class RSEntityMgr : MonoBehaviour, IRSRuntimeEntityMgr, IRSEntityMgr {
        [SerializeField] private RSEntityIdAssigner m_IdAssigner = new RSEntityIdAssigner();
        /// <summary>
        /// Serialized, so it holds the scene's entities in edit mode and before Initialize; every
        /// lookup is rebuilt from it.
        /// </summary>
        [SerializeField] private List<RSEntity> m_Entities = new List<RSEntity>();

        /// <summary>
        /// Set by Initialize; while it is set, registration and deregistration also run the runtime
        /// table and lifecycle callbacks.
        /// </summary>
        [NonSerialized] private bool m_Ready = false;
        [NonSerialized] private bool m_Destroyed = false;
        [NonSerialized] private RSEntityLookup<RSEntity> m_EntityLookup;
        /// <summary>
        /// Stays null until Initialize, so trigger registration needs Initialize to have run, and
        /// EntitiesForTrigger yields nothing before then.
        /// </summary>
        [NonSerialized] private RSTriggerListenerMap<RSEntity> m_ListenerLookup;

        public IRSEntityLookup<RSEntity> Lookup {
            get {
                // Built lazily from m_Entities when nothing has built it yet, so edit-mode callers
                // get a lookup without Initialize.
                if (m_EntityLookup == null) {
                    m_EntityLookup = new RSEntityLookup<RSEntity>();
                    m_EntityLookup.Add(m_Entities);
                }
                return m_EntityLookup;
            }
        }

        public bool RegisterEntity(RSEntity inEntity) {
            // A repeated registration is refused, and the entity keeps its existing id.
            if (m_Entities.Contains(inEntity)) {
                return false;
            }

            m_Entities.Add(inEntity);
            IRSEntity dataEntity = inEntity;
            // Each registration draws a fresh id, so an entity that is deregistered and registered
            // again gets a new id rather than its old one.
            dataEntity.Id = m_IdAssigner.NextId();
            dataEntity.Manager = this;

            // Updated only if a lookup exists; otherwise the lazy Lookup getter picks the entity
            // up from m_Entities later.
            m_EntityLookup?.Add(inEntity);

            // Entities that join after Initialize go straight through all four phases, so they
            // match the entities initialized earlier.
            if (m_Ready) {
                IRSRuntimeEntity entity = inEntity;
                entity.InitializeTable();
                entity.OnPreInitialize();
                entity.OnInitialize();
                entity.OnPostInitialize();
            }

            return true;
        }

        public bool DeregisterEntity(RSEntity inEntity) {
            // Remove returns false for entities not in the list, which makes a second
            // deregistration a no-op.
            if (!m_Entities.Remove(inEntity)) {
                return false;
            }

            IRSEntity dataEntity = inEntity;
            IRSRuntimeEntity runtimeEntity = inEntity;

            // Teardown callbacks run only while ready, and before the id is cleared, so the entity
            // still has its id inside OnDestroyed.
            if (m_Ready) {
                runtimeEntity.OnDestroyed();
                runtimeEntity.DestroyTable();
            }

            m_EntityLookup?.Remove(inEntity);
            // A Null id is what Initialize checks to skip entities removed during startup.
            dataEntity.Id = RSEntityId.Null;
            dataEntity.Manager = null;
            return true;
        }

        #region Lifecycle

        public void Initialize() {
            if (m_Ready) {
                return;
            }

            // Fresh lookups replace any lookup built in edit mode by EnsureLookup.
            m_EntityLookup = new RSEntityLookup<RSEntity>();
            m_ListenerLookup = new RSTriggerListenerMap<RSEntity>();
            m_IdAssigner.UseRuntimeIds();

            // First phase: every entity gets its table and OnPreInitialize before any entity
            // receives OnInitialize.
            for (int i = 0; i < m_Entities.Count; i++) {
                RSEntity rsEntity = m_Entities[i];
                IRSRuntimeEntity entity = rsEntity;
                m_EntityLookup.Add(rsEntity);
                entity.InitializeTable();
                entity.OnPreInitialize();
            }

            // Set before OnInitialize, so entities registered from inside those callbacks are
            // initialized immediately by RegisterEntity.
            m_Ready = true;

            // Iterates a pooled copy because callbacks may register or deregister entities and
            // change m_Entities mid-loop.
            using(var tempList = PooledList<IRSRuntimeEntity>.Create(m_Entities)) {
                for (int i = 0; i < tempList.Count; i++) {
                    // An entity deregistered by an earlier entity's callback has a Null id and is
                    // skipped; the same check guards OnPostInitialize.
                    if (tempList[i].Id != RSEntityId.Null) {
                        tempList[i].OnInitialize();
                    }
                }

                for (int i = 0; i < tempList.Count; i++) {
                    if (tempList[i].Id != RSEntityId.Null) {
                        tempList[i].OnPostInitialize();
                    }
                }
            }
        }

        /// <summary>
        /// Once Destroy has run, this returns false.
        /// </summary>
        public bool IsReady() { return m_Ready && !m_Destroyed; }

        public void Destroy() {
            if (!m_Ready) {
                return;
            }

            m_Destroyed = true;

            // Walks backwards because each DeregisterEntity call removes its entity from
            // m_Entities; m_Ready is still true here, so every entity receives OnDestroyed and
            // DestroyTable.
            for (int i = m_Entities.Count - 1; i >= 0; i--) {
                RSEntity rsEntity = m_Entities[i];
                DeregisterEntity(rsEntity);
            }

            m_Entities.Clear();

            m_Ready = false;
        }

        #endregion // Lifecycle

        #region IRSRuntimeEntityMgr

        IRSEntityLookup<IRSRuntimeEntity> IRSRuntimeEntityMgr.Lookup {
            get { return Lookup; }
        }

        /// <summary>
        /// An iterator: nothing runs until it is enumerated, and the pooled set is released when
        /// enumeration finishes or the enumerator is disposed.
        /// </summary>
        IEnumerable<IRSRuntimeEntity> IRSRuntimeEntityMgr.EntitiesForTrigger(RSTriggerId inTrigger) {
            if (m_ListenerLookup == null) {
                yield break;
            }

            using(var set = PooledSet<RSEntity>.Create()) {
                m_ListenerLookup.GetListeners(inTrigger, set);
                foreach(var entity in set) {
                    yield return entity;
                }
            }
        }

        IScriptContext IRSRuntimeEntityMgr.Context { get; set; }

        void IRSRuntimeEntityMgr.RegisterTriggers(IRSRuntimeEntity inEntity, IEnumerable<RSTriggerId> inTriggers) {
            // Entities that are not RSEntity are ignored.
            RSEntity rsEntity = inEntity as RSEntity;
            if (rsEntity == null) {
                return;
            }

            foreach(RSTriggerId id in inTriggers) {
                m_ListenerLookup.Register(rsEntity, id);
            }
        }

        void IRSRuntimeEntityMgr.DeregisterTriggers(IRSRuntimeEntity inEntity, IEnumerable<RSTriggerId> inTriggers) {
            RSEntity rsEntity = inEntity as RSEntity;
            if (rsEntity == null) {
                return;
            }

            foreach(RSTriggerId id in inTriggers) {
                m_ListenerLookup.Deregister(rsEntity, id);
            }
        }

        #endregion // IRSRuntimeEntityMgr

        #region IRSEntityMgr

        IRSEntityLookup<IRSEntity> IRSEntityMgr.Lookup {
            get { return Lookup; }
        }

        /// <summary>
        /// The interface entry points cast to RSEntity and return false for any other
        /// implementation, leaving the list untouched.
        /// </summary>
        bool IRSEntityMgr.RegisterEntity(IRSEntity inEntity) {
            RSEntity rsEntity = inEntity as RSEntity;

            if (rsEntity == null) {
                return false;
            }

            return RegisterEntity(rsEntity);
        }

        bool IRSEntityMgr.DeregisterEntity(IRSEntity inEntity) {
            RSEntity rsEntity = inEntity as RSEntity;

            if (rsEntity == null) {
                return false;
            }

            return DeregisterEntity(rsEntity);
        }

        #endregion // IRSEntityMgr

        #region Editor

        /// <summary>
        /// Rebuilds the lookup unconditionally from the serialized list; RSSystem calls this on
        /// enable in edit mode.
        /// </summary>
        internal void EnsureLookup() {
            m_EntityLookup = new RSEntityLookup<RSEntity>();
            m_EntityLookup.Add(m_Entities);
        }

        internal void RestoreMismatchedEntityIds() {
            if (m_EntityLookup != null) {
                m_EntityLookup.RestoreMismatchedIds();
            }
        }

        internal bool PurgeInvalidEntities(RSTableMgr inTables) {
            bool modifiedAny = false;

            for(int i = m_Entities.Count - 1; i >= 0; i--) {
                RSEntity rsEntity = m_Entities[i];
                // Unity's overloaded check is true both for null slots and for destroyed objects
                // whose C# reference remains.
                if (!rsEntity) {
                    IRSEntity dataEntity = rsEntity;
                    IRSRuntimeEntity entity = rsEntity;
                    // Only a destroyed object still has a reference here. Its table is destroyed,
                    // its lookup entry is removed and its id is deleted from every rule table
                    // before the id and manager are cleared; a plain null slot is just removed.
                    if (entity != null) {
                        entity.DestroyTable();
                        m_EntityLookup?.Remove(rsEntity);

                        if (inTables != null) {
                            foreach(var source in inTables.AllTablesSources()) {
                                source.TableData.DeleteEntityRef(dataEntity.Id);
                            }
                        }

                        dataEntity.Id = RSEntityId.Null;
                        dataEntity.Manager = null;
                    }
                    m_Entities.RemoveAt(i);
                    modifiedAny = true;
                }
            }

            return modifiedAny;
        }

        internal void RepackEntities(RSTableMgr inTables) {
            if (Application.IsPlaying(this)) {
                Debug.LogError("Cannot repack at runtime");
                return;
            }

            for(int i = m_Entities.Count - 1; i >= 0; i--) {
                if (!m_Entities[i]) {
                    m_Entities.RemoveAt(i);
                }
            }

            // Sorting by current id keeps the relative order, so ids 3, 7 and 12 receive the
            // assigner's first three ids after Reset, in that order.
            m_Entities.Sort((a, b) => ((int)a.Id).CompareTo(((int)b.Id)));
            m_IdAssigner.Reset();
            // Cleared and refilled entity by entity, so the lookup holds only the new ids.
            m_EntityLookup?.Clear();

            for(int i = 0; i < m_Entities.Count; i++) {
                var entity = m_Entities[i];
                // The old id is captured before reassignment so each table can rewrite its
                // references from old to new.
                RSEntityId oldId = entity.Id;
                ((IRSEntity)entity).Id = m_IdAssigner.NextId();
                m_EntityLookup?.Add(entity);
                
                if (inTables != null) {
                    foreach(var source in inTables.AllTablesSources()) {
                        source.TableData.UpdateEntityRef(oldId, entity.Id);
                    }
                }
            }
        }

        internal void FixDuplicateEntityIds() {
            if (Application.IsPlaying(this)) {
                Debug.LogError("Cannot repack at runtime");
                return;
            }

            for(int i = m_Entities.Count - 1; i >= 0; i--) {
                if (!m_Entities[i]) {
                    m_Entities.RemoveAt(i);
                }
            }

            // Sorting puts equal ids next to each other, so one comparison with the previous entry
            // finds every duplicate.
            m_Entities.Sort((a, b) => ((int)a.Id).CompareTo(((int)b.Id)));
            RSEntityId lastId = RSEntityId.Null;

            for(int i = 0; i < m_Entities.Count; i++) {
                var entity = m_Entities[i];
                RSEntityId currentId = entity.Id;
                // The first entity with an id keeps it and later ones get fresh ids. Because
                // lastId starts at RSEntityId.Null, an entity whose id is Null also gets a fresh
                // id.
                if (lastId == currentId) {
                    m_EntityLookup?.Remove(entity);
                    ((IRSEntity)entity).Id = m_IdAssigner.NextId();
                    m_EntityLookup?.Add(entity);
                    Debug.LogWarningFormat("[RSEntityMgr] Entity {0} had duplicate id", entity.name);
                }
                // lastId keeps the original id, not the replacement, so for ids 4, 4, 4 both the
                // second and the third entity get new ids.
                lastId = currentId;
            }
        }

        #endregion // Editor
    }
}
