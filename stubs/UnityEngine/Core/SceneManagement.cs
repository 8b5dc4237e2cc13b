// Stand-in of Unity's scenes, build indices and SceneManager for running Lorbetor off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

	public struct LoadSceneParameters
	{
		public LoadSceneMode loadSceneMode;
		public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
	}

	public struct Scene : IEquatable<Scene>
	{
		internal readonly UnityEngine.SceneData m_Data;

		internal Scene(UnityEngine.SceneData data) { m_Data = data; }

		public int handle { get { return m_Data != null ? m_Data.handle : 0; } }
		public string name { get { return m_Data != null ? m_Data.name : null; } set { if (m_Data != null) m_Data.name = value; } }
		public string path { get { return m_Data != null ? m_Data.path : null; } }
		public int buildIndex { get { return m_Data != null ? m_Data.buildIndex : -1; } }
		public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }
		/// <summary>
		/// Always false here; in the editor, Unity reports whether the scene has unsaved changes.
		/// </summary>
		public bool isDirty { get { return false; } }
		public int rootCount { get { return m_Data != null ? m_Data.roots.Count : 0; } }
		public bool IsValid() { return m_Data != null && !m_Data.unloaded; }

		public GameObject[] GetRootGameObjects()
		{
			return m_Data != null ? m_Data.roots.ToArray() : new GameObject[0];
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			if (m_Data != null)
				rootGameObjects.AddRange(m_Data.roots);
		}

		public bool Equals(Scene other) { return m_Data == other.m_Data; }
		public override bool Equals(object obj) { return obj is Scene && Equals((Scene) obj); }
		public override int GetHashCode() { return handle; }
		public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static int sceneCountInBuildSettings { get { return StandIn.s_BuildScenes.Count; } }
		public static int sceneCount { get { return StandIn.s_Scenes.Count; } }
		public static int loadedSceneCount { get { return StandIn.s_Scenes.FindAll(s => s.loaded).Count; } }

		public static Scene GetActiveScene() { return new Scene(StandIn.s_ActiveScene); }

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded)
				return false;
			Scene old = GetActiveScene();
			StandIn.s_ActiveScene = scene.m_Data;
			if (old != scene)
			{
				Debug.Log("[StandIn] Active scene " + scene.path);
				activeSceneChanged?.Invoke(old, scene);
			}
			return true;
		}

		public static Scene GetSceneAt(int index) { return new Scene(StandIn.s_Scenes[index]); }

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			foreach (UnityEngine.SceneData data in StandIn.s_Scenes)
				if (data.buildIndex == buildIndex)
					return new Scene(data);
			return default(Scene);
		}

		public static Scene GetSceneByPath(string scenePath)
		{
			foreach (UnityEngine.SceneData data in StandIn.s_Scenes)
				if (data.path == scenePath)
					return new Scene(data);
			return default(Scene);
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (UnityEngine.SceneData data in StandIn.s_Scenes)
				if (data.name == name)
					return new Scene(data);
			return default(Scene);
		}

		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { StandIn.QueueLoad(sceneBuildIndex, mode); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { StandIn.QueueLoad(SceneUtility.GetBuildIndexByScenePath(sceneName), mode); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return StandIn.QueueLoad(sceneBuildIndex, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return StandIn.QueueLoad(SceneUtility.GetBuildIndexByScenePath(sceneName), mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { return LoadSceneAsync(sceneName, parameters.loadSceneMode); }

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return StandIn.QueueUnload(GetSceneByBuildIndex(sceneBuildIndex).m_Data); }
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			Scene scene = GetSceneByPath(sceneName);
			if (!scene.IsValid())
				scene = GetSceneByName(sceneName);
			return StandIn.QueueUnload(scene.m_Data);
		}
		public static AsyncOperation UnloadSceneAsync(Scene scene) { return StandIn.QueueUnload(scene.m_Data); }
		public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) { return StandIn.QueueUnload(scene.m_Data); }

		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			// A child object or an invalid scene makes this return without moving anything, where
			// Unity throws an ArgumentException for each.
			if (go.transform.parent != null || scene.m_Data == null)
				return;
			StandIn.RemoveRoot(go);
			StandIn.AddRoot(go, scene.m_Data);
			go.RefreshTree();
		}

		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
		internal static void RaiseUnloaded(Scene scene) { sceneUnloaded?.Invoke(scene); }
	}

	public static class SceneUtility
	{
		public static int GetBuildIndexByScenePath(string scenePath)
		{
			if (string.IsNullOrEmpty(scenePath))
				return -1;
			for (int i = 0; i < StandIn.s_BuildScenes.Count; i++)
			{
				string path = StandIn.s_BuildScenes[i].path;
				if (path == scenePath || System.IO.Path.GetFileNameWithoutExtension(path) == scenePath)
					return i;
			}
			return -1;
		}

		public static string GetScenePathByBuildIndex(int buildIndex)
		{
			return buildIndex >= 0 && buildIndex < StandIn.s_BuildScenes.Count ? StandIn.s_BuildScenes[buildIndex].path : string.Empty;
		}
	}
}

namespace UnityEngine
{
	/// <summary>A loaded scene of the stand-in: its roots and where it came from.</summary>
	internal sealed class SceneData
	{
		static private int s_NextHandle = 1;

		public readonly int handle = s_NextHandle++;
		public string name;
		public string path;
		public int buildIndex;
		public bool loaded;
		public bool unloaded;
		public readonly List<GameObject> roots = new List<GameObject>();
	}
}
