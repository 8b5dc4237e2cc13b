/*
 * Keeps the Steam user as static state. Before the first scene loads, StartWithGame asks
 * Steamworks to start and, when it does, passes the user's id and persona name to Initialize. The
 * initialized flag gates every getter, so without Steam the id reads 0, the folder name is empty
 * and cloud deletion does nothing. The cloud is handled as plain files under a Cloud folder of the
 * profile directory.
 */
using System.IO;

namespace Lorbetor {
	/// <summary>
	/// The game's link to Steam: the user, their folder name and their cloud files.
	/// Steam is initialised only when its client runs; until then the game uses local files only
	/// (no user id, no profile folder, nothing in the cloud).
	/// </summary>
	static public class SteamManager {
		/// <summary>
		/// Cloud folder of the saved robots.
		/// </summary>
		public const string k_RemoteRobotPath = "Robots/";

		/// <summary>
		/// Cloud folder of the rule-script save data.
		/// </summary>
		public const string k_RemoteRSSystemPath = "RSSystem/";

		/// <summary>
		/// If Steam is running and its user is known.
		/// </summary>
		static public bool initialized { get; private set; }

		/// <summary>
		/// Kept even while initialized is false (after Initialize with id 0); the getters hide them
		/// then.
		/// </summary>
		static private ulong s_UserID;
		static private string s_UserName;

		/// <summary>
		/// Steam starts with the game, when its client runs.
		/// </summary>
		[UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
		static private void StartWithGame() {
			// When Init fails nothing is set and initialized stays false, which leaves the game on
			// local files; Initialize can still be called later.
			if (Steamworks.SteamAPI.Init()) {
				Initialize(Steamworks.SteamUser.GetSteamID().m_SteamID, Steamworks.SteamFriends.GetPersonaName());
			}
		}

		/// <summary>
		/// Called once Steam's client answers, with its user.
		/// </summary>
		static public void Initialize(ulong inUserID, string inUserName) {
			s_UserID = inUserID;
			s_UserName = inUserName;
			// A zero id counts as no user: Initialize(0, name) stores the name but leaves every
			// getter answering as if Steam were absent.
			initialized = inUserID != 0;
		}

		/// <summary>
		/// Forgets the Steam user (Steam shut down).
		/// </summary>
		static public void Shutdown() {
			initialized = false;
			s_UserID = 0;
			s_UserName = null;
		}

		/// <summary>
		/// Steam id of the user, or 0 without Steam.
		/// </summary>
		static public ulong GetUserID() {
			return initialized ? s_UserID : 0;
		}

		/// <summary>
		/// Name of the user's folder, or empty without Steam.
		/// </summary>
		static public string GetUserFolderName() {
			if (!initialized)
				return string.Empty;
			// A missing persona name falls back to the id in decimal, so id 42 with an empty name
			// gives the folder "42".
			return string.IsNullOrEmpty(s_UserName) ? s_UserID.ToString() : s_UserName;
		}

		/// <summary>
		/// Deletes a file from the user's cloud storage. Returns if a file was deleted.
		/// </summary>
		static public bool DeleteFileFromCloud(string inRemotePath) {
			if (!initialized || string.IsNullOrEmpty(inRemotePath))
				return false;

			// A cloud path such as k_RemoteRobotPath + "a.bin" maps to the profile directory +
			// "/Cloud/Robots/a.bin".
			string path = CloudDirectory + "/" + inRemotePath;
			if (!File.Exists(path))
				return false;
			// An IO error from File.Delete propagates to the caller instead of returning false.
			File.Delete(path);
			return true;
		}

		/// <summary>
		/// Where the cloud files of the user are mirrored on this machine.
		/// </summary>
		static public string CloudDirectory {
			// Rebuilt on every read, so it follows IOUtil.ProfileDirectory as it is at that
			// moment.
			get { return IOUtil.ProfileDirectory + "/Cloud"; }
		}
	}
}
