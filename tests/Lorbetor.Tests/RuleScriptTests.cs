/*
 * These tests boot to the main menu and load the rule-script level through PropsRun.Load. They
 * switch live mode, then push the level's rule objects, found by entity name, and check the values
 * and props they change. Find looks up the game object and takes one component from it, so a
 * missing or inactive entity throws a NullReferenceException rather than failing an assert. Most
 * tests only count after SetLive(true). One checks that nothing fires outside live mode, and one
 * boots twice on the same data root to see the counter's state saved and read back.
 */
using System.IO;
using Lorbetor.Host;
using Lorbetor.Scripting;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The rule-script level of host/Scenes.Scripting.cs: a counter whose full count raises a flag, whose rise counts on a tally.</summary>
	public class RuleScriptTests
	{
		/// <summary>From the main menu, loads the level from the scene list, until its preload is done.</summary>
		static private RSSystem LoadLevel()
		{
			PropsRun.Load("RuleScriptLevel");
			// The first RSSystem in the scene is returned, and callers may ignore it.
			return Object.FindObjectOfType<RSSystem>();
		}

		static private T Find<T>(string entity) where T : Component
		{
			// GameObject.Find only sees active objects and returns null for an unknown name, so
			// GetComponent then throws.
			return GameObject.Find(entity).GetComponent<T>();
		}

		[Fact]
		public void FullCounterRaisesTheFlagWhoseTriggerCountsOnTheTally()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			PropsRun.SetLive(true);
			RSCounter counter = Find<RSCounter>("Counter");

			// Two increments leave the flag down, and the third raises it, so the counter is full
			// at three. The flag's rise counts once on the tally.
			counter.Increment();
			counter.Increment();
			Assert.False(Find<RSBool>("Flag").CurrentValue());

			counter.Increment();
			Assert.True(Find<RSBool>("Flag").CurrentValue());
			Assert.Equal(1, Find<RSCounter>("Tally").CurrentValue());
		}

		[Fact]
		public void RulesRunNothingOutsideLiveMode()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			RSCounter counter = Find<RSCounter>("Counter");

			// Even filled to the maximum, the counter changes neither the flag nor the tally while
			// not live.
			counter.SetToMax();
			Assert.False(Find<RSBool>("Flag").CurrentValue());
			Assert.Equal(0, Find<RSCounter>("Tally").CurrentValue());
		}

		[Fact]
		public void CounterStateOutlivesLiveModeAndComesBackOnTheNextStart()
		{
			// One data root serves both boots, so the second session reads what the first one
			// saved.
			string root = GameRun.NewDataRoot();
			Game.Boot(root);
			GameRun.StepUntil(Game.AtMainMenu);
			LoadLevel();
			PropsRun.SetLive(true);
			// Counter goes up by 2 and Tally by 1.
			Find<RSCounter>("Counter").Increment(2);
			Find<RSCounter>("Tally").Increment();

			// After stopping, Counter keeps its 2 while Tally is back to 0, so only the counter's
			// state is kept.
			PropsRun.SetLive(false);
			Assert.Equal(2, Find<RSCounter>("Counter").CurrentValue());
			Assert.Equal(0, Find<RSCounter>("Tally").CurrentValue());

			// Going back to the menu writes the level's state file under the persistent data path.
			ChallengeRun.ReturnFromPauseMenu();
			GameRun.StepUntil(Game.AtMainMenu);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "RSSystem", "7f3c2a10-5b1e-4c8d-9a21-3e6f0d4b8c55.dat")));

			// After a reboot and reload on the same root, the counter shows the saved 2 and
			// reports stored data.
			Game.Boot(root);
			GameRun.StepUntil(Game.AtMainMenu);
			LoadLevel();
			Assert.Equal(2, Find<RSCounter>("Counter").CurrentValue());
			Assert.True(Find<RSPersist>("Counter").HasData());
		}

		[Fact]
		public void RaisedFlagsRulePowersTheLampWhoseRuleWritesTheSignAndSetsTheFinaleGoing()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			PropsRun.SetLive(true);

			// The counter is filled with a single call, and two frames let the chain of rules run
			// before the props are checked.
			Find<RSCounter>("Counter").Increment(3);
			StandIn.Step(2);

			Assert.True(Find<PoweredProp>("Lamp").power);
			Assert.Equal("Full!", Find<TextMesh>("SignText").text);
			Assert.True(GameObject.Find("Confetti").GetComponentInChildren<ParticleSystem>().isPlaying);
			Assert.True(Find<AudioSource>("Gong").isPlaying);
			Assert.True(Find<Rigidbody>("Crate").isKinematic);
			Assert.True(Find<Animator>("Door").GetBool("Open"));
			Assert.Equal(1, Find<RSVariableTable>("Notebook").GetInt("raises"));
			Assert.Equal("Gold", Find<MeshRenderer>("Banner").sharedMaterial.name);
			Assert.Equal(new Vector3(5, 2, 0), GameObject.Find("Platform").transform.position);
			Assert.Equal("Fanfare", Find<RSEventList>("Playlist").CurrentEventName());
			Assert.Equal(0, Find<RSEntitySet>("Basket").EntityCount());
			Assert.Same(Find<BuildZone>("Annex"), Playspace.activeBuildZone);
		}

		[Fact]
		public void DrumCountsAHardHitButNoTap()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			// The block is placed before going live and then knocked at the drum.
			Part block = BuildRun.Place("Block", new Vector3(-1, 1, -4));
			PropsRun.SetLive(true);
			Collider drum = GameObject.Find("Drum").GetComponent<Collider>();

			// A downward speed of 1 counts nothing, while 40 counts one beat, so the threshold
			// lies between them.
			PropsRun.Knock(PropsRun.Body(block), drum, new Vector3(0, -1, 0));
			StandIn.Step();
			Assert.Equal(0, Find<RSCounter>("Beats").CurrentValue());

			PropsRun.Knock(PropsRun.Body(block), drum, new Vector3(0, -40, 0));
			StandIn.Step();
			Assert.Equal(1, Find<RSCounter>("Beats").CurrentValue());
		}

		[Fact]
		public void BellRingsForTheRobotsKnockButNotForALooseBall()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			// The cast gives HumanRun.Palm the claw it works on.
			MultiPart claw = (MultiPart) BuildRun.Place("Claw", new Vector3(-1, 1, -4));
			PropsRun.SetLive(true);
			Collider bell = GameObject.Find("Bell").GetComponent<Collider>();

			// a test-made ball stands for a loose ball, which the level does not have
			PropsRun.Knock(PropsRun.Ball().attachedRigidbody, bell, new Vector3(0, 0, 5));
			StandIn.Step();
			Assert.Equal(0, Find<RSCounter>("Rings").CurrentValue());

			// The claw's palm body makes the same knock as the ball, and this one rings.
			PropsRun.Knock(HumanRun.Palm(claw).attachedRigidbody, bell, new Vector3(0, 0, 5));
			StandIn.Step();
			Assert.Equal(1, Find<RSCounter>("Rings").CurrentValue());
		}

		[Fact]
		public void ClawGrabbingTheToyCountsAGrabAndLettingGoReleasesIt()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			MultiPart claw = (MultiPart) BuildRun.Place("Claw", new Vector3(3, 1, -3));
			// G is bound to the claw before going live, and the keyboard is then turned on so the
			// key reaches it.
			LiveRig.Bind(KeyCode.G, 3, claw);
			PropsRun.SetLive(true);
			LiveRig.TurnOnKeyboard();
			RSGrabbable toy = Find<RSGrabbable>("Toy");

			LiveRig.Hold(KeyCode.G);
			// Ten frames of holding G close the claw on the toy and count one grab. Twenty frames
			// after release let it open.
			StandIn.Step(10);
			Assert.True(toy.IsGrabbed());
			Assert.Equal(1, Find<RSCounter>("Grabs").CurrentValue());

			LiveRig.Release(KeyCode.G);
			StandIn.Step(20);
			Assert.False(toy.IsGrabbed());
		}

		[Fact]
		public void SawDrawnBackAndForthOverTheLogCountsACut()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			PropsRun.SetLive(true);
			Transform saw = GameObject.Find("Saw").transform;
			Vector3 log = GameObject.Find("Log").transform.position + new Vector3(0, 0.2f, 0);

			// the robot lays the saw on the log and draws it back and forth along its blade, a metre each way at fifteen metres a second
			for (int i = 0; i < 150 && Find<RSCounter>("Cuts").CurrentValue() == 0; i++)
			{
				// PingPong over i * 0.25 steps the saw through 0, 0.25, 0.5, 0.75, 1 and back
				// along z. The loop stops at the first cut or after 150 frames.
				saw.position = log + Vector3.forward * Mathf.PingPong(i * 0.25f, 1);
				StandIn.Step();
			}
			// Exactly one cut is counted, and the log still reports sawing.
			Assert.Equal(1, Find<RSCounter>("Cuts").CurrentValue());
			Assert.True(Find<RSSawTrigger>("Log").isSawing);
		}

		[Fact]
		public void JarBrokenByAHardHitCountsOnTheShardsByItsRule()
		{
			GameRun.BootToMainMenu();
			LoadLevel();
			Part block = BuildRun.Place("Block", new Vector3(-1, 1, -4));
			PropsRun.SetLive(true);

			// The hit goes to the collider of the jar's Full child at a downward speed of 40.
			PropsRun.Knock(PropsRun.Body(block), GameObject.Find("Jar").transform.Find("Full").GetComponent<Collider>(), new Vector3(0, -40, 0));
			StandIn.Step(2);

			// The jar breaks, and its rule counts one shard.
			Assert.True(Find<DestructibleObject>("Jar").isBroken);
			Assert.Equal(1, Find<RSCounter>("Shards").CurrentValue());
		}
	}
}
