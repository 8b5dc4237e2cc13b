// Replacement of BeauPools' IPool<T>, IPooledObject<T> and Pool helpers, written from how Lorbetor calls them.
using System;
using System.Collections.Generic;

namespace BeauPools
{
	/// <summary>A pool of reusable objects.</summary>
	public interface IPool<T> : IDisposable where T : class
	{
		/// <summary>Most objects the pool keeps while they are free.</summary>
		int Capacity { get; }

		T Alloc();
		void Free(T inObject);

		/// <summary>Creates free objects until the pool holds inCount of them (at most Capacity).</summary>
		void Prewarm(int inCount);
	}

	/// <summary>An object that a pool tells when it is made, handed out, returned and dropped.</summary>
	public interface IPooledObject<T> where T : class
	{
		void OnConstruct(IPool<T> inPool);
		void OnDestruct();
		void OnAlloc();
		void OnFree();
	}

	static public class Pool
	{
		/// <summary>Makes a new object for a pool.</summary>
		public delegate T Constructor<T>(IPool<T> inPool) where T : class;

		/// <summary>A constructor that calls T's parameterless constructor.</summary>
		static public Constructor<T> DefaultConstructor<T>() where T : class, new()
		{
			return (p) => new T();
		}

		/// <summary>Fills the pool up to its capacity.</summary>
		static public void Prewarm<T>(IPool<T> inPool) where T : class
		{
			inPool.Prewarm(inPool.Capacity);
		}
	}

	/// <summary>
	/// Shared work of the pools: a free list up to Capacity, the objects handed out,
	/// and the IPooledObject calls. Strict pools refuse to free null, foreign or already free objects.
	/// </summary>
	public abstract class PoolBase<T> : IPool<T> where T : class
	{
		private readonly List<T> m_Free = new List<T>();
		private readonly HashSet<T> m_FreeSet = new HashSet<T>(ReferenceComparer.Instance);
		private readonly HashSet<T> m_InUse = new HashSet<T>(ReferenceComparer.Instance);
		private int m_Capacity;
		private bool m_Strict;

		protected PoolBase(int inCapacity, bool inbStrict)
		{
			if (inCapacity < 0)
				throw new ArgumentOutOfRangeException("inCapacity");
			m_Capacity = inCapacity;
			m_Strict = inbStrict;
		}

		public int Capacity { get { return m_Capacity; } }

		protected abstract T Construct();
		protected abstract void Destroy(T inObject);
		protected virtual bool IsAlive(T inObject) { return true; }
		protected virtual void OnTake(T inObject) { }
		protected virtual void OnReturn(T inObject) { }

		public T Alloc()
		{
			T obj = Take();
			OnTake(obj);
			return Handout(obj);
		}

		/// <summary>Allocates inCount objects into the collection.</summary>
		public void Alloc(ICollection<T> outObjects, int inCount)
		{
			for (int i = 0; i < inCount; ++i)
				outObjects.Add(Alloc());
		}

		protected T Take()
		{
			while (m_Free.Count > 0)
			{
				int last = m_Free.Count - 1;
				T obj = m_Free[last];
				m_Free.RemoveAt(last);
				m_FreeSet.Remove(obj);
				if (IsAlive(obj))
					return obj;
			}
			return ConstructNew();
		}

		protected T Handout(T inObject)
		{
			m_InUse.Add(inObject);
			IPooledObject<T> pooled = inObject as IPooledObject<T>;
			if (pooled != null)
				pooled.OnAlloc();
			return inObject;
		}

		public void Free(T inObject)
		{
			if (inObject == null)
			{
				if (m_Strict)
					throw new ArgumentNullException("inObject");
				return;
			}

			if (m_FreeSet.Contains(inObject))
			{
				if (m_Strict)
					throw new InvalidOperationException("Object freed twice to its pool");
				return;
			}

			bool bFromPool = m_InUse.Remove(inObject);
			if (!bFromPool && m_Strict)
				throw new InvalidOperationException("Object was not allocated from this pool");

			IPooledObject<T> pooled = inObject as IPooledObject<T>;
			if (pooled != null)
				pooled.OnFree();

			if (m_Free.Count < m_Capacity && IsAlive(inObject))
			{
				OnReturn(inObject);
				m_Free.Add(inObject);
				m_FreeSet.Add(inObject);
			}
			else
			{
				DestroyObject(inObject);
			}
		}

		/// <summary>Fills the pool up to its capacity.</summary>
		public void Prewarm()
		{
			Prewarm(m_Capacity);
		}

		public void Prewarm(int inCount)
		{
			int target = Math.Min(inCount, m_Capacity);
			while (m_Free.Count < target)
			{
				T obj = ConstructNew();
				OnReturn(obj);
				m_Free.Add(obj);
				m_FreeSet.Add(obj);
			}
		}

		/// <summary>Frees every object handed out.</summary>
		internal void FreeAllInUse()
		{
			if (m_InUse.Count == 0)
				return;
			T[] inUse = new T[m_InUse.Count];
			m_InUse.CopyTo(inUse);
			for (int i = 0; i < inUse.Length; ++i)
				Free(inUse[i]);
		}

		/// <summary>Drops every free object and forgets the ones handed out.</summary>
		protected void DestroyAll()
		{
			for (int i = 0; i < m_Free.Count; ++i)
				DestroyObject(m_Free[i]);
			m_Free.Clear();
			m_FreeSet.Clear();
			m_InUse.Clear();
		}

		public virtual void Dispose()
		{
			DestroyAll();
		}

		private T ConstructNew()
		{
			T obj = Construct();
			IPooledObject<T> pooled = obj as IPooledObject<T>;
			if (pooled != null)
				pooled.OnConstruct(this);
			return obj;
		}

		private void DestroyObject(T inObject)
		{
			IPooledObject<T> pooled = inObject as IPooledObject<T>;
			if (pooled != null)
				pooled.OnDestruct();
			Destroy(inObject);
		}

		private sealed class ReferenceComparer : IEqualityComparer<T>
		{
			static public readonly ReferenceComparer Instance = new ReferenceComparer();
			public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
			public int GetHashCode(T obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
		}
	}
}
