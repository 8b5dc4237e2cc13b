using System.Linq;
using Lorbetor.Host;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Tests
{
	/// <summary>
	/// Opens the sandbox from the main menu, and builds there: parts spawned, moved by a hand onto each other and let go.
	/// </summary>
	static public class BuildRun
	{
		static public RobotManager Workshop()
		{
			GameRun.BootToMainMenu();
			return Enter();
		}

		/// <summary>From the main menu (or the challenges screen that a return from a scene opens), plays the sandbox until its build phase.</summary>
		static public RobotManager Enter()
		{
			ChallengesUI challenges = Object.FindObjectOfType<ChallengesUI>();
			if (challenges != null)
			{
				ChallengeRun.Click(ChallengeRun.Field<Button>(challenges, "m_BackButton"));
				StandIn.Step(60);
			}
			ChallengeRun.Click(ChallengeRun.ButtonNamed("SandboxButton"));
			GameRun.StepUntil(() => ChallengeRun.Session() is ChallengeSession && PlayerManager.activePlayer != null);
			// the mouse rests in the screen's bottom left corner, off the build view, until the player reaches for something
			Input.mousePosition = Vector3.zero;
			StandIn.Step(5);
			return RobotManager.I;
		}

		/// <summary>A new robot holding one part, as a part button spawns it.</summary>
		static public Part Spawn(string inPartId, Vector3 inPosition)
		{
			Robot robot = RobotManager.I.SpawnRobot();
			robot.transform.position = inPosition;
			return robot.SpawnPart(InventoryMetadata.HashOf(inPartId));
		}

		/// <summary>
		/// A part taken from the inventory: searched for by its id (or the given search text), dragged from its button to where
		/// the point shows on the screen and, before the mouse lets go, carried to the point's depth with the wheel.
		/// </summary>
		static public Part Place(string inPartId, Vector3 inPosition, string inSearch = null)
		{
			DesktopPlayer player = PlayerManager.desktopPlayer;
			PartsUI ui = player.playerUI.partsUI;
			InventoryRun.Edit(InventoryRun.Field(ui, "Search"), inSearch ?? inPartId);
			return DragFromInventory(InventoryRun.Button(ui, inPartId), () => PlayerRun.Carry(player, inPosition), PlayerRun.OnScreen(player, inPosition));
		}

		/// <summary>
		/// A part taken from the inventory (searched for by its id or the given text) to a free spot above and behind the
		/// target, and dragged with its zone onto the target's zone; returns it.
		/// </summary>
		static public Part Attach(Part inTarget, int inTargetZone, string inPartId, int inPartZone, string inSearch = null)
		{
			Part part = Place(inPartId, inTarget.transform.position + new Vector3(0, 3, 3), inSearch);
			Drag(part, inPartZone, inTarget, inTargetZone);
			return part;
		}

		/// <summary>
		/// The grab tool's drag of a part onto another with the mouse: pressed over the held part, moved to bring its zone
		/// onto the target's zone (the drag keeps the part's depth along the world axis nearest the view, which the wheel
		/// changes), let go once the snap shows: the robots snap together.
		/// </summary>
		static public Robot Drag(Part inHeld, int inHeldZone, Part inTarget, int inTargetZone)
		{
			Bring(inHeld, inHeldZone, inTarget, inTargetZone);
			LetGo();
			return inTarget.robot;
		}

		/// <summary>
		/// As Drag, up to the snap showing: the mouse still down, the part held with its zone on the target's; returns the
		/// snap preview, null if none shows.
		/// </summary>
		static public SnapPreview Bring(Part inHeld, int inHeldZone, Part inTarget, int inTargetZone)
		{
			SnapZoneBase held = inHeld.snapZones[inHeldZone], target = inTarget.snapZones[inTargetZone];
			Grab(inHeld);
			Carry(target.cachedTransform.position - held.cachedTransform.position);
			PlayerRun.TouchZones(held, target);
			Robot ghosted = inTarget.robot.previewActive ? inTarget.robot : inHeld.robot;
			return ghosted.previewActive ? ghosted.GetPreview() : null;
		}

		/// <summary>The grab tool pressed over the part: the mouse over it, the left button down.</summary>
		static public void Grab(Part inPart)
		{
			PlayerRun.Point(PlayerManager.desktopPlayer, inPart.interactable);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
		}

		/// <summary>What the grab tool drags is carried by the given offset: the mouse moves it in the drag's plane, the wheel along the drag's depth.</summary>
		static public void Carry(Vector3 inBy)
		{
			Vector3 inPlane = inBy;
			inPlane[DepthAxis()] = 0;
			MoveHeld(inPlane);
			MoveHeldDeeper(inBy);
		}

		/// <summary>
		/// The mouse, its button down, moves the desktop hand (and what it drags) by the given offset in the drag's plane:
		/// moved again while the hand is short of the point (as the view follows the build).
		/// </summary>
		static public void MoveHeld(Vector3 inBy)
		{
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Vector3 to = player.hand.transform.position + inBy;
			for (int i = 0; i < 4 && (i == 0 || Vector3.Distance(player.hand.transform.position, to) > 0.01f); i++)
			{
				Input.mousePosition = PlayerRun.OnScreen(player, to);
				StandIn.Step(2);
			}
		}

		/// <summary>
		/// The wheel turned while the grab tool drags: what it drags moves along the drag's depth axis (the world axis nearest
		/// the view) by that axis' part of the given offset, in steps of its robot's scale. The wheel zooms the view too:
		/// the mouse then goes back over where the hand was.
		/// </summary>
		static public void MoveHeldDeeper(Vector3 inBy)
		{
			int axis = DepthAxis();
			Transform hand = PlayerManager.desktopPlayer.hand.transform;
			Vector3 at = hand.position;
			Input.mouseScrollDelta = new Vector2(0, inBy[axis] * Mathf.Sign(PlayerManager.desktopPlayer.cameraController.transform.forward[axis]) / 4);
			StandIn.Step();
			Input.mouseScrollDelta = Vector2.zero;
			StandIn.Step(2);
			MoveHeld(at - hand.position);
		}

		/// <summary>The drag's depth axis: the world axis nearest the view (the first of equals).</summary>
		static private int DepthAxis()
		{
			Vector3 look = PlayerManager.desktopPlayer.cameraController.transform.forward;
			int axis = 0;
			for (int i = 1; i < 3; i++)
				if (Mathf.Abs(look[i]) > Mathf.Abs(look[axis]))
					axis = i;
			return axis;
		}

		/// <summary>The mouse lets go of what the grab tool drags.</summary>
		static public void LetGo()
		{
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
		}

		/// <summary>
		/// The grab tool drags the part (off its robot, if it has others) into the trash can, at the can's depth, and lets go;
		/// the can's animation runs. The mouse starts the drag with a move up before the carry (the wheel moves only a drag).
		/// </summary>
		static public void Trash(Part inPart)
		{
			Grab(inPart);
			Input.mousePosition += new Vector3(0, 20, 0);
			StandIn.Step(2);
			Carry(Object.FindObjectOfType<TrashSlot>().GetComponentInChildren<AttachZone>().transform.position - inPart.transform.position);
			LetGo();
			StandIn.Step(40);
		}

		/// <summary>The top bar's clear button clears the build robot, confirmed in the panel that it opens.</summary>
		static public void ClearRobot()
		{
			ChallengeRun.Click(Object.FindObjectOfType<ClearBuildRobot>().GetComponent<Button>());
			StandIn.Step(30);
			Click(ConfirmPanelGetter.current, "Yes");
		}

		/// <summary>A click with the grab tool on the empty view above the middle: the selection is let go.</summary>
		static public void ClickAway()
		{
			Input.mousePosition = ScreenPoint(PlayerManager.desktopPlayer.UI.viewport) + new Vector2(0, 250);
			StandIn.Step();
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step(2);
			LetGo();
		}

		/// <summary>
		/// Picks an action of the build's right-click menu and lets it run: a right click opens the menu, on the first
		/// selected part or joint (with the joint tool) for an action on a selection, on nothing for the others; a click
		/// picks the action's item.
		/// </summary>
		static public void Menu(ContextHotKeyMenuData.HotKeyMenuAction inAction)
		{
			RobotManager manager = RobotManager.I;
			bool onSelection = inAction != ContextHotKeyMenuData.HotKeyMenuAction.Undo && inAction != ContextHotKeyMenuData.HotKeyMenuAction.Redo;
			if (onSelection && manager.jointSelection.count != 0)
			{
				BuildJoint joint = manager.jointSelection.objects[0];
				PlayerRun.Tap(KeyCode.Alpha5);
				RightClick(joint.interactable);
			}
			else
				RightClick(onSelection && manager.partSelection.count != 0 ? manager.partSelection.objects[0].interactable : null);
			ChallengeRun.Click(MenuItem(inAction));
			StandIn.Step(10);
		}

		/// <summary>A right click in the build view, the mouse over the object (if none, over the empty view above the middle).</summary>
		static public void RightClick(Interactable inTarget)
		{
			if (inTarget != null)
				PlayerRun.Point(PlayerManager.desktopPlayer, inTarget);
			else
			{
				Input.mousePosition = ScreenPoint(PlayerManager.desktopPlayer.UI.viewport) + new Vector2(0, 250);
				StandIn.Step();
			}
			PlayerRun.Tap(KeyCode.Mouse1);
			StandIn.Step();
		}

		/// <summary>The toggle of the action's item in the open right-click menu; null if it does not offer it.</summary>
		static public Toggle MenuItem(ContextHotKeyMenuData.HotKeyMenuAction inAction)
		{
			Transform item = PlayerManager.desktopPlayer.UI.transform.Find("ContextMenu/Holder/" + inAction);
			return item != null ? item.GetComponent<Toggle>() : null;
		}

		/// <summary>Opens the robot browser with its toggle on the top bar.</summary>
		static public RobotSaveLoadUI OpenRobotBrowser()
		{
			ChallengeRun.Click(Find<Toggle>(PlayerManager.desktopPlayer.UI, "RobotBrowserToggle"));
			StandIn.Step(3);
			return Object.FindObjectOfType<RobotSaveLoadUI>();
		}

		/// <summary>The UI control of the given name under the root.</summary>
		static public T Find<T>(Component inRoot, string inName) where T : Component
		{
			foreach (T control in inRoot.GetComponentsInChildren<T>(true))
				if (control.name == inName)
					return control;
			return null;
		}

		/// <summary>Clicks the named button under the root and lets the frames run.</summary>
		static public void Click(Component inRoot, string inButton, int inFrames = 10)
		{
			ChallengeRun.Click(Find<Button>(inRoot, inButton));
			StandIn.Step(inFrames);
		}

		/// <summary>Types a robot name in the browser's name field and saves it with the save button.</summary>
		static public void SaveAs(RobotSaveLoadUI inBrowser, string inName)
		{
			Type(inBrowser.GetComponentInChildren<KeyboardField>(true), inName);
			Click(inBrowser, "Save", 30);
		}

		/// <summary>Selects the robot file of the given name in the browser's list.</summary>
		static public FileItem Select(RobotSaveLoadUI inBrowser, string inName)
		{
			FileItem item = null;
			foreach (FileItem file in inBrowser.GetComponentInChildren<FileBrowser>(true).items)
				if (file.fileName == inName)
					item = file;
			ChallengeRun.Click(item);
			StandIn.Step(3);
			return item;
		}

		/// <summary>The screen point at the middle of a control: where its canvas's camera sees it, or, on an overlay canvas (laid out in pixels), the point itself.</summary>
		static public Vector2 ScreenPoint(Component inControl)
		{
			return ScreenPoint(inControl, ((RectTransform) inControl.transform).rect.center);
		}

		/// <summary>The screen point of a point of a control's rect, in the control's local space.</summary>
		static public Vector2 ScreenPoint(Component inControl, Vector2 inLocal)
		{
			RectTransform rect = (RectTransform) inControl.transform;
			Vector3 middle = rect.TransformPoint(inLocal);
			UnityEngine.EventSystems.BaseRaycaster raycaster = rect.GetComponentInParent<UnityEngine.EventSystems.BaseRaycaster>();
			Camera cam = raycaster != null ? raycaster.eventCamera : null;
			return cam != null ? (Vector2) cam.WorldToScreenPoint(middle) : (Vector2) middle;
		}

		/// <summary>The mouse drags with the left button along the screen points: down on the first, past the drag threshold, on through the others, up on the last.</summary>
		static public void DragMouse(params Vector2[] inPath)
		{
			DragMouse(null, inPath);
		}

		/// <summary>As DragMouse, the given moves made at the last point before the button is let go.</summary>
		static public void DragMouse(System.Action inBeforeRelease, Vector2[] inPath)
		{
			Input.mousePosition = inPath[0];
			StandIn.Step();
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Input.mousePosition = inPath[0] + (inPath[1] - inPath[0]).normalized * 20;
			for (int i = 1; i < inPath.Length; i++)
			{
				StandIn.Step();
				Input.mousePosition = inPath[i];
			}
			StandIn.Step(3);
			inBeforeRelease?.Invoke();
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
		}

		/// <summary>Drags a part from its inventory button through the screen points; returns the part placed where the mouse let go, null if none was.</summary>
		static public Part DragFromInventory(PartButton inButton, params Vector2[] inTo)
		{
			return DragFromInventory(inButton, null, inTo);
		}

		/// <summary>As DragFromInventory, the given moves made at the last point before the mouse lets go.</summary>
		static public Part DragFromInventory(PartButton inButton, System.Action inBeforeRelease, params Vector2[] inTo)
		{
			Part placed = null;
			BeauCast.MsgTypedHandler<Part> onSpawn = (part) => placed = part;
			BeauCast.Messenger.Root.Register(PartButton.Message.Spawn, onSpawn);
			DragMouse(inBeforeRelease, inTo.Prepend(ScreenPoint(inButton)).ToArray());
			BeauCast.Messenger.Root.Deregister(PartButton.Message.Spawn, onSpawn);
			return placed != null && placed.robot != null && !placed.robot.isRecycled ? placed : null;
		}

		/// <summary>
		/// Types the text in the field: a click focuses it (its text selected, which the typing replaces), the text's keys,
		/// Return ends the edit.
		/// </summary>
		static public void Type(Component inField, string inText)
		{
			ChallengeRun.Click(inField);
			Keys(inText + "\n");
			StandIn.Step();
		}

		/// <summary>
		/// Taps the keys of the text, a key at a time: a character's key is its lower case's code (letters, with Shift held for
		/// a capital; digits, space, punctuation; '\b' Backspace), Return for a new line.
		/// </summary>
		static public void Keys(string inText)
		{
			foreach (char c in inText)
			{
				KeyCode key = c == '\n' ? KeyCode.Return : (KeyCode) char.ToLowerInvariant(c);
				bool shift = char.IsUpper(c);
				if (shift)
					StandIn.PressKey(KeyCode.LeftShift);
				StandIn.PressKey(key);
				StandIn.Step();
				StandIn.ReleaseKey(key);
				if (shift)
					StandIn.ReleaseKey(KeyCode.LeftShift);
				StandIn.Step();
			}
		}

		/// <summary>
		/// Selects the parts as the player does with the grab tool: a click on the first selects it alone, clicks on the
		/// others with Shift held add them to the selection.
		/// </summary>
		static public void Select(params Part[] inParts)
		{
			for (int i = 0; i < inParts.Length; i++)
			{
				if (i == 1)
					StandIn.PressKey(KeyCode.LeftShift);
				Grab(inParts[i]);
				LetGo();
			}
			if (inParts.Length > 1)
			{
				StandIn.ReleaseKey(KeyCode.LeftShift);
				StandIn.Step();
			}
		}

		/// <summary>
		/// Paints the part with the paint tool: the paint tab's fill mode with the colour picked from its palette, the paint
		/// tool taken from the tool bar, a click on the part; every colour slot but the base (0) takes the colour.
		/// </summary>
		static public void Paint(Part inPart, Color inColor)
		{
			Transform modes = InventoryRun.OpenPaintThemes().parent.Find("PaintModes");
			LiveRig.Check(modes.Find("VertexFill"));
			InventoryRun.PickColor(modes.Find("Color"), inColor);
			LiveRig.Check(PlayerManager.desktopPlayer.UI.GetComponentsInChildren<DesktopToolItem>().First((t) => t.toolType == DesktopTool.ToolType.Paint).selectable);
			PlayerRun.Point(PlayerManager.desktopPlayer, inPart.interactable);
			PlayerRun.Tap(KeyCode.Mouse0);
		}
	}
}
