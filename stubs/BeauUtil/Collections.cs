// Replacement of BeauUtil's ListUtils, ArrayUtils, CloneUtils and LookupTables, written from how Lorbetor calls them.
using System;
using System.Collections.Generic;

namespace BeauUtil
{
	static public class ListUtils
	{
		/// <summary>Makes the list exist and hold at least inCapacity elements without growing.</summary>
		static public void EnsureCapacity<T>(ref List<T> ioList, int inCapacity)
		{
			if (ioList == null)
				ioList = new List<T>(inCapacity);
			else if (ioList.Capacity < inCapacity)
				ioList.Capacity = inCapacity;
		}
	}

	static public class ArrayUtils
	{
		/// <summary>Appends an element, growing (or creating) the array.</summary>
		static public void Add<T>(ref T[] ioArray, T inValue)
		{
			int length = ioArray == null ? 0 : ioArray.Length;
			Array.Resize(ref ioArray, length + 1);
			ioArray[length] = inValue;
		}

		/// <summary>Removes the element at the index, shrinking the array.</summary>
		static public void RemoveAt<T>(ref T[] ioArray, int inIndex)
		{
			if (ioArray == null || inIndex < 0 || inIndex >= ioArray.Length)
				throw new ArgumentOutOfRangeException("inIndex");

			T[] result = new T[ioArray.Length - 1];
			Array.Copy(ioArray, 0, result, 0, inIndex);
			Array.Copy(ioArray, inIndex + 1, result, inIndex, ioArray.Length - inIndex - 1);
			ioArray = result;
		}

		/// <summary>Empties the array.</summary>
		static public void Clear<T>(ref T[] ioArray)
		{
			ioArray = Array.Empty<T>();
		}
	}

	/// <summary>Copies of collections; elements that are ICopyCloneable are cloned too.</summary>
	static public class CloneUtils
	{
		static public T[] Clone<T>(T[] inArray)
		{
			if (inArray == null)
				return null;
			T[] result = new T[inArray.Length];
			for (int i = 0; i < inArray.Length; ++i)
				result[i] = CloneElement(inArray[i]);
			return result;
		}

		static public List<T> Clone<T>(List<T> inList)
		{
			if (inList == null)
				return null;
			List<T> result = new List<T>(inList.Count);
			for (int i = 0; i < inList.Count; ++i)
				result.Add(CloneElement(inList[i]));
			return result;
		}

		static public HashSet<T> Clone<T>(HashSet<T> inSet)
		{
			if (inSet == null)
				return null;
			HashSet<T> result = new HashSet<T>(inSet.Comparer);
			foreach (var item in inSet)
				result.Add(CloneElement(item));
			return result;
		}

		static public Dictionary<K, V> Clone<K, V>(Dictionary<K, V> inMap)
		{
			if (inMap == null)
				return null;
			Dictionary<K, V> result = new Dictionary<K, V>(inMap.Count, inMap.Comparer);
			foreach (var kv in inMap)
				result.Add(kv.Key, CloneElement(kv.Value));
			return result;
		}

		static public void CopyFrom<T>(ref T[] ioTarget, T[] inSource)
		{
			if (inSource == null)
			{
				ioTarget = null;
				return;
			}
			if (ioTarget == null || ioTarget.Length != inSource.Length)
				ioTarget = new T[inSource.Length];
			for (int i = 0; i < inSource.Length; ++i)
				ioTarget[i] = CloneElement(inSource[i]);
		}

		static public void CopyFrom<T>(ref List<T> ioTarget, List<T> inSource)
		{
			if (inSource == null)
			{
				ioTarget = null;
				return;
			}
			if (ioTarget == null)
				ioTarget = new List<T>(inSource.Count);
			else
				ioTarget.Clear();
			for (int i = 0; i < inSource.Count; ++i)
				ioTarget.Add(CloneElement(inSource[i]));
		}

		static public void CopyFrom<T>(ref HashSet<T> ioTarget, HashSet<T> inSource)
		{
			if (inSource == null)
			{
				ioTarget = null;
				return;
			}
			if (ioTarget == null)
				ioTarget = new HashSet<T>(inSource.Comparer);
			else
				ioTarget.Clear();
			foreach (var item in inSource)
				ioTarget.Add(CloneElement(item));
		}

		static public void CopyFrom<K, V>(ref Dictionary<K, V> ioTarget, Dictionary<K, V> inSource)
		{
			if (inSource == null)
			{
				ioTarget = null;
				return;
			}
			if (ioTarget == null)
				ioTarget = new Dictionary<K, V>(inSource.Count, inSource.Comparer);
			else
				ioTarget.Clear();
			foreach (var kv in inSource)
				ioTarget.Add(kv.Key, CloneElement(kv.Value));
		}

		static private T CloneElement<T>(T inValue)
		{
			ICopyCloneable<T> cloneable = inValue as ICopyCloneable<T>;
			return cloneable != null ? cloneable.Clone() : inValue;
		}
	}

	static public class LookupTables
	{
		private const int CachedMin = -128;
		private const int CachedMax = 1024;
		static private readonly string[] s_IntStrings = new string[CachedMax - CachedMin + 1];

		/// <summary>The int's string, cached for common values.</summary>
		static public string ToStringLookup(int inValue)
		{
			if (inValue < CachedMin || inValue > CachedMax)
				return inValue.ToString();
			int index = inValue - CachedMin;
			return s_IntStrings[index] ?? (s_IntStrings[index] = inValue.ToString());
		}
	}
}
