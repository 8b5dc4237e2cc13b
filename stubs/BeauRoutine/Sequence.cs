// Replacement of BeauRoutine's Sequence, written from how Lorbetor calls it.
using System.Collections;
using System.Collections.Generic;

namespace BeauRoutine
{
	/// <summary>
	/// IEnumerators run one after the other.
	/// </summary>
	public sealed class Sequence : IEnumerator
	{
		private readonly List<IEnumerator> m_Steps = new List<IEnumerator>();
		private int m_Index = -1;

		private Sequence()
		{
		}

		static public Sequence Create(IEnumerator inFirst)
		{
			return new Sequence().Then(inFirst);
		}

		/// <summary>
		/// Adds an IEnumerator to run after the ones before.
		/// </summary>
		public Sequence Then(IEnumerator inNext)
		{
			if (inNext != null)
				m_Steps.Add(inNext);
			return this;
		}

		public object Current
		{
			get { return m_Index >= 0 && m_Index < m_Steps.Count ? m_Steps[m_Index] : null; }
		}

		/// <summary>
		/// Hands out each step in turn; the routine runs each one nested.
		/// </summary>
		public bool MoveNext()
		{
			m_Index++;
			return m_Index < m_Steps.Count;
		}

		public void Reset()
		{
			m_Index = -1;
		}
	}
}
