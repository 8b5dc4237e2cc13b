using Lorbetor.Scripting;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Penalty;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class HumanTests
	{
		[Fact]
		public void UpsettingAHumanLowersItsMoodAndInvokesTheUpsetHumanPenalty()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			HumanRun.SetLive(true);
			HumanControllers c = alex.Controllers;

			HumanRun.Hit(alex.IOBehaviours.body.rigidbodies.backRb, 10);
			Assert.Equal(FacialAnimationKey.Hit, c.faceController.currentExpression);
			Assert.InRange(c.moodController.mood, -10, -9);
			Assert.False(HumanRun.PenaltyActive(GlobalPenalty.UpsetHuman));

			foreach (IClawGrabbable grabbed in alex.IOBehaviours.body.rigidbodies.pelvisRb.GetComponentsInParent<IClawGrabbable>(true))
				grabbed.OnGrab(null);
			StandIn.Step();
			Assert.Equal(ArmAnimationKey.Scared, c.armsController.currentState);
			Assert.True(c.moodController.mood < -20);
			Assert.Equal(FacialAnimationKey.SpeakAngry, c.faceController.currentExpression);
			Assert.True(HumanRun.PenaltyActive(GlobalPenalty.UpsetHuman));

			StandIn.Raise(Object.FindObjectOfType<DestructibleObjectDetector>().gameObject, "OnCollisionEnter", new Collision(HumanRun.Rock(), Vector3.forward * 20, Vector3.forward * 20));
			GameRun.StepUntil(() => c.faceController.currentExpression == FacialAnimationKey.RandomShocked, 60);
			Assert.Equal("Pieces", c.gazeController.currentTarget.target.name);
		}

		[Fact]
		public void KnockedOutHumanGoesLimpThenShutsDown()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			HumanRun.SetLive(true);

			HumanRun.Hit(alex.IOBehaviours.body.rigidbodies.headRb, 50);
			Assert.True(alex.isUnconscious);
			Assert.True(alex.isEntirelyLimp);
			Assert.Equal(FacialAnimationKey.Unconscious, alex.Controllers.faceController.currentExpression);
			Assert.True(HumanRun.PenaltyActive(GlobalPenalty.UpsetHuman));

			GameRun.StepUntil(() => alex.isInShutdownMode, 60 * 10);
			StandIn.Step();
			Assert.False(alex.isEntirelyLimp);
			Assert.True(alex.isActivelyInShutdownMode);
			Assert.Equal(FacialAnimationKey.Angry, alex.Controllers.faceController.currentExpression);
		}

		[Fact]
		public void HitsOutsideLiveModeAndLightTapsLeaveTheHumanCalm()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			Rigidbody back = alex.IOBehaviours.body.rigidbodies.backRb;

			HumanRun.Hit(back, 30);
			HumanRun.SetLive(true);
			HumanRun.Hit(back, 1);

			Assert.Equal(0, alex.Controllers.moodController.mood);
			Assert.Equal(FacialAnimationKey.Happy, alex.Controllers.faceController.currentExpression);
			Assert.False(alex.isUnconscious);
		}

		[Fact]
		public void SleepingHumanWakesOnlyWhenBotheredPastItsLimit()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			HumanRun.SetLive(true);
			alex.GetComponent<RSHuman>().SetLimp(true);
			Assert.True(alex.isEntirelyLimp);
			Assert.Equal(FacialAnimationKey.Sleeping, alex.Controllers.faceController.currentExpression);

			HumanRun.Hit(alex.IOBehaviours.body.rigidbodies.backRb, 3);
			Assert.True(alex.isAsleep);

			HumanRun.Hit(alex.IOBehaviours.body.rigidbodies.backRb, 5);
			Assert.False(alex.isAsleep);
			Assert.False(alex.isEntirelyLimp);
		}

		[Fact]
		public void RuleTableDrivesHumansAndHearsThem()
		{
			HumanAdultController alex = HumanRun.Stage("Alex");
			HumanAdultController billie = GameObject.Find("Billie").GetComponent<HumanAdultController>();
			HumanRun.SetLive(true);
			StandIn.Step(3);

			Assert.False(alex.isPathing);
			Assert.Equal(FacialAnimationKey.SpeakHappy, billie.Controllers.faceController.currentExpression);
			Assert.Equal(HumanRun.Entity<Transform>("Cup"), billie.Controllers.gazeController.currentTarget.target);
			Assert.Equal(HumanRun.Entity<HumanHoldableItem>("Cup"), billie.IOBehaviours.body.hands.right.HeldItem);
			Assert.Equal(1, HumanRun.Entity<RSCounter>("Spoken").CurrentValue());

			GameRun.StepUntil(() => HumanRun.Entity<RSBool>("ShutdownHeard").CurrentValue(), 60 * 5);
			Assert.True(HumanRun.Entity<RSBool>("Talking").CurrentValue());
			Assert.True(billie.isInShutdownMode);
			Assert.Equal(2, HumanRun.Entity<RSCounter>("Spoken").CurrentValue());
			Assert.True(HumanRun.Entity<RSCounter>("MoodChanges").CurrentValue() > 0);
		}
	}
}
