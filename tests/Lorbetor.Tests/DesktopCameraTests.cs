/*
 * Drives the desktop camera through real input: one test orbits with a right drag, zooms with the
 * scroll wheel and switches to builder mode, where the buttons change roles; the other follows a
 * RoBit chosen from the focus picker in live mode. Each step feeds input, advances frames with
 * StandIn.Step, then checks the camera's transform, focal point and interaction flag. The camera
 * mode is a saved setting, so Dispose puts it back after every test.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Lorbetor.Tests
{
	public class DesktopCameraTests : System.IDisposable
	{
		/// <summary>Settings outlive the game: the next test starts with the default camera mode.</summary>
		public void Dispose()
		{
			// xUnit builds a new instance for each test and calls Dispose after it, so this reset
			// runs whether the test passed or failed.
			GameSettings.properties.desktopCameraMode.Value = DesktopCameraMode.Standard;
		}

		[Fact]
		public void CameraOrbitsZoomsAndSwitchesMode()
		{
			PlayerRun.Players();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			DesktopCamera cam = player.cameraController;
			GameObject viewport = player.UI.viewport.gameObject;
			Vector3 focal = cam.focalPoint;
			float yaw = cam.transform.eulerAngles.y;
			// The starting yaw and focal distance are the baselines the orbit and zoom checks
			// below compare against.
			float distance = Vector3.Distance(cam.transform.position, focal);

			// right drag orbits around the focal point
			PlayerRun.Drag(viewport, PointerEventData.InputButton.Right, new Vector2(100, 0), () => Assert.Equal(DesktopCamera.InteractionFlags.Orbit, cam.interactionFlags));
			StandIn.Step();
			// A 100 pixel horizontal drag is expected to add 30 degrees of yaw, so 0.3 degrees per
			// pixel, while the unchanged distance shows the orbit keeps to a sphere round the
			// focal point.
			Assert.Equal(yaw + 30, cam.transform.eulerAngles.y, 3);
			Assert.Equal(distance, Vector3.Distance(cam.transform.position, focal), 3);
			// Stepping forward from the camera by that distance lands on the focal point, so the
			// camera still looks straight at it.
			Assert.Equal(focal, cam.transform.position + cam.transform.forward * distance);

			// scrolling zooms in
			Input.mousePosition = BuildRun.ScreenPoint(player.UI.viewport);
			Input.mouseScrollDelta = new Vector2(0, 1);
			StandIn.Step();
			// The scroll delta is cleared after one frame so only one notch applies: one notch
			// scales the distance by 0.85, e.g. 10 units becomes 8.5.
			Input.mouseScrollDelta = Vector2.zero;
			float zoomed = Vector3.Distance(cam.transform.position, focal);
			Assert.Equal(distance * 0.85f, zoomed, 3);
			Assert.Equal(DesktopCamera.InteractionFlags.Zoom, cam.interactionFlags);

			// builder mode: the right button pans, the middle one orbits
			ChallengeRun.Click(player.UI.transform.Find("CameraMode/Builder"));
			Assert.Equal(DesktopCameraMode.Builder, GameSettings.properties.desktopCameraMode.Value);
			Quaternion rotation = cam.transform.rotation;
			PlayerRun.Drag(viewport, PointerEventData.InputButton.Right, new Vector2(0, 50), () => Assert.Equal(DesktopCamera.InteractionFlags.Pan, cam.interactionFlags));
			StandIn.Step();
			// In builder mode a right drag leaves the rotation exactly as it was and moves the
			// focal point instead.
			Assert.Equal(rotation, cam.transform.rotation);
			Assert.NotEqual(focal, cam.focalPoint);
			PlayerRun.Drag(viewport, PointerEventData.InputButton.Middle, new Vector2(100, 0), () => Assert.Equal(DesktopCamera.InteractionFlags.Orbit, cam.interactionFlags));
			StandIn.Step();
		}
	
		[Fact]
		public void CameraFollowsTheRoBitPickedInLiveMode()
		{
			PlayerRun.Workshop();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			DesktopCamera cam = player.cameraController;
			BuildJoint axle = PlayerRun.TwoJoinedBlocks();
			axle.SetJointType(JointType.Wheel);
			Robot robot = axle.robot;

			// V goes live: the robot splits in two RoBits; the camera follows the first, the picker lists both
			PlayerRun.Tap(KeyCode.V);
			// Going live can take several frames; StepUntil fails the test if it has not happened
			// within 120.
			GameRun.StepUntil(() => Playspace.liveMode, 120);
			StandIn.Step(2);
			Assert.Equal(2, robot.roBits.Count);
			// Unity's == on Vector3 compares within a small tolerance, unlike the exact
			// Assert.Equal used for vectors elsewhere.
			Assert.True(cam.focalPoint == robot.roBits[0].transform.position);
			DesktopCameraFocusButton[] buttons = player.UI.GetComponentsInChildren<DesktopCameraFocusButton>();
			Assert.Equal(2, buttons.Length);

			// picking the second one focuses the camera on it, and it stays on it as it moves; the picker shows its number
			TMPro.TMP_Text number = player.UI.transform.Find("CameraFocus/CamNumber").GetComponent<TMPro.TMP_Text>();
			ChallengeRun.Click(buttons[1]);
			Assert.Equal("2", number.text);
			RoBit second = robot.roBits[1];
			Assert.Equal(DesktopCamera.InteractionFlags.Focus, cam.interactionFlags);
			Assert.True(cam.focalPoint == second.transform.position);
			// The RoBit is moved by hand one unit along z; after one frame the focal point has
			// caught up and the camera still faces it.
			second.transform.position += Vector3.forward;
			StandIn.Step();
			Assert.True(cam.focalPoint == second.transform.position);
			Assert.True(cam.transform.position + cam.transform.forward * Vector3.Distance(cam.transform.position, cam.focalPoint) == cam.focalPoint);

			// the buttons lie one under another, each its number beside its name, under the picker's number: the first takes its own click back
			LayoutTests.AssertTextsApart(player.UI.transform.Find("CameraFocus"));
			ChallengeRun.Click(buttons[0]);
			StandIn.Step();
			Assert.True(cam.focalPoint == robot.roBits[0].transform.position);
			// Choosing the first button turns the second off, so only one button in the picker is
			// on at a time.
			Assert.False(buttons[1].toggle.isOn);
			// a second click on the chosen one keeps it chosen
			ChallengeRun.Click(buttons[0]);
			StandIn.Step();
			Assert.True(buttons[0].toggle.isOn);
			Assert.Equal("1", number.text);
			Assert.True(cam.focalPoint == robot.roBits[0].transform.position);
		}
	}
}
