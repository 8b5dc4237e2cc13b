using System.Collections.Generic;
using Lorbetor.Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>Opens the workshop scene (a bare build space) from the main menu and waits for its preloaders.</summary>
	static public class BuildRun
	{
		static public RobotManager Workshop()
		{
			GameRun.BootToMainMenu();
			StandIn.RegisterScene(Scenes.WorkshopScenePath, Scenes.For(Scenes.WorkshopScenePath));
			SceneManager.LoadScene(Scenes.WorkshopScenePath);
			GameRun.StepUntil(() => PreloadController.current != null && PreloadController.current.state == PreloadController.State.Loaded);
			return RobotManager.I;
		}
	}
}
