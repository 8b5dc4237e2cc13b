/*
 * These tests check the parts inventory and the desktop screen's tabs through the player's clicks
 * and keys. They cover paging, categories, search and the cost and mass filters, and lock states
 * with their gift and new badges. They also cover placing and throwing away held parts, tooltips,
 * and paint themes made, edited, applied, painted with the tool, saved to the library and loaded
 * back. Each test boots on a data folder of its own. The lock, library and sandbox tests reload
 * one folder to check what was saved. The part lists are compared exactly and in order.
 */
using System.Globalization;
using System.Linq;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.InventoryRun;

namespace Lorbetor.Tests
{
	public class InventoryTests
	{
		/// <summary>A level opened from the main menu's scene list: its inventory lists the parts at once, and a search finds the claw.</summary>
		[Theory]
		[InlineData("Props_Cooked")]
		[InlineData("HumanPark_Cooked")]
		[InlineData("RuleScriptLevel")]
		public void ALevelsInventoryListsItsPartsWhenItOpens(string inLevel)
		{
			GameRun.BootToMainMenu();
			PropsRun.Load(inLevel);
			PartsUI ui = PlayerManager.activePlayer.playerUI.partsUI;
			// Every one of these levels opens on the same first page of four parts.
			Assert.Equal(new[] { "Block", "Beam", "Plate", "Rod" }, Shown(ui));

			Edit(Field(ui, "Search"), "Claw");
			Assert.Equal(new[] { "Claw" }, Shown(ui));
		}

		[Fact]
		public void PartsBrowseByCategoryPageSearchAndFilter()
		{
			PartsUI ui = LoadSandbox();
			Assert.Equal(new[] { "Block", "Beam", "Plate", "Rod" }, Shown(ui));
			// Page one holds four parts out of two pages, and Next shows the second four.
			Assert.Equal("1 / 2", ui.transform.Find("Pages/Controls/PageText").GetComponent<TextMeshProUGUI>().text);
			// the title, the categories' and the filter's flags' names each in a place of their own
			LayoutTests.AssertTextsApart(ui);

			ChallengeRun.Click(ui.transform.Find("Pages/Controls/Next").GetComponent<Button>());
			Assert.Equal(new[] { "Hub", "LightBlock", "HeavyBlock", "Ramp" }, Shown(ui));

			SelectCategory(ui, "Power");
			Assert.Equal(new[] { "Battery" }, Shown(ui));

			// a click in the build view ends the search's edit: H is the hot key that hides the screen again
			ChallengeRun.Click(Field(ui, "Search"));
			// The lower-case "block" still finds Block, LightBlock and HeavyBlock while Power is
			// selected, so search matches across categories and ignores case.
			BuildRun.Keys("block");
			Assert.Equal(new[] { "Block", "LightBlock", "HeavyBlock" }, Shown(ui));
			Click();
			// H toggles the screen only because the view click has ended the field's edit; the
			// second H shows it again for the steps that follow.
			PlayerRun.Tap(KeyCode.H);
			Assert.False(PlayerManager.desktopPlayer.UI.visible);
			PlayerRun.Tap(KeyCode.H);

			// Clearing the search returns to browsing by category. Structure at a max cost of 2
			// drops the Beam, which costs $3 by its tooltip.
			Edit(Field(ui, "Search"), "");
			SelectCategory(ui, "Structure");
			Edit(Field(ui, "MaxCost"), "2");
			Assert.Equal(new[] { "Block", "Plate", "Rod", "Hub" }, Shown(ui));
			// Max mass 0.3 applies together with max cost 2. The page shows LightBlock in Hub's
			// place, and the Beam, of mass 0.2 but cost 3, stays out.
			Edit(Field(ui, "MaxMass"), "0.3");
			Assert.Equal(new[] { "Block", "Plate", "Rod", "LightBlock" }, Shown(ui));
		}
	
