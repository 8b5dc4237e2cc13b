using System.Collections.Generic;
using Lorbetor.Host;
using UnityEngine;

namespace Lorbetor.Tests
{
	/// <summary>Opens the workshop scene from the main menu and builds robots in it as the snap tools do.</summary>
	static public class LiveRig
	{
		static public void OpenWorkshop()
		{
			GameRun.BootToMainMenu();
			StandIn.RegisterScene(Scenes.WorkshopScenePath, Scenes.For(Scenes.WorkshopScenePath));
			SceneLoader.I.LoadScene(new DefaultFromEditorParameter(), Scenes.WorkshopScenePath);
			GameRun.StepUntil(() => SceneLoader.I.loadingIndex == -1 && Object.FindObjectOfType<Playspace>() != null);
		}

		static public int Hash(string inPartId)
		{
			return InventoryManager.I.partsDatabase.FindLeaf((m) => m.id == inPartId, true).data.hashId;
		}

		/// <summary>A new robot of one part, placed at the given position.</summary>
		static public Part Spawn(string inPartId, Vector3 inPosition)
		{
			Robot robot = RobotManager.I.SpawnRobot();
			robot.transform.position = inPosition;
			return robot.SpawnPart(Hash(inPartId));
		}

		/// <summary>Snaps the robot of part B onto the robot of part A, joining the given snap zones as a dropped part would be.</summary>
		static public Robot Snap(Part inA, int inSnapA, Part inB, int inSnapB, JointType inType, JointRelationship inRelationship)
		{
			Robot robot = inA.robot;
			Bounds face = new Bounds(Vector3.zero, new Vector3(1, 1, 0));
			robot.Merge(inB.robot, new List<BuildJoint.Config>() {
				new BuildJoint.Config(inA.snapZones[inSnapA], face, inB.snapZones[inSnapB], face, inType, inRelationship)
			});
			return robot;
		}

		/// <summary>Binds a key of the keyboard transmitter to a signal of the given parts, as the controls tab does.</summary>
		static public void Bind(KeyCode inKey, int inSignal, params Part[] inParts)
		{
			RobotManager.I.transmitterManager.SetSignals(TransmitterID.Keyboard, (int) inKey, inSignal, MultiBool.True, inParts, false);
		}

		/// <summary>Turns on the keyboard transmitter, as its toggle in the transmitter bar does with the desktop hand's keyboard.</summary>
		static public Transmitter TurnOnKeyboard()
		{
			Transmitter transmitter = RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard);
			transmitter.Activate(new GameObject("Keyboard").AddComponent<KeyboardDevice>(), null);
			return transmitter;
		}

		/// <summary>Holds a key for a few frames.</summary>
		static public void Hold(KeyCode inKey)
		{
			StandIn.PressKey(inKey);
			StandIn.Step(3);
		}

		static public void Release(KeyCode inKey)
		{
			StandIn.ReleaseKey(inKey);
			StandIn.Step(3);
		}

		/// <summary>Goes live (or back) as the play and stop buttons do, and waits for the change to finish.</summary>
		static public void SetLive(bool inLive)
		{
			Object.FindObjectOfType<SetLiveMode>().SetMode(inLive);
			GameRun.StepUntil(() => Playspace.liveMode == inLive, 120);
			StandIn.Step(3);
		}
	}
}
