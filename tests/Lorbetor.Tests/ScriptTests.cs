using System.IO;
using System.Linq;
using robocode;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class ScriptTests
	{
		/// <summary>A motor turning a wheel, with a microcontroller and an accelerometer welded on.</summary>
		static private Robot BuildScriptedCar(out Part outMicrocontroller, out Part outMotor, out Part outSensor)
		{
			outMotor = LiveRig.Spawn("DCMotor", Vector3.zero);
			Robot robot = LiveRig.Snap(outMotor, 0, LiveRig.Spawn("Block", Vector3.right), 1, JointType.Motor, JointRelationship.Perpendicular);
			outMicrocontroller = LiveRig.Spawn("Microcontroller", Vector3.up);
			LiveRig.Snap(outMotor, 2, outMicrocontroller, 3, JointType.Weld, JointRelationship.Side);
			outSensor = LiveRig.Spawn("Accelerometer", Vector3.forward);
			LiveRig.Snap(outMotor, 4, outSensor, 5, JointType.Weld, JointRelationship.Side);
			ScriptRig.PutDown(outMotor);
			return outMotor.robot;
		}

		private const string DriveScript =
@"import lorbetor

motor = lorbetor.port(1)
sensor = lorbetor.port(2)
done = False
while not lorbetor.is_quitting():
    signal = lorbetor.signal()
    acceleration = sensor.readout('acceleration')
    if signal > 0 and acceleration is not None and not done:
        motor.set_signal(0, signal / 2)
        print('signal', signal, 'up', round(acceleration.y, 1))
        done = True
    lorbetor.sleep()
";

		[Fact]
		public void ScriptFromTemplateReadsSignalAndSensorDrivesMotorAndPrints()
		{
			BuildRun.Workshop();
			try
			{
				Robot robot = BuildScriptedCar(out Part micro, out Part motor, out Part sensor);

				string path = ScriptRig.NewScript(ScriptRig.ShowProperties(micro), micro, "drive");
				Assert.Equal(ScriptingRuntime.I.config.templateContents, File.ReadAllText(path));
				File.WriteAllText(path, DriveScript);
				robot.SetPartLink(micro.runtimeId, 1, motor.runtimeId);
				robot.SetPartLink(micro.runtimeId, 2, sensor.runtimeId);
				LiveRig.Bind(KeyCode.UpArrow, 0, micro);
				ScriptRig.OpenConsole();

				LiveRig.SetLive(true);
				LiveRig.TurnOnKeyboard();
				ConfigurableJoint axle = robot.buildJoints.First((j) => j.jointType == JointType.Motor).liveJoint;
				StandIn.PressKey(KeyCode.UpArrow);
				ScriptRig.StepUntil(() => ScriptRig.ConsoleText().Contains("signal 1.0 up 9.8") && axle.targetAngularVelocity.x != 0);

				Assert.Equal(90 * Mathf.Deg2Rad, Mathf.Abs(axle.targetAngularVelocity.x), 3);
			}
			finally
			{
				ScriptingRuntime.I.ForceQuitAllScripts();
			}
		}
	}
}
