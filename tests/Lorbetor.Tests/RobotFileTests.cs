/*
 * Saves, loads, lists, deletes, exports and autosaves robots through the desktop robot browser,
 * and checks the files behind them. BuildRobot makes one robot that uses each saved feature: a
 * group, a port link, a key binding and paint. A save and load can then be compared field by
 * field, and byte for byte with a second save. The other tests work the browser's list: its order,
 * search, source filters, overwrite and delete confirmations, and what stays after a restart with
 * the same data root.
 */
using System.IO;
using System.Linq;
using Lorbetor.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	public class RobotFileTests
	{
		/// <summary>
		/// A block with a motor, a microcontroller and a paintable beam snapped on; the block and motor grouped (selected,
		/// then the right-click menu), the microcontroller's port 1 linked to the motor (its properties), the keyboard
		/// transmitter with the motor bound to a key (the controls tab), the beam painted red (the paint tool).
		/// </summary>
		static private Robot BuildRobot(out Part outMotor, out Part outBeam)
		{
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Part motor = BuildRun.Place("DCMotor", new Vector3(2, 1, 2), "dc motor");
			Part micro = BuildRun.Place("Microcontroller", new Vector3(-2, 1, 2));
			Part beam = BuildRun.Place("Beam", new Vector3(0, 3, 2));
			BuildRun.Drag(motor, 1, block, 0);
			BuildRun.Drag(micro, 4, block, 1);
			// The last Drag returns the robot that holds all four parts once they are joined.
			Robot robot = BuildRun.Drag(beam, 2, block, 2);

			BuildRun.Select(block, motor);
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.GroupSelection);
			// Clicking away clears the selection, so the following steps start with nothing
			// selected.
			BuildRun.ClickAway();
			// Index 0 picks the microcontroller's port 1, which is read back after loading as
			// links[1].
			ScriptRig.AssignPort(ScriptRig.ShowProperties(micro), 0, motor);
			LiveRig.Bind(KeyCode.U, 0, motor);
			BuildRun.Paint(beam, Color.red);
			outMotor = motor;
			outBeam = beam;
			return robot;
		}

		[Fact]
		public void RobotsSavedInTheBrowserAreLoadedDeletedAndStillListedAfterARestart()
		{
			// A fresh data root lets the second LoadSandbox on it act as a restart that reads back
			// the same files.
			string root = GameRun.NewDataRoot();
			PartsUI ui = InventoryRun.LoadSandbox(root);
			Transform themes = InventoryRun.OpenPaintThemes();
			InventoryRun.Press(themes, "NewTheme");
			InventoryRun.Press(themes, "EditThemeName");
			InventoryRun.Edit(InventoryRun.Field(themes, "Name"), "Racing");
			InventoryRun.OpenTab("InventoryTab");
			Part block = InventoryRun.PlacePart(ui, "Block");
			RobotSaveLoadUI browser = BuildRun.OpenRobotBrowser();
			Assert.True(browser.gameObject.activeInHierarchy);
			Assert.False(BuildRun.Find<Button>(browser, "Save").interactable);
			BuildRun.SaveAs(browser, "Rover");
			// the robot changed with the browser closed: its panel covers the build view
			ChallengeRun.Click(BuildRun.Find<Toggle>(PlayerManager.desktopPlayer.UI, "RobotBrowserToggle"));
			BuildRun.Drag(BuildRun.Place("Beam", new Vector3(-3, 1, 2)), 1, block, 1);
			browser = BuildRun.OpenRobotBrowser();
			foreach (string robot in new[] { "Ant", "Bee", "Cat" })
				BuildRun.SaveAs(browser, robot);
			BuildRun.Click(browser, "Clear");
			// The list shows the newest first: the last three saves in reverse order, then Rover,
			// then the shipped TwoBlocks.
			Assert.Equal(new[] { "Cat", "Bee", "Ant", "Rover", "TwoBlocks" }, browser.GetComponentInChildren<FileBrowser>().items.Select((i) => i.fileName));

			// the robot picked in the list (the last of the page's four rows) and loaded comes back as it was saved
			BuildRun.Select(browser, "Rover");
			// Loading closes the browser. The build robot is Rover's single block, without the
			// beam added after Rover was saved.
			BuildRun.Click(browser, "Load", 30);
			Assert.False(browser.gameObject.activeInHierarchy);
			Assert.Equal("Block", Assert.Single(RobotManager.I.buildRobot.parts).metadata.id);

			browser = BuildRun.OpenRobotBrowser();
			BuildRun.Click(BuildRun.Select(browser, "Ant"), "Delete");
			// The file goes only after the confirm panel's Yes.
			BuildRun.Click(ConfirmPanelGetter.current, "Yes");
			Assert.Equal(new[] { "Cat", "Bee", "Rover", "TwoBlocks" }, browser.GetComponentInChildren<FileBrowser>().items.Select((i) => i.fileName));

			// after a restart, loaded with the paint tab open, its theme is listed there
			InventoryRun.LoadSandbox(root);
			themes = InventoryRun.OpenPaintThemes();
			browser = BuildRun.OpenRobotBrowser();
			Assert.Equal(new[] { "Cat", "Bee", "Rover", "TwoBlocks" }, browser.GetComponentInChildren<FileBrowser>().items.Select((i) => i.fileName));
			BuildRun.Select(browser, "Rover");
			BuildRun.Click(browser, "Load", 30);
			// The Racing theme made at the start is listed after Default once the robot is loaded.
			Assert.Equal(new[] { "Default", "Racing" }, themes.GetComponentsInChildren<PaintThemeItem>().Select((t) => t.FileName));
		}

		[Fact]
		public void RobotSavedInTheBrowserLoadsBackEqual()
		{
			RobotManager manager = BuildRun.Workshop();
			BuildRobot(out Part motor, out Part beam);
			RobotSaveLoadUI browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Rover");
			string path = IOUtil.GetRobotPath("Rover");
			Assert.True(File.Exists(path));

			// its row marks it scripted, as it holds a microcontroller
			Assert.True(BuildRun.Select(browser, "Rover").isScripted);
			BuildRun.Click(browser, "Load", 30);

			// Loading replaces the build robot. There is one robot only, it is buildRobot, and it
			// is named after the file.
			Robot robot = Assert.Single(manager.robots);
			Assert.Same(robot, manager.buildRobot);
			Assert.Equal("Rover", manager.buildRobotName);
			Assert.Equal(new[] { "Block", "DCMotor", "Microcontroller", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			// The joint list starts with a motor joint, and the rest are welds.
			Assert.Equal(new[] { JointType.Motor, JointType.Weld, JointType.Weld, JointType.Weld, JointType.Weld }, robot.buildJoints.Select((j) => j.jointType));
			// The group's parts are sorted by their place in the robot before the compare, so the
			// group's own order does not matter.
			Assert.Equal(new[] { robot.parts[0], robot.parts[1] }, Assert.Single(robot.groups).parts.OrderBy(robot.parts.IndexOf));
			// The link is looked up through the loaded parts' runtime ids, not those of the parts
			// built before saving.
			Assert.True(robot.TryGetPartLink(robot.parts[2].runtimeId, out var links));
			Assert.Equal(robot.parts[1].runtimeId, links[1]);
			Assert.Equal(TransmitterID.Keyboard, Assert.Single(manager.transmitterManager.transmitters).id);
			Assert.Equal(TransmitterID.Keyboard, Assert.Single(robot.parts[1].controllable.data.signals).transmitterID);
			Assert.Equal(Color.red, robot.parts[3].material.GetColor(1));

			// loading closed the browser
			browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Rover2");
			// Saving the loaded robot again under another name gives the same bytes, so the round
			// trip lost or changed nothing.
			Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(IOUtil.GetRobotPath("Rover2")));
		}

		[Fact]
		public void RobotBrowserListsSearchesSortsOverwritesAndDeletesRobots()
		{
			BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			RobotSaveLoadUI browser = BuildRun.OpenRobotBrowser();
			FileBrowser files = browser.GetComponentInChildren<FileBrowser>(true);
			KeyboardField name = browser.GetComponentInChildren<KeyboardField>(true);
			BuildRun.SaveAs(browser, "Rover");
			// the description keeps its typed letters from the hot keys (H would hide the screen)
			TMPro.TMP_InputField description = BuildRun.Find<TMPro.TMP_InputField>(browser, "Description");
			BuildRun.Type(description, "h");
			Assert.Equal("h", description.text);
			Assert.True(PlayerManager.desktopPlayer.UI.visible);
			BuildRun.SaveAs(browser, "Ant");
			BuildRun.Click(browser, "Clear");

			// newest first, then by name either way; the sort menu's label names the order in words, clear of the orders' buttons
			TMPro.TMP_Text order = BuildRun.Find<TMPro.TMP_Text>(browser, "Selected");
			// The sort label reads Newest before any order is picked.
			Assert.Equal("Newest", order.text);
			Assert.Equal(new[] { "Ant", "Rover", "TwoBlocks" }, files.items.Select((i) => i.fileName));
			// Clicking AplhaIncreasing sorts the list TwoBlocks, Rover, Ant, and the label reads Z
			// to A.
			ChallengeRun.Click(BuildRun.Find<Toggle>(browser, "AplhaIncreasing"));
			StandIn.Step(2);
			Assert.Equal(new[] { "TwoBlocks", "Rover", "Ant" }, files.items.Select((i) => i.fileName));
			Assert.Equal("Z to A", order.text);
			// Each toggle's rect is shifted by its screen offset from the label into the label's
			// space. None of them may overlap the label.
			Assert.DoesNotContain(order.transform.parent.GetComponentsInChildren<Toggle>(), (t) =>
			{
				Rect option = ((RectTransform) t.transform).rect;
				option.position += BuildRun.ScreenPoint(t) - BuildRun.ScreenPoint(order);
				return order.rectTransform.rect.Overlaps(option);
			});
			// one order ticked at a time: a second click on the ticked one keeps it
			Toggle[] orders = order.transform.parent.GetComponentsInChildren<Toggle>();
			ChallengeRun.Click(BuildRun.Find<Toggle>(browser, "AplhaDecreasing"));
			StandIn.Step(2);
			Assert.Equal(new[] { "Ant", "Rover", "TwoBlocks" }, files.items.Select((i) => i.fileName));
			Assert.Equal(new[] { "AplhaDecreasing" }, orders.Where((t) => t.isOn).Select((t) => t.name));
			// A second click on the ticked AplhaDecreasing leaves it ticked and the order
			// unchanged, so the toggles do not all go off.
			ChallengeRun.Click(BuildRun.Find<Toggle>(browser, "AplhaDecreasing"));
			StandIn.Step(2);
			Assert.Equal(new[] { "AplhaDecreasing" }, orders.Where((t) => t.isOn).Select((t) => t.name));
			Assert.Equal(new[] { "Ant", "Rover", "TwoBlocks" }, files.items.Select((i) => i.fileName));

			// typing a name that no file has searches for it
			BuildRun.Type(name, "ro");
			Assert.Equal(new[] { "Rover" }, files.items.Select((i) => i.fileName));
			// each source filter, lit while ticked, reloads the list, the search kept: prebuilt only lists none (the shipped robot
			// is no match), with mine too the player's match, mine only the same, the Workshop only none (nothing subscribed); all
			// on or none on, every robot
			string[] sources = { "Workshop", "Mine", "Prebuilt" };
			void Filter(params string[] inSources) { foreach (string source in inSources) ChallengeRun.Click(BuildRun.Find<Toggle>(browser, source)); }
			// A source counts as lit when its graphic's canvas alpha is exactly 1. Lit sources are
			// listed in the order of the sources array.
			System.Func<string[]> lit = () => sources.Where((s) => BuildRun.Find<Toggle>(browser, s).graphic.canvasRenderer.GetAlpha() == 1).ToArray();
			Assert.Empty(lit());
			Filter("Prebuilt");
			Assert.Empty(files.items);
			Assert.Equal(new[] { "Prebuilt" }, lit());
			Filter("Mine");
			Assert.Equal(new[] { "Rover" }, files.items.Select((i) => i.fileName));
			// A second click on Prebuilt unticks it, leaving only Mine.
			Filter("Prebuilt");
			Assert.Equal(new[] { "Rover" }, files.items.Select((i) => i.fileName));
			Assert.Equal(new[] { "Mine" }, lit());
			Filter("Mine", "Workshop");
			Assert.Empty(files.items);
			Assert.Equal(new[] { "Workshop" }, lit());
			BuildRun.Click(browser, "Clear");
			Assert.Empty(files.items);
			// With Workshop still ticked, adding Mine and Prebuilt lights all three and lists
			// every robot.
			Filter("Mine", "Prebuilt");
			Assert.Equal(new[] { "Ant", "Rover", "TwoBlocks" }, files.items.Select((i) => i.fileName));
			Assert.Equal(sources, lit());
			Filter("Prebuilt", "Workshop");
			Assert.Equal(new[] { "Ant", "Rover" }, files.items.Select((i) => i.fileName));
			// Unticking Mine leaves none on, which also lists every robot.
			Filter("Mine");
			Assert.Equal(new[] { "Ant", "Rover", "TwoBlocks" }, files.items.Select((i) => i.fileName));
			Assert.Empty(lit());
			// a name typed keeps the filter ticked: the Workshop only, none
			Filter("Workshop");
			BuildRun.Type(name, "ro");
			Assert.Empty(files.items);
			// Unticking Workshop and clearing the name restore the full list for the steps below.
			Filter("Workshop");
			BuildRun.Click(browser, "Clear");

			// the selected robot is overwritten once the popup is confirmed (the robot changed with the browser closed)
			ChallengeRun.Click(BuildRun.Find<Toggle>(PlayerManager.desktopPlayer.UI, "RobotBrowserToggle"));
			BuildRun.Drag(BuildRun.Place("Block", new Vector3(-0.5f, 1, 3)), 0, block, 1);
			browser = BuildRun.OpenRobotBrowser();
			BuildRun.Select(browser, "Rover");
			// With a saved robot selected, the Save button is hidden.
			Assert.False(BuildRun.Find<Button>(browser, "Save").gameObject.activeSelf);
			// the selected robot's name, part count and the robots' folder each in a place of their own
			LayoutTests.AssertTextsApart(browser);
			BuildRun.Click(browser, "Overwrite");
			OverwritePopup popup = browser.GetComponentInChildren<OverwritePopup>(true);
			// The overwrite happens only after the popup's Yes. The file read back holds the two
			// blocks built now.
			BuildRun.Click(popup, "Yes", 30);
			RobotData saved = null;
			Assert.True(BeauData.Serializer.ReadFile(ref saved, IOUtil.GetRobotPath("Rover")));
			Assert.Equal(2, saved.parts.Count);

			// deleting asks first
			FileItem ant = BuildRun.Select(browser, "Ant");
			BuildRun.Click(ant, "Delete");
			Assert.True(File.Exists(IOUtil.GetRobotPath("Ant")));
			BuildRun.Click(ConfirmPanelGetter.current, "Yes");
			Assert.False(File.Exists(IOUtil.GetRobotPath("Ant")));
			// Deleting removes the robot file and also its metadata file beside it, found by
			// changing the extension.
			Assert.False(File.Exists(Path.ChangeExtension(IOUtil.GetRobotPath("Ant"), IOUtil.RobotMetaExt)));
			Assert.Equal(new[] { "Rover", "TwoBlocks" }, files.items.Select((i) => i.fileName));
		}

		[Fact]
		public void RobotExportedAsAPackageImportsBack()
		{
			BuildRun.Workshop();
			LiveTests.ClickDebugSettings("showExportButtons");
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			BuildRun.Drag(BuildRun.Place("Block", new Vector3(-0.5f, 1, 3)), 0, block, 1);
			RobotSaveLoadUI browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Rover");
			byte[] robotFile = File.ReadAllBytes(IOUtil.GetRobotPath("Rover"));

			// its part count counts its two Blocks
			BuildRun.Select(browser, "Rover");
			Assert.Equal("2", BuildRun.Find<TMPro.TMP_Text>(browser, "PartCount").text);
			BuildRun.Click(browser, "Package", 30);
			string package = IOUtil.GetPackagePath("Rover");
			Assert.True(File.Exists(package));

			// deleted in the browser, the robot comes back from its package, picked in the system's dialog that the console's import opens
			BuildRun.Click(BuildRun.Select(browser, "Rover"), "Delete");
			BuildRun.Click(ConfirmPanelGetter.current, "Yes");
			Assert.False(File.Exists(IOUtil.GetRobotPath("Rover")));
			// The file dialog's answer is set to the package path before the console command opens
			// the dialog.
			Crosstales.FB.FileBrowser.Instance.AnswerWith(package);
			DebugConsoleTests.Type("importRobotPackage");
			// The import runs over frames, so the test waits for the robot file to reappear. It
			// then checks the bytes match the file saved before packaging.
			GameRun.StepUntil(() => File.Exists(IOUtil.GetRobotPath("Rover")), 120);
			Assert.Equal(robotFile, File.ReadAllBytes(IOUtil.GetRobotPath("Rover")));

			// given a microcontroller with a script, saved under a dotted name and copied with the Prebuilt button: the copy's
			// microcontroller points at its script's copy beside it
			ChallengeRun.Click(BuildRun.Find<Toggle>(PlayerManager.desktopPlayer.UI, "RobotBrowserToggle"));
			Part micro = BuildRun.Attach(block, 2, "Microcontroller", 4);
			ScriptRig.NewScript(ScriptRig.ShowProperties(micro), micro, "spin");
			browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Bot.v2");
			BuildRun.Select(browser, "Bot.v2");
			BuildRun.Click(browser, "Prebuilt", 30);
			RobotData copy = null;
			// The dotted name is kept whole in the copy's path: Bot.v2 plus the robot extension.
			Assert.True(BeauData.Serializer.ReadFile(ref copy, IOUtil.PrebuiltRobotsDirectory + "/Bot.v2." + IOUtil.RobotExt));
			// The copy's single microcontroller is found through its index list, and its script
			// hub is read from that part's properties.
			ScriptHubData hub = (ScriptHubData) copy.parts[Assert.Single(copy.microcontrollerIndices)].properties.GetProperty(ScriptHubPropertiesData.scriptHubDataKey).ObjectValue;
			Assert.True(hub.scriptData.scriptPath.TryGetValue(out ScriptLocation script));
			Assert.Equal(ScriptRootDir.Prebuilt, script.root);
			Assert.Equal(IOUtil.PrebuiltRobotsDirectory + "/spin.py", script.FullPath());
			Assert.True(File.Exists(script.FullPath()));

			// the robot that the game ships is listed with the prebuilt icon (the copy, which the manifest does not name, is not),
			// and alone in the Prebuilt source; loaded, it is built
			BuildRun.Click(browser, "Clear");
			FileBrowser files = browser.GetComponentInChildren<FileBrowser>();
			// Only TwoBlocks shows the prebuilt icon. The copy does not, although it sits in the
			// prebuilt folder.
			Assert.Equal(new[] { "TwoBlocks" }, files.items.Where((i) => i.m_LorbetorPreBuiltIcon.gameObject.activeSelf).Select((i) => i.fileName));
			ChallengeRun.Click(BuildRun.Find<Toggle>(browser, "Prebuilt"));
			Assert.Equal(new[] { "TwoBlocks" }, files.items.Select((i) => i.fileName));
			BuildRun.Select(browser, "TwoBlocks");
			BuildRun.Click(browser, "Load", 30);
			Assert.Equal(new[] { "Block", "Block" }, RobotManager.I.buildRobot.parts.Select((p) => p.metadata.id));
		}

		[Fact]
		public void BuildIsAutosavedOnLeavingAndComesBackOnReturn()
		{
			BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			BuildRun.Drag(BuildRun.Place("Beam", new Vector3(-1, 1, 3)), 1, block, 1);

			// Broadcasting the load-main-menu command leaves the sandbox, and leaving writes the
			// autosave file named for Sandbox.
			BeauCast.Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_LoadMainMenu);
			GameRun.StepUntil(Game.AtMainMenu);
			Assert.True(File.Exists(IOUtil.GetSteamAutosavePath("Sandbox")));

			// Entering again reads the autosave: the block and beam come back, joined by one build
			// joint.
			RobotManager manager = BuildRun.Enter();
			Robot robot = manager.buildRobot;
			Assert.NotNull(robot);
			Assert.Equal(new[] { "Block", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			Assert.True(Assert.Single(robot.buildJoints).IsPartConnected(robot.parts[1]));
		}

		[Fact]
		public void PartsTheGameNoLongerHasAreLeftOutOfALoadedRobot()
		{
			RobotManager manager = BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			BuildRun.Drag(BuildRun.Place("Block", new Vector3(-0.5f, 1, 3)), 0, block, 1);
			BuildRun.Drag(BuildRun.Place("Beam", new Vector3(0, 3, 3)), 2, block, 2);
			RobotSaveLoadUI browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Rover");

			// a robot file from a version of the game that had a part this one has not
			string path = IOUtil.GetRobotPath("Rover");
			RobotData data = null;
			Assert.True(BeauData.Serializer.ReadFile(ref data, path));
			((PartData) data.parts[1]).hashId = InventoryMetadata.HashOf("RetiredPart");
			Assert.True(IOUtil.SaveData(data, path, BeauData.Serializer.Format.Binary));

			BuildRun.Select(browser, "Rover");
			BuildRun.Click(browser, "Load", 30);

			Robot robot = manager.buildRobot;
			// The unknown part is dropped on loading. The first block and the beam remain, and the
			// one joint left links them.
			Assert.Equal(new[] { "Block", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			BuildJoint joint = Assert.Single(robot.buildJoints);
			Assert.True(joint.IsPartConnected(robot.parts[0]) && joint.IsPartConnected(robot.parts[1]));
		}
	}
}
