// Replacement of the maker's Algebraic library (sum types), written from how Lorbetor calls it.
using System;

namespace Algebraic
{
	/// <summary>
	/// Either an A (left) or a B (right).
	/// </summary>
	[Serializable]
	public struct Sum<A, B>
	{
		private readonly bool m_IsRight;
		private readonly A m_Left;
		private readonly B m_Right;

		private Sum(bool inIsRight, A inLeft, B inRight)
		{
			m_IsRight = inIsRight;
			m_Left = inLeft;
			m_Right = inRight;
		}

		static public Sum<A, B> Inl(A inValue)
		{
			return new Sum<A, B>(false, inValue, default(B));
		}

		static public Sum<A, B> Inr(B inValue)
		{
			return new Sum<A, B>(true, default(A), inValue);
		}

		public R Match<R>(Func<A, R> inLeft, Func<B, R> inRight)
		{
			return m_IsRight ? inRight(m_Right) : inLeft(m_Left);
		}

		public void Match(Action<A> inLeft, Action<B> inRight)
		{
			if (m_IsRight)
				inRight(m_Right);
			else
				inLeft(m_Left);
		}

		public Sum<R1, R2> Map<R1, R2>(Func<A, R1> inLeft, Func<B, R2> inRight)
		{
			return m_IsRight ? Sum<R1, R2>.Inr(inRight(m_Right)) : Sum<R1, R2>.Inl(inLeft(m_Left));
		}

		public override string ToString()
		{
			return m_IsRight ? "Inr(" + m_Right + ")" : "Inl(" + m_Left + ")";
		}
	}

	/// <summary>
	/// One of an A, a B or a C.
	/// </summary>
	[Serializable]
	public struct Sum<A, B, C>
	{
		private readonly int m_Index;
		private readonly A m_0;
		private readonly B m_1;
		private readonly C m_2;

		private Sum(int inIndex, A in0, B in1, C in2)
		{
			m_Index = inIndex;
			m_0 = in0;
			m_1 = in1;
			m_2 = in2;
		}

		static public Sum<A, B, C> In0(A inValue) { return new Sum<A, B, C>(0, inValue, default(B), default(C)); }
		static public Sum<A, B, C> In1(B inValue) { return new Sum<A, B, C>(1, default(A), inValue, default(C)); }
		static public Sum<A, B, C> In2(C inValue) { return new Sum<A, B, C>(2, default(A), default(B), inValue); }

		public R Match<R>(Func<A, R> in0, Func<B, R> in1, Func<C, R> in2)
		{
			switch (m_Index)
			{
				case 1: return in1(m_1);
				case 2: return in2(m_2);
				default: return in0(m_0);
			}
		}

		public void Match(Action<A> in0, Action<B> in1, Action<C> in2)
		{
			switch (m_Index)
			{
				case 1: in1(m_1); break;
				case 2: in2(m_2); break;
				default: in0(m_0); break;
			}
		}
	}

	static public class SumUtil
	{
		static public Sum<A, B> Inl<A, B>(A inValue) { return Sum<A, B>.Inl(inValue); }
		static public Sum<A, B> Inr<A, B>(B inValue) { return Sum<A, B>.Inr(inValue); }
	}
}
