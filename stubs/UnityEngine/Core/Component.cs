// Stand-in of Unity's Component, Behaviour and MonoBehaviour (messages, enabling, coroutines) for running Lorbetor off the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		internal override string NameOf() { return m_GameObject != null ? m_GameObject.name : base.NameOf(); }
		internal override void SetName(string inName) { if (m_GameObject != null) m_GameObject.name = inName; else base.SetName(inName); }

		public bool CompareTag(string inTag) { return m_GameObject.tag == inTag; }

		/// <summary>Brings the component's running state in line with its object's activation.</summary>
		internal virtual void RefreshState() { }

		internal override void DestroyNow()
		{
			if (m_Destroyed)
				return;
			// Destroying a Transform in this stub destroys its whole game object. Unity instead
			// refuses to destroy a Transform and logs an error telling you to destroy the game
			// object.
			if (this is Transform && !m_GameObject.m_Destroying)
			{
				m_GameObject.DestroyNow();
				return;
			}
			OnComponentDestroy();
			base.DestroyNow();
			if (m_GameObject != null)
				m_GameObject.m_Components.Remove(this);
		}

		internal virtual void OnComponentDestroy() { }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { return m_GameObject.TryGetComponent(out component); }
		public bool TryGetComponent(Type type, out Component component) { return m_GameObject.TryGetComponent(type, out component); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public void GetComponents(Type type, List<Component> results) { m_GameObject.GetComponents(type, results); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return m_GameObject.GetComponentInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { return m_GameObject.GetComponentInParent<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return m_GameObject.GetComponentInParent(type, false); }
		public Component GetComponentInParent(Type type, bool includeInactive) { return m_GameObject.GetComponentInParent(type, includeInactive); }
		public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
		public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInParent(includeInactive, results); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
	}

	public partial class Behaviour : Component
	{
		private bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				RefreshState();
			}
		}

		internal void SetEnabledSilently(bool value) { m_Enabled = value; }

		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Running;
		internal bool m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public bool useGUILayout { get; set; }

		internal override void RefreshState()
		{
			if (m_Destroyed || m_GameObject == null || StandIn.IsSuppressed(m_GameObject))
				return;
			bool active = m_GameObject.activeInHierarchy;
			if (active && !m_Awoken)
			{
				m_Awoken = true;
				StandIn.Register(this);
				StandIn.Send(this, "Awake");
				if (m_Destroyed)
					return;
				active = m_GameObject.activeInHierarchy;
			}
			bool run = active && enabled;
			if (run == m_Running)
				return;
			m_Running = run;
			if (run)
			{
				StandIn.s_StartsPending |= !m_Started;
				StandIn.Send(this, "OnEnable");
			}
			else
			{
				if (!m_GameObject.activeInHierarchy)
					StopAllCoroutines();
				StandIn.Send(this, "OnDisable");
			}
		}

		internal override void OnComponentDestroy()
		{
			if (m_Running)
			{
				m_Running = false;
				StandIn.Send(this, "OnDisable");
			}
			StopAllCoroutines();
			if (m_Awoken)
				StandIn.Send(this, "OnDestroy");
			StandIn.Unregister(this);
		}

		public static void print(object message) { Debug.Log(message); }

		#region Coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (!m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			m_Coroutines.Add(c);
			c.Advance();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			System.Reflection.MethodInfo method = StandIn.FindMethod(GetType(), methodName, 0);
			return method != null ? StartCoroutine((IEnumerator) method.Invoke(this, null)) : null;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.Stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (c.m_Root == routine)
					c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				c.Stop();
			m_Coroutines.Clear();
		}

		#endregion // Coroutines

		#region Invoke

		public void Invoke(string methodName, float time)
		{
			// Invokes in this stub are ordinary coroutines marked by m_InvokeName, so
			// StopAllCoroutines cancels them too. In Unity, Invoke and InvokeRepeating are
			// scheduled apart from coroutines, and StopAllCoroutines leaves them running.
			Coroutine c = StartCoroutine(InvokeRoutine(methodName, time, -1));
			if (c != null) c.m_InvokeName = methodName;
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Coroutine c = StartCoroutine(InvokeRoutine(methodName, time, repeatRate));
			if (c != null) c.m_InvokeName = methodName;
		}

		private IEnumerator InvokeRoutine(string methodName, float time, float repeat)
		{
			yield return new WaitForSeconds(time);
			do
			{
				StandIn.SendMessageTo(this, methodName, null);
				if (repeat >= 0)
					yield return new WaitForSeconds(repeat);
			}
			while (repeat >= 0);
		}

		public void CancelInvoke() { CancelInvoke(null); }

		public void CancelInvoke(string methodName)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (c.m_InvokeName != null && (methodName == null || c.m_InvokeName == methodName))
					c.Stop();
		}

		public bool IsInvoking(string methodName)
		{
			foreach (Coroutine c in m_Coroutines)
				if (c.m_InvokeName == methodName)
					return true;
			return false;
		}

		#endregion // Invoke
	}
}
