// Stand-in of Unity's UnityEvent and UnityAction for running Lorbetor off the engine: listeners added at run time, and the
// persistent calls that the editor wires (serialized, so they survive Instantiate with their targets re-pointed), really called.
using System;
using System.Collections.Generic;
using System.Reflection;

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
		/// <summary>A call wired in the editor: a method of an object, with no argument, a bool or an object set in the editor, or the event's own arguments.</summary>
		[Serializable]
		internal sealed class PersistentCall
		{
			[SerializeField] public Object m_Target;
			[SerializeField] public string m_MethodName;
			[SerializeField] public int m_Mode;
			[SerializeField] public bool m_BoolArgument;
			[SerializeField] public Object m_ObjectArgument;
		}

		/// <summary>
		/// These mode numbers differ from Unity's PersistentListenerMode, where EventDefined is 0
		/// and Void is 1. This stub also has no int, float or string argument modes, so a mode
		/// value serialized by Unity does not map onto these constants.
		/// </summary>
		internal const int VoidMode = 0, BoolMode = 1, EventDefinedMode = 2, ObjectMode = 3;

		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] private List<Delegate> m_Listeners;
		[NonSerialized] private Delegate[] m_Snapshot;

		internal void AddPersistentCall(Object inTarget, string inMethodName, int inMode, bool inBoolArgument, Object inObjectArgument = null)
		{
			m_PersistentCalls.Add(new PersistentCall() { m_Target = inTarget, m_MethodName = inMethodName, m_Mode = inMode, m_BoolArgument = inBoolArgument, m_ObjectArgument = inObjectArgument });
		}

		/// <summary>Calls the persistent calls first, as Unity does, then the caller invokes the run-time listeners.</summary>
		protected void InvokePersistent(object[] inArgs, Type[] inArgTypes)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call.m_Target == null)
					continue;
				Type[] types = call.m_Mode == VoidMode ? Type.EmptyTypes : call.m_Mode == BoolMode ? new Type[] { typeof(bool) } : call.m_Mode == ObjectMode ? new Type[] { call.m_ObjectArgument.GetType() } : inArgTypes;
				object[] args = call.m_Mode == VoidMode ? new object[0] : call.m_Mode == BoolMode ? new object[] { call.m_BoolArgument } : call.m_Mode == ObjectMode ? new object[] { call.m_ObjectArgument } : inArgs;
				MethodInfo method = call.m_Target.GetType().GetMethod(call.m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
				// If no method matches the name and types, method is null and this line throws.
				// Unity instead drops such a persistent call without invoking it.
				method.Invoke(call.m_Target, args);
			}
		}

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
			InvokePersistent(new object[0], Type.EmptyTypes);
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
			InvokePersistent(new object[] { arg0 }, new Type[] { typeof(T0) });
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
			InvokePersistent(new object[] { arg0, arg1 }, new Type[] { typeof(T0), typeof(T1) });
			foreach (Delegate d in Listeners())
				((UnityAction<T0, T1>)d)(arg0, arg1);
		}
	}
}
