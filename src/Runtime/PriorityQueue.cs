/*
 * Keeps key/value pairs in one list sorted by the comparer, so the smallest key is always at index
 * 0. Set and Remove both use a binary search that returns the key's index or its insertion point,
 * which keeps the list sorted and each key unique. Peek reads the front without removing it, and
 * enumeration walks the list in key order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Data.Datatypes
{
    /// <summary>
    /// Values kept in the order of their keys; the first (smallest) key is the top.
    /// Each key holds one value.
    /// </summary>
    public class PriorityQueue<TKey, TValue> : IEnumerable<(TKey, TValue)>
    {
        private readonly List<(TKey, TValue)> m_Entries = new List<(TKey, TValue)>();
        private readonly IComparer<TKey> m_Comparer;

        public PriorityQueue(IComparer<TKey> inComparer)
        {
            // A null comparer falls back to the key type's default ordering.
            m_Comparer = inComparer ?? Comparer<TKey>.Default;
        }

        public int Count
        {
            get { return m_Entries.Count; }
        }

        /// <summary>
        /// Sets the value for the given key, adding the key if new.
        /// </summary>
        public void Set(TKey inKey, TValue inValue)
        {
            // The search is O(log n), but Insert and RemoveAt still shift later entries, O(n).
            int index = Find(inKey, out bool found);
            if (found)
                m_Entries[index] = (inKey, inValue);
            else
                m_Entries.Insert(index, (inKey, inValue));
        }

        /// <summary>
        /// Removes the given key. Returns if it was there.
        /// </summary>
        public bool Remove(TKey inKey)
        {
            int index = Find(inKey, out bool found);
            if (found)
                m_Entries.RemoveAt(index);
            return found;
        }

        /// <summary>
        /// Returns the top key and value, if any.
        /// </summary>
        public bool Peek(out TKey outKey, out TValue outValue)
        {
            // An empty queue gives default key and value and returns false.
            if (m_Entries.Count == 0)
            {
                outKey = default(TKey);
                outValue = default(TValue);
                return false;
            }

            (outKey, outValue) = m_Entries[0];
            return true;
        }

        public void Clear()
        {
            m_Entries.Clear();
        }

        // binary search: index of the key, or where it would be inserted
        private int Find(TKey inKey, out bool outFound)
        {
            // Searches the closed range [lo, hi]; for an empty list hi is -1, the loop is skipped,
            // and 0 is returned.
            int lo = 0, hi = m_Entries.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                int cmp = m_Comparer.Compare(m_Entries[mid].Item1, inKey);
                if (cmp == 0)
                {
                    outFound = true;
                    return mid;
                }
                if (cmp < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }

            outFound = false;
            // On a miss lo is the first index with a greater key: for keys 1, 3, 5 and key 4, mid
            // 1 (3 < 4) sets lo 2, mid 2 (5 > 4) sets hi 1, and 2 is returned, between 3 and 5.
            return lo;
        }

        public IEnumerator<(TKey, TValue)> GetEnumerator()
        {
            // Hands out the list's own enumerator, so changing the queue while enumerating throws.
            return m_Entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
