using System.Linq;
using Lorbetor.Scripting;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The debug console of the props level (host/Scenes.Props.cs): commands typed on its command line run.</summary>
	public class DebugConsoleTests
	{
		/// <summary>Types the text on the keyboard, a key at a time, and presses Return.</summary>
		static private void Type(string inText)
		{
			foreach (char c in inText + "\n")
			{
				KeyCode key = c == ' ' ? KeyCode.Space : c == '\n' ? KeyCode.Return
					: char.IsDigit(c) ? KeyCode.Alpha0 + (c - '0') : KeyCode.A + (char.ToLowerInvariant(c) - 'a');
				bool shift = char.IsUpper(c);
				if (shift)
					StandIn.PressKey(KeyCode.LeftShift);
				StandIn.PressKey(key);
				StandIn.Step();
				StandIn.ReleaseKey(key);
				if (shift)
					StandIn.ReleaseKey(KeyCode.LeftShift);
				StandIn.Step();
			}
		}

		static private bool[] ActiveVases()
		{
			return Object.FindObjectOfType<DestructibleObjectsTest>().GetComponentsInChildren<DestructibleObject>(true).Select((v) => v.gameObject.activeSelf).ToArray();
		}

		[Fact]
		public void DestructibleCommandSetsHowManyTestVasesStand()
		{
			PropsRun.Open();
			Assert.Equal(new[] { true, true, true }, ActiveVases());

			Type("destructible 1");

			Assert.Equal(new[] { true, false, false }, ActiveVases());
			Assert.Contains(StandIn.Log, (l) => l.Value == "> destructible 1");
		}

		[Fact]
		public void AutoWinCompletesTheRequiredObjectivesOnly()
		{
			PropsRun.Open();

			Type("autoWin");

			Assert.True(PropsRun.Find<RSBoolObjective>("MakeCoffee").IsComplete());
			Assert.Equal(5, PropsRun.Find<RSCounterObjective>("ServeCups").CurrentCount());
			Assert.False(PropsRun.Find<RSBoolObjective>("SecretCup").IsComplete());
			Assert.Equal(0, PropsRun.Find<RSCounterObjective>("Breakage").CurrentCount());
		}

		[Fact]
		public void UnknownCommandOrBadArgumentRunsNothing()
		{
			PropsRun.Open();

			Type("destructibles 1");
			Type("destructible x");

			Assert.Equal(new[] { true, true, true }, ActiveVases());
			Assert.Contains(StandIn.Log, (l) => l.Key == LogType.Warning && l.Value.Contains("destructibles does not exist"));
		}
	}
}
