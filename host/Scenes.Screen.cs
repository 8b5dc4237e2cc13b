/*
 * Lays out a desktop editor screen in code by finding each piece by its object name and setting
 * its anchors, offsets and sizes, working in the 1920x1080 units that ScreenCanvas's scaler sets
 * up. LayOutDesktopScreen places the screen's direct children, then calls LayOutDesktopControls,
 * which hands the bottom bar, the HUD, the results and the right-click menu to their own methods.
 * All of them build on Anchor, Corner, Place, Fill and Line; Place and Fill pass a null through,
 * and Line skips names it can't find. Order matters: pointer targets are switched off wholesale by
 * PointerTargets before PanelImage and the direct raycastTarget lines switch chosen ones back on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// Where the desktop screen's pieces sit on the screen, as the editor anchors them.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>Width of the tab panels down the screen's left side (the inventory, paint, properties, controls).</summary>
		public const float DesktopPanelWidth = 400;
		/// <summary>Height of the top bar (the tabs) and of the bottom bar (the tools, play and undo).</summary>
		public const float DesktopBarHeight = 100;

		/// <summary>
		/// Anchors the desktop screen's panels: the tab panels down the left side, the bars along the top and bottom, the
		/// camera and power readouts and the camera gizmo at the top right of the build view, the tutorial, objectives and unlock
		/// notes side by side along its top left, the console toggle and the main menu button on the top bar's right, the VR switch between them and the tabs, the transmitter panel at its bottom right, the live input list down its right side, the transmitter bar along its bottom, the script console at its bottom left above the command tips
		/// and the script preview beside the tab panels, the command tips along the view's bottom above the transmitter bar; the tints and the fade cover the whole screen and let the pointer through; the tab panels, the bars and the robot browser take it over their area.
		/// </summary>
		static public void LayOutDesktopScreen(DesktopUI inUI)
		{
			// Only direct children are matched by name; a child whose name is not listed keeps the
			// anchors it already has.
			foreach (Transform child in inUI.transform)
			{
				RectTransform rect = child as RectTransform;
				switch (child.name)
				{
					case "PartsUI": case "ConstructsUI": case "PaintTab": case "PropertiesTab":
						// Both anchors sit on the left edge, so the x offsets give a 0 to 400 span
						// while the y offsets leave 100 free above the bottom bar and below the
						// top bar.
						Anchor(rect, new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, DesktopBarHeight), new Vector2(DesktopPanelWidth, -DesktopBarHeight));
						break;
					case "TopBar":
						// Stretched across the top, the bar's bottom edge is 100 under the top and
						// its top edge on it, so it is exactly DesktopBarHeight tall.
						Anchor(rect, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, -DesktopBarHeight), Vector2.zero);
						break;
					case "BottomBar":
						Anchor(rect, new Vector2(0, 0), new Vector2(1, 0), Vector2.zero, new Vector2(0, DesktopBarHeight));
						break;
					case "CameraMode": case "CameraFocus": case "Power":
						// The index from the name picks the x offset: CameraMode at -60,
						// CameraFocus at -170, Power at -280, all 160 under the top (bar height
						// plus 60); their sizes are left as they are.
						Corner(rect, new Vector2(1, 1), new Vector2(-60 - 110 * (child.name == "CameraMode" ? 0 : child.name == "CameraFocus" ? 1 : 2), -DesktopBarHeight - 60));
						break;
					case "Objectives": case "Tutorial": case "Unlock":
						rect.sizeDelta = new Vector2(360, 240);
						// Tutorial sits at x 590, Objectives at 960 and Unlock at 1330, all 230
						// down; centres 370 apart with 360-wide boxes leave a 10 gap between
						// neighbours.
						Corner(rect, new Vector2(0, 1), new Vector2(DesktopPanelWidth + 190 + 370 * (child.name == "Tutorial" ? 0 : child.name == "Objectives" ? 1 : 2), -DesktopBarHeight - 130));
						break;
					case "ConsoleToggle": case "MainMenuButton":
						rect.sizeDelta = new Vector2(140, 80);
						// Both buttons sit halfway down the top bar (y -50), the console toggle
						// 410 and the main menu button 570 in from the right.
						Corner(rect, new Vector2(1, 1), new Vector2(child.name == "ConsoleToggle" ? -410 : -570, -DesktopBarHeight * 0.5f));
						break;
					case "CommandTips":
						// The tips run from the panels' right edge to the screen's right edge,
						// between 180 and 220 above the bottom, that is starting where the
						// transmitter bar ends.
						Anchor(rect, Vector2.zero, new Vector2(1, 0), new Vector2(DesktopPanelWidth, DesktopBarHeight + 80), new Vector2(0, DesktopBarHeight + 120));
						break;
					case "TransmitterBar":
						// The transmitter bar fills the strip from 100 (the bottom bar's top) to
						// 180 above the bottom edge, right of the tab panels.
						Anchor(rect, Vector2.zero, new Vector2(1, 0), new Vector2(DesktopPanelWidth, DesktopBarHeight), new Vector2(0, DesktopBarHeight + 80));
						break;
					case "Console":
						rect.sizeDelta = new Vector2(400, 300);
						// Anchored at the bottom left corner, the console's position is (1040,
						// 370): 640 right of the panels and 150 above the tips' top edge at 220.
						Corner(rect, Vector2.zero, new Vector2(DesktopPanelWidth + 640, DesktopBarHeight + 120 + 150));
						break;
					case "ScriptPreview":
						rect.sizeDelta = new Vector2(400, 400);
						// Anchored at the left edge's middle, so the -100 moves the preview 100
						// below the screen's vertical centre.
						Corner(rect, new Vector2(0, 0.5f), new Vector2(DesktopPanelWidth + 220, -100));
						break;
					case "LiveInputs":
						// Stuck to the right edge, the list spans from 320 to 20 in from it, that
						// is 300 wide, and from 200 above the bottom to 370 below the top.
						Anchor(rect, new Vector2(1, 0), Vector2.one, new Vector2(-320, DesktopBarHeight + 100), new Vector2(-20, -DesktopBarHeight - 270));
						break;
					case "ControlsPanel":
						rect.sizeDelta = new Vector2(560, 520);
						// The controls panel's position is taken from the bottom right corner: 290
						// in, and 450 up (bottom bar, 90, then 260).
						Corner(rect, new Vector2(1, 0), new Vector2(-290, DesktopBarHeight + 90 + 260));
						break;
					case "Fade": case "LiveTint": case "PausedTint": case "CompleteTint": case "TutorialTint":
						// The tints and the fade cover the whole screen with zero offsets.
						Anchor(rect, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
						// The true argument reaches inactive children as well, so a tint shown
						// later still lets the pointer through.
						foreach (Graphic tint in child.GetComponentsInChildren<Graphic>(true))
							tint.raycastTarget = false;
						break;
					case "CameraGizmo":
						Corner(rect, new Vector2(1, 1), new Vector2(-400, -DesktopBarHeight - 60));
						break;
					case "PlatformSwitch":
						// The switch is not set here by the rect; the screen, the top right anchor
						// and the offset (880 in, halfway down the top bar) go to
						// Menu.PlatformSwitch.
						Menu.PlatformSwitch(inUI.transform, new Vector2(1, 1), new Vector2(-880, -DesktopBarHeight * 0.5f));
						break;
				}
			}
			// the tints lie behind the panels, over the view
			foreach (string tint in new[] { "PausedTint", "CompleteTint", "TutorialTint", "LiveTint" })
				if (inUI.transform.Find(tint) != null)
					inUI.transform.Find(tint).SetAsFirstSibling();
			// Runs before PointerTargets so that the images PointerTargets adds and the blocker it
			// switches off belong to the finished layout.
			LayOutDesktopControls(inUI);
			// Must come before the PanelImage calls and the raycastTarget lines below, which
			// switch back on what this turns off.
			PointerTargets(inUI.transform);
			// PanelImage returns on null, so a panel missing from this screen is skipped.
			foreach (string panel in new[] { "PartsUI", "ConstructsUI", "PaintTab", "PropertiesTab", "ControlsPanel", "TopBar", "BottomBar", "RobotBrowser", "Console" })
				PanelImage(inUI.transform.Find(panel));
			// the console toggle, the main menu button and the VR switch lie over the top bar
			Transform topBar = inUI.transform.Find("TopBar");
			// Each control moved to the top bar's index lands just after it: with the toggle at 2
			// and the bar at 5, the move shifts the bar to 4 and puts the toggle at 5, drawn over
			// the bar.
			foreach (string control in new[] { "ConsoleToggle", "MainMenuButton", "PlatformSwitch" })
			{
				// A control already after the top bar, or missing, is left where it is.
				Transform onTop = inUI.transform.Find(control);
				if (onTop != null && onTop.GetSiblingIndex() < topBar.GetSiblingIndex())
					onTop.SetSiblingIndex(topBar.GetSiblingIndex());
			}
			// the bottom bar's blocker and the camera gizmo's view take the pointer themselves
			inUI.bottomBar.transform.Find("RaycastBlocker").GetComponent<Graphic>().raycastTarget = true;
			// Find with a slash path looks for View under the CameraGizmo child; the gizmo may
			// lack it, hence the null check.
			Transform gizmoView = inUI.transform.Find("CameraGizmo/View");
			if (gizmoView != null)
				gizmoView.GetComponent<Graphic>().raycastTarget = true;
		}

		/// <summary>
		/// Where the desktop screen's controls sit: the tabs along the top bar from its left, the robot browser's toggle and the
		/// clear button at its right; along the bottom bar the tools from its left, play (or stop, the scripts' cancel and pause)
		/// beside them, then undo and redo (the bar's blocker over it all, shown only while it can't be used); the camera modes
		/// side by side; the pause menu's panels; the right-click menu's items.
		/// </summary>
		static private void LayOutDesktopControls(DesktopUI inUI)
		{
			// Everything below is found by name under this transform.
			Transform screen = inUI.transform;
			// left is a rect's left edge middle; tab is the 150x80 size every top bar tab gets.
			Vector2 left = new Vector2(0, 0.5f), middle = new Vector2(0.5f, 0.5f), tab = new Vector2(150, 80);
			Transform top = screen.Find("TopBar");
			if (top != null)
			{
				// With a 160 step the tabs sit at x 90, 250, 410, 570 and 730 from the bar's left,
				// a 10 gap between 150-wide tabs.
				Line(top, left, new Vector2(90, 0), new Vector2(160, 0), tab, "InventoryTab", "PaintTab", "ConstructsTab", "PropertiesTab", "ControlsTab");
				// Measured from the bar's right edge: the toggle at -250 and the clear button at
				// -90.
				Line(top, new Vector2(1, 0.5f), new Vector2(-250, 0), new Vector2(160, 0), tab, "RobotBrowserToggle", "ClearRobot");
			}

			LayOutBottomBar(inUI.bottomBar.transform);

			Transform modes = screen.Find("CameraMode");
			// Line does nothing with a null parent, so a screen without CameraMode is fine here;
			// Standard sits 25 left of the middle and Builder 25 right.
			Line(modes, middle, new Vector2(-25, 0), new Vector2(50, 0), new Vector2(45, 45), "Standard", "Builder");
			// the camera focus's followed RoBit's number at its top, its RoBit buttons one under another below it, each its number beside its name
			Place(screen.Find("CameraFocus/CamNumber"), new Vector2(0.5f, 1), new Vector2(0, -18), new Vector2(100, 36));
			// The buttons start 54 below the focus's top, right under the 36-tall number at -18.
			Transform focus = Place(screen.Find("CameraFocus/Buttons"), new Vector2(0.5f, 1), new Vector2(0, -54), new Vector2(100, 36));
			if (focus != null)
			{
				// The added layout group stacks the buttons down the holder, so only the template
				// button's size and its children's places are set here.
				focus.gameObject.AddComponent<VerticalLayoutGroup>();
				Transform button = Place(focus.Find("Button"), new Vector2(0.5f, 1), Vector2.zero, new Vector2(100, 36));
				Place(button.Find("CamNum"), left, new Vector2(12, 0), new Vector2(24, 30));
				Place(button.Find("Text"), left, new Vector2(62, 0), new Vector2(76, 30));
			}
			// the results are drawn over the whole screen and its HUD, the pause menu over them, the confirm panels over it
			if (inUI.resultsUI != null)
				LayOutResults(inUI.resultsUI.transform);
			// The pause UI is stretched over its parent before Menu.LayOutPause lays out its
			// inside.
			Menu.LayOutPause(Fill(inUI.pauseUI.transform));
			// SetAsLastSibling draws it after its siblings, over the results placed last just
			// before.
			inUI.pauseUI.transform.SetAsLastSibling();
			// Moved last after the pause menu, the confirm panels are drawn over it.
			if (screen.Find("ConfirmPanels") != null)
				screen.Find("ConfirmPanels").SetAsLastSibling();
			if (screen.Find("ControlsPanel") != null)
				LayOutControls(screen.Find("ControlsPanel"), screen.Find("TransmitterBar"));
			// The HUD is laid out after the Objectives and Tutorial boxes have got their 360x240
			// size and places, which Taller and the rows inside build on.
			LayOutHUD(screen);
			// a right-click menu item: its action, its shortcut and its submenu arrow along it
			Transform item = screen.Find("ContextMenu/Item");
			((RectTransform) item).sizeDelta = new Vector2(260, 36);
			// Inside the 260-wide item the action sits at x 90 with width 170, the shortcut at 210
			// with width 60 and the arrow at 250.
			Place(item.Find("Action"), left, new Vector2(90, 0), new Vector2(170, 36));
			Place(item.Find("Shortcut"), left, new Vector2(210, 0), new Vector2(60, 36));
			Place(item.Find("Arrow"), left, new Vector2(250, 0), new Vector2(16, 16));
		}

		/// <summary>
		/// Where a bottom bar's controls sit along it: the tools from its left, play (or stop, the scripts' cancel and pause) beside
		/// them, then undo and redo (the bar's blocker over it all, shown only while it can't be used).
		/// </summary>
		static private void LayOutBottomBar(Transform inBar)
		{
			// tool is the 64x64 size of an ordinary tool button.
			Vector2 left = new Vector2(0, 0.5f), tool = new Vector2(64, 64);
			// Edit and Live both fill the whole bar, so their controls share the same x places.
			Transform edit = Fill(inBar.Find("Edit")), live = Fill(inBar.Find("Live"));
			// The toolbar's middle sits 640 from the bar's left with width 1260.
			Transform tools = Place(edit.Find("Toolbar"), left, new Vector2(640, 0), new Vector2(1260, 80));
			// Sizes go to every child: groups named Space and JointMask are wider to hold their
			// own buttons, everything else is a 64 square.
			foreach (Transform item in tools)
				((RectTransform) item).sizeDelta = item.name == "Space" ? new Vector2(136, 64) : item.name == "JointMask" ? new Vector2(340, 64) : tool;
			// An existing layout group is reused rather than a second one added, then set to 6
			// apart and aligned from the left.
			HorizontalLayoutGroup row = tools.GetComponent<HorizontalLayoutGroup>();
			if (row == null)
				row = tools.gameObject.AddComponent<HorizontalLayoutGroup>();
			row.spacing = 6;
			row.childAlignment = TextAnchor.MiddleLeft;
			// Space holds two 64 buttons at 32 and 100; at a 68 step two of them need 2 x 68 =
			// 136, its width above.
			Line(tools.Find("Space"), left, new Vector2(32, 0), new Vector2(68, 0), tool, "World", "Self");
			// The five joint mask buttons sit at 32, 100, 168, 236 and 304, filling the 5 x 68 =
			// 340 width given to JointMask.
			Line(tools.Find("JointMask"), left, new Vector2(32, 0), new Vector2(68, 0), tool, "Guide", "Static", "Actuator", "Autoconfigured", "Arm");
			// A single name, so the zero step is never used; Play sits 1360 in, right of the
			// toolbar.
			Line(edit, left, new Vector2(1360, 0), Vector2.zero, new Vector2(140, 80), "Play");
			// The undo group's middle is 1560 from the bar's left; inside its 200 width Undo is at
			// 50 and Redo at 150.
			Line(Place(edit.Find("UndoRedo"), left, new Vector2(1560, 0), new Vector2(200, 80)), left, new Vector2(50, 0), new Vector2(100, 0), new Vector2(90, 80), "Undo", "Redo");
			// Stop takes Play's place at 1360, with CancelScripts at 1520 and Pause at 1680 after
			// it.
			Line(live, left, new Vector2(1360, 0), new Vector2(160, 0), new Vector2(140, 80), "Stop", "CancelScripts", "Pause");
			// UndoKey is a direct child of the bar, not of Edit or Live, so it keeps its place in
			// both.
			Line(inBar, left, new Vector2(1720, 0), Vector2.zero, new Vector2(60, 60), "UndoKey");
			// The blocker covers the whole bar but starts hidden; LayOutDesktopScreen later
			// switches its pointer target back on for when it is shown.
			Fill(inBar.Find("RaycastBlocker")).gameObject.SetActive(false);
		}

		/// <summary>
		/// Where the challenge HUD's controls sit in its panels, each panel grown down to hold them: down the objectives, one under
		/// another as they are shown, the toggle (the reset button at its right), the required and optional objectives, the game
		/// modes, the secrets' counter and the secrets, the penalties and the penalty meter, the Done buttons; in the tutorial, its
		/// toggle at the top, then what the toggle shows: the step's title and count, its image and its text beside it, the tips'
		/// live and edit toggles, then previous, skip (its label on it) and next along the bottom.
		/// </summary>
		static private void LayOutHUD(Transform inScreen)
		{
			// row is the 340x24 objective row; button the 110x44 tutorial button.
			Vector2 top = new Vector2(0.5f, 1), bottom = new Vector2(0.5f, 0), left = new Vector2(0, 0.5f), row = new Vector2(340, 24), button = new Vector2(110, 44);
			Transform objectives = inScreen.Find("Objectives");
			if (objectives != null)
			{
				// Taller grows the box to 320 while its top edge stays below the top bar.
				Taller(objectives, 320);
				VerticalLayoutGroup stack = objectives.gameObject.AddComponent<VerticalLayoutGroup>();
				// RectOffset takes left, right, top, bottom: 10 at the sides and 3 at the top and
				// bottom.
				stack.padding = new RectOffset(10, 10, 3, 3);
				stack.spacing = 2;
				// The layout group stacks children in sibling order, so moving each named child to
				// its index sets the stacking; every name must exist, since Find's result is used
				// directly.
				string[] order = { "Toggle", "Required", "Optional", "GameModes", "SecretCounter", "Secrets", "Penalties", "PenaltyMeter", "Complete", "ResetButton" };
				for (int i = 0; i < order.Length; i++)
					objectives.Find(order[i]).SetSiblingIndex(i);
				// The toggle is sized first because LayOutBadgedToggle reads its size to place the
				// label.
				LayOutBadgedToggle(Place(objectives.Find("Toggle"), top, Vector2.zero, new Vector2(290, 44)));
				// ignoreLayout takes the reset button out of the stack, so it keeps this top right
				// place at the toggle's right.
				Place(objectives.Find("ResetButton"), new Vector2(1, 1), new Vector2(-32, -25), new Vector2(44, 44)).gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
				foreach (string list in new[] { "Required", "Optional", "Secrets", "Penalties" })
				{
					// The penalties list is 72 tall, three rows of 24; the others start one row
					// tall.
					Transform items = Place(objectives.Find(list), top, Vector2.zero, list == "Penalties" ? new Vector2(340, 72) : row);
					items.gameObject.AddComponent<VerticalLayoutGroup>();
					// The placeholder and the header are zero tall until their content sizes them.
					Place(items.Find("EmptyListPlaceholder"), top, Vector2.zero, new Vector2(340, 0));
					Place(items.Find("HeaderObject"), top, Vector2.zero, new Vector2(340, 0));
					// A penalty's item is a row whose description fills it, with no icon or
					// counter.
					if (list == "Penalties")
						Fill(Place(items.Find("Item"), top, Vector2.zero, row).Find("Description"));
					else
						LayOutObjectiveRow(items.Find("Item"), row);
				}
				// A horizontal layout group lines the modes up side by side; each 170-wide item
				// takes half the 340 row.
				Transform modes = Place(objectives.Find("GameModes"), top, Vector2.zero, row);
				modes.gameObject.AddComponent<HorizontalLayoutGroup>();
				Transform mode = Place(modes.Find("Item"), top, Vector2.zero, new Vector2(170, 24));
				Place(mode.Find("Icon"), left, new Vector2(12, 0), new Vector2(24, 24));
				// Inside the mode the title sits at 63 and the current value at 135, each 70 wide.
				Line(mode, left, new Vector2(63, 0), new Vector2(72, 0), new Vector2(70, 24), "TitleText", "CurrentText");
				Transform secrets = Place(objectives.Find("SecretCounter"), top, Vector2.zero, row);
				Place(secrets.Find("CounterText"), left, new Vector2(42, 0), new Vector2(60, 24));
				// The collapse button is placed from the row's right edge, 12 in.
				Place(secrets.Find("CollapseButton"), new Vector2(1, 0.5f), new Vector2(-12, 0), new Vector2(24, 24));
				Transform meter = Place(objectives.Find("PenaltyMeter"), top, Vector2.zero, new Vector2(340, 12));
				// Every piece of the meter, its background and its fill, stretches over the
				// meter's 340x12 area.
				foreach (Transform piece in meter)
					Fill(piece);
				Transform outline = Fill(Place(objectives.Find("Complete"), top, Vector2.zero, new Vector2(340, 44)).Find("CompleteOutline"));
				// The two Done buttons sit at 85 and 255 inside the 340 outline, 170 apart, each
				// 165 wide.
				Line(outline, left, new Vector2(85, 0), new Vector2(170, 0), new Vector2(165, 44), "DoneButton", "SecondaryDoneButton");
			}
			Transform tutorial = inScreen.Find("Tutorial");
			if (tutorial != null)
			{
				// The tutorial box, 360 wide from LayOutDesktopScreen, grows to 300 tall with its
				// top kept.
				Taller(tutorial, 300);
				// The toggle sits 25 below the box's top, centred, 340 wide.
				LayOutBadgedToggle(Place(tutorial.Find("Toggle"), top, new Vector2(0, -25), new Vector2(340, 44)));
				Transform holder = Fill(tutorial.Find("Holder"));
				Transform tip = Fill(holder.Find("TipGroup"));
				Place(tip.Find("Title"), top, new Vector2(-40, -65), new Vector2(260, 30));
				Place(tip.Find("FillText"), top, new Vector2(135, -65), new Vector2(70, 30));
				// The fill bar runs under them at -84, the full 340 width and 6 tall.
				Place(tip.Find("FillBar"), top, new Vector2(0, -84), new Vector2(340, 6));
				// The image is placed from the top left corner at (60, -140); the text beside it
				// sits at 235, 230 wide.
				Transform image = Place(tip.Find("Image"), new Vector2(0, 1), new Vector2(60, -140), new Vector2(100, 100));
				foreach (Transform piece in image)
					Fill(piece);
				Place(tip.Find("Text"), new Vector2(0, 1), new Vector2(235, -140), new Vector2(230, 100));
				// The live and edit tips toggles sit 80 above the bottom, 85 either side of the
				// middle.
				Line(Fill(holder.Find("ModesHolder")), bottom, new Vector2(-85, 80), new Vector2(170, 0), new Vector2(165, 44), "LiveModeTipsToggle", "EditModeTipsToggle");
				// Previous, skip and next sit 25 above the bottom at -115, 0 and 115.
				Line(holder, bottom, new Vector2(-115, 25), new Vector2(115, 0), button, "PrevButton", "SkipButton", "NextButton");
				// The skip label stretches over its button.
				Fill(holder.Find("SkipButton/SkipButtonText"));
			}
		}

		/// <summary>Makes the panel the given height, its top edge where it was.</summary>
		static private void Taller(Transform inPanel, float inHeight)
		{
			RectTransform rect = (RectTransform) inPanel;
			// With a pivot at its middle, moving it by half the change in height keeps the top
			// edge still: growing 240 to 320 moves it 40 down.
			rect.anchoredPosition += new Vector2(0, (rect.sizeDelta.y - inHeight) * 0.5f);
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, inHeight);
		}

		/// <summary>A panel's toggle: its icons (one shown at a time) at its left, its label after them.</summary>
		static private void LayOutBadgedToggle(Transform inToggle)
		{
			// size is read before anything moves, from the size the caller just gave the toggle.
			Vector2 left = new Vector2(0, 0.5f), size = ((RectTransform) inToggle).sizeDelta;
			// Both icons share one place, 22 in from the left, 32 square.
			Line(inToggle, left, new Vector2(22, 0), Vector2.zero, new Vector2(32, 32), "Icon", "SecondIcon");
			// The label fills the space after the 44 taken by the icons: for a 290x44 toggle its
			// middle is at 44 + 123 = 167 and its width 236.
			Line(inToggle, left, new Vector2(44 + (size.x - 44) * 0.5f, 0), Vector2.zero, new Vector2(size.x - 54, size.y), "Text", "TextTMP");
		}

		/// <summary>
		/// An objective's row: its icon at its left, its description after it, its counter (its count, its percentage or its
		/// embedded count, one at a time) and its bit at its right, its fill bar along its bottom.
		/// </summary>
		static private void LayOutObjectiveRow(Transform inItem, Vector2 inSize)
		{
			Vector2 left = new Vector2(0, 0.5f), right = new Vector2(1, 0.5f);
			// h is the row's height, which sets the icon and bit squares and the side margins.
			float h = inSize.y;
			((RectTransform) inItem).sizeDelta = inSize;
			// The icon is an h-sized square whose middle is h/2 in, so it touches the left edge.
			Place(inItem.Find("IconImage"), left, new Vector2(h * 0.5f, 0), new Vector2(h, h));
			// For a 340x24 row the description sits at (340 - 66) / 2 = 137 with width 340 - 48 -
			// 74 = 218; for 520x44 at 227 with width 358.
			Place(inItem.Find("DescriptionText"), left, new Vector2((inSize.x - 66) * 0.5f, 0), new Vector2(inSize.x - 2 * h - 74, h));
			// The three counters share one place, h + 36 in from the right (60 for a 24 row), each
			// 64 wide.
			Line(inItem, right, new Vector2(-h - 36, 0), Vector2.zero, new Vector2(64, h), "TopText", "PercentageText", "EmbeddedCounterText");
			// The bit is an h-sized square against the right edge.
			Place(inItem.Find("Bit"), right, new Vector2(-h * 0.5f, 0), new Vector2(h, h));
			// The container and the bar both run the row's full width, 4 tall, 2 above its bottom.
			foreach (string bar in new[] { "FillContainer", "FillBar" })
				Place(inItem.Find(bar), new Vector2(0.5f, 0), new Vector2(0, 2), new Vector2(inSize.x, 4));
		}

		/// <summary>
		/// Where the results' pieces sit over the screen, over a backdrop: the robot's view at the upper left, the objective lists
		/// on the right; under the view the description, the save row (the name field, its edit icon on it, and Save, its label
		/// on it) and the robot info's row (save changes, change tags and the tags); replay, save-on-continue and Done along the
		/// bottom right; the tag window on its panel over the robot's view, the overwrite popup in the middle over them all.
		/// </summary>
		static private void LayOutResults(Transform inResults)
		{
			Vector2 left = new Vector2(0, 0.5f), bottomLeft = Vector2.zero, cell = new Vector2(170, 44);
			// Moved last, the results are drawn over their siblings.
			inResults.SetAsLastSibling();
			// Fill insets the results 60 on every side before Backdrop adds its image behind them.
			Backdrop(Fill(inResults, 60));
			// The robot's view takes the upper left: 420 in from the left and 345 down, 760x570.
			Place(inResults.Find("RobotView"), new Vector2(0, 1), new Vector2(420, -345), new Vector2(760, 570));
			Fill(inResults.Find("RobotView/Image"));
			// The lists sit 400 in from the right, 140 tall and 150 apart: Required at -90,
			// Optional at -240, GameModes at -390.
			Line(inResults, new Vector2(1, 1), new Vector2(-400, -90), new Vector2(0, -150), new Vector2(700, 140), "Required", "Optional", "GameModes");
			LayOutResultsRows(inResults);
			// The description row sits 292 above the bottom, under the robot's view, its text
			// inset 4.
			Fill(Place(inResults.Find("Description"), bottomLeft, new Vector2(420, 292), new Vector2(760, 44)).Find("Text"), 4);
			// the name field first, its texts drawn on it
			Transform save = Place(inResults.Find("Save"), bottomLeft, new Vector2(420, 235), new Vector2(760, 44));
			// The name field spans the save row's first 360.
			Transform name = Place(save.Find("Name"), left, new Vector2(180, 0), new Vector2(360, 44));
			// Moved first, it is drawn before the texts and the icon that sit on it.
			name.SetAsFirstSibling();
			Fill(name.Find("Text"), 4);
			Place(save.Find("NameFieldText"), left, new Vector2(166, 0), new Vector2(324, 44));
			Place(save.Find("EditIcon"), left, new Vector2(344, 0), new Vector2(24, 24));
			// Button, label and tooltip share one 170x44 place at 455, the label on the button.
			Line(save, left, new Vector2(455, 0), Vector2.zero, cell, "SaveButton", "SaveText", "SaveTooltip");
			Transform robotInfo = Place(inResults.Find("RobotInfo"), bottomLeft, new Vector2(420, 180), new Vector2(760, 44));
			// Save changes at 85 and change tags at 261, each 170 wide; the tags' text after them
			// at 572.
			Line(robotInfo, left, new Vector2(85, 0), new Vector2(176, 0), cell, "SaveChangesButton", "ChangeTagsButton");
			Place(robotInfo.Find("TagText"), left, new Vector2(572, 0), new Vector2(376, 44));
			// the tag window's categories and tags one under another, over the robot's view
			Transform window = robotInfo.Find("TagWindow");
			// Moved onto the results, the window is drawn over them; false keeps its local values
			// as they were before Place sets them.
			window.SetParent(inResults, false);
			// It gets the robot view's place and size, so it covers the view exactly.
			Place(window, new Vector2(0, 1), new Vector2(420, -345), new Vector2(760, 570));
			// Its own image takes the pointer, so presses on the window don't reach the view under
			// it.
			PanelImage(window);
			// The inset of 10 leaves 740 of the 760 width, the width the category and tag
			// templates get below.
			Transform tags = Fill(window.Find("Tags"), 10);
			tags.gameObject.AddComponent<VerticalLayoutGroup>();
			foreach (string piece in new[] { "Category", "Tag" })
				((RectTransform) tags.Find(piece)).sizeDelta = new Vector2(740, 30);
			Fill(tags.Find("Tag/Label"));
			// Reparented last, the popup is drawn over every other piece of the results.
			save.Find("OverwritePopup").SetParent(inResults, false);
			// From the bottom right corner, 40 up: replay at -460, save-on-continue at -280, Done
			// at -100.
			Line(inResults, new Vector2(1, 0), new Vector2(-460, 40), new Vector2(180, 0), cell, "ReplayButton", "SaveOnContinue", "DoneButton");
		}

		/// <summary>
		/// The results' rows down their lists (an objective's row, then its score; a game mode's icon, then its title, value, best
		/// and score side by side), and under the lists the score meter (its total, then each threshold's value, its bit on its
		/// background and its fill bar along the bottom), the bit total (its count and the bits' target) and the penalty row (its score).
		/// </summary>
		static private void LayOutResultsRows(Transform inResults)
		{
			// row is the 700x44 size of a results row, the lists' width; number is the 100x40 size
			// of a total.
			Vector2 left = new Vector2(0, 0.5f), row = new Vector2(700, 44), number = new Vector2(100, 40);
			foreach (string list in new[] { "Required", "Optional", "GameModes" })
			{
				// Each list stacks its items; the item template and the placeholder both take the
				// full 700 row.
				inResults.Find(list).gameObject.AddComponent<VerticalLayoutGroup>();
				((RectTransform) inResults.Find(list + "/Item")).sizeDelta = row;
				((RectTransform) inResults.Find(list + "/EmptyListPlaceholder")).sizeDelta = row;
			}
			foreach (string list in new[] { "Required/Item", "Optional/Item" })
			{
				// The objective's row spans 10 to 530 of the 700, its score 560 to 700 from the
				// right.
				Place(inResults.Find(list + "/Objective"), left, new Vector2(270, 0), new Vector2(520, 44));
				Place(inResults.Find(list + "/ScoreText"), new Vector2(1, 0.5f), new Vector2(-80, 0), new Vector2(140, 44));
				// The objective's inside is laid out like the HUD's rows but at 520x44, so its
				// icon and bit are 44 squares.
				LayOutObjectiveRow(inResults.Find(list + "/Objective"), new Vector2(520, 44));
			}
			Transform mode = inResults.Find("GameModes/Item");
			Line(mode, left, new Vector2(22, 0), Vector2.zero, new Vector2(44, 44), "icon");
			// The five texts sit 130 apart from 112: 112, 242, 372, 502 and 632.
			Line(mode, left, new Vector2(112, 0), new Vector2(130, 0), new Vector2(124, 40), "TitleText", "CurrentText", "BestTitle", "BestValue", "ScoreText");
			// NewBestAnimation shares the best value's place at 502, so it plays over it.
			Line(mode, left, new Vector2(502, 0), Vector2.zero, new Vector2(124, 40), "NewBestAnimation");
			// Under the lists, 80 apart from 560 below the top: the meter, the bit total, then the
			// penalty row.
			Line(inResults, new Vector2(1, 1), new Vector2(-400, -560), new Vector2(0, -80), new Vector2(700, 60), "ScoreMeter", "BitTotal", "PenaltyRow");
			Transform meter = inResults.Find("ScoreMeter");
			Line(meter, left, new Vector2(50, 8), Vector2.zero, number, "TotalText");
			for (int i = 1; i <= 3; i++)
			{
				// The thresholds' spans start at 110, 306 and 502.
				float start = 110 + 196 * (i - 1);
				// For the first threshold its value sits at 180, its bit and background at 275,
				// and its 190-wide fill bar at 205, spanning 110 to 300.
				Place(meter.Find("ThresholdText" + i), left, new Vector2(start + 70, 8), new Vector2(130, 30));
				Line(meter, left, new Vector2(start + 165, 8), Vector2.zero, new Vector2(40, 40), "BitBG" + i, "Bit" + i);
				Place(meter.Find("Fillbar" + i), left, new Vector2(start + 95, -22), new Vector2(190, 8));
			}
			Transform bits = inResults.Find("BitTotal");
			Line(bits, left, new Vector2(50, 0), Vector2.zero, number, "TotalText");
			// The target and its animator share one 40 square at 130, right of the total.
			Line(bits, left, new Vector2(130, 0), Vector2.zero, new Vector2(40, 40), "BitTarget", "Animator");
			Line(inResults.Find("PenaltyRow"), left, new Vector2(50, 0), Vector2.zero, number, "PenaltyScore");
		}

		/// <summary>
		/// A screen-space overlay canvas on the object: its canvas scaler scales it with the screen's size, so that its rect is a
		/// 1920x1080 screen at every resolution (the canvas keeps it so); its GraphicRaycaster finds its graphics under the pointer.
		/// </summary>
		static public RectTransform ScreenCanvas(GameObject inGO)
		{
			// A GameObject made without UI parts has a plain Transform; adding a RectTransform
			// replaces it, and an existing one is reused.
			RectTransform screen = inGO.GetComponent<RectTransform>();
			if (screen == null)
				screen = inGO.AddComponent<RectTransform>();
			inGO.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
			CanvasScaler scaler = inGO.AddComponent<CanvasScaler>();
			// The scaler scales the canvas from a 1920x1080 reference, the units every offset in
			// this class uses.
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.referenceResolution = new Vector2(1920, 1080);
			// Without the raycaster nothing on this canvas would receive pointer events.
			inGO.AddComponent<GraphicRaycaster>();
			// The returned rect is the canvas root the screen's pieces are placed under.
			return screen;
		}

		/// <summary>
		/// The editor's defaults for what the pointer finds under the root: a control with no graphic of its own gets an image
		/// (its target graphic, which takes the pointer); an image or a text on an object that takes no pointer event is a
		/// label or a decoration, and lets the pointer through; a panel's backdrop takes it.
		/// </summary>
		static public void PointerTargets(Transform inRoot)
		{
			// The true argument reaches inactive controls too, so hidden panels are set up the
			// same way.
			foreach (Selectable control in inRoot.GetComponentsInChildren<Selectable>(true))
			{
				// A control that already has a graphic on its own object is left alone.
				if (control.GetComponent<Graphic>() != null)
					continue;
				Image image = control.gameObject.AddComponent<Image>();
				// An existing target graphic elsewhere is kept; the new image still takes the
				// pointer for the control.
				if (control.targetGraphic == null)
					control.targetGraphic = image;
			}
			// A Selectable handles pointer events itself, so controls keep their targets;
			// backdrops are kept by name, which is why Backdrop names its image so.
			foreach (Graphic graphic in inRoot.GetComponentsInChildren<Graphic>(true))
				if (graphic.GetComponent<IEventSystemHandler>() == null && graphic.name != "Backdrop")
					graphic.raycastTarget = false;
		}

		/// <summary>The panel's own image over its area, behind its controls, that takes the pointer as a panel's image does: a press on a label or a blank part of it reaches nothing behind it.</summary>
		static public void PanelImage(Transform inPanel)
		{
			// Callers pass Find results, so a missing panel is skipped.
			if (inPanel == null)
				return;
			// An existing graphic of any kind, an image or a text, is reused instead of adding an
			// Image.
			Graphic image = inPanel.GetComponent<Graphic>();
			if (image == null)
				image = inPanel.gameObject.AddComponent<Image>();
			image.raycastTarget = true;
		}

		/// <summary>
		/// The panel's backdrop: an image behind its own controls, twelve screens wide and high about it (three screens still
		/// while a question grows from or shrinks to a quarter of its size), that takes the pointer while the panel is shown, so
		/// that nothing behind the panel can be clicked.
		/// </summary>
		static public void Backdrop(Transform inPanel)
		{
			// An existing backdrop is reused, so calling this twice adds no second image.
			Transform backdrop = inPanel.Find("Backdrop");
			if (backdrop == null)
				backdrop = Menu.UI<Image>(inPanel, "Backdrop").transform;
			// First among the panel's children, it is drawn behind all of them.
			backdrop.SetAsFirstSibling();
			// The size comes from the screen in pixels, times 12: on a 1920x1080 screen that is
			// 23040x12960, centred on the panel's middle.
			Place(backdrop, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(Screen.width, Screen.height) * 12);
		}

		/// <summary>Places the parent's named children in a line: each of the given size, the first one's middle at the offset from the anchor, the next one a step further.</summary>
		static public void Line(Transform inParent, Vector2 inAnchor, Vector2 inFirst, Vector2 inStep, Vector2 inSize, params string[] inNames)
		{
			// A null parent ends the loop before any Find.
			for (int i = 0; inParent != null && i < inNames.Length; i++)
			{
				RectTransform rect = (RectTransform) inParent.Find(inNames[i]);
				// A missing name is skipped but still counts in the step, so the others keep their
				// places.
				if (rect == null)
					continue;
				rect.sizeDelta = inSize;
				// Child i is placed at inFirst + i steps: with a first of (90, 0) and a step of
				// (160, 0), the third goes to (410, 0).
				Corner(rect, inAnchor, inFirst + inStep * i);
			}
		}

		/// <summary>A list whose items its grid lays out: cells of the given size from its upper left corner, rows as wide as it holds.</summary>
		static public GridLayoutGroup Grid(Transform inList, Vector2 inCell, float inSpacing)
		{
			// An existing grid is reused, so a list can be laid out again with new sizes.
			GridLayoutGroup grid = inList.GetComponent<GridLayoutGroup>();
			if (grid == null)
				grid = inList.gameObject.AddComponent<GridLayoutGroup>();
			grid.cellSize = inCell;
			grid.spacing = new Vector2(inSpacing, inSpacing);
			return grid;
		}

		/// <summary>A rect of the given size at the given offset from an anchor point (none if there is no rect).</summary>
		static public RectTransform Place(Transform inRect, Vector2 inAnchor, Vector2 inPosition, Vector2 inSize)
		{
			if (inRect == null)
				return null;
			RectTransform rect = (RectTransform) inRect;
			// Size is set before Corner pins both anchors to one point, where the size delta is
			// the rect's whole size.
			rect.sizeDelta = inSize;
			return Corner(rect, inAnchor, inPosition);
		}

		/// <summary>A rect that fills its parent, less the given margin (none if there is no rect).</summary>
		static public RectTransform Fill(Transform inRect, float inMargin = 0)
		{
			if (inRect == null)
				return null;
			// Anchors at the parent's corners make the offsets insets: a margin of 60 leaves 60
			// free on each side.
			Anchor((RectTransform) inRect, Vector2.zero, Vector2.one, Vector2.one * inMargin, -Vector2.one * inMargin);
			return (RectTransform) inRect;
		}

		/// <summary>A rect stretched between the anchors, its edges the given offsets from them.</summary>
		static public RectTransform Anchor(RectTransform inRect, Vector2 inMin, Vector2 inMax, Vector2 inOffsetMin, Vector2 inOffsetMax)
		{
			// Where min and max differ on an axis the rect stretches with its parent and the
			// offsets measure in from the anchors.
			inRect.anchorMin = inMin;
			inRect.anchorMax = inMax;
			inRect.offsetMin = inOffsetMin;
			inRect.offsetMax = inOffsetMax;
			return inRect;
		}

		/// <summary>A rect of its own size at the given offset from an anchor point.</summary>
		static private RectTransform Corner(RectTransform inRect, Vector2 inAnchor, Vector2 inPosition)
		{
			// With both anchors at one point the rect's size is its size delta, and the position
			// is its pivot's offset from that point.
			inRect.anchorMin = inRect.anchorMax = inAnchor;
			inRect.anchoredPosition = inPosition;
			return inRect;
		}
	}
}
