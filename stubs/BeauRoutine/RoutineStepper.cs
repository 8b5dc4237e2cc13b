// Replacement of BeauRoutine's routine stepping (internal), written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Runs a stack of nested IEnumerators, one tick at a time.
	/// What an IEnumerator may yield: null (next tick), a float (seconds of the phase's time),
	/// another IEnumerator (run to its end), a Routine (wait for it), a Future (wait for it),
	/// or a Unity yield instruction (wait for the engine to finish it).
	/// </summary>
	internal sealed class RoutineStepper
	{
		private readonly List<IEnumerator> m_Stack = new List<IEnumerator>(4);
		private float m_WaitSeconds;

		public RoutineStepper(IEnumerator inRoot)
		{
			if (inRoot != null)
				m_Stack.Add(inRoot);
		}

		/// <summary>
		/// Advances by one tick of the given length. Returns false once the stack has run out.
		/// </summary>
		public bool Step(float inDeltaTime)
		{
			if (m_WaitSeconds > 0)
			{
				m_WaitSeconds -= inDeltaTime;
				if (m_WaitSeconds > RoutineManager.TimeEpsilon)
					return true;
				m_WaitSeconds = 0;
			}

			while (m_Stack.Count > 0)
			{
				IEnumerator top = m_Stack[m_Stack.Count - 1];
				bool moved = top.MoveNext();
				if (RoutineFiber.CurrentHalted())
					return false;

				if (!moved)
				{
					m_Stack.RemoveAt(m_Stack.Count - 1);
					(top as IDisposable)?.Dispose();
					continue;
				}

				object current = top.Current;
				switch (current)
				{
					case null:
						return true;

					case float seconds:
						if (seconds > 0)
							m_WaitSeconds = seconds;
						return true;

					case double seconds:
						if (seconds > 0)
							m_WaitSeconds = (float) seconds;
						return true;

					case Routine routine:
						m_Stack.Add(routine.Wait());
						continue;

					case IFuture future:
						m_Stack.Add(WaitForFuture(future));
						continue;

					case IEnumerator nested:
						m_Stack.Add(nested);
						continue;

					case YieldInstruction instruction:
						m_Stack.Add(RoutineManager.Get().WaitForEngine(instruction));
						continue;

					default:
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Disposes every IEnumerator still on the stack, innermost first.
		/// </summary>
		public void Dispose()
		{
			for (int i = m_Stack.Count - 1; i >= 0; i--)
			{
				IEnumerator e = m_Stack[i];
				m_Stack.RemoveAt(i);
				(e as IDisposable)?.Dispose();
			}
			m_WaitSeconds = 0;
		}

		static private IEnumerator WaitForFuture(IFuture inFuture)
		{
			while (!inFuture.IsDone())
				yield return null;
		}
	}
}
