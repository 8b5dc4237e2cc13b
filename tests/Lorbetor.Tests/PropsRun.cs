/*
 * Helpers for the props tests. Open and Load reach the level from the main menu and wait until it
 * is fully up. SetLive presses the desktop's play or stop button and waits for the mode to change.
 * Push, PushOut and Knock move bodies by setting their transforms, then step frames so the physics
 * sends trigger or collision messages. Knock counts in fixed steps, so its last move lands in one
 * known physics update.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>Opens the props level of host/Scenes.Props.cs from the main menu, and switches its live mode as the play button does.</summary>
	static public class PropsRun
	{
		static public void Open()
		{
			GameRun.BootToMainMenu();
			Load("Props_Cooked");
		}

		/// <summary>Opens the props level with a robot of one block built in it, and takes it live with the play button; returns the block.</summary>
		static public Part OpenLiveWithBlock()
		{
			Open();
			Part block = BuildRun.Place("Block", new Vector3(0, 1, 0));
			SetLive(true);
			return block;
		}

		/// <summary>From the main menu, clicks the level on the scene list and waits until it is loaded.</summary>
		static public void Load(string inScene)
		{
			// The button is picked by its exact label; if no item matches, First throws.
			ChallengeRun.Click(Object.FindObjectOfType<SceneListUI>().items.First((b) => b.label.text == inScene));
			// Each condition covers one stage: the loader is done, the preloader has finished, the
			// new scene is active by name and a player exists. The name check keeps the wait from
			// ending on the menu's own settled state.
			GameRun.StepUntil(() => SceneLoader.I.loadingIndex == -1 && PreloadController.current != null && PreloadController.current.state == PreloadController.State.Loaded
				&& SceneManager.GetActiveScene().name == inScene && PlayerManager.activePlayer != null);
		}

		static public T Find<T>(string inPath) where T : Component
		{
			// GameObject.Find sees only active objects and returns null when none match, so a
			// wrong path throws a NullReferenceException here.
			return GameObject.Find(inPath).GetComponent<T>();
		}

		/// <summary>Goes live or back with the desktop screen's play and stop buttons, and waits for the change.</summary>
		static public void SetLive(bool inLive)
		{
			BottomBarUI bar = PlayerManager.desktopPlayer.UI.bottomBar;
			ChallengeRun.Click((inLive ? bar.playButton : bar.stopButton).selectable);
			GameRun.StepUntil(() => Playspace.liveMode == inLive, 120);
			StandIn.Step(3);
		}

		/// <summary>Moves the body onto the other object, as a push would move it, which sends the trigger messages.</summary>
		static public void Push(Component inBody, Component inOther)
		{
			inBody.transform.position = inOther.transform.position;
			StandIn.Step(3);
		}

		/// <summary>Moves the body off the other object, which sends the trigger messages.</summary>
		static public void PushOut(Component inBody, Component inOther)
		{
			inBody.transform.position = inOther.transform.position + new Vector3(0, 0, 20);
			StandIn.Step(3);
		}

		/// <summary>The body of the live robot that holds the part.</summary>
		static public Rigidbody Body(Part inPart)
		{
			return inPart.colliders[0].attachedRigidbody;
		}

		/// <summary>A loose ball to hit things with.</summary>
		static public Collider Ball(string inTag = "Untagged")
		{
			GameObject ball = new GameObject("Ball");
			ball.tag = inTag;
			ball.AddComponent<Rigidbody>();
			return ball.AddComponent<SphereCollider>();
		}

		/// <summary>
		/// Knocks the body into the collider at the given velocity, as a push would: it is taken off to just beside the collider (its
		/// collisions off on the way, so the jump meets nothing), rests there a fixed step, then moves one fixed step's way into it,
		/// which sends the collision messages at that speed.
		/// </summary>
		static public void Knock(Rigidbody inBody, Collider inInto, Vector3 inVelocity)
		{
			// Only the body's non-trigger colliders are gathered. It needs at least one, because
			// mine[0] is read.
			Collider[] mine = Object.FindObjectsOfType<Collider>().Where((c) => c.attachedRigidbody == inBody && !c.isTrigger).ToArray();
			Bounds bounds = mine[0].bounds, theirs = inInto.bounds;
			foreach (Collider collider in mine)
				bounds.Encapsulate(collider.bounds);
			Vector3 way = inVelocity.normalized, step = inVelocity * Time.fixedDeltaTime;
			Vector3 axes = new Vector3(Mathf.Abs(way.x), Mathf.Abs(way.y), Mathf.Abs(way.z));
			// Dotting the absolute direction with the extents gives each box's half-width along
			// the way. The extra half step leaves a gap of half a step. For example, at (0, -40,
			// 0) with 0.02 s fixed steps, the step is 0.8 down and reach is the two half-heights
			// plus 0.4, so the final move overlaps by 0.4.
			float reach = Vector3.Dot(axes, bounds.extents + theirs.extents) + step.magnitude / 2;
			inBody.detectCollisions = false;
			inBody.transform.position += theirs.center - way * reach - bounds.center;
			FixedStep();
			inBody.detectCollisions = true;
			FixedStep();
			inBody.transform.position += step;
			FixedStep();
		}

		/// <summary>Runs frames until a fixed step has passed.</summary>
		static private void FixedStep()
		{
			// The loop waits for fixedTime to move past its value at the start, so at least one
			// physics update has run.
			float from = Time.fixedTime;
			GameRun.StepUntil(() => Time.fixedTime > from, 10);
		}
	}
}
