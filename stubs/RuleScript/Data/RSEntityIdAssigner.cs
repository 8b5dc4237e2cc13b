// Replacement of RuleScript's RSEntityIdAssigner, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace RuleScript.Data
{
	/// <summary>
	/// Hands out entity ids. Ids given while building the scene are kept in m_NextId;
	/// once the scene runs (UseRuntimeIds), ids continue from there without changing it.
	/// </summary>
	[Serializable]
	public sealed class RSEntityIdAssigner
	{
		[SerializeField] private int m_NextId = 1;

		[NonSerialized] private bool m_UseRuntimeIds;
		[NonSerialized] private int m_NextRuntimeId;

		public RSEntityId NextId()
		{
			if (m_UseRuntimeIds)
				return new RSEntityId(m_NextRuntimeId++);
			return new RSEntityId(m_NextId++);
		}

		public void UseRuntimeIds()
		{
			if (!m_UseRuntimeIds)
			{
				m_UseRuntimeIds = true;
				m_NextRuntimeId = m_NextId;
			}
		}

		public void Reset()
		{
			m_NextId = 1;
			m_UseRuntimeIds = false;
			m_NextRuntimeId = 0;
		}
	}
}
