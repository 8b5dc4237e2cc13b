/*
 * Each test builds in a fresh workshop from BuildRun.Workshop. It places parts at world points and
 * joins them by dragging one onto another, then works the build through menu actions, key taps and
 * pointer drags. Finally it checks the robot's parts, joints and groups and the manager's undo
 * state. Players, the gizmo and the play space are reached through static accessors, so Workshop
 * has to come before anything else in a test. StandIn.Step runs frames wherever a change only
 * shows after one or more frames. Resize wraps a resizer call in a prepare and commit pair so that
 * the change is recorded as a single undoable edit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	public class RobotTests
	{
		[Fact]
		public void DeletingASelectedPartOrClearingTheBuildRobotRemovesThem()
		{
			RobotManager manager = BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Part side = BuildRun.Place("Block", new Vector3(-0.5f, 1, 3));
			Part top = BuildRun.Place("Block", new Vector3(0, 3, 3));
			// Both later blocks are joined to block. The robot returned by the last Drag is the
			// one all three end up in, and the checks below use it.
			BuildRun.Drag(side, 0, block, 1);
			Robot robot = BuildRun.Drag(top, 3, block, 2);
			// a transmitter added with the controls tab's add pop-up, then back to the inventory
			ControlsTabUI controls = PlayerManager.desktopPlayer.UI.controlsUI;
			LiveRig.OpenTab(controls);
			TransmitterCategoryListPopUp add = controls.transform.parent.GetComponentInChildren<TransmitterCategoryListPopUp>();
			LiveRig.Click(add.transform.Find("Open"));
			LiveRig.Click(add.items.First((i) => i.data == TransmitterCategory.Left).button);
			// Exactly one transmitter exists here, so the empty list after ClearRobot shows it was
			// removed with the robot and was not simply missing.
			Assert.Single(manager.transmitterManager.transmitters);
			InventoryRun.OpenTab("InventoryTab");

			BuildRun.Select(side);
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Clear);

			// After the delete, block and top stay in their order, and only the joint between them
			// is left. Side's robot becomes null rather than side being split off into a robot of
			// its own.
			Assert.Equal(new[] { block, top }, robot.parts);
			Assert.True(Assert.Single(robot.buildJoints).IsPartConnected(top));
			Assert.Null(side.robot);
			// The delete is recorded, so it can be undone.
			Assert.True(manager.canUndo);

			BuildRun.ClearRobot();

			// Clearing recycles the robot object itself, leaves no build robot and no robots at
			// all, and takes the earlier transmitter with it.
			Assert.True(robot.isRecycled);
			Assert.Null(manager.buildRobot);
			Assert.Empty(manager.robots);
			Assert.Empty(manager.transmitterManager.transmitters);
		}

		[Fact]
		public void UndoAndRedoASnapAndATrash()
		{
			RobotManager manager = BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			// The first part placed makes the build robot, which is read back from the part.
			Robot robot = block.robot;
			Part side = BuildRun.Place("Block", new Vector3(-0.5f, 1, 3));
			BuildRun.Drag(side, 0, block, 1);
			Assert.Equal(2, robot.parts.Count);

			// undone, the part is back in the build robot unjoined, where it was placed
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Undo);
			// Undo restores into the same Robot instance rather than a new one.
			Assert.Same(robot, manager.buildRobot);
			Assert.Equal(2, robot.parts.Count);
			// After undo, the part is within 0.01 of the point where it was placed.
			Assert.True(Vector3.Distance(robot.parts[1].transform.position, new Vector3(-0.5f, 1, 3)) < 0.01f);
			Assert.Empty(robot.buildJoints);
			Assert.True(manager.canRedo);

			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Redo);
			Assert.Equal(2, robot.parts.Count);
			// The redone part is read back from the robot rather than reusing side, so the checks
			// hold whether or not redo brings back the same object.
			Part redone = robot.parts[1];
			Assert.Equal("Block", redone.metadata.id);
			// The snap puts the part one unit along block's negative x in local space, for example
			// block at local (0,0,0) and the redone part at (-1,0,0).
			Assert.True(redone.transform.localPosition - block.transform.localPosition == new Vector3(-1, 0, 0));
			Assert.True(Assert.Single(robot.buildJoints).IsPartConnected(redone));

			BuildRun.Select(redone);
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Clear);
			Assert.Single(robot.parts);
			// Undoing the trash brings back both the part and its joint.
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Undo);
			Assert.Equal(2, robot.parts.Count);
			Assert.Single(robot.buildJoints);
		}

		[Fact]
		public void CopyPasteAndDuplicateASelectionIntoTheBuildRobot()
		{
			RobotManager manager = BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Robot robot = block.robot;
			BuildRun.Drag(BuildRun.Place("Beam", new Vector3(-1, 1, 3)), 1, block, 1);
			// The dragged beam is the second part of the robot.
			Part beam = robot.parts[1];

			BuildRun.Select(beam);
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Copy);
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Paste);

			// Paste adds to the existing build robot instead of making a new robot.
			Assert.Single(manager.robots);
			Assert.Equal(new[] { "Block", "Beam", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			Part pasted = robot.parts[2];
			// The selection moves onto the pasted part, which gets a runtime id of its own.
			Assert.Equal(new[] { pasted }, manager.partSelection.objects);
			Assert.NotEqual(beam.runtimeId, pasted.runtimeId);
			// The vertical offset is divided by robot.scale, so the paste must sit one robot unit
			// above the source at any scale. For example, at scale 0.5 a world offset of 0.5 gives
			// 1. The check is to three decimals.
			Assert.Equal(1f, (pasted.transform.position - beam.transform.position).y * (1 / robot.scale), 3);

			// Undo removes only the pasted beam.
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Undo);
			Assert.Equal(2, robot.parts.Count);

			// the duplicate key
			BuildRun.Select(beam);
			// D is the duplicate key, and ten frames let the copy land.
			PlayerRun.Tap(KeyCode.D);
			StandIn.Step(10);
			Assert.Equal(new[] { "Block", "Beam", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			// Unlike the paste, the duplicate sits exactly at the source's local position.
			Assert.True(robot.parts[2].transform.localPosition == beam.transform.localPosition);
		}

		[Fact]
		public void ChangingAJointsTypeChangesTheRobotsJointData()
		{
			RobotManager manager = BuildRun.Workshop();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Robot robot = BuildRun.Drag(BuildRun.Place("Block", new Vector3(-0.5f, 1, 3)), 0, block, 1);
			BuildJoint joint = Assert.Single(robot.buildJoints);
			// The selection is cleared before the joint tool is chosen.
			BuildRun.ClickAway();
			// The mask starts empty and ORs in the edits of every RobotEdited message, so the
			// check below sees whether any edit since then touched joints.
			Robot.EditMask edits = 0;
			BeauCast.Messenger.Root.Register<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited, (args) => edits |= args.edits);
			// the joint tool: a click on the joint selects it; its keys move it on to the next or previous type
			PlayerRun.Tap(KeyCode.Alpha5);
			PlayerRun.Point(PlayerManager.desktopPlayer, joint.interactable);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.True(joint.isSelected);

			// E moves the selected joint to Wheel. GetData shows that the robot's data follows the
			// type too, not just the joint object.
			PlayerRun.Tap(KeyCode.E);
			Assert.Equal(JointType.Wheel, joint.jointType);
			Assert.Equal(JointType.Wheel, robot.GetData(null).joints[0].jointType);
			Assert.True((edits & Robot.EditMask.Joints) != 0);

			// Two Q taps from Wheel end on Hatch.
			PlayerRun.Tap(KeyCode.Q);
			PlayerRun.Tap(KeyCode.Q);
			Assert.Equal(JointType.Hatch, robot.GetData(null).joints[0].jointType);

			// Clearing the selected joint writes Nothing into the data, keeps Hatch in clearedType
			// and marks the robot as broken.
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Clear);
			Assert.Equal(JointType.Nothing, robot.GetData(null).joints[0].jointType);
			Assert.Equal(JointType.Hatch, joint.clearedType);
			Assert.True(robot.isBroken);

			// Undo brings back Hatch in the data and clears the broken mark.
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Undo);
			Assert.Equal(JointType.Hatch, robot.GetData(null).joints[0].jointType);
			Assert.False(robot.isBroken);
		}

		[Fact]
		public void BuildZoneMarksARobotOutOfItsBoundsAndKeepsItFromGoingLive()
		{
			BuildRun.Workshop();
			// The active zone is read once and checked after each move.
			BuildZone zone = Playspace.activeBuildZone;
			Part part = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Assert.True(zone.inBounds);

			BuildRun.Grab(part);
			// The held part is moved 9 along z, out of the zone. The twenty frames let the bounds
			// and highlight update.
			BuildRun.MoveHeld(new Vector3(0, 0, 9));
			StandIn.Step(20);
			Assert.False(zone.inBounds);
			Assert.True(part.highlightable.isInvalid);

			// Letting go outside the zone leaves the zone out of bounds.
			BuildRun.LetGo();
			Assert.False(zone.inBounds);
			// Pressing play while out of bounds does not start live mode.
			ChallengeRun.Click(PlayerManager.desktopPlayer.UI.bottomBar.playButton.selectable);
			StandIn.Step(20);
			Assert.False(Playspace.liveMode);
			// the player log says why
			Assert.Contains(Object.FindObjectsOfType<TMPro.TMP_Text>(), (t) => t.text == "<color=red>The robot is out of the build zone</color>");

			// Moving the part 9 back along z returns it inside, and its invalid highlight is
			// cleared.
			BuildRun.Grab(part);
			BuildRun.MoveHeld(new Vector3(0, 0, -9));
			BuildRun.LetGo();
			Assert.True(zone.inBounds);
			Assert.False(part.highlightable.isInvalid);
		}

		[Fact]
		public void SelectGroupUngroupSplitOffCloneAndAlignParts()
		{
			RobotManager manager = BuildRun.Workshop();
			Part a = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Part b = BuildRun.Place("Block", new Vector3(-0.5f, 1, 3));
			Part c = BuildRun.Place("Block", new Vector3(0, 3, 3));
			BuildRun.Drag(b, 0, a, 1);
			Robot robot = BuildRun.Drag(c, 3, a, 2);

			// selecting a grouped part selects its group
			BuildRun.Select(a, b);
			// Both the part flag and the highlight show the selection, and c stays unselected.
			Assert.True(a.isSelected && a.highlightable.isSelected && b.isSelected && !c.isSelected);
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.GroupSelection);
			// Grouping makes a single group of the two selected parts.
			Assert.Equal(2, Assert.Single(robot.groups).parts.Count);
			BuildRun.ClickAway();
			// Only a is clicked, but the group brings b in, so two parts are selected.
			BuildRun.Select(a);
			Assert.Equal(2, manager.partSelection.count);
			Assert.True(b.isSelected);
			// Ungrouping drops the group and clears each part's group reference.
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.UngroupSelection);
			Assert.Empty(robot.groups);
			Assert.Null(a.group);

			// dragged, the part comes off in a robot of its own, its joint broken
			BuildRun.Grab(c);
			BuildRun.MoveHeld(new Vector3(0, 0, 3));
			// The robot is read while c is still held, since c comes back to the build robot on
			// release.
			Robot off = c.robot;
			Assert.NotSame(robot, off);
			Assert.Equal(new[] { c }, off.parts);
			Assert.Equal(new[] { a, b }, robot.parts);
			// Only the joint between a and b is left in the build robot.
			Assert.True(Assert.Single(robot.buildJoints).IsPartConnected(b));
			// let go away from the others, it joins the build robot unjoined
			BuildRun.LetGo();
			// After the drop, c is back in the same robot, and still only one joint exists, so no
			// joint was made on release.
			Assert.Same(robot, c.robot);
			Assert.Single(robot.buildJoints);

			// the duplicate key copies the selection, with its joint, into the build robot, and selects the copy
			BuildRun.Select(a, b);
			PlayerRun.Tap(KeyCode.D);
			StandIn.Step(10);
			// The copies are read from the selection, which the duplicate moves onto them.
			Part[] copy = manager.partSelection.objects.ToArray();
			Assert.Equal(new[] { "Block", "Block" }, copy.Select((p) => p.metadata.id));
			// None of the copies is an original, and the robot now holds 3 originals plus 2
			// copies.
			Assert.Empty(copy.Intersect(new[] { a, b, c }));
			Assert.Equal(5, robot.parts.Count);
			// The copied joint links the two copies to each other.
			Assert.Contains(robot.buildJoints, (j) => j.IsPartConnected(copy[0]) && j.IsPartConnected(copy[1]));

			// moved with the move tool's arrow off the parts it was copied from (which its snap zones would meet as the ring lets it
			// go), turned freely with the rotate tool's ring (Shift held), the copy squares up to the world axes with the align key
			DesktopPlayer player = PlayerManager.desktopPlayer;
			// Alpha2 picks the move tool, and its Z arrow is dragged 4 along negative z.
			PlayerRun.Tap(KeyCode.Alpha2);
			PlayerRun.DragHandle(player, TransformGizmo.I.transform.Find("Translate/Z"), new Vector3(0, 0, -4));
			PlayerRun.Tap(KeyCode.Alpha3);
			Transform ring = TransformGizmo.I.transform.Find("Rotate/Y");
			Vector3 center = TransformGizmo.I.transform.position;
			// Both points lie on the Y ring at radius lossyScale.x, 45 degrees apart. For example,
			// at scale 2, side is about 1.414, from is (-1.414,0,-1.414) and to is (0,0,-2), both
			// 2 from the center.
			float side = ring.lossyScale.x * Mathf.Sqrt(0.5f);
			Vector3 from = center + new Vector3(-side, 0, -side), to = center + new Vector3(0, 0, -side * Mathf.Sqrt(2));
			PlayerRun.Point(player, from);
			// This confirms the pointer really hovers the ring before the drag starts.
			Assert.Same(ring.gameObject, player.hand.hoveringInteractable.gameObject);
			StandIn.PressKey(KeyCode.LeftShift);
			PlayerRun.Drag(PlayerRun.OnScreen(player, from), PlayerRun.OnScreen(player, to), 4);
			StandIn.ReleaseKey(KeyCode.LeftShift);
			float turned = Quaternion.Angle(Quaternion.identity, copy[1].transform.rotation);
			// The bounds leave slack around the 45 degree sweep and exclude both 0 and 90. The
			// message reports the angle reached.
			Assert.True(turned > 10 && turned < 80, turned.ToString());
			// J squares the copy up, bringing its rotation back to within 0.01 degrees of
			// identity.
			PlayerRun.Tap(KeyCode.J);
			Assert.True(Quaternion.Angle(Quaternion.identity, copy[1].transform.rotation) < 0.01f);
		}

		/// <summary>A resize tool's drag: the part asked to take a size, as one recorded edit.</summary>
		static internal Vector3Int Resize(Part inPart, Vector3Int inSize)
		{
			// The prepare before and the commit after make the size change one recorded edit,
			// which a single Undo then reverts.
			RobotManager.I.TryPrepareBuildEdit();
			// The resizer returns the size it actually took, which can differ from the one asked
			// for.
			Vector3Int size = inPart.resizer.Resize(inSize);
			RobotManager.I.TryCommitBuildEdit();
			// Three frames let the colliders, mesh and snap zones follow the new size.
			StandIn.Step(3);
			return size;
		}

		[Fact]
		public void ResizingAPartIsConstrainedAndItsCollidersAndSnapZonesFollow()
		{
			RobotManager manager = BuildRun.Workshop();
			Part beam = BuildRun.Place("Beam", new Vector3(0, 1, 0));
			BoxCollider body = (BoxCollider) beam.colliders[0];
			// Snap zone 1 is checked as the end and zone 3 as the side.
			SnapZoneBase end = beam.snapZones[1], side = beam.snapZones[3];
			// The beam starts at 3 by 1 by 1, with one side pivot for each unit of its 3 length.
			Assert.Equal(new Vector3Int(3, 1, 1), beam.resizer.size);
			Assert.Equal(3, side.pivots.Count);

			Assert.Equal(new Vector3Int(5, 2, 1), Resize(beam, new Vector3Int(5, 2, 1)));
			Assert.True(body.size == new Vector3(5, 2, 1));
			Assert.True(beam.transform.Find("Mesh").localScale == new Vector3(5, 2, 1));
			// The end sits at half the new length: 5 / 2 = 2.5.
			Assert.True(end.cachedTransform.localPosition == new Vector3(2.5f, 0, 0));
			Assert.Equal(2, end.pivots.Count);
			// The side has 5 pivots at length 5, as it had 3 at length 3.
			Assert.Equal(5, side.pivots.Count);
			Assert.True(beam.bounds.size == new Vector3(5, 2, 1));

			// Asking for 40 by 0 by 1 gives 10 by 1 by 1: the length is held at 10 and the height
			// raised to 1.
			Assert.Equal(new Vector3Int(10, 1, 1), Resize(beam, new Vector3Int(40, 0, 1)));
			Assert.True(body.size == new Vector3(10, 1, 1));

			// Undo goes back one edit, to 5 by 2 by 1, not to the starting 3 by 1 by 1.
			BuildRun.Menu(ContextHotKeyMenuData.HotKeyMenuAction.Undo);
			Assert.Equal(new Vector3Int(5, 2, 1), beam.resizer.size);
			Assert.True(body.size == new Vector3(5, 2, 1));
		}

		[Fact]
		public void NoSnapWhereThePreviewOverlapsTheOtherRobot()
		{
			RobotManager manager = BuildRun.Workshop();
			// an L of three blocks: a beam laid along the front of its first block reaches into the third
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Part left = BuildRun.Place("Block", new Vector3(-0.5f, 1, 3));
			BuildRun.Drag(left, 0, block, 1);
			// The third block is joined to left, which completes the L.
			Robot robot = BuildRun.Drag(BuildRun.Place("Block", new Vector3(-0.5f, 1, 3)), 5, left, 4);
			Part beam = BuildRun.Place("Beam", new Vector3(0, 1, 3));
			// Bring holds the beam at the snap without letting go and returns the preview. The
			// preview collides because the beam would reach into the third block.
			SnapPreview preview = BuildRun.Bring(beam, 4, block, 4);
			Assert.True(preview.isColliding);
			BuildRun.LetGo();

			// let go, it joins the build robot unjoined
			Assert.Same(robot, Assert.Single(manager.robots));
			Assert.Equal(4, robot.parts.Count);
			Assert.Equal(2, robot.buildJoints.Count);
			Assert.DoesNotContain(robot.buildJoints, (j) => j.IsPartConnected(beam));
		}
	}
}
