using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class RobotTests
	{
		[Fact]
		public void HeldPartDroppedOnAnotherSnapsIntoOneRobotWithABuildJoint()
		{
			RobotManager manager = BuildRun.Workshop();
			Part fixedPart = BuildRun.Spawn("Block", new Vector3(0, 1, 0));
			Part heldPart = BuildRun.Spawn("Block", new Vector3(2, 1, 0));
			Robot heldRobot = heldPart.robot;
			Hand hand = new GameObject("Hand").AddComponent<Hand>();

			SnapPreview preview = BuildRun.Bring(hand, heldPart, 0, fixedPart, 1);
			Assert.NotNull(preview);
			Assert.True(preview.gameObject.activeSelf);

			hand.DetachObject(heldRobot.gameObject);
			StandIn.Step(3);

			Robot robot = fixedPart.robot;
			Assert.Same(robot, heldPart.robot);
			Assert.True(heldRobot.isRecycled);
			Assert.Single(manager.robots);
			Assert.Equal(2, robot.parts.Count);
			BuildJoint joint = Assert.Single(robot.buildJoints);
			Assert.True(joint.IsPartConnected(fixedPart) && joint.IsPartConnected(heldPart));
			Assert.Equal(JointType.Weld, joint.jointType);
			Assert.True(heldPart.transform.localPosition - fixedPart.transform.localPosition == new Vector3(-1, 0, 0));
			Assert.Same(robot, manager.buildRobot);
		}
	}
}
