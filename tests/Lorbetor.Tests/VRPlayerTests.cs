using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The VR player with a headset and its two controllers: the VR rig's hands, moved and pressed through the XR stand-in.</summary>
	public class VRPlayerTests
	{
		[Fact]
		public void HandsTakePartsFromTheTabletAndSnapOneToAnother()
		{
			VRHand hand = VRRun.Sandbox();
			Assert.False(PlayerManager.vrPlayer.usingFallbackRig);
			Part fixedPart = VRRun.Place(hand, "Block", new Vector3(0, 1, 4));

			// the laser on the tablet's block button: the trigger takes a new block into the hand
			Part held = VRRun.TakeFromTablet(hand, "Block");
			Robot heldRobot = held.robot;
			Assert.NotSame(fixedPart.robot, heldRobot);
			Assert.Same(heldRobot.gameObject, hand.currentAttachedObject);

			// the hand carries it until its left face is on the other's right face; letting go joins the two
			VRRun.Reach(hand, hand.transform.position + fixedPart.snapZones[1].cachedTransform.position - held.snapZones[0].cachedTransform.position);
			Assert.True(Vector3.Distance(fixedPart.snapZones[1].cachedTransform.position, held.snapZones[0].cachedTransform.position) < 0.01f);
			PlayerRun.TouchZones(held.snapZones[0], fixedPart.snapZones[1]);
			VRRun.Trigger(hand, false, 3);
			Assert.True(hand.isEmpty);
			Assert.Same(fixedPart.robot, held.robot);
			Assert.True(heldRobot.isRecycled);
			Assert.Single(fixedPart.robot.buildJoints);

			// the laser off, the hand touches the part: it hovers it and gets the part tool; the trigger grabs its robot
			VRRun.Laser(hand, false);
			VRRun.Reach(hand, held.transform.position);
			Assert.Same(held.interactable, hand.hoveringInteractable);
			Assert.IsType<PartTool>(hand.UI.tool);
			VRRun.Trigger(hand, true);
			Assert.Same(held.robot.gameObject, hand.currentAttachedObject);
			Assert.IsType<TransformTool>(hand.UI.tool);
		}

		[Fact]
		public void TheLaserPicksATabletTabAndTheJointsToolWithWhichTheHandTurnsAJoint()
		{
			VRHand hand = VRRun.Sandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			Transform tablet = player.tablet.transform;
			BuildJoint joint = VRRun.TwoJoinedBlocks(hand, new Vector3(0, 1, 4));

			// the laser on the paint tab: the trigger opens its page in place of the parts page
			VRRun.Press(hand, tablet.Find("Tabs/PaintTab"));
			Assert.True(tablet.Find("PaintTab").gameObject.activeInHierarchy);
			Assert.False(player.tablet.partsUI.gameObject.activeInHierarchy);

			// on the tool bar's joint tool: the joints mode
			VRRun.Press(hand, player.tablet.toolBar.transform.Find("Joints"));
			Assert.Equal(VRToolMode.Joints, player.toolMode);

			// the laser off, the hand touches the joint: it gets the joint tool, whose pad right moves it on to the next type
			VRRun.Laser(hand, false);
			JointType next = joint.GetNextJointType();
			VRRun.Reach(hand, joint.transform.position);
			Assert.Same(joint.interactable, hand.hoveringInteractable);
			Assert.IsType<JointTool>(hand.UI.tool);
			VRRun.Pad(hand, new Vector2(1, 0));
			Assert.Equal(next, joint.jointType);
		}

		[Fact]
		public void TheHandPaintsAPartWithTheTabletsFill()
		{
			VRHand hand = VRRun.Sandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			Transform tablet = player.tablet.transform;
			Part plate = VRRun.Place(hand, "Plate", new Vector3(0, 1, 4));
			Color baseColor = plate.material.GetColor(0);

			// the paint tab's fill mode, and the tool bar's paint tool
			VRRun.Press(hand, tablet.Find("Tabs/PaintTab"));
			VRRun.Press(hand, tablet.Find("PaintTab/PaintModes/VertexFill"));
			VRRun.Press(hand, player.tablet.toolBar.transform.Find("Paint"));
			Assert.Equal(VRToolMode.Paint, player.toolMode);

			// the laser off, the hand passes over the plate and off it: with nothing to touch it takes the paint tool, its fill cursor shown
			VRRun.Laser(hand, false);
			VRRun.Reach(hand, plate.transform.position);
			VRRun.Reach(hand, plate.transform.position + Vector3.up * 6, 4);
			Assert.IsType<VRPaintTool>(hand.UI.tool);
			Assert.True(hand.GetComponentInChildren<VRPaintCursorModel>().transform.Find("FillCursor").gameObject.activeSelf);

			// back on the plate, the trigger fills its custom slots with the fill colour
			VRRun.Reach(hand, plate.transform.position);
			Assert.IsType<VRPaintTool>(hand.UI.tool);
			VRRun.Click(hand);
			Color fill = RobotManager.I.paintThemeManager.activeVertexColor;
			Assert.NotEqual(fill, baseColor);
			for (int slot = 1; slot <= 5; slot++)
				Assert.Equal(fill, plate.material.GetColor(slot));
			Assert.Equal(baseColor, plate.material.GetColor(0));

			// off the plate, the painting hand's button 1 turns its laser on, which opens the tablet's parts page
			VRRun.Reach(hand, plate.transform.position + Vector3.up * 6);
			VRRun.Press(hand, tablet.Find("Tabs/PartsTab"));
			Assert.IsType<VRPaintTool>(hand.UI.tool);
			Assert.True(hand.UI.laserPointer.isOn);
			Assert.True(player.tablet.partsUI.gameObject.activeInHierarchy);
			Assert.False(tablet.Find("PaintTab").gameObject.activeInHierarchy);

			// the painting hand's laser and trigger on the tool bar's Select change the tool; so do the erasing hand's
			Transform tools = player.tablet.toolBar.transform;
			VRRun.Press(hand, tools.Find("Select"));
			Assert.Equal(VRToolMode.Select, player.toolMode);
			Assert.IsType<VRSelectTool>(hand.UI.tool);
			VRRun.Press(hand, tools.Find("Erase"));
			Assert.Equal(VRToolMode.Erase, player.toolMode);
			Assert.IsType<VREraseTool>(hand.UI.tool);
			VRRun.Press(hand, tools.Find("Select"));
			Assert.Equal(VRToolMode.Select, player.toolMode);
			Assert.IsType<VRSelectTool>(hand.UI.tool);
		}

		[Fact]
		public void TheLaserGrabsAPartAheadAndSummonsItIntoTheHand()
		{
			VRHand hand = VRRun.Sandbox();
			Part part = VRRun.Place(hand, "Block", new Vector3(0, 1, 30));

			// pointed at the part out ahead: the laser's sphere lands on it and the hand hovers it; the trigger grabs it
			VRRun.Laser(hand, true);
			VRRun.PointAt(hand, part.transform.position);
			Assert.True(Vector3.Distance(part.transform.position, hand.hoverSphereTransform.position) < 1);
			Assert.Same(part.interactable, hand.hoveringInteractable);
			VRRun.Trigger(hand, true);
			Assert.Same(part.robot.gameObject, hand.currentAttachedObject);

			// button 1 now summons it: the part comes along the laser into the hand, and the laser goes off
			VRRun.Button1(hand);
			GameRun.StepUntil(() => !hand.UI.laserPointer.isOn, 240);
			StandIn.Step(2);
			Assert.Same(part.robot.gameObject, hand.currentAttachedObject);
			Assert.True(Vector3.Distance(hand.transform.position, part.transform.position) < 1, part.transform.position.ToString());
		}

		[Fact]
		public void TheTabletsFiltersFindThePartsToTakeAndAHandOpensAPartsProperties()
		{
			VRHand hand = VRRun.Sandbox();
			Tablet tablet = PlayerManager.vrPlayer.tablet;
			PartsUI parts = tablet.partsUI;
			CategoryListUI categories = parts.GetComponentInChildren<CategoryListUI>();
			KeyboardField search = parts.GetComponentsInChildren<KeyboardField>().First((f) => f.name == "Search");
			Assert.Equal(4, InventoryRun.Shown(parts).Count);

			// the laser on the structure parts' category and on the flag of the plain parts (not resizable, for rods only,
			// controllable nor configurable): the page shows those structure parts, of which the block is taken to the point
			VRRun.Press(hand, categories.items.First((c) => c.databaseNode.data.displayName == "Structure").transform);
			VRRun.Press(hand, parts.GetComponentsInChildren<PartFilterItem>().First((f) => f.value == PartFilterFlags.Other).transform);
			Assert.Equal(new[] { "Block", "Plate", "Rod", "Hub" }, InventoryRun.Shown(parts));
			Part block = VRRun.Place(hand, "Block", new Vector3(0, 1, 4));
			Assert.Equal("Block", block.metadata.id);

			// the laser on all the parts and on the filter's clear button; the hand touches the search field: it gets the field's
			// tool; the trigger takes the field, and what is typed into it (the VR keyboard opens only in Development mode) leaves
			// the page the parts whose names hold the text
			VRRun.Press(hand, categories.items.First((c) => c.databaseNode.data.displayName == "All Parts").transform);
			VRRun.Press(hand, parts.transform.Find("Filter/Clear"));
			VRRun.Laser(hand, false);
			VRRun.Reach(hand, search.transform.position);
			Assert.IsType<InputFieldTool>(hand.UI.tool);
			VRRun.Click(hand);
			Assert.False(KeyboardManager.I.GetKeyboard(Keyboard.Mode.Standard).isOpen);
			BuildRun.Keys("motor\n");
			StandIn.Step(2);
			Assert.Equal(new[] { "DCMotor" }, InventoryRun.Shown(parts));

			// the laser on the part's button: the trigger takes a new robot of that part into the hand, which lets go of it ahead
			VRRun.Reach(hand, Vector3.zero);
			Part motor = VRRun.TakeFromTablet(hand, "DCMotor");
			VRRun.Reach(hand, hand.transform.position + new Vector3(0, 1, 8) - motor.transform.position);
			VRRun.Trigger(hand, false, 3);

			// the laser on the motor gives the hand the part tool: button 1, its configure action, opens the tablet's properties page on it
			VRRun.PointAt(hand, motor.transform.position);
			Assert.IsType<PartTool>(hand.UI.tool);
			VRRun.Button1(hand);
			Assert.True(tablet.propertiesUI.gameObject.activeInHierarchy);
			Assert.False(parts.gameObject.activeInHierarchy);
			Assert.Equal(new[] { motor }, tablet.propertiesUI.partButtonHandler.selectedParts());

			// its speed slider takes the value where the laser meets it: pressed at three quarters of its width, then held there
			// and dragged to a quarter
			Slider speed = tablet.propertiesUI.GetComponentsInChildren<PropertySlider>().First((c) => c.transform.Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text == "Speed").slider;
			VRRun.Press(hand, speed.transform, 0.75f);
			Assert.Equal(540, speed.value, 0);
			VRRun.PointAt(hand, VRRun.Across(speed.transform, 0.75f));
			VRRun.Trigger(hand, true);
			VRRun.PointAt(hand, VRRun.Across(speed.transform, 0.25f));
			VRRun.Trigger(hand, false);
			Assert.Equal(180, speed.value, 0);
			Assert.Equal(180, motor.properties.Get<float>("maxVelocity").Value, 0);

			// the motor selected by it, the laser on the block and the pad down select the block too; the tool bar's floor puts
			// them down on the build zone's floor, and its trash deletes them
			VRRun.PointAt(hand, block.transform.position);
			VRRun.Pad(hand, new Vector2(0, -1));
			Assert.Equal(new[] { motor, block }, RobotManager.I.partSelection.objects);
			VRRun.Press(hand, tablet.toolBar.transform.Find("Floor"));
			Assert.Equal(Playspace.activeBuildZone.transform.position.y, RobotUtil.CalculateWorldColliderBounds(new[] { block, motor }).min.y, 3);
			Assert.Equal(new Vector3(0, block.transform.position.y, 4), block.transform.position);
			VRRun.Press(hand, tablet.toolBar.transform.Find("Trash"));
			Assert.Empty(RobotManager.I.robots);

			// a microcontroller snapped onto a new motor, its properties opened by button 1: its first port's assign button, pressed
			// by the laser, waits for the part that the laser then picks with the trigger, and links the port to it
			VRRun.Press(hand, tablet.transform.Find("Tabs/PartsTab"));
			motor = VRRun.Place(hand, "DCMotor", new Vector3(0, 1, 4));
			VRRun.Press(hand, tablet.transform.Find("Tabs/PartsTab"));
			VRRun.Search(hand, "micro");
			VRRun.Reach(hand, Vector3.zero);
			Part micro = VRRun.TakeFromTablet(hand, "Microcontroller");
			VRRun.Snap(hand, micro, 3, motor, 2);
			VRRun.Laser(hand, false);
			VRRun.Reach(hand, Vector3.zero);
			GameRun.StepUntil(() => !RobotManager.I.isProcessing && micro.robot == motor.robot, 60);
			VRRun.Laser(hand, true);
			VRRun.PointAt(hand, micro.transform.position);
			VRRun.Button1(hand);
			Transform port = tablet.propertiesUI.GetComponentInChildren<PropertyScriptHub>().transform.Find("Ports/Port0");
			VRRun.Press(hand, port.Find("Assign"));
			VRRun.PointAt(hand, motor.transform.position);
			VRRun.Click(hand);
			Assert.True(micro.robot.TryGetPartLink(micro.runtimeId, out var links) && links.Values.Contains(motor.runtimeId));
			Assert.False(port.Find("AssigningCover").gameObject.activeSelf);
			// the trigger that picked grabbed nothing, and the tablet's Undo takes the link away
			Assert.Null(hand.currentAttachedObject);
			VRRun.Press(hand, tablet.transform.Find("BottomBar/Edit/UndoRedo/Undo"));
			Assert.False(micro.robot.TryGetPartLink(micro.runtimeId, out links) && links.Values.Contains(motor.runtimeId));
			// the microcontroller trashed by the other hand while a pick waits: the trigger on the motor then picks nothing, with no
			// error, and the hand grabs again
			VRRun.Press(hand, port.Find("Assign"));
			VRHandBase left = VRRun.Hand(Handedness.Left);
			VRRun.Laser(left, true);
			VRRun.PointAt(left, micro.transform.position);
			VRRun.Press(left, tablet.toolBar.transform.Find("Trash"));
			VRRun.PointAt(hand, motor.transform.position);
			VRRun.Click(hand);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
			VRRun.Trigger(hand, true);
			Assert.Same(motor.robot.gameObject, hand.currentAttachedObject);
		}

		[Fact]
		public void TheRecordCamAndACockpitFromTheTabletTakeTheLaserOnTheirScreenAndSeat()
		{
			VRHand hand = VRRun.Sandbox();
			PartsUI parts = PlayerManager.vrPlayer.tablet.partsUI;
			VRRun.Press(hand, parts.GetComponentInChildren<CategoryListUI>().items.First((c) => c.databaseNode.data.displayName == "Gadgets").transform);
			for (int page = 0; page < 5 && !InventoryRun.Shown(parts).Contains("RecordCam"); page++)
			{
				VRRun.Press(hand, parts.transform.Find("Pages/Controls/Next"));
				StandIn.Step();
			}

			// the laser on its button, the trigger held: the one record camera is in the hand; carried aside and let go, it stays out and its button hides
			PartButton button = InventoryRun.Button(parts, "RecordCam");
			VRRun.Laser(hand, true);
			VRRun.PointAt(hand, button.transform.position);
			VRRun.Trigger(hand, true);
			SingletonPart cam = SingletonPart.GetActive(PartType.RecordCam);
			Assert.Same(cam.gameObject, hand.currentAttachedObject);
			VRRun.Reach(hand, new Vector3(6, 0, 0));
			VRRun.Trigger(hand, false, 10);
			Assert.Null(hand.currentAttachedObject);
			Assert.True(cam.gameObject.activeSelf);
			Assert.False(button.gameObject.activeSelf);
			// the hand that let it go turns its laser off and on again
			VRRun.Laser(hand, false);

			// the laser on its screen's orbit speed and field of view, and the keys typed there, set the camera's orbit speed and both its cameras' field of view
			RecordCam record = cam.GetComponent<RecordCam>();
			Transform screen = cam.transform.Find("Screen");
			VRRun.Press(hand, screen.Find("OrbitSpeed"));
			BuildRun.Keys("12\n");
			VRRun.Press(hand, screen.Find("FOV"));
			BuildRun.Keys("45\n");
			Assert.Equal(12, record.orbitSpeed);
			Assert.True(record.cam_vr.fieldOfView == 45 && record.cam_desktop.fieldOfView == 45);

			// the laser on its screen's mode toggles turns each mode on: the camera follows, looks at the robot and sees everything
			foreach (string mode in new[] { "ShowPlayer", "FollowPlayer", "LookAtRobot" })
				VRRun.Press(hand, screen.Find(mode));
			Assert.True(record.isFollowing && record.isLookAt);
			Assert.True(record.cam_vr.cullingMask == -1 && record.cam_desktop.cullingMask == -1);

			// the other hand's touch on each turns it off again
			VRHandBase other = hand.otherHand;
			Vector3 rest = other.transform.position;
			foreach (string mode in new[] { "ShowPlayer", "FollowPlayer", "LookAtRobot" })
			{
				VRRun.Reach(other, screen.Find(mode).position);
				VRRun.Click(other);
				VRRun.Reach(other, rest);
				Assert.False(screen.Find(mode).GetComponent<Toggle>().isOn);
			}
			Assert.False(record.isFollowing || record.isLookAt);

			// the laser on its orbit toggle (last, since it moves the camera round the player) turns orbiting on
			VRRun.Press(hand, screen.Find("Orbit"));
			Assert.True(record.isOrbiting);

			// a cockpit from the tablet's controls: the laser on its seat's button seats the player in it (its scale marker hidden), and the other hand on it stands them up
			// where and at the size they stood (the marker shown again)
			VRRun.Press(hand, parts.GetComponentInChildren<CategoryListUI>().items.First((c) => c.databaseNode.data.displayName == "Control").transform);
			Part cockpit = VRRun.Place(hand, "Cockpit", new Vector3(0, 1, 6));
			Transform player = PlayerManager.vrPlayer.transform, stood = player.parent;
			Vector3 standing = player.position;
			Transform seat = cockpit.transform.Find("Seat/SeatButton");
			VRRun.Press(hand, seat);
			Assert.Same(cockpit.transform, player.parent);
			Assert.False(((Cockpit) cockpit).playerScaleObj.activeSelf);
			VRRun.Reach(other, seat.position);
			VRRun.Click(other);
			Assert.Same(stood, player.parent);
			Assert.True(player.position == standing && player.lossyScale == Vector3.one);
			Assert.True(((Cockpit) cockpit).playerScaleObj.activeSelf);

			// seated in it, a second cockpit's seat touched takes the player from it, and touched again stands them up where they stood
			Transform secondSeat = VRRun.Place(hand, "Cockpit", new Vector3(3, 1, 6)).transform.Find("Seat/SeatButton");
			VRRun.Press(hand, seat);
			VRRun.Reach(other, secondSeat.position);
			VRRun.Click(other);
			Assert.Same(secondSeat.parent.parent, player.parent);
			Assert.True(((Cockpit) cockpit).playerScaleObj.activeSelf);
			VRRun.Reach(other, secondSeat.position);
			VRRun.Click(other);
			Assert.Same(stood, player.parent);
			Assert.True(player.position == standing);
		}

		[Fact]
		public void TwoGripsMoveAndScaleThePlayerWithTheTransformUIBetweenTheHands()
		{
			VRHand right = VRRun.Sandbox();
			VRHandBase left = VRRun.Hand(Handedness.Left);
			VRPlayer player = PlayerManager.vrPlayer;
			VRPlayerTransform space = player.transformController;
			VRPlayerTransformUI ui = player.GetComponentInChildren<VRPlayerTransformUI>(true);
			Vector3 start = space.transform.position;
			VRRun.Reach(right, start + new Vector3(0, 1, 2));
			Assert.False(ui.gameObject.activeSelf);

			// both grips: the player takes hold of the world; the transform UI shows between the hands
			VRRun.Grips(true);
			Assert.Equal(VRPlayerTransform.State.Listening, space.transformState);
			Assert.IsType<VRPlayerTransformTool>(right.UI.tool);
			Assert.True(ui.gameObject.activeSelf);

			// the hands move past the threshold together: it is a move
			VRRun.Move(Vector3.right * 4, right, left);
			Assert.Equal(VRPlayerTransform.State.Transforming, space.transformState);
			Assert.Equal(VRTransformLock.Translate, space.transformLock);

			// the hands pull on to the right: the player moves the other way, the hands stay where they hold the world
			start = space.transform.position;
			Vector3 hold = right.transform.position;
			VRRun.Move(Vector3.right * 3, right, left);
			Assert.True(Vector3.Distance(start + Vector3.left * 3, space.transform.position) < 0.01f, space.transform.position.ToString());
			Assert.True(Vector3.Distance(hold, right.transform.position) < 0.01f);
			Assert.True(Vector3.Distance((right.hoverSphereTransform.position + left.hoverSphereTransform.position) * 0.5f, ui.transform.position) < 0.01f);

			// letting go ends it; the player stays there, the UI hides
			VRRun.Grips(false);
			Assert.Equal(VRPlayerTransform.State.Idle, space.transformState);
			Assert.True(Vector3.Distance(start + Vector3.left * 3, space.transform.position) < 0.01f);
			Assert.False(ui.gameObject.activeSelf);

			// both grips again, the hands pull apart: it is a scale, the player grows smaller, the UI's scale mark moves
			VRRun.Grips(true);
			RectTransform mark = (RectTransform) ui.transform.Find("ScaleIndicator");
			float markAt = mark.anchoredPosition.x;
			VRRun.Move(Vector3.right * 2, right);
			VRRun.Move(Vector3.left * 2, left);
			Assert.Equal(VRTransformLock.Scale, space.transformLock);
			VRRun.Move(Vector3.right * 2, right);
			VRRun.Move(Vector3.left * 2, left);
			Assert.True(space.scale < 0.5f, space.scale.ToString());
			Assert.Equal(space.scale * space.baseScale, space.transform.localScale.x, 3);
			Assert.True(mark.anchoredPosition.x > markAt, mark.anchoredPosition.x + " " + markAt);
		}

		[Fact]
		public void BothHandsOnAPartResizeItWithTheReadoutShowingItsSize()
		{
			VRHand hand = VRRun.Sandbox();
			VRHandBase other = hand.otherHand;
			VRResizeUI readout = PlayerManager.vrPlayer.GetComponentInChildren<VRResizeUI>(true);
			Part beam = VRRun.Place(hand, "Beam", new Vector3(0, 1, 4));
			Vector3 end = beam.transform.TransformPoint(new Vector3(1, 0, 0));

			// the right hand takes the beam by one end; the left hand, beside it, takes it too: the resize tool
			VRRun.Reach(hand, end);
			VRRun.Trigger(hand, true);
			VRRun.Reach(other, end);
			VRRun.Trigger(other, true);
			Assert.IsType<ResizeTool>(other.UI.tool);
			GameObject shown = readout.transform.Find("Holder").gameObject;
			Assert.True(shown.activeSelf);

			// the right hand pulls away along the beam: the beam grows along it, the readout shows its size
			VRRun.Move(beam.transform.right * 2, hand);
			Vector3Int size = beam.resizer.size;
			Assert.True(size.x > 3 && size.y == 1 && size.z == 1, size.ToString());
			Assert.Equal(size.x + " x 1 x 1", readout.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

			// the right hand lets go: it ends, the readout hides, the beam keeps its size; the left one too: the edit is done, and Play goes live
			VRRun.Trigger(hand, false, 3);
			VRRun.Trigger(other, false, 3);
			Assert.False(shown.activeSelf);
			Assert.Equal(size, beam.resizer.size);
			VRRun.Reach(hand, PlayerManager.vrPlayer.cameraTransform.position);
			VRRun.Press(hand, PlayerManager.vrPlayer.tablet.transform.Find("BottomBar/Edit/Play"));
			GameRun.StepUntil(() => Playspace.liveMode, 120);
		}

		[Fact]
		public void APartLetGoInTheTrashCanIsTrashed()
		{
			VRHand hand = VRRun.Sandbox();
			Vector3 can = Object.FindObjectOfType<Trashcan>().transform.position;

			// the player steps back with both grips until the can beside the build zone is in reach
			VRHandBase left = VRRun.Hand(Handedness.Left);
			VRRun.Grips(true);
			VRRun.Move(Vector3.forward * 4, hand, left);
			VRRun.Move(Vector3.forward * 6, hand, left);
			VRRun.Grips(false);

			// the hand, back by the head, takes a block from the tablet, carries it into the can and lets go: the part is trashed
			VRRun.Reach(hand, PlayerManager.vrPlayer.cameraTransform.position);
			Part part = VRRun.TakeFromTablet(hand, "Block");
			Robot robot = part.robot;
			VRRun.Reach(hand, can + hand.transform.position - part.transform.position);
			VRRun.Trigger(hand, false, 40);
			Assert.True(robot.isRecycled);
			Assert.Null(part.robot);
			Assert.Empty(RobotManager.I.robots);

			// the one record camera, taken from its own button (the hand before the tablet) and let go in the can, is put away, and its button shows
			// again; taken again, it goes in the can again
			PartsUI parts = PlayerManager.vrPlayer.tablet.partsUI;
			VRRun.Reach(hand, PlayerManager.vrPlayer.tablet.transform.position + new Vector3(0.2f, 0, -0.3f));
			Vector3 byTablet = hand.transform.position;
			VRRun.Press(hand, parts.GetComponentInChildren<CategoryListUI>().items.First((c) => c.databaseNode.data.displayName == "Gadgets").transform);
			for (int page = 0; page < 5 && !InventoryRun.Shown(parts).Contains("RecordCam"); page++)
				VRRun.Press(hand, parts.transform.Find("Pages/Controls/Next"));
			PartButton button = InventoryRun.Button(parts, "RecordCam");
			for (int round = 0; round < 2; round++)
			{
				VRRun.Reach(hand, byTablet);
				VRRun.PointAt(hand, button.transform.position);
				VRRun.Trigger(hand, true);
				SingletonPart cam = SingletonPart.GetActive(PartType.RecordCam);
				Assert.Same(cam.gameObject, hand.currentAttachedObject);
				VRRun.Reach(hand, can + hand.transform.position - cam.transform.position);
				VRRun.Trigger(hand, false, 40);
				Assert.False(cam.gameObject.activeSelf);
				Assert.True(button.gameObject.activeSelf);
			}
		}

		[Fact]
		public void AnOculusHeadsetsHandsReadTheControllersThroughUnitysXRInput()
		{
			// the hands' input devices are the XR ones for any headset but OpenVR's; its controllers take a block from the tablet
			VRHand hand = VRRun.Sandbox("Oculus");
			Assert.IsType<XRControllerDevice>(hand.input);
			Part part = VRRun.Place(hand, "Block", new Vector3(0, 1, 4));
			Assert.Equal(new Vector3(0, 1, 4), part.transform.position);
			Assert.True(hand.isEmpty);

			// the controllers sleep and wake: each comes back as a new device, which its hand reads from then on
			StandIn.ConnectControllers(false);
			StandIn.ConnectControllers(true);
			Assert.Equal(new Vector3(2, 1, 4), VRRun.Place(hand, "Block", new Vector3(2, 1, 4)).transform.position);
		}

		[Fact]
		public void WithoutControllersTheConsoleTurnsOnTheFallbackRigWhoseMouseHandSnapsAPart()
		{
			// a headset whose controllers are off: the VR rig comes on with no hands
			PlayerRun.HeadsetToMainMenu();
			StandIn.ConnectControllers(false);
			BuildRun.Enter();
			VRPlayer player = PlayerManager.vrPlayer;
			Assert.False(player.usingFallbackRig);
			Assert.Empty(player.hands);

			// the debug console's fallback command: the mouse-and-keys rig, its right hand at the mouse
			DebugConsoleTests.Type("togglefallback");
			Assert.True(player.usingFallbackRig);
			FallbackHand hand = (FallbackHand) player.hands[(int) Handedness.Right];
			Part fixedPart = BuildRun.Spawn("Block", new Vector3(0, 1, 4));
			Part held = BuildRun.Spawn("Block", new Vector3(1, 1, 6));

			// the hand on the part: the trigger (the mouse's left button) grabs it
			PlayerRun.Touch(hand, held.transform.position);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.Same(held.robot.gameObject, hand.currentAttachedObject);
			// the hand holds the part where the mouse's ray meets its face, not at its centre
			Vector3 grip = hand.transform.position - held.snapZones[5].cachedTransform.position;

			// the mouse and wheel carry the hand until the part's back face is on the other's front face
			PlayerRun.MoveFallbackHand(hand, fixedPart.snapZones[4].cachedTransform.position + grip);
			Assert.True(Vector3.Distance(fixedPart.snapZones[4].cachedTransform.position, held.snapZones[5].cachedTransform.position) < 0.01f);

			// the faces touch; letting go of the trigger drops the part into the other's robot, joined to it
			PlayerRun.TouchZones(held.snapZones[5], fixedPart.snapZones[4]);
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
			Assert.Single(fixedPart.robot.buildJoints);
			Assert.Same(fixedPart.robot, held.robot);
		}

		[Fact]
		public void TheHeldSelectionIsClonedIntoTheHandWithThePadsLeftButton()
		{
			VRHand hand = VRRun.Sandbox();
			BuildJoint joint = VRRun.TwoJoinedBlocks(hand, new Vector3(0, 1, 4));
			Robot robot = joint.robot;
			Part a = robot.parts[0], b = robot.parts[1];

			// the hand touches each block in turn and the pad down selects it; on the second, the trigger takes the robot
			VRRun.Reach(hand, a.transform.position);
			VRRun.Pad(hand, new Vector2(0, -1));
			VRRun.Reach(hand, b.transform.position);
			VRRun.Pad(hand, new Vector2(0, -1));
			Assert.True(a.isSelected && b.isSelected);
			VRRun.Trigger(hand, true);
			Assert.Same(robot.gameObject, hand.currentAttachedObject);
			Assert.IsType<TransformTool>(hand.UI.tool);
			Assert.True(hand.UI.leftButton.isVisible);

			// the pad left (the hand UI's clone button): a new robot of the two blocks is in the hand, the original let go
			VRRun.Pad(hand, new Vector2(-1, 0));
			Robot clone = RobotManager.I.robots.Last();
			Assert.NotSame(robot, clone);
			Assert.Same(clone.gameObject, hand.currentAttachedObject);
			Assert.False(robot.throwable.isAttached);

			// once built, the clone has both blocks, joined, and is the selection now
			GameRun.StepUntil(() => clone.isEditable, 60);
			Assert.Equal(new[] { "Block", "Block" }, clone.parts.Select((p) => p.metadata.id));
			Assert.Single(clone.buildJoints);
			Assert.True(clone.parts.All((p) => p.isSelected) && !a.isSelected && !b.isSelected);
			Assert.Equal(2, robot.parts.Count);
		}
	}
}
