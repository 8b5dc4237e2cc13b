// Replacement of UpdateDispatching's hidden dispatcher, written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UpdateDispatching
{
	/// <summary>
	/// Hidden MonoBehaviour, on a DontDestroyOnLoad GameObject made on first use, that calls the registered handlers.
	/// </summary>
	internal sealed class UpdateDispatcher : MonoBehaviour
	{
		/// <summary>
		/// Handlers of one kind, called in the order they registered.
		/// </summary>
		internal sealed class HandlerList<T> where T : class
		{
			private readonly List<T> m_Order = new List<T>();
			private readonly HashSet<T> m_Set = new HashSet<T>();

			public void Add(T inHandler)
			{
				if (inHandler != null && m_Set.Add(inHandler))
					m_Order.Add(inHandler);
			}

			public void Remove(T inHandler)
			{
				if (inHandler != null && m_Set.Remove(inHandler))
					m_Order.Remove(inHandler);
			}

			/// <summary>
			/// Calls each handler still registered; handlers that are destroyed objects are dropped.
			/// </summary>
			public void Dispatch(Action<T> inCall)
			{
				if (m_Order.Count == 0)
					return;
				T[] handlers = m_Order.ToArray();
				foreach (T handler in handlers)
				{
					if (!m_Set.Contains(handler))
						continue;
					UnityEngine.Object obj = handler as UnityEngine.Object;
					if (!ReferenceEquals(obj, null) && obj == null)
					{
						Remove(handler);
						continue;
					}
					try
					{
						inCall(handler);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		static private UpdateDispatcher s_Instance;

		public readonly HandlerList<IUpdateHandler> Updates = new HandlerList<IUpdateHandler>();
		public readonly HandlerList<IFixedUpdateHandler> FixedUpdates = new HandlerList<IFixedUpdateHandler>();
		public readonly HandlerList<ILateUpdateHandler> LateUpdates = new HandlerList<ILateUpdateHandler>();
		public readonly HandlerList<ILateFixedUpdateHandler> LateFixedUpdates = new HandlerList<ILateFixedUpdateHandler>();

		static public UpdateDispatcher Get()
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("[UpdateDispatcher]");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<UpdateDispatcher>();
			}
			return s_Instance;
		}

		static public UpdateDispatcher Existing
		{
			get { return s_Instance == null ? null : s_Instance; }
		}

		private void Start()
		{
			StartCoroutine(LateFixedUpdateLoop());
		}

		private IEnumerator LateFixedUpdateLoop()
		{
			WaitForFixedUpdate wait = new WaitForFixedUpdate();
			while (true)
			{
				yield return wait;
				LateFixedUpdates.Dispatch((h) => h.OnLateFixedUpdate());
			}
		}

		#region Unity Events

		private void Update()
		{
			Updates.Dispatch((h) => h.OnUpdate());
		}

		private void FixedUpdate()
		{
			FixedUpdates.Dispatch((h) => h.OnFixedUpdate());
		}

		private void LateUpdate()
		{
			LateUpdates.Dispatch((h) => h.OnLateUpdate());
		}

		private void OnDestroy()
		{
			if (ReferenceEquals(s_Instance, this))
				s_Instance = null;
		}

		#endregion // Unity Events
	}
}
