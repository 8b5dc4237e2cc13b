// Stand-in of Unity's UnityEvent and UnityAction for running Lorbetor off the engine: listeners added at run time, really called.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>
	/// Listener list shared by the UnityEvent forms. Invoking works over a snapshot,
	/// so listeners may add or remove listeners while being called.
	/// </summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private List<Delegate> m_Listeners;
		[NonSerialized] private Delegate[] m_Snapshot;

		protected void AddDelegate(Delegate inDelegate)
		{
			if (inDelegate == null)
				return;
			if (m_Listeners == null)
				m_Listeners = new List<Delegate>();
			m_Listeners.Add(inDelegate);
			m_Snapshot = null;
		}

		protected void RemoveDelegate(Delegate inDelegate)
		{
			if (m_Listeners == null || inDelegate == null)
				return;
			for (int i = m_Listeners.Count - 1; i >= 0; i--)
			{
				if (m_Listeners[i].Equals(inDelegate))
				{
					m_Listeners.RemoveAt(i);
					m_Snapshot = null;
				}
			}
		}

		public void RemoveAllListeners()
		{
			if (m_Listeners == null)
				return;
			m_Listeners.Clear();
			m_Snapshot = null;
		}

		protected Delegate[] Listeners()
		{
			if (m_Snapshot == null)
				m_Snapshot = m_Listeners == null ? Array.Empty<Delegate>() : m_Listeners.ToArray();
			return m_Snapshot;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }
		public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

		public void Invoke()
		{
			foreach (Delegate d in Listeners())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Listeners())
				((UnityAction<T0>)d)(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate d in Listeners())
				((UnityAction<T0, T1>)d)(arg0, arg1);
		}
	}
}
