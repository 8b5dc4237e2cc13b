/*
 * Keeps its items in a private List and exposes them through a ReadOnlyCollection view. The view
 * is created once in the constructor and stored as the base class's m_Value, so it always reflects
 * the list and is never replaced. Every change goes through the list: Add, AddRange, SetRange and
 * Clear notify listeners, while SetReadValue loads contents silently. The Value setter is
 * overridden to call SetRange, so writes through the base class, ObjectValue included, take the
 * same path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lorbetor
{
	/// <summary>
	/// A list that tells its listeners when its contents change.
	/// </summary>
	[Serializable]
	public class ListProperty<T> : Property<ReadOnlyCollection<T>>, IReadOnlyList<T>
	{
		private readonly List<T> m_List = new List<T>();

		public ListProperty()
		{
			m_Value = m_List.AsReadOnly();
		}

		/// <summary>
		/// A read-only view of the contents. Setting it replaces the contents.
		/// </summary>
		public override ReadOnlyCollection<T> Value
		{
			get { return m_Value; }
			set { SetRange(value); }
		}

		public override void SetReadValue(ReadOnlyCollection<T> inValue)
		{
			if (inValue != null && ReferenceEquals(inValue, m_Value))
				return;
			// The values are copied before Clear, so a source that enumerates this list's own
			// items is not emptied before it is read.
			List<T> values = inValue == null ? new List<T>() : new List<T>(inValue);
			m_List.Clear();
			m_List.AddRange(values);
		}

		public override bool ValueEquals(ReadOnlyCollection<T> inValue)
		{
			// A null collection counts as equal to an empty list.
			if (inValue == null)
				return m_List.Count == 0;
			if (inValue.Count != m_List.Count)
				return false;
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < m_List.Count; ++i)
			{
				if (!comparer.Equals(m_List[i], inValue[i]))
					return false;
			}
			return true;
		}

		public int Count
		{
			get { return m_List.Count; }
		}

		public T this[int inIndex]
		{
			get { return m_List[inIndex]; }
		}

		public void Add(T inValue)
		{
			m_List.Add(inValue);
			NotifyValueChanged();
		}

		public void AddRange(IEnumerable<T> inValues)
		{
			if (inValues == null)
				return;
			int count = m_List.Count;
			m_List.AddRange(inValues);
			if (m_List.Count != count)
				NotifyValueChanged();
		}

		/// <summary>
		/// Replaces the contents with the given values.
		/// </summary>
		public void SetRange(IEnumerable<T> inValues)
		{
			if (inValues != null && ReferenceEquals(inValues, m_Value))
				return;
			List<T> values = inValues == null ? new List<T>() : new List<T>(inValues);
			// Contents equal element by element skip both the update and the notification. With
			// [1, 2], SetRange([1, 2]) does nothing, while SetRange([2, 1]) replaces the items and
			// notifies once.
			if (ValueEquals(values.AsReadOnly()))
				return;
			m_List.Clear();
			m_List.AddRange(values);
			NotifyValueChanged();
		}

		public void Clear()
		{
			if (m_List.Count > 0)
			{
				m_List.Clear();
				NotifyValueChanged();
			}
		}

		public int IndexOf(T inValue)
		{
			return m_List.IndexOf(inValue);
		}

		public int FindIndex(Predicate<T> inPredicate)
		{
			return m_List.FindIndex(inPredicate);
		}

		public T Find(Predicate<T> inPredicate)
		{
			return m_List.Find(inPredicate);
		}

		public bool Exists(Predicate<T> inPredicate)
		{
			return m_List.Exists(inPredicate);
		}

		/// <summary>
		/// Returns List&lt;T&gt;'s struct enumerator, so a foreach over a ListProperty variable
		/// does not allocate.
		/// </summary>
		public List<T>.Enumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
	}
}
