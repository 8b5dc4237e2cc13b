using System.Linq;
using UnityEngine;
using UnityEngine.XR;

namespace Lorbetor.Tests
{
	/// <summary>
	/// The VR player's hands moved and pressed through the XR stand-in's controllers, as a player holding them would.
	/// </summary>
	static public class VRRun
	{
		/// <summary>The sandbox with a headset (OpenVR's unless named) and its two controllers: the VR player on the VR rig; its right hand.</summary>
		static public VRHand Sandbox(string inDevice = "OpenVR")
		{
			// The headset is brought in first and building entered after it, so the hand returned
			// below is one of the VR rig's.
			PlayerRun.HeadsetToMainMenu(inDevice);
			BuildRun.Enter();
			return Hand(Handedness.Right);
		}

		/// <summary>
		/// The hands array is indexed by the Handedness value cast to int, so its order follows
		/// that enum; the cast to VRHand throws if that slot holds another hand type.
		/// </summary>
		static public VRHand Hand(Handedness inSide)
		{
			return (VRHand) PlayerManager.vrPlayer.hands[(int) inSide];
		}

		static public XRController Controller(VRHandBase inHand)
		{
			return StandIn.Controller(inHand.handedness == Handedness.Left);
		}

		/// <summary>The controller carried until the hand is at the point, still pointing where it did.</summary>
		static public void Reach(VRHandBase inHand, Vector3 inAt, int inFrames = 2)
		{
			// The controller's position is local to the hand's parent, so the world point is
			// brought into that space; rotation is not touched, so the hand keeps its aim while
			// the stepped frames let the rig follow.
			Controller(inHand).position = inHand.transform.parent.InverseTransformPoint(inAt);
			StandIn.Step(inFrames);
		}

		/// <summary>The controllers carried together by the same way, and held there a few frames.</summary>
		static public void Move(Vector3 inBy, params VRHandBase[] inHands)
		{
			// Each target is the hand's current world position plus the offset, converted per hand
			// because each has its own parent. All hands are written before one shared step, so
			// they move in the same frames: hands at x 0 and x 1 moved by (0,0,1) end at (0,0,1)
			// and (1,0,1).
			foreach (VRHandBase hand in inHands)
				Controller(hand).position = hand.transform.parent.InverseTransformPoint(hand.transform.position + inBy);
			StandIn.Step(4);
		}

		/// <summary>Both grips squeezed (or let go).</summary>
		static public void Grips(bool inSqueezed)
		{
			// Both grips are set in one assignment, to 1 or to 0 with nothing in between.
			StandIn.Controller(true).grip = StandIn.Controller(false).grip = inSqueezed ? 1 : 0;
			StandIn.Step(4);
		}

		/// <summary>The controller turned where it is until its laser (the hand's forward) points at the point.</summary>
		static public void PointAt(VRHandBase inHand, Vector3 inAt, int inFrames = 2)
		{
			Transform space = inHand.transform.parent;
			// The world direction from the hand to the point is turned into parent space and made
			// a look rotation, so the hand's forward axis, its laser, faces the point while its
			// position stays put.
			Controller(inHand).rotation = Quaternion.LookRotation(space.InverseTransformDirection(inAt - inHand.transform.position));
			StandIn.Step(inFrames);
		}

		/// <summary>The trigger pulled all the way (or let go).</summary>
		static public void Trigger(VRHandBase inHand, bool inPulled, int inFrames = 2)
		{
			// The trigger only ever takes its end values, 1 for pulled and 0 for let go.
			Controller(inHand).trigger = inPulled ? 1 : 0;
			StandIn.Step(inFrames);
		}

		/// <summary>The trigger pulled for a frame, then let go.</summary>
		static public void Click(VRHandBase inHand)
		{
			// Each half steps its own two frames, so the press and the release fall on different
			// frames and the UI sees a whole click.
			Trigger(inHand, true);
			Trigger(inHand, false);
		}

		/// <summary>Button 1 (the primary button) pressed for a frame, then let go.</summary>
		static public void Button1(VRHandBase inHand)
		{
			// The button is down for exactly one stepped frame and up for the next, so it reads as
			// a single press.
			Controller(inHand).primaryButton = true;
			StandIn.Step();
			Controller(inHand).primaryButton = false;
			StandIn.Step();
		}

		/// <summary>Button 1 turns the hand's laser on or off, as asked.</summary>
		static public void Laser(VRHandBase inHand, bool inOn)
		{
			// Button 1 toggles the laser, so it is pressed only when the state differs; a press on
			// an already matching laser would flip it the wrong way. A frame is stepped either
			// way.
			if (inHand.UI.laserPointer.isOn != inOn)
				Button1(inHand);
			StandIn.Step();
		}

