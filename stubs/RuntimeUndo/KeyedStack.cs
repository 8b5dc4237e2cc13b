// Replacement of the maker's KeyedStack and MaskedMessageHandler, written from how Lorbetor's RobotManager uses them.
using System.Collections.Generic;

namespace RuntimeUndo
{
	/// <summary>
	/// One stack of values per key.
	/// </summary>
	public sealed class KeyedStack<K, V>
	{
		private readonly Dictionary<K, Stack<V>> m_Stacks = new Dictionary<K, Stack<V>>();

		public void Push(K inKey, V inValue)
		{
			Stack<V> stack;
			if (!m_Stacks.TryGetValue(inKey, out stack))
			{
				stack = new Stack<V>();
				m_Stacks.Add(inKey, stack);
			}
			stack.Push(inValue);
		}

		/// <summary>
		/// Takes the last value pushed under the key, or the default if there is none.
		/// </summary>
		public V Pop(K inKey)
		{
			Stack<V> stack;
			if (m_Stacks.TryGetValue(inKey, out stack) && stack.Count > 0)
				return stack.Pop();
			return default(V);
		}
	}

	/// <summary>
	/// A message handler filtered by a mask. Lorbetor only declares a field of this type and never sets it.
	/// </summary>
	public sealed class MaskedMessageHandler
	{
	}
}
