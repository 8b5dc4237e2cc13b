// Replacement of BeauUtil's StringSlice, written from how Lorbetor calls it.
using System;

namespace BeauUtil
{
	/// <summary>A part of a string, compared by its characters.</summary>
	public struct StringSlice : IEquatable<StringSlice>
	{
		private readonly string m_Source;
		private readonly int m_StartIndex;
		public readonly int Length;

		public StringSlice(string inSource)
			: this(inSource, 0, inSource == null ? 0 : inSource.Length)
		{ }

		public StringSlice(string inSource, int inStartIndex, int inLength)
		{
			if (inSource == null)
			{
				inStartIndex = 0;
				inLength = 0;
			}
			else if (inStartIndex < 0 || inLength < 0 || inStartIndex + inLength > inSource.Length)
				throw new ArgumentOutOfRangeException("inLength");

			m_Source = inSource;
			m_StartIndex = inStartIndex;
			Length = inLength;
		}

		static public implicit operator StringSlice(string inString)
		{
			return new StringSlice(inString);
		}

		public bool Equals(StringSlice other)
		{
			if (Length != other.Length)
				return false;
			if (Length == 0)
				return true;
			return string.CompareOrdinal(m_Source, m_StartIndex, other.m_Source, other.m_StartIndex, Length) == 0;
		}

		public bool Equals(string inString)
		{
			return Equals(new StringSlice(inString));
		}

		public override bool Equals(object obj)
		{
			if (obj is StringSlice)
				return Equals((StringSlice)obj);
			if (obj is string)
				return Equals((string)obj);
			return false;
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(ToString());
		}

		public override string ToString()
		{
			if (Length == 0)
				return string.Empty;
			if (m_StartIndex == 0 && Length == m_Source.Length)
				return m_Source;
			return m_Source.Substring(m_StartIndex, Length);
		}

		static public bool operator ==(StringSlice a, StringSlice b) { return a.Equals(b); }
		static public bool operator !=(StringSlice a, StringSlice b) { return !a.Equals(b); }
	}
}
