/*
 * Plays a challenge to its build phase and reads the command tips the HUD shows as the selection,
 * the tool, live mode and the tips setting change. Tips gathers the text of every active tip item
 * in hierarchy order, and Tool clicks a toolbar item before stepping frames.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	/// <summary>The command tips of the build HUD (host/Scenes.Props.cs, on a challenge's desktop screen).</summary>
	public class HotKeyHUDTests
	{
		/// <summary>The tips the HUD shows, left to right.</summary>
		static private string[] Tips()
		{
			// GetComponentsInChildren skips inactive objects by default, so hidden tips are left
			// out; that is what lets Assert.Empty below see the tips turned off.
			return Object.FindObjectOfType<ContextHotKeyHUDUI>().GetComponentsInChildren<ContextHotKeyHUDItem>()
				.Select((i) => i.GetComponentInChildren<TMP_Text>().text).ToArray();
		}

		static private void Tool(DesktopTool.ToolType inType)
		{
			ChallengeRun.Click(PlayerManager.desktopPlayer.UI.GetComponentsInChildren<DesktopToolItem>().First((t) => t.toolType == inType).selectable);
			// Two frames are stepped after the click before the tips are read.
			StandIn.Step(2);
		}

		[Fact]
		public void HUDShowsTheTipsOfTheSelectionAndTool()
		{
			GameRun.BootToMainMenu();
			ShowChallenges();
			PlayToBuildPhase(FirstDelivery);
			Assert.Equal(new[] { "Select all", "Orbit the camera" }, Tips());

			Part a = BuildRun.Place("Block", new Vector3(0, 1, 0));
			BuildRun.Select(a);
			Assert.Equal(new[] { "Delete", "Orbit the camera" }, Tips());

			Tool(DesktopTool.ToolType.Paint);
			Assert.Equal(new[] { "Delete", "Paint the part", "Orbit the camera" }, Tips());
			// the three tips lie clear of the open script console
			ScriptRig.OpenConsole();
			Rect console = LayoutTests.ScreenBox(PlayerManager.desktopPlayer.UI.transform.Find("Console"));
			// Each tip's screen box is tested against the console's box, and none may overlap it.
			Assert.DoesNotContain(Object.FindObjectOfType<ContextHotKeyHUDUI>().GetComponentsInChildren<ContextHotKeyHUDItem>(), (t) => LayoutTests.ScreenBox(t).Overlaps(console));
		}

		[Fact]
		public void HUDHidesInLiveModeAndWhenTipsAreTurnedOff()
		{
			GameRun.BootToMainMenu();
			ShowChallenges();
			PlayToBuildPhase(FirstDelivery);
			GameObject hud = Object.FindObjectOfType<ContextHotKeyHUDUI>().gameObject;

			PropsRun.SetLive(true);
			Assert.False(hud.activeSelf);
			PropsRun.SetLive(false);
			Assert.True(hud.activeSelf);
			Assert.Equal(new[] { "Select all", "Orbit the camera" }, Tips());

			GameSettings.properties.showCommandTips.Value = false;
			Assert.Empty(Tips());
			GameSettings.properties.showCommandTips.Value = true;
			Assert.Equal(new[] { "Select all", "Orbit the camera" }, Tips());
		}
	}
}
