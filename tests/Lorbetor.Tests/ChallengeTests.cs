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
	}
}
