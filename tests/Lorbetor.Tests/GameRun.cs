/*
 * Boots the game the way the host does, each time in a fresh data folder, and steps frames until a
 * condition holds or a frame limit runs out.
 */
using System;
using System.IO;
using Lorbetor.Host;
using UnityEngine;
using Xunit;

// The stand-in engine is one process-wide engine: tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorbetor.Tests
{
	/// <summary>Starts the game as the host does, in a data folder of the test's own, and runs frames.</summary>
	static public class GameRun
	{
		static public string NewDataRoot()
		{
			// A new GUID per call gives every boot its own folder, so data saved by one test is
			// never read by the next.
			string root = Path.Combine(Path.GetTempPath(), "lorbetor-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			return root;
		}

		static public void Boot() { Game.Boot(NewDataRoot()); }

		/// <summary>Runs frames until the condition holds; fails after the given number of frames.</summary>
		static public void StepUntil(Func<bool> condition, int maxFrames = 60 * 60)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return;
				StandIn.Step();
			}
			// The condition is checked once more after the last frame, giving it maxFrames + 1
			// tries; the default is 3600 frames.
			Assert.True(condition(), "condition not reached after " + maxFrames + " frames");
		}

		static public void BootToMainMenu()
		{
			Boot();
			StepUntil(Game.AtMainMenu);
		}
	}
}
