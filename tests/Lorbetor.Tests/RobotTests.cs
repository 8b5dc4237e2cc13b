using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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

		[Fact]
		public void RobotLetGoInTheTrashCanIsTrashedAndRecycled()
		{
			RobotManager manager = BuildRun.Workshop();
			Part part = BuildRun.Spawn("Block", new Vector3(3, 1, 0));
			Robot robot = part.robot;
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			AttachZone trashZone = Object.FindObjectOfType<TrashSlot>().GetComponentInChildren<AttachZone>();

			part.attachThrowable.ForceAttach(hand);
			StandIn.Raise(trashZone.gameObject, "OnTriggerEnter", part.colliders[0]);
			hand.DetachObject(robot.gameObject);
			StandIn.Step(40);

			Assert.True(robot.isRecycled);
			Assert.Empty(manager.robots);
			Assert.Null(part.robot);
		}

		[Fact]
		public void DeletingASelectedPartOrClearingTheBuildRobotRemovesThem()
		{
			RobotManager manager = BuildRun.Workshop();
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			Part block = BuildRun.Spawn("Block", new Vector3(0, 1, 0));
			Part side = BuildRun.Spawn("Block", new Vector3(2, 1, 0));
			Part top = BuildRun.Spawn("Block", new Vector3(0, 3, 0));
			BuildRun.Snap(hand, side, 0, block, 1);
			Robot robot = BuildRun.Snap(hand, top, 3, block, 2);
			manager.transmitterManager.AddTransmitter(TransmitterCategory.Left);

			manager.partSelection.Set(new[] { side });
			ContextHotKeyHelper.GetActionForMenuAction(ContextHotKeyMenuData.HotKeyMenuAction.Clear, null)();
			StandIn.Step(3);

			Assert.Equal(new[] { block, top }, robot.parts);
			Assert.True(Assert.Single(robot.buildJoints).IsPartConnected(top));
			Assert.Null(side.robot);
			Assert.True(manager.canUndo);

			Object.FindObjectOfType<ClearBuildRobot>().GetComponent<Button>().onClick.Invoke();
			ConfirmPanel confirm = ConfirmPanelGetter.current;
			Assert.True(confirm.isOpen);
			StandIn.Step(30);
			confirm.transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
			StandIn.Step(10);

			Assert.True(robot.isRecycled);
			Assert.Null(manager.buildRobot);
			Assert.Empty(manager.robots);
			Assert.Empty(manager.transmitterManager.transmitters);
		}
	}
}
