// Replacement of BeauRoutine's Async scheduler, written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// How a job is scheduled.
	/// </summary>
	[Flags]
	public enum AsyncFlags
	{
		Default = 0,

		/// <summary>Run before the other jobs, with a larger share of the frame.</summary>
		HighPriority = 0x01,

		/// <summary>Run after the other jobs, with a smaller share of the frame.</summary>
		LowPriority = 0x02,

		/// <summary>The job calls Unity (all jobs run on the main thread here).</summary>
		UnityCalls = 0x04
	}

	/// <summary>
	/// Handle to a scheduled job; a routine may yield it to wait for the job.
	/// </summary>
	public struct AsyncHandle : IEnumerator
	{
		private readonly Async.Job m_Job;

		internal AsyncHandle(Async.Job inJob)
		{
			m_Job = inJob;
		}

		/// <summary>
		/// Returns if the job is still running.
		/// </summary>
		public bool IsRunning()
		{
			return m_Job != null && !m_Job.Done;
		}

		/// <summary>
		/// Cancels the job if it is still running.
		/// </summary>
		public void Cancel()
		{
			if (m_Job != null)
				m_Job.Finish();
		}

		/// <summary>
		/// Calls the action when the job stops (done or cancelled).
		/// </summary>
		public AsyncHandle OnStop(Action inOnStop)
		{
			if (m_Job == null || m_Job.Done)
				inOnStop?.Invoke();
			else
				m_Job.OnStop += inOnStop;
			return this;
		}

		object IEnumerator.Current
		{
			get { return null; }
		}

		bool IEnumerator.MoveNext()
		{
			return IsRunning();
		}

		void IEnumerator.Reset()
		{
		}
	}

	/// <summary>
	/// Work spread over frames, and calls sent to the main thread.
	/// Jobs run on the main thread, from the routine manager's Update, each frame until its time share is used.
	/// </summary>
	static public class Async
	{
		// Steps a job may take each frame: a count rather than a time, so that a run takes the same frames on any machine.
		private const int NormalBudget = 256;
		private const int HighBudget = 512;
		private const int LowBudget = 128;

		internal sealed class Job
		{
			public readonly AsyncFlags Flags;
			public Action OnStop;
			public bool Done { get; private set; }

			private readonly RoutineStepper m_Stepper;

			public Job(IEnumerator inEnumerator, AsyncFlags inFlags)
			{
				Flags = inFlags;
				m_Stepper = new RoutineStepper(inEnumerator);
			}

			/// <summary>
			/// Runs one slice of the job. Returns false once done.
			/// </summary>
			public bool Step(float inDeltaTime)
			{
				if (Done)
					return false;
				bool alive;
				try
				{
					alive = m_Stepper.Step(inDeltaTime);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
					alive = false;
				}
				if (!alive)
					Finish();
				return alive;
			}

			public void Finish()
			{
				if (Done)
					return;
				Done = true;
				m_Stepper.Dispose();
				Action onStop = OnStop;
				OnStop = null;
				onStop?.Invoke();
			}
		}

		static private readonly List<Job> s_Jobs = new List<Job>();
		static private readonly Queue<Action> s_Invokes = new Queue<Action>();
		static private int s_MainThread;

		#region Jobs

		/// <summary>
		/// Calls the action for each index from inFrom up to (not including) inTo, spread over frames.
		/// </summary>
		static public AsyncHandle For(int inFrom, int inTo, Action<int> inAction, AsyncFlags inFlags = AsyncFlags.Default)
		{
			return Schedule(ForImpl(inFrom, inTo, inAction), inFlags);
		}

		static private IEnumerator ForImpl(int inFrom, int inTo, Action<int> inAction)
		{
			for (int i = inFrom; i < inTo; i++)
			{
				inAction(i);
				yield return null;
			}
		}

		/// <summary>
		/// Calls the action for each item, spread over frames.
		/// </summary>
		static public AsyncHandle ForEach<T>(IEnumerable<T> inItems, Action<T> inAction, AsyncFlags inFlags = AsyncFlags.Default)
		{
			return Schedule(ForEachImpl(inItems, inAction), inFlags);
		}

		static private IEnumerator ForEachImpl<T>(IEnumerable<T> inItems, Action<T> inAction)
		{
			foreach (T item in inItems)
			{
				inAction(item);
				yield return null;
			}
		}

		/// <summary>
		/// Calls the action with the index and each item, spread over frames.
		/// </summary>
		static public AsyncHandle ForEach<T>(IEnumerable<T> inItems, Action<int, T> inAction, AsyncFlags inFlags = AsyncFlags.Default)
		{
			return Schedule(ForEachImpl(inItems, inAction), inFlags);
		}

		static private IEnumerator ForEachImpl<T>(IEnumerable<T> inItems, Action<int, T> inAction)
		{
			int index = 0;
			foreach (T item in inItems)
			{
				inAction(index++, item);
				yield return null;
			}
		}

		/// <summary>
		/// Runs the action as a job.
		/// </summary>
		static public AsyncHandle Schedule(Action inAction, AsyncFlags inFlags = AsyncFlags.Default)
		{
			return Schedule(CallImpl(inAction), inFlags);
		}

		static private IEnumerator CallImpl(Action inAction)
		{
			inAction();
			yield break;
		}

		/// <summary>
		/// Runs the IEnumerator as a job, a slice at each of its yields.
		/// </summary>
		static public AsyncHandle Schedule(IEnumerator inEnumerator, AsyncFlags inFlags = AsyncFlags.Default)
		{
			RoutineManager.Get();
			Job job = new Job(inEnumerator, inFlags);
			s_Jobs.Add(job);
			return new AsyncHandle(job);
		}

		#endregion // Jobs

		#region Invoke

		/// <summary>
		/// Calls the action on the main thread: now if on it, else at the next frame.
		/// </summary>
		static public void Invoke(Action inAction)
		{
			if (IsMainThread())
				inAction();
			else
				Enqueue(inAction);
		}

		static public void Invoke<T>(Action<T> inAction, T inArg)
		{
			if (IsMainThread())
				inAction(inArg);
			else
				Enqueue(() => inAction(inArg));
		}

		/// <summary>
		/// Calls the action on the main thread at the next frame.
		/// </summary>
		static public void InvokeAsync(Action inAction)
		{
			Enqueue(inAction);
		}

		static public void InvokeAsync<T>(Action<T> inAction, T inArg)
		{
			Enqueue(() => inAction(inArg));
		}

		static private void Enqueue(Action inAction)
		{
			lock (s_Invokes)
				s_Invokes.Enqueue(inAction);
		}

		/// <summary>
		/// Notes the calling thread as the main thread (the routine manager's).
		/// </summary>
		static internal void MarkMainThread()
		{
			s_MainThread = Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Cancels every job (when the routine manager goes).
		/// </summary>
		static internal void CancelAll()
		{
			Job[] jobs = s_Jobs.ToArray();
			s_Jobs.Clear();
			foreach (Job job in jobs)
				job.Finish();
		}

		static private bool IsMainThread()
		{
			return s_MainThread != 0 && Thread.CurrentThread.ManagedThreadId == s_MainThread;
		}

		#endregion // Invoke

		/// <summary>
		/// Runs the queued calls and a frame's share of the jobs (from the routine manager's Update).
		/// </summary>
		static internal void Process()
		{
			MarkMainThread();

			while (true)
			{
				Action action;
				lock (s_Invokes)
				{
					if (s_Invokes.Count == 0)
						break;
					action = s_Invokes.Dequeue();
				}
				try
				{
					action();
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}

			if (s_Jobs.Count == 0)
				return;

			Job[] jobs = s_Jobs.ToArray();
			float deltaTime = Time.deltaTime;
			for (int rank = 0; rank < 3; rank++)
			{
				foreach (Job job in jobs)
				{
					if (Rank(job) != rank)
						continue;
					int steps = Budget(job.Flags);
					float jobDelta = deltaTime;
					while (job.Step(jobDelta) && --steps > 0)
						jobDelta = 0;
				}
			}
			s_Jobs.RemoveAll(j => j.Done);
		}

		static private int Rank(Job inJob)
		{
			if ((inJob.Flags & AsyncFlags.HighPriority) != 0)
				return 0;
			if ((inJob.Flags & AsyncFlags.LowPriority) != 0)
				return 2;
			return 1;
		}

		static private int Budget(AsyncFlags inFlags)
		{
			if ((inFlags & AsyncFlags.HighPriority) != 0)
				return HighBudget;
			if ((inFlags & AsyncFlags.LowPriority) != 0)
				return LowBudget;
			return NormalBudget;
		}
	}
}
