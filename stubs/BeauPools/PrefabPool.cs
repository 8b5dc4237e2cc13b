// Replacement of BeauPools' PrefabPool<T>, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace BeauPools
{
	/// <summary>
	/// Pool of instances of a prefab component. Free instances wait under the pool root
	/// (usually an inactive object); allocated ones are moved under the spawn root or the given parent.
	/// With no pool root, free instances are deactivated instead.
	/// </summary>
	public class PrefabPool<T> : PoolBase<T> where T : Component
	{
		private readonly T m_Prefab;
		private readonly Transform m_PoolRoot;
		private readonly Transform m_SpawnRoot;
		private readonly bool m_ResetTransform;

		public PrefabPool(int inCapacity, T inPrefab, Transform inPoolRoot, Transform inSpawnRoot = null, bool inbResetTransform = true, bool inbStrict = false)
			: base(inCapacity, inbStrict)
		{
			if (!inPrefab)
				throw new ArgumentNullException("inPrefab");
			m_Prefab = inPrefab;
			m_PoolRoot = inPoolRoot;
			m_SpawnRoot = inSpawnRoot;
			m_ResetTransform = inbResetTransform;
		}

		/// <summary>Allocates an instance under the given parent.</summary>
		public T Alloc(Transform inParent)
		{
			T obj = Take();
			Place(obj, inParent);
			return Handout(obj);
		}

		/// <summary>Allocates an instance under the spawn root, at a world or local position.</summary>
		public T Alloc(Vector3 inPosition, bool inbWorldSpace)
		{
			T obj = Take();
			Place(obj, m_SpawnRoot);
			if (inbWorldSpace)
				obj.transform.position = inPosition;
			else
				obj.transform.localPosition = inPosition;
			return Handout(obj);
		}

		/// <summary>Allocates an instance under the spawn root, at a world or local position and rotation.</summary>
		public T Alloc(Vector3 inPosition, Quaternion inRotation, bool inbWorldSpace)
		{
			return Alloc(inPosition, inRotation, m_SpawnRoot, inbWorldSpace);
		}

		/// <summary>Allocates an instance under the given parent, at a world or local position and rotation.</summary>
		public T Alloc(Vector3 inPosition, Quaternion inRotation, Transform inParent, bool inbWorldSpace)
		{
			T obj = Take();
			Place(obj, inParent);
			Transform transform = obj.transform;
			if (inbWorldSpace)
			{
				transform.position = inPosition;
				transform.rotation = inRotation;
			}
			else
			{
				transform.localPosition = inPosition;
				transform.localRotation = inRotation;
			}
			return Handout(obj);
		}

		protected override T Construct()
		{
			T obj = UnityEngine.Object.Instantiate(m_Prefab, m_PoolRoot, false);
			if (!m_PoolRoot)
				obj.gameObject.SetActive(false);
			return obj;
		}

		protected override void Destroy(T inObject)
		{
			if (inObject)
				UnityEngine.Object.Destroy(inObject.gameObject);
		}

		protected override bool IsAlive(T inObject)
		{
			return inObject;
		}

		protected override void OnTake(T inObject)
		{
			Place(inObject, m_SpawnRoot);
		}

		protected override void OnReturn(T inObject)
		{
			if (!m_PoolRoot)
				inObject.gameObject.SetActive(false);
			inObject.transform.SetParent(m_PoolRoot, false);
		}

		private void Place(T inObject, Transform inParent)
		{
			Transform transform = inObject.transform;
			transform.SetParent(inParent, false);
			if (m_ResetTransform)
			{
				Transform prefab = m_Prefab.transform;
				transform.localPosition = prefab.localPosition;
				transform.localRotation = prefab.localRotation;
				transform.localScale = prefab.localScale;
			}
			if (!m_PoolRoot)
				inObject.gameObject.SetActive(true);
		}
	}
}
