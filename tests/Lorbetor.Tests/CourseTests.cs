/*
 * Drives the props level's course gadgets in live mode and checks each one's state, then checks
 * what going back to build mode restores. The PropsRun helpers open the level, go live, find a
 * gadget by its object name, and push or knock a body into its collider; frames are stepped
 * between each act and its check.
 */
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The course gadgets of the props level (host/Scenes.Props.cs) reacting in live mode.</summary>
	public class CourseTests
	{
		[Fact]
		public void ButtonRunsItsEventFiresTheConfettiAndCallsTheElevator()
		{
			Rigidbody robot = PropsRun.Body(PropsRun.OpenLiveWithBlock());
			Course_Button button = PropsRun.Find<Course_Button>("Button");
			ParticleSystem confetti = PropsRun.Find<Course_ConfettiCannon>("ConfettiCannon").particles;
			Course_Elevator elevator = PropsRun.Find<Course_Elevator>("Elevator");
			Renderer light = button.GetComponent<Renderer>();

			// Knocked from above, the button lights within 30 frames, but the confetti starts only
			// later, as the elevator goes up to floor 1.
			PropsRun.Knock(robot, button.GetComponent<Collider>(), new Vector3(0, -2, 0));
			StandIn.Step(30);
			Assert.Same(button.matOn, light.sharedMaterial);
			Assert.False(confetti.isPlaying);

			GameRun.StepUntil(() => confetti.isPlaying, 60);
			GameRun.StepUntil(() => elevator.transform.position == elevator.floors[1].position, 60);
			Assert.Equal(1, elevator.currentFloor);

			// Once its light is off again the button takes another press, which sends the elevator
			// back down to floor 0.
			GameRun.StepUntil(() => light.sharedMaterial == button.matOff, 150);
			PropsRun.Knock(robot, button.GetComponent<Collider>(), new Vector3(0, -2, 0));
			GameRun.StepUntil(() => elevator.currentFloor == 0, 90);

			// Pressed once more and then stopped: build mode stops the confetti, turns the light
			// off and puts the elevator back at floor 0 at once, with no frame stepped.
			PropsRun.Knock(robot, button.GetComponent<Collider>(), new Vector3(0, -2, 0));
			PropsRun.SetLive(false);
			Assert.False(confetti.isPlaying);
			Assert.Same(button.matOff, light.sharedMaterial);
			Assert.Equal(elevator.floors[0].position, elevator.transform.position);
		}

		[Fact]
		public void KeycardButtonTakesOnlyTheKeycard()
		{
			Rigidbody robot = PropsRun.Body(PropsRun.OpenLiveWithBlock());
			Course_Button button = PropsRun.Find<Course_Button>("KeycardButton");
			ParticleSystem confetti = PropsRun.Find<Course_ConfettiCannon>("ConfettiCannon").particles;

			// neither the robot's knock nor the robot coming into its zone presses it; the keycard does
			PropsRun.Knock(robot, button.GetComponent<Collider>(), new Vector3(0, -2, 0));
			PropsRun.Push(robot, button);
			StandIn.Step(90);
			Assert.False(confetti.isPlaying);

			// The robot is pushed out of the zone before the keycard goes in, so the keycard is
			// alone in it.
			PropsRun.PushOut(robot, button);
			PropsRun.Push(PropsRun.Find<Course_Keycard>("Keycard"), button);
			GameRun.StepUntil(() => confetti.isPlaying, 90);
		}

		[Fact]
		public void PlatformShuttlesToItsTargetAndBackAndStopsAtHomeInBuildMode()
		{
			PropsRun.Open();
			Course_MovingPlatform mover = PropsRun.Find<Course_MovingPlatform>("MovingPlatform");
			Vector3 home = mover.platform.position;
			Vector3 target = mover.targetPosition.position;
			PropsRun.SetLive(true);

			// The platform reaches its target, and 10 frames later it has left it again on its way
			// home, still within 4 units of home; it then comes back home.
			GameRun.StepUntil(() => Vector3.Distance(mover.platform.position, target) <= 0.1f, 240);
			StandIn.Step(10);
			Assert.True(Vector3.Distance(mover.platform.position, target) > 0.1f);
			Assert.True(Vector3.Distance(mover.platform.position, home) < 4);
			GameRun.StepUntil(() => Vector3.Distance(mover.platform.position, home) <= 0.1f, 240);

			StandIn.Step(20);
			PropsRun.SetLive(false);
			Assert.Equal(home, mover.platform.position);
		}

		[Fact]
		public void SliderDimsTheLightsAndTurnsThemOffAtTheBottom()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			Course_Slider slider = PropsRun.Find<Course_Slider>("LightSlider");
			Transform knob = slider.slider.transform;
			// The knob starts at a height of 0.5 with light2 at 40; at 0, light2 reads 20 and
			// light1 reads 10; at -0.4, light2 is down to 4 and the lights switch off.
			Assert.Equal(0.5f, knob.position.y, 4);
			Assert.Equal(40f, slider.light2.intensity, 3);

			knob.position = new Vector3(knob.position.x, 0, knob.position.z);
			StandIn.Step();
			Assert.Equal(10f, slider.light1.intensity, 3);
			Assert.Equal(20f, slider.light2.intensity, 3);
			Assert.True(slider.lightOn.activeSelf);

			knob.position = new Vector3(knob.position.x, -0.4f, knob.position.z);
			StandIn.Step();
			Assert.Equal(4f, slider.light2.intensity, 3);
			Assert.False(slider.lightOn.activeSelf);
			Assert.True(slider.lightOff.activeSelf);
			Assert.False(slider.otherlights[0].activeSelf);

			// Build mode puts the knob back to 0.5 and the other lights on at once; lightOn comes
			// back one frame later.
			PropsRun.SetLive(false);
			Assert.Equal(0.5f, knob.position.y, 4);
			Assert.True(slider.otherlights[0].activeSelf);
			StandIn.Step();
			Assert.True(slider.lightOn.activeSelf);
		}

		static private int Pellets()
		{
			// Counts the pellets in the scene by their instantiated name, Unity's clone suffix
			// included.
			return System.Array.FindAll(Object.FindObjectsOfType<SphereCollider>(), (c) => c.name == "Pellet(Clone)").Length;
		}

		[Fact]
		public void TurretFiresPelletsUpToItsLimitAndClearsThemInBuildMode()
		{
			PropsRun.Open();
			Course_Turret turret = PropsRun.Find<Course_Turret>("Turret");
			PropsRun.SetLive(true);

			// The first pellet is out as soon as the level goes live: unparented, free, and moving
			// at 20 along the turret's up; after 120 frames there are 3, the limit.
			Rigidbody first = GameObject.Find("Pellet(Clone)").GetComponent<Rigidbody>();
			Assert.Null(first.transform.parent);
			Assert.False(first.isKinematic);
			Assert.Equal(turret.turret.up * 20, first.velocity);

			StandIn.Step(120);
			Assert.Equal(3, Pellets());

			PropsRun.SetLive(false);
			StandIn.Step();
			Assert.Equal(0, Pellets());
		}

		[Fact]
		public void RobotPushedOntoTheStartPlatformIsItsRobotUntilItLeaves()
		{
			Part block = PropsRun.OpenLiveWithBlock();
			StartPlatform start = PropsRun.Find<StartPlatform>("StartPlatform");

			PropsRun.Push(PropsRun.Body(block), start);
			Assert.Same(block.robot, start.robot);

			PropsRun.PushOut(PropsRun.Body(block), start);
			Assert.Null(start.robot);
		}

		[Fact]
		public void ScannerTurnedPastItsAngleOpensTheDoorAndStopClosesIt()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			DoorScanner scanner = PropsRun.Find<DoorScanner>("Scanner");

			// Turned to 225 degrees, the scanner frees the door and its layer reads 0; turned back
			// to 180, a door swung to 70 stays open.
			scanner.transform.localEulerAngles = new Vector3(0, 0, 225);
			StandIn.Step(3);
			Assert.False(scanner.doorRb.isKinematic);
			Assert.Equal(0, scanner.gameObject.layer);

			scanner.transform.localEulerAngles = new Vector3(0, 0, 180);
			scanner.doorRb.transform.localEulerAngles = new Vector3(0, 70, 0);
			StandIn.Step(3);
			Assert.False(scanner.doorRb.isKinematic);
			// swung just past closed, it closes
			scanner.doorRb.transform.localEulerAngles = new Vector3(0, -1, 0);
			StandIn.Step(3);
			Assert.True(scanner.doorRb.isKinematic);
			PropsRun.SetLive(false);
			Assert.True(scanner.doorRb.isKinematic);
			Assert.Equal(23, scanner.gameObject.layer);
		}
	}
}
