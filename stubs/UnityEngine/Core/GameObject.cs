// Stand-in of Unity's GameObject (components, activation, hierarchy lookup) for running Lorbetor off the engine.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal SceneData m_Scene;
		internal bool m_IsAsset;
		internal bool m_Destroying;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			tag = "Untagged";
			m_IsAsset = StandIn.s_AssetDepth > 0;
			bool rect = false;
			if (components != null)
				foreach (Type t in components)
					rect |= t == typeof(RectTransform);
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!m_IsAsset)
				StandIn.AddRoot(this, null);
			if (components != null)
				foreach (Type t in components)
					if (!typeof(Transform).IsAssignableFrom(t))
						AddComponent(t);
		}

		internal GameObject(string name, Transform transform, bool asset)
		{
			this.name = name;
			tag = "Untagged";
			m_IsAsset = asset;
			m_Transform = transform;
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		/// <summary>
		/// This stub accepts any string as a tag; Unity throws when a tag is not defined in its tag
		/// manager.
		/// </summary>
		public string tag { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroyed)
					return false;
				Transform parent = m_Transform.parent;
				if (parent != null)
					return parent.gameObject.activeInHierarchy;
				if (m_IsAsset)
					return StandIn.s_Validating;
				return m_Scene != null && m_Scene.loaded;
			}
		}

		public Scene scene
		{
			get
			{
				GameObject root = m_Transform.root.gameObject;
				return root.m_Scene != null ? new Scene(root.m_Scene) : default(Scene);
			}
		}

		public bool CompareTag(string inTag) { return tag == inTag; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			RefreshTree();
		}

		internal void RefreshTree()
		{
			if (m_Destroyed)
				return;
			Component[] comps = m_Components.ToArray();
			foreach (Component c in comps)
				c.RefreshState();
			for (int i = 0; i < m_Transform.m_Children.Count; i++)
				m_Transform.m_Children[i].gameObject.RefreshTree();
		}

		#region Components

		public T AddComponent<T>() where T : Component { return (T) AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform))
			{
				if (!(m_Transform is RectTransform))
					m_Transform.ReplaceWith(new RectTransform());
				return m_Transform;
			}
			// as in Unity, the required components that are missing are added first, before the component
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && !t.IsAbstract && GetComponent(t) == null)
						AddComponent(t);
			// This stub makes no DisallowMultipleComponent check, so a second copy of such a
			// component is always added; Unity refuses to add it and logs an error.
			Component c = (Component) Activator.CreateInstance(componentType, true);
			SerializedFields.FillDefaults(c);
			AttachComponent(c);
			if (c is MonoBehaviour && StandIn.IsSuppressed(this))
				StandIn.Send(c, "Reset");
			c.RefreshState();
			return c;
		}

		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (c is T t && !c.m_Destroyed)
					return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (c.GetType().Name == type && !c.m_Destroyed)
					return c;
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public bool TryGetComponent(Type type, out Component component)
		{
			component = GetComponent(type);
			return component != null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
				if (c is T t && !c.m_Destroyed)
					results.Add(t);
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			GetComponents(type, list);
			return list.ToArray();
		}

		public void GetComponents(Type type, List<Component> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					results.Add(c);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return default(T);
			T self = GetComponent<T>();
			if (self != null)
				return self;
			foreach (Transform child in m_Transform.m_Children)
			{
				T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null)
					return found;
			}
			return default(T);
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list);
			foreach (Component c in list)
				results.Add((T) (object) c);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		private void CollectInChildren(Type type, bool includeInactive, List<Component> results)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					results.Add(c);
			foreach (Transform child in m_Transform.m_Children)
				child.gameObject.CollectInChildren(type, includeInactive, results);
		}

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy)
					continue;
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy)
					continue;
				Component found = t.gameObject.GetComponent(type);
				if (found != null)
					return found;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInParent(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy)
					continue;
				foreach (Component c in t.gameObject.m_Components)
					if (c is T tc && !c.m_Destroyed)
						results.Add(tc);
			}
		}

		#endregion // Components

		#region Messages

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && StandIn.SendMessageTo(mb, methodName, value))
					received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored, and every send is made with DontRequireReceiver, so
			// no error is ever logged. Unity logs one under RequireReceiver when nothing in the
			// hierarchy receives the message.
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		#endregion // Messages

		#region Find

		public static GameObject Find(string name)
		{
			foreach (GameObject root in StandIn.AllRoots())
			{
				if (!root.activeInHierarchy)
					continue;
				if (root.name == name)
					return root;
				Transform t = name.Contains("/") ? root.transform.Find(name) : FindDeep(root.transform, name);
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		static private Transform FindDeep(Transform parent, string name)
		{
			foreach (Transform child in parent.m_Children)
			{
				if (child.name == name)
					return child;
				Transform found = FindDeep(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// An unknown tag gives an empty array in this stub, whereas Unity throws for a tag that is
		/// not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (Transform t in StandIn.FindAll(typeof(Transform), false))
				if (t.gameObject.tag == tag)
					found.Add(t.gameObject);
			return found.ToArray();
		}

		#endregion // Find

		internal override void DestroyNow()
		{
			if (m_Destroyed || m_Destroying)
				return;
			m_Destroying = true;
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.gameObject.DestroyNow();
			for (int i = m_Components.Count - 1; i >= 0; i--)
				m_Components[i].DestroyNow();
			m_Transform.SetParent(null, false, false);
			StandIn.RemoveRoot(this);
			base.DestroyNow();
		}
	}
}
