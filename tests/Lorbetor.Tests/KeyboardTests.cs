/*
 * Drives the sandbox's properties tab as the player does, to check that a part's name field keeps
 * the keys while it has focus and gives them back once it lets go. Typed letters, Return, Escape
 * and the Control chords all go to the field, and H hides the screen only after the edit ends. The
 * steps run in order on one motor, and each edit starts from the name the last one left.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class KeyboardTests
	{
		[Fact]
		public void ThePartsNameFieldTakesTypedKeysBeforeTheHotKeysAndEscapeGivesUpTheEdit()
		{
			DesktopUI screen = LiveRig.OpenSandbox();
			Part motor = BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor");
			LiveRig.OpenTab(screen.propertiesUI);
			// Selecting the motor in the part list is what brings up its property inputs, where
			// the name field is found.
			LiveRig.Click(screen.propertiesUI.GetComponentInChildren<ConfigurablePartListUI>().items.First((i) => i.part == motor).toggle);
			KeyboardField field = screen.propertiesUI.GetComponentInChildren<PropertyInputField>().GetComponentInChildren<KeyboardField>();

			// H goes to the field, not to the hot key that hides the screen; Return ends the edit and names the part
			BuildRun.Type(field, "hi");
			Assert.False(field.isFocused);
			Assert.True(screen.visible);
			Assert.Equal("hi", motor.properties.Get<string>("name").Value);

			// Escape ends the edit with the text it began with
			ChallengeRun.Click(field);
			BuildRun.Keys("x");
			Assert.Equal("x", field.text);
			PlayerRun.Tap(KeyCode.Escape);
			StandIn.Step();
			Assert.False(field.isFocused);
			Assert.Equal("hi", field.text);
			Assert.Equal("hi", motor.properties.Get<string>("name").Value);

			// Control and C copy the name (selected by the click), Backspace clears it, Control and V paste it twice; the chords type no letter
			ChallengeRun.Click(field);
			StandIn.PressKey(KeyCode.LeftControl);
			PlayerRun.Tap(KeyCode.C);
			StandIn.ReleaseKey(KeyCode.LeftControl);
			// The copied name stays on the clipboard after Backspace empties the field. Each paste
			// adds it once, so two pastes give hihi.
			BuildRun.Keys("\b");
			StandIn.PressKey(KeyCode.LeftControl);
			PlayerRun.Tap(KeyCode.V);
			PlayerRun.Tap(KeyCode.V);
			StandIn.ReleaseKey(KeyCode.LeftControl);
			BuildRun.Keys("\n");
			Assert.Equal("hihi", motor.properties.Get<string>("name").Value);

			// with the field closed, H is the hot key again
			PlayerRun.Tap(KeyCode.H);
			Assert.False(screen.visible);
		}
	}
}
