/*
 * Test helpers for the levels with people. Park and Stage boot to the main menu, load a cooked
 * scene and return a human found by object name. The other helpers place a claw, switch live mode,
 * read the claw's palm, break a joint as the physics engine would, and read whether a global
 * penalty is on. Every lookup goes by object name, so a renamed scene object fails here first.
 */
using System.Linq;
using Lorbetor.Host;
using Lorbetor.Humans;
using Lorbetor.Penalty;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>Opens the levels with people (host/Scenes.Humans.cs) from the main menu, and plays the physics engine's part where the humans need it.</summary>
	static public class HumanRun
	{
		static public HumanAdultController Park(string inHuman)
		{
			GameRun.BootToMainMenu();
			PropsRun.Load("HumanPark_Cooked");
			// GameObject.Find returns null for a missing or inactive name, so a wrong name throws
			// at GetComponent here rather than later in the test.
			return GameObject.Find(inHuman).GetComponent<HumanAdultController>();
		}

		static public HumanAdultController Stage(string inHuman)
		{
			GameRun.BootToMainMenu();
			PropsRun.Load("HumanStage_Cooked");
			return GameObject.Find(inHuman).GetComponent<HumanAdultController>();
		}

		static public T Entity<T>(string inName) where T : Component
		{
			return GameObject.Find(inName).GetComponent<T>();
		}

		/// <summary>Goes live (or back) with the desktop screen's play and stop buttons.</summary>
		static public void SetLive(bool inLive)
		{
			PropsRun.SetLive(inLive);
		}

		/// <summary>A claw robot taken from the inventory to the point; in live mode its palm, fingers are RoBits.</summary>
		static public MultiPart Claw(Vector3 inPosition)
		{
			return (MultiPart) BuildRun.Place("Claw", inPosition);
		}

		/// <summary>The collider of the claw's palm (its biggest RoBit in live mode).</summary>
		static public Collider Palm(MultiPart inClaw)
		{
			// subparts[0] is taken as the palm, and GetComponentInChildren returns the first
			// collider on it or below it.
			return inClaw.subparts[0].GetComponentInChildren<Collider>();
		}

		/// <summary>The physics engine breaks the joint under a force past its limit: it sends OnJointBreak to the joint's object, then destroys the joint.</summary>
		static public void BreakJoint(Joint inJoint)
		{
			// The joint's own breakForce goes with the message as the force of the break. Destroy
			// only takes effect at the end of the frame, so handlers still see the joint, and the
			// step lets the destruction happen before the caller asserts.
			StandIn.Raise(inJoint.gameObject, "OnJointBreak", inJoint.breakForce);
			Object.Destroy(inJoint);
			StandIn.Step();
		}

		static public bool PenaltyActive(GlobalPenalty inPenalty)
		{
			// First throws when the list has no entry for the penalty; the entry's data id is the
			// key PenaltyManager is asked about.
			PenaltyData data = Resources.Load<GlobalPenaltyList>("Penalty/GlobalPenaltyList").data.First((d) => d.key == inPenalty).data;
			return Object.FindObjectOfType<PenaltyManager>().PenaltyIsActive(data.id);
		}
	}
}
