/*
 * Two checks drive the game loop: one goes live in the sandbox, calls Enter with Secret and Ball,
 * and steps until the secret objective completes; the other steps a challenge at its build phase,
 * then the sandbox, asserting no exception was logged.
 */
using Lorbetor.Scripting;
using UnityEngine;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	/// <summary>Jobs that rest on what the engine computes from the scene: trigger volumes, and a clean load of the playable scenes.</summary>
	public class WorldQueryTests
	{
		[Fact]
		public void BallPushedIntoTheSandboxSecretCompletesTheSecretObjective()
		{
			LiveRig.OpenSandbox();
			GoLive();
			// The objective must start incomplete, so a pass at the next step can only follow the
			// Enter call.
			Assert.False(GameObject.Find("SecretObjective").GetComponent<RSObjective>().IsComplete());

			Enter("Secret", "Ball");
			GameRun.StepUntil(() => GameObject.Find("SecretObjective").GetComponent<RSObjective>().IsComplete(), 60);
		}

		[Fact]
		public void LoadingTheSandboxOrAChallengeLogsNoException()
		{
			OpenChallenges();
			PlayToBuildPhase(FirstDelivery);
			StandIn.Step(10);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);

			LiveRig.OpenSandbox();
			StandIn.Step(10);
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
		}
	}
}
