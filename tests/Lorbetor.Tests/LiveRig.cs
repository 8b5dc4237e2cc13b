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
			BuildRun.Workshop();
		}

		static public Part Spawn(string inPartId, Vector3 inPosition)
		{
			return BuildRun.Spawn(inPartId, inPosition);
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

		/// <summary>The build screen's controls tab, live-input list and battery meter, loaded as the screen's prefab.</summary>
		static public GameObject OpenBuildScreen()
		{
			return Object.Instantiate(StandIn.CreatePrefab("BuildScreen", (go) =>
			{
				go.AddComponent<RectTransform>();
				Scenes.BuildControlsTab(go.transform);
				Scenes.BuildLiveInputList(go.transform);
				Scenes.BuildPowerUI(go.transform);
			}));
		}

		/// <summary>Clicks a button.</summary>
		static public void Click(Component inButton)
		{
			inButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StandIn.Step();
		}

		/// <summary>Turns a toggle on, as a click does.</summary>
		static public void Check(Component inToggle)
		{
			inToggle.GetComponent<UnityEngine.UI.Toggle>().isOn = true;
			StandIn.Step();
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
