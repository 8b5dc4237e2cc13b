using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class VRPlayerTests : System.IDisposable
	{
		/// <summary>The platform mode outlives the game: the next test starts with no headset again.</summary>
		public void Dispose()
		{
			Platform.SetMode(PlatformMode.Desktop);
		}

		[Fact]
		public void FallbackHandGrabsAPartAndSnapsIt()
		{
			RobotManager manager = PlayerRun.Workshop(PlatformMode.VR);
			VRPlayer player = PlayerManager.vrPlayer;
			FallbackHand hand = (FallbackHand) player.hands[(int) Handedness.Right];
			Part fixedPart = BuildRun.Spawn("Block", new Vector3(0, 1, 4));
			Part held = BuildRun.Spawn("Block", new Vector3(1, 1, 6));
			Robot heldRobot = held.robot;

			// the hand on the part: the trigger grabs it
			hand.transform.position = held.transform.position;
			hand.HoverLock(held.interactable);
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			Assert.Same(heldRobot.gameObject, hand.currentAttachedObject);
			Assert.IsType<TransformTool>(hand.UI.tool);
			Vector3 grip = held.transform.position - held.snapZones[5].cachedTransform.position;

			// the mouse and wheel carry the hand until the part's back face is on the other's front face
			PlayerRun.MoveFallbackHand(hand, fixedPart.snapZones[4].cachedTransform.position + grip);
			Assert.True(Vector3.Distance(fixedPart.snapZones[4].cachedTransform.position, held.snapZones[5].cachedTransform.position) < 0.01f);

			// the faces touch; letting go of the trigger drops the part, which joins the other
			PlayerRun.TouchZones(held.snapZones[5], fixedPart.snapZones[4]);
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(3);
			Assert.True(hand.isEmpty);
			Assert.Same(fixedPart.robot, held.robot);
			Assert.True(heldRobot.isRecycled);
			Assert.Single(fixedPart.robot.buildJoints);
		}
	}
}
