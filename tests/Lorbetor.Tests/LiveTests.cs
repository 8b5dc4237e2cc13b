/*
 * Plays the robot builder end to end. Each test opens a sandbox or workshop scene, builds a robot
 * from inventory parts with BuildRun, and binds keys or hand inputs to the parts' signals with
 * LiveRig. It then goes live, holds keys, steps the simulation and checks the resulting joints,
 * lights, particles, sensor readouts and UI. Shared helpers build a standard car, flip debug
 * settings through the debug console, and give a microcontroller a waiting script so that sensors
 * report readouts. Tests that flip global settings or start scripts undo them in finally blocks,
 * and many go back to edit mode to check Stop, Undo and Redo.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>
	/// The class keeps no fields, so every test opens its own scene first and starts from what that
	/// scene sets up.
	/// </summary>
	public class LiveTests
	{
		/// <summary>A battery welded to a motor whose shaft turns a wheel.</summary>
		static private Robot BuildCar(out Part outBattery, out Part outMotor, out Part outWheel)
		{
			// The motor is placed first so the other two attach to its snap zones: zone 0 is its
			// shaft, which makes the motor joint, and zone 4 welds the battery to its body.
			outMotor = BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor");
			outWheel = BuildRun.Attach(outMotor, 0, "Block", 1);
			outBattery = BuildRun.Attach(outMotor, 4, "Battery", 1);
			// All three parts end up in the one robot, so the motor's robot is the one returned.
			return outMotor.robot;
		}

		[Fact]
		public void GoLiveAndBack()
		{
			LiveRig.OpenSandbox();
			Robot robot = BuildCar(out Part battery, out Part motor, out Part wheel);
			// Recorded in edit mode, so the check after Stop can prove that motion while live does
			// not carry into the built robot.
			Vector3 wheelPos = wheel.transform.localPosition;
			// Found in edit mode, where the joint exists only as a build joint; its liveJoint is
			// filled while live and cleared by Stop, as the asserts below show.
			BuildJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor);

			LiveRig.SetLive(true);
			// live, the inventory's parts are not taken: no part is held, and Stop leaves the built robot as it was
			ChallengeRun.Click(InventoryRun.Button(PlayerManager.desktopPlayer.UI.partsUI, "Battery"));
			// A few frames let the click run through the UI before the held tool is checked.
			StandIn.Step(3);
			Assert.Null(PlayerManager.desktopPlayer.tool);

			Assert.False(robot.isFrozen);
			// Two bodies while live: the battery and motor are welded and share one, and the wheel
			// on the shaft has its own.
			Assert.Equal(2, robot.roBits.Count);
			Assert.Same(motor.roBit, battery.roBit);
			// The joint lives on the motor's body and connects to the wheel's body, which is what
			// lets the shaft drive the wheel.
			Assert.Same(wheel.roBit.rigidbody, axle.liveJoint.connectedBody);
			Assert.Same(motor.roBit.gameObject, axle.liveJoint.gameObject);
			Assert.False(motor.roBit.rigidbody.isKinematic);
			// The charge starts full, at the one battery's capacity.
			Assert.Equal(((Battery) battery).capacity, robot.batteryCharge);

			LiveRig.SetLive(false);

			// Stop freezes the robot and leaves no live bodies or live joint behind.
			Assert.True(robot.isFrozen);
			Assert.Empty(robot.roBits);
			Assert.Null(axle.liveJoint);
			// The wheel is parented back under the robot and returned to its recorded local
			// position.
			Assert.Same(robot.transform, wheel.transform.parent);
			Assert.Equal(wheelPos, wheel.transform.localPosition);
			Assert.True(robot.gameObject.activeSelf);
			// All three parts and a single robot remain, so going live neither used up nor
			// duplicated anything.
			Assert.Equal(3, robot.parts.Count);
			Assert.Single(RobotManager.I.robots);
			// no transmitter: the bar shows no item, where a blank one threw when clicked
			Assert.Empty(PlayerManager.desktopPlayer.UI.transmitterBar.GetComponentsInChildren<TransmitterItem>());
		}
	
		[Fact]
		public void KeyDrivesMotorForwardReverseAndBrakes()
		{
			LiveRig.OpenSandbox();
			Robot robot = BuildCar(out Part battery, out Part motor, out Part wheel);
			// The middle argument picks the part's signal: 0 drives the motor one way and 1 the
			// other, as the asserts below show.
			LiveRig.Bind(KeyCode.UpArrow, 0, motor);
			LiveRig.Bind(KeyCode.DownArrow, 1, motor);
			// the Down action, bound last, is the one shown selected
			TransmitterActionListUI actions = LiveRig.OpenControls().GetComponentInChildren<TransmitterActionListUI>();
			// Exactly one item is selected, and it is the second one.
			Assert.Same(actions.items[1], Assert.Single(actions.items, (i) => i.item.selectToggle.isOn));
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			ConfigurableJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;
			// The motor's default speed is 180 degrees per second, which is about 3.142 radians
			// per second; the checks compare to 3 decimal places.
			float speed = 180 * Mathf.Deg2Rad;

			LiveRig.Hold(KeyCode.UpArrow);
			Assert.Equal(speed, Mathf.Abs(axle.targetAngularVelocity.x), 3);
			// The sign is recorded rather than fixed, and the reverse check and the Undo loop
			// below are written against it.
			float forward = Mathf.Sign(axle.targetAngularVelocity.x);
			// While a key drives it, the motor may use a force of 500.
			Assert.Equal(500, axle.angularXDrive.maximumForce);

			LiveRig.Release(KeyCode.UpArrow);
			Assert.Equal(Vector3.zero, axle.targetAngularVelocity);
			// Released, the motor brakes: no target velocity, and a position spring of 200 * 100 =
			// 20000 holds the shaft where it is.
			Assert.Equal(200 * 100, axle.angularXDrive.positionSpring);

			LiveRig.Hold(KeyCode.DownArrow);
			Assert.Equal(-forward * speed, axle.targetAngularVelocity.x, 3);

			// the Up action deleted in the controls tab, nothing is selected (not Down, in its place), and Up leaves the motor
			// braked live, until Undo brings both back; Redo deletes them again, and Undo brings them back again
			LiveRig.Release(KeyCode.DownArrow);
			// The controls are edited in edit mode, so the robot goes back from live first.
			LiveRig.SetLive(false);
			Transform panel = LiveRig.OpenControls();
			// The Up action's options toggle must be opened for the panel's Delete button to act
			// on that action.
			LiveRig.Click(actions.items[0].item.optionsToggle);
			BuildRun.Click(panel, "Delete");
			Assert.DoesNotContain(actions.items, (i) => i.item.selectToggle.isOn);
			// The null pass checks the deleted state before any button is pressed; each later pass
			// clicks its step first. Up must turn the motor only after an Undo, and read 0 after
			// the delete and the Redo.
			foreach (string step in new[] { null, "Undo", "Redo", "Undo" })
			{
				if (step != null)
					BuildRun.Click(PlayerManager.desktopPlayer.UI.bottomBar, step);
				LiveRig.SetLive(true);
				LiveRig.TurnOnKeyboard();
				LiveRig.Hold(KeyCode.UpArrow);
				// The live joint is fetched again on each pass, since every Stop clears the one
				// from the pass before.
				Assert.Equal(step == "Undo" ? forward * speed : 0, robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint.targetAngularVelocity.x, 3);
				LiveRig.Release(KeyCode.UpArrow);
				LiveRig.SetLive(false);
			}

			// an action added, selected, and its adding undone: nothing is selected, its parts and signals no longer shown
			panel = LiveRig.OpenControls();
			// The last item's Add button adds an action and selects it, which shows the signals
			// root.
			LiveRig.Click(actions.items.Last().transform.Find("Add"));
			// Reads the private m_SignalsRoot field through ChallengeRun.Field, since the test
			// needs that object's active state.
			GameObject signals = ChallengeRun.Field<GameObject>(panel.GetComponentInChildren<TransmitterUI>(), "m_SignalsRoot");
			Assert.True(signals.activeSelf);
			BuildRun.Click(PlayerManager.desktopPlayer.UI.bottomBar, "Undo");
			// Undoing the add must also hide the signals of the action that no longer exists.
			Assert.False(signals.activeSelf);
		}
	
		[Fact]
		public void ABlockDraggedOntoAPlacedMotorsShaftGetsItsJointAndTheBoundKeyTurnsItLive()
		{
			// Starts in the workshop rather than the sandbox, so the joint comes from a drag, not
			// from Attach.
			BuildRun.Workshop();
			Part motor = BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor");
			// Placed apart from the motor, so no joint exists until the drag joins the block's
			// zone 1 to the motor's shaft zone 0.
			Part block = BuildRun.Place("Block", new Vector3(0.5f, 1, 3));
			Robot robot = BuildRun.Drag(block, 1, motor, 0);
			// The drag alone must create exactly one joint, a motor joint linking the motor's
			// shaft zone and the block.
			BuildJoint axle = Assert.Single(robot.buildJoints);
			Assert.Equal(JointType.Motor, axle.jointType);
			Assert.True(axle.IsPartConnected(motor.snapZones[0]) && axle.IsPartConnected(block));

			LiveRig.Bind(KeyCode.UpArrow, 0, motor);
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			LiveRig.Hold(KeyCode.UpArrow);
			// Live, the joint's connected body is the block's rigid body, and the bound key spins
			// it at the default 180 degrees per second.
			Assert.Same(block.roBit.rigidbody, axle.liveJoint.connectedBody);
			Assert.Equal(180 * Mathf.Deg2Rad, Mathf.Abs(axle.liveJoint.targetAngularVelocity.x), 3);
		}
	
		[Fact]
		public void ToggleSignalLatchesTheMotorOnUntilPressedAgain()
		{
			LiveRig.OpenSandbox();
			Robot robot = BuildCar(out Part battery, out Part motor, out Part wheel);
			// Signal 2 latches: one press and release turns the motor on, and ten frames later it
			// still turns; a second press and release stops it.
			LiveRig.Bind(KeyCode.T, 2, motor);
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			ConfigurableJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;

			LiveRig.Hold(KeyCode.T);
			LiveRig.Release(KeyCode.T);
			StandIn.Step(10);
			Assert.NotEqual(0, axle.targetAngularVelocity.x);

			LiveRig.Hold(KeyCode.T);
			LiveRig.Release(KeyCode.T);
			Assert.Equal(Vector3.zero, axle.targetAngularVelocity);
		}

		[Fact]
		public void HandInputDrivesMotorThroughAHandTransmitter()
		{
			LiveRig.OpenSandbox();
			Robot robot = BuildCar(out Part battery, out Part motor, out Part wheel);
			// A left-hand transmitter bound with W maps its first action to the hand's Up input
			// code, not to W's key code.
			Transmitter hand = LiveRig.BindHand(TransmitterCategory.Left, KeyCode.W, 0, motor);
			Assert.Equal((int) HandInputCode.Up, hand.actions[0].inputCode.Value);
			// another key picked for it asks first
			LiveRig.PickKey(0, KeyCode.I);
			Assert.Equal("Give this input the new key? It changes on every hand transmitter, left and right, and in the key settings.", ChallengeRun.Field<TMPro.TMP_Text>(ConfirmPanelGetter.current, "m_TitleText").text);
			OptionsRun.Answer(false);
			LiveRig.SetLive(true);
			LiveRig.TurnOn(hand);
			ConfigurableJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;

			LiveRig.Hold(KeyCode.W);
			// Twenty frames give the hand transmitter's input time to reach the motor.
			StandIn.Step(20);

			Assert.Equal(180 * Mathf.Deg2Rad, Mathf.Abs(axle.targetAngularVelocity.x), 3);
			// the held key's row in the live input list reads: its key against its lit background
			LiveInputItem row = PlayerManager.desktopPlayer.UI.GetComponentInChildren<LiveInputListUI>().GetComponentsInChildren<LiveInputItem>().Single((r) => r.transform.Find("Background").GetComponent<UnityEngine.UI.Image>().enabled);
			Color key = row.transform.Find("Key").GetComponent<TMPro.TextMeshProUGUI>().color, lit = row.transform.Find("Background").GetComponent<UnityEngine.UI.Image>().color;
			// A contrast ratio of at least 3 is required between the key's text and the lit
			// background.
			Assert.True(Contrast(key, lit) >= 3, key + " on " + lit);
			// and the action names beside it, in their transmitter's colour, lie off that background
			Rect litBox = LayoutTests.ScreenBox(row.transform.Find("Background"));
			// Children after sibling index 2 are the action names; the earlier ones are the
			// background and the key.
			TMPro.TextMeshProUGUI[] names = row.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Where((t) => t.transform.GetSiblingIndex() > 2).ToArray();
			Assert.NotEmpty(names);
			// No action name may overlap the lit background on screen.
			Assert.DoesNotContain(names, (n) => LayoutTests.ScreenBox(n).Overlaps(litBox));
			// but on the list's own opaque background, on which they read whatever the view shows
			UnityEngine.UI.Image back = row.GetComponentInParent<UnityEngine.UI.ScrollRect>().GetComponent<UnityEngine.UI.Image>();
			// The list's background must be fully opaque, so the names' contrast against it holds
			// whatever the 3D view shows behind it.
			Assert.Equal(1, back.color.a);
			// Each name's centre must lie on that background, and its colour must reach a contrast
			// of 3 against it.
			Assert.All(names, (n) => Assert.True(LayoutTests.ScreenBox(back).Contains(LayoutTests.ScreenBox(n).center) && Contrast(n.color, back.color) >= 3, n.text + " on " + back.color));

			// turned off by Shift+click on the transmitter bar, live, the list drops its rows with no error
			StandIn.PressKey(KeyCode.LeftShift);
			LiveRig.Click(PlayerManager.desktopPlayer.UI.transmitterBar.FindItem(hand).toggle);
			StandIn.ReleaseKey(KeyCode.LeftShift);
			StandIn.Step(10);
			Assert.False(hand.isActive);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
		}

		/// <summary>The contrast ratio of two colours' relative luminances.</summary>
		static private float Contrast(Color inA, Color inB)
		{
			// Relative luminance weights the linear red, green and blue by 0.2126, 0.7152 and
			// 0.0722.
			float a = 0.2126f * inA.linear.r + 0.7152f * inA.linear.g + 0.0722f * inA.linear.b, b = 0.2126f * inB.linear.r + 0.7152f * inB.linear.g + 0.0722f * inB.linear.b;
			// 0.05 is added to both luminances and the lighter is divided by the darker, so the
			// ratio runs from 1 for equal colours up to (1 + 0.05) / (0 + 0.05) = 21 for white
			// against black.
			return (Mathf.Max(a, b) + 0.05f) / (Mathf.Min(a, b) + 0.05f);
		}

		/// <summary>Goes live, holds U and returns the motor's live axle.</summary>
		static private ConfigurableJoint Drive(Part inMotor)
		{
			// Callers must have bound U to the motor first; the key is still held on return, so
			// the caller releases it before going back to edit mode.
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			LiveRig.Hold(KeyCode.U);
			// Read after the hold, so the joint already shows the drive that the key gave it.
			return inMotor.robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;
		}

		/// <summary>Opens the debug console with its key, clicks the named settings' toggles on its settings tab, and closes it.</summary>
		static internal void ClickDebugSettings(params string[] inSettings)
		{
			// F12 opens the console and the second press closes it. Each setting's toggle is
			// clicked rather than set, so a second call with the same names flips the settings
			// back.
			ChallengeRun.Press(KeyCode.F12);
			Filament.Debugging.DebugConsole console = Object.FindObjectOfType<Filament.Debugging.DebugConsole>();
			// Check makes sure the settings tab is shown before its toggles are looked up by name.
			LiveRig.Check(BuildRun.Find<UnityEngine.UI.Toggle>(console, "SettingsTab"));
			foreach (string setting in inSettings)
				LiveRig.Click(BuildRun.Find<UnityEngine.UI.Toggle>(console, setting));
			ChallengeRun.Press(KeyCode.F12);
		}

		[Fact]
		public void RequiredBatteryAndMicrocontrollerGateTheMotors()
		{
			LiveRig.OpenSandbox();
			// Both settings start off and are switched on here; the finally block switches them
			// off again.
			ClickDebugSettings("requireBatteries", "requireMicrocontrollers");
			Assert.True(GameSettings.properties.requireBatteries.Value && GameSettings.properties.requireMicrocontrollers.Value);
			try
			{
				// a motor turning a wheel, with a microcontroller but no battery: the motor has no force
				Part motor = BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor");
				BuildRun.Attach(motor, 0, "Block", 1);
				// The microcontroller joins by its zone 3 onto the motor's zone 2, so the robot
				// has a brain but no battery.
				Part brain = BuildRun.Attach(motor, 2, "Microcontroller", 3);
				LiveRig.Bind(KeyCode.U, 0, motor);
				// With no battery the drive's maximum force is 0, even though the key is held.
				Assert.Equal(0, Drive(motor).angularXDrive.maximumForce);
				LiveRig.Release(KeyCode.U);
				LiveRig.SetLive(false);

				// with a battery welded on (from the inventory tab, which going live closed), it turns with its force
				InventoryRun.OpenTab("InventoryTab");
				BuildRun.Attach(motor, 4, "Battery", 1);
				ConfigurableJoint axle = Drive(motor);
				Assert.NotEqual(0, axle.targetAngularVelocity.x);
				// With the battery on, the motor turns with its full force of 500.
				Assert.Equal(500, axle.angularXDrive.maximumForce);
				LiveRig.Release(KeyCode.U);
				LiveRig.SetLive(false);

				// with the microcontroller deleted, no signal turns it
				BuildRun.Grab(brain);
				BuildRun.LetGo();
				PlayerRun.Tap(KeyCode.Delete);
				StandIn.Step();
				// Motor, wheel and battery remain, so only the microcontroller was deleted.
				Assert.Equal(3, motor.robot.parts.Count);
				// Without the microcontroller, holding U gives no target velocity at all.
				Assert.Equal(Vector3.zero, Drive(motor).targetAngularVelocity);
			}
			finally
			{
				// Runs even when an assert fails and clicks the same two toggles again, which
				// switches both settings back off.
				ClickDebugSettings("requireBatteries", "requireMicrocontrollers");
			}
		}
	
		/// <summary>A part from the inventory (found by its id or the given search text) welded by its given snap zone onto the given snap zone of the body.</summary>
		static private Part Weld(Part inBody, int inBodySnap, string inPartId, int inPartSnap, string inSearch = null)
		{
			// Forwards to BuildRun.Attach; a search text is passed where the part id alone does
			// not find the part in the inventory.
			return BuildRun.Attach(inBody, inBodySnap, inPartId, inPartSnap, inSearch);
		}

		[Fact]
		public void KeysDriveLightTurretBubblesAndPropeller()
		{
			LiveRig.OpenSandbox();
			// The battery serves as the body, so every welded part is powered.
			Part body = BuildRun.Place("Battery", new Vector3(0, 1, 0));
			Part led = Weld(body, 3, "LED", 3);
			Light light = led.GetComponentInChildren<Light>();
			Assert.False(light.enabled);
			Part turret = Weld(body, 5, "Turret", 0);
			Part bubbles = Weld(body, 0, "BubbleMachine", 0, "bubble");
			Part motor = Weld(body, 1, "DCMotor", 1, "dc motor");
			Part propeller = BuildRun.Attach(motor, 0, "Propeller", 0);
			// Signal 3 is the signal that works each of these parts while its key is held.
			LiveRig.Bind(KeyCode.L, 3, led);
			LiveRig.Bind(KeyCode.F, 3, turret);
			LiveRig.Bind(KeyCode.B, 3, bubbles);
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			// Going live with no key held leaves the light off.
			Assert.False(light.enabled);

			LiveRig.Hold(KeyCode.L);
			Assert.True(light.enabled);
			// Held, the LED lights with an intensity of 2, and it goes off again on release.
			Assert.Equal(2, light.intensity);
			LiveRig.Release(KeyCode.L);
			Assert.False(light.enabled);

			// Forward is taken before firing, so the shot's recoil cannot change it.
			Vector3 forward = turret.transform.forward;
			LiveRig.Hold(KeyCode.F);
			// Exactly one pellet moves along the turret's forward direction after the key is held.
			Assert.Single(Object.FindObjectsOfType<Pellet>(), (p) => Vector3.Dot(p.GetComponent<Rigidbody>().velocity, forward) > 0);
			// Recoil: the turret's own body moves against its forward direction.
			Assert.True(Vector3.Dot(turret.roBit.rigidbody.velocity, forward) < 0);

			// The bubble machine must have emitted particles once its key is held.
			LiveRig.Hold(KeyCode.B);
			Assert.True(bubbles.GetComponentInChildren<ParticleSystem>().particleCount > 0);

			// The propeller has no key; its blades are set spinning at 10 radians per second about
			// its axis, -right, and within two steps they must push the body along that axis.
			Rigidbody blades = propeller.roBit.rigidbody;
			Vector3 axis = -propeller.transform.right;
			blades.angularVelocity = axis * 10;
			StandIn.Step(2);
			Assert.True(Vector3.Dot(blades.velocity, axis) > 0);
		}
	
		[Fact]
		public void KeyClosesClawOnABallAndOpensIt()
		{
			LiveRig.OpenSandbox();
			MultiPart claw = (MultiPart) BuildRun.Place("Claw", new Vector3(3, 1, -3));
			// A free ball with a sphere collider of radius 0.1 sits 0.2 in front of the claw along
			// z, where it can be gripped.
			Rigidbody ball = new GameObject("Ball").AddComponent<Rigidbody>();
			ball.gameObject.AddComponent<SphereCollider>().radius = 0.1f;
			ball.transform.position = new Vector3(3, 1, -2.8f);
			LiveRig.Bind(KeyCode.G, 3, claw);
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			Part palm = claw.subparts[0];
			// The first finger's live joint is read after going live, since it is only filled
			// while live.
			ConfigurableJoint finger = claw.joints[0].liveJoint;

			LiveRig.Hold(KeyCode.G);
			StandIn.Step(10);

			// Gripping holds the ball with a FixedJoint connected to the palm's body.
			Assert.Same(palm.roBit.rigidbody, ball.GetComponent<FixedJoint>().connectedBody);
			// eulerAngles gives angles from 0 to 360, so a -60 degree target reads as 300;
			// subtracting 360 gives back -60, to 1 decimal place.
			Assert.Equal(-60, finger.targetRotation.eulerAngles.x - 360, 1);
			// While closed, the finger's drive may use a force of 50.
			Assert.Equal(50, finger.angularXDrive.maximumForce);

			LiveRig.Release(KeyCode.G);
			StandIn.Step(20);

			// Released for twenty frames, the claw lets go of the ball and the finger returns to
			// its identity rotation.
			Assert.Null(ball.GetComponent<FixedJoint>());
			Assert.Equal(Quaternion.identity, finger.targetRotation);
		}
	
		[Fact]
		public void KeyDrivesPistonOutAndHoldsIt()
		{
			LiveRig.OpenSandbox();
			MultiPart piston = (MultiPart) BuildRun.Place("Piston", new Vector3(0, 1, 0));
			LiveRig.Bind(KeyCode.P, 0, piston);
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			ConfigurableJoint slide = piston.joints[0].liveJoint;
			// At rest the slide's target is its full linear limit, read here from the joint.
			float end = slide.linearLimit.limit;
			Assert.Equal(end, slide.targetPosition.x, 3);

			LiveRig.Hold(KeyCode.P);
			// Held, the target position drops below the limit and the target velocity is negative.
			Assert.True(slide.targetPosition.x < end);
			Assert.True(slide.targetVelocity.x < 0);

			LiveRig.Release(KeyCode.P);
			// Released, the target goes back to the limit and the slide holds there with no target
			// velocity.
			Assert.Equal(end, slide.targetPosition.x, 3);
			Assert.Equal(Vector3.zero, slide.targetVelocity);
		}
	
		/// <summary>
		/// Welds a microcontroller onto the body by the given snap zone, links the sensors to its ports (from port 1) in its
		/// properties, and gives it a script that waits: running, it holds them on its ports, so that they write the readouts
		/// it sees.
		/// </summary>
		static internal void Watch(Part inBody, int inSnap, params Part[] inSensors)
		{
			// The microcontroller joins by its snap zone 4 onto the given zone of the body.
			Part micro = BuildRun.Attach(inBody, inSnap, "Microcontroller", 4);
			// Clicks away first, so the properties shown next belong to the microcontroller alone.
			BuildRun.ClickAway();
			PropertyScriptHub hub = ScriptRig.ShowProperties(micro);
			for (int i = 0; i < inSensors.Length; i++)
				ScriptRig.AssignPort(hub, i, inSensors[i]);
			// The script only sleeps in a loop until the runtime asks it to quit, so it keeps its
			// ports held for as long as it runs.
			File.WriteAllText(ScriptRig.NewScript(hub, micro, "watch"), "import lorbetor\nwhile not lorbetor.is_quitting():\n    lorbetor.sleep()\n");
		}

		/// <summary>Goes live and waits for the script to hold the sensor; returns the readouts the script sees.</summary>
		static internal System.Collections.Generic.IReadOnlyDictionary<string, object> Readouts(Part inSensor)
		{
			// Steps the simulation until the script's hold on the sensor registers; callers keep
			// the returned dictionary and read it again after later steps.
			ScriptRig.StepUntil(() => inSensor.controllable.scriptHook.isReferenced);
			return inSensor.controllable.scriptHook.readoutData;
		}

		[Fact]
		public void SensorsReportDistanceSpinTurnAndAcceleration()
		{
			LiveRig.OpenSandbox();
			try
			{
				// the sensors join by their back face: the distance sensor on the battery's front, the others on the fronts of
				// blocks on its sides and top; a block from the inventory ahead of it is the wall it measures
				Part body = BuildRun.Place("Battery", new Vector3(0, 1, 0));
				// The distance sensor faces the wall placed ahead of the body along z; the other
				// sensors sit on blocks welded to the battery's sides and top.
				Part eye = Weld(body, 5, "DistanceSensor", 0, "distance");
				Part gyro = Weld(Weld(body, 1, "Block", 1), 4, "Gyroscope", 0, "gyro");
				Part accel = Weld(Weld(body, 0, "Block", 0), 4, "Accelerometer", 0, "accel");
				Part imu = Weld(Weld(body, 3, "Block", 3), 4, "IMU", 0, "imu");
				Robot robot = body.robot;
				// The wall block sits 4 along z from the body, in the distance sensor's line.
				Collider wall = BuildRun.Place("Block", new Vector3(0, 1, 4)).colliders[0];
				Watch(body, 4, eye, gyro, accel, imu);
				// Goes live through ScriptRig, so the watch script starts running.
				ScriptRig.SetLive(true);
				var distance = Readouts(eye);
				var spin = Readouts(gyro);
				var acceleration = Readouts(accel);
				var motion = Readouts(imu);
				// The rigid body that the test moves by hand below is the heaviest one in the
				// robot.
				Rigidbody rb = robot.FindHeaviestRigibody();

				StandIn.Step(5);
				// The expected distance runs along z from the laser beam's origin to the wall's
				// near face.
				float toWall = wall.bounds.min.z - eye.GetComponentInChildren<LaserBeam>().transform.position.z;
				Assert.Equal(toWall, (float) distance["distance"], 3);
				// At rest the accelerometer reads exactly the opposite of gravity.
				Assert.True((Vector3) acceleration["acceleration"] == -Physics.gravity);

				// A spin of 1 radian per second about up must read back exactly in the gyroscope,
				// and within 1 degree in the IMU.
				rb.angularVelocity = Vector3.up;
				StandIn.Step(2);
				Assert.True((Vector3) spin["velocity"] == Vector3.up);
				Assert.True(Vector3.Angle((Vector3) motion["angular_velocity"], Vector3.up) < 1);

				// Turned 90 degrees about y, both the gyroscope's orientation and the IMU's raw
				// orientation must read a yaw of 90.
				rb.transform.rotation = Quaternion.Euler(0, 90, 0);
				StandIn.Step(2);
				Assert.Equal(90, ((Vector3) spin["orientation"]).y, 3);
				Assert.Equal(90, ((Vector3) motion["orientation_raw"]).y, 3);

				// rocked either side of where it started, its smoothed orientation stays there, not half way round
				for (int i = 0; i < 20; i++)
				{
					// Alternates a yaw of 5 and -5 on each step; -5 reads as 355, and averaging 5
					// and 355 as plain numbers would give the 180 that the check rules out.
					rb.transform.rotation = Quaternion.Euler(0, i % 2 == 0 ? 5 : -5, 0);
					StandIn.Step();
				}
				// DeltaAngle measures the smoothed yaw's distance from 0 across the 0/360 wrap, so
				// 355 counts as 5.
				Assert.True(Mathf.Abs(Mathf.DeltaAngle(0, ((Vector3) spin["filtered_orientation"]).y)) < 10);
			}
			finally
			{
				// Stops the watch script even when an assert fails, so no script keeps running.
				robocode.ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}
	
		[Fact]
		public void TouchSensorFeelsItsPlatePressedIn()
		{
			LiveRig.OpenSandbox();
			try
			{
				MultiPart sensor = (MultiPart) BuildRun.Place("TouchSensor", new Vector3(0, 1, 0), "touch sensor");
				// The sensor is both the body that the microcontroller welds to and the part it
				// watches.
				Watch(sensor, 0, sensor);
				ScriptRig.SetLive(true);
				var touch = Readouts(sensor);
				StandIn.Step(3);
				Assert.False((bool) touch["touch"]);
				// Untouched, the sensor reads no touch and a force of 0.
				Assert.Equal(0f, (float) touch["force"], 3);

				ConfigurableJoint spring = sensor.joints[0].liveJoint;
				Transform plate = sensor.subparts[1].roBit.transform;
				// The plate is pushed along the spring's axis, in world space, by 1.5 times the
				// linear limit, past the end of the spring's travel.
				plate.position += spring.transform.TransformDirection(spring.axis).normalized * spring.linearLimit.limit * 1.5f;
				StandIn.Step(3);

				Assert.True((bool) touch["touch"]);
				// Pressed in, the sensor reports a touch and a positive force.
				Assert.True((float) touch["force"] > 0);
			}
			finally
			{
				robocode.ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}
	
		[Fact]
		public void KeysBoundInTheControlsTabDriveTheirPartsAndARepickedKeyDrivesItsPart()
		{
			DesktopUI screen = LiveRig.OpenSandbox();
			Part body = BuildRun.Place("Battery", new Vector3(0, 1, 0));
			Part led = Weld(body, 3, "LED", 3);
			Part bubbles = Weld(body, 0, "BubbleMachine", 0, "bubble");
			// The returned actions are kept so their input codes can be read after keys are picked
			// again.
			TransmitterAction light = LiveRig.Bind(KeyCode.L, 3, led);
			TransmitterAction blow = LiveRig.Bind(KeyCode.B, 3, bubbles);
			// each key picker shows its title beside its key, in the slots and in the action's properties; each transmitter its icon above its colour bar
			LayoutTests.AssertTextsApart(screen.controlsUI.transform.parent);
			foreach (TransmitterItem item in screen.GetComponentsInChildren<TransmitterItem>())
				Assert.NotEqual(BuildRun.ScreenPoint(item.transform.Find("Icon")), BuildRun.ScreenPoint(item.transform.Find("ColorBar")));

			// L is already used by action 0, so picking it for action 1 is refused and blow keeps
			// B.
			LiveRig.PickKey(1, KeyCode.L);
			Assert.Equal((int) KeyCode.B, blow.inputCode.Value);
			LiveRig.PickKey(1, KeyCode.B);
			// the key in use was refused with its message, shown in the player log
			StandIn.Step(2);
			// The refusal's message must appear in a Text object within two frames.
			Assert.Contains(Object.FindObjectsOfType<TMPro.TMP_Text>(), (t) => t.name == "Text" && t.text.Contains("That key is already used by another action."));

			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			// the live input list's keys and headings seen, each in a place of their own, the held key's too
			LiveInputListUI inputs = screen.GetComponentInChildren<LiveInputListUI>();
			LayoutTests.AssertTextsApart(inputs);
			Light lamp = led.GetComponentInChildren<Light>();
			ParticleSystem bubbler = bubbles.GetComponentInChildren<ParticleSystem>();
			// K is bound to nothing yet, so holding it works neither part.
			LiveRig.Hold(KeyCode.K);
			Assert.False(lamp.enabled);
			Assert.Equal(0, bubbler.particleCount);
			LiveRig.Release(KeyCode.K);
			// Each key must work only its own part: L lights the lamp without bubbles, and B the
			// reverse.
			LiveRig.Hold(KeyCode.L);
			Assert.True(lamp.enabled);
			Assert.Equal(0, bubbler.particleCount);
			LayoutTests.AssertTextsApart(inputs);
			LiveRig.Release(KeyCode.L);
			LiveRig.Hold(KeyCode.B);
			Assert.False(lamp.enabled);
			Assert.True(bubbler.particleCount > 0);
			LiveRig.Release(KeyCode.B);

			// back in edit mode the live input list is hidden, and its rows read no transmitter turned off there
			LiveRig.SetLive(false);
			// In edit mode the live input list is hidden.
			Assert.False(inputs.gameObject.activeInHierarchy);
			StandIn.PressKey(KeyCode.LeftShift);
			// Shift-clicking the keyboard's toggle in edit mode turns it off; the hidden list must
			// not log an exception.
			LiveRig.Click(screen.transmitterBar.FindItem(RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard)).toggle);
			StandIn.ReleaseKey(KeyCode.LeftShift);
			StandIn.Step(3);
			Assert.False(RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard).isActive);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
			// The lamp's action is moved to J in edit mode; from then on L does nothing and J
			// lights the lamp.
			LiveRig.PickKey(0, KeyCode.J);
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();

			Assert.Equal((int) KeyCode.J, light.inputCode.Value);
			LiveRig.Hold(KeyCode.L);
			Assert.False(lamp.enabled);
			LiveRig.Release(KeyCode.L);
			LiveRig.Hold(KeyCode.J);
			Assert.True(lamp.enabled);

			// a transmitter added shows off; turned on and taken away by Undo it leaves no toggle on the bar, the keyboard's on, and Stop keeps the keyboard on
			LiveRig.SetLive(false);
			Transmitter keyboard = RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard);
			// A hand bound with no part gives a transmitter with an action but no part, and it is
			// added turned off.
			Transmitter hand = LiveRig.BindHand(TransmitterCategory.Left, KeyCode.W, 0);
			Assert.False(screen.transmitterBar.FindItem(hand).toggle.isOn);
			// the lamp's key picked again on the keyboard, then undone with the tab showing the hand, puts the lamp back on J
			TransmitterItem[] listed = LiveRig.OpenControls().Find("Transmitters").GetComponentsInChildren<TransmitterItem>();
			// The tab is switched to the keyboard for the pick, then to the hand before Undo, so
			// the Undo has to act on a transmitter the tab does not show.
			LiveRig.Click(listed.First((i) => i.transmitter == keyboard).toggle);
			LiveRig.PickKey(0, KeyCode.K);
			LiveRig.Click(listed.First((i) => i.transmitter == hand).toggle);
			BuildRun.Click(screen.bottomBar, "Undo");
			Assert.Equal((int) KeyCode.J, light.inputCode.Value);
			// Redo picks it again, and Undo takes it back again
			BuildRun.Click(screen.bottomBar, "Redo");
			Assert.Equal((int) KeyCode.K, light.inputCode.Value);
			BuildRun.Click(screen.bottomBar, "Undo");
			// the lamp's signal changed on the keyboard, then undone with the tab showing the hand, shows the keyboard's lamp action again
			LiveRig.Click(listed.First((i) => i.transmitter == keyboard).toggle);
			// Selecting the lamp's action and checking signal 2 changes that action's signal; Undo
			// must put signal 3 back and select the action again.
			LiveRig.Check(LiveRig.OpenControls().GetComponentInChildren<TransmitterActionListUI>().items[0].item.selectToggle);
			LiveRig.Check(LiveRig.OpenControls().GetComponentInChildren<SignalListUI>().items.First((i) => i.signal == 2));
			LiveRig.Click(listed.First((i) => i.transmitter == hand).toggle);
			BuildRun.Click(screen.bottomBar, "Undo");
			Assert.Equal(3, led.controllable.data.signals.Single().signal);
			Assert.Same(light, RobotManager.I.transmitterManager.selection.action);
			// redone, then undone with the parts shown: the controls tab opens on it
			BuildRun.Click(screen.bottomBar, "Redo");
			// With the inventory shown, Undo of the signal change must open the controls tab
			// again.
			InventoryRun.OpenTab("InventoryTab");
			BuildRun.Click(screen.bottomBar, "Undo");
			Assert.True(screen.controlsUI.gameObject.activeInHierarchy);
			// The first hand is turned on before the second is added, so Stop's handling of the
			// two can be told apart.
			LiveRig.TurnOn(hand);
			// a second left hand added shows off, and Stop keeps the first one on
			Transmitter second = LiveRig.BindHand(TransmitterCategory.Left, KeyCode.W, 0);
			Assert.False(screen.transmitterBar.FindItem(second).toggle.isOn);
			// with a right hand too, the controls tab lists the four side by side, each in reach
			LiveRig.BindHand(TransmitterCategory.Right, KeyCode.W, 0);
			foreach (TransmitterItem item in LiveRig.OpenControls().Find("Transmitters").GetComponentsInChildren<TransmitterItem>())
			{
				// The pointer goes to each item's settled position; Over must find the item
				// itself, so none is covered or off screen.
				Input.mousePosition = ChallengeRun.Settled(item);
				Assert.True(ChallengeRun.Over(item), item.name);
			}
			LiveRig.SetLive(true);
			// Going live turns the keyboard's toggle on.
			Assert.True(screen.transmitterBar.FindItem(keyboard).toggle.isOn);
			LiveRig.Hold(KeyCode.J);
			Assert.True(lamp.enabled);
			LiveRig.Release(KeyCode.J);
			LiveRig.SetLive(false);
			Assert.True(hand.isActive && !second.isActive);
			// each toggle shows its own transmitter's state after Stop, its background lit or not
			Assert.Equal(new[] { true, false, true }, new[] { hand, second, keyboard }.Select((t) => screen.transmitterBar.FindItem(t).toggle.isOn));
			// The toggle's check graphic is drawn at alpha 1 when lit and 0 when not.
			Assert.Equal(new[] { 1f, 0f, 1f }, new[] { hand, second, keyboard }.Select((t) => screen.transmitterBar.FindItem(t).toggle.graphic.canvasRenderer.GetAlpha()));
			// the second turned on beside the first with Shift, both hands' names lie apart and whole in the live list, and Stop keeps both on
			StandIn.PressKey(KeyCode.LeftShift);
			// Shift-clicking turns the second hand on beside the first instead of in its place.
			LiveRig.Click(screen.transmitterBar.FindItem(second).toggle);
			StandIn.ReleaseKey(KeyCode.LeftShift);
			LiveRig.SetLive(true);
			LayoutTests.AssertTextsApart(inputs);
			// Each action name's on-screen width must match its rect width to 1 pixel, so no name
			// is squeezed or cut.
			Assert.All(inputs.GetComponentsInChildren<LiveInputItem>().SelectMany((r) => r.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Where((t) => t.transform.GetSiblingIndex() > 2)), (n) => Assert.Equal(n.rectTransform.rect.width, LayoutTests.ScreenBox(n).width, 1));
			LiveRig.SetLive(false);
			Assert.True(hand.isActive && second.isActive);
			// Undo is clicked until the first hand transmitter is gone, at most 16 times, so a
			// stuck Undo ends the loop instead of running on.
			for (int undo = 0; undo < 16 && RobotManager.I.transmitterManager.transmitters.Contains(hand); undo++)
				BuildRun.Click(screen.bottomBar, "Undo");
			Assert.DoesNotContain(hand, RobotManager.I.transmitterManager.transmitters);
			// Redo adds it again, and Undo takes it away again
			BuildRun.Click(screen.bottomBar, "Redo");
			Assert.Contains(hand, RobotManager.I.transmitterManager.transmitters);
			BuildRun.Click(screen.bottomBar, "Undo");
			// With the hands undone, the keyboard's toggle is still on.
			Assert.True(screen.transmitterBar.FindItem(keyboard).toggle.isOn);
			LiveRig.SetLive(true);
			// Live, only the keyboard's item for that transmitter remains on the bar.
			Assert.Single(screen.transmitterBar.GetComponentsInChildren<TransmitterItem>(), (i) => i.transmitter == keyboard);
			LiveRig.SetLive(false);
			Assert.True(keyboard.isActive);

			// the robot cleared while the controls tab shows a hand's action takes every transmitter off the bar
			Transmitter bound = LiveRig.BindHand(TransmitterCategory.Left, KeyCode.W, 0, led);
			// with a left hand added with no action and on, hidden live, a click there on the bound one's toggle turns the other off
			LiveRig.AddTransmitter(LiveRig.OpenControls(), TransmitterCategory.Left);
			// The unbound hand is the one left-hand transmitter that is not the bound one.
			Transmitter unbound = RobotManager.I.transmitterManager.transmitters.Single((t) => t.category == TransmitterCategory.Left && t != bound);
			LiveRig.TurnOn(unbound);
			LiveRig.SetLive(true);
			// The click is on the bound hand's toggle while the unbound one, which has no action,
			// is hidden in live mode; afterwards only the bound hand is active.
			LiveRig.Click(screen.transmitterBar.FindItem(bound).toggle);
			LiveRig.SetLive(false);
			Assert.True(bound.isActive && !unbound.isActive);
			// Clearing the robot must take every transmitter item off the bar and log no
			// exception.
			BuildRun.ClearRobot();
			StandIn.Step(10);
			Assert.Empty(screen.transmitterBar.GetComponentsInChildren<TransmitterItem>());
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
		}

		[Fact]
		public void LiveInputListNamesTheBoundActionsAndTheBatteryMeterRunsDown()
		{
			DesktopUI screen = LiveRig.OpenSandbox();
			// The bubble machine joins by its zone 1 onto the battery's zone 0, so the battery
			// powers it and its meter can run down.
			Part bubbles = BuildRun.Attach(BuildRun.Place("Battery", new Vector3(0, 1, 0)), 0, "BubbleMachine", 1, "bubble machine");
			TransmitterAction action = LiveRig.Bind(KeyCode.B, 3, bubbles);
			// A second key on the same signal gives the list two inputs.
			LiveRig.Bind(KeyCode.N, 3, bubbles);
			// Batteries must be required for the meter to count down; the finally block turns the
			// setting off again.
			ClickDebugSettings("requireBatteries");
			Assert.True(GameSettings.properties.requireBatteries.Value);
			try
			{
				LiveRig.SetLive(true);
				// no transmitter on, the list shows no row, and its background takes no room over the view
				LiveInputListUI inputs = screen.GetComponentInChildren<LiveInputListUI>();
				UnityEngine.UI.ScrollRect scroll = inputs.GetComponentInChildren<UnityEngine.UI.ScrollRect>();
				StandIn.Step(2);
				// With no transmitter on, the list's background has a height of 0.
				Assert.Equal(0, LayoutTests.ScreenBox(scroll.GetComponent<UnityEngine.UI.Image>()).height);
				LiveRig.TurnOnKeyboard();
				StandIn.Step(2);
				// each input on its own row of the list, on the screen: its key at the left, its action beside it; the list's
				// background behind its rows, as tall as they are, each row whole on it
				LiveInputItem[] rows = inputs.GetComponentsInChildren<LiveInputItem>();
				// Three 36-pixel rows with 4-pixel gaps between them give 3 * 36 + 2 * 4 = 116;
				// only two of them, B and N, are LiveInputItems.
				Assert.Equal(3 * 36 + 2 * 4, LayoutTests.ScreenBox(scroll.GetComponent<UnityEngine.UI.Image>()).height, 1);
				Assert.All(rows, (r) => Assert.Equal(36, LayoutTests.ScreenBox(r).height, 1));
				// Each row's last child holds its action's name.
				TMPro.TextMeshProUGUI[] actions = rows.Select((r) => r.transform.GetChild(r.transform.childCount - 1).GetComponent<TMPro.TextMeshProUGUI>()).ToArray();
				Assert.Equal(new[] { "B", "N" }, rows.Select((r) => r.transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text));
				Assert.Equal(action.name.Value, actions[0].text);
				Vector2 first = ChallengeRun.Settled(actions[0]), second = BuildRun.ScreenPoint(actions[1]);
				// The first action lies at least one row above the second, both on screen, and the
				// action's box starts at or after the key name's right edge.
				Assert.True(first.y - second.y >= 36 && second.y > 0 && first.y < Screen.height && LayoutTests.ScreenBox(actions[0]).xMin >= LayoutTests.ScreenBox(rows[0].transform.Find("Name")).xMax && first.x < Screen.width, first + " " + second);
				UnityEngine.UI.Text meter = screen.GetComponentInChildren<PowerUI>().GetComponentInChildren<UnityEngine.UI.Text>();
				// The meter starts full at 20 / 20; thirty frames of bubbles must drain it.
				Assert.Equal("20 / 20", meter.text);

				LiveRig.Hold(KeyCode.B);
				StandIn.Step(30);

				Assert.NotEqual("20 / 20", meter.text);
				LiveRig.Release(KeyCode.B);

				// a left hand on beside the keyboard, and more rows than the list's height holds: its background fills that
				// height, and the list is scrolled to its last row, whole on it, the first one (the hand's heading) off its top
				LiveRig.SetLive(false);
				// Eight more keys on the same signal, plus a hand, make more rows than the list's
				// height can hold.
				foreach (KeyCode key in new[] { KeyCode.A, KeyCode.C, KeyCode.D, KeyCode.E, KeyCode.F, KeyCode.G, KeyCode.H, KeyCode.J })
					LiveRig.Bind(key, 3, bubbles);
				Transmitter hand = LiveRig.BindHand(TransmitterCategory.Left, KeyCode.W, 3, bubbles);
				LiveRig.SetLive(true);
				LiveRig.TurnOnKeyboard();
				LiveRig.TurnOn(hand);
				StandIn.Step(2);
				// With too many rows, the background fills the list's whole height.
				Assert.Equal(((RectTransform) inputs.transform).rect.height, LayoutTests.ScreenBox(scroll.GetComponent<UnityEngine.UI.Image>()).height, 1);
				// A vertical normalized position of 0 means the list is scrolled to its bottom.
				Assert.Equal(0, scroll.verticalNormalizedPosition, 2);
				// The last row is whole, at its full 36, while the first row, the hand's heading,
				// is cut off at the top.
				Assert.Equal(36, LayoutTests.ScreenBox(scroll.content.GetChild(scroll.content.childCount - 1)).height, 1);
				Assert.True(LayoutTests.ScreenBox(scroll.content.GetChild(0)).height < 36);
				Assert.Equal("Left Hand", scroll.content.GetChild(0).GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
			}
			finally
			{
				ClickDebugSettings("requireBatteries");
			}
		}

		/// <summary>The titles of the properties tab's controls, in their order on its pages.</summary>
		static private System.Collections.Generic.IEnumerable<string> PropertyTitles(DesktopUI inScreen)
		{
			// The controls are found through the IPropertyControl interface, so each one is cast
			// to Component to reach its Label child.
			return inScreen.propertiesUI.GetComponentsInChildren<IPropertyControl>().Select((c) => ((Component) c).transform.Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text);
		}

		/// <summary>The control of the given title in the properties tab's pages.</summary>
		static private T Property<T>(DesktopUI inScreen, string inTitle) where T : Component
		{
			// Returns the first control of type T whose label matches; First throws when there is
			// none.
			return inScreen.propertiesUI.GetComponentsInChildren<T>().First((c) => c.transform.Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text == inTitle);
		}

		[Fact]
		public void TheControlsTabsPiecesAreOnTheScreenOnlyWithTheTab()
		{
			DesktopUI screen = LiveRig.OpenSandbox();
			Transform panel = screen.controlsUI.transform.parent;
			// Before the tab opens, no control of the panel may be topmost under the pointer.
			Assert.False(PieceUnderThePointer(panel));

			LiveRig.OpenControls();
			Assert.True(PieceUnderThePointer(panel));
			InventoryRun.OpenTab("InventoryTab");
			// Opening another tab must take the controls panel's pieces off the screen again.
			Assert.False(PieceUnderThePointer(panel));
		}

		/// <summary>Whether the pointer, at the middle of any control of the panel, finds a piece of the panel topmost.</summary>
		static private bool PieceUnderThePointer(Transform inPanel)
		{
			// Inactive controls are probed too, so a hidden panel gets checked at each of its
			// controls' positions and must never be found topmost.
			foreach (UnityEngine.UI.Selectable piece in inPanel.GetComponentsInChildren<UnityEngine.UI.Selectable>(true))
			{
				Input.mousePosition = BuildRun.ScreenPoint(piece);
				// Stops at the first control where the panel is under the pointer.
				if (ChallengeRun.Over(inPanel))
					return true;
			}
			return false;
		}

		[Fact]
		public void ThePropertiesTabFirstOpenedShowsTheSelectedPartsControls()
		{
			DesktopUI screen = LiveRig.OpenSandbox();
			BuildRun.Select(BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor"));
			LiveRig.OpenTab(screen.propertiesUI);

			// Opening the tab for the first time with a part selected must log no exception.
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
			Assert.Equal("Basic", screen.propertiesUI.GetComponentInChildren<LayoutText>().GetComponent<TMPro.TextMeshProUGUI>().text);
			// A motor's controls, in page order.
			Assert.Equal(new[] { "Name", "Flip", "Always On", "Speed", "Torque" }, PropertyTitles(screen));

			// seven motors: the list's second page, by its Next, holds the seventh, which a click selects
			for (int i = 0; i < 6; i++)
			{
				// Six taps of D, given ten frames each to settle, bring the motors to the seven
				// that the list then holds.
				PlayerRun.Tap(KeyCode.D);
				StandIn.Step(10);
			}
			ConfigurablePartListUI list = screen.propertiesUI.GetComponentInChildren<ConfigurablePartListUI>();
			// Index 6 is the seventh part, the first one on the list's second page.
			Part seventh = list.allParts[6];
			// The list's Next button turns to the page that holds the seventh motor.
			LiveRig.Click(list.transform.Find("Pages/Controls/Next"));
			LiveRig.Click(list.items.First((i) => i.part == seventh).toggle);
			// The click selects that one motor and nothing else.
			Assert.Equal(new[] { seventh }, RobotManager.I.partSelection.objects);
		}

		[Fact]
		public void AMotorsSpeedSetInThePropertiesTabDrivesItLive()
		{
			DesktopUI screen = LiveRig.OpenSandbox();
			Robot robot = BuildCar(out Part battery, out Part motor, out Part wheel);
			LiveRig.OpenTab(screen.propertiesUI);
			LiveRig.Click(screen.propertiesUI.GetComponentInChildren<ConfigurablePartListUI>().items.First((i) => i.part == motor).toggle);

			Assert.Equal(new[] { "Name", "Flip", "Always On", "Speed", "Torque" }, PropertyTitles(screen));
			PropertySlider speedControl = Property<PropertySlider>(screen, "Speed");
			UnityEngine.UI.Slider speed = speedControl.slider;
			// The slider starts at the default 180 and is slid to 90.
			Assert.Equal(180, speed.value);
			ChallengeRun.Slide(speed, 90);
			// the speed's field clicked again after an edit: the new number replaces the old
			KeyboardField field = speedControl.GetComponentInChildren<KeyboardField>();
			BuildRun.Type(field, "50");
			// Typing 50 and then 90 into the same field must leave 90 rather than append the
			// digits.
			BuildRun.Type(field, "90");
			Transform alwaysOn = Property<PropertyToggle>(screen, "Always On").transform;
			LiveRig.Click(alwaysOn.Find("Toggle"));
			// a press on a label or on the tab's blank bottom reaches nothing behind the tab: the motor stays selected
			LiveRig.Click(alwaysOn.Find("Label"));
			// 200 to the right and 5 up from the tab's bottom-left corner is blank space on the
			// tab.
			Input.mousePosition = BuildRun.ScreenPoint(screen.propertiesUI, ((RectTransform) screen.propertiesUI.transform).rect.min + new Vector2(200, 5));
			PlayerRun.Tap(KeyCode.Mouse0);
			// nor does a press on the top bar's blank part, between the tabs and the VR switch
			Transform topBar = screen.transform.Find("TopBar");
			// 820 to the right and 80 up from the top bar's bottom-left corner lands on its blank
			// part.
			Input.mousePosition = BuildRun.ScreenPoint(topBar, ((RectTransform) topBar).rect.min + new Vector2(820, 80));
			PlayerRun.Tap(KeyCode.Mouse0);
			// Still five controls shown, so none of the presses reached the scene and deselected
			// the motor.
			Assert.Equal(5, screen.propertiesUI.GetComponentsInChildren<IPropertyControl>().Length);
			// The edits are stored in the motor's maxVelocity property as 90.
			Assert.Equal(90, motor.properties.Get<float>("maxVelocity").Value);

			LiveRig.SetLive(true);
			StandIn.Step(10);

			ConfigurableJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;
			// 90 degrees per second is about 1.571 radians per second at the live axle.
			Assert.Equal(90 * Mathf.Deg2Rad, Mathf.Abs(axle.targetAngularVelocity.x), 3);
		}
	}
}
