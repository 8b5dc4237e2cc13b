/*
 * Stores the loader and main-menu scene paths and a list of scene paths that SceneLoader resolves
 * to build indices. The list is wrapped in a ReadOnlyCollection on first access and cached. The
 * wrapper does not copy the array, so later changes to the array show through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BeauUtil;
using UnityEngine;

namespace Lorbetor {
	public class SceneLoaderConfig : ScriptableObject {
		[SerializeField, ReadOnly] private string m_LoaderScenePath;
		[SerializeField, ReadOnly] private string m_MainMenuScenePath;
		[SerializeField, ReadOnly] private string[] m_ScenePaths;

		private ReadOnlyCollection<string> m_ScenePathsRO;

		public string loaderScenePath { get { return m_LoaderScenePath; } }
		public string mainMenuScenePath { get { return m_MainMenuScenePath; } }
		public IReadOnlyList<string> scenePaths { get { return m_ScenePathsRO ?? (m_ScenePathsRO = new ReadOnlyCollection<string>(m_ScenePaths)); } }
	}
}
