// Replacement of RuleScript's RSEntityLookup, written from how Lorbetor calls it.
using System.Collections.Generic;
using RuleScript.Data;

namespace RuleScript.Runtime
{
	/// <summary>
	/// Finds a scene's entities by id, name, prefab or group.
	/// </summary>
	public sealed class RSEntityLookup<T> : IRSEntityLookup<T> where T : class, IRSEntity
	{
		private readonly List<T> m_Entities = new List<T>();
		private readonly Dictionary<RSEntityId, T> m_ById = new Dictionary<RSEntityId, T>();

		public int Count { get { return m_Entities.Count; } }

		#region Modify

		public void Add(T inEntity)
		{
			if (inEntity == null || m_Entities.Contains(inEntity))
				return;

			m_Entities.Add(inEntity);
			if (inEntity.Id != RSEntityId.Null)
				m_ById[inEntity.Id] = inEntity;
		}

		public void Add(IEnumerable<T> inEntities)
		{
			foreach (var entity in inEntities)
				Add(entity);
		}

		public bool Remove(T inEntity)
		{
			if (inEntity == null || !m_Entities.Remove(inEntity))
				return false;

			T mapped;
			if (m_ById.TryGetValue(inEntity.Id, out mapped) && ReferenceEquals(mapped, inEntity))
			{
				m_ById.Remove(inEntity.Id);
			}
			else
			{
				foreach (var pair in m_ById)
				{
					if (ReferenceEquals(pair.Value, inEntity))
					{
						m_ById.Remove(pair.Key);
						break;
					}
				}
			}
			return true;
		}

		public void Clear()
		{
			m_Entities.Clear();
			m_ById.Clear();
		}

		/// <summary>
		/// Re-keys entities whose ids changed since they were added.
		/// </summary>
		public void RestoreMismatchedIds()
		{
			m_ById.Clear();
			foreach (var entity in m_Entities)
			{
				if (entity != null && entity.Id != RSEntityId.Null)
					m_ById[entity.Id] = entity;
			}
		}

		#endregion // Modify

		#region Lookup

		public T EntityWithId(RSEntityId inId)
		{
			T entity;
			if (m_ById.TryGetValue(inId, out entity) && entity.Id == inId)
				return entity;

			for (int i = 0; i < m_Entities.Count; i++)
			{
				if (m_Entities[i] != null && m_Entities[i].Id == inId)
					return m_Entities[i];
			}
			return null;
		}

		public IEnumerable<T> AllEntities()
		{
			for (int i = 0; i < m_Entities.Count; i++)
				yield return m_Entities[i];
		}

		public IEnumerable<T> EntitiesWithName(string inName)
		{
			for (int i = 0; i < m_Entities.Count; i++)
			{
				T entity = m_Entities[i];
				if (entity != null && ScriptUtils.StringMatch(entity.Name, inName))
					yield return entity;
			}
		}

		public IEnumerable<T> EntitiesWithPrefab(string inPrefab)
		{
			for (int i = 0; i < m_Entities.Count; i++)
			{
				T entity = m_Entities[i];
				if (entity != null && ScriptUtils.StringMatch(entity.Prefab, inPrefab))
					yield return entity;
			}
		}

		public IEnumerable<T> EntitiesWithGroup(RSGroupId inGroup)
		{
			for (int i = 0; i < m_Entities.Count; i++)
			{
				T entity = m_Entities[i];
				if (entity != null && entity.Group == inGroup)
					yield return entity;
			}
		}

		#endregion // Lookup
	}
}
