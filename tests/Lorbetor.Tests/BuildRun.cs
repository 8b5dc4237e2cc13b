using Lorbetor.Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>
	/// Opens the workshop scene (a bare build space) from the main menu, and plays the physics engine's part
	/// where building needs it: the trigger messages of snap zones that touch.
	/// </summary>
	static public class BuildRun
	{
		static public RobotManager Workshop()
		{
			GameRun.BootToMainMenu();
			StandIn.RegisterScene(Scenes.WorkshopScenePath, Scenes.For(Scenes.WorkshopScenePath));
			SceneLoader.I.LoadScene(new SandboxSceneParameter(Resources.Load<ChallengeMetadata>("Challenges/Workshop")), Scenes.WorkshopScenePath);
			GameRun.StepUntil(() => SceneManager.GetActiveScene().path == Scenes.WorkshopScenePath && SceneLoader.I.loadingIndex == -1);
			StandIn.Step(5);
			return RobotManager.I;
		}

		/// <summary>A new robot holding one part, as a part button spawns it.</summary>
		static public Part Spawn(string inPartId, Vector3 inPosition)
		{
			Robot robot = RobotManager.I.SpawnRobot();
			robot.transform.position = inPosition;
			return robot.SpawnPart(InventoryMetadata.HashOf(inPartId));
		}

		/// <summary>Two colliders start to overlap: each gets OnTriggerEnter with the other.</summary>
		static public void Touch(Collider inA, Collider inB)
		{
			StandIn.Raise(inA.gameObject, "OnTriggerEnter", inB);
			StandIn.Raise(inB.gameObject, "OnTriggerEnter", inA);
		}

		/// <summary>The hand brings the held part onto the target, as Bring does, and lets go: the robots snap together.</summary>
		static public Robot Snap(Hand inHand, Part inHeld, int inHeldZone, Part inTarget, int inTargetZone)
		{
			Bring(inHand, inHeld, inHeldZone, inTarget, inTargetZone);
			inHand.DetachObject(inHeld.robot.gameObject);
			StandIn.Step(3);
			return inTarget.robot;
		}

		/// <summary>
		/// The hand grabs the held part's robot and brings its zone onto the target's zone: the zones touch,
		/// the snap preview shows up and the target zone enters the preview's zone triggers.
		/// </summary>
		static public SnapPreview Bring(Hand inHand, Part inHeld, int inHeldZone, Part inTarget, int inTargetZone)
		{
			inHeld.attachThrowable.ForceAttach(inHand);
			SnapZoneBase held = inHeld.snapZones[inHeldZone], target = inTarget.snapZones[inTargetZone];
			Robot robot = inHeld.robot;
			robot.transform.position += target.cachedTransform.position - held.cachedTransform.position;
			Touch(held.boxCollider, target.boxCollider);
			StandIn.Step(2);

			Robot ghosted = inTarget.robot.previewActive ? inTarget.robot : robot;
			if (!ghosted.previewActive)
				return null;
			SnapPreview preview = ghosted.GetPreview();
			Collider other = (ghosted == robot ? target : held).boxCollider;
			foreach (SnapZonePreview zone in preview.GetComponentsInChildren<SnapZonePreview>(true))
				StandIn.Raise(zone.gameObject, "OnTriggerEnter", other);
			StandIn.Step(2);
			return preview;
		}
	}
}
