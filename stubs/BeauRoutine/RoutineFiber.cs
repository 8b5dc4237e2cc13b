// Replacement of BeauRoutine's running routine (internal), written from how Lorbetor calls it.
using System;
using System.Collections;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// One running routine: its IEnumerator stack, host, phase and state.
	/// </summary>
	internal sealed class RoutineFiber
	{
		public readonly uint Id;
		public RoutinePhase Phase = RoutinePhase.Update;
		public bool Paused;
		public bool ExecuteWhileDisabled;
		public float Delay;
		public Action OnComplete;
		public Action OnEnd;

		public bool Finished { get; private set; }

		private readonly MonoBehaviour m_Host;
		private readonly bool m_HasHost;
		private readonly RoutineStepper m_Stepper;
		private bool m_Running;

		[ThreadStatic] static private RoutineFiber s_Current;

		public RoutineFiber(uint inId, MonoBehaviour inHost, IEnumerator inEnumerator)
		{
			Id = inId;
			m_Host = inHost;
			m_HasHost = !ReferenceEquals(inHost, null);
			m_Stepper = new RoutineStepper(inEnumerator);
		}

		/// <summary>
		/// True if the host was destroyed.
		/// </summary>
		public bool HostLost
		{
			get { return m_HasHost && m_Host == null; }
		}

		/// <summary>
		/// True if the routine would not run now because of its host or a pause.
		/// </summary>
		public bool Blocked
		{
			get
			{
				if (Paused)
					return true;
				return m_HasHost && !ExecuteWhileDisabled && !m_Host.isActiveAndEnabled;
			}
		}

		/// <summary>
		/// Runs one tick. Returns false once the routine has ended (finished, stopped or failed).
		/// </summary>
		public bool Tick(float inDeltaTime)
		{
			if (Finished)
				return false;
			if (HostLost)
			{
				Stop();
				return false;
			}
			if (Blocked)
				return true;

			if (Delay > 0)
			{
				Delay -= inDeltaTime;
				if (Delay > RoutineManager.TimeEpsilon)
					return true;
				Delay = 0;
			}

			RoutineFiber prev = s_Current;
			s_Current = this;
			m_Running = true;
			bool alive;
			bool failed = false;
			try
			{
				alive = m_Stepper.Step(inDeltaTime);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				alive = false;
				failed = true;
			}
			finally
			{
				m_Running = false;
				s_Current = prev;
			}

			if (Finished)
			{
				m_Stepper.Dispose();
				return false;
			}

			if (!alive)
			{
				if (failed)
				{
					Stop();
				}
				else
				{
					Finished = true;
					m_Stepper.Dispose();
					Action onComplete = OnComplete;
					OnComplete = null;
					End();
					onComplete?.Invoke();
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Stops the routine without completing it.
		/// </summary>
		public void Stop()
		{
			if (Finished)
				return;
			Finished = true;
			OnComplete = null;
			if (!m_Running)
				m_Stepper.Dispose();
			End();
		}

		private void End()
		{
			RoutineManager.Forget(this);
			Action onEnd = OnEnd;
			OnEnd = null;
			onEnd?.Invoke();
		}

		/// <summary>
		/// True if the routine running now has been stopped from inside itself.
		/// </summary>
		static public bool CurrentHalted()
		{
			return s_Current != null && s_Current.Finished;
		}

		/// <summary>
		/// The routine running now, if any.
		/// </summary>
		static public RoutineFiber Current
		{
			get { return s_Current; }
		}
	}
}
