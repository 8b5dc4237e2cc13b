/*
 * These tests play the humans' behaviour through the park and stage levels. Each test loads a
 * level, places a claw or another part, and goes live. It then moves bodies directly or knocks
 * them, and steps until a face, gaze, arms, legs or mood controller reaches the expected state.
 * Leaving live mode is checked to restore the start pose, mood, expression, gaze and held items at
 * once, with no steps in between. The private helpers at the end each finish with a step, so the
 * hit or move has been handled when they return.
 */
using System.Linq;
using Lorbetor.Scripting;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Penalty;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	public class HumanTests
	{
		[Fact]
		public void InLiveModeAHumanWalksSeesTheRobotAndReactsAndLeavingResetsHer()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(4, 1, 3));
			HumanControllers c = alex.Controllers;
			Animator animator = alex.GetComponent<Animator>();
			MeshRenderer eyes = alex.GetComponentsInChildren<MeshRenderer>().First((r) => r.name == "Eyes");
			Transform pelvis = alex.IOBehaviours.body.rigidbodies.pelvisRb.transform;
			// This is the pelvis position before going live; leaving live mode must put it back
			// exactly here.
			Vector3 start = pelvis.position;

			HumanRun.SetLive(true);
			Assert.True(alex.isPathing);
			Assert.True(animator.GetBool("isWalking"));
			Assert.Equal("PathA", c.gazeController.currentTarget.target.name);
			// Setting the pelvis onto the PathA waypoint counts as reaching it, so one step moves
			// her gaze on to the next waypoint, PathB.
			pelvis.position = GameObject.Find("PathA").transform.position;
			StandIn.Step();
			Assert.Equal("PathB", c.gazeController.currentTarget.target.name);

			Transform robot = claw.robot.FindBiggestRigidbody().transform;
			// The robot's biggest rigidbody, set down at (5, 1, -12), stands for the whole robot
			// coming into her view; one step is enough for her to look intrigued.
			robot.position = new Vector3(5, 1, -12);
			StandIn.Step();
			Assert.Equal(FacialAnimationKey.Intrigued, c.faceController.currentExpression);
			MaterialPropertyBlock face = new MaterialPropertyBlock();
			eyes.GetPropertyBlock(face);
			// _BaseMap_ST holds tiling in x, y and offset in z, w. The eyes' values live in the
			// renderer's property block, not in the shared material, so the block is read back.
			Assert.Equal(new Vector4(1, 1, 0.5f, 1 / 6f), face.GetVector("_BaseMap_ST"));
			pelvis.position = GameObject.Find("PathB").transform.position;
			StandIn.Step();
			// Reaching PathB ends her path, and with the robot in view her gaze stays on it.
			Assert.False(alex.isPathing);
			Assert.Same(robot, c.gazeController.currentTarget.target);

			// A speed-25 hit on her back, then 60 steps for the speech bubble to grow from its
			// zero scale.
			Knock(alex.IOBehaviours.body.rigidbodies.backRb, 25, claw);
			StandIn.Step(60);
			Assert.True(alex.speechBubble.transform.localScale.x > 0);

			// Leaving live mode resets her without any step: pelvis back at start, walking off,
			// mood 0, a happy face, the default stare and the bubble scaled to zero.
			HumanRun.SetLive(false);
			Assert.Equal(start, pelvis.position);
			Assert.False(animator.GetBool("isWalking"));
			Assert.Equal(0, c.moodController.mood);
			Assert.Equal(FacialAnimationKey.Happy, c.faceController.currentExpression);
			Assert.Equal("DefaultStare", c.gazeController.currentTarget.target.name);
			Assert.Equal(Vector3.zero, alex.speechBubble.transform.localScale);
		}

		[Fact]
		public void UpsettingAHumanLowersItsMoodAndInvokesTheUpsetHumanPenalty()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(0, 1, -2));
			// G is bound to the claw before going live, so holding G below drives the claw while
			// it touches her pelvis.
			LiveRig.Bind(KeyCode.G, 3, claw);
			HumanRun.SetLive(true);
			LiveRig.TurnOnKeyboard();
			HumanControllers c = alex.Controllers;

			// One speed-10 knock makes her wince and lowers her mood to between -10 and -9, but on
			// its own it does not set off the UpsetHuman penalty.
			KnockRightHand(alex, 10, claw);
			Assert.Equal(FacialAnimationKey.Hit, c.faceController.currentExpression);
			Assert.InRange(c.moodController.mood, -10, -9);
			Assert.False(HumanRun.PenaltyActive(GlobalPenalty.UpsetHuman));

			// The claw is moved by the offset from its trigger's centre to her pelvis collider's
			// centre, so the trigger lands on the pelvis.
			Push(claw, alex.IOBehaviours.body.rigidbodies.pelvisRb.GetComponent<Collider>().bounds.center - claw.subparts[0].GetComponentInChildren<ClawTrigger>().collider.bounds.center);
			LiveRig.Hold(KeyCode.G);
			// After ten steps with G held, a FixedJoint on the pelvis shows she is gripped. Being
			// held scares her, takes her mood below -20 and sets off the penalty.
			StandIn.Step(10);
			Assert.NotNull(alex.IOBehaviours.body.rigidbodies.pelvisRb.GetComponent<FixedJoint>());
			Assert.Equal(ArmAnimationKey.Scared, c.armsController.currentState);
			Assert.True(c.moodController.mood < -20);
			Assert.Equal(FacialAnimationKey.RandomAwkward, c.faceController.currentExpression);
			Assert.True(HumanRun.PenaltyActive(GlobalPenalty.UpsetHuman));

			// The palm is knocked straight down at 60 into the destructible detector's collider.
			// She must look shocked within 60 steps, with her gaze on the object named Pieces.
			PropsRun.Knock(HumanRun.Palm(claw).attachedRigidbody, Object.FindObjectOfType<DestructibleObjectDetector>().GetComponent<Collider>(), new Vector3(0, -60, 0));
			GameRun.StepUntil(() => c.faceController.currentExpression == FacialAnimationKey.RandomShocked, 60);
			Assert.Equal("Pieces", c.gazeController.currentTarget.target.name);
		}

		[Fact]
		public void KnockedOutHumanGoesLimpThenShutsDown()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(0, 1, -2));
			HumanRun.SetLive(true);

			// A speed-50 hit on the head knocks her out and makes her fully limp within the
			// helper's single step, and that also counts as upsetting her.
			Knock(alex.IOBehaviours.body.rigidbodies.headRb, 50, claw);
			Assert.True(alex.isUnconscious);
			Assert.True(alex.isEntirelyLimp);
			Assert.Equal(FacialAnimationKey.Unconscious, alex.Controllers.faceController.currentExpression);
			Assert.True(HumanRun.PenaltyActive(GlobalPenalty.UpsetHuman));

			// She has up to 60 × 10 steps, ten seconds, to enter shutdown mode. One more step lets
			// her leave the limp state and turn angry.
			GameRun.StepUntil(() => alex.isInShutdownMode, 60 * 10);
			StandIn.Step();
			Assert.False(alex.isEntirelyLimp);
			Assert.True(alex.isActivelyInShutdownMode);
			Assert.Equal(FacialAnimationKey.Angry, alex.Controllers.faceController.currentExpression);
		}

		[Fact]
		public void EmergencyStopStartsAShutdownTheHumanChasesTheRobotAndTheMeterEndsLiveMode()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(-5, 1, -2));
			EmergencyStopButton stop = alex.EmergencyStopButton;
			// Passing true also finds the fill bar while its shutdown UI is inactive.
			Transform fill = Object.FindObjectOfType<ShutdownUI>().GetComponentsInChildren<UnityEngine.UI.Image>(true).First((i) => i.name == "FillBar").transform;
			HumanRun.SetLive(true);

			// The push moves the claw from around (-5, 1, -2) to around (-10, 1, -10), which
			// starts her shutdown within ten steps, with the restart trigger still off.
			Push(claw, new Vector3(-5, 0, -8));
			GameRun.StepUntil(() => alex.isActivelyInShutdownMode, 10);
			Assert.False(stop.rsRestartTrigger.activeSelf);

			// Within five seconds the restart trigger turns on. By then the button's particles
			// show, she runs, and her gaze follows the robot.
			GameRun.StepUntil(() => stop.rsRestartTrigger.activeSelf, 60 * 5);
			Assert.True(stop.pPartcies.gameObject.activeSelf);
			Assert.Equal(LegAnimationKey.Run, alex.Controllers.legsController.currentState);
			Assert.Same(claw.robot.FindBiggestRigidbody().transform, alex.Controllers.gazeController.currentTarget.target);

			// The robot is set near her at (0, 1, -3). After two steps and then a second more, the
			// meter's fill is partway, between 0.1 and 0.5.
			claw.robot.FindBiggestRigidbody().transform.position = new Vector3(0, 1, -3);
			StandIn.Step(2);
			StandIn.Step(60);
			Assert.InRange(fill.localScale.x, 0.1f, 0.5f);

			// Once the fill scale passes 1, live mode must end within two seconds, her shutdown
			// cleared and the button hidden.
			GameRun.StepUntil(() => fill.localScale.x > 1, 60 * 5);
			GameRun.StepUntil(() => !Playspace.liveMode, 60 * 2);
			Assert.False(alex.isInShutdownMode);
			Assert.False(stop.gameObject.activeSelf);
		}

		[Fact]
		public void HumanWhoLosesSightOfTheRobotLowersTheButtonAndSearches()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(-5, 1, -2));
			HumanRun.SetLive(true);
			Push(claw, new Vector3(-5, 0, -8));
			// The push's two steps let the claw set off the shutdown. Then every bit is moved to
			// the single point (0, 1, 10), out of her sight; all bits share that point, so the
			// claw's shape is not kept.
			foreach (RoBit bit in claw.robot.roBits)
				bit.transform.position = new Vector3(0, 1, 10);
			GameRun.StepUntil(() => alex.isActivelyInShutdownMode, 10);

			// Her shutdown has up to eight seconds to end on its own. She then searches, with the
			// button lowered and a concerned face.
			GameRun.StepUntil(() => !alex.isInShutdownMode, 60 * 8);
			Assert.True(alex.isSearching);
			Assert.False(alex.EmergencyStopButton.gameObject.activeSelf);
			Assert.Equal(FacialAnimationKey.Concerned, alex.Controllers.faceController.currentExpression);
		}

		[Fact]
		public void HitsOutsideLiveModeAndLightTapsLeaveTheHumanCalm()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(0, 1, -2));

			// outside live mode the built robot and the human are both kinematic, so the knock meets her without a collision
			KnockRightHand(alex, 30, claw);
			HumanRun.SetLive(true);
			// A speed-1 knock in live mode is below what makes her wince, so both hits leave her
			// mood at 0.
			KnockRightHand(alex, 1, claw);

			// she is curious about the robot beside her, but does not wince
			Assert.Equal(0, alex.Controllers.moodController.mood);
			Assert.NotEqual(FacialAnimationKey.Hit, alex.Controllers.faceController.currentExpression);
			Assert.False(alex.isUnconscious);
		}

		[Fact]
		public void SleepingHumanWakesOnlyWhenBotheredPastItsLimit()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(0, 1, -2));
			HumanRun.SetLive(true);
			// SetLimp(true) while live puts her to sleep: fully limp, with a sleeping face.
			alex.GetComponent<RSHuman>().SetLimp(true);
			Assert.True(alex.isEntirelyLimp);
			Assert.Equal(FacialAnimationKey.Sleeping, alex.Controllers.faceController.currentExpression);

			// A speed-3 knock leaves her asleep and the speed-5 one after it wakes her, so her
			// limit lies between the two.
			KnockRightHand(alex, 3, claw);
			Assert.True(alex.isAsleep);

			KnockRightHand(alex, 5, claw);
			Assert.False(alex.isAsleep);
			Assert.False(alex.isEntirelyLimp);
		}

		[Fact]
		public void RuleTableDrivesHumansAndHearsThem()
		{
			HumanAdultController alex = HumanRun.Stage("Alex");
			HumanAdultController billie = GameObject.Find("Billie").GetComponent<HumanAdultController>();
			HumanRun.SetLive(true);
			// Three steps let the stage's rules run. Billie speaks, holding the cup and looking at
			// it, while Alex does not path.
			StandIn.Step(3);

			Assert.False(alex.isPathing);
			Assert.Equal(FacialAnimationKey.SpeakHappy, billie.Controllers.faceController.currentExpression);
			Assert.Equal(HumanRun.Entity<Transform>("Cup"), billie.Controllers.gazeController.currentTarget.target);
			Assert.Equal(HumanRun.Entity<HumanHoldableItem>("Cup"), billie.IOBehaviours.body.hands.right.HeldItem);
			// the two also speak in turns while they may talk: Billie's line is at least the first
			int spoken = HumanRun.Entity<RSCounter>("Spoken").CurrentValue();
			Assert.True(spoken >= 1);

			// The rules set ShutdownHeard within five seconds. By then Talking is still on, Billie
			// is in shutdown, the spoken count has passed the value read earlier, and some mood
			// has changed.
			GameRun.StepUntil(() => HumanRun.Entity<RSBool>("ShutdownHeard").CurrentValue(), 60 * 5);
			Assert.True(HumanRun.Entity<RSBool>("Talking").CurrentValue());
			Assert.True(billie.isInShutdownMode);
			Assert.True(HumanRun.Entity<RSCounter>("Spoken").CurrentValue() > spoken);
			Assert.True(HumanRun.Entity<RSCounter>("MoodChanges").CurrentValue() > 0);
		}

		[Fact]
		public void WhileTheyMayTalkAlexAndBillieLookAtEachOtherAndGestureInTurns()
		{
			HumanAdultController alex = HumanRun.Stage("Alex");
			HumanAdultController billie = GameObject.Find("Billie").GetComponent<HumanAdultController>();
			// their talk takes a turn every two seconds from the stage's start (each turn has Alex look at Billie anew); going
			// live starts the talk rule, whose shutdown has Billie look for the robot 1.5 s later: the player watches a turn,
			// then a second more, and goes live, so the next turn comes before the shutdown
			var looks = alex.Controllers.gazeController.states.ToList();
			GameRun.StepUntil(() => alex.Controllers.gazeController.states.Any((state) => !looks.Contains(state)), 60 * 3);
			StandIn.Step(60);
			HumanRun.SetLive(true);

			// Alex has up to six seconds to look at Billie's head, and at that moment she must be
			// looking at his.
			GameRun.StepUntil(() => alex.Controllers.gazeController.currentTarget.target == billie.IOBehaviours.body.rigidbodies.headRb.transform, 60 * 6);
			Assert.Same(alex.IOBehaviours.body.rigidbodies.headRb.transform, billie.Controllers.gazeController.currentTarget.target);
			// the talk goes on from whoever's turn it is (it began before live): one of them gestures
			GameRun.StepUntil(() => alex.Controllers.armsController.currentState == ArmAnimationKey.Idle_LeftUp || billie.Controllers.armsController.currentState == ArmAnimationKey.Idle_LeftUp, 60 * 6);
		}

		[Fact]
		public void MugKnockedOutOfAlexsHandBreaksItsJointSheLooksAtItAndStopPutsItBackInHerHand()
		{
			HumanAdultController alex = HumanRun.Stage("Alex");
			HumanHand hand = alex.IOBehaviours.body.hands.left;
			HumanHoldableItem mug = HumanRun.Entity<HumanHoldableItem>("Mug");
			HumanRun.SetLive(true);
			// In live mode the mug starts in her left hand.
			Assert.Same(mug, hand.HeldItem);

			// Breaking the mug's joint marks its DestructibleJoint broken and turns her gaze to
			// the mug at once. After seventy more steps the hand no longer holds it.
			HumanRun.BreakJoint(mug.GetComponent<FixedJoint>());
			Assert.True(mug.GetComponent<DestructibleJoint>().isBroken);
			Assert.Same(mug.transform, alex.Controllers.gazeController.currentTarget.target);
			StandIn.Step(70);
			Assert.Null(hand.HeldItem);

			// BreakJoint destroyed the FixedJoint, so the one found after leaving live mode was
			// made anew. It connects to the hand's rigidbody, and the DestructibleJoint is no
			// longer broken.
			HumanRun.SetLive(false);
			Assert.Same(mug, hand.HeldItem);
			Assert.False(mug.GetComponent<DestructibleJoint>().isBroken);
			Assert.Same(hand.GetComponent<Rigidbody>(), mug.GetComponent<FixedJoint>().connectedBody);
			Assert.True(mug.usesJoint);
		}

		[Fact]
		public void HumanNearARobotsPropellerSweats()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			// A propeller is attached to a DC motor near her, and no robot is moved. Going live
			// alone must make her sweat within 60 steps.
			Part motor = BuildRun.Place("DCMotor", new Vector3(3, 1, -3), "dc motor");
			BuildRun.Attach(motor, 0, "Propeller", 0);
			HumanRun.SetLive(true);

			GameRun.StepUntil(() => alex.Controllers.faceController.currentExpression == FacialAnimationKey.NervousSweat, 60);
		}

		[Fact]
		public void HumanNearTheBarbecueFireSweats()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			HumanRun.SetLive(true);

			// Her head is set 1.8 above the fire and 3 behind it in z. Three steps make her sweat,
			// and leaving live mode sets her face back to happy.
			alex.IOBehaviours.body.rigidbodies.headRb.position = GameObject.Find("Fire").transform.position + new Vector3(0, 1.8f, -3);
			StandIn.Step(3);
			Assert.Equal(FacialAnimationKey.NervousSweat, alex.Controllers.faceController.currentExpression);

			HumanRun.SetLive(false);
			Assert.Equal(FacialAnimationKey.Happy, alex.Controllers.faceController.currentExpression);
		}

		[Fact]
		public void RobotThroughTheStargateLosesItsGravity()
		{
			HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(4, 1, 3));
			HumanRun.SetLive(true);
			Rigidbody robot = claw.robot.FindBiggestRigidbody();

			// Right after the robot is pushed into the stargate's effect, its gravity is off.
			PropsRun.Push(robot, Object.FindObjectOfType<StargateEffect>());
			Assert.False(robot.useGravity);
		}

		[Fact]
		public void RobotAtTheParksGoalCompletesItsObjectiveAndAlexClapsThenDances()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			MultiPart claw = HumanRun.Claw(new Vector3(4, 1, 3));
			HumanRun.SetLive(true);

			PropsRun.Push(claw.robot.FindBiggestRigidbody(), GameObject.Find("Goal").transform);
			// The objective is complete as soon as the push returns. Clapping must follow within a
			// second, and dancing within five more.
			Assert.True(HumanRun.Entity<RSBoolObjective>("ReachGoal").IsComplete());
			GameRun.StepUntil(() => alex.Controllers.armsController.currentState == ArmAnimationKey.Clapping, 60);
			GameRun.StepUntil(() => alex.Controllers.armsController.currentState == ArmAnimationKey.Dance, 60 * 5);
		}

		[Fact]
		public void ClawPlacedOnTheGoalBeforePlayCompletesTheObjectiveAtPlayAndAlexClapsThenDances()
		{
			HumanAdultController alex = HumanRun.Park("Alex");
			// The claw is placed 0.5 up and 1 back in z from the goal. In build mode the objective
			// stays incomplete, and it completes the moment live mode starts.
			BuildRun.Place("Claw", GameObject.Find("Goal").transform.position + new Vector3(0, 0.5f, -1));
			Assert.False(HumanRun.Entity<RSBoolObjective>("ReachGoal").IsComplete());

			HumanRun.SetLive(true);
			Assert.True(HumanRun.Entity<RSBoolObjective>("ReachGoal").IsComplete());
			GameRun.StepUntil(() => alex.Controllers.armsController.currentState == ArmAnimationKey.Clapping, 60);
			GameRun.StepUntil(() => alex.Controllers.armsController.currentState == ArmAnimationKey.Dance, 60 * 5);
		}

		[Fact]
		public void ParksGoalCompletedAtPlayLeadsThroughDoneToTheResultsAndItsCardShowsTheObjectiveDone()
		{
			HumanRun.Park("Alex");
			BuildRun.Place("Claw", GameObject.Find("Goal").transform.position + new Vector3(0, 0.5f, -1));
			ObjectivesUI objectives = PlayerManager.activePlayer.playerUI.objectivesUI;
			// The required list is private and is read through ChallengeRun.Field. Single()
			// demands exactly one required objective in the park.
			ObjectiveItem goal = ChallengeRun.Field<ObjectiveListUI>(objectives, "m_RequiredUI").items.Single();
			Assert.Same(HumanRun.Entity<RSBoolObjective>("ReachGoal"), goal.Objective);
			Assert.Equal("Bring a robot to the goal", ChallengeRun.Field<TextMeshProUGUI>(goal, "m_DescriptionText").text);
			ObjectivesCompleteUI complete = Object.FindObjectOfType<ObjectivesCompleteUI>();
			// The objectives' complete outline is off before play.
			Assert.False(ChallengeRun.Field<GameObject>(complete, "m_CompleteOutline").activeSelf);

			HumanRun.SetLive(true);
			// Save on continue is clicked before Done, so the result is kept; the filled bit on
			// the park's card below depends on that.
			ResultsUI results = ChallengeRun.ShowResults();
			Assert.True(results.gameObject.activeInHierarchy);
			ChallengeRun.Click(ChallengeRun.Field<Toggle>(results, "m_SaveOnContinue"));
			ChallengeRun.Click(ChallengeRun.Field<Button>(results, "m_DoneButton"));
			// back on the challenges screen, it shows the park's campaign (the test levels'), with the park's card, its objective's bit filled
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && ChallengeRun.Card("HumanPark") != null);
			// Once the card is found, another 120 steps pass before its bits are read; bit 0 is
			// the card's first objective.
			StandIn.Step(120);
			Assert.True(ChallengeRun.BitFilled(ChallengeRun.Card("HumanPark"), 0));
			// its card's Play plays the park again
			ChallengeRun.PlayToBuildPhase("HumanPark");
			// Play on the park's card loads the same cooked test scene that Park loads.
			Assert.Equal("Assets/Scenes/Tests/HumanPark_Cooked.unity", SceneManager.GetActiveScene().path);
		}

		[Fact]
		public void OnStageBillieCountsDownInHerSpeechBubbleAndSitsDownOnTheBench()
		{
			HumanRun.Stage("Alex");
			HumanAdultController billie = GameObject.Find("Billie").GetComponent<HumanAdultController>();
			HumanRun.SetLive(true);

			// her count shows in her bubble once it is past its start (the talk on the stage, at the same priority, may hide a number for a while)
			GameRun.StepUntil(() => int.TryParse(billie.speechBubble.bubbleText.text, out int count) && count < 10, 60 * 8);

			// Her pelvis pushed onto the bench makes her sit within five seconds, and leaving live
			// mode stands her up again without a step.
			PropsRun.Push(billie.IOBehaviours.body.rigidbodies.pelvisRb, GameObject.Find("Bench").transform);
			GameRun.StepUntil(() => billie.Controllers.legsController.currentState == LegAnimationKey.Sit, 60 * 5);
			HumanRun.SetLive(false);
			Assert.NotEqual(LegAnimationKey.Sit, billie.Controllers.legsController.currentState);
		}

		/// <summary>The claw's palm knocks into the body along its forward at the given speed.</summary>
		static private void Knock(Rigidbody inBody, float inSpeed, MultiPart inClaw)
		{
			// The velocity is the body's forward times the speed, so 25 moves the palm at 25 units
			// along the body's forward axis into its collider.
			PropsRun.Knock(HumanRun.Palm(inClaw).attachedRigidbody, inBody.GetComponent<Collider>(), inBody.transform.forward * inSpeed);
			StandIn.Step();
		}

		/// <summary>
		/// The claw's palm knocks the human's right hand from its outer side at the given speed. The hits that must be measured
		/// land there: the targets rig's steady forces push the back, pelvis and head, which the stand-in adds to their velocities
		/// with nothing (gravity, the ragdoll's joints) to hold them, so a knock on them meets that speed too; the hands get none.
		/// </summary>
		static private void KnockRightHand(HumanAdultController inHuman, float inSpeed, MultiPart inClaw)
		{
			Rigidbody hand = inHuman.IOBehaviours.body.hands.right.GetComponent<Rigidbody>();
			// For a speed of 10 the palm moves at 10 along the hand's -right axis.
			PropsRun.Knock(HumanRun.Palm(inClaw).attachedRigidbody, hand.GetComponent<Collider>(), -hand.transform.right * inSpeed);
			StandIn.Step();
		}

		/// <summary>The live robot pushed by the given move (into a volume, onto a body).</summary>
		static private void Push(MultiPart inClaw, Vector3 inBy)
		{
			// Every RoBit moves by the same offset, which keeps the robot's shape. The two steps
			// let contacts and triggers register the new position.
			foreach (RoBit bit in inClaw.robot.roBits)
				bit.transform.position += inBy;
			StandIn.Step(2);
		}
	}
}
