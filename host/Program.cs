using System;
using System.IO;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>`dotnet run --project host`: starts the game from its first scene and runs frames until the main menu is up, or until the game quits.</summary>
	static public class Program
	{
		private const int MaxFrames = 60 * 120;

		static public int Main(string[] args)
		{
			Game.Boot(Path.Combine(AppContext.BaseDirectory, "data"));
			return Run();
		}

		/// <summary>Runs the frame loop of the started game: ends 0 when the game quits or its main menu is up, 1 if neither comes.</summary>
		static public int Run()
		{
			for (int frame = 0; frame < MaxFrames; frame++)
			{
				if (StandIn.QuitRequested)
				{
					Debug.Log("[Host] The game quit");
					return 0;
				}
				StandIn.Step();
				if (Game.AtMainMenu())
				{
					Debug.Log("[Host] Main menu is up after " + Time.frameCount + " frames");
					return 0;
				}
			}
			Debug.LogError("[Host] The main menu did not come up");
			return 1;
		}
	}
}
