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
	}
}
