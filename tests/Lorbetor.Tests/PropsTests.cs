/*
 * Checks the props level's objects one at a time. Each test opens the level, usually goes live,
 * and moves a robot body or prop onto another object with the PropsRun helpers. It then reads that
 * object's state. Many tests press stop afterwards and check the object is back as it started.
 */
using Lorbetor.Humans;
using Lorbetor.Scripting;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The props level of host/Scenes.Props.cs: a valuable vase, the damages HUD and the lab door.</summary>
	public class PropsTests
	{
		[Fact]
		public void ValuableBrokenByTheRobotSwapsToPiecesCountsDamagesAndComesBackWhole()
		{
			PropsRun.Open();
			// The part returned by Attach gives the live body that is knocked into the vase.
			Part wheel = BuildRun.Attach(BuildRun.Place("DCMotor", new Vector3(0, 1, 0), "dc motor"), 0, "Block", 1);
			DestructibleObject vase = PropsRun.Find<DestructibleObject>("Vase");
			GameObject full = vase.transform.Find("Full").gameObject;
			GameObject pieces = vase.transform.Find("Pieces").gameObject;
			DamagesUI damages = Object.FindObjectOfType<DamagesUI>();
			PropsRun.SetLive(true);
			Assert.False(full.GetComponent<Rigidbody>().isKinematic);

			// The full vase is moved one unit along z first, so the checks can show the pieces
			// take its moved position.
			full.transform.position += new Vector3(0, 0, 1);
			// The body is knocked down at 40, far faster than the 8 that leaves the vase whole in
			// the soft-hit test.
			PropsRun.Knock(PropsRun.Body(wheel), full.GetComponent<Collider>(), new Vector3(0, -40, 0));
			StandIn.Step(2);
			Assert.True(RoBit.IsRobitRigidbody(wheel.colliders[0].attachedRigidbody));

			Assert.True(vase.isBroken);
			Assert.False(full.activeSelf);
			Assert.True(pieces.activeSelf);
			Assert.Equal(full.transform.position, pieces.transform.position);
			// The vase's value of 25 becomes the damages total and its dollar text.
			Assert.Equal(25f, damages.totalDamages);
			Assert.Equal("$25.00", damages.damageTotal.text);
			Assert.True(damages.tagRigidbody.gameObject.activeSelf);
			Assert.Equal(1, PropsRun.Find<RSCounterObjective>("Breakage").CurrentCount());
			AdaptiveMusic music = PropsRun.Find<AdaptiveMusic>("AdaptiveMusic");
			// Breaking turns the penalty music track up to half volume, and stopping turns it down
			// to zero.
			Assert.Equal(0.5f, music.music_track_penalty.volume);

			PropsRun.SetLive(false);
			Assert.Equal(0f, music.music_track_penalty.volume);

			Assert.False(vase.isBroken);
			Assert.True(full.activeSelf);
			Assert.False(pieces.activeSelf);
			// The vase is back at its local origin, which undoes the move made before the knock.
			Assert.Equal(Vector3.zero, full.transform.localPosition);
			Assert.Equal(0f, damages.totalDamages);
			Assert.False(damages.tagRigidbody.gameObject.activeSelf);
			// Ninety more frames check that nothing running after the reset logs an
			// InvalidOperationException.
			StandIn.Step(90);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Value.Contains("InvalidOperationException"));
		}

		[Fact]
		public void PartPushedFastIntoVasesBreaksThemAndTheDamagesListShowsEach()
		{
			PropsRun.Open();
			Part block = BuildRun.Place("Block", new Vector3(2, 0.5f, -2));
			PropsRun.SetLive(true);
			DestructibleObject vase = PropsRun.Find<DestructibleObject>("Vase"), second = PropsRun.Find<DestructibleObject>("TestVase1");
			DamagesUI damages = Object.FindObjectOfType<DamagesUI>();

			PropsRun.Push(PropsRun.Body(block), vase.transform.Find("Full"));
			Assert.True(vase.isBroken);
			Assert.Equal("$25.00", damages.damageTotal.text);
			StandIn.Step(120);

			PropsRun.Push(PropsRun.Body(block), second.transform.Find("Full"));
			Assert.True(second.isBroken);
			// The second vase adds 5 to the first's 25, making $30.00. The 120 steps in between
			// let the first break settle.
			Assert.Equal("$30.00", damages.damageTotal.text);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Value.Contains("Exception"));
		}

		[Fact]
		public void SoftHitsInvincibleOrBuildModeLeaveItWholeAndBladesHitTenfold()
		{
			PropsRun.Open();
			DestructibleObject vase = PropsRun.Find<DestructibleObject>("Vase");
			GameObject full = vase.transform.Find("Full").gameObject;

			// a blade-tagged ball stands for a blade, which no part of the game carries
			Rigidbody ball = PropsRun.Ball().attachedRigidbody, blade = PropsRun.Ball("Blade").attachedRigidbody;
			// Before going live, a hit at 100 leaves the vase whole.
			PropsRun.Knock(ball, full.GetComponent<Collider>(), new Vector3(0, -100, 0));
			StandIn.Step(2);
			Assert.False(vase.isBroken);

			PropsRun.SetLive(true);
			// In live mode, an untagged ball at 8 is too soft to break it.
			PropsRun.Knock(ball, full.GetComponent<Collider>(), new Vector3(0, -8, 0));
			StandIn.Step(2);
			Assert.False(vase.isBroken);

			vase.invincible = true;
			// While the vase is invincible, even a blade-tagged ball leaves it whole.
			PropsRun.Knock(blade, full.GetComponent<Collider>(), new Vector3(0, -8, 0));
			StandIn.Step(2);
			Assert.False(vase.isBroken);

			vase.invincible = false;
			// A blade at only 1.2 breaks it where a plain ball at 8 did not. The Breakage counter
			// stays at 0, unlike the robot's break in the first test.
			PropsRun.Knock(blade, full.GetComponent<Collider>(), new Vector3(0, -1.2f, 0));
			StandIn.Step(2);
			Assert.True(vase.isBroken);
			Assert.Equal(0, PropsRun.Find<RSCounterObjective>("Breakage").CurrentCount());
		}

		[Fact]
		public void DoorOpensPastItsAngleAndClosesBack()
		{
			PropsRun.Open();
			DoorHandle handle = PropsRun.Find<DoorHandle>("Handle");
			Rigidbody door = handle.doorRb;
			Quaternion closed = door.rotation;
			PropsRun.SetLive(true);

			// At 210 degrees the handle has not turned far enough and the door stays kinematic. At
			// 225 it opens and swings free.
			handle.transform.localEulerAngles = new Vector3(0, 0, 210);
			StandIn.Step(3);
			Assert.True(door.isKinematic);

			handle.transform.localEulerAngles = new Vector3(0, 0, 225);
			StandIn.Step(3);
			Assert.False(door.isKinematic);
			Assert.NotEqual(Vector3.zero, door.angularVelocity);
			// While the door swings it is on layer 0. Once closed it is back on layer 23.
			Assert.Equal(0, door.gameObject.layer);

			handle.transform.localEulerAngles = new Vector3(0, 0, 180);
			// With the handle at 180 and the door open at 70 degrees, the door stays free.
			door.transform.localEulerAngles = new Vector3(0, 70, 0);
			StandIn.Step(3);
			Assert.False(door.isKinematic);
			// swung just past closed, it closes too
			door.transform.localEulerAngles = new Vector3(0, -1, 0);
			StandIn.Step(3);
			Assert.True(door.isKinematic);

			door.transform.localEulerAngles = Vector3.zero;
			StandIn.Step(3);
			Assert.True(door.isKinematic);
			Assert.Equal(23, door.gameObject.layer);

			door.transform.localEulerAngles = new Vector3(0, 70, 0);
			handle.transform.localEulerAngles = new Vector3(0, 0, 225);
			StandIn.Step(3);
			// Stop while the door is open puts it back in its closed rotation, kinematic and on
			// layer 23.
			PropsRun.SetLive(false);
			Assert.True(door.isKinematic);
			Assert.Equal(closed, door.rotation);
			Assert.Equal(23, door.gameObject.layer);
		}

		[Fact]
		public void LighterPushedIntoTheCandleLightsItAndStopPutsItOut()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			Candle candle = PropsRun.Find<Candle>("Candle");

			PropsRun.Push(PropsRun.Find<Lighter>("Lighter"), candle);
			Assert.True(candle.flameLight.activeSelf);
			Assert.True(candle.flameParticles.activeSelf);

			PropsRun.SetLive(false);
			Assert.False(candle.flameLight.activeSelf);
		}

		[Fact]
		public void RobotOnTheRemoteTurnsTheTVOnAndStopTurnsItOff()
		{
			Part block = PropsRun.OpenLiveWithBlock();
			TV_Remote remote = PropsRun.Find<TV_Remote>("TVRemote");

			PropsRun.Push(PropsRun.Body(block), remote);
			Assert.True(remote.TVScreen.activeSelf);

			PropsRun.SetLive(false);
			Assert.False(remote.TVScreen.activeSelf);
		}

		[Fact]
		public void RobotInTheGooIsDraggedUntilItLeavesAndFallingOutOfBoundsEndsLiveMode()
		{
			Part block = PropsRun.OpenLiveWithBlock();
			Rigidbody body = PropsRun.Body(block);

			ToxicGoo goo = PropsRun.Find<ToxicGoo>("ToxicGoo");
			PropsRun.Push(body, goo);
			// Inside the goo the body's drag is 20. Once the body is moved 20 units away, the drag
			// is back to 0.
			Assert.Equal(20f, body.drag);
			PropsRun.PushOut(body, goo);
			Assert.Equal(0f, body.drag);

			PropsRun.Push(body, PropsRun.Find<OutOfBounds>("OutOfBounds"));
			GameRun.StepUntil(() => !Playspace.liveMode, 60);
		}

		[Fact]
		public void DusterWipesTheShelfADustLevelAtATime()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			Duster duster = PropsRun.Find<Duster>("Duster");
			Cleanliness shelf = PropsRun.Find<Cleanliness>("Shelf");

			PropsRun.Push(duster, shelf);
			// After one wipe the dust level reads 9 and the material's _Blend1 reads 0.9, checked
			// to four decimal places.
			Assert.Equal(9f, shelf.dustLevel);
			Assert.True(duster.particles_Dust.isPlaying);
			Assert.Equal(0.9f, shelf.GetComponent<Renderer>().material.GetFloat("_Blend1"), 4);

			PropsRun.PushOut(duster, shelf);
			Assert.False(duster.particles_Dust.isPlaying);
		}

		[Fact]
		public void BowDrawnFastAcrossTheCelloPlaysItsMusic()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			Cello cello = PropsRun.Find<Cello>("Cello");
			Rigidbody bow = cello.bow.GetComponent<Rigidbody>();

			// The bow is given speed along z and placed one unit above the cello, so the contact
			// happens while it moves.
			bow.velocity = new Vector3(0, 0, 3);
			bow.transform.position = cello.transform.position + new Vector3(0, 1, 0);
			StandIn.Step(2);
			Assert.True(cello.celloAudioSource.isPlaying);
			Assert.Same(cello.celloMusic, cello.celloAudioSource.clip);

			PropsRun.SetLive(false);
			Assert.False(cello.celloAudioSource.isPlaying);
		}

		[Fact]
		public void RobotPushedIntoTheDiscoCutsTheLightsThenDancesAndStopEndsIt()
		{
			PropsRun.Open();
			Disco disco = PropsRun.Find<Disco>("Disco");
			// a block carried through the disco and back while building leaves it dark
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			// Carrying the block by this offset and back takes it through the disco's position and
			// returns it to where it was.
			Vector3 through = disco.transform.position - block.transform.position;
			BuildRun.Grab(block);
			BuildRun.Carry(through);
			BuildRun.Carry(-through);
			BuildRun.LetGo();
			PropsRun.SetLive(true);

			PropsRun.Push(PropsRun.Body(block), disco);
			// On contact the ambient equator colour drops to the lights-off colour at once. The
			// disco lights come on later, so the test waits for them with a bound of 300.
			Assert.Equal(disco.offLightsColor, RenderSettings.ambientEquatorColor);
			GameRun.StepUntil(() => disco.discoLights.activeSelf, 300);
			Assert.True(disco.audioSource.isPlaying);
			Assert.Same(disco.music, disco.audioSource.clip);

			PropsRun.SetLive(false);
			Assert.False(disco.discoLights.activeSelf);
			Assert.False(disco.audioSource.isPlaying);
		}

		[Fact]
		public void ShineyBaublePushedUpToTheBabyHasHerTurnHerHeadToStareAtIt()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			HumanBabyController baby = PropsRun.Find<HumanBabyController>("Baby");
			Transform head = baby.transform.Find("Head");
			Shiney shiney = PropsRun.Find<Shiney>("Shiney");
			Assert.False(baby.isStaring);

			PropsRun.Push(shiney, baby);
			Assert.True(baby.isStaring);
			Assert.Same(shiney.transform, baby.stareTarget);
			StandIn.Step(60);
			// Sixty frames let the head turn. Its forward must then point at the bauble to within
			// one degree.
			Assert.Equal(0f, Vector3.Angle(head.forward, shiney.transform.position - head.position), 1);
		}

		[Fact]
		public void VacuumOnTheRobotSwallowsTheVaseProp()
		{
			PropsRun.Open();
			Part vacuum = BuildRun.Attach(BuildRun.Place("Battery", new Vector3(-4, 3, -2)), 1, "Vacuum", 0);
			// The binding is made while building. The keyboard is turned on after going live, and
			// the key is held before the vase arrives.
			LiveRig.Bind(KeyCode.DownArrow, 3, vacuum);
			PropsRun.SetLive(true);
			LiveRig.TurnOnKeyboard();
			LiveRig.Hold(KeyCode.DownArrow);

			Rigidbody vase = PropsRun.Find<DestructibleObject>("Vase").GetComponentInChildren<Rigidbody>();
			PropsRun.Push(vase, vacuum.transform.Find("Mouth"));
			// A swallowed vase has a kinematic body and a disabled collider.
			Assert.True(vase.isKinematic);
			Assert.False(vase.GetComponent<Collider>().enabled);
		}
	}
}
