/*
 * Keeps the player's progression and tutorial data and writes both to two files in a Progression
 * folder under the persistent data path. Data is read once when the singleton wakes; a missing
 * file or one that cannot be read leaves fresh data. Challenge messages bring saved objectives and
 * results, and each is merged in, keeping only improvements for objectives, then written to disk.
 * The static helpers reach the data through the singleton, so they need it to exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Algebraic;
using BeauCast;
using BeauData;
using BeauUtil;
using Lorbetor.GameModes;
using Lorbetor.Progression;
using Lorbetor.Scripting;
using RuleScript.Data;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The player's progress through the campaigns, sandboxes and tutorials, kept in files under the data path.
    /// Records objectives as challenges report them, the results of each challenge, and the tutorials completed.
    /// </summary>
    [ResourcePrefab("Singletons/ProgressionManager")]
    public class ProgressionManager : Singleton<ProgressionManager>
    {
        private const string ProgressionFileName = "progression.dat";
        private const string TutorialsFileName = "tutorials.dat";

        #region Inspector

        [SerializeField] private ProgressionConfig m_ProgressionConfig = null;

        #endregion // Inspector

        private ProgressionData m_Data;
        private TutorialProgressionData m_Tutorials;

        /// <summary>
        /// Progress through the campaigns and sandboxes.
        /// </summary>
        public ProgressionData data
        {
            get { return m_Data; }
        }

        /// <summary>
        /// The campaigns and sandboxes of the game.
        /// </summary>
        public ProgressionConfig progressionConfig
        {
            get { return m_ProgressionConfig; }
        }

        static private string directory
        {
            get { return Path.Combine(Application.persistentDataPath, "Progression"); }
        }

        #region Unity Events

        protected override void Awake()
        {
            base.Awake();
            // A duplicate instance stops here, so only the singleton loads data and registers
            // handlers.
            if (!ReferenceEquals(Singleton<ProgressionManager>.I, this))
                return;

            Load();

            Messenger.Require(this)
                .Register<Tuple<RSObjective, Sum<ChallengeSceneParameter, SandboxSceneParameter>>>(ChallengeManager.Message.SaveObjective, OnSaveObjective)
                .Register<Tuple<ObjectiveResults, Sum<ChallengeSceneParameter, SandboxSceneParameter>>>(ChallengeManager.Message.SaveChallengeResults, OnSaveChallengeResults)
                .Register<Sum<ChallengeSceneParameter, SandboxSceneParameter>>(ChallengeManager.Message.UpdateObjectiveProgress, OnUpdateObjectiveProgress)
                .Register<TutorialController.Message.EndArgs>(TutorialController.Message.Ended, OnTutorialEnded);
        }

        private void OnApplicationQuit()
        {
            Save();
        }

        #endregion // Unity Events

        #region Static

        /// <summary>
        /// If the tutorial has been completed.
        /// </summary>
        static public bool IsTutorialComplete(Guid inTutorialId)
        {
            // Reads the loaded tutorial data, so it needs the singleton to have woken.
            return I.m_Tutorials.IsTutorialComplete(inTutorialId);
        }

        /// <summary>
        /// Marks the bit of a completed objective as collected (seen on the challenge select screen).
        /// </summary>
        static public void CollectBit(Guid inCampaignId, Guid inChallengeId, RSEntityId inObjectiveId, bool inbSecret)
        {
            ProgressionManager mgr = I;
            // The bit is saved on disk at once. The secret flag is not passed on.
            mgr.m_Data.CollectBit(inCampaignId, inChallengeId, inObjectiveId);
            mgr.Save();
        }

        /// <summary>
        /// Marks every sandbox objective incomplete again.
        /// </summary>
        static public void ResetSandbox()
        {
            ProgressionManager mgr = I;
            mgr.m_Data.ResetSandbox();
            mgr.Save();
        }

        /// <summary>
        /// Forgets the completed tutorials, so that they play again.
        /// </summary>
        static public void ResetTutorial()
        {
            ProgressionManager mgr = I;
            mgr.m_Tutorials.Clear();
            mgr.Save();
        }

        #endregion // Static

        #region Files

        private void Load()
        {
            m_Data = new ProgressionData();
            m_Tutorials = new TutorialProgressionData();

            string progressionPath = Path.Combine(directory, ProgressionFileName);
            // A missing file leaves the new empty data. A file that cannot be read is logged and
            // its data replaced with empty data.
            if (File.Exists(progressionPath) && !Serializer.ReadFile(ref m_Data, progressionPath))
            {
                Debug.LogWarningFormat("[ProgressionManager] Unable to read progress from '{0}'", progressionPath);
                m_Data = new ProgressionData();
            }

            string tutorialsPath = Path.Combine(directory, TutorialsFileName);
            if (File.Exists(tutorialsPath) && !Serializer.ReadFile(ref m_Tutorials, tutorialsPath))
            {
                Debug.LogWarningFormat("[ProgressionManager] Unable to read tutorials from '{0}'", tutorialsPath);
                m_Tutorials = new TutorialProgressionData();
            }
        }

        /// <summary>
        /// Writes the progress to its files.
        /// </summary>
        public void Save()
        {
            // The folder is created before writing; CreateDirectory does nothing if it already
            // exists.
            Directory.CreateDirectory(directory);
            Serializer.WriteFile(m_Data, Path.Combine(directory, ProgressionFileName));
            Serializer.WriteFile(m_Tutorials, Path.Combine(directory, TutorialsFileName));
        }

        #endregion // Files

        #region Handlers

        private void OnSaveObjective(Tuple<RSObjective, Sum<ChallengeSceneParameter, SandboxSceneParameter>> inArgs)
        {
            RSObjective objective = inArgs.Item1;
            if (!objective)
                return;

            // Objectives are stored by their progress data, built from the live objective before
            // the scene is matched.
            ObjectiveProgressData progress = new ObjectiveProgressData(objective);
            inArgs.Item2.Match(
                (challenge) =>
                {
                    // Only objectives the challenge's metadata lists are kept, for the reason
                    // noted at Lists.
                    if (challenge.campaign == null || challenge.challenge == null || !Lists(challenge.challenge, progress.id))
                        return;
                    IEnumerable<ObjectiveProgressData> saved;
                    m_Data.GetObjectiveData(challenge.campaign.id, challenge.challenge.id, out saved);
                    // Improves may swap progress for a copy that keeps the saved bit-collected
                    // flag, and that copy is what gets stored.
                    if (Improves(saved, progress, out progress))
                        m_Data.UpdateChallengeState(challenge.campaign.id, challenge.challenge.id, progress);
                },
                (sandbox) =>
                {
                    if (sandbox.challengeMetadata == null)
                        return;
                    SaveSandboxObjective(sandbox.challengeMetadata.id, progress);
                });
            // Written to disk after every message, even when nothing changed.
            Save();
        }

        private void OnSaveChallengeResults(Tuple<ObjectiveResults, Sum<ChallengeSceneParameter, SandboxSceneParameter>> inArgs)
        {
            ObjectiveResults results = inArgs.Item1;
            inArgs.Item2.Match(
                (challenge) =>
                {
                    if (challenge.campaign == null || challenge.challenge == null)
                        return;

                    // Objectives missing from the challenge metadata are skipped, as in
                    // OnSaveObjective.
                    List<ObjectiveProgressData> objectives = new List<ObjectiveProgressData>();
                    if (results.objectives != null)
                    {
                        for (int i = 0; i < results.objectives.Length; ++i)
                        {
                            if (results.objectives[i] && Lists(challenge.challenge, results.objectives[i].Entity.Id))
                                objectives.Add(new ObjectiveProgressData(results.objectives[i]));
                        }
                    }

                    List<ExtraChallengeData> extras = new List<ExtraChallengeData>();
                    foreach (IGameModeData mode in results.gameModes)
                        extras.Add(new ExtraChallengeData(mode.customData, mode.metadata.key));

                    // The score is computed from the campaign's score data and stored along with
                    // the objectives and game-mode extras.
                    int score = results.DoCalculations(challenge.campaign.scoreData).totalScore;
                    m_Data.MaxChallengeState(challenge.campaign.id, challenge.challenge.id, objectives, extras, score);
                },
                (sandbox) =>
                {
                    // In a sandbox, every objective is saved without a metadata filter, and no
                    // score or extras are stored.
                    if (sandbox.challengeMetadata == null || results.objectives == null)
                        return;
                    for (int i = 0; i < results.objectives.Length; ++i)
                    {
                        if (results.objectives[i])
                            SaveSandboxObjective(sandbox.challengeMetadata.id, new ObjectiveProgressData(results.objectives[i]));
                    }
                });
            Save();
        }

        /// <summary>
        /// A challenge's progress keeps the objectives its metadata lists: a level that several challenges play records the others too.
        /// </summary>
        static private bool Lists(ChallengeMetadata inChallenge, RSEntityId inObjectiveId)
        {
            foreach (IChallengeObjectiveMetadata objective in inChallenge.objectives)
            {
                if (objective.id == inObjectiveId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only writes the current data to disk; the parameter is not used.
        /// </summary>
        private void OnUpdateObjectiveProgress(Sum<ChallengeSceneParameter, SandboxSceneParameter> inParam)
        {
            Save();
        }

        private void OnTutorialEnded(TutorialController.Message.EndArgs inArgs)
        {
            // An aborted tutorial is not marked complete, so it plays again.
            if (inArgs.mode != TutorialController.EndMode.Abort)
            {
                m_Tutorials.MarkTutorialCompleted(inArgs.tutorialId);
                Save();
            }
        }

        #endregion // Handlers

        /// <summary>
        /// Saves a sandbox objective's progress where it improves on the saved one.
        /// </summary>
        private void SaveSandboxObjective(Guid inChallengeId, ObjectiveProgressData inProgress)
        {
            IEnumerable<ObjectiveProgressData> saved;
            m_Data.GetSandboxObjectiveData(inChallengeId, out saved);
            if (Improves(saved, inProgress, out inProgress))
                m_Data.UpdateSandboxChallengeState(inChallengeId, inProgress);
        }

        /// <summary>
        /// If the objective's new progress is better than the saved one (a higher rank, or now complete);
        /// keeps the bit collected if it was.
        /// </summary>
        static private bool Improves(IEnumerable<ObjectiveProgressData> inSaved, ObjectiveProgressData inProgress, out ObjectiveProgressData outProgress)
        {
            // Unless a saved entry says otherwise, the new progress is returned unchanged.
            outProgress = inProgress;
            if (inSaved == null)
                return true;

            foreach (ObjectiveProgressData saved in inSaved)
            {
                if (saved.id != inProgress.id)
                    continue;

                // Returns false when the rank is not higher and completion is not newly reached.
                // For example, saved rank 2 complete against new rank 2 complete returns false.
                // New rank 3 returns true and carries the saved bit flag. Saved rank 1 incomplete
                // against new rank 1 complete also returns true.
                if (inProgress.rank <= saved.rank && (!inProgress.IsComplete || saved.IsComplete))
                    return false;
                outProgress = new ObjectiveProgressData(inProgress, saved.bitCollected);
                return true;
            }
            // An objective with no saved entry counts as an improvement.
            return true;
        }
    }
}
