using System.IO;
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// Where the game keeps its files under the player's data folder.
	/// </summary>
	static public class IOUtil {
		/// <summary>
		/// Folder of the robots saved automatically.
		/// </summary>
		static public string AutosavesDirectory {
			get { return Path.Combine(Application.persistentDataPath, "Autosaves"); }
		}

		/// <summary>
		/// Deletes every autosaved robot.
		/// </summary>
		static public void DeleteAutosavesDirectory() {
			if (Directory.Exists(AutosavesDirectory))
				Directory.Delete(AutosavesDirectory, true);
		}
	}
}
