// Replacement of BeauRoutine's Combine/Race runner (internal), written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace BeauRoutine
{
	/// <summary>
	/// Runs several IEnumerators side by side, each with its own nesting, in the routine that yields it.
	/// Done when all are done, or, for a race, when the first is done.
	/// </summary>
	internal sealed class ParallelRoutine : IEnumerator, IDisposable
	{
		private readonly List<RoutineStepper> m_Children = new List<RoutineStepper>();
		private readonly bool m_Race;

		public ParallelRoutine(IEnumerable<IEnumerator> inRoutines, bool inRace)
		{
			m_Race = inRace;
			if (inRoutines != null)
			{
				foreach (IEnumerator routine in inRoutines)
				{
					if (routine != null)
						m_Children.Add(new RoutineStepper(routine));
				}
			}
		}

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			if (m_Children.Count == 0)
				return false;

			float deltaTime = RoutineManager.DeltaTime;
			for (int i = 0; i < m_Children.Count; i++)
			{
				bool alive = m_Children[i].Step(deltaTime);
				if (RoutineFiber.CurrentHalted())
					return false;
				if (alive)
					continue;

				m_Children.RemoveAt(i--);
				if (m_Race)
				{
					Dispose();
					return false;
				}
			}
			return m_Children.Count > 0;
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
			foreach (RoutineStepper child in m_Children)
				child.Dispose();
			m_Children.Clear();
		}
	}
}
