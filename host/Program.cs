using System;
using System.IO;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>`dotnet run --project host`: starts the game from its first scene and runs frames until the main menu is up.</summary>
	static public class Program
	{
		private const int MaxFrames = 60 * 120;

		static public int Main(string[] args)
		{
			Game.Boot(Path.Combine(AppContext.BaseDirectory, "data"));
			for (int frame = 0; frame < MaxFrames && !StandIn.QuitRequested; frame++)
			{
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
