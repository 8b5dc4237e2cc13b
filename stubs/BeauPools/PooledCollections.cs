// Replacement of BeauPools' PooledList<T>, PooledSet<T>, PooledDictionary<K,V> and PooledStringBuilder, written from how Lorbetor calls them.
using System;
using System.Collections.Generic;
using System.Text;

namespace BeauPools
{
	/// <summary>Holds the free instances of a pooled collection type.</summary>
	internal static class CollectionPool<C> where C : class, new()
	{
		private const int Capacity = 64;
		static private readonly Stack<C> s_Free = new Stack<C>();

		static public C Take()
		{
			lock (s_Free)
			{
				if (s_Free.Count > 0)
					return s_Free.Pop();
			}
			return new C();
		}

		static public void Return(C inCollection)
		{
			lock (s_Free)
			{
				if (s_Free.Count < Capacity && !s_Free.Contains(inCollection))
					s_Free.Push(inCollection);
			}
		}
	}

	/// <summary>A List from a shared pool; Dispose clears it and returns it.</summary>
	public class PooledList<T> : List<T>, IDisposable
	{
		static public PooledList<T> Create()
		{
			return CollectionPool<PooledList<T>>.Take();
		}

		static public PooledList<T> Create(IEnumerable<T> inItems)
		{
			PooledList<T> list = Create();
			list.AddRange(inItems);
			return list;
		}

		public void Dispose()
		{
			Clear();
			CollectionPool<PooledList<T>>.Return(this);
		}
	}

	/// <summary>A HashSet from a shared pool; Dispose clears it and returns it.</summary>
	public class PooledSet<T> : HashSet<T>, IDisposable
	{
		static public PooledSet<T> Create()
		{
			return CollectionPool<PooledSet<T>>.Take();
		}

		static public PooledSet<T> Create(IEnumerable<T> inItems)
		{
			PooledSet<T> set = Create();
			set.UnionWith(inItems);
			return set;
		}

		public void Dispose()
		{
			Clear();
			CollectionPool<PooledSet<T>>.Return(this);
		}
	}

	/// <summary>A Dictionary from a shared pool; Dispose clears it and returns it.</summary>
	public class PooledDictionary<K, V> : Dictionary<K, V>, IDisposable
	{
		static public PooledDictionary<K, V> Create()
		{
			return CollectionPool<PooledDictionary<K, V>>.Take();
		}

		public void Dispose()
		{
			Clear();
			CollectionPool<PooledDictionary<K, V>>.Return(this);
		}
	}

	/// <summary>A StringBuilder from a shared pool; Dispose clears it and returns it.</summary>
	public sealed class PooledStringBuilder : IDisposable
	{
		public readonly StringBuilder Builder = new StringBuilder(256);

		static public PooledStringBuilder Create()
		{
			return CollectionPool<PooledStringBuilder>.Take();
		}

		public override string ToString()
		{
			return Builder.ToString();
		}

		public void Dispose()
		{
			Builder.Length = 0;
			CollectionPool<PooledStringBuilder>.Return(this);
		}
	}
}
