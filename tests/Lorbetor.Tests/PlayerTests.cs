/*
 * Checks switching the player between desktop and VR with the menu and screen buttons. Each test
 * reaches the main menu with a headset, picks the desktop, enters the sandbox, then presses the VR
 * button. Both players are read from PlayerManager before the switch, so Assert.Same can show
 * which one is active afterwards.
 */
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class PlayerTests
	{
		[Fact]
		public void SwitchButtonsTakeThePlayerToTheDesktopAndBack()
		{
			// with a headset the game starts in VR; the main menu shows the platform buttons
			PlayerRun.HeadsetToMainMenu();
			Assert.Equal(PlatformMode.VR, Platform.mode);
			ChallengeRun.Click(ChallengeRun.ButtonNamed("DesktopButton"));
			Assert.Equal(PlatformMode.Desktop, Platform.mode);

			// the sandbox starts on the desktop, its screen holds the VR button
			BuildRun.Enter();
			DesktopPlayer desktop = PlayerManager.desktopPlayer;
			VRPlayer vr = PlayerManager.vrPlayer;
			Assert.Same(desktop, PlayerManager.activePlayer);
			Assert.IsType<DesktopBuildContext>(desktop.activeContext);

			// the VR button, a part with properties selected: the VR player, on its VR rig with the controllers' hands; its
			// tablet's properties tab, woken with the part selected, lays its controls out with no exception
			BuildRun.Select(BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor"));
			ChallengeRun.Click(ChallengeRun.ButtonNamed("VRButton"));
			// Two steps give the switch time to settle before the checks. The exception check
			// covers everything logged up to now, including the tablet's layout.
			StandIn.Step(2);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
			Assert.Same(vr, PlayerManager.activePlayer);
			Assert.False(desktop.gameObject.activeSelf);
			Assert.Null(desktop.activeContext);
			Assert.False(vr.usingFallbackRig);
			Assert.Equal(2, vr.hands.Count);
			Assert.IsType<VRBuildContext>(vr.activeContext);
			Assert.IsType<VRSelectTool>(vr.hands[0].UI.tool);
		}

		[Fact]
		public void SwitchingToVRWhileLiveGoesBackToBuilding()
		{
			PlayerRun.HeadsetToMainMenu();
			ChallengeRun.Click(ChallengeRun.ButtonNamed("DesktopButton"));
			BuildRun.Enter();
			PlayerRun.TwoJoinedBlocks();
			PlayerRun.Tap(KeyCode.V);
			// Going live takes frames, so the test waits for live mode with a bound of 120 before
			// checking the desktop's live context.
			GameRun.StepUntil(() => Playspace.liveMode, 120);
			StandIn.Step(2);
			Assert.IsType<DesktopLiveContext>(PlayerManager.desktopPlayer.activeContext);

			ChallengeRun.Click(ChallengeRun.ButtonNamed("VRButton"));
			StandIn.Step(2);
			// Switching from live mode lands in building: live mode is off and the VR player holds
			// a build context.
			Assert.False(Playspace.liveMode);
			Assert.Same(PlayerManager.vrPlayer, PlayerManager.activePlayer);
			Assert.IsType<VRBuildContext>(PlayerManager.vrPlayer.activeContext);
		}
	}
}
