// Replacement of BeauRoutine's Future, written from how Lorbetor calls it.
using System;
using System.Collections;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// A future that a routine can wait for.
	/// </summary>
	internal interface IFuture
	{
		bool IsDone();
	}

	/// <summary>
	/// A value to come: completed with a value or failed, with progress on the way.
	/// </summary>
	public class Future<T> : IFuture
	{
		private enum State
		{
			InProgress,
			Completed,
			Failed
		}

		private State m_State;
		private T m_Value;
		private float m_Progress;

		public Future()
		{
		}

		/// <summary>
		/// Completes the future with its value (once done, a future stays as it is).
		/// </summary>
		public void Complete(T inValue)
		{
			if (m_State != State.InProgress)
				return;
			m_Value = inValue;
			m_Progress = 1;
			m_State = State.Completed;
		}

		/// <summary>
		/// Fails the future.
		/// </summary>
		public void Fail()
		{
			if (m_State == State.InProgress)
				m_State = State.Failed;
		}

		public void SetProgress(float inProgress)
		{
			if (m_State == State.InProgress)
				m_Progress = Mathf.Clamp01(inProgress);
		}

		public float GetProgress()
		{
			return m_Progress;
		}

		public bool IsDone()
		{
			return m_State != State.InProgress;
		}

		public bool IsComplete()
		{
			return m_State == State.Completed;
		}

		public bool IsFailed()
		{
			return m_State == State.Failed;
		}

		/// <summary>
		/// The value; only once completed.
		/// </summary>
		public T Get()
		{
			if (m_State != State.Completed)
				throw new InvalidOperationException("Future is not complete (" + m_State + ")");
			return m_Value;
		}

		/// <summary>
		/// Links the future to the routine that fills it: if the routine ends before completing it, the future fails.
		/// </summary>
		public Future<T> LinkTo(Routine inRoutine)
		{
			inRoutine.OnEnd(() => {
				if (m_State == State.InProgress)
					m_State = State.Failed;
			});
			return this;
		}

		/// <summary>
		/// Waits (in a routine) until the future is done.
		/// </summary>
		public IEnumerator Wait()
		{
			while (m_State == State.InProgress)
				yield return null;
		}

		static public implicit operator T(Future<T> inFuture)
		{
			return inFuture.Get();
		}
	}

	/// <summary>
	/// Making futures.
	/// </summary>
	static public class Future
	{
		static public Future<T> Create<T>()
		{
			return new Future<T>();
		}

		/// <summary>
		/// Makes a future and starts, on the host, the routine that fills it, linked to it.
		/// </summary>
		static public Future<T> CreateLinked<T>(Func<Future<T>, IEnumerator> inRoutine, MonoBehaviour inHost = null)
		{
			Future<T> future = new Future<T>();
			future.LinkTo(Routine.Start(inHost, inRoutine(future)));
			return future;
		}
	}
}
