/*
 * Builds a two-part robot in a challenge's build phase, finishes the challenge and checks the
 * results screen's turntable. The turntable must show the same parts in the same relative layout,
 * turn, and be sized and centred to its frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	/// <summary>The robot preview turntable of the results screen, in a challenge scene.</summary>
	public class TurntableTests
	{
		[Fact]
		public void ResultsTurntableShowsTheBuiltRobotAsItsDataSavesIt()
		{
			GameRun.BootToMainMenu();
			ShowChallenges();
			PlayToBuildPhase(FirstDelivery);
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			Robot robot = BuildRun.Drag(BuildRun.Place("Battery", new Vector3(-1, 1, 3)), 1, block, 1);
			Assert.Same(robot, RobotManager.I.buildRobot);
			// The battery's position relative to the block, in the robot's own space, so it can be
			// compared with the preview whatever the preview's placement or rotation.
			Vector3 offset = robot.transform.InverseTransformPoint(robot.parts[1].transform.position) - robot.transform.InverseTransformPoint(robot.parts[0].transform.position);

			PropsRun.SetLive(true);
			Enter("Goal", "Package");
			ShowResults();
			Turntable turntable = Field<Turntable>(PlayerManager.activePlayer.playerUI.resultsUI, "m_RobotMount");
			GameRun.StepUntil(() => turntable.loaded && turntable.GetComponentsInChildren<Part>().Length == 2);
			StandIn.Step(10);

			Part[] shown = turntable.GetComponentsInChildren<Part>();
			Assert.Equal(robot.parts.Select((p) => p.metadata.id), shown.Select((p) => p.metadata.id));
			Transform preview = shown[0].transform.parent;
			Assert.True(Vector3.Distance(offset, preview.InverseTransformPoint(shown[1].transform.position) - preview.InverseTransformPoint(shown[0].transform.position)) < 1e-3f);
			float angle = preview.parent.localEulerAngles.y;
			StandIn.Step(30);
			// The angle taken before thirty more steps must change, which shows the turntable
			// spins.
			Assert.NotEqual(angle, preview.parent.localEulerAngles.y);

			// the robot fills the turntable's frame, centred on its axis
			Bounds framed = RobotUtil.CalculateBounds(shown, preview.parent);
			Rect frame = ((RectTransform) turntable.transform).rect;
			float side = Mathf.Min(frame.width, frame.height);
			// Worked example: a 400 by 300 frame gives a side of 300. The largest extent must then
			// lie between 150 and about 300, and the centre must be within 0.3 of the axis.
			Assert.InRange(Mathf.Max(framed.size.x, framed.size.y, framed.size.z), side / 2, side + 1e-3f);
			Assert.True(new Vector2(framed.center.x, framed.center.z).magnitude < 1e-3f * side);
		}
	}
}
