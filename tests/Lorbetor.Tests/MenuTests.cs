using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	public class MenuTests
	{
		[Fact]
		public void ChallengesScreenShowsTheCampaignWithItsChallengesLockedByBits()
		{
			OpenChallenges();

			Assert.Equal("Robot Training", Field<TMP_Text>(Object.FindObjectOfType<ChallengeSelectSource>(), "m_TitleText").text);
			Assert.False(IsLocked(Card(FirstDelivery)));
			Assert.True(IsLocked(Card(Collector)));
			Assert.Equal("0", Field<TMP_Text>(Object.FindObjectOfType<ChallengesUI>(), "m_CurrentBitsText").text);

			ChallengePopupUI popup = OpenPopup(FirstDelivery);
			Assert.True(popup.gameObject.activeInHierarchy);
			Assert.Equal(FirstDelivery, Field<TMP_Text>(popup, "m_TitleText").text);
			Assert.Equal("Deliver the package to the goal", Field<TMP_Text[]>(popup, "m_ObjectiveDescr")[0].text);
			Assert.True(Field<Button>(popup, "m_PlayButton").interactable);
		}
	}
}
