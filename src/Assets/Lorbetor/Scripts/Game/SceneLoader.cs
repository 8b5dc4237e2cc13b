/*
 * Runs scene transitions as a singleton. A load fades to black and replaces the current scene with
 * the loader scene, which shows the loading screen. The target scene is then loaded additively,
 * and its PreloadController is run. The first half of `progress` covers the additive load and the
 * second half covers preloading. Then the loader scene is unloaded and the WillLoad, Finished and
 * Activated messages are sent in order. m_LoadingIdx is not -1 while a load is in progress. During
 * that time PreloadController.Awake does not preload on its own and further LoadScene calls are
 * ignored. All loading routines share m_Routine, so starting one replaces the one before.
 */
using BeauUtil;
using Cooking;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Scripting;
using UnityEngine.Serialization;
using BeauCast;
using BeauRoutine;
using Beaudio;
using Filament.Debugging;
using Lorbetor.Rendering;

namespace Lorbetor {
	[ResourcePrefab("Singletons/SceneLoader")]
	public class SceneLoader : Singleton<SceneLoader> {
		public static class Message {
			/// <summary>
			/// WillLoad is sent before the loader scene replaces the current one. Activated is sent
			/// one frame after Finished and carries the caller's parameter.
			/// </summary>
			public static MsgType<ISceneParameter> WillLoad = MsgType.Declare<ISceneParameter>("SceneLoader.WillLoad").Immediate().Force();
			public static MsgType<ISceneParameter> Activated = MsgType.Declare<ISceneParameter>("SceneLoader.Activated").Immediate().Force();
			public static MsgType Finished = MsgType.Declare("SceneLoader.Finished").Immediate().Force();
		}

		[SerializeField] private SceneLoaderConfig m_Config = null;
		/// <summary>
		/// Length of each fade. Every wait adds 0.05 seconds so the fade can finish before the next
		/// step.
		/// </summary>
		[SerializeField, Range(0,1), FormerlySerializedAs("m_LoadDuration")] private float m_FadeDuration = 0.5f;
		/// <summary>
		/// Share of the progress bar given to the additive scene load; preloading fills the
		/// remaining 0.5.
		/// </summary>
		private const float k_SceneLoadPercent = 0.5f;

		[System.NonSerialized] private int m_LoadingIdx = -1;
		private Messenger m_Messenger;

		private Routine m_Routine;

		private bool m_ResetApp = false;


		public SceneLoaderConfig config { get { return m_Config; } }

		public int loadingIndex { get { return m_LoadingIdx; } internal set { m_LoadingIdx = value; } }
		public float progress { get; private set; }


		protected override void Awake() {
			base.Awake();

			m_Messenger = Messenger.Require(this);
		}

		/// <summary>
		/// Console command, kept from code stripping by Preserve. It flags a reset and loads the
		/// splash. Whichever loading routine runs next clears the flag after its first fade, resets
		/// settings and deletes autosaves once.
		/// </summary>
		[PreserveAttribute]
		[Command("resetapp", "Resets settings and loads starting scene.")]
		static public void ResetApp()
		{
			if (SceneLoader.Exists)
            {
				SceneLoader.I.m_ResetApp = true;
				SceneLoader.I.LoadSplash();
			}
		}

		public void LoadSplash()
        {
			// When the loader scene is build index 0, the splash goes through the regular
			// LoadScene gate with index 2. Otherwise build index 0 is loaded directly by
			// LoadSplashRoutine.
			if (SceneUtility.GetBuildIndexByScenePath(m_Config.loaderScenePath) == 0)
			{
				LoadScene(new SplashScreenParameter(), 2);
				return;
			}

			progress = 0;

			m_Routine.Replace(this, WaitToStopRoutine(LoadSplashRoutine()));
		}

		private IEnumerator LoadSplashRoutine()
        {
			RenderFadePass.Fade(Color.black, m_FadeDuration);
			yield return Routine.WaitRealSeconds(m_FadeDuration + 0.05f);

			if (m_ResetApp && GameSettings.available)
			{
				m_ResetApp = false;
				GameSettings.ResetAll();
				IOUtil.DeleteAutosavesDirectory();
			}

			m_Messenger.Broadcast<ISceneParameter>(SceneLoader.Message.WillLoad, new DefaultFromEditorParameter());
			yield return SceneManager.LoadSceneAsync(0);

			RenderFadePass.Fade(Color.clear, m_FadeDuration);
			yield return Routine.WaitRealSeconds(m_FadeDuration + 0.05f);
		}

