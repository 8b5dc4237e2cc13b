using System.IO;
using System.Linq;
using Lorbetor.Host;
using Lorbetor.Scripting;
using RuleScript.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The rule-script level of host/Scenes.Scripting.cs: a counter whose full count raises a flag, whose rise counts on a tally.</summary>
	public class RuleScriptTests
	{
		private const string LevelPath = "Assets/Scenes/Scripting/RuleScriptLevel.unity";

		/// <summary>From the main menu, loads the level through the SceneLoader, as a challenge is loaded, until its preload is done.</summary>
		static private RSSystem LoadLevel()
		{
			if (SceneUtility.GetBuildIndexByScenePath(LevelPath) < 0)
				StandIn.RegisterScene(LevelPath, Scenes.For(LevelPath));
			SceneLoader.I.LoadScene(new DefaultFromEditorParameter(), LevelPath);
			GameRun.StepUntil(() => SceneLoader.I.loadingIndex == -1 && PreloadController.current != null && PreloadController.current.state == PreloadController.State.Loaded);
			return Object.FindObjectOfType<RSSystem>();
		}

		static private T Find<T>(string entity) where T : Component
		{
			return GameObject.Find(entity).GetComponent<T>();
		}

		[Fact]
		public void RuleScriptLevelStarts()
		{
			GameRun.BootToMainMenu();
			RSSystem system = LoadLevel();

			Assert.True(system.Entities.IsReady());
			Assert.NotNull(RSSystem.Library.GetAction("bool:set-true"));
			Assert.Equal(RSSystem.Library.GetTrigger("counter:on-reached-max").TriggerId, RSCounter.Triggers.OnReachedMax);
			Assert.Equal(new[] { "Counter", "Flag", "Tally" }, system.Entities.Lookup.AllEntities().Select(e => e.Name).ToArray());
			Assert.True(Find<RSEntity>("Counter").IsListeningForTrigger(RSCounter.Triggers.OnReachedMax));
			Assert.NotNull(system.Tables.TableWithName("Flag"));
		}

		[Fact]
		public void FullCounterRaisesTheFlagWhoseTriggerCountsOnTheTally()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			Playspace.SetLiveMode(true, true);
			RSCounter counter = Find<RSCounter>("Counter");

			counter.Increment();
			counter.Increment();
			Assert.False(Find<RSBool>("Flag").CurrentValue());

			counter.Increment();
			Assert.True(Find<RSBool>("Flag").CurrentValue());
			Assert.Equal(1, Find<RSCounter>("Tally").CurrentValue());
		}

		[Fact]
		public void RulesRunNothingOutsideLiveModeOrWhenTheirConditionFails()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			RSCounter counter = Find<RSCounter>("Counter");

			counter.SetToMax();
			Assert.False(Find<RSBool>("Flag").CurrentValue());

			Playspace.SetLiveMode(true, true);
			StandIn.Set(counter, "m_MaxValue", 2);
			counter.SetToMin();
			counter.SetToMax();
			Assert.Equal(2, counter.CurrentValue());
			Assert.False(Find<RSBool>("Flag").CurrentValue());
			Assert.Equal(0, Find<RSCounter>("Tally").CurrentValue());
		}

		[Fact]
		public void CounterStateOutlivesLiveModeAndComesBackOnTheNextStart()
		{
			string root = GameRun.NewDataRoot();
			Game.Boot(root);
			GameRun.StepUntil(Game.AtMainMenu);
			LoadLevel();
			Playspace.SetLiveMode(true, true);
			Find<RSCounter>("Counter").Increment(2);
			Find<RSCounter>("Tally").Increment();

			Playspace.SetLiveMode(false, true);
			StandIn.Step();
			Assert.Equal(2, Find<RSCounter>("Counter").CurrentValue());
			Assert.Equal(0, Find<RSCounter>("Tally").CurrentValue());

			SceneLoader.I.LoadMainMenu();
			GameRun.StepUntil(Game.AtMainMenu);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "RSSystem", "7f3c2a10-5b1e-4c8d-9a21-3e6f0d4b8c55.dat")));

			Game.Boot(root);
			GameRun.StepUntil(Game.AtMainMenu);
			LoadLevel();
			Assert.Equal(2, Find<RSCounter>("Counter").CurrentValue());
			Assert.True(Find<RSPersist>("Counter").HasData());
		}
	}
}
