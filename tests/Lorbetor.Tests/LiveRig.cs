using System.Collections.Generic;
using BeauRoutine;
using Lorbetor.Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>Opens the workshop scene from the main menu and builds robots in it as the snap tools do.</summary>
	static public class LiveRig
	{
		static public void OpenWorkshop()
		{
			OpenControlsSandbox();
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

		/// <summary>
		/// Turns on the keyboard transmitter with its toggle in the transmitter bar; in a scene without the desktop screen,
		/// with a keyboard input device, as the bar does with the desktop hand's.
		/// </summary>
		static public Transmitter TurnOnKeyboard()
		{
			Transmitter transmitter = RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard);
			if (PlayerManager.desktopPlayer != null && PlayerManager.desktopPlayer.UI.transmitterBar != null)
				TurnOn(transmitter);
			else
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

		public const string ControlsSandboxPath = "Assets/Scenes/ControlsSandbox.unity";

		/// <summary>
		/// Opens a sandbox with the players and the desktop screen's controls UI, waits for its preload, then activates
		/// the player as a challenge does; returns the desktop screen.
		/// </summary>
		static public DesktopUI OpenControlsSandbox()
		{
			GameRun.BootToMainMenu();
			GameSettings.ResetAll();
			StandIn.RegisterScene(ControlsSandboxPath, Scenes.BuildControlsSandbox);
			SceneManager.LoadScene(ControlsSandboxPath);
			GameRun.StepUntil(() => PreloadController.current != null && PreloadController.current.gameObject.scene.path == ControlsSandboxPath
				&& PreloadController.current.state == PreloadController.State.Loaded);
			Routine.Start(Object.FindObjectOfType<PlayerManager>(), PlayerManager.ActivatePlayer());
			GameRun.StepUntil(() => PlayerManager.activePlayer != null, 10);
			StandIn.Step();
			return PlayerManager.desktopPlayer.UI;
		}

		/// <summary>Turns on a transmitter with its toggle in the desktop screen's transmitter bar.</summary>
		static public void TurnOn(Transmitter inTransmitter)
		{
			Check(PlayerManager.desktopPlayer.UI.transmitterBar.FindItem(inTransmitter).toggle);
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
