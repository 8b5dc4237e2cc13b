/*
 * Static helpers that set up games for player tests and feed them input. Workshop and Players boot
 * to the main menu, reset the settings and enter the sandbox; HeadsetToMainMenu boots with the
 * headset variable set. The other helpers set Input.mousePosition, keys and the wheel through
 * StandIn and step frames after each change so the game reads it. Point and OnScreen map world
 * points to the screen, Drag and DragHandle build on them, and the fallback-hand helpers set how
 * far along the mouse's ray a hand is.
 */
using BeauRoutine;
using Lorbetor.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>
	/// Reaches the players from the game's start (the sandbox, or the headset's main menu), and drives them with the mouse and keys.
	/// </summary>
	static public class PlayerRun
	{
		/// <summary>The players on the desktop, in the sandbox played from the main menu; the settings are a fresh install's.</summary>
		static public PlayerManager Players()
		{
			Workshop();
			return Object.FindObjectOfType<PlayerManager>();
		}

		/// <summary>The sandbox with the players in it, played from the main menu on the desktop.</summary>
		static public RobotManager Workshop()
		{
			GameRun.BootToMainMenu();
			GameSettings.ResetAll();
			return BuildRun.Enter();
		}

		/// <summary>
		/// The game started with a headset plugged in (the XR stand-in's setting, read once as the game starts: the loaded
		/// device, OpenVR's unless named), up to the main menu, with a fresh install's settings.
		/// </summary>
		static public void HeadsetToMainMenu(string inDevice = "OpenVR")
		{
			System.Environment.SetEnvironmentVariable(UnityEngine.XR.XRSettings.HeadsetVariable, inDevice);
			try
			{
				GameRun.BootToMainMenu();
			}
			finally
			{
				// Cleared in finally so later boots start without a headset even when this one
				// throws.
				System.Environment.SetEnvironmentVariable(UnityEngine.XR.XRSettings.HeadsetVariable, null);
			}
			GameSettings.ResetAll();
		}

		/// <summary>
		/// The fallback rig's mouse hand reaches the given point: the mouse over it, and the hand as far along the mouse's ray
		/// as the camera's physics raycaster puts it on what is there; the hand hovers what it touches.
		/// </summary>
		static public void Touch(FallbackHand inHand, Vector3 inAt)
		{
			Camera cam = inHand.fallbackCamera;
			Input.mousePosition = cam.WorldToScreenPoint(inAt);
			// The distance counts from the ray's origin, not from the camera's position, so it
			// matches how far along the mouse's ray the point lies.
			inHand.interactorDistance = Vector3.Distance(cam.ScreenPointToRay(Input.mousePosition).origin, inAt);
			inHand.transform.position = inAt;
			StandIn.Step(2);
		}

		/// <summary>
		/// Two blocks snapped into one robot by the desktop player, the first at the given point; returns their build joint.
		/// They are taken from the inventory and one is dragged onto the other.
		/// </summary>
		static public BuildJoint TwoJoinedBlocks(Vector3 inAt = default(Vector3))
		{
			Part a = BuildRun.Place("Block", inAt + new Vector3(0, 1, 0));
			Part b = BuildRun.Place("Block", inAt + new Vector3(-0.5f, 1, 3));
			BuildRun.Drag(b, 0, a, 1);
			// Waits up to 60 frames for the snap to finish and both blocks to share a robot; its
			// first build joint is then returned.
			GameRun.StepUntil(() => !RobotManager.I.isProcessing && a.robot == b.robot, 60);
			return a.robot.buildJoints[0];
		}

		/// <summary>Presses a key for one frame, then releases it.</summary>
		static public void Tap(KeyCode inKey)
		{
			StandIn.PressKey(inKey);
			StandIn.Step();
			StandIn.ReleaseKey(inKey);
			// A step after both the press and the release puts them on separate frames, so the key
			// reads as down for exactly one frame.
			StandIn.Step();
		}

		/// <summary>
		/// A held part's snap zone brought onto another's: the fixed steps run until their triggers meet and the snap
		/// preview shows, and its zones meet the zone they lie on.
		/// </summary>
		static public void TouchZones(SnapZoneBase inHeld, SnapZoneBase inTarget)
		{
			// The preview on either robot ends the wait, at most 10 steps; two more frames follow.
			GameRun.StepUntil(() => inTarget.part.robot.previewActive || inHeld.part.robot.previewActive, 10);
			StandIn.Step(2);
		}

		/// <summary>Where the point shows on the desktop player's screen.</summary>
		static public Vector3 OnScreen(DesktopPlayer inPlayer, Vector3 inAt)
		{
			Vector3 screen = inPlayer.cameraController.camera.WorldToScreenPoint(inAt);
			return new Vector3(screen.x, screen.y, 0);
		}

		/// <summary>The mouse over the point in the desktop player's view: the hand hovers what its raycast finds there.</summary>
		static public void Point(DesktopPlayer inPlayer, Vector3 inAt)
		{
			Input.mousePosition = OnScreen(inPlayer, inAt);
			StandIn.Step();
		}

		/// <summary>
		/// The mouse over a spot of the object that the player sees: its middle, else a spot nearer one of its corners,
		/// the first where the hand hovers it (or a piece of it).
		/// </summary>
		static public void Point(DesktopPlayer inPlayer, Interactable inTarget)
		{
			Bounds bounds = new Bounds(inTarget.transform.position, Vector3.zero);
			foreach (Collider collider in inTarget.GetComponentsInChildren<Collider>())
				if (!collider.isTrigger)
					bounds.Encapsulate(collider.bounds);
			// Corner -1 aims at the centre and always runs; each later turn first checks the
			// hover, so the loop stops at the first spot that hovers the target, or after all
			// eight corners.
			for (int corner = -1; corner < 8 && (corner < 0 || !Hovers(inPlayer.hand, inTarget)); corner++)
			{
				// Bits 0, 1 and 2 of the corner pick the sign on x, y and z: corner 5, binary 101,
				// aims at (+1,-1,+1), and the spot is 60 percent of the way from the centre toward
				// that corner.
				Vector3 toCorner = new Vector3((corner & 1) != 0 ? 1 : -1, (corner & 2) != 0 ? 1 : -1, (corner & 4) != 0 ? 1 : -1);
				Point(inPlayer, bounds.center + (corner < 0 ? Vector3.zero : Vector3.Scale(bounds.extents, toCorner) * 0.6f));
			}
		}

		static private bool Hovers(Hand inHand, Interactable inTarget)
		{
			// IsChildOf also holds for the target's own transform, so hovering the target itself
			// counts.
			return inHand.hoveringInteractable != null && inHand.hoveringInteractable.transform.IsChildOf(inTarget.transform);
		}

		/// <summary>
		/// The desktop player drags with the left button from one point of the screen to another: the mouse over the
		/// first, the button down, the mouse just past the drag threshold, then on to the end in the given number of
		/// moves, the button up.
		/// </summary>
		static public void Drag(Vector3 inFrom, Vector3 inTo, int inMoves = 1)
		{
			Input.mousePosition = inFrom;
			StandIn.Step();
			StandIn.PressKey(KeyCode.Mouse0);
			StandIn.Step();
			// A first move of 12 along the drag's direction, before the steps toward the end.
			Input.mousePosition += (inTo - inFrom).normalized * 12;
			StandIn.Step();
			for (int i = 1; i <= inMoves; i++)
			{
				// Move i goes i/inMoves of the way: with 3 moves the mouse stops at a third, two
				// thirds and the end; with 0 moves it stays just past the start.
				Input.mousePosition = Vector3.Lerp(inFrom, inTo, (float) i / inMoves);
				StandIn.Step();
			}
			StandIn.Step();
			StandIn.ReleaseKey(KeyCode.Mouse0);
			StandIn.Step(2);
		}

		/// <summary>The desktop player drags a gizmo handle: the mouse over the handle, dragged to where the handle is to go.</summary>
		static public void DragHandle(DesktopPlayer inPlayer, Transform inHandle, Vector3 inMove)
		{
			Vector3 from = inHandle.GetComponentInChildren<Collider>().transform.position;
			Drag(OnScreen(inPlayer, from), OnScreen(inPlayer, from + inMove));
		}

		/// <summary>
		/// Carries what the desktop hand holds to the point: the mouse over it, and the wheel turned with Shift held to bring
		/// it to the point's depth (the hand's depth counts from where the mouse's ray starts, on the camera's near plane).
		/// </summary>
		static public void Carry(DesktopPlayer inPlayer, Vector3 inTo)
		{
			Point(inPlayer, inTo);
			Camera cam = inPlayer.cameraController.camera;
			Vector3 from = cam.ScreenPointToRay(Input.mousePosition).origin;
			StandIn.PressKey(KeyCode.LeftShift);
			// Wheel turns to take the hand from its current distance to the target's depth along
			// the camera's forward, 4 units per turn: a depth of 10 with the hand at 6 gives 1.
			Input.mouseScrollDelta = new Vector2(0, (Vector3.Dot(inTo - from, cam.transform.forward) - inPlayer.hand.interactionDistance) / 4);
			StandIn.Step();
			Input.mouseScrollDelta = Vector2.zero;
			StandIn.ReleaseKey(KeyCode.LeftShift);
			StandIn.Step();
		}

		/// <summary>
		/// Carries a fallback hand that holds something to the given point: the mouse over the point, and one turn of
		/// the wheel that sets how far along the mouse's ray the hand is.
		/// </summary>
		static public void MoveFallbackHand(FallbackHand inHand, Vector3 inTo)
		{
			Camera cam = inHand.fallbackCamera;
			Input.mousePosition = cam.WorldToScreenPoint(inTo);
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			float from = inHand.interactorDistance;
			float to = Vector3.Distance(ray.origin, inTo);
			// The divisor is half the square of the current distance, clamped to 0.001 to 1: from
			// 2 to 3 the divisor is 1 and one turn is made; from 0.5 to 1 the divisor is 0.125, so
			// 4 turns.
			Input.mouseScrollDelta = new Vector2(0, (to - from) / Mathf.Clamp(from * from * 0.5f, 0.001f, 1f));
			StandIn.Step();
			Input.mouseScrollDelta = Vector2.zero;
			StandIn.Step();
		}

		/// <summary>
		/// A mouse drag over the object with the given button: the mouse over its middle, the button down, the mouse moved by
		/// the delta (the check given runs then, while the button is held), the button up.
		/// </summary>
		static public void Drag(GameObject inTarget, PointerEventData.InputButton inButton, Vector2 inDelta, System.Action inWhileHeld = null)
		{
			// In KeyCode, Mouse0, Mouse1 and Mouse2 follow the order of InputButton's Left, Right
			// and Middle, so the addition gives the matching mouse key.
			KeyCode key = KeyCode.Mouse0 + (int) inButton;
			Vector2 from = BuildRun.ScreenPoint(inTarget.transform);
			Input.mousePosition = from;
			StandIn.Step();
			StandIn.PressKey(key);
			StandIn.Step();
			Input.mousePosition = from + inDelta;
			StandIn.Step();
			inWhileHeld?.Invoke();
			StandIn.ReleaseKey(key);
			StandIn.Step();
		}
	}
}
