/*
 * Plays the game's challenges end to end through their UI: the challenge list and its popup, the
 * intro, tutorial, build and live sessions, the HUD's objectives and penalties, the results and
 * the saved progress. Each test boots or restarts the game through the statically imported
 * ChallengeRun helpers. It then steps frames with GameRun.StepUntil until the session or text it
 * waits on shows, and reads the UI components' fields by name with Field. Progress written under
 * one data root is read back after a Restart with that same root.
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
	/// <summary>
	/// xUnit makes a new instance of this class for each test and disposes it after that test, so
	/// ResetAll runs at the end of every test, passed or failed.
	/// </summary>
	public class ChallengeTests : System.IDisposable
	{
		/// <summary>Settings outlive the game in this process: the next test starts with a fresh install's.</summary>
		public void Dispose()
		{
			GameSettings.ResetAll();
		}

		[Fact]
		public void ChallengePlayedFromItsPopupRunsIntroAndTutorialThenReachesItsBuildPhase()
		{
			OpenChallenges();
			// The intro session runs with the playspace live, before the player has built
			// anything.
			Play<IntroSession>(FirstDelivery);
			Assert.True(Playspace.liveMode);

			// Escape leaves the intro; the tutorial session follows, its panel showing its first
			// step, titled Welcome.
			Press(KeyCode.Escape);
			GameRun.StepUntil(() => Session() is TutorialSession);
			TutorialUI tutorial = PlayerManager.activePlayer.playerUI.tutorialUI;
			Assert.True(Field<GameObject>(tutorial, "m_Holder").activeSelf);
			Assert.Equal("Welcome", Field<TextMeshProUGUI>(tutorial, "m_Title").text);

			// Skipping the tutorial still records it as complete by its metadata's guid, and drops
			// into the build phase, where the playspace is no longer live.
			Click(Field<Button>(tutorial, "m_SkipButton"));
			GameRun.StepUntil(() => Session() is ChallengeSession);
			Assert.False(Playspace.liveMode);
			Assert.True(ProgressionManager.IsTutorialComplete(Resources.Load<TutorialMetadata>("Tutorials/FirstDelivery").guid));
			// The required list holds exactly one objective, read back from each item's
			// description text.
			ObjectiveListUI required = Field<ObjectiveListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_RequiredUI");
			Assert.Equal(new[] { "Deliver the package to the goal" }, required.items.Select(i => Field<TextMeshProUGUI>(i, "m_DescriptionText").text));
		}
	

		[Fact]
		public void RequiredObjectiveDoneThroughTheRuleTableOpensResultsSavesProgressAndMarksTheChallenge()
		{
			// A fresh data root is passed to both Restarts, so the second boot reads back the
			// progress the first one saved.
			string root = GameRun.NewDataRoot();
			Restart(root);
			ShowChallenges();
			PlayToBuildPhase(FirstDelivery);
			GoLive();

			// The package entering the goal completes the required objective; its item's bit
			// animation and the outline on the Done panel both show it straight after.
			Enter("Goal", "Package");
			ObjectiveItem deliver = Field<ObjectiveListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_RequiredUI").items[0];
			Assert.Equal(BitAnimation.State.Complete, deliver.bitAnimation.state);
			ObjectivesCompleteUI complete = Object.FindObjectOfType<ObjectivesCompleteUI>();
			Assert.True(Field<GameObject>(complete, "m_CompleteOutline").activeSelf);

			// Done, pressed with the required objectives complete, moves on to the results
			// session.
			Click(Field<Button>(complete, "m_DoneButton"));
			GameRun.StepUntil(() => Session() is ResultsSession);
			ResultsUI results = PlayerManager.activePlayer.playerUI.resultsUI;
			ResultsScoreMeter meter = Field<ResultsScoreMeter>(results, "m_ScoreMeter");
			// The score meter and the bit total count up over frames, so the test steps until each
			// text reaches its final value rather than reading it once.
			GameRun.StepUntil(() => Field<TMP_Text>(meter, "m_TotalText").text == "5000");
			GameRun.StepUntil(() => Field<TMP_Text>(Field<BitTotalAnim>(results, "m_BitTotal"), "m_TotalText").text == "4");
			// The results list one row per game mode of the challenge, Budget before Time.
			Assert.Equal(new[] { "Budget", "Time" }, Field<GameModes.GameModeResultsList>(results, "m_GameModesUI").items.Select(i => Field<TMP_Text>(i, "m_TitleText").text));

			// Done starts disabled on these results; once the save-on-continue toggle is clicked
			// it can be pressed, and it takes the game back to the main menu where the First
			// Delivery card is found.
			Assert.False(Field<Button>(results, "m_DoneButton").interactable);
			Click(Field<Toggle>(results, "m_SaveOnContinue"));
			Click(Field<Button>(results, "m_DoneButton"));
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && Card(FirstDelivery) != null);
			StandIn.Step(120);
			// The first bit on the First Delivery card is filled, and Collector, which First
			// Delivery holds back, is unlocked.
			Assert.True(BitFilled(Card(FirstDelivery), 0));
			Assert.False(IsLocked(Card(Collector)));

			// Booted again on the same root: only the bit earned in the run is filled, and the
			// unlock has persisted too.
			Restart(root);
			ShowChallenges();
			Assert.True(BitFilled(Card(FirstDelivery), 0));
			Assert.False(BitFilled(Card(FirstDelivery), 1));
			Assert.False(IsLocked(Card(Collector)));
		}
	

		[Fact]
		public void PenaltiesFillTheMeterAndItsLimitEndsTheRunAsFailed()
		{
			Boot();
			// Earned marks First Delivery's first bit as earned, which is what unlocks Collector
			// (see the locked card test).
			Earned("FirstDelivery", 0);
			ShowChallenges();
			PlayToBuildPhase(Collector);
			List<ObjectiveResults.State> states = new List<ObjectiveResults.State>();
			// Registered before going live, so states collects every required-state change from
			// the live run on; the first one must be Failed.
			BeauCast.Messenger.Root.Register<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, (r) => states.Add(r.requiredState));
			FillBar meter = Field<FillBar>(Object.FindObjectOfType<PenaltyTitleUI>(), "m_FillBar");
			GoLive();

			// Each knock on the cone adds a third to the penalty meter: 1/3 after the first, 2/3
			// after the second, and the third fills it to its limit, which ends live mode within
			// 60 frames. The cone is left and entered again between knocks.
			Enter("Cone", "Gem1");
			Assert.Equal(1 / 3f, Field<float>(meter, "m_FillAmount"), 3);
			Penalty.PenaltyItem cone = Field<Penalty.PenaltyListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_PenaltyListUI").items.Single(i => i.gameObject.activeSelf);
			Assert.Equal("Knocked over a cone", cone.description.text);
			// the penalty in a row of its own, clear of the objectives' and game modes' rows
			LayoutTests.AssertTextsApart(PlayerManager.desktopPlayer.UI);
			// The first penalty already marks the cones objective failed, yet the run goes on:
			// live mode is still on after the second.
			Assert.True(GameObject.Find("ConesObjective").GetComponent<RSObjective>().IsFailed());
			Exit("Cone", "Gem1");
			Enter("Cone", "Gem1");
			Assert.Equal(2 / 3f, Field<float>(meter, "m_FillAmount"), 3);
			Assert.True(Playspace.liveMode);
			Exit("Cone", "Gem1");
			Enter("Cone", "Gem1");

			GameRun.StepUntil(() => !Playspace.liveMode, 60);
			Assert.Equal(ObjectiveResults.State.Failed, states[0]);
			// Two frames after the run ends, the meter is empty again.
			StandIn.Step(2);
			Assert.Equal(0, Field<float>(meter, "m_FillAmount"));
		}

		[Fact]
		public void SpeedAndBudgetModesScoreTheRobotsRunOnTheResults()
		{
			Boot();
			Earned("FirstDelivery", 0);
			ShowChallenges();
			PlayToBuildPhase(Collector);
			// The game modes' rows on the HUD: budget first, time second.
			GameModes.GameModeUIList modes = Field<GameModes.GameModeUIList>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_GameModesUI");
			// A block, with a beam dragged onto it; the budget row shows their cost, $4, before
			// the robot ever runs.
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			BuildRun.Drag(BuildRun.Place("Beam", new Vector3(-1, 1, 3)), 1, block, 1);
			Assert.Equal("$4", Text(modes.items[0], "CurrentText"));
			GoLive();

			// The time row counts during the live run; the gems are collected once it reads 00:05,
			// so 00:05 is the time the results score.
			GameRun.StepUntil(() => Text(modes.items[1], "CurrentText") == "00:05");
			Enter("Bin", "Gem1");
			ObjectiveItem collect = Field<ObjectiveListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_RequiredUI").items[0];
			// The collect objective counts gems: one of three is in the bin.
			Assert.Equal("1 / 3", Field<TextMeshProUGUI>(collect, "m_TopText").text);
			// the count at its row's right, clear of its description; the modes' values beside their titles
			LayoutTests.AssertTextsApart(PlayerManager.desktopPlayer.UI);
			Enter("Bin", "Gem2");
			Enter("Bin", "Gem3");
			// On the results each mode has its own row, holding the value reached in the run ($4,
			// 00:05) and that value's score; the total meter counts up to 5106.
			ResultsUI results = ShowResults();
			List<GameModes.GameModeResultsItem> items = Field<GameModes.GameModeResultsList>(results, "m_GameModesUI").items.ToList();
			Assert.Equal(new[] { "$4", "1724" }, new[] { Text(items[0], "CurrentText"), Text(items[0], "ScoreText") });
			Assert.Equal(new[] { "00:05", "1882" }, new[] { Text(items[1], "CurrentText"), Text(items[1], "ScoreText") });
			GameRun.StepUntil(() => Field<TMP_Text>(Field<ResultsScoreMeter>(results, "m_ScoreMeter"), "m_TotalText").text == "5106");
			LayoutTests.AssertTextsApart(results);
		}
	

		[Fact]
		public void TutorialStepsCompleteOnTheirObjectivesAndUnlockWhatTheyHoldBack()
		{
			OpenChallenges();
			TutorialUI tutorial = PlayToTutorial(FirstDelivery);
			Button reset = Field<Button>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_ResetButton");
			// The V hot key is held back while the tutorial runs, and comes back once the tutorial
			// reaches its Ready step.
			Assert.True(HotKeyManager.I.IsKeyCodeDisabled(HotKeyCode.V));

			// The tutorial moves itself on to its Tools step within 300 frames, the second of its
			// three steps.
			GameRun.StepUntil(() => Field<TextMeshProUGUI>(tutorial, "m_Title").text == "Tools", 300);
			Assert.Equal("2 / 3", Field<TextMeshProUGUI>(tutorial, "m_FillText").text);
			Assert.False(reset.gameObject.activeSelf);

			// The key is pressed only after the step's message objective has started listening;
			// that press is what moves the tutorial on to Ready.
			GameRun.StepUntil(() => Object.FindObjectOfType<MessageObjective>().isListening, 60);
			Press(KeyCode.Alpha2);
			GameRun.StepUntil(() => Field<TextMeshProUGUI>(tutorial, "m_Title").text == "Ready", 300);
			Assert.False(HotKeyManager.I.IsKeyCodeDisabled(HotKeyCode.V));
			// First Delivery hands the player no robot to reset
			Assert.False(reset.gameObject.activeSelf);

			// After Ready the tutorial hands over to the build phase by itself, recorded as
			// complete.
			GameRun.StepUntil(() => Session() is ChallengeSession, 300);
			Assert.True(ProgressionManager.IsTutorialComplete(Resources.Load<TutorialMetadata>("Tutorials/FirstDelivery").guid));
		}
	

		[Fact]
		public void TutorialStepsCompleteOnTheCameraTurnedAndOnThePartPlaced()
		{
			Boot();
			Earned("FirstDelivery", 0);
			ShowChallenges();
			// Collector plays its tutorial on its first play after First Delivery is earned; its
			// translate tool's hot key is held back until the place step is done.
			Play<TutorialSession>(Collector);
			DesktopPlayer player = PlayerManager.desktopPlayer;
			Assert.True(HotKeyManager.I.IsKeyCodeDisabled(HotKeyCode.BuildToolTrans));

			GameRun.StepUntil(() => Object.FindObjectOfType<DesktopCameraObjective>().isListening, 60);
			// A right-button drag across the viewport turns the camera, and two frames on the
			// camera step is complete.
			PlayerRun.Drag(player.UI.viewport.gameObject, UnityEngine.EventSystems.PointerEventData.InputButton.Right, new Vector2(100, 0));
			StandIn.Step(2);
			Assert.True(Object.FindObjectOfType<DesktopCameraObjective>().isComplete);

			GameRun.StepUntil(() => Object.FindObjectOfType<PlaceObjective>().isListening, 300);
			// The place step: the Beam button in the parts panel picks the part and the click
			// places it; within 120 frames the translate hot key is back, and the resize tool step
			// follows.
			ChallengeRun.Click(InventoryRun.Button(player.UI.partsUI, "Beam"));
			StandIn.Step(2);
			InventoryRun.Click();
			GameRun.StepUntil(() => Object.FindObjectOfType<PlaceObjective>().isComplete, 10);
			GameRun.StepUntil(() => !HotKeyManager.I.IsKeyCodeDisabled(HotKeyCode.BuildToolTrans), 120);
			GameRun.StepUntil(() => Object.FindObjectOfType<ResizeToolObjective>().isListening, 300);
		}
	

		[Fact]
		public void ChallengeSceneLoadedWithoutItsParameterFindsItsChallengeByItsScenePath()
		{
			Boot();
			// the main menu's scene list loads the scene with no parameter of the challenge's
			Click(Object.FindObjectOfType<SceneListUI>().items.First((b) => b.label.text == "Collector_Cooked"));
			GameRun.StepUntil(() => Session() is TutorialSession);

			// Loaded this way the scene still runs its tutorial, and the challenge manager
			// identifies it as a challenge, so the pause menu offers the way back to the
			// challenges.
			ChallengeManager manager = Object.FindObjectOfType<ChallengeManager>();
			Assert.True(manager.IsCurrentChallengeOfType(ChallengeTag.Challenge));
			Assert.Equal("Return to challenges", Field<TMP_Text>(PlayerManager.activePlayer.playerUI.pauseUI, "m_ReturnToText").text);
		}
	

		[Fact]
		public void IntroAndTutorialRunOnlyWhenDue()
		{
			OpenChallenges();
			// The first play runs the intro and the tutorial and records the tutorial as complete;
			// returning from the pause menu brings back the main menu.
			PlayToBuildPhase(FirstDelivery);
			ReturnFromPauseMenu();
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && Card(FirstDelivery) != null);
			StandIn.Step(60);
			// With intros skipped in the settings and the tutorial already done, the second play
			// passes through no other session.
			GameSettings.properties.skipLevelIntros.Value = true;

			// Records each session type the first time a frame sees it, in order; the only one
			// seen must be the build phase's ChallengeSession.
			List<System.Type> sessions = new List<System.Type>();
			Click(Field<Button>(OpenPopup(FirstDelivery), "m_PlayButton"));
			GameRun.StepUntil(() =>
			{
				if (Session() != null && !sessions.Contains(Session().GetType()))
					sessions.Add(Session().GetType());
				return Session() is ChallengeSession;
			});
			Assert.Equal(new[] { typeof(ChallengeSession) }, sessions);
		}
	
		[Fact]
		public void LockedCardCantBePlayedUntilFirstDeliveryIsDone()
		{
			string root = GameRun.NewDataRoot();
			Restart(root);
			ShowChallenges();
			// On a new data root Collector is locked.
			Assert.True(IsLocked(Card(Collector)));
			// a click on the locked card, on its middle or its title, opens nothing
			Click(Card(Collector).transform);
			Click(Card(Collector).transform.Find("Title"));
			StandIn.Step(2);
			// FindObjectOfType with true also finds the popup while it is inactive, so the assert
			// reads its state rather than finding nothing.
			Assert.False(Object.FindObjectOfType<ChallengePopupUI>(true).gameObject.activeSelf);

			// With First Delivery's first bit earned and the game restarted on the same root, the
			// card unlocks and plays its tutorial.
			Earned("FirstDelivery", 0);
			Restart(root);
			ShowChallenges();
			GameRun.StepUntil(() => !IsLocked(Card(Collector)));
			Play<TutorialSession>(Collector);
		}

		[Fact]
		public void DoneOnTheHudWaitsForTheRequiredObjectives()
		{
			OpenChallenges();
			PlayToBuildPhase(FirstDelivery);
			ObjectivesCompleteUI complete = Object.FindObjectOfType<ObjectivesCompleteUI>();
			// Before the required objective is done, Done on the HUD does nothing: after 10 frames
			// the build phase is still the session.
			Click(Field<Button>(complete, "m_DoneButton"));
			StandIn.Step(10);
			Assert.IsType<ChallengeSession>(Session());

			GoLive();
			Enter("Goal", "Package");
			Click(Field<Button>(complete, "m_DoneButton"));
			GameRun.StepUntil(() => Session() is ResultsSession);
		}

		/// <summary>From the build phase: a block placed, the package delivered live, Done on the HUD; the robot named Courier on the results.</summary>
		static private ResultsUI CourierOnTheResults()
		{
			BuildRun.Place("Block", new Vector3(0, 1, 0));
			GoLive();
			Enter("Goal", "Package");
			ResultsUI results = ShowResults();
			// a click on the name after its edit ended focuses it again, its text selected, so the new name replaces it (its letters don't reach the results' hot keys: R replays)
			KeyboardField name = Field<KeyboardField>(Field<ResultsSaveUI>(results, "m_SaveUI"), "m_NameField");
			BuildRun.Type(name, "Draft");
			BuildRun.Type(name, "Courier");
			return results;
		}

		[Fact]
		public void ResultsSaveTheNamedRobotOnDoneAndReturnToTheChallengesAskingBeforeTheySaveOverIt()
		{
			OpenChallenges();
			PlayToBuildPhase(FirstDelivery);
			ResultsUI results = CourierOnTheResults();
			// With the robot named, save-on-continue is on, so Done saves it to its robot file and
			// returns to the menu.
			Assert.True(Field<Toggle>(results, "m_SaveOnContinue").isOn);
			Click(Field<Button>(results, "m_DoneButton"));
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && Card(FirstDelivery) != null);
			string path = IOUtil.GetRobotPath("Courier");
			// The file's last write time is kept, so it can be told later whether the file was
			// saved over.
			System.DateTime saved = System.IO.File.GetLastWriteTimeUtc(path);

			StandIn.Step(60);
			PlayToBuildPhase(FirstDelivery);
			// Back in the build phase, the robot browser lists Courier within 120 frames; its
			// toggle then closes it again.
			FileBrowser files = BuildRun.OpenRobotBrowser().GetComponentInChildren<FileBrowser>(true);
			GameRun.StepUntil(() => files.items.Any(f => f.fileName == "Courier"), 120);
			Click(BuildRun.Find<Toggle>(PlayerManager.desktopPlayer.UI, "RobotBrowserToggle"));

			// the name is taken: Done asks first (the game paused), the question growing to its size; No keeps the file, Yes saves over it
			results = CourierOnTheResults();
			OverwritePopup question = results.GetComponentInChildren<OverwritePopup>(true);
			Click(Field<Button>(results, "m_DoneButton"));
			// The test waits until the question is shown at full scale before it answers.
			GameRun.StepUntil(() => question.gameObject.activeSelf && question.m_Popup.localScale == Vector3.one, 60);
			Click(Field<Button>(question, "m_CancelButton"));
			GameRun.StepUntil(() => !question.gameObject.activeSelf, 60);
			// No leaves the write time as it was; Done asks again, and Yes saves over the file, so
			// its write time is later than before.
			Assert.Equal(saved, System.IO.File.GetLastWriteTimeUtc(path));
			Click(Field<Button>(results, "m_DoneButton"));
			GameRun.StepUntil(() => question.gameObject.activeSelf && question.m_Popup.localScale == Vector3.one, 60);
			Click(Field<Button>(question, "m_ConfirmButton"));
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && Card(FirstDelivery) != null);
			Assert.True(System.IO.File.GetLastWriteTimeUtc(path) > saved);
		}
	
		[Fact]
		public void EarnedBitsShowAsEarnedOnTheHudAndTheResults()
		{
			OpenChallenges();
			PlayToBuildPhase(FirstDelivery);
			GoLive();
			// The gift is a secret objective: the package in it completes the single secret item,
			// and the secret counter reads 1 / 1.
			Enter("Gift", "Package");
			ObjectiveItem gift = Field<ObjectiveListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_SecretsUI").items.Single();
			Assert.Equal(BitAnimation.State.Complete, gift.bitAnimation.state);
			Assert.Equal("1 / 1", Field<TMP_Text>(Object.FindObjectOfType<SecretListUI>(), "m_CounterText").text);

			// The bell is the optional objective and the goal the required one; after 600 frames
			// of the results' animation, each list holds one item, shown complete.
			Enter("Bell", "Package");
			Enter("Goal", "Package");
			ResultsUI results = ShowResults();
			StandIn.Step(600);
			ObjectiveItem[] items = new[] { "m_RequiredUI", "m_OptionalUI" }.Select(l => Field<ResultsObjectiveUIList>(results, l).items.Single().item).ToArray();
			Assert.All(items, i => Assert.Equal(BitAnimation.State.Complete, i.bitAnimation.state));
		}

		[Fact]
		public void ChallengePlaysItsMusicAtTheSettingsMusicVolume()
		{
			OpenChallenges();
			// The volume is set before the challenge starts, and both the build music and the live
			// music play at it.
			GameSettings.properties.musicVolume.Value = 0.4f;
			PlayToBuildPhase(FirstDelivery);
			MusicManager music = Object.FindObjectOfType<MusicManager>();
			Assert.Equal(Beaudio.AudioEventID.mus_first_delivery_build, Field<Beaudio.AudioEventID>(music, "m_CurrentEvent"));
			Assert.True(Field<Beaudio.AudioHandle>(music, "m_Current").IsPlaying());
			Assert.Equal(0.4f, Field<Beaudio.AudioHandle>(music, "m_Current").GetOutputVolume());

			// Going live switches the music event, and the new event keeps the settings volume.
			GoLive();
			Assert.Equal(Beaudio.AudioEventID.mus_first_delivery_live, Field<Beaudio.AudioEventID>(music, "m_CurrentEvent"));
			Assert.Equal(0.4f, Field<Beaudio.AudioHandle>(music, "m_Current").GetOutputVolume());
		}
}
}
