// Stand-in of Unity's Resources: objects registered by the host (StandIn.RegisterResource) under their Resources path. For running Lorbetor off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}

	public static class Resources
	{
		public static Object Load(string path) { return StandIn.FindResource(path); }

		public static Object Load(string path, Type systemTypeInstance) { return As(StandIn.FindResource(path), systemTypeInstance); }

		public static T Load<T>(string path) where T : Object { return (T) As(StandIn.FindResource(path), typeof(T)); }

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_Asset = Load(path, type);
			// The load completes before the request is returned, so it is already done on the
			// caller's first check; Unity finishes it over later frames.
			request.Finish();
			return request;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object obj in StandIn.FindResources(path))
			{
				T t = As(obj, typeof(T)) as T;
				if (t != null)
					found.Add(t);
			}
			return found.ToArray();
		}

		public static Object[] LoadAll(string path) { return LoadAll<Object>(path); }

		/// <summary>
		/// Does nothing here, whereas Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Finish();
			return op;
		}

		static private Object As(Object obj, Type type)
		{
			if (obj == null || type.IsInstanceOfType(obj))
				return obj;
			GameObject go = obj as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return null;
		}
	}
}
