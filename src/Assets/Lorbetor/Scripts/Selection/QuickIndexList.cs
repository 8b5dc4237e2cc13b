/*
 * Keeps items in a list and, beside it, a dictionary from each item to its position, so a lookup
 * by item costs one hash probe. Every mutating method updates both together. Insert and RemoveAt
 * shift the later items and then rewrite their stored positions through Reindex, so those calls
 * stay linear in the tail. Duplicates are refused with ArgumentException because one key can hold
 * only one position.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lorbetor
{
    /// <summary>
    /// List of distinct items that also keeps each item's index, so IndexOf, Contains and Remove take no search.
    /// </summary>
    public class QuickIndexList<T> : IList<T>, IReadOnlyList<T>
    {
        private readonly List<T> m_Items = new List<T>();
        /// <summary>
        /// Invariant: both collections hold the same items, and m_Indices[m_Items[i]] == i for
        /// every i.
        /// </summary>
        private readonly Dictionary<T, int> m_Indices = new Dictionary<T, int>();

        public T this[int index]
        {
            get { return m_Items[index]; }
            set
            {
                T old = m_Items[index];
                // Writing an item over itself is a no-op; without this check the duplicate test
                // below would find the item at its own slot and throw.
                if (EqualityComparer<T>.Default.Equals(old, value))
                    return;
                // Checked before anything changes, so a refused write leaves both collections as
                // they were.
                if (m_Indices.ContainsKey(value))
                    throw new ArgumentException("Item is already in the list");
                m_Indices.Remove(old);
                m_Items[index] = value;
                m_Indices[value] = index;
            }
        }

        public int Count { get { return m_Items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item)
        {
            if (m_Indices.ContainsKey(item))
                throw new ArgumentException("Item is already in the list");
            // The new item's index is the count before adding: with three items it gets 3.
            m_Indices[item] = m_Items.Count;
            m_Items.Add(item);
        }

        public void Clear()
        {
            m_Items.Clear();
            m_Indices.Clear();
        }

        public bool Contains(T item)
        {
            // Null is answered as absent here, since a Dictionary lookup with a null key throws.
            return item != null && m_Indices.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            m_Items.CopyTo(array, arrayIndex);
        }

        public int IndexOf(T item)
        {
            int index;
            if (item != null && m_Indices.TryGetValue(item, out index))
                return index;
            return -1;
        }

        public void Insert(int index, T item)
        {
            if (m_Indices.ContainsKey(item))
                throw new ArgumentException("Item is already in the list");
            m_Items.Insert(index, item);
            // Inserting x at 1 into [a, b, c] gives [a, x, b, c]; Reindex(1) then stores x = 1, b
            // = 2, c = 3.
            Reindex(index);
        }

        public bool Remove(T item)
        {
            // Goes through IndexOf, so a null or absent item returns false instead of throwing.
            int index = IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            // The key is removed while m_Items[index] still names the item. Removing at 0 from [a,
            // b, c] then reindexes b = 0, c = 1; removing the last item leaves Reindex nothing to
            // do.
            m_Indices.Remove(m_Items[index]);
            m_Items.RemoveAt(index);
            Reindex(index);
        }

        /// <summary>
        /// Returns List's struct enumerator, so foreach over this type doesn't box; the interface
        /// versions below do box it.
        /// </summary>
        public List<T>.Enumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        private void Reindex(int inStart)
        {
            for (int i = inStart; i < m_Items.Count; ++i)
                m_Indices[m_Items[i]] = i;
        }
    }
}
