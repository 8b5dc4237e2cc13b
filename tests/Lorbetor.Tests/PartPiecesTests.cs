/*
 * Places parts in the sandbox and checks what they carry after an edit. ResizeX picks a part with
 * the move tool and drags the resize gizmo's -X handle, and the first test reads the new size back
 * to check the motor's mesh, arrow, snap zone and collider, the cockpit's seat and seat collider,
 * and the battery's capacity. The second test drops a motor on a gear's face and checks where the
 * joint lands.
 */
using UnityEngine;
using Xunit;
using static Lorbetor.Tests.InventoryRun;

namespace Lorbetor.Tests
{
	/// <summary>What parts carry: the motor's resizer, the cockpit's seat collider, the battery's resizer, the gear's axle snap zones.</summary>
	public class PartPiecesTests
	{
		/// <summary>
		/// The move tool selects the part with a click; the resize tool's -X handle (on the camera's side: the others hide
		/// the +X one of a small part) is dragged two grid units out.
		/// </summary>
		static private Vector3Int ResizeX(Part inPart)
		{
			DesktopPlayer player = PlayerManager.desktopPlayer;
			PlayerRun.Tap(KeyCode.Alpha2);
			PlayerRun.Point(player, inPart.worldCenter);
			PlayerRun.Tap(KeyCode.Mouse0);
			PlayerRun.Tap(KeyCode.Alpha4);
			// The handle moves two cells along the part's -X, scaled by the robot's scale so the
			// distance is in world units.
			PlayerRun.DragHandle(player, TransformGizmo.I.transform.Find("Resize/XNeg"), -inPart.transform.right * 2 * inPart.robot.scale);
			return inPart.resizer.size;
		}

		[Fact]
		public void ResizedWithTheGizmoTheMotorKeepsItsShaftAtItsEndTheCockpitsSeatColliderStaysUnderTheSeatAndTheBatteryHoldsMore()
		{
			PartsUI ui = LoadSandbox();
			Vector3 focus = PlayerManager.desktopPlayer.cameraController.focalPoint;
			Vector3 right = PlayerManager.desktopPlayer.cameraController.camera.transform.right;

			// the motor's body stretches along its axis; the shaft's vertices, its arrow and its shaft's snap zone keep to its right end
			Part motor = BuildRun.Place("DCMotor", focus + right * 3, "dc motor");
			Vector3Int size = ResizeX(motor);
			Assert.True(size.x > 1 && size.y == 1 && size.z == 1, size.ToString());
			// For example, a size of (3,1,1) gives end 1: the mesh must reach x 1.7, its first
			// vertex and the shaft's snap zone sit at 1.5, the arrow at (1.7,0,0), and the
			// collider measures (3,1,1).
			float end = (size.x - 1) * 0.5f;
			Mesh mesh = motor.transform.Find("Mesh").GetComponent<MeshFilter>().sharedMesh;
			Assert.True(mesh.bounds.max.x == end + 0.7f && mesh.vertices[0].x == size.x * 0.5f, mesh.bounds.ToString());
			Assert.True(mesh.bounds.size.y == 1 && mesh.bounds.size.z == 1);
			Assert.True(motor.transform.Find("Arrow").localPosition == new Vector3(end + 0.7f, 0, 0));
			Assert.True(motor.snapZones[0].cachedTransform.localPosition == new Vector3(size.x * 0.5f, 0, 0));
			Assert.True(((BoxCollider) motor.colliders[0]).size == new Vector3(size.x, 1, 1));

			// the cockpit's seat collider moves with its seat, in its far corner
			Cockpit cockpit = (Cockpit) BuildRun.Place("Cockpit", focus - right * 4, "cockpit");
			size = ResizeX(cockpit);
			Assert.True(size.x > 2 && size.y == 1 && size.z == 2, size.ToString());
			// The far corner is half of size minus one on each axis: a size of (3,1,2) puts seat
			// and collider at (1,0,0.5).
			Vector3 corner = ((Vector3) size - Vector3.one) * 0.5f;
			Assert.True(cockpit.playerScaleObj.transform.parent.localPosition == corner);
			Assert.True(cockpit.colliders[1].transform.localPosition == corner);

			// the battery holds a cell's charge for each grid cell of its size
			Battery battery = (Battery) BuildRun.Place("Battery", focus + right * 3 + Vector3.up * 3, "battery");
			size = ResizeX(battery);
			// A battery stretched to a size.x of 3 must hold 60.
			Assert.True(size.x > 1 && battery.capacity == size.x * 20f, size.ToString());
		}
	
		[Fact]
		public void APartDroppedOnAGearsFaceSnapsOnItsAxle()
		{
			PartsUI ui = LoadSandbox();
			Edit(Field(ui, "Search"), "gear");
			Part gear = PlacePart(ui, "Gear");
			Part motor = BuildRun.Place("DCMotor", gear.worldCenter - gear.transform.forward * gear.robot.scale, "dc motor");
			// The drop is processed over frames, so the joint is read only once RobotManager has
			// finished, waiting at most 60 steps.
			GameRun.StepUntil(() => !RobotManager.I.isProcessing, 60);

			// the gear's face is two cells across, yet its one snap point is its middle, on the axle
			BuildJoint joint = Assert.Single(gear.robot.buildJoints);
			Assert.True(joint.IsPartConnected(gear.snapZones[4]) && joint.IsPartConnected(motor));
			// The joint sits half a cell along the gear's local -Z and the motor's centre a full
			// cell, both at x and y zero, on the axle.
			Assert.True(gear.transform.InverseTransformPoint(joint.transform.position) == new Vector3(0, 0, -0.5f));
			Assert.True(gear.transform.InverseTransformPoint(motor.worldCenter) == new Vector3(0, 0, -1));
		}
	}
}