		[Fact]
		public void LockedPartShowsLockedThenItsGiftAndNewBadgeUntilSeen()
		{
			PartsUI ui = LoadChallenge();
			SelectCategory(ui, "Cosmetics");
			PartButton hat = Button(ui, "TopHat");
			// A locked part shows its Locked overlay, and its button cannot be pressed.
			Assert.True(hat.transform.Find("Locked").gameObject.activeSelf);
			Assert.False(hat.interactable);

			// the win opens the next group of challenges, and with it the cosmetics: the hat is a gift in the next challenge
			WinFirstChallenge();
			// The same first challenge is played again after the win, and its build phase lists
			// the hat as a gift.
			ChallengeRun.PlayToBuildPhase(ChallengeRun.FirstDelivery);
			ui = PlayerManager.activePlayer.playerUI.partsUI;
			SelectCategory(ui, "Cosmetics");
			hat = Button(ui, "TopHat");
			Assert.False(hat.transform.Find("Locked").gameObject.activeSelf);
			Assert.True(hat.transform.Find("Badge/Gift").gameObject.activeSelf);

			ChallengeRun.Click(hat);
			// Clicking the gift claims it. The state must turn Owned within 60 steps, and one more
			// step lets the New badge appear.
			GameRun.StepUntil(() => InventoryManager.I.partsLockStateTable.GetState(hat.metadata) == LockState.Owned, 60);
			StandIn.Step();
			Assert.True(hat.transform.Find("Badge/New").gameObject.activeSelf);

			SelectCategory(ui, "Structure");
			// Switching to another category moves the hat from Owned to Unlocked.
			Assert.Equal(LockState.Unlocked, InventoryManager.I.partsLockStateTable.GetState(hat.metadata));
			SelectCategory(ui, "Cosmetics");
			GameObject seen = hat.transform.Find("Badge/New").gameObject;
			// the badge hides with its animation, a frame or two after the page shows the hat
			GameRun.StepUntil(() => !seen.activeSelf, 10);
			Assert.False(seen.activeSelf);
		}
	
		[Fact]
		public void PartTakenFromInventoryIsPlacedOnClick()
		{
			PartsUI ui = LoadSandbox();
			ChallengeRun.Click(Button(ui, "Beam"));
			StandIn.Step(2);
			// Clicking a part button makes a held robot of just that part and switches to the
			// place tool.
			Assert.IsType<PlaceTool>(PlayerManager.desktopPlayer.tool);
			Robot robot = Assert.Single(RobotManager.I.robots);
			Assert.True(robot.isHeld);
			Assert.Equal("Beam", Assert.Single(robot.parts).metadata.id);

			// The view click places the held robot: the same robot, no longer held, and the grab
			// tool back.
			Click();
			Assert.False(robot.isHeld);
			Assert.Same(robot, Assert.Single(RobotManager.I.robots));
			Assert.IsType<GrabTool>(PlayerManager.desktopPlayer.tool);
		}

