/*
 * Growable list on a power-of-two backing array that keeps items packed in slots 0 to Count-1;
 * removal swaps in the last item, and the indexer and ForEach pass references so items can be
 * edited in place.
 */
using System;
using UnityEngine;

/// <summary>
/// Dynamic array that supports random add and remove
/// </summary>
[Serializable]
public sealed class MutableArray<T>
{
    public delegate void ItemDelegate(ref T inItem, int inIndex);

    private T[] m_Array;
    
    /// <summary>
    /// Current item count.
    /// </summary>
    public int Count { get; private set; }

    public MutableArray(int inCapacity)
    {
        // Rounds the capacity up, e.g. 5 becomes 8, so growth in Add keeps every length a power of
        // two.
        m_Array = new T[Mathf.NextPowerOfTwo(inCapacity)];
        Count = 0;
    }

    /// <summary>
    /// Retrieves an element by index.
    /// </summary>
    public ref T this[int inIndex] { get { return ref m_Array[inIndex]; } }

    /// <summary>
    /// Adds new element to end of array.
    /// </summary>
    public void Add(T inItem) {
        if (Count + 1 > m_Array.Length) {
            // A full array of length 8 grows to 16 here.
            System.Array.Resize(ref m_Array, Mathf.NextPowerOfTwo(m_Array.Length + 1));
        }

        m_Array[Count] = inItem;
        Count++;
    }

    /// <summary>
    /// Sets element at the given index.
    /// </summary>
    public void SetAt(T inItem, int inIndex) {
        m_Array[inIndex] = inItem;
    }

    /// <summary>
    /// Removes element at the given index.
    /// This swaps the element with the last element in the list.
    /// </summary>
    public void RemoveAt(int inIndex) {
        if (inIndex < 0 || inIndex >= Count)
            throw new IndexOutOfRangeException(string.Format("Index {0} is out of range {1}.", inIndex, Count));

        Count--;
        // Example: with Count 4, RemoveAt(1) moves item 3 into slot 1 and clears slot 3, so order
        // is not kept.
        m_Array[inIndex] = m_Array[Count];
        m_Array[Count] = default(T);
    }

    /// <summary>
    /// Clears the array.
    /// </summary>
    public void Clear()
    {
        // Clears every slot up to capacity, not just Count, so no old references stay held; the
        // capacity is kept.
        for(int i = 0; i < m_Array.Length; i++)
            m_Array[i] = default(T);
        Count = 0;
    }

    /// <summary>
    /// Iterates through all elements.
    /// </summary>
    public void ForEach(ItemDelegate inDelegate)
    {
        for(int i = 0; i < Count; ++i)
        {
            inDelegate(ref m_Array[i], i);
        }
    }
}
