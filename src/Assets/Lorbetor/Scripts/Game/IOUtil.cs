/*
 * Builds every save path of the game from a few root folders, and reads and writes serialized
 * objects at those paths. Player paths start from the data folder with its backslashes turned to
 * forward slashes. They add the Steam user's folder when there is one, then a fixed subfolder, so
 * every path built here joins its parts with "/". Robot, package, scene and script names pass
 * through ValidateFileName before they become path parts, and the unique-path helpers add " (n)"
 * until no file or folder is found. Saves run at once and report failure by returning false; loads
 * run as a routine one frame later and report through a future.
 */
using System;
using System.Collections;
using System.IO;
using BeauData;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// Where the game keeps its files, and reading and writing them.
	/// The player's files live under Application.persistentDataPath, in the folder of the Steam user when Steam runs;
	/// the files shipped with the game live under Application.streamingAssetsPath.
	/// </summary>
	static public class IOUtil {
		#region Extensions

		/// <summary>
		/// File extensions are kept without the leading dot; the path builders below add the dot.
		/// </summary>
		public const string RobotExt = "lorbetor";
		public const string RobotMetaExt = "meta";
		public const string JSONExt = "json";
		public const string PNGExt = "png";
		public const string PaintThemeExt = "theme";
		public const string PackageExt = "lorbetorpkg";

		#endregion // Extensions

		#region Directories

		/// <summary>
		/// The player's data folder, with forward slashes.
		/// </summary>
		static public string PersistentDirectory {
			// Turning backslashes into forward slashes lets the "/" joins in the other folder
			// properties give a single separator style on every platform.
			get { return Application.persistentDataPath.Replace('\\', '/'); }
		}

		/// <summary>
		/// Folder of the Steam user under the data folder ("/name"), or empty when Steam is not running.
		/// </summary>
		static public string ProfileNameDirectory {
			get {
				// When Steam is not running, GetUserFolderName is never called, and the profile
				// falls back to the bare data folder.
				string folder = SteamManager.initialized ? SteamManager.GetUserFolderName() : null;
				// The name loses any characters a file name may not hold, and it gets a leading
				// slash so ProfileDirectory can append it without adding a separator of its own.
				return string.IsNullOrEmpty(folder) ? string.Empty : "/" + ValidateFileName(folder);
			}
		}

		/// <summary>
		/// The player's folder: the data folder, or the Steam user's folder in it.
		/// </summary>
		static public string ProfileDirectory {
			get { return PersistentDirectory + ProfileNameDirectory; }
		}

		/// <summary>
		/// Folder of the robots saved automatically, before Steam profiles.
		/// </summary>
		static public string AutosavesDirectory {
			// This path is built with Path.Combine on the raw data folder, so it can hold
			// backslashes; GetAutosavePath turns them into forward slashes.
			get { return Path.Combine(Application.persistentDataPath, "Autosaves"); }
		}

		/// <summary>
		/// Folder of the robots saved automatically.
		/// </summary>
		static public string SteamAutosavesDirectory {
			get { return ProfileDirectory + "/Autosaves"; }
		}

		/// <summary>
		/// Folder of the player's robots before Steam profiles.
		/// </summary>
		static public string OldRobotsDirectory {
			get { return PersistentDirectory + "/Robots"; }
		}

		/// <summary>
		/// Folder of the player's robots: one folder per robot, named like it.
		/// </summary>
		static public string SteamRobotsDirectory {
			get { return ProfileDirectory + "/Robots"; }
		}

		/// <summary>
		/// Folder of the robots downloaded from the workshop: one folder per workshop item id.
		/// </summary>
		static public string WorkshopDownloadDirectory {
			get { return ProfileDirectory + "/Workshop"; }
		}

		/// <summary>
		/// Folder of the player's robot scripts.
		/// </summary>
		static public string ScriptsDirectory {
			get { return ProfileDirectory + "/Scripts"; }
		}

		/// <summary>
		/// Folder of exported robot packages.
		/// </summary>
		static public string PackagesDirectory {
			get { return ProfileDirectory + "/Packages"; }
		}

		/// <summary>
		/// Folder of the player's saved paint themes.
		/// </summary>
		static public string PaintThemeDirectory {
			get { return ProfileDirectory + "/PaintThemes"; }
		}

		/// <summary>
		/// Folder of the robots shipped with the game.
		/// </summary>
		static public string PrebuiltRobotsDirectory {
			// Shipped files come from the streaming assets folder, not the profile folder, so they
			// are the same for every profile.
			get { return Application.streamingAssetsPath.Replace('\\', '/') + "/Robots"; }
		}

		/// <summary>
		/// Folder of the robots shipped with the robot-repair challenges (ChallengeMetadata's m_preloadedRobotNameOption).
		/// </summary>
		static public string LorbetorRepairRobotsDirectory {
			get { return PrebuiltRobotsDirectory + "/LorbetorRepair"; }
		}

		/// <summary>
		/// Deletes every autosaved robot.
		/// </summary>
		static public void DeleteAutosavesDirectory() {
			// Each folder is checked first because Directory.Delete throws when the folder is
			// missing. Without Steam, ProfileDirectory is the data folder, so both properties name
			// the same folder, and the second check finds it already gone.
			if (Directory.Exists(AutosavesDirectory))
				Directory.Delete(AutosavesDirectory, true);
			if (Directory.Exists(SteamAutosavesDirectory))
				Directory.Delete(SteamAutosavesDirectory, true);
		}

		#endregion // Directories

		#region Paths

		/// <summary>
		/// Path of the player's robot with the given name.
		/// </summary>
		static public string GetRobotPath(string inName) {
			// The name is validated once and used twice, because the folder and the file share it:
			// "Bolt" gives ".../Robots/Bolt/Bolt.lorbetor".
			string name = ValidateFileName(inName);
			return SteamRobotsDirectory + "/" + name + "/" + name + "." + RobotExt;
		}

		/// <summary>
		/// Path of the exported package of the robot with the given name.
		/// </summary>
		static public string GetPackagePath(string inRobotName) {
			return PackagesDirectory + "/" + ValidateFileName(inRobotName) + "." + PackageExt;
		}

		/// <summary>
		/// Path of the old autosave of the given scene.
		/// </summary>
		static public string GetAutosavePath(string inScenePath) {
			// This uses the same file name rule as GetSteamAutosavePath, but under the folder used
			// before Steam profiles.
			return AutosavesDirectory.Replace('\\', '/') + "/" + SceneFileName(inScenePath) + "." + RobotExt;
		}

		/// <summary>
		/// Path of the autosave of the given scene.
		/// </summary>
		static public string GetSteamAutosavePath(string inScenePath) {
			return SteamAutosavesDirectory + "/" + SceneFileName(inScenePath) + "." + RobotExt;
		}

		static private string SceneFileName(string inScenePath) {
			// A null or empty scene path gives "Scene". Otherwise the folders and the extension
			// are dropped, so "Assets/Scenes/Lab.unity" gives "Lab".
			string name = string.IsNullOrEmpty(inScenePath) ? "Scene" : Path.GetFileNameWithoutExtension(inScenePath);
			return ValidateFileName(name);
		}

		/// <summary>
		/// Path of the saved paint theme with the given file name.
		/// </summary>
		static public string GetPaintThemePath(string inName) {
			return PaintThemeDirectory + "/" + inName + "." + PaintThemeExt;
		}

		/// <summary>
		/// If a paint theme with the given file name is saved.
		/// </summary>
		static public bool PaintThemePathExists(string inName) {
			return File.Exists(GetPaintThemePath(inName));
		}

		/// <summary>
		/// Path of the player's script with the given name; the relative path is relative to the scripts folder.
		/// </summary>
		static public string GetScriptPath(string inName, string inFileExt, out string outRelativePath) {
			// The extension may come with or without its dot: "txt" and ".txt" both give ".txt",
			// and null or empty adds no extension.
			string ext = string.IsNullOrEmpty(inFileExt) ? string.Empty : "." + inFileExt.TrimStart('.');
			// The relative path is only the validated name plus the extension; the full path just
			// puts the scripts folder in front of it.
			outRelativePath = ValidateFileName(inName) + ext;
			return ScriptsDirectory + "/" + outRelativePath;
		}

		/// <summary>
		/// If the player has a script with the given name.
		/// </summary>
		static public bool ScriptPathExists(string inName, string inFileExt, out string outPath, out string outRelativePath) {
			outPath = GetScriptPath(inName, inFileExt, out outRelativePath);
			return File.Exists(outPath);
		}

		/// <summary>
		/// If two paths name the same file or folder.
		/// </summary>
		static public bool PathEquivalent(string inPathA, string inPathB) {
			// Two empty or null paths count as equal, and an empty path never equals a non-empty
			// one.
			if (string.IsNullOrEmpty(inPathA) || string.IsNullOrEmpty(inPathB))
				return string.IsNullOrEmpty(inPathA) && string.IsNullOrEmpty(inPathB);

			string a = NormalizePath(inPathA);
			string b = NormalizePath(inPathB);
			// Case is ignored where the separator is a backslash, as on Windows, and case counts
			// everywhere else.
			StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return string.Equals(a, b, comparison);
		}

		static private string NormalizePath(string inPath) {
			string full;
			try {
				// GetFullPath resolves relative parts such as ".." against the current folder. It
				// throws on malformed paths, and those paths are then compared as given.
				full = Path.GetFullPath(inPath);
			} catch (Exception) {
				full = inPath;
			}
			// Unifying the slashes and dropping trailing ones makes "a\b\" and "a/b" compare
			// equal.
			return full.Replace('\\', '/').TrimEnd('/');
		}

		/// <summary>
		/// The name without the characters a file name may not hold.
		/// </summary>
		static public string ValidateFileName(string inName) {
			if (inName == null)
				return null;

			// GetInvalidFileNameChars depends on the platform (on Unix it holds only '/' and the
			// null char), so the characters Windows forbids are also removed by hand.
			char[] invalid = Path.GetInvalidFileNameChars();
			System.Text.StringBuilder builder = new System.Text.StringBuilder(inName.Length);
			for (int i = 0; i < inName.Length; ++i) {
				char c = inName[i];
				if (Array.IndexOf(invalid, c) >= 0 || c == '/' || c == '\\' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|')
					continue;
				builder.Append(c);
			}
			// Whitespace is trimmed after the removal, so " My:Robot? " gives "MyRobot". A name
			// made only of removed characters gives an empty string.
			return builder.ToString().Trim();
		}

		/// <summary>
		/// The path, or if a file is there, the path with the first free number: "name (1).ext".
		/// </summary>
		static public string GetUniqueFilePath(string inPath) {
			// When nothing is at the path, it is returned unchanged, slashes included.
			if (!File.Exists(inPath))
				return inPath;

			string directory = Path.GetDirectoryName(inPath);
			string name = Path.GetFileNameWithoutExtension(inPath);
			string ext = Path.GetExtension(inPath);
			// The loop counts up from 1 until a name is free. With "Bot.lorbetor" and "Bot
			// (1).lorbetor" present, "Bot.lorbetor" gives "Bot (2).lorbetor". The loop has no
			// upper bound.
			for (int i = 1; ; ++i) {
				string path = CombineKeepingSlashes(directory, name + " (" + i + ")" + ext);
				if (!File.Exists(path))
					return path;
			}
		}

		/// <summary>
		/// The path, or if a folder is there, the path with the first free number: "name (1)".
		/// </summary>
		static public string GetUniqueDirectoryPath(string inPath) {
			// Trailing slashes are trimmed first; otherwise GetFileName would return an empty name
			// for "Robots/Bot/".
			string trimmed = inPath.TrimEnd('/', '\\');
			if (!Directory.Exists(trimmed))
				return inPath;

			string directory = Path.GetDirectoryName(trimmed);
			string name = Path.GetFileName(trimmed);
			for (int i = 1; ; ++i) {
				string path = CombineKeepingSlashes(directory, name + " (" + i + ")");
				if (!Directory.Exists(path))
					return path;
			}
		}

		static private string CombineKeepingSlashes(string inDirectory, string inName) {
			// A bare name with no folder stays bare instead of gaining a leading "/".
			if (string.IsNullOrEmpty(inDirectory))
				return inName;
			return inDirectory.Replace('\\', '/') + "/" + inName;
		}

		#endregion // Paths

		#region Data

		/// <summary>
		/// Writes the object to the file, making its folder. Returns if it was written.
		/// </summary>
		static public bool SaveData<T>(T inData, string inPath, Serializer.Format inFormat, OutputOptions inOptions = OutputOptions.None) where T : ISerializedObject {
			try {
				// The folder is created before writing, so a save into a folder that does not
				// exist yet can still succeed.
				string directory = Path.GetDirectoryName(inPath);
				if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
					Directory.CreateDirectory(directory);
				// Any exception, whether from creating the folder or from writing, is logged and
				// turned into false, so callers only need to check the result.
				return Serializer.WriteFile(inData, inPath, inOptions, inFormat, null);
			} catch (Exception e) {
				Debug.LogError("[IOUtil] Unable to save " + inPath + ": " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Reads the object from the file, over frames run by the host. The future fails if the file cannot be read.
		/// </summary>
		static public Future<T> LoadDataFuture<T>(MonoBehaviour inHost, string inPath, Serializer.Format format = Serializer.Format.AutoDetect) where T : ISerializedObject {
			Future<T> future = Future.Create<T>();
			Routine routine = inHost != null ? Routine.Start(inHost, LoadDataRoutine(future, inPath, format)) : Routine.Start(LoadDataRoutine(future, inPath, format));
			// Linking ties the future to the routine that does the read. The future is returned
			// before any reading happens.
			future.LinkTo(routine);
			return future;
		}

		static private IEnumerator LoadDataRoutine<T>(Future<T> ioFuture, string inPath, Serializer.Format inFormat) where T : ISerializedObject {
			// one frame later, as a load from disk would be
			yield return null;

			T data = default(T);
			bool success = false;
			try {
				// Success needs a non-empty path, an existing file, a read that reports success
				// and a non-null result. The checks short-circuit, so a missing file is never
				// opened.
				success = !string.IsNullOrEmpty(inPath) && File.Exists(inPath) && Serializer.ReadFile(ref data, inPath, inFormat, null) && data != null;
			} catch (Exception e) {
				Debug.LogError("[IOUtil] Unable to read " + inPath + ": " + e.Message);
				success = false;
			}

			// Exactly one of Complete or Fail is called, and only after the one-frame wait, so the
			// future never resolves during LoadDataFuture itself.
			if (success)
				ioFuture.Complete(data);
			else
				ioFuture.Fail();
		}

		#endregion // Data
	}
}
