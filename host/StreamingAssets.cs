using System.IO;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The game's StreamingAssets folder, as a build installs it under the data path: the default robot preview
	/// (shown for a robot saved without one) is a blank placeholder.
	/// </summary>
	static public class StreamingAssets
	{
		static public void Install()
		{
			string robots = Path.Combine(Application.streamingAssetsPath, "Robots");
			Directory.CreateDirectory(robots);
			string preview = Path.Combine(robots, "Default_robot_preview.png");
			if (!File.Exists(preview))
				File.WriteAllBytes(preview, new Texture2D(4, 4).EncodeToPNG());
		}
	}
}