		[Fact]
		public void PaintTabAndConstructsPageOpenFromTheTabBar()
		{
			PartsUI ui = LoadSandbox();
			Part plate = PlacePart(ui, "Plate");

			// the paint tab takes the inventory's place; a new theme applied to the selected plate paints it
			Transform themes = OpenPaintThemes();
			Assert.False(ui.gameObject.activeInHierarchy);
			Press(themes, "NewTheme");
			PickColor(themes.Find("PrimaryColor"), Color.green);
			BuildRun.Select(plate);
			Press(themes, "ApplyThemeToSelection");
			// The theme applied is the first user theme. GetColor(1) is the primary slot, the same
			// slot that PrimaryColor writes into colorSlots[1].
			Assert.Equal(RobotManager.I.paintThemeManager.userPaintThemes[0].themeGuid, plate.paintThemeId);
			Assert.Equal(Color.green, plate.material.GetColor(1));

			// the constructs page takes the paint tab's place; the construct picked there is placed as its robot
			OpenTab("ConstructsTab");
			Assert.False(themes.gameObject.activeInHierarchy);
			// m_Title is private and is read through ChallengeRun.Field.
			Assert.Equal("All Constructs", ChallengeRun.Field<TMPro.TextMeshProUGUI>(PlayerManager.desktopPlayer.UI.constructsUI, "m_Title").text);
			ConstructButton pair = PlayerManager.desktopPlayer.UI.constructsUI.GetComponentsInChildren<ConstructButton>().First((b) => b.metadata.id == "Pair");
			Assert.Equal("Pair", pair.tooltip.title);
			// the motor construct's tooltip reads its motor's mass and cost
			ConstructButton motor = PlayerManager.desktopPlayer.UI.constructsUI.GetComponentsInChildren<ConstructButton>().First((b) => b.metadata.id == "Motor");
			Input.mousePosition = BuildRun.ScreenPoint(motor);
			// Thirty steps of hovering open the tooltip.
			StandIn.Step(30);
			TooltipUI tooltip = PlayerManager.desktopPlayer.hand.tooltipUI;
			Assert.True(tooltip.isOpen);
			Assert.Equal("$5", Text(tooltip, "Holder/Stats/Cost/Value"));
			// The Motor construct shows a cost of $5 and a mass of 0.5. The mass is parsed with
			// the invariant culture, so the check does not depend on the machine's decimal
			// separator.
			Assert.Equal(0.5f, float.Parse(Text(tooltip, "Holder/Stats/Mass/Value"), CultureInfo.InvariantCulture));
			LayoutTests.AssertTextsApart(tooltip);
			// a left hand transmitter picked for the constructs, its hand's tab on, which a click leaves on: the badge's tooltip names it
			Transform picker = PlayerManager.desktopPlayer.UI.constructsUI.transform.Find("TransmitterPicker");
			LiveRig.Click(picker.Find("Left1"));
			LiveRig.Click(picker.Find("LeftHand"));
			Assert.True(picker.Find("LeftHand").GetComponent<Toggle>().isOn);
			Input.mousePosition = BuildRun.ScreenPoint(motor.transform.Find("Transmitter"));
			StandIn.Step(30);
			Assert.Equal("Left hand transmitter", Text(tooltip, "Holder/Title"));
			Assert.StartsWith("The construct's parts are driven", Text(tooltip, "Holder/Description"));
			ChallengeRun.Click(pair);
			StandIn.Step(2);
			Assert.IsType<PlaceTool>(PlayerManager.desktopPlayer.tool);
			Robot robot = RobotManager.I.robots.Last();
			// Pair is one held robot of a Block and a Beam. After the click, the scene's parts
			// sort to Beam, Block and Plate, counting the plate placed earlier.
			Assert.Equal(new[] { "Block", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			Click();
			Assert.False(robot.isHeld);
			Assert.Equal(new[] { "Beam", "Block", "Plate" }, RobotManager.I.robots.SelectMany((r) => r.parts).Select((p) => p.metadata.id).OrderBy((id) => id));
		}

		[Fact]
		public void PartTakenFromInventoryIsThrownAwayOnRightClick()
		{
			PartsUI ui = LoadSandbox();
			ChallengeRun.Click(Button(ui, "Block"));
			StandIn.Step(2);
			// The held block is the only robot; a right click removes it and brings the grab tool
			// back.
			Assert.Single(RobotManager.I.robots);

			PlayerRun.Tap(KeyCode.Mouse1);
			StandIn.Step(2);
			Assert.Empty(RobotManager.I.robots);
			Assert.IsType<GrabTool>(PlayerManager.desktopPlayer.tool);

			// with a robot built, a part cancelled by a right click or Escape is thrown away too, the built robot untouched
			Robot built = PlacePart(ui, "Beam").robot;
			// Each cancel key is tried on a fresh held block, and each time only the built
			// one-beam robot remains.
			foreach (KeyCode cancel in new[] { KeyCode.Mouse1, KeyCode.Escape })
			{
				ChallengeRun.Click(Button(ui, "Block"));
				StandIn.Step(2);
				PlayerRun.Tap(cancel);
				StandIn.Step(10);
				Assert.Same(built, Assert.Single(RobotManager.I.robots));
				Assert.Equal("Beam", Assert.Single(built.parts).metadata.id);
			}
		}
	
		[Fact]
		public void PartTooltipShowsNameCostAndMass()
		{
			PartsUI ui = LoadSandbox();
			Input.mousePosition = BuildRun.ScreenPoint(Button(ui, "Beam"));
			StandIn.Step(30);

			TooltipUI tooltip = PlayerManager.desktopPlayer.hand.tooltipUI;
			Assert.True(tooltip.isOpen);
			Assert.Equal("Beam", Text(tooltip, "Holder/Title"));
			Assert.Equal("$3", Text(tooltip, "Holder/Stats/Cost/Value"));
			// The Beam's $3 at $1 per unit goes with its 3 x 1 x 1 size: three units at a dollar
			// each.
			Assert.Equal("$1 per unit", Text(tooltip, "Holder/Stats/CostPerUnit"));
			Assert.True(tooltip.transform.Find("Holder/Stats/CostPerUnit").gameObject.activeInHierarchy);
			Assert.Equal(0.2f, float.Parse(Text(tooltip, "Holder/Stats/Mass/Value"), CultureInfo.InvariantCulture));
			Assert.Equal("3 x 1 x 1", Text(tooltip, "Holder/Stats/Size/Value"));
			// The icon holder has exactly one child.
			Assert.Equal(1, tooltip.transform.Find("Holder/Icon").childCount);

			// a part that is not resized shows no cost per unit, the Beam's not left over
			Input.mousePosition = BuildRun.ScreenPoint(Button(ui, "Block"));
			StandIn.Step(30);
			Assert.Equal("Block", Text(tooltip, "Holder/Title"));
			Assert.False(tooltip.transform.Find("Holder/Stats/CostPerUnit").gameObject.activeInHierarchy);
		}

		[Fact]
		public void PaintThemesAreMadeRenamedColouredDuplicatedAndDeleted()
		{
			LoadSandbox();
			Transform themes = OpenPaintThemes();
			PaintThemeManager paint = RobotManager.I.paintThemeManager;

			Press(themes, "NewTheme");
			// A new theme is the only user theme and starts with the name New Theme.
			PaintTheme theme = Assert.Single(paint.userPaintThemes);
			Assert.Equal("New Theme", theme.themeName);
			// each theme's row shows its name beside its colours
			LayoutTests.AssertTextsApart(themes);

			Press(themes, "EditThemeName");
			// Edit leaves the field with Return, which commits the name to the theme.
			Edit(Field(themes, "Name"), "Racing");
			Assert.Equal("Racing", theme.themeName);

			PickColor(themes.Find("PrimaryColor"), Color.red);
			PickColor(themes.Find("TertiaryColor"), Color.blue);
			// PrimaryColor writes colour slot 1 and TertiaryColor writes slot 3.
			Assert.Equal(Color.red, theme.definition.colorSlots[1].Color);
			Assert.Equal(Color.blue, theme.definition.colorSlots[3].Color);
			// its texture picked with its texture toggle, then undone and redone
			string plain = theme.themePatternId;
			ChallengeRun.Click(themes.Find("Texture"));
			ChallengeRun.Click(themes.parent.Find("TexturePicker").GetComponentsInChildren<ThemeTextureItem>().First((t) => t.PatternId == "Stripes"));
			Assert.Equal("Stripes", theme.themePatternId);
			// The Stripes pick survives an undo followed by its redo.
			foreach (string step in new[] { "Undo", "Redo" })
				BuildRun.Click(PlayerManager.desktopPlayer.UI.bottomBar, step);
			Assert.Equal("Stripes", theme.themePatternId);
			Assert.NotEqual(plain, theme.themePatternId);

			Press(themes, "DuplicateTheme");
			PaintTheme copy = paint.userPaintThemes[1];
			// The copy takes its source's name with " (1)" added and the source's colours, but
			// gets a new guid.
			Assert.Equal("Racing (1)", copy.themeName);
			Assert.Equal(Color.red, copy.definition.colorSlots[1].Color);
			Assert.NotEqual(theme.themeGuid, copy.themeGuid);

			// the delete question shows no theme box, neither the single theme's nor the overwrite question's old and new ones;
			// its question, helper text and button label each in a place of their own
			Press(themes, "DeleteTheme");
			StandIn.Step(20);
			PaintThemeConfirmationPanel question = ConfirmPanelGetter.currentPaintThemePanel;
			Assert.Empty(question.GetComponentsInChildren<PaintThemeItem>());
			LayoutTests.AssertTextsApart(question);
			Press(question.transform, "RedConfirm");
			// After the delete, the rows list Default and Racing. Default is not among the user
			// themes, and Racing is now the only one.
			Assert.Equal(new[] { "Default", "Racing" }, themes.GetComponentsInChildren<PaintThemeItem>().Select((t) => t.FileName));
			Assert.Same(theme, Assert.Single(paint.userPaintThemes));

			// one row is selected, its frame lit, and a click on a row edits its theme at once, on the selected one too
			StandIn.Step(20);
			foreach (string name in new[] { "Default", "Racing", "Racing" })
			{
				ChallengeRun.Click(themes.GetComponentsInChildren<PaintThemeItem>().First((t) => t.FileName == name));
				// The selected row is the one whose toggle graphic has alpha 1. Racing is clicked
				// twice to check that a click on the already selected row still loads it into the
				// Name field.
				Assert.Equal(name, Assert.Single(themes.GetComponentsInChildren<PaintThemeItem>(), (t) => t.GetComponent<Toggle>().graphic.canvasRenderer.GetAlpha() == 1).FileName);
				Assert.Equal(name, Field(themes, "Name").text);
			}

			// a row past those the list shows is under the buttons below it, until the wheel over the list scrolls it up into it,
			// however far it turns no further than the last row
			for (int i = 0; i < 3; i++)
				Press(themes, "NewTheme");
			// Three more themes give more rows than the list shows, and rows holds them in list
			// order.
			PaintThemeItem[] rows = themes.GetComponentsInChildren<PaintThemeItem>();
			ChallengeRun.Click(rows[0]);
			// A wheel of -20, far more than the list's length, is applied for one step and then
			// cleared. The last row must then be in view and accept the click.
			Input.mouseScrollDelta = new Vector2(0, -20);
			StandIn.Step();
			Input.mouseScrollDelta = Vector2.zero;
			ChallengeRun.Click(rows[rows.Length - 1]);
			Assert.Equal(rows[rows.Length - 1].FileName, Field(themes, "Name").text);

			// a drag that begins on a row scrolls its list and picks nothing, though it ends back over that row
			Vector2 from = BuildRun.ScreenPoint(rows[rows.Length - 2]);
			// The drag goes 30 pixels down and comes back to its start before release.
			BuildRun.DragMouse(from, from + new Vector2(0, -30), from);
			Assert.Equal(rows[rows.Length - 1].FileName, Field(themes, "Name").text);

			// the list scrolled to its end, its new themes deleted, the rows left come back into it: a click on the first edits it
			for (int i = 0; i < 3; i++)
			{
				Press(themes, "DeleteTheme");
				StandIn.Step(20);
				Press(ConfirmPanelGetter.currentPaintThemePanel.transform, "RedConfirm");
				StandIn.Step(20);
			}
			// With the three new themes deleted, Default is in view again and takes a click.
			ChallengeRun.Click(themes.GetComponentsInChildren<PaintThemeItem>().First((t) => t.FileName == "Default"));
			Assert.Equal("Default", Field(themes, "Name").text);
		}

		[Fact]
		public void PaintThemeIsAppliedToSelectedParts()
		{
			PartsUI ui = LoadSandbox();
			Part block = PlacePart(ui, "Plate");
			Part rod = PlacePart(ui, "Rod");
			Transform themes = OpenPaintThemes();
			Press(themes, "NewTheme");
			PickColor(themes.Find("PrimaryColor"), Color.green);
			PaintTheme theme = RobotManager.I.paintThemeManager.userPaintThemes[0];

			BuildRun.Select(block);
			Press(themes, "ApplyThemeToSelection");
			Assert.Equal(theme.themeGuid, block.paintThemeId);
			Assert.Equal(Color.green, block.material.GetColor(1));
			Assert.NotEqual(Color.green, rod.material.GetColor(1));

			Press(themes, "RemoveThemesFromPartSelection");
			Assert.Empty(block.paintThemeId);
			Assert.NotEqual(Color.green, block.material.GetColor(1));
		}

		[Fact]
		public void PaintToolFillsTheClickedPartWithTheVertexColour()
		{
			PartsUI ui = LoadSandbox();
			Part block = PlacePart(ui, "Plate");
			// This is slot 0's colour, which vertex fill must leave as it is.
			Color baseColor = block.material.GetColor(0);
			Transform themes = OpenPaintThemes();
			Transform modes = themes.parent.Find("PaintModes");
			Press(themes, "NewTheme");
			PickColor(themes.Find("PrimaryColor"), Color.red);
			PaintThemeManager paint = RobotManager.I.paintThemeManager;
			PaintTheme edited = paint.userPaintThemes[0];

			// the roller's and the spawn theme's Theme buttons each open a picker of their own, with their theme selected; a
			// theme picked there becomes theirs and shows on the button, and the theme being edited keeps its colours
			foreach (string button in new[] { "PaintModes/Theme", "SpawnTheme/Theme" })
			{
				// theirs reads the current theme of whichever button is being tested, so the
				// checks after a pick see the new value.
				System.Func<PaintTheme> theirs = button == "SpawnTheme/Theme" ? () => paint.ActiveSpawnPartTheme : () => paint.ActivePaintToolRollerTheme;
				Toggle toggle = themes.parent.Find(button).GetComponent<Toggle>();
				ChallengeRun.Click(toggle);
				StandIn.Step();
				ThemePickerUI picker = Assert.Single(themes.parent.GetComponentsInChildren<ThemePickerUI>());
				Assert.Equal(theirs().themeGuid, Assert.Single(picker.GetComponentsInChildren<PaintThemeItem>(), (t) => t.GetComponent<Toggle>().isOn).ThemeId);
				Assert.Equal(Color.red, edited.definition.colorSlots[1].Color);
				// Any built-in theme other than the current one is taken, so the pick is a real
				// change.
				PaintThemeItem builtIn = picker.transform.Find("BuiltIn").GetComponentsInChildren<PaintThemeItem>().First((t) => t.ThemeId != theirs().themeGuid);
				ChallengeRun.Click(builtIn);
				StandIn.Step(2);
				Assert.Equal(builtIn.ThemeId, theirs().themeGuid);
				Assert.Equal(builtIn.ThemeId, themes.parent.Find(button + "/Preview").GetComponent<PaintThemeItem>().ThemeId);
				Assert.Equal(Color.red, edited.definition.colorSlots[1].Color);
				// the button's press opens it still, with its toggle on and the picked theme alone selected; a press elsewhere closes it
				ChallengeRun.Click(toggle);
				StandIn.Step();
				Assert.True(picker.isActiveAndEnabled && toggle.isOn);
				Assert.Equal(builtIn.ThemeId, Assert.Single(picker.GetComponentsInChildren<PaintThemeItem>(), (t) => t.GetComponent<Toggle>().isOn).ThemeId);
				Click();
				// A click in the build view closes the picker and turns its toggle off.
				Assert.False(picker.isActiveAndEnabled || toggle.isOn);
			}
			ChallengeRun.Click(modes.Find("VertexFill").GetComponent<Toggle>());
			PickColor(modes.Find("Color"), Color.yellow);

			ChallengeRun.Click(PlayerManager.desktopPlayer.UI.GetComponentsInChildren<DesktopToolItem>().First((t) => t.toolType == DesktopTool.ToolType.Paint).selectable);
			StandIn.Step();
			Assert.IsType<PaintTool>(PlayerManager.desktopPlayer.tool);
			PlayerRun.Point(PlayerManager.desktopPlayer, block.interactable);
			PlayerRun.Tap(KeyCode.Mouse0);

			// Vertex fill paints slots 1 to 5 yellow and leaves slot 0 alone, recording one colour
			// override per painted slot, five in all.
			for (int slot = 1; slot <= 5; slot++)
				Assert.Equal(Color.yellow, block.material.GetColor(slot));
			Assert.Equal(baseColor, block.material.GetColor(0));
			Assert.Equal(5, block.materialOverrideData.ColorOverrides.Count);
		}

		[Fact]
		public void PaintThemeSavedToTheLibraryIsLoadedBackNextTime()
		{
			string dataRoot = GameRun.NewDataRoot();
			// The data folder is kept so that the later LoadSandbox on it finds the saved file.
			LoadSandbox(dataRoot);
			Transform themes = OpenPaintThemes();
			Press(themes, "NewTheme");
			Press(themes, "EditThemeName");
			Edit(Field(themes, "Name"), "Racing");
			PickColor(themes.Find("PrimaryColor"), Color.red);

			// the save question shows the theme's own box, filled with it; the press on Save closes the open library
			Toggle load = themes.Find("LoadTheme").GetComponent<Toggle>();
			PaintSavedThemeLibraryUI library = PlayerManager.desktopPlayer.UI.GetComponentInChildren<PaintSavedThemeLibraryUI>(true);
			ChallengeRun.Click(load);
			StandIn.Step(5);
			// the pause menu's options, opened and left, keep the screen's paint theme question
			ChallengeRun.Press(KeyCode.BackQuote);
			// BackQuote opened the pause menu. Options and Back return to it, and Resume closes
			// it, all before the save.
			ChallengeRun.Click(ChallengeRun.ButtonNamed("OptionsButton"));
			ChallengeRun.Click(ChallengeRun.ButtonNamed("BackButton"));
			ChallengeRun.Click(ChallengeRun.ButtonNamed("ResumeButton"));
			Press(themes, "SaveTheme");
			StandIn.Step(20);
			// Pressing Save closes the library that was opened before the pause menu.
			Assert.False(library.isActiveAndEnabled);
			PaintThemeConfirmationPanel question = ConfirmPanelGetter.currentPaintThemePanel;
			Assert.Equal("Racing", Assert.Single(question.GetComponentsInChildren<PaintThemeItem>()).FileName);
			Press(question.transform, "GreenConfirm");
			// The green confirm writes the file at IOUtil's paint theme path for the name.
			Assert.True(System.IO.File.Exists(IOUtil.GetPaintThemePath("Racing")));
			StandIn.Step(20);

			// opened again, the saved theme's row asks before it deletes, the library open through the question; a press in the view closes it
			ChallengeRun.Click(load);
			StandIn.Step(5);
			Press(library.GetComponentInChildren<PaintThemeItem>().transform, "DeleteTheme");
			StandIn.Step(20);
			Assert.Equal(new[] { "Delete this saved theme?", "Delete" }, ShownTexts(question));
			Press(question.transform, "Cancel");
			StandIn.Step(20);
			// Cancel on the delete question goes back to the library, which is still open.
			Assert.True(library.isActiveAndEnabled);
			Click();
			Assert.False(library.isActiveAndEnabled);

			// saved again in blue, it asks before it saves over the saved theme, showing only the new and the old one; Cancel keeps the old
			PickColor(themes.Find("PrimaryColor"), Color.blue);
			Press(themes, "SaveTheme");
			StandIn.Step(20);
			PaintThemeItem[] shown = question.GetComponentsInChildren<PaintThemeItem>();
			// The save-over question shows a blue NewTheme and a red OldTheme, both named Racing,
			// with the two names and Overwrite as its texts.
			Assert.Equal(new[] { "NewTheme", "OldTheme" }, shown.Select((t) => t.name));
			Assert.Equal(new[] { "Racing", "Racing" }, shown.Select((t) => t.FileName));
			Assert.Equal(new[] { Color.blue, Color.red }, shown.Select((t) => t.transform.Find("Color1").GetComponent<Image>().color));
			Assert.Equal(new[] { "Racing", "Racing", "Overwrite" }, ShownTexts(question));
			Press(question.transform, "Cancel");
			StandIn.Step(20);

			// after a delete question answered no, the save-over question shows only its own texts still
			Press(themes, "DeleteTheme");
			StandIn.Step(20);
			Press(question.transform, "Cancel");
			StandIn.Step(20);
			Press(themes, "SaveTheme");
			StandIn.Step(20);
			Assert.Equal(new[] { "Racing", "Racing", "Overwrite" }, ShownTexts(question));
			LayoutTests.AssertTextsApart(question);
			Press(question.transform, "Cancel");

			// A fresh sandbox on the same folder: its new theme does not start red. Picking the
			// saved Racing copies its colour into that theme but keeps the theme's own name.
			LoadSandbox(dataRoot);
			themes = OpenPaintThemes();
			Press(themes, "NewTheme");
			PaintTheme other = Assert.Single(RobotManager.I.paintThemeManager.userPaintThemes);
			Assert.NotEqual(Color.red, other.definition.colorSlots[1].Color);
			ChallengeRun.Click(themes.Find("LoadTheme").GetComponent<Toggle>());
			StandIn.Step(5);
			PaintThemeItem saved = PlayerManager.desktopPlayer.UI.GetComponentInChildren<PaintSavedThemeLibraryUI>().GetComponentsInChildren<PaintThemeItem>().Single();
			Assert.Equal("Racing", saved.FileName);
			ChallengeRun.Click(saved);
			StandIn.Step();
			Assert.Equal(Color.red, other.definition.colorSlots[1].Color);
			Assert.Equal("New Theme", other.themeName);

			// the saved theme's row deletes it from the library, asked first
			ChallengeRun.Click(themes.Find("LoadTheme").GetComponent<Toggle>());
			StandIn.Step(5);
			library = PlayerManager.desktopPlayer.UI.GetComponentInChildren<PaintSavedThemeLibraryUI>();
			LayoutTests.AssertTextsApart(library);
			Press(library.GetComponentInChildren<PaintThemeItem>().transform, "DeleteTheme");
			StandIn.Step(20);
			question = ConfirmPanelGetter.currentPaintThemePanel;
			Assert.Equal(new[] { "Delete this saved theme?", "Delete" }, ShownTexts(question));
			Press(question.transform, "RedConfirm");
			StandIn.Step(5);
			// Confirming removes both the file and the library's row.
			Assert.False(System.IO.File.Exists(IOUtil.GetPaintThemePath("Racing")));
			Assert.Empty(library.GetComponentsInChildren<PaintThemeItem>());
			// its toggle closes it
			StandIn.Step(20);
			ChallengeRun.Click(themes.Find("LoadTheme").GetComponent<Toggle>());
			StandIn.Step(5);
			// Clicking the load toggle again closes the library.
			Assert.False(library.isActiveAndEnabled);
		}

		/// <summary>The texts that the question shows.</summary>
		static private string[] ShownTexts(Component inQuestion)
		{
			// Inactive objects and empty labels are left out, and the texts come in hierarchy
			// order.
			return inQuestion.GetComponentsInChildren<TextMeshProUGUI>().Where((t) => !string.IsNullOrEmpty(t.text)).Select((t) => t.text).ToArray();
		}

		[Fact]
		public void WeightMaterialPickerShowsAMaterialsMassAndSelectsThePartsCarryingIt()
		{
			PartsUI ui = LoadSandbox();
			Part block = PlacePart(ui, "Block");
			OpenPaintThemes();
			Transform materials = PlayerManager.desktopPlayer.UI.GetComponentInChildren<WeightMaterialUI>().transform;
			TMP_InputField mass = materials.Find("MassMultiplier").GetComponent<TMP_InputField>();
			// The mass multiplier reads 1.0 by default and 2.0 with Heavy selected.
			Assert.Equal("1.0", mass.text);

			ChallengeRun.Click(materials.Find("Heavy").GetComponent<Toggle>());
			StandIn.Step();
			Assert.Equal("2.0", mass.text);

			// with the block selected and then the paint tool on, the select button goes back to the grab tool and selects
			// the parts that carry the heavy material: no part carries one
			BuildRun.Select(block);
			// Alpha7 switches to the paint tool and keeps the block selected.
			PlayerRun.Tap(KeyCode.Alpha7);
			Assert.IsType<PaintTool>(PlayerManager.desktopPlayer.tool);
			Assert.True(block.isSelected);
			Press(materials, "SelectPartsWithMaterial");
			Assert.IsType<GrabTool>(PlayerManager.desktopPlayer.tool);
			// The select button switches to the grab tool and empties the selection, since no part
			// carries the heavy material.
			Assert.Empty(RobotManager.I.partSelection.objects);
		}

		[Fact]
		public void LockStatesAreSavedAndComeBackNextRun()
		{
			string dataRoot = GameRun.NewDataRoot();
			LoadChallenge(dataRoot);
			WinFirstChallenge();

			PartsUI ui = LoadChallenge(dataRoot);
			// Loading again on the same folder restores the saved lock table, looked up by
			// metadata hash: TopHat gift-locked and Block unlocked.
			Assert.Equal(LockState.GiftLocked, InventoryManager.I.partsLockStateTable.GetState(InventoryMetadata.HashOf("TopHat")));
			Assert.Equal(LockState.Unlocked, InventoryManager.I.partsLockStateTable.GetState(InventoryMetadata.HashOf("Block")));
			SelectCategory(ui, "Cosmetics");
			PartButton hat = Button(ui, "TopHat");
			ChallengeRun.Click(hat);
			GameRun.StepUntil(() => InventoryManager.I.partsLockStateTable.GetState(hat.metadata) == LockState.Owned, 60);

			LoadChallenge(dataRoot);
			// The claim made before this load comes back Owned.
			Assert.Equal(LockState.Owned, InventoryManager.I.partsLockStateTable.GetState(InventoryMetadata.HashOf("TopHat")));
		}

		[Fact]
		public void SandboxUnlocksEveryPartUntilItEndsWithoutSavingIt()
		{
			string dataRoot = GameRun.NewDataRoot();
			PartsUI ui = LoadSandbox(dataRoot);
			Assert.True(InventoryManager.I.isSandboxMode);
			SelectCategory(ui, "Cosmetics");
			Assert.True(Button(ui, "TopHat").interactable);

			// leaving the sandbox gives the parts their locks back, and saves them
			LeaveSandbox();
			Assert.False(InventoryManager.I.isSandboxMode);
			ChallengeRun.PlayToBuildPhase(ChallengeRun.FirstDelivery);
			ui = PlayerManager.activePlayer.playerUI.partsUI;
			SelectCategory(ui, "Cosmetics");
			PartButton hat = Button(ui, "TopHat");
			Assert.False(hat.interactable);
			Assert.True(hat.transform.Find("Locked").gameObject.activeSelf);

			LoadChallenge(dataRoot);
			// On the same folder, TopHat is saved as Locked, so the sandbox's unlocks were never
			// written.
			Assert.Equal(LockState.Locked, InventoryManager.I.partsLockStateTable.GetState(InventoryMetadata.HashOf("TopHat")));
		}

		static private string Text(Component inRoot, string inPath)
		{
			// Find returns null for a wrong path, so the failure shows as a throw at GetComponent.
			return inRoot.transform.Find(inPath).GetComponent<TextMeshProUGUI>().text;
		}
	}
}
