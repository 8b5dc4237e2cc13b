// Replacement of RuleScript's RSTriggerListenerMap, written from how Lorbetor calls it.
using System.Collections.Generic;
using RuleScript.Data;

namespace RuleScript.Runtime
{
	/// <summary>
	/// Which listeners (entities) have rules for which triggers.
	/// </summary>
	public sealed class RSTriggerListenerMap<T> where T : class
	{
		private readonly Dictionary<RSTriggerId, List<T>> m_Listeners = new Dictionary<RSTriggerId, List<T>>();

		public bool Register(T inListener, RSTriggerId inTrigger)
		{
			if (inListener == null || inTrigger == RSTriggerId.Null)
				return false;

			List<T> listeners;
			if (!m_Listeners.TryGetValue(inTrigger, out listeners))
			{
				listeners = new List<T>();
				m_Listeners.Add(inTrigger, listeners);
			}
			else if (listeners.Contains(inListener))
			{
				return false;
			}

			listeners.Add(inListener);
			return true;
		}

		public bool Deregister(T inListener, RSTriggerId inTrigger)
		{
			List<T> listeners;
			if (inListener == null || !m_Listeners.TryGetValue(inTrigger, out listeners))
				return false;

			if (!listeners.Remove(inListener))
				return false;

			if (listeners.Count == 0)
				m_Listeners.Remove(inTrigger);
			return true;
		}

		/// <summary>
		/// Adds the listeners of the given trigger to the collection, and returns how many there are.
		/// </summary>
		public int GetListeners(RSTriggerId inTrigger, ICollection<T> outListeners)
		{
			List<T> listeners;
			if (!m_Listeners.TryGetValue(inTrigger, out listeners))
				return 0;

			foreach (var listener in listeners)
				outListeners.Add(listener);
			return listeners.Count;
		}

		public void Clear()
		{
			m_Listeners.Clear();
		}
	}
}
