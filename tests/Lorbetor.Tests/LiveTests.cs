using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class LiveTests
	{
		/// <summary>A battery welded to a motor whose shaft turns a wheel.</summary>
		static private Robot BuildCar(out Part outBattery, out Part outMotor, out Part outWheel)
		{
			outMotor = LiveRig.Spawn("DCMotor", Vector3.zero);
			outWheel = LiveRig.Spawn("Block", Vector3.right);
			outBattery = LiveRig.Spawn("Battery", Vector3.left);
			LiveRig.Snap(outMotor, 0, outWheel, 1, JointType.Motor, JointRelationship.Perpendicular);
			return LiveRig.Snap(outMotor, 1, outBattery, 0, JointType.Weld, JointRelationship.Side);
		}

		[Fact]
		public void GoLiveAndBack()
		{
			LiveRig.OpenWorkshop();
			Robot robot = BuildCar(out Part battery, out Part motor, out Part wheel);
			Vector3 wheelPos = wheel.transform.localPosition;
			BuildJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor);

			LiveRig.SetLive(true);

			Assert.False(robot.isFrozen);
			Assert.Equal(2, robot.roBits.Count);
			Assert.Same(motor.roBit, battery.roBit);
			Assert.Same(wheel.roBit.rigidbody, axle.liveJoint.connectedBody);
			Assert.Same(motor.roBit.gameObject, axle.liveJoint.gameObject);
			Assert.False(motor.roBit.rigidbody.isKinematic);
			Assert.Equal(((Battery) battery).capacity, robot.batteryCharge);

			LiveRig.SetLive(false);

			Assert.True(robot.isFrozen);
			Assert.Empty(robot.roBits);
			Assert.Null(axle.liveJoint);
			Assert.Same(robot.transform, wheel.transform.parent);
			Assert.Equal(wheelPos, wheel.transform.localPosition);
			Assert.True(robot.gameObject.activeSelf);
		}
	
		[Fact]
		public void KeyDrivesMotorForwardReverseAndBrakes()
		{
			LiveRig.OpenWorkshop();
			Robot robot = BuildCar(out Part battery, out Part motor, out Part wheel);
			LiveRig.Bind(KeyCode.UpArrow, 0, motor);
			LiveRig.Bind(KeyCode.DownArrow, 1, motor);
			LiveRig.SetLive(true);
			LiveRig.TurnOnKeyboard();
			ConfigurableJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;
			float speed = 180 * Mathf.Deg2Rad;

			LiveRig.Hold(KeyCode.UpArrow);
			Assert.Equal(speed, Mathf.Abs(axle.targetAngularVelocity.x), 3);
			float forward = Mathf.Sign(axle.targetAngularVelocity.x);
			Assert.Equal(500, axle.angularXDrive.maximumForce);

			LiveRig.Release(KeyCode.UpArrow);
			Assert.Equal(Vector3.zero, axle.targetAngularVelocity);
			Assert.Equal(200 * 100, axle.angularXDrive.positionSpring);

			LiveRig.Hold(KeyCode.DownArrow);
			Assert.Equal(-forward * speed, axle.targetAngularVelocity.x, 3);
		}
	
		/// <summary>A motor turning a wheel, with a battery and a microcontroller welded on if asked; Up drives the motor.</summary>
		static private BuildJoint BuildAxle(Vector3 inPosition, bool inBattery, bool inMicrocontroller)
		{
			Part motor = LiveRig.Spawn("DCMotor", inPosition);
			Robot robot = LiveRig.Snap(motor, 0, LiveRig.Spawn("Block", inPosition + Vector3.right), 1, JointType.Motor, JointRelationship.Perpendicular);
			if (inBattery)
				LiveRig.Snap(motor, 1, LiveRig.Spawn("Battery", inPosition + Vector3.left), 0, JointType.Weld, JointRelationship.Side);
			if (inMicrocontroller)
				LiveRig.Snap(motor, 2, LiveRig.Spawn("Microcontroller", inPosition + Vector3.up), 3, JointType.Weld, JointRelationship.Side);
			LiveRig.Bind(KeyCode.UpArrow, 0, motor);
			return robot.buildJoints.First((j) => j.jointType == JointType.Motor);
		}

		[Fact]
		public void RequiredBatteryAndMicrocontrollerGateTheMotors()
		{
			LiveRig.OpenWorkshop();
			GameSettings.properties.requireBatteries.Value = true;
			GameSettings.properties.requireMicrocontrollers.Value = true;
			try
			{
				BuildJoint full = BuildAxle(Vector3.zero, true, true);
				BuildJoint noBattery = BuildAxle(Vector3.forward * 4, false, true);
				BuildJoint noBrain = BuildAxle(Vector3.back * 4, true, false);
				LiveRig.SetLive(true);
				LiveRig.TurnOnKeyboard();

				LiveRig.Hold(KeyCode.UpArrow);

				Assert.NotEqual(0, full.liveJoint.targetAngularVelocity.x);
				Assert.Equal(500, full.liveJoint.angularXDrive.maximumForce);
				Assert.Equal(0, noBattery.liveJoint.angularXDrive.maximumForce);
				Assert.Equal(Vector3.zero, noBrain.liveJoint.targetAngularVelocity);
			}
			finally
			{
				GameSettings.properties.requireBatteries.Value = false;
				GameSettings.properties.requireMicrocontrollers.Value = false;
			}
		}
	}
}
