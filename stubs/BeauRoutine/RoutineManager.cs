// Replacement of BeauRoutine's hidden routine manager, written from how Lorbetor calls it.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Hidden MonoBehaviour, on a DontDestroyOnLoad GameObject made on first use,
	/// that runs every routine in its phase and the Async jobs.
	/// </summary>
	internal sealed class RoutineManager : MonoBehaviour
	{
		static private RoutineManager s_Instance;

		private readonly List<RoutineFiber> m_Fibers = new List<RoutineFiber>();
		private readonly Dictionary<uint, RoutineFiber> m_Lookup = new Dictionary<uint, RoutineFiber>();
		private uint m_NextId;
		private int m_TickDepth;

		static private float s_DeltaTime = -1;

		/// <summary>
		/// Time left below which a wait counts as over (float steps do not add up exactly).
		/// </summary>
		internal const float TimeEpsilon = 0.0001f;

		/// <summary>
		/// The manager, made if there is none.
		/// </summary>
		static public RoutineManager Get()
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("[BeauRoutine]");
				Object.DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<RoutineManager>();
				Async.MarkMainThread();
			}
			return s_Instance;
		}

		/// <summary>
		/// The manager if one exists, or null.
		/// </summary>
		static public RoutineManager Existing
		{
			get { return s_Instance == null ? null : s_Instance; }
		}

		/// <summary>
		/// The time step of the phase being run, or the frame's when none is.
		/// </summary>
		static public float DeltaTime
		{
			get { return s_DeltaTime >= 0 ? s_DeltaTime : Time.deltaTime; }
		}

		#region Routines

		public RoutineFiber Start(MonoBehaviour inHost, IEnumerator inEnumerator)
		{
			if (inEnumerator == null)
				return null;

			uint id = ++m_NextId;
			if (id == 0)
				id = ++m_NextId;
			RoutineFiber fiber = new RoutineFiber(id, inHost, inEnumerator);
			m_Fibers.Add(fiber);
			m_Lookup.Add(id, fiber);
			return fiber;
		}

		static public RoutineFiber Find(uint inId)
		{
			if (inId == 0)
				return null;
			RoutineManager mgr = Existing;
			if (mgr == null)
				return null;
			RoutineFiber fiber;
			if (!mgr.m_Lookup.TryGetValue(inId, out fiber))
				return null;
			if (fiber.HostLost)
			{
				fiber.Stop();
				return null;
			}
			return fiber;
		}

		static public void Forget(RoutineFiber inFiber)
		{
			RoutineManager mgr = Existing;
			if (mgr != null)
				mgr.m_Lookup.Remove(inFiber.Id);
		}

		public void StopAll()
		{
			RoutineFiber[] all = m_Fibers.ToArray();
			foreach (RoutineFiber fiber in all)
				fiber.Stop();
			Compact();
		}

		public void Tick(RoutinePhase inPhase, float inDeltaTime)
		{
			float prevDelta = s_DeltaTime;
			s_DeltaTime = inDeltaTime;
			m_TickDepth++;
			try
			{
				int count = m_Fibers.Count;
				for (int i = 0; i < count; i++)
				{
					RoutineFiber fiber = m_Fibers[i];
					if (!fiber.Finished && fiber.Phase == inPhase)
						fiber.Tick(inDeltaTime);
				}
			}
			finally
			{
				m_TickDepth--;
				s_DeltaTime = prevDelta;
			}
			Compact();
		}

		private void Compact()
		{
			if (m_TickDepth == 0)
				m_Fibers.RemoveAll(f => f.Finished);
		}

		#endregion // Routines

		#region Engine waits

		private sealed class EngineWait
		{
			public bool Done;
		}

		/// <summary>
		/// Waits, in a routine, for a Unity yield instruction, which the engine runs as a coroutine of this manager.
		/// </summary>
		public IEnumerator WaitForEngine(YieldInstruction inInstruction)
		{
			EngineWait wait = new EngineWait();
			StartCoroutine(RunEngineWait(inInstruction, wait));
			return PollEngineWait(wait);
		}

		static private IEnumerator RunEngineWait(YieldInstruction inInstruction, EngineWait ioWait)
		{
			yield return inInstruction;
			ioWait.Done = true;
		}

		static private IEnumerator PollEngineWait(EngineWait inWait)
		{
			while (!inWait.Done)
				yield return null;
		}

		#endregion // Engine waits

		#region Unity Events

		private void Update()
		{
			Tick(RoutinePhase.Update, Time.deltaTime);
			Tick(RoutinePhase.CustomUpdate, Time.deltaTime);
			Tick(RoutinePhase.RealtimeUpdate, Time.unscaledDeltaTime);
			Async.Process();
		}

		private void LateUpdate()
		{
			Tick(RoutinePhase.LateUpdate, Time.deltaTime);
		}

		private void FixedUpdate()
		{
			Tick(RoutinePhase.FixedUpdate, Time.fixedDeltaTime);
		}

		private void OnDestroy()
		{
			if (!ReferenceEquals(s_Instance, this))
				return;
			StopAll();
			Async.CancelAll();
			s_Instance = null;
		}

		#endregion // Unity Events
	}
}
