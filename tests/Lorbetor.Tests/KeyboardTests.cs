using Lorbetor.Host;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class KeyboardTests
	{
		[Fact]
		public void DesktopFieldTakesTypedText()
		{
			PlayerRun.Players();
			DesktopPlayer player = PlayerManager.desktopPlayer;
			KeyboardField field = Scenes.BuildKeyboardField(player.UI.gameObject, "RobotName", Keyboard.Mode.Standard, "Bot");
			string edited = null;
			field.onEdited.AddListener((f) => edited = f.text);

			// a click focuses the field, with its text selected
			ChallengeRun.Click(field);
			Assert.True(field.isFocused);

			// typing replaces the selection; H goes to the field, not to the hot key that hides the UI
			PlayerRun.Tap(KeyCode.H);
			PlayerRun.Tap(KeyCode.I);
			Assert.Equal("hi", field.text);
			Assert.True(player.UI.visible);

			PlayerRun.Tap(KeyCode.Return);
			StandIn.Step();
			Assert.False(field.isFocused);
			Assert.Equal("hi", edited);

			// with the field closed, H is the hot key again
			PlayerRun.Tap(KeyCode.H);
			Assert.False(player.UI.visible);
		}

		[Fact]
		public void EscapeGivesUpTheDesktopEdit()
		{
			PlayerRun.Players();
			KeyboardField field = Scenes.BuildKeyboardField(PlayerManager.desktopPlayer.UI.gameObject, "RobotName", Keyboard.Mode.Standard, "Bot");
			bool edited = false, cancelled = false;
			field.onEdited.AddListener((f) => edited = true);
			field.onCancelled.AddListener((f) => cancelled = true);

			ChallengeRun.Click(field);
			PlayerRun.Tap(KeyCode.X);
			Assert.Equal("x", field.text);
			PlayerRun.Tap(KeyCode.Escape);
			StandIn.Step();

			Assert.False(field.isFocused);
			Assert.Equal("Bot", field.text);
			Assert.True(cancelled);
			Assert.False(edited);
		}
	}
}
