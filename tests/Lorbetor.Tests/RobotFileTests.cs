using System.IO;
using System.Linq;
using Lorbetor.Host;
using Lorbetor.Materials;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class RobotFileTests
	{
		/// <summary>
		/// A block with a motor, another block and a paintable beam snapped on; the block and motor grouped,
		/// a part link from the side block to the motor, a hand transmitter, the motor bound to a key, the beam painted.
		/// </summary>
		static private Robot BuildRobot(out Part outMotor, out Part outBeam)
		{
			RobotManager manager = RobotManager.I;
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			Part block = BuildRun.Spawn("Block", new Vector3(0, 1, 0));
			Part motor = BuildRun.Spawn("DCMotor", new Vector3(2, 1, 0));
			Part side = BuildRun.Spawn("Block", new Vector3(-2, 1, 0));
			Part beam = BuildRun.Spawn("Beam", new Vector3(0, 3, 0));
			BuildRun.Snap(hand, motor, 1, block, 0);
			BuildRun.Snap(hand, side, 0, block, 1);
			Robot robot = BuildRun.Snap(hand, beam, 2, block, 2);

			manager.partSelection.Set(new[] { block, motor });
			manager.partSelection.Group();
			robot.SetPartLink(side.runtimeId, 1, motor.runtimeId);
			manager.transmitterManager.AddTransmitter(TransmitterCategory.Left);
			manager.transmitterManager.SetSignals(TransmitterID.Keyboard, (int) KeyCode.UpArrow, 0, MultiBool.True, new[] { motor }, false);
			beam.material.OverrideColor(LorbetorMaterial.SlotName(1), Color.red);
			beam.material.SyncChanges();
			outMotor = motor;
			outBeam = beam;
			return robot;
		}

		static private void Save(string inPath, string inName)
		{
			bool? saved = null;
			RobotManager.I.Save(inPath, inName, null, (data, meta) => saved = data && meta, null);
			GameRun.StepUntil(() => saved != null, 120);
			Assert.True(saved);
		}

		[Fact]
		public void SavedRobotLoadsBackEqual()
		{
			RobotManager manager = BuildRun.Workshop();
			BuildRobot(out Part motor, out Part beam);
			string path = IOUtil.GetRobotPath("Rover");
			Save(path, "Rover");

			var loading = manager.Load(path, null);
			GameRun.StepUntil(() => loading.IsDone(), 300);

			Assert.True(loading.IsComplete());
			Robot robot = Assert.Single(manager.robots);
			Assert.Same(robot, manager.buildRobot);
			Assert.Equal("Rover", manager.buildRobotName);
			Assert.Equal(new[] { "Block", "DCMotor", "Block", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			Assert.Equal(new[] { JointType.Motor, JointType.Weld, JointType.Weld }, robot.buildJoints.Select((j) => j.jointType));
			Assert.Equal(new[] { robot.parts[0], robot.parts[1] }, Assert.Single(robot.groups).parts.OrderBy(robot.parts.IndexOf));
			Assert.True(robot.TryGetPartLink(robot.parts[2].runtimeId, out var links));
			Assert.Equal(robot.parts[1].runtimeId, links[1]);
			Assert.Single(manager.transmitterManager.transmitters);
			Assert.Equal(TransmitterID.Keyboard, Assert.Single(robot.parts[1].controllable.data.signals).transmitterID);
			Assert.Equal(Color.red, robot.parts[3].material.GetColor(1));

			string again = IOUtil.GetRobotPath("Rover2");
			Save(again, "Rover2");
			Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(again));
		}

		[Fact]
		public void BuildIsAutosavedOnLeavingAndComesBackOnReturn()
		{
			BuildRun.Workshop();
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			Part block = BuildRun.Place(hand, "Block", new Vector3(0, 1, 0));
			BuildRun.Drag(hand, BuildRun.Spawn("Beam", new Vector3(-3, 1, 0)), 1, block, 1);

			BeauCast.Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_LoadMainMenu);
			GameRun.StepUntil(Game.AtMainMenu);
			Assert.True(File.Exists(IOUtil.GetSteamAutosavePath("Workshop")));

			RobotManager manager = BuildRun.Enter();
			Robot robot = manager.buildRobot;
			Assert.NotNull(robot);
			Assert.Equal(new[] { "Block", "Beam" }, robot.parts.Select((p) => p.metadata.id));
			Assert.True(Assert.Single(robot.buildJoints).IsPartConnected(robot.parts[1]));
		}
	}
}
