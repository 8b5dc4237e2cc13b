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
	}
}
