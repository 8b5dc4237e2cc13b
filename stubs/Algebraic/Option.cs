// Replacement of the maker's Algebraic library (option type), written from how Lorbetor calls it.
using System;
using System.Collections.Generic;

namespace Algebraic
{
	/// <summary>
	/// The type with a single value; it also stands for "no value" when converted to an Option.
	/// </summary>
	[Serializable]
	public struct Unit : IEquatable<Unit>
	{
		static public readonly Unit unit = default(Unit);

		public bool Equals(Unit other) { return true; }
		public override bool Equals(object obj) { return obj is Unit; }
		public override int GetHashCode() { return 0; }
		public override string ToString() { return "()"; }
	}

	/// <summary>
	/// A value that may be missing. Some may hold null; ContainsNull tells.
	/// </summary>
	[Serializable]
	public struct Option<T>
	{
		private readonly bool m_IsSome;
		private readonly T m_Value;

		public Option(T inValue)
		{
			m_IsSome = true;
			m_Value = inValue;
		}

		public Option(Unit inNone)
		{
			m_IsSome = false;
			m_Value = default(T);
		}

		static public Option<T> None { get { return default(Option<T>); } }

		static public Option<T> Some(T inValue)
		{
			return new Option<T>(inValue);
		}

		public bool IsSome()
		{
			return m_IsSome;
		}

		public bool ContainsNull()
		{
			return m_IsSome && m_Value == null;
		}

		public R Match<R>(Func<T, R> inSome, Func<Unit, R> inNone)
		{
			return m_IsSome ? inSome(m_Value) : inNone(Unit.unit);
		}

		public R Match<R>(Func<T, R> inSome, R inNone)
		{
			return m_IsSome ? inSome(m_Value) : inNone;
		}

		public void Match(Action<T> inSome, Action inNone)
		{
			if (m_IsSome)
				inSome(m_Value);
			else
				inNone();
		}

		public Option<R> Map<R>(Func<T, R> inMap)
		{
			return m_IsSome ? new Option<R>(inMap(m_Value)) : default(Option<R>);
		}

		/// <summary>
		/// Returns the value, or the given fallback if there is none.
		/// </summary>
		public T @return(T inNone)
		{
			return m_IsSome ? m_Value : inNone;
		}

		public Sum<T, Unit> ToSum()
		{
			return m_IsSome ? Sum<T, Unit>.Inl(m_Value) : Sum<T, Unit>.Inr(Unit.unit);
		}

		public IEnumerable<T> ToEnumerable()
		{
			if (m_IsSome)
				yield return m_Value;
		}

		public override string ToString()
		{
			return m_IsSome ? "Some(" + m_Value + ")" : "None";
		}

		static public implicit operator Option<T>(T inValue)
		{
			return new Option<T>(inValue);
		}

		static public implicit operator Option<T>(Unit inNone)
		{
			return default(Option<T>);
		}
	}

	static public class Option
	{
		static public Option<T> Some<T>(T inValue)
		{
			return new Option<T>(inValue);
		}

		static public Option<T> None<T>()
		{
			return default(Option<T>);
		}

		/// <summary>
		/// No value, for any option type.
		/// </summary>
		static public Unit None()
		{
			return Unit.unit;
		}
	}

	static public class OptionUtil
	{
		/// <summary>
		/// No value, for any option type.
		/// </summary>
		static public readonly Unit None = Unit.unit;

		static public Option<T> FromNullable<T>(this T inValue) where T : class
		{
			return inValue != null ? new Option<T>(inValue) : default(Option<T>);
		}

		static public Option<T> FirstOrNone<T>(this IEnumerable<T> inSource, Func<T, bool> inPredicate)
		{
			foreach (T item in inSource)
			{
				if (inPredicate(item))
					return new Option<T>(item);
			}
			return default(Option<T>);
		}

		/// <summary>
		/// Returns the value, or what the fallback makes if there is none.
		/// </summary>
		static public T @return<T>(this Option<T> inOption, Func<Unit, T> inNone)
		{
			return inOption.Match(a => a, inNone);
		}

		static public IEnumerable<B> FilterMap<A, B>(IEnumerable<A> inSource, Func<A, Option<B>> inMap)
		{
			foreach (A item in inSource)
			{
				Option<B> mapped = inMap(item);
				if (mapped.IsSome())
					yield return mapped.@return(default(B));
			}
		}

		static public Option<V> FindOrNot<K, V>(IDictionary<K, V> inDictionary, K inKey)
		{
			V value;
			return inDictionary.TryGetValue(inKey, out value) ? new Option<V>(value) : default(Option<V>);
		}
	}

	/// <summary>
	/// A light optional value.
	/// </summary>
	[Serializable]
	public struct QuickOption<T>
	{
		private readonly bool m_HasValue;
		private readonly T m_Value;

		public QuickOption(T inValue)
		{
			m_HasValue = true;
			m_Value = inValue;
		}

		public bool TryGetValue(out T outValue)
		{
			outValue = m_Value;
			return m_HasValue;
		}
	}

	static public class QuickOption
	{
		static public QuickOption<T> Empty<T>()
		{
			return default(QuickOption<T>);
		}
	}
}
