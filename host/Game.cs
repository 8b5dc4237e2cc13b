/*
 * Boots the game in a fresh state. It resets StandIn and sets its data root, clears statics that
 * survive from an earlier game in the same process, and makes a persistent object that drives
 * BeauRoutine's manual phase. It then registers all Resources, selects the first language,
 * registers each build-settings scene plus the preview scene, and loads build index 0. The order
 * matters: Assets.Register must run before SceneLoaderConfig or PreviewRenderer can be loaded, and
 * scenes must be registered before LoadScene. AtMainMenu is a check callers can poll after Boot.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Host
{
	/// <summary>Starts Lorbetor as Unity would: its data folder, its Resources, the scenes of its build settings, then build index 0.</summary>
	static public class Game
	{
		static public void Boot(string dataRoot)
		{
			StandIn.Reset();
			StandIn.SetDataRoot(dataRoot);
			// a new process starts with the game's statics fresh; these outlive a game that ends in the same process (tests):
			// the platform is found anew (the headset's, or the desktop: the XR stand-in's setting), nothing is copied, the language is the table's first
			// until the saved settings apply theirs, and the screen fades are clear and unregistered (one the last game ended in the middle of kept its
			// update contract as registered with the dispatcher that the end destroyed, so it never ran again and the dispatcher came late)
			typeof(Platform).GetField("s_Initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			// Each fade pass's private static s_Fade is replaced with a new ScreenFade through
			// reflection.
			foreach (System.Type pass in new[] { typeof(Rendering.RenderFadePass), typeof(Rendering.RenderMaskedFadePass) })
				pass.GetField("s_Fade", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Rendering.ScreenFade());
			// Read after s_Initialized was cleared, so the platform's availability is found again
			// rather than kept from the last game.
			Platform.SetMode(Platform.vrAvailable ? PlatformMode.VR : PlatformMode.Desktop);
			Pasteboard.Set(string.Empty);
			// BeauRoutine's Manual phase, which the game's UI routines that go on while it is paused (tooltips, results) run in, each frame on real time
			GameObject manualPhase = new GameObject("[ManualRoutines]");
			// Kept across scene loads so the manual routines keep running through LoadScene(0) and
			// every later scene change.
			Object.DontDestroyOnLoad(manualPhase);
			manualPhase.AddComponent<ManualRoutines>();
			Assets.Register();
			// Index 0 of the language table, until the saved settings set their own.
			I2.Loc.LocalizationManager.CurrentLanguage = I2.Loc.LocalizationManager.GetAllLanguages()[0];
			SceneLoaderConfig config = Resources.Load<SceneLoaderConfig>("Singletons/SceneLoaderConfig");
			foreach (string path in config.scenePaths)
				StandIn.RegisterScene(path, Scenes.For(path));
			// the robot preview scene, in the build settings for the preview renderer to load beside the playing scene
			StandIn.RegisterScene(Resources.Load<Preview.PreviewRenderer>("Singletons/PreviewRenderer").scenePath, Scenes.BuildPreview);
			SceneManager.LoadScene(0);
		}

		/// <summary>Runs BeauRoutine's Manual phase each frame on real time.</summary>
		private sealed class ManualRoutines : MonoBehaviour
		{
			private void Update()
			{
				// Unscaled time, so these routines keep advancing while Time.timeScale is zero
				// during a pause.
				BeauRoutine.Routine.ManualUpdate(Time.unscaledDeltaTime);
			}
		}

		/// <summary>True once the main menu scene is active and its MainMenuManager holds the parameter it was loaded with.</summary>
		static public bool AtMainMenu()
		{
			Scene active = SceneManager.GetActiveScene();
			// Any other active scene returns false immediately; the config is loaded again on each
			// call.
			if (active.path != Resources.Load<SceneLoaderConfig>("Singletons/SceneLoaderConfig").mainMenuScenePath)
				return false;
			MainMenuManager menu = Object.FindObjectOfType<MainMenuManager>();
			// The menu scene can already be active before its manager holds its parameter, so both
			// the manager and a Some parameter are required.
			return menu != null && menu.sceneParameter.IsSome();
		}
	}
}
