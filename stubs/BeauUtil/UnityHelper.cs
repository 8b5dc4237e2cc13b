// Replacement of BeauUtil's UnityHelper, written from how Lorbetor calls it.
using UnityEngine;

namespace BeauUtil
{
	/// <summary>Checks on Unity objects that skip Unity's destroyed-object equality.</summary>
	static public class UnityHelper
	{
		/// <summary>True only when the reference itself is null (a destroyed object is not).</summary>
		static public bool IsReferenceNull(this Object inObject)
		{
			return ReferenceEquals(inObject, null);
		}

		/// <summary>True when both references are the same object (destroyed or not).</summary>
		static public bool IsReferenceEquals(this Object inA, Object inB)
		{
			return ReferenceEquals(inA, inB);
		}

		/// <summary>The first component of the type on the object or its parents, inactive ones included if asked.</summary>
		static public T GetComponentInParent<T>(Component inComponent, bool inbIncludeInactive)
		{
			return inComponent.GetComponentInParent<T>(inbIncludeInactive);
		}

		/// <summary>
		/// Bounds for visiting every other index of a ring of the given length once, from the index after
		/// (or before, going back) the current one; indices go past the length, so read them modulo the length.
		/// </summary>
		static public void GetLoopVars(int inCurrent, int inLength, bool inbReverse, out int outStart, out int outStop, out int outStep)
		{
			if (inbReverse)
			{
				outStart = inCurrent + inLength - 1;
				outStop = inCurrent;
				outStep = -1;
			}
			else
			{
				outStart = inCurrent + 1;
				outStop = inCurrent + inLength;
				outStep = 1;
			}
		}
	}
}
