using System.Collections.Generic;
using System.Linq;
using BeauRoutine;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>
	/// Opens the inventory's sandbox scene from the main menu, waits for its preload, then activates the player as
	/// a challenge does; and reads and drives the parts inventory as the player sees it.
	/// </summary>
	static public class InventoryRun
	{
		public const string SandboxPath = "Assets/Scenes/InventorySandbox.unity";

		static public PartsUI LoadSandbox()
		{
			GameRun.BootToMainMenu();
			GameSettings.ResetAll();
			Platform.SetMode(PlatformMode.Desktop);
			StandIn.RegisterScene(SandboxPath, Scenes.BuildInventorySandbox);
			SceneManager.LoadScene(SandboxPath);
			GameRun.StepUntil(() => PreloadController.current != null && PreloadController.current.gameObject.scene.path == SandboxPath
				&& PreloadController.current.state == PreloadController.State.Loaded);
			PlayerManager manager = Object.FindObjectOfType<PlayerManager>();
			Routine.Start(manager, PlayerManager.ActivatePlayer());
			GameRun.StepUntil(() => PlayerManager.activePlayer != null, 10);
			StandIn.Step();
			return PlayerManager.desktopPlayer.UI.partsUI;
		}

		/// <summary>Names of the part buttons on the page shown.</summary>
		static public List<string> Shown(PartsUI inUI)
		{
			return inUI.GetComponentsInChildren<PartButton>().Select((b) => b.metadata.id).ToList();
		}

		static public PartButton Button(PartsUI inUI, string inId)
		{
			return inUI.GetComponentsInChildren<PartButton>().First((b) => b.metadata.id == inId);
		}

		static public void SelectCategory(PartsUI inUI, string inName)
		{
			inUI.GetComponentInChildren<CategoryListUI>().items.First((c) => c.databaseNode.data.displayName == inName).selectable.isOn = true;
			StandIn.Step();
		}

		static public TMP_InputField Field(PartsUI inUI, string inName)
		{
			return inUI.GetComponentsInChildren<TMP_InputField>().First((f) => f.name == inName);
		}

		/// <summary>Types a value into a field and leaves it, as the player edits the filter's max cost or mass.</summary>
		static public void Edit(TMP_InputField inField, string inText)
		{
			inField.ActivateInputField();
			inField.text = inText;
			inField.DeactivateInputField();
			StandIn.Step(2);
		}
	
		/// <summary>A left click in the build view: pressed for a frame, then let go.</summary>
		static public void Click()
		{
			PlayerRun.Tap(KeyCode.Mouse0);
			StandIn.Step(2);
		}
	}
}
