/*
 * Checks microcontroller scripting end to end in a sandbox session. Each test builds a robot with
 * the BuildRun helpers, writes Python into the script files that the properties hub creates, and
 * assigns ports. It then switches live mode on and steps frames until the console text or the
 * runtime's state meets a condition before asserting. ScriptingRuntime.I is shared by every test,
 * so each test force-quits all scripts in its finally block. Script files are written and ports
 * assigned while in build mode, before SetLive(true) starts a run.
 */
using System.IO;
using System.Linq;
using Algebraic;
using robocode;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class ScriptTests
	{
		/// <summary>A motor turning a wheel, with a microcontroller and an accelerometer welded on.</summary>
		static private Robot BuildScriptedCar(out Part outMicrocontroller, out Part outMotor, out Part outSensor)
		{
			// The motor is placed first and every other part is attached to it, so all of them
			// join one robot, which is returned through the motor. Each Attach pairs a socket
			// number on the motor with one on the new part.
			outMotor = BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor");
			BuildRun.Attach(outMotor, 0, "Block", 1);
			outMicrocontroller = BuildRun.Attach(outMotor, 2, "Microcontroller", 3);
			outSensor = BuildRun.Attach(outMotor, 4, "Accelerometer", 0);
			BuildRun.ClickAway();
			return outMotor.robot;
		}

		/// <summary>
		/// Sets the motor's signal and prints the acceleration's y, rounded to one decimal, only
		/// once: the done flag keeps later loop passes from repeating them. The loop checks
		/// is_quitting and calls lorbetor.sleep each pass, so the script keeps running until live
		/// mode ends. Ports are numbered from 1 here, while AssignPort below counts from 0, so
		/// port(1) is the hub's port 0.
		/// </summary>
		private const string DriveScript =
@"import lorbetor

motor = lorbetor.port(1)
sensor = lorbetor.port(2)
done = False
while not lorbetor.is_quitting():
    acceleration = sensor.readout('acceleration')
    if acceleration is not None and not done:
        motor.set_signal(0, 0.5)
        print('up', round(acceleration.y, 1))
        done = True
    lorbetor.sleep()
";

		[Fact]
		public void ScriptsWrittenInTheHubShowASyntaxErrorAndDriveAMotorOnAPortPrintingASensorsReading()
		{
			LiveRig.OpenSandbox();
			try
			{
				Robot robot = BuildScriptedCar(out Part micro, out Part motor, out Part sensor);
				PropertyScriptHub hub = ScriptRig.ShowProperties(micro);
				// NewScript returns the path of the file it created, which holds the runtime's
				// template until it is overwritten here.
				string drive = ScriptRig.NewScript(hub, micro, "drive");
				Assert.Equal(ScriptingRuntime.I.config.templateContents, File.ReadAllText(drive));
				File.WriteAllText(drive, DriveScript);
				// The unclosed parenthesis keeps this script from compiling, so the first live run
				// must print a SyntaxError in the console.
				File.WriteAllText(ScriptRig.NewScript(hub, micro, "broken"), "import lorbetor\nprint('broken'\n");
				ScriptRig.OpenConsole();

				ScriptRig.SetLive(true);
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("SyntaxError"));
				// Live mode is left before LoadScript swaps the hub over to the drive script.
				ScriptRig.SetLive(false);

				ScriptRig.LoadScript(hub, drive);
				// Both paths go through GetFullPath, so a relative and an absolute form of the
				// same file still compare equal.
				Assert.Equal(Path.GetFullPath(drive), Path.GetFullPath(ScriptRig.ScriptPath(micro)));
				ScriptRig.AssignPort(hub, 0, motor);
				ScriptRig.AssignPort(hub, 1, sensor);
				// each port's label, number (its cover's, once linked) and linked part, the ports' page and the script preview's name and code
				// each in a place of their own; the console, showing the error, clear of the preview
				DesktopUI screen = PlayerManager.desktopPlayer.UI;
				LayoutTests.AssertTextsApart(screen);
				// The counter still reads 1 for the single SyntaxError from the earlier run, after
				// live mode has ended.
				Assert.Equal("1", screen.transform.Find("Console/ErrorCounter").GetComponent<TMPro.TMP_Text>().text);
				Assert.False(LayoutTests.ScreenBox(screen.transform.Find("Console")).Overlaps(LayoutTests.ScreenBox(screen.transform.Find("ScriptPreview/Panel"))));
				ScriptRig.SetLive(true);
				// The live joint of the robot's motor joint; its target angular velocity changes
				// only once the script's set_signal reaches it.
				ConfigurableJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;
				// Waits for both the print (an acceleration whose y rounds to 9.8) and the axle's
				// target velocity to change.
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("up 9.8") && axle.targetAngularVelocity.x != 0);

				// Only the magnitude is checked, to 3 decimals: 90 * Deg2Rad is about 1.5708.
				Assert.Equal(90 * Mathf.Deg2Rad, Mathf.Abs(axle.targetAngularVelocity.x), 3);
				// the script rewritten to nap in a sleep that Python does not interrupt, and the sandbox left for the menu, live: its
				// robot's script ends with it
				ScriptRig.SetLive(false);
				// time.sleep blocks inside Python, so the script never reaches a point where it
				// could check is_quitting; leaving the sandbox must end it anyway.
				File.WriteAllText(drive, "import time\nprint('nap')\ntime.sleep(4)\n");
				ScriptRig.SetLive(true);
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("nap"));
				InventoryRun.LeaveSandbox();
				// Checked straight after LeaveSandbox returns, with no further frames stepped.
				Assert.False(ScriptingRuntime.I.hasRunningScripts);
			}
			finally
			{
				// Runs even when an assertion fails, so no script keeps running into the next test
				// through the shared runtime.
				ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}

		/// <summary>A robot of the given microcontrollers, taken from the inventory and welded in a row.</summary>
		static private Part[] BuildBrains(int inCount)
		{
			// The first microcontroller is placed and each later one is attached to the one before
			// it, giving a chain: with a count of 3, [1] sits on [0] and [2] sits on [1]. A count
			// of 0 places nothing and returns an empty array.
			Part[] micros = new Part[inCount];
			for (int i = 0; i < inCount; i++)
				micros[i] = i == 0 ? BuildRun.Place("Microcontroller", new Vector3(0, 1, 0)) : BuildRun.Attach(micros[i - 1], 0, "Microcontroller", 1);
			BuildRun.ClickAway();
			return micros;
		}

		/// <summary>Gives the microcontroller a new script of the given text, as the player writes it from the template.</summary>
		static private void Program(Part inMicrocontroller, string inName, string inCode)
		{
			// The hub is shown and a script is created from the template; the template text is
			// then overwritten with the given code.
			File.WriteAllText(ScriptRig.NewScript(ScriptRig.ShowProperties(inMicrocontroller), inMicrocontroller, inName), inCode);
		}

		[Fact]
		public void ScriptErrorShowsInTheConsoleAndStopsTheScript()
		{
			LiveRig.OpenSandbox();
			try
			{
				Part micro = BuildBrains(1)[0];
				// The print comes before the raise, so the output starts with the print's line and
				// then the traceback, as asserted further down.
				Program(micro, "jam", "import lorbetor\nprint('jamming')\nlorbetor.sleep()\nraise ValueError('wheel jammed')\n");
				ScriptRig.OpenConsole();
				// a press on the console's blank top row keeps the part selected behind it
				Transform console = Object.FindObjectOfType<ConsoleUI>().transform;
				BuildRun.Select(micro);
				// Puts the pointer 20 pixels in from the console rect's max corner, on its top
				// row, and steps once so that the position counts before the tap.
				Input.mousePosition = BuildRun.ScreenPoint(console, ((RectTransform) console).rect.max - new Vector2(20, 20));
				StandIn.Step();
				PlayerRun.Tap(KeyCode.Mouse0);
				Assert.True(micro.isSelected);
				// its options named in a row of their own, each lit while on (all but pause on error at first)
				string[] options = { "Pause", "Prints", "Errors", "ClearOnPlay" };
				// An option counts as lit only when its toggle graphic's alpha is exactly 1.
				System.Func<string, bool> lit = (option) => console.Find(option).GetComponent<UnityEngine.UI.Toggle>().graphic.canvasRenderer.GetAlpha() == 1;
				Assert.Equal(new[] { "Pause on error", "Prints", "Errors", "Clear on play" }, options.Select((o) => console.Find(o + "/Label").GetComponent<TMPro.TMP_Text>().text));
				// Where keeps the array's order, so only Pause, which starts off, is dropped.
				Assert.Equal(new[] { "Prints", "Errors", "ClearOnPlay" }, options.Where(lit));
				LayoutTests.AssertTextsApart(console);
				// paused on error, the error hard-pauses the game and opens the closed console, whose header's button resumes
				ChallengeRun.Click(console.Find("Pause"));
				Assert.True(lit("Pause"));
				// Closes the console before Play, so the error itself has to reopen it.
				ChallengeRun.Click(PlayerManager.desktopPlayer.UI.transform.Find("ConsoleToggle"));
				ScriptRig.SetLive(true);

				// Waits for both the scripts to stop and the error's text to reach the console.
				ScriptRig.StepUntil(() => !RobotManager.I.scriptManager.scriptsActive && ScriptRig.ConsoleText().Contains("ValueError: wheel jammed"));

				Assert.True(Playspace.IsHardPaused && console.gameObject.activeSelf && console.Find("PauseHeader").gameObject.activeSelf);
				ChallengeRun.Click(console.Find("PauseHeader/Resume"));
				Assert.False(Playspace.paused || console.Find("PauseHeader").gameObject.activeSelf);
				// Error lines are wrapped in a rich-text colour tag.
				Assert.Contains("<#ff0000>Traceback", ScriptRig.ConsoleText());
				Assert.Equal("1", console.Find("ErrorCounter").GetComponent<TMPro.TextMeshProUGUI>().text);
				Assert.False(ScriptingRuntime.I.hasRunningScripts);
				// Live mode stays on even though the failing script has stopped.
				Assert.True(Playspace.liveMode);
				// the errors hidden and shown again with their toggle, then the prints
				ChallengeRun.Click(console.Find("Errors"));
				// Turning Errors off hides the traceback but keeps the print; the next click turns
				// it back on.
				Assert.True(ScriptRig.ConsoleText().Contains("jamming") && !ScriptRig.ConsoleText().Contains("wheel jammed") && !lit("Errors"));
				ChallengeRun.Click(console.Find("Errors"));
				ChallengeRun.Click(console.Find("Prints"));
				Assert.True(!ScriptRig.ConsoleText().Contains("jamming") && ScriptRig.ConsoleText().Contains("wheel jammed"));
				ChallengeRun.Click(console.Find("Prints"));
				Assert.Contains("jamming", ScriptRig.ConsoleText());
				// the output, a line for the print and the error's lines, selected with a click takes no typing; its first line
				// selected with the keys (the caret to its start, Shift and the right arrow over its letters), Control and C copy all
				// but its last letter; with that letter, right-clicked, its menu's Copy copies that line
				string output = ScriptRig.ConsoleText();
				Assert.StartsWith("jamming\n<#ff0000>Traceback", output);
				// The click selects the text, and the backspace that follows must leave it
				// unchanged.
				ChallengeRun.Click(console.Find("Text"));
				BuildRun.Keys("\b");
				Assert.Equal(output, ScriptRig.ConsoleText());
				PlayerRun.Tap(KeyCode.LeftArrow);
				StandIn.PressKey(KeyCode.LeftShift);
				// One Right press per letter of "jammin", six in all, with Shift held.
				foreach (char letter in "jammin")
					PlayerRun.Tap(KeyCode.RightArrow);
				StandIn.PressKey(KeyCode.LeftControl);
				PlayerRun.Tap(KeyCode.C);
				StandIn.ReleaseKey(KeyCode.LeftControl);
				Assert.Equal("jammin", GUIUtility.systemCopyBuffer);
				// A seventh Right, with Shift still held, stretches the selection over "jamming"
				// before the right-click opens the menu.
				PlayerRun.Tap(KeyCode.RightArrow);
				StandIn.ReleaseKey(KeyCode.LeftShift);
				PlayerRun.Tap(KeyCode.Mouse1);
				Assert.True(console.Find("RightClickMenu").gameObject.activeSelf);
				ChallengeRun.Click(console.Find("RightClickMenu/Copy"));
				Assert.Equal("jamming", GUIUtility.systemCopyBuffer);
				Assert.False(console.Find("RightClickMenu").gameObject.activeSelf);
				// with clear on play off (and pause on error), the output stays over Play
				ChallengeRun.Click(console.Find("ClearOnPlay"));
				// The second click turns pause on error off again, so the rerun goes on without
				// pausing.
				ChallengeRun.Click(console.Find("Pause"));
				ScriptRig.SetLive(false);
				ScriptRig.SetLive(true);
				// Two occurrences of "wheel jammed" split the text into 3 pieces, which shows the
				// first run's output was kept.
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Split("wheel jammed").Length == 3);
			}
			finally
			{
				ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}

		[Fact]
		public void LineTypedInTheConsoleIsTheScriptsInput()
		{
			LiveRig.OpenSandbox();
			try
			{
				Part micro = BuildBrains(1)[0];
				// The script reads two lines and then calls sys.exit, which raises SystemExit
				// inside Python.
				Program(micro, "ask", "import sys\nprint('name?')\nprint('hello', input())\nprint('empty', repr(input()))\nsys.exit()\n");
				ScriptRig.OpenConsole();
				// a line typed before Play is not the run's input
				BuildRun.Type(Object.FindObjectOfType<ConsoleUI>().transform.Find("Input"), "early");
				ScriptRig.SetLive(true);
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("name?"));

				// the typed letters go to the line, not to the live mode's hot keys (H hides the screen)
				BuildRun.Type(Object.FindObjectOfType<ConsoleUI>().transform.Find("Input"), "hal");

				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("hello hal"));
				// The interface is still visible, so the h in "hal" did not reach the hide hot
				// key.
				Assert.True(PlayerManager.desktopPlayer.UI.visible);
				// Return on the empty line answers with an empty line; sys.exit() then ends the script quietly
				BuildRun.Type(Object.FindObjectOfType<ConsoleUI>().transform.Find("Input"), "");
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("empty ''") && !ScriptingRuntime.I.hasRunningScripts);
				// The SystemExit that sys.exit raises must leave no trace in the console.
				Assert.DoesNotContain("SystemExit", ScriptRig.ConsoleText());
			}
			finally
			{
				ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}

		[Fact]
		public void LeavingLiveModeStopsEveryScript()
		{
			LiveRig.OpenSandbox();
			try
			{
				Part[] micros = BuildBrains(3);
				// Each microcontroller gets its own script: one sleeps for 60 seconds, one turns
				// off forced closing and waits for is_quitting, then sleeps 0.5 seconds and
				// prints, and one loops forever without checking.
				Program(micros[2], "sleeper", "import lorbetor\nprint('sleeper running')\nlorbetor.sleep(60)\n");
				Program(micros[0], "polite", "import lorbetor, time\nlorbetor.require_force_close(False)\nprint('polite running')\nwhile not lorbetor.is_quitting():\n    lorbetor.sleep()\ntime.sleep(0.5)\nprint('polite done')\n");
				Program(micros[1], "stubborn", "import lorbetor\nprint('stubborn running')\nwhile True:\n    pass\n");
				ScriptRig.OpenConsole();
				ScriptRig.SetLive(true);
				// Waits until all three scripts have printed, so all of them are running before
				// live mode is left.
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("polite running") && ScriptRig.ConsoleText().Contains("stubborn running") && ScriptRig.ConsoleText().Contains("sleeper running"));

				ScriptRig.SetLive(false);

				// Stop waited on the polite one, saying so in the player log
				Assert.Contains(Object.FindObjectsOfType<TMPro.TMP_Text>(), (t) => t.name == "Text" && t.text == "Waiting on the scripts to finish...");
				Assert.False(RobotManager.I.scriptManager.scriptsActive);
				Assert.False(ScriptingRuntime.I.hasRunningScripts);
				// The polite script's last print only reaches the console as further frames are
				// stepped.
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("polite done"));
			}
			finally
			{
				ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}

		/// <summary>Gives the microcontroller a script downloaded with a Steam Workshop robot, as such a robot loads with it.</summary>
		static private void GiveWorkshopScript(Part inMicrocontroller, string inCode)
		{
			// The item id names the workshop scripts folder; CreateDirectory does not fail if the
			// folder already exists.
			const ulong item = 4242;
			Directory.CreateDirectory(SteamWorkshop.GetScriptsFolder(item));
			File.WriteAllText(SteamWorkshop.GetScriptsFolder(item) + "/tank.py", inCode);
			// The hub data points at the file by root, relative path and item id, not by a full
			// path.
			ScriptLocation location = new ScriptLocation() { root = ScriptRootDir.Workshop, relativePath = "tank.py", steamId = item };
			inMicrocontroller.properties.Get<ScriptHubData>(ScriptHubPropertiesData.scriptHubDataKey).Value =
				new ScriptHubData() { scriptData = new ScriptReferenceData(new QuickOption<ScriptLocation>(location)) };
		}

		/// <summary>Presses play: an untrusted script's prompt opens instead.</summary>
		static private ThreeButtonConfirmationPanel PlayAndGetPrompt()
		{
			ChallengeRun.Click(PlayerManager.desktopPlayer.UI.bottomBar.playButton.selectable);
			// Thirty frames give the panel time to open before it is read.
			StandIn.Step(30);
			return ConfirmPanelGetter.currentThreeButtonPanel;
		}

		[Fact]
		public void UntrustedScriptAsksBeforeItRuns()
		{
			LiveRig.OpenSandbox();
			try
			{
				Part micro = BuildBrains(1)[0];
				GiveWorkshopScript(micro, "print('hello from the workshop')\n");
				ScriptRig.OpenConsole();

				ThreeButtonConfirmationPanel prompt = PlayAndGetPrompt();

				Assert.True(prompt.isOpen);
				Assert.Contains("only if you trust its author", prompt.transform.Find("Title").GetComponent<TMPro.TextMeshProUGUI>().text);
				// Until the prompt is answered, the game stays in build mode and nothing runs.
				Assert.False(Playspace.liveMode);
				Assert.False(ScriptingRuntime.I.hasRunningScripts);

				ChallengeRun.Click(prompt.transform.Find("Confirm"));
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("hello from the workshop"));
				Assert.True(Playspace.liveMode);
			}
			finally
			{
				ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}

		[Fact]
		public void RefusedUntrustedScriptStaysInBuildModeAndATrustedOneIsNotAskedAgain()
		{
			LiveRig.OpenSandbox();
			try
			{
				Part micro = BuildBrains(1)[0];
				GiveWorkshopScript(micro, "print('tank ready')\n");
				ScriptRig.OpenConsole();

				// The first prompt is refused; the Step lets it close before the checks.
				ChallengeRun.Click(PlayAndGetPrompt().transform.Find("Cancel"));
				StandIn.Step(30);
				Assert.False(Playspace.liveMode);
				Assert.False(ScriptingRuntime.I.hasRunningScripts);

				// A refused script prompts again at the next Play.
				ThreeButtonConfirmationPanel prompt = PlayAndGetPrompt();
				ChallengeRun.Click(prompt.transform.Find("Confirm"));
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("tank ready") && !prompt.isOpen);
				ScriptRig.SetLive(false);

				// Once confirmed, the script no longer prompts, and Play goes straight to live
				// mode.
				Assert.False(PlayAndGetPrompt().isOpen);
				ScriptRig.StepUntil(() => Playspace.liveMode);
			}
			finally
			{
				ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}

		[Fact]
		public void ControllableAssignedToAPortIsLinkedToTheMicrocontroller()
		{
			LiveRig.OpenSandbox();
			Part motor = BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor");
			Part micro = BuildRun.Attach(motor, 2, "Microcontroller", 3);
			BuildRun.ClickAway();
			Robot robot = motor.robot;
			// a pick begun and left with Escape ends, and opens no pause menu
			PropertyScriptHub hub = ScriptRig.ShowProperties(micro);
			ChallengeRun.Click(hub.transform.Find("Ports/Port0/Assign"));
			StandIn.Step(2);
			// Escape during a pick must end the pick without opening the pause menu.
			PlayerRun.Tap(KeyCode.Escape);
			StandIn.Step(2);
			Assert.False(hub.transform.Find("Ports/Port0/AssigningCover").gameObject.activeSelf || Playspace.paused);
			Transform port = ScriptRig.AssignPort(hub, 0, motor);

			Assert.True(robot.TryGetPartLink(micro.runtimeId, out var links));
			// Links are stored by port number, which starts at 1, so port 0's part sits at index
			// 1.
			Assert.Equal(motor.runtimeId, links[1]);
			Assert.Equal(motor.properties.Get<string>("name").Value, port.Find("Controllable").GetComponent<TMPro.TMP_Text>().text);
			ScriptHubLinkRenderer link = Assert.Single(Object.FindObjectsOfType<ScriptHubLinkRenderer>());
			LineRenderer line = link.GetComponent<LineRenderer>();
			Assert.Equal(micro.worldCenter, line.GetPosition(0));
			Assert.Equal(motor.worldCenter, line.GetPosition(1));
			// The link's label shows the port's number, 1 for port 0.
			Assert.Equal("1", link.transform.Find("Port").GetComponent<TMPro.TMP_Text>().text);

			// a pick ended by a click on a part's row in the tab's list links that part; meanwhile the rest of the screen (its Undo)
			// takes no click, and the microcontroller's own row picks nothing; a pick begun on another port ends the first one's wait
			ChallengeRun.Click(hub.transform.Find("Ports/Port0/Assign"));
			StandIn.Step(2);
			// Starting a pick on port 1 ends port 0's wait, as the covers show.
			ChallengeRun.Click(hub.transform.Find("Ports/Port1/Assign"));
			StandIn.Step(2);
			Assert.False(port.Find("AssigningCover").gameObject.activeSelf);
			Assert.True(hub.transform.Find("Ports/Port1/AssigningCover").gameObject.activeSelf);
			// This click on Undo while picking must change nothing.
			BuildRun.Click(PlayerManager.desktopPlayer.UI.bottomBar, "Undo");
			ConfigurablePartListUI parts = PlayerManager.desktopPlayer.UI.propertiesUI.GetComponentInChildren<ConfigurablePartListUI>();
			// A click on the microcontroller's own row picks nothing; the motor's row then goes to
			// port 1, at index 2.
			LiveRig.Click(parts.items.First((i) => i.part == micro).toggle);
			LiveRig.Click(parts.items.First((i) => i.part == motor).toggle);
			StandIn.Step(2);
			Assert.True(robot.TryGetPartLink(micro.runtimeId, out links));
			// One part may sit on two ports: the motor stays on port 0 and is now on port 1 as
			// well.
			Assert.Equal(new uint[] { motor.runtimeId, motor.runtimeId }, new[] { links[1], links[2] });
		}
	}
}