		public void LoadMainMenu()
		{
			LoadMainMenu(Algebraic.Option<Campaign>.None, null);
		}

		public void LoadMainMenu(Algebraic.Option<Campaign> inCampaign, ChallengeMetadata inChallenge) {
			LoadScene(new MainMenuSceneParameter(inCampaign, inChallenge), m_Config.mainMenuScenePath);
		}

		/// <summary>
		/// Looks up a build index, trying the cooked form of an uncooked path first and then the
		/// path as given. If neither is in the build settings, it logs a message and returns -1.
		/// </summary>
		private int GetSceneIdx(string inScenePath)
        {
			int sceneIdx = -1;

			if (!CookingUtil.IsCookedPath(inScenePath))
				sceneIdx = SceneUtility.GetBuildIndexByScenePath(CookingUtil.GetCookedPath(inScenePath));

			if (sceneIdx == -1)
				sceneIdx = SceneUtility.GetBuildIndexByScenePath(inScenePath);

			if (sceneIdx != -1)
				return sceneIdx;
			
			Debug.Log("Scene does not exist at " + inScenePath);
			return -1;
		}

		public void LoadScene(ISceneParameter inSceneParam, string inSceneId) {
			LoadScene(inSceneParam, GetSceneIdx(inSceneId));
		}

		public void LoadScene(ISceneParameter inSceneParam, int sceneIdx) {

			if(sceneIdx == -1) {
				Debug.LogWarning("Cannot load scene because it does not exists.");
				return;
			}
			int mainMenu = GetSceneIdx(m_Config.mainMenuScenePath);
			// Only indices from the main menu's index up to the last build scene are accepted, and
			// only while no load is running. A call during a load is dropped without a warning.
			if(sceneIdx >= mainMenu && sceneIdx < SceneManager.sceneCountInBuildSettings && m_LoadingIdx == -1) {
				progress = 0;

				m_LoadingIdx = sceneIdx;

				m_Routine.Replace(this, WaitToStopRoutine(LoadRoutine(inSceneParam)));
			}
		}

		/// <summary>
		/// Waits until the platform is ready and audio has finished loading. It then stops every
		/// BeauRoutine routine so none keeps running across the transition, and runs the load
		/// routine in m_Routine.
		/// </summary>
		private IEnumerator WaitToStopRoutine(IEnumerator inLoadRoutine)
        {
			yield return Platform.Wait();
			yield return AudioEngine.WaitToFinishLoading(true);
			Routine.StopAll();
			m_Routine.Replace(this, inLoadRoutine); 
		}

