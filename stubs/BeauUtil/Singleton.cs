// Replacement of BeauUtil's Singleton<T>, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace BeauUtil
{
	/// <summary>
	/// A MonoBehaviour with one live instance, reached through I.
	/// Reading I with no instance finds one in the loaded scenes, or creates one:
	/// from the Resources object named by [ResourcePrefab] on T, else on a new GameObject.
	/// </summary>
	public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
	{
		static private T s_Instance;
		static private bool s_Creating;

		/// <summary>The instance, created if there is none.</summary>
		static public T I
		{
			get
			{
				if (!s_Instance)
				{
					s_Instance = null;
					if (!s_Creating)
						Create();
				}
				return s_Instance;
			}
		}

		/// <summary>Whether an instance is alive (never creates one).</summary>
		static public bool Exists
		{
			get { return s_Instance; }
		}

		/// <summary>When true, the instance belongs to its scene and goes with it; otherwise it is kept across scene loads.</summary>
		protected virtual bool IsLocalToScene
		{
			get { return false; }
		}

		protected virtual void Awake()
		{
			if (s_Instance && !ReferenceEquals(s_Instance, this))
			{
				Destroy(gameObject);
				return;
			}

			s_Instance = (T)this;
			if (!IsLocalToScene && transform.parent == null)
				DontDestroyOnLoad(gameObject);
		}

		protected virtual void OnDestroy()
		{
			if (ReferenceEquals(s_Instance, this))
				s_Instance = null;
		}

		static private void Create()
		{
			T found = FindObjectOfType<T>();
			if (found)
			{
				s_Instance = found;
				return;
			}

			s_Creating = true;
			try
			{
				T created = null;
				ResourcePrefabAttribute prefabAttr = (ResourcePrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ResourcePrefabAttribute), true);
				if (prefabAttr != null)
				{
					UnityEngine.Object resource = Resources.Load(prefabAttr.Path);
					if (resource is GameObject prefabGO)
					{
						GameObject go = Instantiate(prefabGO);
						go.name = prefabGO.name;
						created = go.GetComponent<T>();
						if (!created)
							created = go.AddComponent<T>();
					}
					else if (resource is Component prefabComp)
					{
						GameObject go = Instantiate(prefabComp.gameObject);
						go.name = prefabComp.gameObject.name;
						created = go.GetComponent<T>();
						if (!created)
							created = go.AddComponent<T>();
					}
					else
					{
						Debug.LogWarning("[Singleton] No Resources object at '" + prefabAttr.Path + "' for " + typeof(T).Name + "; creating an empty one");
					}
				}

				if (!created)
				{
					GameObject go = new GameObject(typeof(T).Name);
					created = go.AddComponent<T>();
				}

				// Awake has run if the object is active; otherwise claim the instance now.
				if (!s_Instance)
					s_Instance = created;
			}
			finally
			{
				s_Creating = false;
			}
		}
	}
}
