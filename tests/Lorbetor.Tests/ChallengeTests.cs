using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	public class ChallengeTests
	{
		[Fact]
		public void ChallengePlayedFromItsPopupRunsIntroAndTutorialThenReachesItsBuildPhase()
		{
			OpenChallenges();
			Play<IntroSession>(FirstDelivery);
			Assert.True(Playspace.liveMode);

			Press(KeyCode.Escape);
			GameRun.StepUntil(() => Session() is TutorialSession);
			TutorialUI tutorial = PlayerManager.activePlayer.playerUI.tutorialUI;
			Assert.True(Field<GameObject>(tutorial, "m_Holder").activeSelf);
			Assert.Equal("Welcome", Field<TextMeshProUGUI>(tutorial, "m_Title").text);

			Click(Field<Button>(tutorial, "m_SkipButton"));
			GameRun.StepUntil(() => Session() is ChallengeSession);
			Assert.False(Playspace.liveMode);
			Assert.True(ProgressionManager.IsTutorialComplete(Resources.Load<TutorialMetadata>("Tutorials/FirstDelivery").guid));
			ObjectiveListUI required = Field<ObjectiveListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_RequiredUI");
			Assert.Equal(new[] { "Deliver the package to the goal" }, required.items.Select(i => Field<TextMeshProUGUI>(i, "m_DescriptionText").text));
		}
	

		[Fact]
		public void RequiredObjectiveDoneThroughTheRuleTableOpensResultsSavesProgressAndMarksTheChallenge()
		{
			string root = GameRun.NewDataRoot();
			Restart(root);
			ShowChallenges();
			PlayToBuildPhase(FirstDelivery);
			GoLive();

			Enter("Goal", "Package");
			ObjectiveItem deliver = Field<ObjectiveListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_RequiredUI").items[0];
			Assert.Equal(BitAnimation.State.Complete, deliver.bitAnimation.state);
			ObjectivesCompleteUI complete = Object.FindObjectOfType<ObjectivesCompleteUI>();
			Assert.True(Field<GameObject>(complete, "m_CompleteOutline").activeSelf);

			Click(Field<Button>(complete, "m_DoneButton"));
			GameRun.StepUntil(() => Session() is ResultsSession);
			ResultsUI results = PlayerManager.activePlayer.playerUI.resultsUI;
			ResultsScoreMeter meter = Field<ResultsScoreMeter>(results, "m_ScoreMeter");
			GameRun.StepUntil(() => Field<TMP_Text>(meter, "m_TotalText").text == "5000");
			GameRun.StepUntil(() => Field<TMP_Text>(Field<BitTotalAnim>(results, "m_BitTotal"), "m_TotalText").text == "4");
			Assert.Equal(new[] { "Budget", "Time" }, Field<GameModes.GameModeResultsList>(results, "m_GameModesUI").items.Select(i => Field<TMP_Text>(i, "m_TitleText").text));

			Click(Field<Toggle>(results, "m_SaveOnContinue"));
			Click(Field<Button>(results, "m_DoneButton"));
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && Card(FirstDelivery) != null);
			StandIn.Step(120);
			Assert.True(BitFilled(Card(FirstDelivery), 0));
			Assert.False(IsLocked(Card(Collector)));

			Restart(root);
			ShowChallenges();
			Assert.True(BitFilled(Card(FirstDelivery), 0));
			Assert.False(BitFilled(Card(FirstDelivery), 1));
			Assert.False(IsLocked(Card(Collector)));
		}
	}
}
