/*
 * Keeps an ordered set of RSEntity references on a scripting entity. The set is seeded from an
 * inspector-authored array and changed by script actions that fire added, removed and
 * count-changed triggers on the owning entity. m_CurrentEntities is the one shared state:
 * OnPreInitialize and StopExecuting reset it to m_InitialEntities, the actions edit it, and the
 * queries and Entities helpers read it. The persist-data provider converts it to a list of entity
 * ids and back. Only AddEntity, RemoveEntity, ClearEntities and ResetEntities fire triggers;
 * lifecycle resets and restores from saved data change the set silently.
 */
using System;
using System.Collections.Generic;
using BeauData;
using BeauPools;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Entity set.
    /// </summary>
    [RSComponent("entity-set")]
    [DisallowMultipleComponent]
    [AddComponentMenu("Scripting/Logic/RS Entity Set")]
    public sealed class RSEntitySet : RSComponent, IRSCustomPersistDataProvider
    {
        /// <summary>
        /// Saved form of the set. It holds entity ids rather than references, so the set can be
        /// rebuilt by id lookup on restore. Ids stays null until the first save fills it.
        /// </summary>
        private class CustomData : IRSCustomPersistData
        {
            public List<RSEntityId> Ids = null;

            #region IRSCustomPersistData

            /// <summary>
            /// Reports format version 1 to the serializer alongside the "ids" field.
            /// </summary>
            ushort ISerializedVersion.Version { get { return 1; } }
            void ISerializedObject.Serialize(Serializer ioSerializer)
            {
                // Reads or writes Ids under the key "ids". The list is passed by ref so that
                // reading can replace it.
                ioSerializer.Int32ProxyArray<RSEntityId>("ids", ref Ids);
            }

            #endregion // IRSCustomPersistData

            #region IRSCustomPersistData

            /// <summary>
            /// Clone and CopyFrom let the runtime duplicate or overwrite saved state without
            /// knowing CustomData's fields.
            /// </summary>
            IRSCustomPersistData ICopyCloneable<IRSCustomPersistData>.Clone()
            {
                return new CustomData()
                {
                    Ids = CloneUtils.Clone<RSEntityId>(this.Ids)
                };
            }

            void ICopyCloneable<IRSCustomPersistData>.CopyFrom(IRSCustomPersistData inClone)
            {
                // The cast assumes inClone is a CustomData; any other IRSCustomPersistData throws
                // InvalidCastException here.
                CustomData otherData = (CustomData)inClone;
                CloneUtils.CopyFrom<RSEntityId>(ref this.Ids, otherData.Ids);
            }

            #endregion // IRSCustomPersistData
        }

        /// <summary>
        /// Each trigger's parameter matches its attribute's ParameterType: the affected RSEntity
        /// for added and removed, and the new Count for count-changed.
        /// </summary>
        public static class Triggers
        {
            [RSTrigger("entity-set:on-entity-added", Name = "Logic/Entity Set/On Entity Added", Description = "Triggers when an entity is added to the entity set", ParameterType = typeof(RSEntity), ParameterName = "Entity")]
            static public readonly RSTriggerId OnEntityAdded = default;

            [RSTrigger("entity-set:on-entity-removed", Name = "Logic/Entity Set/On Entity Removed", Description = "Triggers when an entity is removed from the entity set", ParameterType = typeof(RSEntity), ParameterName = "Entity")]
            static public readonly RSTriggerId OnEntityRemoved = default;

            [RSTrigger("entity-set:on-count-changed", Name = "Logic/Entity Set/On Count Changed", Description = "Triggers when the number of entities in the entity set changes", ParameterType = typeof(int), ParameterName = "Count")]
            static public readonly RSTriggerId OnCountChanged = default;
        }

        /// <summary>
        /// Live contents of the set, not serialized. Order is insertion order, which FirstEntity
        /// and the First... queries rely on. AddEntity keeps duplicates out, but the reset paths
        /// copy m_InitialEntities exactly as authored.
        /// </summary>
        [NonSerialized] private List<RSEntity> m_CurrentEntities = new List<RSEntity>();

        /// <summary>
        /// Authored seed for the set. The resets copy its elements in as they are, including null
        /// ones.
        /// </summary>
        [SerializeField, Tooltip("Array of entities in the initial set")] private RSEntity[] m_InitialEntities = null;

        /// <summary>
        /// Returns all the entities in the set.
        /// </summary>
        public IReadOnlyList<RSEntity> Entities()
        {
            // Returns the live list, so the caller sees later additions and removals; it is not a
            // snapshot.
            return m_CurrentEntities;
        }

        /// <summary>
        /// Returns all the entities in the set.
        /// </summary>
        public int Entities(ICollection<RSEntity> outEntities)
        {
            // Appends to outEntities without clearing it first.
            foreach(var entity in m_CurrentEntities)
            {
                outEntities.Add(entity);
            }

            // Returns the set's size, not outEntities.Count, so the two differ when outEntities
            // already held items.
            return m_CurrentEntities.Count;
        }

        /// <summary>
        /// Returns all the entities in the set with the given name.
        /// </summary>
        public int EntitiesWithName(string inName, ICollection<RSEntity> outEntities)
        {
            // Appends matches in set order and returns only how many matched. For example, two
            // matching names in a three-entity set return 2, whatever outEntities held before.
            int count = 0;
            for(int i = 0; i < m_CurrentEntities.Count; ++i)
            {
                RSEntity entity = m_CurrentEntities[i];
                if (ScriptUtils.StringMatch(entity.Name, inName))
                {
                    count++;
                    outEntities.Add(entity);
                }
            }
            return count;
        }

        /// <summary>
        /// Returns all the entities in the set with the given prefab.
        /// </summary>
        public int EntitiesWithPrefab(string inPrefab, ICollection<RSEntity> outEntities)
        {
            // Same pattern as EntitiesWithName, but tests entity.Prefab with
            // ScriptUtils.StringMatch.
            int count = 0;
            for(int i = 0; i < m_CurrentEntities.Count; ++i)
            {
                RSEntity entity = m_CurrentEntities[i];
                if (ScriptUtils.StringMatch(entity.Prefab, inPrefab))
                {
                    count++;
                    outEntities.Add(entity);
                }
            }
            return count;
        }

        /// <summary>
        /// Returns all the entities in the set with the given group.
        /// </summary>
        public int EntitiesWithGroup(RSGroupId inGroup, ICollection<RSEntity> outEntities)
        {
            // Uses exact RSGroupId equality, with no pattern matching.
            int count = 0;
            for(int i = 0; i < m_CurrentEntities.Count; ++i)
            {
                RSEntity entity = m_CurrentEntities[i];
                if (entity.Group == inGroup)
                {
                    count++;
                    outEntities.Add(entity);
                }
            }
            return count;
        }

        public override void OnPreInitialize()
        {
            base.OnPreInitialize();
            // Clearing first keeps a repeated pre-initialize from stacking the initial entities
            // twice. No triggers fire here.
            m_CurrentEntities.Clear();
            m_CurrentEntities.AddRange(m_InitialEntities);
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
        }

        public override void StopExecuting()
        {
            // Returns the set to its authored contents before the base stop runs, without firing
            // removed or added triggers.
            m_CurrentEntities.Clear();
            m_CurrentEntities.AddRange(m_InitialEntities);

            base.StopExecuting();
        }

        #region IRSCustomPersistDataProvider

        void IRSCustomPersistDataProvider.GetCustomPersistData(ref IRSCustomPersistData ioObject, int inFlags)
        {
            // Takes the CustomData held in ioObject through ScriptUtils.CacheObject, so the same
            // object can be refilled across saves.
            var data = ScriptUtils.CacheObject<CustomData, IRSCustomPersistData>(ref ioObject);

            // Ids are gathered into a pooled scratch list, which goes back to the pool when the
            // using block ends.
            using(PooledList<RSEntityId> entityIds = PooledList<RSEntityId>.Create())
            {
                foreach(var entity in m_CurrentEntities)
                {
                    // Unity's bool conversion skips null and destroyed entities, so they never
                    // reach the saved data.
                    if (entity)
                        entityIds.Add(entity.Id);
                }

                // Refills the existing list in place rather than allocating a new one on each
                // save; EnsureCapacity sizes it up front.
                if (data.Ids != null)
                {
                    ListUtils.EnsureCapacity(ref data.Ids, entityIds.Count);
                    data.Ids.Clear();
                    foreach(var entityId in entityIds)
                    {
                        data.Ids.Add(entityId);
                    }
                }
                else
                {
                    // Copies the ids into a fresh list, because entityIds returns to the pool when
                    // the block ends.
                    data.Ids = new List<RSEntityId>(entityIds);
                }
            }
        }

        void IRSCustomPersistDataProvider.RestoreCustomPersistData(IRSCustomPersistData inObject, int inFlags, IScriptContext inContext)
        {
            // A non-CustomData object throws at this cast; a null one leaves the set untouched.
            CustomData data = (CustomData)inObject;
            
            if (data != null)
            {
                // Replaces the whole set and fires none of the set's triggers.
                m_CurrentEntities.Clear();
                if (data.Ids != null)
                {
                    for(int i = 0, length = data.Ids.Count; i < length; i++)
                    {
                        // Ids with no matching entity in inContext are dropped, so the restored
                        // set can be smaller than the saved one.
                        RSEntity entity = (RSEntity)inContext.Entities.Lookup.EntityWithId(data.Ids[i]);
                        if (entity != null)
                            m_CurrentEntities.Add(entity);
                    }
                }
            }
        }

        #endregion // IRSCustomPersistDataProvider

        #region Queries

        [RSQuery("entity-set:entity-count", Name = "Logic/Entity Set/Entity Count", Description = "Returns the number of entities in the entity set")]
        public int EntityCount()
        {
            return m_CurrentEntities.Count;
        }

        [RSQuery("entity-set:entity-count-with-name", Name = "Logic/Entity Set/Entity Count with Name", Description = "Returns the number of entities in the entity set with a matching name")]
        public int EntityCountWithName([RSParameter("Name Filter")] string inName)
        {
            // Counts from the end of the list; the direction does not change the result.
            int count = 0;
            for(int i = m_CurrentEntities.Count - 1; i >= 0; i--)
            {
                if (ScriptUtils.StringMatch(m_CurrentEntities[i].Name, inName))
                {
                    count++;
                }
            }
            return count;
        }

        [RSQuery("entity-set:entity-count-with-prefab", Name = "Logic/Entity Set/Entity Count with Prefab", Description = "Returns the number of entities in the entity set with a matching prefab name")]
        public int EntityCountWithPrefab([RSParameter("Prefab Filter")] string inPrefab)
        {
            int count = 0;
            for(int i = m_CurrentEntities.Count - 1; i >= 0; i--)
            {
                if (ScriptUtils.StringMatch(m_CurrentEntities[i].Prefab, inPrefab))
                {
                    count++;
                }
            }
            return count;
        }

        [RSQuery("entity-set:entity-count-with-group", Name = "Logic/Entity Set/Entity Count with Group", Description = "Returns the number of entities in the entity set with a matching group")]
        public int EntityCountWithGroup([RSParameter("Group")] RSGroupId inGroup)
        {
            int count = 0;
            for(int i = m_CurrentEntities.Count - 1; i >= 0; i--)
            {
                if (m_CurrentEntities[i].Group == inGroup)
                {
                    count++;
                }
            }
            return count;
        }

        [RSQuery("entity-set:contains-entity", Name = "Logic/Entity Set/Contains Entity", Description = "Returns if the given entity is contained in the entity set")]
        public bool ContainsEntity([RSParameter("Entity", NotNull = true)] RSEntity inEntity)
        {
            // A null entity gives false before the list is searched.
            return inEntity != null && m_CurrentEntities.Contains(inEntity);
        }

        [RSQuery("entity-set:first-entity", Name = "Logic/Entity Set/First Entity", Description = "Returns the first entity in the entity set")]
        public RSEntity FirstEntity()
        {
            // Returns null when the set is empty. Otherwise it returns the oldest surviving entry,
            // since adds append.
            return m_CurrentEntities.Count > 0 ? m_CurrentEntities[0] : null;
        }

        [RSQuery("entity-set:first-entity-with-name", Name = "Logic/Entity Set/First Entity with Name", Description = "Returns the first entity in the entity set with a matching name")]
        public RSEntity FirstEntityWithName([RSParameter("Name Filter")] string inName)
        {
            // Returns the earliest match in set order, or null if none matches.
            for(int i = 0; i < m_CurrentEntities.Count; i++)
            {
                RSEntity entity = m_CurrentEntities[i];
                if (ScriptUtils.StringMatch(entity.Name, inName))
                {
                    return entity;
                }
            }
            return null;
        }

        [RSQuery("entity-set:first-entity-with-prefab", Name = "Logic/Entity Set/First Entity with Prefab", Description = "Returns the first entity in the entity set with a matching prefab name")]
        public RSEntity FirstEntityWithPrefab([RSParameter("Prefab Filter")] string inPrefab)
        {
            for(int i = 0; i < m_CurrentEntities.Count; i++)
            {
                RSEntity entity = m_CurrentEntities[i];
                if (ScriptUtils.StringMatch(entity.Prefab, inPrefab))
                {
                    return entity;
                }
            }
            return null;
        }

        [RSQuery("entity-set:first-entity-with-group", Name = "Logic/Entity Set/First Entity with Group", Description = "Returns the first entity in the entity set with the given group")]
        public RSEntity FirstEntityWithPrefab([RSParameter("Group")] RSGroupId inGroup)
        {
            // This overload takes an RSGroupId and compares Group exactly, returning the earliest
            // match or null.
            for(int i = 0; i < m_CurrentEntities.Count; i++)
            {
                RSEntity entity = m_CurrentEntities[i];
                if (entity.Group == inGroup)
                {
                    return entity;
                }
            }
            return null;
        }

        #endregion // Queries

        #region Actions

        [RSAction("entity-set:add-entity", Name = "Logic/Entity Set/Add Entity", Description = "Adds an entity to the entity set")]
        public void AddEntity([RSParameter("Entity", NotNull = true)] RSEntity inEntity)
        {
            // Null input is ignored, even though the parameter is marked NotNull.
            if (inEntity == null)
                return;

            // The Contains check keeps entries unique, so adding an entity already present fires
            // nothing. When an add happens, its triggers fire whether or not the component is
            // executing.
            if (!m_CurrentEntities.Contains(inEntity))
            {
                m_CurrentEntities.Add(inEntity);
                // Added fires before count-changed, and the count passed is the size after the
                // add.
                Entity.Trigger(Triggers.OnEntityAdded, inEntity);
                Entity.Trigger(Triggers.OnCountChanged, m_CurrentEntities.Count);
            }
        }

        [RSAction("entity-set:remove-entity", Name = "Logic/Entity Set/Remove Entity", Description = "Removes an entity from the entity set")]
        public void RemoveEntity([RSParameter("Entity", NotNull = true)] RSEntity inEntity)
        {
            if (inEntity == null)
                return;

            // Entities not in the set are ignored without any trigger.
            if (m_CurrentEntities.Contains(inEntity))
            {
                m_CurrentEntities.Remove(inEntity);
                Entity.Trigger(Triggers.OnEntityRemoved, inEntity);
                Entity.Trigger(Triggers.OnCountChanged, m_CurrentEntities.Count);
            }
        }

        [RSAction("entity-set:clear-entities", Name = "Logic/Entity Set/Clear Entities", Description = "Removes all entities from the entity set")]
        public void ClearEntities()
        {
            // While not executing, the set is cleared silently, with no triggers.
            if (!m_IsExecuting)
            {
                m_CurrentEntities.Clear();
                return;
            }

            // The snapshot is taken before clearing, so removed handlers already see an empty set.
            // Changes those handlers make to the set do not disturb this loop.
            using(PooledList<RSEntity> oldEntities = PooledList<RSEntity>.Create(m_CurrentEntities))
            {
                m_CurrentEntities.Clear();
                foreach(var oldEntity in oldEntities)
                {
                    Entity.Trigger(Triggers.OnEntityRemoved, oldEntity);
                }

                // Fires once with 0, even if the set was already empty.
                Entity.Trigger(Triggers.OnCountChanged, m_CurrentEntities.Count);
            }
        }

        [RSAction("entity-set:reset-entities", Name = "Logic/Entity Set/Reset Entities", Description = "Resets the entity set to the initial set of entities")]
        public void ResetEntities()
        {
            // Outside execution, the set is reset silently, the same way StopExecuting does it.
            if (!m_IsExecuting)
            {
                m_CurrentEntities.Clear();
                m_CurrentEntities.AddRange(m_InitialEntities);
                return;
            }

            // entitiesRemaining starts as a copy of the initial entities and ends holding the
            // initial entities the set was missing.
            using(PooledList<RSEntity> entitiesToRemove = PooledList<RSEntity>.Create())
            using(PooledList<RSEntity> entitiesRemaining = PooledList<RSEntity>.Create(m_InitialEntities))
            {
                // Walks backwards so RemoveAt(i) does not shift entries not yet visited. Example:
                // with set [A, X, B] and initial [A, B, C], B and A are struck from remaining,
                // leaving [C], and X is removed. The set becomes [A, B], then [A, B, C]. This
                // fires removed X, added C, then count 3.
                for(int i = m_CurrentEntities.Count - 1; i >= 0; i--)
                {
                    RSEntity entity = m_CurrentEntities[i];
                    if (Array.IndexOf(m_InitialEntities, entity) < 0)
                    {
                        entitiesToRemove.Add(entity);
                        m_CurrentEntities.RemoveAt(i);
                    }
                    else
                    {
                        entitiesRemaining.Remove(entity);
                    }
                }

                // Missing initial entities go after the kept ones, so the set's order can differ
                // from m_InitialEntities.
                m_CurrentEntities.AddRange(entitiesRemaining);

                // Every list change finishes before any trigger fires, so handlers see the final
                // set.
                foreach (var entity in entitiesToRemove)
                {
                    Entity.Trigger(Triggers.OnEntityRemoved, entity);
                }
                foreach(var entity in entitiesRemaining)
                {
                    Entity.Trigger(Triggers.OnEntityAdded, entity);
                }
            }

            // Fires even when the reset changed nothing.
            Entity.Trigger(Triggers.OnCountChanged, m_CurrentEntities.Count);
        }

        #endregion // Actions
    }
}
