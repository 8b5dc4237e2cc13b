/*
 * Boots the game and steps it to the main menu. Along the way it checks that build index 0 is the
 * first active scene, that the loader scene is unloaded and idle, and that the menu opens with no
 * campaign or challenge.
 */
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
	}
}
