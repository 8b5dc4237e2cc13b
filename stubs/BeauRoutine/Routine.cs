// Replacement of BeauRoutine's Routine, written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Handle to a running routine. A default handle refers to nothing.
	/// Routines run in the frame loop from the next tick of their phase; one started on a host
	/// waits while the host is disabled (unless ExecuteWhileDisabled) and stops when the host is destroyed.
	/// </summary>
	public struct Routine : IDisposable
	{
		private uint m_Id;

		private Routine(uint inId)
		{
			m_Id = inId;
		}

		static private Routine FromFiber(RoutineFiber inFiber)
		{
			return inFiber == null ? default(Routine) : new Routine(inFiber.Id);
		}

		private RoutineFiber Fiber
		{
			get { return RoutineManager.Find(m_Id); }
		}

		#region Handle

		/// <summary>
		/// Returns if the routine is still running (or waiting to run).
		/// </summary>
		public bool Exists()
		{
			return Fiber != null;
		}

		/// <summary>
		/// Stops the routine and clears this handle.
		/// </summary>
		public Routine Stop()
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null)
				fiber.Stop();
			m_Id = 0;
			return default(Routine);
		}

		/// <summary>
		/// Stops the routine.
		/// </summary>
		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// Stops the routine this handle refers to and starts the given one on the host in its place.
		/// </summary>
		public Routine Replace(MonoBehaviour inHost, IEnumerator inRoutine)
		{
			Stop();
			this = Start(inHost, inRoutine);
			return this;
		}

		/// <summary>
		/// Stops the routine this handle refers to and starts the given one, with no host, in its place.
		/// </summary>
		public Routine Replace(IEnumerator inRoutine)
		{
			Stop();
			this = Start(inRoutine);
			return this;
		}

		/// <summary>
		/// Stops the routine this handle refers to and refers to the given one instead.
		/// </summary>
		public Routine Replace(Routine inRoutine)
		{
			if (inRoutine.m_Id != m_Id)
				Stop();
			this = inRoutine;
			return this;
		}

		/// <summary>
		/// Pauses the routine.
		/// </summary>
		public Routine Pause()
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null)
				fiber.Paused = true;
			return this;
		}

		/// <summary>
		/// Resumes the routine.
		/// </summary>
		public Routine Resume()
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null)
				fiber.Paused = false;
			return this;
		}

		/// <summary>
		/// Waits (in a routine) until this routine is over.
		/// </summary>
		public IEnumerator Wait()
		{
			return WaitImpl(m_Id);
		}

		static private IEnumerator WaitImpl(uint inId)
		{
			while (RoutineManager.Find(inId) != null)
				yield return null;
		}

		/// <summary>
		/// Sets the phase in which the routine runs.
		/// </summary>
		public Routine SetPhase(RoutinePhase inPhase)
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null)
				fiber.Phase = inPhase;
			return this;
		}

		/// <summary>
		/// Delays the routine by the given seconds of its phase's time.
		/// </summary>
		public Routine DelayBy(float inSeconds)
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null && inSeconds > 0)
				fiber.Delay += inSeconds;
			return this;
		}

		/// <summary>
		/// Keeps the routine running while its host is disabled.
		/// </summary>
		public Routine ExecuteWhileDisabled()
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null)
				fiber.ExecuteWhileDisabled = true;
			return this;
		}

		/// <summary>
		/// Calls the action when the routine runs to its end (not when it is stopped).
		/// </summary>
		public Routine OnComplete(Action inOnComplete)
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null)
				fiber.OnComplete += inOnComplete;
			return this;
		}

		/// <summary>
		/// Calls the action when the routine is over, however it ended (used by futures and jobs).
		/// </summary>
		internal void OnEnd(Action inOnEnd)
		{
			RoutineFiber fiber = Fiber;
			if (fiber != null)
				fiber.OnEnd += inOnEnd;
			else
				inOnEnd();
		}

		static public implicit operator bool(Routine inRoutine)
		{
			return inRoutine.Exists();
		}

		#endregion // Handle

		#region Starting

		/// <summary>
		/// A handle to nothing.
		/// </summary>
		static public Routine Null
		{
			get { return default(Routine); }
		}

		/// <summary>
		/// The time step of the phase being run (the frame's outside routines).
		/// </summary>
		static public float DeltaTime
		{
			get { return RoutineManager.DeltaTime; }
		}

		/// <summary>
		/// Starts a routine with no host.
		/// </summary>
		static public Routine Start(IEnumerator inRoutine)
		{
			return Start(null, inRoutine);
		}

		/// <summary>
		/// Starts a routine on a host.
		/// </summary>
		static public Routine Start(MonoBehaviour inHost, IEnumerator inRoutine)
		{
			if (inRoutine == null)
				return default(Routine);
			return FromFiber(RoutineManager.Get().Start(inHost, inRoutine));
		}

		static public Routine StartCall(Action inAction)
		{
			return Start(Call(inAction));
		}

		static public Routine StartCall(MonoBehaviour inHost, Action inAction)
		{
			return Start(inHost, Call(inAction));
		}

		static public Routine StartCall<T>(Action<T> inAction, T inArg)
		{
			return Start(Call(inAction, inArg));
		}

		static public Routine StartCall<T>(MonoBehaviour inHost, Action<T> inAction, T inArg)
		{
			return Start(inHost, Call(inAction, inArg));
		}

		static public Routine StartDelay(Action inAction, float inSeconds)
		{
			return Start(Delay(inAction, inSeconds));
		}

		static public Routine StartDelay(MonoBehaviour inHost, Action inAction, float inSeconds)
		{
			return Start(inHost, Delay(inAction, inSeconds));
		}

		/// <summary>
		/// Starts a routine that calls the action every tick.
		/// </summary>
		static public Routine StartLoop(MonoBehaviour inHost, Action inAction)
		{
			return Start(inHost, Loop(inAction));
		}

		/// <summary>
		/// Stops every routine.
		/// </summary>
		static public void StopAll()
		{
			RoutineManager mgr = RoutineManager.Existing;
			if (mgr != null)
				mgr.StopAll();
		}

		/// <summary>
		/// Runs the routines in the Manual phase by one tick of the given length.
		/// </summary>
		static public void ManualUpdate(float inDeltaTime)
		{
			RoutineManager mgr = RoutineManager.Existing;
			if (mgr != null)
				mgr.Tick(RoutinePhase.Manual, inDeltaTime);
		}

		#endregion // Starting

		#region Building blocks

		static public IEnumerator Call(Action inAction)
		{
			inAction?.Invoke();
			yield break;
		}

		static public IEnumerator Call<T>(Action<T> inAction, T inArg)
		{
			inAction?.Invoke(inArg);
			yield break;
		}

		static public IEnumerator Delay(Action inAction, float inSeconds)
		{
			if (inSeconds > 0)
				yield return inSeconds;
			inAction?.Invoke();
		}

		static private IEnumerator Loop(Action inAction)
		{
			while (true)
			{
				inAction?.Invoke();
				yield return null;
			}
		}

		/// <summary>
		/// Runs the IEnumerator nested, carrying on in the same tick once it is done.
		/// </summary>
		static public IEnumerator Inline(IEnumerator inRoutine)
		{
			return inRoutine;
		}

		/// <summary>
		/// Runs the routines side by side until all are done.
		/// </summary>
		static public IEnumerator Combine(params IEnumerator[] inRoutines)
		{
			return new ParallelRoutine(inRoutines, false);
		}

		/// <summary>
		/// Runs the routines side by side until all are done.
		/// </summary>
		static public IEnumerator Combine(IEnumerable<IEnumerator> inRoutines)
		{
			return new ParallelRoutine(inRoutines, false);
		}

		/// <summary>
		/// Runs the routines side by side until one is done; the others are then stopped.
		/// </summary>
		static public IEnumerator Race(params IEnumerator[] inRoutines)
		{
			return new ParallelRoutine(inRoutines, true);
		}

		/// <summary>
		/// Runs a routine for each item (given its index and the item) side by side until all are done.
		/// </summary>
		static public IEnumerator ForEachParallel<T>(IEnumerable<T> inItems, Func<int, T, IEnumerator> inRoutine)
		{
			List<IEnumerator> routines = new List<IEnumerator>();
			int index = 0;
			foreach (T item in inItems)
				routines.Add(inRoutine(index++, item));
			return new ParallelRoutine(routines, false);
		}

		#endregion // Building blocks

		#region Waits

		static public IEnumerator WaitSeconds(float inSeconds)
		{
			if (inSeconds > 0)
				yield return inSeconds;
		}

		/// <summary>
		/// Waits the given seconds of unscaled time, whatever the phase.
		/// </summary>
		static public IEnumerator WaitRealSeconds(float inSeconds)
		{
			while (inSeconds > RoutineManager.TimeEpsilon)
			{
				yield return null;
				inSeconds -= Time.unscaledDeltaTime;
			}
		}

		/// <summary>
		/// Waits until the condition is true, checking it every tick or every given seconds.
		/// </summary>
		static public IEnumerator WaitCondition(Func<bool> inCondition, float inInterval = 0)
		{
			while (!inCondition())
			{
				if (inInterval > 0)
					yield return inInterval;
				else
					yield return null;
			}
		}

		static public IEnumerator WaitFrames(int inFrames)
		{
			for (int i = 0; i < inFrames; i++)
				yield return null;
		}

		static public IEnumerator WaitForEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
		}

		static public IEnumerator WaitForFixedUpdate()
		{
			yield return new WaitForFixedUpdate();
		}

		/// <summary>
		/// Waits for the next tick.
		/// </summary>
		static public IEnumerator WaitForThinkUpdate()
		{
			yield return null;
		}

		static public IEnumerator WaitForever()
		{
			while (true)
				yield return null;
		}

		#endregion // Waits
	}
}
