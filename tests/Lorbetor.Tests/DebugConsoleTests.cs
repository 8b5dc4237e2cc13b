/*
 * Drives the debug console from the keyboard: F12 opens and closes it, and the keys typed into its
 * command line run as a command when Return is typed or Submit is clicked. The tests check the
 * command's effect on the scene, the warning for an unknown command, and the console's echo in
 * StandIn.Log.
 */
using System.Linq;
using Lorbetor.Scripting;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The debug console that every scene holds (host/Scenes.Props.cs): opened by its key, the commands typed on its command line run.</summary>
	public class DebugConsoleTests
	{
		/// <summary>Opens the console with its key, types the text on the keyboard, a key at a time, presses Return and closes the console.</summary>
		static public void Type(string inText)
		{
			ChallengeRun.Press(KeyCode.F12);
			// The trailing newline is the Return that runs the line before F12 closes the console.
			BuildRun.Keys(inText + "\n");
			ChallengeRun.Press(KeyCode.F12);
		}

		static private bool[] ActiveVases()
		{
			// Inactive vases are included, so the array always lists all three, standing or not.
			return Object.FindObjectOfType<DestructibleObjectsTest>().GetComponentsInChildren<DestructibleObject>(true).Select((v) => v.gameObject.activeSelf).ToArray();
		}

		[Fact]
		public void DestructibleCommandSetsHowManyTestVasesStand()
		{
			PropsRun.Open();
			Assert.Equal(new[] { true, true, true }, ActiveVases());

			Type("destructible 1");

			Assert.Equal(new[] { true, false, false }, ActiveVases());
			// The console echoes each line it runs to the log, prefixed with >.
			Assert.Contains(StandIn.Log, (l) => l.Value == "> destructible 1");
		}

		[Fact]
		public void InAChallengeAutoWinCompletesTheRequiredObjectivesAndAMistypedCommandWarnsAndDoesNothing()
		{
			ChallengeRun.OpenChallenges();
			ChallengeRun.PlayToBuildPhase(ChallengeRun.FirstDelivery);
			RSBoolObjective deliver = PropsRun.Find<RSBoolObjective>("DeliverObjective");

			Type("autoWim");
			Assert.False(deliver.IsComplete());
			// An unknown command is warned about under its lower-cased name and completes nothing.
			Assert.Contains(StandIn.Log, (l) => l.Key == LogType.Warning && l.Value.Contains("autowim does not exist"));

			Type("autoWin");
			Assert.True(deliver.IsComplete());
			Assert.False(PropsRun.Find<RSBoolObjective>("BellObjective").IsComplete());
		}

		[Fact]
		public void InThePropsLevelAutoWinCompletesItsRequiredObjectives()
		{
			PropsRun.Open();

			Type("autoWin");

			// In the props level autoWin throws nothing, completes the required tiered objective
			// and leaves the secret one undone.
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
			Assert.True(PropsRun.Find<RSTieredObjective>("MakeCoffee").IsComplete());
			Assert.False(PropsRun.Find<RSBoolObjective>("SecretCup").IsComplete());
		}

		[Fact]
		public void BadArgumentRunsNothing()
		{
			PropsRun.Open();

			Type("destructible x");

			Assert.Equal(new[] { true, true, true }, ActiveVases());
			// a line typed and left when the key closes the console is not run, and nothing goes wrong; the console opened again,
			// its Submit runs it
			ChallengeRun.Press(KeyCode.F12);
			BuildRun.Keys("destructible 2");
			ChallengeRun.Press(KeyCode.F12);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Error || l.Key == LogType.Exception);
			Assert.Equal(new[] { true, true, true }, ActiveVases());
			ChallengeRun.Press(KeyCode.F12);
			ChallengeRun.Click(Object.FindObjectOfType<Filament.Debugging.DebugConsole>().transform.Find("Panel/CommandLine/Submit"));
			// Submit runs the line left in the field, leaving two vases standing.
			Assert.Equal(new[] { true, true, false }, ActiveVases());
		}
	}
}
