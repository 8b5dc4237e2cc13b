using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class VRPlayerTests
	{
		[Fact]
		public void FallbackHandGrabsAPartAndSnapsIt()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			Part fixedPart = BuildRun.Spawn("Block", new Vector3(0, 1, 4));
			Part held = BuildRun.Spawn("Block", new Vector3(1, 1, 6));
			Robot heldRobot = held.robot;

			// the hand on the part: the trigger grabs it
			hand.transform.position = held.transform.position;
			hand.HoverLock(held.interactable);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.Same(heldRobot.gameObject, hand.currentAttachedObject);
			Assert.IsType<TransformTool>(hand.UI.tool);
			Vector3 grip = held.transform.position - held.snapZones[5].cachedTransform.position;

			// the mouse and wheel carry the hand until the part's back face is on the other's front face
			PlayerRun.MoveFallbackHand(hand, fixedPart.snapZones[4].cachedTransform.position + grip);
			Assert.True(Vector3.Distance(fixedPart.snapZones[4].cachedTransform.position, held.snapZones[5].cachedTransform.position) < 0.01f);

			// the faces touch; letting go of the trigger drops the part, which joins the other
			PlayerRun.TouchZones(held.snapZones[5], fixedPart.snapZones[4]);
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
			Assert.True(hand.isEmpty);
			Assert.Same(fixedPart.robot, held.robot);
			Assert.True(heldRobot.isRecycled);
			Assert.Single(fixedPart.robot.buildJoints);
		}
	
		[Fact]
		public void FallbackHandTakesAPartFromTheTablet()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			PartsUI parts = PlayerManager.vrPlayer.tablet.partsUI;
			PartButton button = InventoryRun.Button(parts, "Block");

			// the hand on the tablet's part button: the trigger takes a new robot of that part into the hand
			hand.HoverLock(button.GetComponent<Interactable>());
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Robot robot = RobotManager.I.robots.Last();
			Assert.Same(robot.gameObject, hand.currentAttachedObject);
			Assert.Equal("Block", robot.parts[0].metadata.id);
		}
	
		[Fact]
		public void HoverToolsSelectAPartAndChangeAJoint()
		{
			VRHandBase hand = PlayerRun.VRSandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			BuildJoint joint = PlayerRun.TwoJoinedBlocks();
			Part part = joint.partA;

			// hovering a part gives the hand the part tool: its down button selects the part
			hand.HoverLock(part.interactable);
			StandIn.Step();
			Assert.IsType<PartTool>(hand.UI.tool);
			PlayerRun.Tap(KeyCode.K);
			Assert.True(part.isSelected);
			hand.HoverUnlock(part.interactable);
			StandIn.Step(2);
			Assert.IsType<VRSelectTool>(hand.UI.tool);

			// with the tablet's joint tool on, hovering a joint gives the joint tool: its right button moves it on to the next type
			PlayerRun.Click(player.tablet.toolBar.transform.Find("Joints").gameObject);
			Assert.Equal(VRToolMode.Joints, player.toolMode);
			JointType next = joint.GetNextJointType();
			hand.HoverLock(joint.interactable);
			StandIn.Step();
			Assert.IsType<JointTool>(hand.UI.tool);
			PlayerRun.Tap(KeyCode.L);
			Assert.Equal(next, joint.jointType);
		}
	
		[Fact]
		public void LaserPointerSummonsAPart()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			Transform eye = hand.fallbackCamera.transform;
			LaserPointer laser = hand.UI.laserPointer;

			// button 1 turns the laser on: it points ahead, its sphere at its full reach
			hand.transform.position = eye.position + eye.forward;
			PlayerRun.Tap(KeyCode.M);
			StandIn.Step(2);
			Assert.True(laser.isOn);
			Vector3 reach = eye.position + eye.forward * LaserPointer.MaxDistance;
			Assert.True(Vector3.Distance(reach, hand.hoverSphereTransform.position) < 0.01f);

			// a part out there: the laser's sphere on it, the trigger grabs it
			Part part = BuildRun.Spawn("Block", reach);
			hand.HoverLock(part.interactable);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.Same(part.robot.gameObject, hand.currentAttachedObject);

			// button 1 now summons it: the part comes along the laser into the hand, and the laser goes off
			PlayerRun.Tap(KeyCode.M);
			GameRun.StepUntil(() => !laser.isOn, 240);
			StandIn.Step(2);
			Assert.Same(part.robot.gameObject, hand.currentAttachedObject);
			Assert.True(Vector3.Distance(hand.transform.position, part.transform.position) < 1, part.transform.position.ToString());
		}
	
		[Fact]
		public void TwoGripsMoveThePlayer()
		{
			PlayerRun.VRSandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			VRPlayerTransform space = player.transformController;
			VRHandBase right = player.hands[(int) Handedness.Right];
			VRHandBase left = player.hands[(int) Handedness.Left];
			Vector3 start = space.transform.position;
			right.transform.position = start + new Vector3(0, 1, 2);
			StandIn.Step();

			// both grips: the player takes hold of the world
			StandIn.PressKey(KeyCode.G);
			StandIn.PressKey(KeyCode.F);
			StandIn.Step(4);
			Assert.Equal(VRPlayerTransform.State.Listening, space.transformState);
			Assert.IsType<VRPlayerTransformTool>(right.UI.tool);

			// the hands move past the threshold together: it is a move
			right.transform.position += Vector3.right * 1.5f;
			left.transform.position += Vector3.right * 1.5f;
			StandIn.Step(2);
			Assert.Equal(VRPlayerTransform.State.Transforming, space.transformState);
			Assert.Equal(VRTransformLock.Translate, space.transformLock);

			// the hands pull on to the right: the player moves the other way, the hands stay where they hold the world
			start = space.transform.position;
			Vector3 hold = right.transform.position;
			right.transform.position += Vector3.right * 3;
			left.transform.position += Vector3.right * 3;
			StandIn.Step(2);
			Assert.True(Vector3.Distance(start + Vector3.left * 3, space.transform.position) < 0.01f, space.transform.position.ToString());
			Assert.True(Vector3.Distance(hold, right.transform.position) < 0.01f);

			// letting go ends it; the player stays there
			StandIn.ReleaseKey(KeyCode.G);
			StandIn.ReleaseKey(KeyCode.F);
			StandIn.Step(2);
			Assert.Equal(VRPlayerTransform.State.Idle, space.transformState);
			Assert.True(Vector3.Distance(start + Vector3.left * 3, space.transform.position) < 0.01f);
		}
	}
}
