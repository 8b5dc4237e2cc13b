/*
 * Holds scene-loading entry points meant to be called from UI or scene events. The sandbox trigger
 * loads the first sandbox listed in the progression config and does nothing if the list is null or
 * empty. The scene trigger loads a fixed path with no parameter, or asks for the main menu by
 * broadcasting a command.
 */
using UnityEngine;
using TMPro;
using BeauUtil;
using BeauRoutine;
using BeauCast;
using System.Linq;

namespace Lorbetor
{
	public class LoadSandboxTrigger : MonoBehaviour
	{
		static public void Load()
		{
			var sandboxes = Singleton<ProgressionManager>.I.progressionConfig.sandboxes;
			if (sandboxes?.Any() == true)
				Singleton<SceneLoader>.I.LoadScene(new SandboxSceneParameter(sandboxes[0]), sandboxes[0].scene.relativePath);
		}

		public void LoadSandbox()
		{
			Load();
		}
	}

	public class LoadSceneTrigger : MonoBehaviour
	{
		[SerializeField] ScenePath m_ScenePath;

		public void LoadScene()
		{
			// A null parameter makes SceneLoader broadcast a DefaultFromEditorParameter when it
			// sends Activated.
			Singleton<SceneLoader>.I.LoadScene(null, m_ScenePath.relativePath);
		}
		public void LoadMainMenuFromChallenge()
		{
			// Broadcasts a command on the root messenger rather than calling SceneLoader directly,
			// so whoever handles that message decides how to leave the challenge.
			Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_LoadMainMenu);
		}
	}
}
