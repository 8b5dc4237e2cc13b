// Replacement of the maker's Combinators helpers, written from how Lorbetor calls them.
using System;
using System.Collections.Generic;
using Algebraic;

namespace Combinators
{
	static public class C
	{
		/// <summary>
		/// An action that does nothing.
		/// </summary>
		static public readonly Action Nop = () => { };

		static public bool TryGet<T>(this T? inValue, out T outValue) where T : struct
		{
			outValue = inValue.GetValueOrDefault();
			return inValue.HasValue;
		}

		static public bool TryGet<T>(this Option<T> inOption, out T outValue)
		{
			outValue = inOption.@return(default(T));
			return inOption.IsSome();
		}

		static public bool TryDequeue<T>(Queue<T> inQueue, ref T ioValue)
		{
			if (inQueue.Count == 0)
				return false;
			ioValue = inQueue.Dequeue();
			return true;
		}
	}
}
