using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class VRPlayerTests
	{
		/// <summary>The mouse hand touches the part and holds the trigger down: it holds the part's robot.</summary>
		static private void Grab(FallbackHand inHand, Part inPart)
		{
			PlayerRun.Touch(inHand, inPart.transform.position);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.Same(inPart.robot.gameObject, inHand.currentAttachedObject);
		}

		[Fact]
		public void FallbackHandGrabsAPartAndSnapsIt()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			Part fixedPart = BuildRun.Spawn("Block", new Vector3(0, 1, 4));
			Part held = BuildRun.Spawn("Block", new Vector3(1, 1, 6));
			Robot heldRobot = held.robot;

			// the hand on the part: the trigger grabs it
			Grab(hand, held);
			Assert.IsType<TransformTool>(hand.UI.tool);
			// the hand holds the part where the mouse's ray meets its face, not at its centre
			Vector3 grip = hand.transform.position - held.snapZones[5].cachedTransform.position;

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
		public void TabletSearchTypedOnTheVRKeyboardFiltersThePartsToTake()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			PartsUI parts = PlayerManager.vrPlayer.tablet.partsUI;
			KeyboardField search = parts.GetComponentsInChildren<KeyboardField>().First((f) => f.name == "Search");
			Assert.Equal(4, InventoryRun.Shown(parts).Count);

			// the hand touches the search field: it gets the field's tool; the trigger opens the keyboard by it
			PlayerRun.Touch(hand, search.transform.position);
			Assert.IsType<InputFieldTool>(hand.UI.tool);
			PlayerRun.Tap(KeyCode.Mouse0);
			Keyboard keyboard = KeyboardManager.I.GetKeyboard(Keyboard.Mode.Standard);
			Assert.True(keyboard.isOpen);
			Assert.Same(search, keyboard.activeField);
			StandIn.Step(40);

			// the hand types on the pad: the page shows the parts whose names hold the text
			KeyboardPad pad = keyboard.GetComponentInChildren<KeyboardPad>();
			foreach (string key in new string[] { "b", "e", "a", "m", "Done" })
				PlayerRun.TypeOn(hand, pad, key);
			StandIn.Step(2);
			Assert.False(keyboard.isOpen);
			Assert.Equal("Beam", search.text);
			Assert.Equal(new[] { "Beam" }, InventoryRun.Shown(parts));

			// the laser on the part's button: the trigger takes a new robot of that part into the hand
			Vector3 button = InventoryRun.Button(parts, "Beam").transform.position;
			PlayerRun.Touch(hand, button);
			PlayerRun.Tap(KeyCode.M);
			PlayerRun.Touch(hand, button);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Robot robot = RobotManager.I.robots.Last();
			Assert.Same(robot.gameObject, hand.currentAttachedObject);
			Assert.Equal("Beam", robot.parts[0].metadata.id);
		}
	
		[Fact]
		public void StartsInVRAndTheHandsHoverAndGrabByTouch()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			Assert.Equal(PlatformMode.VR, Platform.mode);
			Assert.Same(player, PlayerManager.activePlayer);
			BuildJoint joint = PlayerRun.TwoJoinedBlocks(new Vector3(0, 0, 4));
			Part part = joint.partA;

			// the hand touches a part: it hovers it and gets the part tool; the trigger grabs its robot
			PlayerRun.Touch(hand, part.transform.position);
			Assert.Same(part.interactable, hand.hoveringInteractable);
			Assert.IsType<PartTool>(hand.UI.tool);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.Same(part.robot.gameObject, hand.currentAttachedObject);
			Assert.IsType<TransformTool>(hand.UI.tool);
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
			Assert.True(hand.isEmpty);

			// with the tablet's joint tool on, touching the joint gives the joint tool: its right button moves it on to the next type
			PlayerRun.Click(player.tablet.toolBar.transform.Find("Joints").gameObject);
			Assert.Equal(VRToolMode.Joints, player.toolMode);
			JointType next = joint.GetNextJointType();
			PlayerRun.Touch(hand, joint.transform.position);
			Assert.Same(joint.interactable, hand.hoveringInteractable);
			Assert.IsType<JointTool>(hand.UI.tool);
			PlayerRun.Tap(KeyCode.L);
			Assert.Equal(next, joint.jointType);
		}
	
		[Fact]
		public void LaserGrabsAndSummonsAPartAndPressesATabletButton()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			Transform eye = hand.fallbackCamera.transform;
			LaserPointer laser = hand.UI.laserPointer;

			// button 1 turns the laser on
			PlayerRun.Tap(KeyCode.M);
			StandIn.Step(2);
			Assert.True(laser.isOn);

			// pointed at a part out ahead: the laser's sphere lands on it and the hand hovers it; the trigger grabs it
			Part part = BuildRun.Spawn("Block", eye.position + eye.forward * 50);
			PlayerRun.Touch(hand, part.transform.position);
			Assert.True(Vector3.Distance(part.transform.position, hand.hoverSphereTransform.position) < 1);
			Assert.Same(part.interactable, hand.hoveringInteractable);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.Same(part.robot.gameObject, hand.currentAttachedObject);

			// button 1 now summons it: the part comes along the laser into the hand, and the laser goes off
			PlayerRun.Tap(KeyCode.M);
			GameRun.StepUntil(() => !laser.isOn, 240);
			StandIn.Step(2);
			Assert.Same(part.robot.gameObject, hand.currentAttachedObject);
			Assert.True(Vector3.Distance(hand.transform.position, part.transform.position) < 1, part.transform.position.ToString());
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(2);

			// the laser on the tablet's joint tool button, the mouse moved over it on the screen: the trigger presses it
			PlayerRun.Tap(KeyCode.M);
			Input.mousePosition = hand.fallbackCamera.WorldToScreenPoint(player.tablet.toolBar.transform.Find("Joints").position);
			Assert.True(hand.fallbackCamera.pixelRect.Contains(Input.mousePosition));
			StandIn.Step(2);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.Equal(VRToolMode.Joints, player.toolMode);
		}
	
		[Fact]
		public void TwoGripsMoveAndScaleThePlayerWithTheTransformUIBetweenTheHands()
		{
			PlayerRun.VRSandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			VRPlayerTransform space = player.transformController;
			VRPlayerTransformUI ui = player.GetComponentInChildren<VRPlayerTransformUI>(true);
			VRHandBase right = player.hands[(int) Handedness.Right];
			VRHandBase left = player.hands[(int) Handedness.Left];
			Vector3 start = space.transform.position;
			right.transform.position = start + new Vector3(0, 1, 2);
			StandIn.Step();
			Assert.False(ui.gameObject.activeSelf);

			// both grips: the player takes hold of the world; the transform UI shows between the hands
			StandIn.PressKey(KeyCode.G);
			StandIn.PressKey(KeyCode.F);
			StandIn.Step(4);
			Assert.Equal(VRPlayerTransform.State.Listening, space.transformState);
			Assert.IsType<VRPlayerTransformTool>(right.UI.tool);
			Assert.True(ui.gameObject.activeSelf);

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
			Assert.True(Vector3.Distance((right.hoverSphereTransform.position + left.hoverSphereTransform.position) * 0.5f, ui.transform.position) < 0.01f);

			// letting go ends it; the player stays there, the UI hides
			StandIn.ReleaseKey(KeyCode.G);
			StandIn.ReleaseKey(KeyCode.F);
			StandIn.Step(2);
			Assert.Equal(VRPlayerTransform.State.Idle, space.transformState);
			Assert.True(Vector3.Distance(start + Vector3.left * 3, space.transform.position) < 0.01f);
			Assert.False(ui.gameObject.activeSelf);

			// both grips again, the hands pull apart: it is a scale, the player grows smaller, the UI's scale mark moves
			StandIn.PressKey(KeyCode.G);
			StandIn.PressKey(KeyCode.F);
			StandIn.Step(4);
			RectTransform mark = (RectTransform) ui.transform.Find("ScaleIndicator");
			float markAt = mark.anchoredPosition.x;
			right.transform.position += Vector3.right;
			left.transform.position += Vector3.left;
			StandIn.Step(2);
			Assert.Equal(VRTransformLock.Scale, space.transformLock);
			right.transform.position += Vector3.right * 2;
			left.transform.position += Vector3.left * 2;
			StandIn.Step(2);
			Assert.True(space.scale < 0.5f, space.scale.ToString());
			Assert.Equal(space.scale * space.baseScale, space.transform.localScale.x, 3);
			Assert.True(mark.anchoredPosition.x > markAt, mark.anchoredPosition.x + " " + markAt);
		}

		[Fact]
		public void BothHandsOnAPartResizeItWithTheReadoutShowingItsSize()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			VRHandBase anchor = hand.otherHand;
			VRResizeUI readout = PlayerManager.vrPlayer.GetComponentInChildren<VRResizeUI>(true);
			Part beam = BuildRun.Spawn("Beam", new Vector3(0, 1, 4));
			Vector3 end = beam.transform.TransformPoint(new Vector3(1, 0, 0));

			// the mouse hand takes the beam by one end; the anchor hand, beside it, takes it too: the resize tool
			PlayerRun.Touch(hand, end);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			StandIn.PressKey(KeyCode.Space);
			StandIn.Step(2);
			Assert.IsType<ResizeTool>(anchor.UI.tool);
			GameObject shown = readout.transform.Find("Holder").gameObject;
			Assert.True(shown.activeSelf);

			// the mouse hand pulls away along the beam: the beam grows along it, the readout shows its size
			PlayerRun.MoveFallbackHand(hand, end + beam.transform.right * 2);
			StandIn.Step(2);
			Vector3Int size = beam.resizer.size;
			Assert.True(size.x > 3 && size.y == 1 && size.z == 1, size.ToString());
			Assert.Equal(size.x + " x 1 x 1", readout.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

			// the mouse hand lets go: it ends, the readout hides, the beam keeps its size
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
			StandIn.ReleaseKey(KeyCode.Space);
			StandIn.Step(3);
			Assert.False(shown.activeSelf);
			Assert.Equal(size, beam.resizer.size);
		}

		/// <summary>The player takes hold of the world with both grips and pulls the hands along the given way: they move the other way.</summary>
		static private void GripMove(VRPlayer inPlayer, Vector3 inPull)
		{
			Transform right = inPlayer.hands[(int) Handedness.Right].transform, left = inPlayer.hands[(int) Handedness.Left].transform;
			StandIn.PressKey(KeyCode.G);
			StandIn.PressKey(KeyCode.F);
			StandIn.Step(4);
			foreach (Vector3 pull in new[] { inPull.normalized * 1.5f, inPull })
			{
				right.position += pull;
				left.position += pull;
				StandIn.Step(2);
			}
			StandIn.ReleaseKey(KeyCode.G);
			StandIn.ReleaseKey(KeyCode.F);
			StandIn.Step(2);
		}

		[Fact]
		public void APartLetGoInTheTrashCanIsTrashed()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			Vector3 can = Object.FindObjectOfType<Trashcan>().transform.position;

			// the player steps back until the can beside the build zone is in view
			GripMove(PlayerManager.vrPlayer, Vector3.forward * 6);
			Part part = BuildRun.Spawn("Block", new Vector3(0, 1, 0));
			Robot robot = part.robot;

			// the hand takes the part, carries it into the can and lets go: the part is trashed
			Grab(hand, part);
			PlayerRun.MoveFallbackHand(hand, can);
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(40);
			Assert.True(robot.isRecycled);
			Assert.Null(part.robot);
			Assert.Empty(RobotManager.I.robots);
		}
	}
}
