/*
 * Exercises parts end to end on the desktop: each is found in its inventory category, dragged out,
 * joined to a block and, for some, resized; then the laser, attractor, force sensor, gears and
 * vacuum are run in live mode. Building goes through the BuildRun and InventoryRun helpers, live
 * input through LiveRig and PropsRun, and every check reads the resulting parts, joints and
 * components directly. The live tests set the whole robot up first, then go live and drive it with
 * bound keys.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Lorbetor.Tests.BuildRun;
using static Lorbetor.Tests.InventoryRun;

namespace Lorbetor.Tests
{
	/// <summary>The gadget, gear, sensor and shape parts: taken from the inventory, snapped, resized, and at work live.</summary>
	public class GadgetTests
	{
		[Fact]
		public void EachPartIsTakenFromItsCategorySnappedOntoARobotAndResized()
		{
			PartsUI ui = LoadSandbox();
			var categories = new (string, string[])[] {
				("Structure", new[] { "Ramp" }), ("Cosmetics", new[] { "FaceScreen" }), ("Motion", new[] { "Gear", "RackGear" }),
				("Control", new[] { "Cockpit" }), ("Gadgets", new[] { "Laser", "Vacuum", "Attractor", "CameraScreen" }), ("Sensors", new[] { "ForceSensor" }) };
			int n = 0;
			foreach ((string category, string[] ids) in categories)
				foreach (string id in ids)
				{
					// Clearing the search first keeps the previous part's search text from
					// filtering this category's list.
					Edit(Field(ui, "Search"), "");
					SelectCategory(ui, category);
					// A part may sit on a later page of its category, so up to three Next clicks
					// are tried, with a few frames after each.
					for (int page = 0; page < 3 && !Shown(ui).Contains(id); page++)
					{
						ChallengeRun.Click(ui.transform.Find("Pages/Controls/Next").GetComponent<UnityEngine.UI.Button>());
						StandIn.Step(3);
					}
					// the record camera, a VR part that hides itself on the desktop, is not among the desktop's gadgets
					Assert.DoesNotContain("RecordCam", Shown(ui));
					// the part carried from its button to a spot of its own, a block from the search dragged onto its first face
					Vector3 at = new Vector3(-3 + 3 * (n % 3), 1, -3 + 3 * (n++ / 3));
					Part part = DragFromInventory(Button(ui, id), () => PlayerRun.Carry(PlayerManager.desktopPlayer, at), PlayerRun.OnScreen(PlayerManager.desktopPlayer, at));
					Part block = BuildRun.Place("Block", part.transform.position + new Vector3(0, 0, 2));
					Vector3 face = part.snapZones[0].cachedTransform.forward;
					// The block face chosen is the one pointing against the part's first face (dot
					// below -0.9), so the two faces meet when dragged together.
					int facing = System.Array.FindIndex(block.snapZones, (z) => Vector3.Dot(z.cachedTransform.forward, face) < -0.9f);
					Robot robot = BuildRun.Drag(block, facing, part, 0);
					Assert.Same(robot, block.robot);
					Assert.Contains(robot.buildJoints, (j) => j.IsPartConnected(part) && j.IsPartConnected(block));
				}

			Part ramp = RobotManager.I.robots.SelectMany((r) => r.parts).First((p) => p is Ramp);
			// Resize returns the size it reached; the ramp's mesh collider and its placement snap
			// volume both follow the new 2×3×1 size.
			Assert.Equal(new Vector3Int(2, 3, 1), RobotTests.Resize(ramp, new Vector3Int(2, 3, 1)));
			Assert.True(ramp.GetComponentInChildren<MeshCollider>().sharedMesh.bounds.size == new Vector3(2, 3, 1));
			Assert.True(ramp.placeSnapVolume.boxCollider.size == new Vector3(2, 3, 1));

			Part rack = RobotManager.I.robots.SelectMany((r) => r.parts).First((p) => p is RackGear);
			Assert.Equal(new Vector3Int(5, 1, 1), RobotTests.Resize(rack, new Vector3Int(5, 1, 1)));
			Assert.True(rack.GetComponentInChildren<MeshFilter>().sharedMesh.bounds.size == new Vector3(5, 1, 1));

			Cockpit cockpit = (Cockpit) RobotManager.I.robots.SelectMany((r) => r.parts).First((p) => p is Cockpit);
			RobotTests.Resize(cockpit, new Vector3Int(4, 1, 2));
			// The seat's holder sits at (size − 1) / 2 on each axis: (4 − 1)/2 = 1.5, (1 − 1)/2 =
			// 0, (2 − 1)/2 = 0.5.
			Assert.True(cockpit.playerScaleObj.transform.parent.localPosition == new Vector3(1.5f, 0, 0.5f));
			// its seat's button, which seats the VR player, is not the mouse's on the desktop: its click there seats nobody
			Transform seat = cockpit.playerScaleObj.transform.parent.Find("SeatButton");
			PlayerRun.Point(PlayerManager.desktopPlayer, seat.position);
			Assert.NotSame(seat.GetComponent<Interactable>(), PlayerManager.desktopPlayer.hand.hoveringInteractable);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.NotSame(cockpit.transform, PlayerManager.vrPlayer.transform.parent);
			Assert.True(cockpit.playerScaleObj.activeSelf);
		}

		[Fact]
		public void LiveTheLaserShinesTheAttractorPullsAndTheForceSensorReads()
		{
			// from the inventory: a battery, the force sensor dragged by its back onto the battery's front and a block onto its plate;
			// on the battery the laser on top, the attractor on a block at its side, and a microcontroller at its back whose script reads the sensor
			LiveRig.OpenSandbox();
			// The finally block stops every script even when an assertion fails, so the
			// microcontroller's script does not carry into the next test on the shared engine.
			try
			{
				Part battery = BuildRun.Place("Battery", new Vector3(0, 1, 0));
				MultiPart sensor = (MultiPart) BuildRun.Attach(battery, 5, "ForceSensor", 0, "force sensor");
				Assert.Same(battery.robot, sensor.robot);
				BuildRun.Attach(sensor, 1, "Block", 5);
				Part laser = BuildRun.Attach(battery, 3, "Laser", 1);
				Part attractor = BuildRun.Attach(BuildRun.Attach(battery, 1, "Block", 1), 4, "Attractor", 0);
				LiveTests.Watch(battery, 4, sensor);
				LiveRig.Bind(KeyCode.UpArrow, 3, laser);
				LiveRig.Bind(KeyCode.A, 0, attractor);
				ScriptRig.SetLive(true);
				var reads = LiveTests.Readouts(sensor);
				LiveRig.TurnOnKeyboard();
				GameObject beam = laser.GetComponentInChildren<LineRenderer>(true).gameObject;
				// The beam is a LineRenderer found even while inactive, thanks to the true
				// argument; it stays off until the bound key is held.
				Assert.False(beam.activeSelf);

				LiveRig.Hold(KeyCode.UpArrow);
				Assert.True(beam.activeSelf);
				LiveRig.Release(KeyCode.UpArrow);
				Assert.False(beam.activeSelf);

				LiveRig.Hold(KeyCode.A);
				Attractor pull = (Attractor) attractor.controllable;
				Assert.True(pull.isAttracting && !pull.isRepelling);
				Assert.True(attractor.transform.Find("AttractIcon").gameObject.activeSelf);

				Rigidbody plate = sensor.joints[0].liveJoint.connectedBody;
				// The reading's magnitude equals the weight of the body on the sensor's joint,
				// mass times g: a 1 kg plate under Unity's default gravity reads 9.81.
				Assert.Equal(plate.mass * Physics.gravity.magnitude, ((Vector3) reads["force"]).magnitude, 3);
			}
			finally
			{
				robocode.ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}

		[Fact]
		public void LiveTwoGearsWhoseTeethMeetMeshAndStayMeshedAsTheyTurn()
		{
			// side by side, the second dragged onto the first's side snaps there; the joint tool's disconnect key (R) frees them
			LiveRig.OpenSandbox();
			Part left = BuildRun.Place("Gear", new Vector3(0, 4, 0));
			Part right = BuildRun.Place("Gear", new Vector3(1, 4, 3));
			// The side faces are matched by exact direction, +x on the left gear and -x on the
			// right, so the drag sets the gears side by side.
			int side = System.Array.FindIndex(left.snapZones, (z) => z.cachedTransform.forward == Vector3.right);
			int facing = System.Array.FindIndex(right.snapZones, (z) => z.cachedTransform.forward == Vector3.left);
			BuildJoint weld = Assert.Single(BuildRun.Drag(right, facing, left, side).buildJoints);
			PlayerRun.Tap(KeyCode.Alpha5);
			PlayerRun.Point(PlayerManager.desktopPlayer, weld.transform.position);
			PlayerRun.Tap(KeyCode.Mouse0);
			// Alpha5 picks the joint tool, the click selects the weld, and R disconnects it,
			// leaving JointType.Nothing so the gears are not welded.
			PlayerRun.Tap(KeyCode.R);
			Assert.Equal(JointType.Nothing, weld.jointType);
			LiveRig.SetLive(true);
			Rigidbody[] bodies = { left.currentRigidbody, right.currentRigidbody };
			// In live mode exactly one ConfigurableJoint links the two gear bodies, with both
			// anchors within 0.1 of the midpoint between the gear centres.
			ConfigurableJoint mesh = Assert.Single(bodies.SelectMany((b) => b.GetComponents<ConfigurableJoint>()));
			Assert.Contains(mesh.connectedBody, bodies);
			Vector3 contact = (left.transform.position + right.transform.position) / 2;
			Assert.True(Vector3.Distance(mesh.transform.TransformPoint(mesh.anchor), contact) < 0.1f);
			Assert.True(Vector3.Distance(mesh.connectedBody.transform.TransformPoint(mesh.connectedAnchor), contact) < 0.1f);

			// one turns the other the other way, as the joint drives it; the teeth that meet move round both
			bodies[0].transform.RotateAround(left.transform.position, Vector3.forward, 20);
			// The gears are turned 20 degrees in opposite directions about z; after three frames
			// both anchors are still at the contact point.
			bodies[1].transform.RotateAround(right.transform.position, Vector3.forward, -20);
			StandIn.Step(3);
			Assert.True(Vector3.Distance(mesh.transform.TransformPoint(mesh.anchor), contact) < 0.1f);
			Assert.True(Vector3.Distance(mesh.connectedBody.transform.TransformPoint(mesh.connectedAnchor), contact) < 0.1f);

			LiveRig.SetLive(false);
			// Bodies can be destroyed when live mode ends; Unity's null check skips those, and
			// none of the rest may keep a ConfigurableJoint.
			Assert.Empty(bodies.Where((b) => b != null).SelectMany((b) => b.GetComponents<ConfigurableJoint>()));
		}

		[Fact]
		public void LiveTheVacuumsBagSwallowsTheSmallPropAtItsMouthAndTheLevelGetsItBackOnStop()
		{
			PropsRun.Open();
			Rigidbody vase = PropsRun.Find<Vacuumable>("Vase/Full").GetComponent<Rigidbody>();
			Vector3 home = vase.position;
			Part vacuum = BuildRun.Attach(BuildRun.Place("Battery", new Vector3(-2, 0.5f, -2)), 1, "Vacuum", 0);
			LiveRig.Bind(KeyCode.DownArrow, 3, vacuum);
			PropsRun.SetLive(true);
			LiveRig.TurnOnKeyboard();
			StandIn.PressKey(KeyCode.DownArrow);
			// The vacuum is switched on and run for three frames before the vase is pushed to its
			// bag.
			StandIn.Step(3);

			// the suction pulls it into the mouth
			PropsRun.Push(vase, vacuum.GetComponentInChildren<VacuumBag>());
			StandIn.Step(20);
			Assert.False(vase.gameObject.activeSelf);
			// The vase is deactivated, and the bag, searched for with inactive children included,
			// reports props inside.
			Assert.True(vacuum.GetComponentInChildren<VacuumBag>(true).HasPropsInside());

			// turned off, it keeps what it took; stopped, the level gets it back where it was
			LiveRig.Release(KeyCode.DownArrow);
			Assert.False(vase.gameObject.activeSelf);
			PropsRun.SetLive(false);
			Assert.True(vase.gameObject.activeSelf);
			// Leaving live mode brings the vase back active, at its exact starting position, with
			// its collider enabled.
			Assert.True(vase.position == home);
			Assert.True(vase.GetComponent<Collider>().enabled);
		}
	}
}
