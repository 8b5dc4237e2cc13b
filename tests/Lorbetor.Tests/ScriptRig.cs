using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Lorbetor.Host;
using robocode;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Lorbetor.Tests
{
	/// <summary>Drives the workshop's scripting objects as the player does: the microcontroller's properties, the console, the prompts.</summary>
	static public class ScriptRig
	{
		/// <summary>
		/// The workshop with the players in it (the desktop player active, with the screen's transmitter bar and controls),
		/// loaded from the main menu: its ChallengeManager activates the player once the scene is loaded.
		/// </summary>
		static public RobotManager WorkshopWithPlayers()
		{
			GameRun.BootToMainMenu();
			Action<Scene> workshop = Scenes.For(Scenes.WorkshopScenePath);
			StandIn.RegisterScene(Scenes.WorkshopScenePath, (scene) =>
			{
				workshop(scene);
				Scenes.BuildControlsUI(Scenes.BuildPlayers().GetComponentInChildren<DesktopPlayer>(true));
			});
			SceneLoader.I.LoadScene(new SandboxSceneParameter(Resources.Load<ChallengeMetadata>("Challenges/Workshop")), Scenes.WorkshopScenePath);
			GameRun.StepUntil(() => SceneManager.GetActiveScene().path == Scenes.WorkshopScenePath && SceneLoader.I.loadingIndex == -1 && PlayerManager.activePlayer != null);
			StandIn.Step(5);
			return RobotManager.I;
		}

		/// <summary>Picks the robot up by the given part and puts it down, as a hand does: it becomes the robot being built.</summary>
		static public void PutDown(Part inPart)
		{
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			inPart.attachThrowable.ForceAttach(hand);
			hand.DetachObject(inPart.robot.gameObject);
			StandIn.Step(3);
		}

		/// <summary>Shows the microcontroller in the properties tab's script hub control, as the tab does when the part is selected.</summary>
		static public PropertyScriptHub ShowProperties(Part inMicrocontroller)
		{
			PropertyScriptHub control = Object.FindObjectOfType<PropertyScriptHub>();
			control.RecievePart(inMicrocontroller);
			control.properties = new PropertyArray<ScriptHubData>(inMicrocontroller.properties.Get<ScriptHubData>(ScriptHubPropertiesData.scriptHubDataKey));
			return control;
		}

		/// <summary>Makes a new script from the template with the new template button and the name panel; returns its file.</summary>
		static public string NewScript(PropertyScriptHub inControl, Part inMicrocontroller, string inName)
		{
			ChallengeRun.Click(inControl.transform.Find("Script/NewTemplate"));
			NameConfirmationPanel panel = ConfirmPanelGetter.currentNamePanel;
			StandIn.Step(30);
			panel.transform.Find("Field").GetComponent<TMP_InputField>().text = inName;
			ChallengeRun.Click(panel.transform.Find("Yes"));
			StandIn.Step(30);
			return ScriptPath(inMicrocontroller);
		}

		/// <summary>The file of the script the microcontroller runs, or null.</summary>
		static public string ScriptPath(Part inMicrocontroller)
		{
			ScriptHubData data = inMicrocontroller.properties.Get<ScriptHubData>(ScriptHubPropertiesData.scriptHubDataKey).Value;
			return data.scriptData.scriptPath.TryGetValue(out ScriptLocation location) ? location.FullPath() : null;
		}

		/// <summary>Presses play or stop, and waits (letting the scripts' threads work) until the change is done.</summary>
		static public void SetLive(bool inLive)
		{
			Object.FindObjectOfType<SetLiveMode>().SetMode(inLive);
			StepUntil(() => Playspace.liveMode == inLive);
			StandIn.Step(3);
		}

		/// <summary>Opens the script console, as its toggle does.</summary>
		static public void OpenConsole()
		{
			Object.FindObjectOfType<ConsoleUI>(true).gameObject.SetActive(true);
		}

		/// <summary>The console's text.</summary>
		static public string ConsoleText()
		{
			return Object.FindObjectOfType<ConsoleUI>(true).transform.Find("Text").GetComponent<TMP_InputField>().text;
		}

		/// <summary>Runs frames, letting the scripts' threads work between them, until the condition holds; fails after 10 seconds.</summary>
		static public void StepUntil(Func<bool> inCondition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!inCondition())
			{
				if (watch.Elapsed.TotalSeconds > 10)
					throw new TimeoutException("condition not reached; console: " + ConsoleText());
				StandIn.Step();
				Thread.Sleep(2);
			}
		}
	}
}
