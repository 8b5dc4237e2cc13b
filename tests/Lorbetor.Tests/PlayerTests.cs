using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	public class PlayerTests
	{
		[Fact]
		public void PlatformModeSwapsActivePlayer()
		{
			PlayerRun.Players();
			DesktopPlayer desktop = PlayerManager.desktopPlayer;
			VRPlayer vr = PlayerManager.vrPlayer;
			Assert.Same(desktop, PlayerManager.activePlayer);
			Assert.Equal(DesktopTool.ToolType.Grab, desktop.tool.toolType);
			Assert.IsType<DesktopBuildContext>(desktop.activeContext);

			// the platform button asks for VR: with no headset the VR player runs on its fallback rig
			PlayerRun.Click(PlatformButton(PlatformMode.VR));
			StandIn.Step(2);
			Assert.Same(vr, PlayerManager.activePlayer);
			Assert.False(desktop.gameObject.activeSelf);
			Assert.Null(desktop.activeContext);
			Assert.True(vr.usingFallbackRig);
			Assert.Equal(2, vr.hands.Count);
			Assert.IsType<VRBuildContext>(vr.activeContext);
			Assert.IsType<VRSelectTool>(vr.hands[0].UI.tool);

			PlayerRun.Click(PlatformButton(PlatformMode.Desktop));
			StandIn.Step(2);
			Assert.Same(desktop, PlayerManager.activePlayer);
			Assert.False(vr.gameObject.activeSelf);
			Assert.Null(vr.activeContext);
			Assert.IsType<DesktopBuildContext>(desktop.activeContext);
			Assert.Equal(DesktopTool.ToolType.Grab, desktop.tool.toolType);
		}

		[Fact]
		public void LiveModeTakesTheToolsAwayAndSwitchingPlatformEndsIt()
		{
			PlayerRun.Workshop();
			DesktopPlayer desktop = PlayerManager.desktopPlayer;
			PlayerRun.TwoJoinedBlocks();

			// live: the desktop player has no tool and its live context
			PlayerRun.Tap(KeyCode.V);
			GameRun.StepUntil(() => Playspace.liveMode, 120);
			StandIn.Step(2);
			Assert.Null(desktop.tool);
			Assert.IsType<DesktopLiveContext>(desktop.activeContext);

			// asking for VR while live goes back to building first
			PlayerRun.Click(PlatformButton(PlatformMode.VR));
			StandIn.Step(2);
			Assert.False(Playspace.liveMode);
			Assert.Same(PlayerManager.vrPlayer, PlayerManager.activePlayer);
			Assert.IsType<VRBuildContext>(PlayerManager.vrPlayer.activeContext);

			// and back on the desktop, the grab tool is back
			PlayerRun.Click(PlatformButton(PlatformMode.Desktop));
			StandIn.Step(2);
			Assert.Equal(DesktopTool.ToolType.Grab, desktop.tool.toolType);
			Assert.IsType<DesktopBuildContext>(desktop.activeContext);
		}

		/// <summary>A menu button that switches the platform mode, as the options menu holds it.</summary>
		static private GameObject PlatformButton(PlatformMode inMode)
		{
			Button button = new GameObject(inMode + "Button").AddComponent<Button>();
			ActivatePlatformMode activate = button.gameObject.AddComponent<ActivatePlatformMode>();
			StandIn.Set(activate, "m_PlatformMode", inMode);
			button.onClick.AddListener(activate.ActivateMode);
			return button.gameObject;
		}
	}
}
