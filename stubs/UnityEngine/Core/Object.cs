// Stand-in of Unity's Object (identity, destruction, instantiation, lookup) for running Lorbetor off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
		DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public partial class Object
	{
		static private int s_NextId = 1;

		private int m_InstanceId = s_NextId++;
		private string m_Name;
		internal bool m_Destroyed;
		internal bool m_DestroyPending;

		public string name
		{
			get { return NameOf(); }
			set { SetName(value); }
		}

		public HideFlags hideFlags { get; set; }

		internal virtual string NameOf() { return m_Name ?? string.Empty; }
		internal virtual void SetName(string inName) { m_Name = inName; }

		public int GetInstanceID() { return m_InstanceId; }

		public override int GetHashCode() { return m_InstanceId; }

		public override bool Equals(object other)
		{
			Object obj = other as Object;
			if (obj == null && other != null && !(other is Object))
				return false;
			return this == obj;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", name, GetType().FullName);
		}

		static private bool IsAlive(Object inObject)
		{
			return !ReferenceEquals(inObject, null) && !inObject.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aAlive = IsAlive(a), bAlive = IsAlive(b);
			if (!aAlive || !bAlive)
				return !aAlive && !bAlive;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object inObject) { return IsAlive(inObject); }

		#region Destroy

		public static void Destroy(Object obj) { Destroy(obj, 0); }

		public static void Destroy(Object obj, float t)
		{
			// as in Unity, only the main thread destroys: one called off it (a finalizer's) is refused and destroys nothing
			if (StandIn.s_MainThread != null && System.Threading.Thread.CurrentThread != StandIn.s_MainThread)
				return;
			if (!IsAlive(obj) || obj.m_DestroyPending)
				return;
			obj.m_DestroyPending = true;
			StandIn.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored, so any live object is destroyed at once; Unity
			// refuses to destroy an asset unless that flag is true.
			if (!IsAlive(obj))
				return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component) target).gameObject;
			// A child's root is moved here, so the whole hierarchy survives loads; Unity only logs
			// a warning for a non-root object and keeps nothing.
			if (go != null)
				StandIn.MoveToDontDestroy(go.transform.root.gameObject);
		}

		#endregion // Destroy

		#region Instantiate

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }

		public static T Instantiate<T>(T original) where T : Object { return (T) Instantiate((Object) original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T) Instantiate((Object) original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T) Instantiate((Object) original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T) Instantiate((Object) original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T) Instantiate((Object) original, position, rotation, parent); }

		#endregion // Instantiate

		#region Find

		public static T FindObjectOfType<T>() where T : Object { return (T) FindObjectOfType(typeof(T), false); }
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T) FindObjectOfType(typeof(T), includeInactive); }
		public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }

		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			foreach (Object obj in StandIn.FindAll(type, includeInactive))
				return obj;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object obj in StandIn.FindAll(typeof(T), includeInactive))
				found.Add((T) obj);
			return found.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type) { return new List<Object>(StandIn.FindAll(type, false)).ToArray(); }

		#endregion // Find
	}
}