		/// <summary>
		/// The laser pointed at a control of the tablet (or of another of the VR player's panels), at its middle or at the given
		/// part of its width, and the trigger clicked.
		/// </summary>
		static public void Press(VRHandBase inHand, Transform inControl, float inAcross = 0.5f)
		{
			// The laser is put on before pointing, so the click lands on whatever the ray rests
			// on.
			Laser(inHand, true);
			PointAt(inHand, Across(inControl, inAcross));
			Click(inHand);
		}

		/// <summary>The point of a control at the given part of its width from its left edge, halfway up.</summary>
		static public Vector3 Across(Transform inControl, float inAcross)
		{
			// The cast needs a RectTransform and throws for a plain Transform. For a rect with
			// xMin -50 and width 100, a fraction of 0.75 gives local x 25, at the rect's vertical
			// centre and z 0, which is then taken into world space.
			Rect rect = ((RectTransform) inControl).rect;
			return inControl.TransformPoint(new Vector3(rect.xMin + rect.width * inAcross, rect.center.y, 0));
		}

		/// <summary>The hand's touch and trigger take the tablet's parts search field, with the laser off, and the text is typed into it.</summary>
		static public void Search(VRHandBase inHand, string inText)
		{
			// With the laser off the hand works by touch: it is moved onto the search field, the
			// click focuses it, and the text is typed with a newline after it.
			Laser(inHand, false);
			Reach(inHand, PlayerManager.vrPlayer.tablet.partsUI.transform.Find("Filter/Search").position);
			Click(inHand);
			BuildRun.Keys(inText + "\n");
		}

		/// <summary>
		/// A part taken from the tablet's parts page: the laser on its button and the trigger held take a new robot of it where
		/// the button is, which the hand holds (the trigger still held).
		/// </summary>
		static public Part TakeFromTablet(VRHandBase inHand, string inPartId)
		{
			// The trigger is left held, so the new part stays in the hand. The part returned is
			// the first part of the last robot in the manager's list, which the take is expected
			// to have just added; Last throws if there are no robots.
			Laser(inHand, true);
			PointAt(inHand, InventoryRun.Button(PlayerManager.vrPlayer.tablet.partsUI, inPartId).transform.position);
			Trigger(inHand, true);
			return RobotManager.I.robots.Last().parts[0];
		}

		/// <summary>
		/// A part taken from the tablet, carried to the point and let go there; the laser goes off and the hand back to where it was.
		/// </summary>
		static public Part Place(VRHandBase inHand, string inPartId, Vector3 inAt)
		{
			Vector3 start = inHand.transform.position;
			Part part = TakeFromTablet(inHand, inPartId);
			// The hand moves by the offset from part to hand, so the part, not the hand, lands on
			// the point: a part 0.2 in front of the hand along z, placed at z 4, sends the hand to
			// z 3.8.
			Reach(inHand, inAt + inHand.transform.position - part.transform.position);
			// Three frames after the release let the drop settle; the laser off and the hand back
			// at its start mean later calls begin from the same pose.
			Trigger(inHand, false, 3);
			Laser(inHand, false);
			Reach(inHand, start);
			return part;
		}

		/// <summary>The held part carried until its zone lies on the other's, and let go: the two join.</summary>
		static public void Snap(VRHandBase inHand, Part inHeld, int inHeldZone, Part inTarget, int inTargetZone)
		{
			// The hand moves by the gap between the two zones, so the held zone lands on the
			// target zone; TouchZones is then called on the pair before the trigger is let go over
			// three frames.
			Reach(inHand, inHand.transform.position + inTarget.snapZones[inTargetZone].cachedTransform.position - inHeld.snapZones[inHeldZone].cachedTransform.position);
			PlayerRun.TouchZones(inHeld.snapZones[inHeldZone], inTarget.snapZones[inTargetZone]);
			Trigger(inHand, false, 3);
		}

		/// <summary>Two blocks from the tablet, the second's left face snapped onto the first's right face; their build joint.</summary>
		static public BuildJoint TwoJoinedBlocks(VRHandBase inHand, Vector3 inAt)
		{
			Vector3 start = inHand.transform.position;
			Part a = Place(inHand, "Block", inAt);
			Part b = TakeFromTablet(inHand, "Block");
			// The second block's zone 0 goes onto the first block's zone 1, the left and right
			// faces of the summary.
			Snap(inHand, b, 0, a, 1);
			Laser(inHand, false);
			Reach(inHand, start);
			// Waits up to 60 frames for the manager to finish processing and both blocks to share
			// one robot, whose first build joint is then returned.
			GameRun.StepUntil(() => !RobotManager.I.isProcessing && a.robot == b.robot, 60);
			return a.robot.buildJoints[0];
		}

		/// <summary>The pad (or stick) pushed all the way one way for a frame, then let go.</summary>
		static public void Pad(VRHandBase inHand, Vector2 inWay)
		{
			// The push is held for two frames and zeroed for two, so it reads as one step in that
			// direction.
			Controller(inHand).pad = inWay;
			StandIn.Step(2);
			Controller(inHand).pad = Vector2.zero;
			StandIn.Step(2);
		}
	}
}
