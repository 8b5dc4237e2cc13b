using System.Linq;
using Lorbetor.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lorbetor.Tests
{
	public class StartTests
	{
		[Fact]
		public void GameStartsFromSplashThroughLoaderToMainMenu()
		{
			GameRun.Boot();
			StandIn.Step();
			Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);

			GameRun.StepUntil(Game.AtMainMenu);

			SceneLoaderConfig config = SceneLoader.I.config;
			Assert.Equal(config.mainMenuScenePath, SceneManager.GetActiveScene().path);
			Assert.False(SceneManager.GetSceneByPath(config.loaderScenePath).isLoaded);
			Assert.Equal(-1, SceneLoader.I.loadingIndex);
			MainMenuSceneParameter param = Object.FindObjectOfType<MainMenuManager>().sceneParameter.@return(default(MainMenuSceneParameter));
			Assert.False(param.campaign.IsSome());
			Assert.Null(param.challenge);
		}

		[Fact]
		public void SceneNotInBuildIsRefused()
		{
			GameRun.BootToMainMenu();
			int logs = StandIn.Log.Count;

			SceneLoader.I.LoadScene(new DefaultFromEditorParameter(), "Assets/Scenes/NotInBuild.unity");
			StandIn.Step(10);

			Assert.Contains(StandIn.Log.Skip(logs), l => l.Key == LogType.Warning && l.Value.Contains("Cannot load scene"));
			Assert.Equal(-1, SceneLoader.I.loadingIndex);
			Assert.True(Game.AtMainMenu());
		}
	}
}
