/*
 * Builds robots in the workshop with the desktop player's mouse, keyboard and tool bar, and checks
 * each tool's effect on the parts, the robots and the selection. Input is simulated: StandIn
 * presses and releases keys, Input.mousePosition is set directly, and frames are stepped so the
 * player reads them. RobotManager holds the robots the tests count; a part dragged off becomes a
 * robot of its own and joins back only when dropped onto a snap.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class DesktopBuildTests
	{
		[Fact]
		public void GrabToolSelectsDragsAndSnapsAPart()
		{
			RobotManager manager = PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			DesktopHand hand = player.hand;
			Camera cam = player.cameraController.camera;
			Part fixedPart = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Part held = BuildRun.Place("Block", new Vector3(0, 1, 3));
			// Two blocks 3 apart along Z; ClickAway leaves nothing selected before one is picked.
			BuildRun.ClickAway();
			Assert.False(held.isSelected);

			// the mouse over the part: the hand hovers it (what the hover raycast finds); a click selects it
			PlayerRun.Point(player, held.transform.position);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.True(held.isSelected);

			// dragging takes it off the build robot in a robot of its own and brings its back face onto the other part's front face
			Vector3 move = fixedPart.snapZones[4].cachedTransform.position - held.snapZones[5].cachedTransform.position;
			Vector3 handStart = hand.transform.position;
			Input.mousePosition = cam.WorldToScreenPoint(handStart + move);
			StandIn.Step(2);
			Robot heldRobot = held.robot;
			Assert.NotSame(fixedPart.robot, heldRobot);
			Assert.Same(heldRobot.gameObject, hand.currentAttachedObject);
			Assert.True(Vector3.Distance(fixedPart.snapZones[4].cachedTransform.position, held.snapZones[5].cachedTransform.position) < 0.01f);

			// the faces touch: the snap shows; releasing the mouse drops the part, which joins the other
			PlayerRun.TouchZones(held.snapZones[5], fixedPart.snapZones[4]);
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
			Assert.True(hand.isEmpty);
			Assert.Same(fixedPart.robot, held.robot);
			Assert.True(heldRobot.isRecycled);
			BuildJoint joint = Assert.Single(fixedPart.robot.buildJoints);
			Assert.True(joint.IsPartConnected(fixedPart) && joint.IsPartConnected(held));
		}
	
		[Fact]
		public void GrabToolRotatesADraggedPartAndDeletesTheSelection()
		{
			RobotManager manager = PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Part part = DragNewBlock(player);

			// with Ctrl held, moving the mouse sideways turns it about the vertical; letting go of Ctrl squares it up
			StandIn.PressKey(KeyCode.LeftControl);
			StandIn.Step();
			for (int i = 0; i < 3; i++)
			{
				Input.mousePosition += new Vector3(100, 0, 0);
				StandIn.Step();
			}
			StandIn.ReleaseKey(KeyCode.LeftControl);
			StandIn.Step();
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(2);
			Assert.True(player.hand.isEmpty);
			Assert.True(Quaternion.Angle(Quaternion.Euler(0, -90, 0), part.transform.rotation) < 0.1f, part.transform.rotation.eulerAngles.ToString());

			// Delete trashes the selected part
			Assert.True(part.isSelected);
			PlayerRun.Tap(KeyCode.Delete);
			StandIn.Step();
			Assert.Empty(manager.robots);
		}
	
		[Fact]
		public void ToolbarAndHotKeysPickTheTool()
		{
			PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			ToolBarUI toolbar = (ToolBarUI) player.UI.bottomBar.toolbar;

			// The tool bar and the number keys set the same tool: Alpha2 picks Translate, turning
			// the gizmo on and swapping the toggles; Alpha1 picks Grab, with no gizmo.
			ChallengeRun.Click(toolbar.FindItem(DesktopTool.ToolType.Erase));
			Assert.Equal(DesktopTool.ToolType.Erase, player.tool.toolType);

			PlayerRun.Tap(KeyCode.Alpha2);
			Assert.Equal(DesktopTool.ToolType.Translate, player.tool.toolType);
			Assert.Equal(TransformGizmo.Mode.Translate, TransformGizmo.I.mode);
			Assert.True(toolbar.FindItem(DesktopTool.ToolType.Translate).selectable.isOn);
			Assert.False(toolbar.FindItem(DesktopTool.ToolType.Erase).selectable.isOn);

			PlayerRun.Tap(KeyCode.Alpha1);
			Assert.Equal(DesktopTool.ToolType.Grab, player.tool.toolType);
			Assert.Equal(TransformGizmo.Mode.None, TransformGizmo.I.mode);
		}
	
		[Fact]
		public void EraseToolTrashesTheClickedPart()
		{
			RobotManager manager = PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Part kept = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Part erased = BuildRun.Place("Block", new Vector3(0, 1, 3));

			// Alpha6 is the erase tool's key; clicking the pointed part trashes it with its robot
			// and leaves the kept block's robot alone.
			PlayerRun.Tap(KeyCode.Alpha6);
			Assert.Equal(DesktopTool.ToolType.Erase, player.tool.toolType);
			PlayerRun.Point(player, erased.transform.position);
			PlayerRun.Tap(KeyCode.Mouse0);
			StandIn.Step();

			Assert.Same(kept.robot, Assert.Single(manager.robots));
			Assert.Null(erased.robot);
		}
	
		[Fact]
		public void GizmoToolMovesAndResizesTheSelection()
		{
			PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Part beam = BuildRun.Place("Beam", new Vector3(0, 1, 0));
			Vector3Int size = beam.resizer.size;

			// the move tool: a click selects the beam, its gizmo shows; dragging the X handle moves it along X
			PlayerRun.Tap(KeyCode.Alpha2);
			PlayerRun.Point(player, beam.transform.position);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.True(beam.isSelected);
			Transform handle = TransformGizmo.I.transform.Find("Translate/X");
			Assert.True(handle.gameObject.activeInHierarchy);
			Vector3 start = beam.transform.position;
			// The drag asks for 2 units along X; the move must fall between 1.5 and 2 and be a
			// whole multiple of the robot's scale. Were the scale 0.5, a move of 1.5 or 2 would
			// pass and 1.75 would not.
			PlayerRun.DragHandle(player, handle, Vector3.right * 2);
			Vector3 moved = beam.transform.position - start;
			float unit = beam.robot.scale;
			Assert.True(moved.x >= 1.5f && moved.x <= 2f && moved.y == 0 && moved.z == 0, moved.ToString());
			Assert.Equal(0, moved.x % unit, 3);

			// the resize tool: dragging the +X handle lengthens the beam by whole units; its -X end stays put
			PlayerRun.Tap(KeyCode.Alpha4);
			Assert.True(beam.isSelected);
			// The -X end is the centre less half the size along the part's right, in units times
			// scale; the same sum after the resize must give the same point, so the centre moved
			// by half of what the beam grew.
			Vector3 left = beam.transform.position - beam.transform.right * size.x * unit * 0.5f;
			PlayerRun.DragHandle(player, TransformGizmo.I.transform.Find("Resize/XPos"), Vector3.right * 2);
			Vector3Int resized = beam.resizer.size;
			Assert.True(resized.x > size.x && resized.y == size.y && resized.z == size.z, resized.ToString());
			Assert.True(left == beam.transform.position - beam.transform.right * resized.x * unit * 0.5f);
		}
	
		[Fact]
		public void JointToolChangesTheClickedJoint()
		{
			RobotManager manager = PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			BuildJoint joint = PlayerRun.TwoJoinedBlocks();
			Assert.Equal(JointType.Weld, joint.jointType);
			JointType next = joint.GetNextJointType();

			// the joint tool: a click on the joint selects it; the next-joint key moves it on to the next type
			PlayerRun.Tap(KeyCode.Alpha5);
			PlayerRun.Point(player, joint.transform.position);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.True(joint.isSelected);
			PlayerRun.Tap(KeyCode.E);
			Assert.Equal(next, joint.jointType);
			Assert.Single(manager.robots);

			// the previous-joint key goes back; the disconnect key clears it
			PlayerRun.Tap(KeyCode.Q);
			Assert.Equal(JointType.Weld, joint.jointType);
			PlayerRun.Tap(KeyCode.R);
			Assert.Equal(JointType.Nothing, joint.jointType);
		}
	
		[Fact]
		public void HotKeysWaitForTheDragToEnd()
		{
			RobotManager manager = PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Part part = DragNewBlock(player);

			// while the part is dragged, neither Delete nor a tool's key acts
			PlayerRun.Tap(KeyCode.Delete);
			PlayerRun.Tap(KeyCode.Alpha6);
			Assert.Single(manager.robots);
			Assert.Equal(DesktopTool.ToolType.Grab, player.tool.toolType);
			Assert.False(player.hand.isEmpty);

			// once dropped they do
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(2);
			PlayerRun.Tap(KeyCode.Delete);
			Assert.Empty(manager.robots);
			PlayerRun.Tap(KeyCode.Alpha6);
			Assert.Equal(DesktopTool.ToolType.Erase, player.tool.toolType);
		}

		[Fact]
		public void PartsAreTrashedInTheCanAndFromTheToolBarAndTheBottomBarUndoesAndRedoes()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			RobotManager manager = RobotManager.I;
			DesktopUI screen = PlayerManager.desktopPlayer.UI;
			// a part let go at the middle right of the build zone stays there; carried on into the trash can beside the zone, it is trashed
			Part canned = BuildRun.Place("Block", new Vector3(4, 1, 0));
			StandIn.Step(40);
			Assert.Same(canned.robot, Assert.Single(manager.robots));
			BuildRun.Trash(canned);
			Assert.Null(canned.robot);
			// a beam dragged there by the grab tool and let go stays too
			Part kept = BuildRun.Place("Beam", new Vector3(0, 1, 3));
			// Grabbed and carried by the offset to x 4, then let go: after 40 frames it is still
			// within half a unit of x 4 and still a robot.
			BuildRun.Grab(kept);
			BuildRun.Carry(new Vector3(4, 1, 0) - kept.transform.position);
			BuildRun.LetGo();
			StandIn.Step(40);
			Assert.Same(kept.robot, Assert.Single(manager.robots));
			Assert.True(Mathf.Abs(kept.transform.position.x - 4) < 0.5f);

			// the tool bar's trash button deletes the selected part
			BuildRun.Select(kept);
			BuildRun.Click(screen.bottomBar.toolbar, "Trash");
			Assert.Empty(manager.robots);

			// the bottom bar's undo brings it back, its redo deletes it again
			BuildRun.Click(screen.bottomBar, "Undo");
			Assert.Equal("Beam", Assert.Single(Assert.Single(manager.robots).parts).metadata.id);
			BuildRun.Click(screen.bottomBar, "Redo");
			Assert.Empty(manager.robots);
		}

		[Fact]
		public void APartDraggedOffARobotIntoTheCanIsTrashedAndTheRobotKeepsTheOthers()
		{
			RobotManager manager = BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			// Side and top blocks are attached on the block's faces 1 and 2, so the robot holds
			// three parts.
			Part side = BuildRun.Attach(block, 1, "Block", 0);
			Part top = BuildRun.Attach(block, 2, "Block", 3);
			Robot robot = block.robot;
			Assert.Equal(3, robot.parts.Count);

			// the top part dragged off the robot and let go in the can is trashed; the robot keeps the others
			BuildRun.Trash(top);
			Assert.Null(top.robot);
			// Trashing the top part keeps the robot itself and its other parts, in their order.
			Assert.Equal(new[] { block, side }, robot.parts);
			Assert.Same(robot, Assert.Single(manager.robots));

			// the top bar's clear button, confirmed, still clears the robot
			BuildRun.ClearRobot();
			Assert.True(robot.isRecycled);
			Assert.Empty(manager.robots);
		}

		[Fact]
		public void RightClickMenuOffersAPartsActionsAndCopiesAndPastesIt()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			Part beam = InventoryRun.PlacePart(ui, "Beam");

			// A right click on the beam selects it and opens the menu with its part actions; Undo
			// is offered only in the menu opened on nothing.
			BuildRun.RightClick(beam.interactable);
			Assert.True(beam.isSelected);
			Assert.True(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Copy).interactable);
			Assert.Equal("Copy", ChallengeRun.Field<TMPro.TMP_Text>(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Copy).GetComponent<ContextHotkeyMenuItem>(), "m_ActionText").text);
			// each item's action and shortcut seen side by side
			LayoutTests.AssertTextsApart(PlayerManager.desktopPlayer.UI.transform.Find("ContextMenu"));
			Assert.True(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Clear).interactable);
			Assert.Null(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Undo));

			// a left press in the view outside its items closes it; a right click elsewhere opens the menu there; Escape (the pause
			// menu's key too) closes it and opens no pause menu
			GameObject paused = ChallengeRun.Field<GameObject>(PlayerManager.desktopPlayer.UI.pauseUI, "m_Holder");
			Input.mousePosition = BuildRun.ScreenPoint(PlayerManager.desktopPlayer.UI.viewport) + new Vector2(-300, 0);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.Null(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Clear));
			BuildRun.RightClick(beam.interactable);
			// RightClick(null) opens the menu on empty space, where Undo is offered and the part's
			// Clear is not.
			BuildRun.RightClick(null);
			Assert.Null(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Clear));
			Assert.NotNull(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Undo));
			PlayerRun.Tap(KeyCode.Escape);
			Assert.Null(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Undo));
			Assert.False(paused.activeSelf);
			// opened at the view's lower right corner, its items stay on the screen
			Rect view = LayoutTests.ScreenBox(PlayerManager.desktopPlayer.UI.viewport);
			Input.mousePosition = new Vector2(view.xMax - 10, view.yMin + 10);
			PlayerRun.Tap(KeyCode.Mouse1);
			StandIn.Step();
			LayoutTests.AssertTextsApart(PlayerManager.desktopPlayer.UI.transform.Find("ContextMenu"));
			// under it the pause menu's backquote opens nothing
			PlayerRun.Tap(KeyCode.BackQuote);
			Assert.False(paused.activeSelf);
			PlayerRun.Tap(KeyCode.Escape);
			Assert.Null(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Undo));
			Assert.False(paused.activeSelf);
			BuildRun.RightClick(beam.interactable);
			// Copy closes the menu; paste on nothing then needs a click in the view to place the
			// copy, leaving two beams.
			ChallengeRun.Click(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Copy));
			StandIn.Step(2);
			Assert.Null(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Copy));

			// on nothing: paste places the copy
			BuildRun.RightClick(null);
			ChallengeRun.Click(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.Paste));
			StandIn.Step(10);
			InventoryRun.Click();
			Assert.Equal(new[] { "Beam", "Beam" }, RobotManager.I.robots.SelectMany((r) => r.parts).Select((p) => p.metadata.id));

			// on nothing: clear robot asks in words and, answered yes, clears the build robot
			Robot built = RobotManager.I.buildRobot;
			// The clear-scene item asks for confirmation, and Yes recycles the build robot.
			BuildRun.RightClick(null);
			ChallengeRun.Click(BuildRun.MenuItem(ContextHotKeyMenuData.HotKeyMenuAction.ClearScene));
			StandIn.Step(30);
			Assert.Equal("Clear the robot from the build zone?", ConfirmPanelGetter.current.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text);
			BuildRun.Click(ConfirmPanelGetter.current, "Yes");
			Assert.True(built.isRecycled);
		}

		/// <summary>Takes a block from the inventory and starts dragging it with the grab tool: pressed over it, the mouse moved on.</summary>
		static private Part DragNewBlock(DesktopPlayer inPlayer)
		{
			Part part = BuildRun.Place("Block", new Vector3(0, 1, 0));
			PlayerRun.Point(inPlayer, part.transform.position);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			// The mouse moves 20 pixels after the press so the grab turns into a drag; two frames
			// later the hand holds the part.
			Input.mousePosition += new Vector3(0, 20, 0);
			StandIn.Step(2);
			Assert.False(inPlayer.hand.isEmpty);
			return part;
		}
	}
}
