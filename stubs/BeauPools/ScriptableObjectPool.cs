// Replacement of BeauPools' ScriptableObjectPool<T>, written from how Lorbetor calls it.
using UnityEngine;

namespace BeauPools
{
	/// <summary>A prefab pool kept in an asset, so that several objects can share it.</summary>
	public abstract class ScriptableObjectPool<T> : ScriptableObject, IPool<T> where T : Component
	{
		[System.NonSerialized] private PrefabPool<T> m_InnerPool;

		public void Initialize(int inCapacity, T inPrefab, Transform inPoolRoot)
		{
			if (m_InnerPool != null)
				m_InnerPool.Dispose();
			m_InnerPool = new PrefabPool<T>(inCapacity, inPrefab, inPoolRoot);
		}

		public int Capacity { get { return m_InnerPool != null ? m_InnerPool.Capacity : 0; } }
		public T Alloc() { return m_InnerPool.Alloc(); }
		public void Free(T inObject) { m_InnerPool.Free(inObject); }
		public void Prewarm(int inCount) { m_InnerPool.Prewarm(inCount); }

		public void Dispose()
		{
			if (m_InnerPool != null)
			{
				m_InnerPool.Dispose();
				m_InnerPool = null;
			}
		}
	}
}
