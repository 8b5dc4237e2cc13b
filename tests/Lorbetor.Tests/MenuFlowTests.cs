/*
 * Drives the menus as a player would and checks where each click leads: the challenge and sandbox
 * returns, the sandbox's saved secret lasting through a return and a restart until the options
 * reset it, clicks that must not reach controls behind an open panel, and the scrolling credits.
 * PlaySandbox and ReturnToMainMenu each wait for the scene they lead to, so the next step can act
 * at once. SecretFound reads the scene's objective and SecretSaved the stored progression, so a
 * test compares what is shown with what was saved.
 */
using System.Collections.Generic;
using System.Linq;
using Lorbetor.Scripting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	public class MenuFlowTests
	{
		static private bool SecretFound()
		{
			// Finds the objective by object name in the loaded scene, so it can only be called
			// while the sandbox is played; elsewhere Find gives null and the GetComponent call
			// throws.
			return GameObject.Find("SecretObjective").GetComponent<RSObjective>().IsComplete();
		}

		static private bool SecretSaved()
		{
			IEnumerable<Progression.ObjectiveProgressData> saved;
			// The sandbox is looked up by its metadata asset's id; saved stays null when the
			// progression holds nothing for it, which the next line reads as not saved.
			ProgressionManager.I.data.GetSandboxObjectiveData(Resources.Load<ChallengeMetadata>("Challenges/Sandbox").id, out saved);
			return saved != null && saved.Any(o => o.IsComplete);
		}

		static private void PlaySandbox()
		{
			Click(ButtonNamed("SandboxButton"));
			GameRun.StepUntil(() => Session() is ChallengeSession);
		}

		/// <summary>From the sandbox back to the main menu through the pause menu.</summary>
		static private void ReturnToMainMenu()
		{
			ReturnFromPauseMenu();
			GameRun.StepUntil(Lorbetor.Host.Game.AtMainMenu);
			// Sixty more frames let the menu finish building before its button is looked for.
			StandIn.Step(60);
			// the sandbox's return leads to the main menu itself, not to the challenges
			Assert.NotNull(ButtonNamed("SandboxButton"));
		}

		[Fact]
		public void AChallengesMainMenuButtonReturnsToTheMainMenu()
		{
			OpenChallenges();
			PlayToBuildPhase(FirstDelivery);
			Click(ButtonNamed("MainMenuButton"));
			GameRun.StepUntil(Lorbetor.Host.Game.AtMainMenu);
		}

		[Fact]
		public void SandboxFromTheMenuKeepsItsFoundSecretUntilItsProgressIsReset()
		{
			// One fresh data root serves both restarts, so progression starts empty and the last
			// restart reads what the reset left behind.
			string root = GameRun.NewDataRoot();
			Restart(root);
			PlaySandbox();
			Assert.True(InventoryManager.I.isSandboxMode);
			GoLive();
			Enter("Secret", "Ball");
			Assert.True(SecretFound());
			Assert.True(SecretSaved());

			ReturnToMainMenu();
			// Played a second time after leaving the scene, the secret must still show as found.
			PlaySandbox();
			Assert.True(SecretFound());

			ReturnToMainMenu();
			Click(Field<Button>(Object.FindObjectOfType<global::MainMenuUI>(), "m_OptionsButton"));
			Click(ButtonNamed("ResetSandbox"));
			OptionsRun.Answer(true);
			// Waits for the menu and its sandbox button, so the reset has run before the save is
			// read.
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && ButtonNamed("SandboxButton") != null);
			Assert.False(SecretSaved());

			// Restarting on the same root checks that the reset lasts into a new run, not only in
			// memory.
			Restart(root);
			Assert.False(SecretSaved());
			PlaySandbox();
			Assert.False(SecretFound());
		}

		[Fact]
		public void ChallengePausesShowsItsOptionsAndReturnsToTheChallenges()
		{
			OpenChallenges();
			PlayToBuildPhase(FirstDelivery);
			PauseMenuUI pause = PlayerManager.activePlayer.playerUI.pauseUI;

			Press(KeyCode.BackQuote);
			Assert.True(Playspace.paused);
			Assert.Equal("Return to challenges", Field<TMP_Text>(pause, "m_ReturnToText").text);
			Click(ButtonNamed("OptionsButton"));
			Assert.True(Field<GameObject[]>(pause, "m_OptionsEnable")[0].activeInHierarchy);
			Assert.False(Field<GameObject[]>(pause, "m_OptionsDisable")[0].activeInHierarchy);
			Click(ButtonNamed("BackButton"));
			Assert.True(Field<GameObject[]>(pause, "m_OptionsDisable")[0].activeInHierarchy);

			Click(Field<Button>(pause, "m_ReturnToButton"));
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && Card(FirstDelivery) != null);
			Assert.False(Playspace.paused);
			// Asked for its return target, the main menu's scene parameter must name the very
			// FirstDelivery asset, the challenge just left.
			Assert.Same(Resources.Load<ChallengeMetadata>("Challenges/FirstDelivery"), Object.FindObjectOfType<MainMenuManager>().sceneParameter.@return(default(MainMenuSceneParameter)).challenge);
		}

		[Fact]
		public void ClicksBehindTheOptionsTheirQuestionAndThePauseMenuReachNothingThere()
		{
			Boot();
			OptionsRun.OpenFromMainMenu();
			PauseMenuUI pause = Object.FindObjectOfType<PauseMenuUI>();
			GameObject options = Field<GameObject[]>(pause, "m_OptionsEnable")[0];
			GameObject question = pause.transform.Find("ConfirmPanel").gameObject;
			Click(ButtonNamed("SandboxButton"));
			StandIn.Step(30);
			// With the options open, the sandbox button behind them must start no scene load, so
			// loadingIndex stays -1.
			Assert.True(Lorbetor.Host.Game.AtMainMenu() && SceneLoader.I.loadingIndex == -1);
			Click(ButtonNamed("ResetSandbox"));
			Click(options.transform.Find("BackButton"));
			// Back is ignored too while the reset question is up: the options stay open and the
			// question shown.
			Assert.True(options.activeInHierarchy && question.activeSelf);
			Click(question.transform.Find("Cancel"));
			GameRun.StepUntil(() => !question.activeSelf, 60);
			Click(options.transform.Find("BackButton"));
			Assert.False(options.activeInHierarchy);

			PlaySandbox();
			Press(KeyCode.BackQuote);
			Click(PlayerManager.desktopPlayer.UI.bottomBar.playButton.selectable);
			StandIn.Step(30);
			// The bottom bar's play button lies behind the pause menu, so the sandbox must not go
			// live.
			Assert.False(Playspace.liveMode);
			Click(ButtonNamed("ResumeButton"));
			Assert.False(Playspace.paused);
		}

		[Fact]
		public void ThePausedSandboxsResetQuestionClosesOnCancelAndResumeThenWorks()
		{
			Boot();
			PlaySandbox();
			Press(KeyCode.BackQuote);
			Assert.Equal(0, Time.timeScale);
			Click(ButtonNamed("OptionsButton"));
			Click(Object.FindObjectOfType<AudioSettingsUI>().transform.Find("Reset"));
			ConfirmPanel question = ConfirmPanelGetter.current;
			OptionsRun.Answer(false);
			Assert.False(question.gameObject.activeSelf);
			Click(ButtonNamed("BackButton"));
			Click(ButtonNamed("ResumeButton"));
			Assert.False(Playspace.paused);
		}

		[Fact]
		public void CreditsOpenFromTheMenuAndScroll()
		{
			Boot();
			Click(ButtonNamed("CreditsButton"));
			CreditsLoader credits = Object.FindObjectOfType<CreditsLoader>();
			Transform content = Field<Transform>(credits, "m_Root");
			Assert.Contains(content.GetComponentsInChildren<TMP_Text>(), t => t.text == "The Lorbetor team");
			float start = content.localPosition.y;

			StandIn.Step(60);
			// The credits scroll upward by themselves: sixty frames must raise the content's local
			// y.
			Assert.True(content.localPosition.y > start);

			Click(Field<Button>(credits, "m_BackBtn"));
			Assert.False(credits.gameObject.activeSelf);
		}
	}
}
