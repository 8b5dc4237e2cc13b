// Replacement of BeauPools' SerializablePool<T>, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace BeauPools
{
	/// <summary>
	/// Inspector-configured prefab pool (subclassed per type to be serializable).
	/// Configure it, Initialize it, then allocate through InnerPool.
	/// </summary>
	[Serializable]
	public class SerializablePool<T> where T : Component
	{
		[SerializeField] private T m_Prefab = null;
		[SerializeField] private int m_Capacity = 16;
		[SerializeField] private int m_PrewarmCount = 0;
		[SerializeField] private bool m_Strict = false;
		[SerializeField] private Transform m_PoolRoot = null;
		[SerializeField] private Transform m_SpawnRoot = null;
		[SerializeField] private bool m_ResetTransform = true;

		[NonSerialized] private PrefabPool<T> m_InnerPool;

		public T Prefab
		{
			get { return m_Prefab; }
			set
			{
				if (m_InnerPool != null)
					throw new InvalidOperationException("Pool already initialized");
				m_Prefab = value;
			}
		}

		/// <summary>The pool that allocates and frees, once initialized.</summary>
		public PrefabPool<T> InnerPool
		{
			get { return m_InnerPool; }
		}

		public void ConfigureCapacity(int inCapacity, int inPrewarm, bool inbStrict)
		{
			m_Capacity = inCapacity;
			m_PrewarmCount = inPrewarm;
			m_Strict = inbStrict;
		}

		public void ConfigureTransforms(Transform inPoolRoot, Transform inSpawnRoot, bool inbResetTransform)
		{
			m_PoolRoot = inPoolRoot;
			m_SpawnRoot = inSpawnRoot;
			m_ResetTransform = inbResetTransform;
		}

		public bool IsInitialized()
		{
			return m_InnerPool != null;
		}

		/// <summary>Creates the inner pool; non-null roots override the configured ones.</summary>
		public void Initialize(Transform inPoolRoot = null, Transform inSpawnRoot = null)
		{
			if (m_InnerPool != null)
				return;

			if (inPoolRoot)
				m_PoolRoot = inPoolRoot;
			if (inSpawnRoot)
				m_SpawnRoot = inSpawnRoot;

			m_InnerPool = new PrefabPool<T>(m_Capacity, m_Prefab, m_PoolRoot, m_SpawnRoot, m_ResetTransform, m_Strict);
			if (m_PrewarmCount > 0)
				m_InnerPool.Prewarm(m_PrewarmCount);
		}

		/// <summary>Frees every allocated object back to the pool.</summary>
		public void Reset()
		{
			if (m_InnerPool != null)
				m_InnerPool.FreeAllInUse();
		}

		/// <summary>Destroys the pooled objects and uninitializes the pool.</summary>
		public void Destroy()
		{
			if (m_InnerPool != null)
			{
				m_InnerPool.Dispose();
				m_InnerPool = null;
			}
		}
	}
}
