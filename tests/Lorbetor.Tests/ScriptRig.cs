/*
 * These helpers work the microcontroller's script UI with clicks and keys, as the player does.
 * ShowProperties comes first, since it returns the PropertyScriptHub that LoadScript, AssignPort
 * and NewScript take. ScriptPath reads the script's file from the part's properties rather than
 * from the UI. SetLive and StepUntil run frames with short sleeps in between, so the script
 * threads get wall-clock time. On timeout, the console text goes into the exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
	/// <summary>Drives the scripting objects of the sandbox's desktop screen as the player does: the microcontroller's properties, the console, the prompts.</summary>
	static public class ScriptRig
	{
		/// <summary>
		/// Opens the properties tab with its toggle in the tab bar and picks the microcontroller in its list of parts:
		/// returns the script hub control that shows its script and ports.
		/// </summary>
		static public PropertyScriptHub ShowProperties(Part inMicrocontroller)
		{
			PropertiesTabUI tab = PlayerManager.desktopPlayer.UI.propertiesUI;
			LiveRig.OpenTab(tab);
			// The list item whose part is the microcontroller is checked. First throws if that
			// part is not listed.
			LiveRig.Check(tab.GetComponentInChildren<ConfigurablePartListUI>().items.First((i) => i.part == inMicrocontroller).toggle);
			return tab.GetComponentInChildren<PropertyScriptHub>();
		}

		/// <summary>Picks a script file with the load button and the system's file dialog.</summary>
		static public void LoadScript(PropertyScriptHub inControl, string inPath)
		{
			// The dialog's answer is set before the click, so the dialog returns inPath without
			// any input.
			Crosstales.FB.FileBrowser.Instance.AnswerWith(inPath);
			ChallengeRun.Click(inControl.transform.Find("Script/LoadFile"));
			StandIn.Step(3);
		}

		/// <summary>Links a port (of the control's page, from 0) to a part: the port's assign button, then a click on the part (the mouse over it: the hand hovers it).</summary>
		static public Transform AssignPort(PropertyScriptHub inControl, int inField, Part inPart)
		{
			// Ports are found by name, Port followed by the index.
			Transform port = inControl.transform.Find("Ports/Port" + inField);
			ChallengeRun.Click(port.Find("Assign"));
			StandIn.Step(2);
			PlayerRun.Point(PlayerManager.desktopPlayer, inPart.interactable);
			PlayerRun.Tap(KeyCode.Mouse0);
			StandIn.Step(2);
			return port;
		}

		/// <summary>Makes a new script from the template with the new template button and the name panel; returns its file.</summary>
		static public string NewScript(PropertyScriptHub inControl, Part inMicrocontroller, string inName)
		{
			ChallengeRun.Click(inControl.transform.Find("Script/NewTemplate"));
			// The panel is read right after the click that opens it, and it is used once the
			// frames have run.
			NameConfirmationPanel panel = ConfirmPanelGetter.currentNamePanel;
			StandIn.Step(30);
			ChallengeRun.Click(panel.transform.Find("Field"));
			BuildRun.Keys(inName);
			ChallengeRun.Click(panel.transform.Find("Yes"));
			StandIn.Step(30);
			// The path is read from the part's properties, so it is null if no script was set.
			return ScriptPath(inMicrocontroller);
		}

		/// <summary>The file of the script the microcontroller runs, or null.</summary>
		static public string ScriptPath(Part inMicrocontroller)
		{
			ScriptHubData data = inMicrocontroller.properties.Get<ScriptHubData>(ScriptHubPropertiesData.scriptHubDataKey).Value;
			// Null when the script data holds no location.
			return data.scriptData.scriptPath.TryGetValue(out ScriptLocation location) ? location.FullPath() : null;
		}

		/// <summary>Presses play or stop, and waits (letting the scripts' threads work) until the change is done.</summary>
		static public void SetLive(bool inLive)
		{
			BottomBarUI bar = PlayerManager.desktopPlayer.UI.bottomBar;
			ChallengeRun.Click((inLive ? bar.playButton : bar.stopButton).selectable);
			// Stepping stops once live mode matches, and three more frames let the change settle.
			StepUntil(() => Playspace.liveMode == inLive);
			StandIn.Step(3);
		}

		/// <summary>Opens the script console with its toggle.</summary>
		static public void OpenConsole()
		{
			LiveRig.Check(PlayerManager.desktopPlayer.UI.transform.Find("ConsoleToggle"));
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
			// The Stopwatch measures wall time, so the limit is 10 real seconds, not a frame
			// count. Each 2 ms sleep gives the script threads time between frames.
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