		private IEnumerator LoadRoutine(ISceneParameter inSceneParam) {
			int loaderSceneIndex = SceneUtility.GetBuildIndexByScenePath(m_Config.loaderScenePath);
			// The fade and the loader-scene swap are skipped when the loader scene is already
			// active.
			if (SceneManager.GetActiveScene().buildIndex != loaderSceneIndex)
			{
				RenderFadePass.Fade(Color.black, m_FadeDuration);
				yield return Routine.WaitRealSeconds(m_FadeDuration + 0.05f);

				m_Messenger.Broadcast<ISceneParameter>(SceneLoader.Message.WillLoad, inSceneParam);
				yield return SceneManager.LoadSceneAsync(loaderSceneIndex);

				RenderFadePass.Fade(Color.clear, m_FadeDuration);
				yield return Routine.WaitRealSeconds(m_FadeDuration + 0.05f);
			}

			if (m_ResetApp && GameSettings.available)
			{
				m_ResetApp = false;
				GameSettings.ResetAll();
				IOUtil.DeleteAutosavesDirectory();
			}

			// Additive, so the loader scene stays visible until the target scene is fully
			// preloaded.
			AsyncOperation op = SceneManager.LoadSceneAsync(m_LoadingIdx, LoadSceneMode.Additive);
			op.allowSceneActivation = true;
			Scene scene = SceneManager.GetSceneByBuildIndex(m_LoadingIdx);
			while (!op.isDone) {
				// Unity reports at most 0.9 until the scene activates, so dividing by 0.9 maps
				// that to a full half. For example, 0.45 becomes 0.5 * 0.5 = 0.25.
				progress = op.progress / 0.9f * k_SceneLoadPercent;
				yield return null;
			}

			PreloadController preloadController = scene.FindObject<PreloadController>(true);
			if (preloadController) {
				
				Future<bool> future = preloadController.Preload();
				float preloaderPercent = 1 - k_SceneLoadPercent; // the rest of the done %
				
				while (!future.IsDone()) {
					yield return null;
					// For example, preload progress 0.5 gives 0.5 + 0.5 * 0.5 = 0.75. The Min
					// keeps the value at or below 1.
					progress = Mathf.Min(k_SceneLoadPercent + preloaderPercent * future.GetProgress(), 1);
				}
			}

			progress = 1;

			RenderFadePass.Fade(Color.black, m_FadeDuration);
			yield return m_FadeDuration + 0.05f;
			// The target scene becomes active before the loader scene is unloaded, so there is
			// always an active scene.
			SceneManager.SetActiveScene(scene);

			// Unload the loader scene
			yield return SceneManager.UnloadSceneAsync(loaderSceneIndex);

			m_Messenger.Broadcast(SceneLoader.Message.Finished);
			// Clearing the index here lets the next LoadScene call through and makes loadingIndex
			// -1 again for PreloadController and WaitForLoad.
			m_LoadingIdx = -1;
			progress = 0;

			yield return Routine.WaitFrames(1);

			if (inSceneParam != null) {
				m_Messenger.Broadcast<ISceneParameter>(SceneLoader.Message.Activated, inSceneParam);
			} else {
				m_Messenger.Broadcast<ISceneParameter>(SceneLoader.Message.Activated, new DefaultFromEditorParameter());
			}

			
			// The fade back in is delayed 0.05 seconds, so it starts after the Activated handlers
			// have run.
			Routine.StartCall(() => { RenderFadePass.Fade(Color.clear, m_FadeDuration); }).DelayBy(0.05f);
		}

		/// <summary>
		/// When no SceneLoader load is running, waits for the current PreloadController to reach
		/// Loaded, as happens when a scene is opened directly. Otherwise it waits for the Finished
		/// message.
		/// </summary>
		public IEnumerator WaitForLoad() {
			yield return Platform.Wait();
			yield return AudioEngine.WaitToFinishLoading(true);
			if (loadingIndex == -1) {
				PreloadController preloadCntrllr = PreloadController.current;
				while (preloadCntrllr.state != PreloadController.State.Loaded) {
					yield return null;
				}
			} else {
				yield return Messenger.Root.WaitFor(SceneLoader.Message.Finished);
			}
		}
	}

	/// <summary>
	/// Parameter for loading a challenge scene, with its campaign and challenge metadata.
	/// </summary>
	[System.Serializable]
	public struct ChallengeSceneParameter : ISceneParameter {
		public Campaign campaign;
		public ChallengeMetadata challenge;

		public ChallengeSceneParameter(Campaign campaign, ChallengeMetadata challenge) {
			this.campaign = campaign;
			this.challenge = challenge;
		}
	}

	/// <summary>
	/// Parameter for the main menu. The campaign is optional and the challenge may be null, as in
	/// the no-argument LoadMainMenu.
	/// </summary>
	public struct MainMenuSceneParameter : ISceneParameter {
		public Algebraic.Option<Campaign> campaign;
		public ChallengeMetadata challenge;

		public MainMenuSceneParameter(Algebraic.Option<Campaign> campaign, ChallengeMetadata challenge) {
			this.campaign = campaign;
			this.challenge = challenge;
		}
	}

    /// <summary>
    /// Parameter for the sandbox scene, built from an entry in the progression config's sandbox
    /// list.
    /// </summary>
    public struct SandboxSceneParameter : ISceneParameter
    {
		public ChallengeMetadata challengeMetadata;

		public SandboxSceneParameter(ChallengeMetadata challengeMetadata) {
			this.challengeMetadata = challengeMetadata;
		}
	}
}
