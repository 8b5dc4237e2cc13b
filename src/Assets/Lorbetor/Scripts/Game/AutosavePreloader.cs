/*
 * Loads the current scene's autosaved robot during scene preloading and moves legacy autosave
 * files to the newer autosave location first. PreloadController runs it with priority 99, so on
 * the sorted path it comes after the preloaders with priorities 102 and 101. The load is skipped
 * for challenges tagged Challenge. The autosave path comes from the uncooked scene name. Progress
 * of the robot load is passed on to the controller's future, which always completes with true,
 * including when nothing was loaded.
 */
using System.Collections;
using UnityEngine;
using BeauUtil;
using BeauRoutine;
using System.IO;
using Cooking;

namespace Lorbetor {
	/// <summary>
	/// Loads autosaved robot files.
	/// </summary>
	public class AutosavePreloader : MonoBehaviour, IPreloader {
		[SerializeField] private RobotManager m_Manager = null;

		int IPreloader.preloadPriority => 99;

		Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
			return Future.CreateLinked<bool>(PreloadImpl, inHost);
		}

		private IEnumerator PreloadImpl(Future<bool> inFuture) {
			if (Singleton<RobotManager>.Exists) {
				// The uncooked name is used so that the cooked and uncooked versions of a scene
				// share one autosave path.
				string path = CookingUtil.GetUncookedPath(gameObject.scene.name);
				string newAutosavePath = IOUtil.GetSteamAutosavePath(path);
				string oldAutosavePath = IOUtil.GetAutosavePath(path);

				// Runs before the existence check, so a save that is still only at the old
				// location is moved and then found.
				CheckOldFiles(newAutosavePath, oldAutosavePath);
					
				if (File.Exists(newAutosavePath) && !Playspace.challengeManager.IsCurrentChallengeOfType(ChallengeTag.Challenge))
				{
					RobotMetadata metadata = null;

					// When Get returns true, the metadata arrives through the callback and the
					// routine waits until it is assigned. Otherwise the load goes ahead with null
					// metadata.
					if (m_Manager.metadataCache.Get(newAutosavePath, (m) => { metadata = m; })) {
						yield return Routine.WaitCondition(() => metadata != null);
					}
					Future<bool> robotFuture;

					// Sandbox loads take their two validation flags from the skipRobotValidation
					// setting. Every other challenge type passes false and true.
					if (Playspace.challengeManager.IsCurrentChallengeOfType(ChallengeTag.Sandbox))
					{
						robotFuture = m_Manager.Load(
							newAutosavePath,
							metadata,
							false,
							!GameSettings.properties.skipRobotValidation.Value,
							!GameSettings.properties.skipRobotValidation.Value);
					}
					else
                    {
						robotFuture = m_Manager.Load(
							newAutosavePath,
							metadata,
							false,
							false,
							true);
					}


					// The loop yields before each progress update, so the last reported value is
					// the one read after the robot future is done.
					while (!robotFuture.IsDone()) {
						yield return null;
						inFuture.SetProgress(robotFuture.GetProgress());
					}
				}
			}

			inFuture.Complete(true);
		}

		/// <summary>
		/// Moves the main autosave file and its meta and JSON companions, which share its base
		/// name, from the old location to the new one. Each move happens only when the old file
		/// exists and the new one does not, so an existing new file is never overwritten, and in
		/// that case the old copy is left in place.
		/// </summary>
		void CheckOldFiles(string inNewPath, string inOldPath)
		{
			string movePath = inNewPath;
			string oldPath = inOldPath;

			if (!Directory.Exists(IOUtil.SteamAutosavesDirectory))
			{
				Directory.CreateDirectory(IOUtil.SteamAutosavesDirectory);
			}

			if (File.Exists(oldPath) && !File.Exists(movePath))
			{
				File.Move(oldPath, movePath);
			}

			oldPath = Path.ChangeExtension(inOldPath, IOUtil.RobotMetaExt);
			movePath = Path.ChangeExtension(inNewPath, IOUtil.RobotMetaExt);
			if (File.Exists(oldPath) && !File.Exists(movePath))
			{
				File.Move(oldPath, movePath);
			}

			oldPath = Path.ChangeExtension(inOldPath, IOUtil.JSONExt);
			movePath = Path.ChangeExtension(inNewPath, IOUtil.JSONExt);
			if (File.Exists(oldPath) && !File.Exists(movePath))
			{
				File.Move(oldPath, movePath);
			}

			// The old autosave directory is deleted only when it has no files and no
			// subdirectories left.
			if (Directory.Exists(IOUtil.AutosavesDirectory) &&
				Directory.GetFiles(IOUtil.AutosavesDirectory).Length == 0 &&
				Directory.GetDirectories(IOUtil.AutosavesDirectory).Length == 0 )
            {
				Directory.Delete(IOUtil.AutosavesDirectory);
			}
		}
	}
}
