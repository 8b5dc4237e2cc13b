/*
 * Keeps a player's saved progress for campaign challenges and sandbox challenges, and merges new
 * play results into it. ProgressionData holds two maps keyed by Guid: campaigns, each a
 * CampaignProgressData with its own map of ChallengeProgressData, and sandbox challenges held
 * directly. Each challenge keeps a list of per-objective ObjectiveProgressData, a list of
 * per-game-mode ExtraChallengeData, a high score and a snapshot of that score. Most updates build
 * a new struct value and write it back under its key, while merges through MaxProgress keep the
 * best rank, completion and score seen. Every type writes itself through a versioned Serialize
 * method, and fields added later are read only from saves new enough to hold them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algebraic;
using BeauData;
using BeauPools;
using GuidUtil;
using Lorbetor.GameModes;
using Lorbetor.Scripting;
using RuleScript.Data;
using Serializable;
using UnityEngine;

namespace Lorbetor.Progression
{
    /// <summary>
    /// Per-campaign record: the campaign id and the progress of each challenge played in it, keyed
    /// by challenge Guid.
    /// </summary>
    [Serializable]
    public struct CampaignProgressData : ISerializedObject, ISerializedVersion
    {
        [SerializeField] private Guid m_Id;

        /// <summary>
        /// Challenge progress keyed by challenge Guid; every method that reads by key checks
        /// dict.ContainsKey first.
        /// </summary>
        private SerializableDictionary<SerializableGuid, ChallengeProgressData> m_Challenges;

        public ushort Version => 1;

        public IEnumerable<ChallengeProgressData> challenges => m_Challenges.dict.Values;

        public Guid id
        {
            get { return m_Id; }
        }

        public CampaignProgressData(Guid inId)
        {
            m_Id = inId;
            m_Challenges = new SerializableDictionary<SerializableGuid, ChallengeProgressData>();
        }

        /// <summary>
        /// Fills the map from a list; if two entries share an id the later one wins, since the
        /// indexer overwrites.
        /// </summary>
        public CampaignProgressData(Guid inId, List<ChallengeProgressData> inChallenges)
        {
            m_Id = inId;
            m_Challenges = new SerializableDictionary<SerializableGuid, ChallengeProgressData>();

            foreach (var challenge in inChallenges)
            {
                m_Challenges[challenge.id] = challenge;
            }
        }

        public CampaignProgressData(CampaignProgressData inOther)
        {
            m_Id = inOther.m_Id;
            m_Challenges = new SerializableDictionary<SerializableGuid, ChallengeProgressData>(inOther.m_Challenges);
        }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("id", ref m_Id);
            ioSerializer.Object("challenges", ref m_Challenges);
        }

        /// <summary>
        /// When the challenge is missing, data is default, so its objectives are null and outData
        /// is null alongside the false result.
        /// </summary>
        public bool GetObjectiveData(Guid inChallengeId, out IEnumerable<ObjectiveProgressData> outData)
        {
            ChallengeProgressData data;
            var ret = GetChallengeData(inChallengeId, out data);
            outData = data.objectives;
            return ret;
        }

        /// <summary>
        /// Only an existing challenge is reset, to an empty entry with no objectives, extras or
        /// scores; an unknown id adds nothing and returns false.
        /// </summary>
        public bool ClearChallengeData(Guid inChallengeId)
        {
            if (m_Challenges.dict.ContainsKey(inChallengeId))
            {
                m_Challenges[inChallengeId] = new ChallengeProgressData(inChallengeId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hands back a copy built with the copy constructor, so the caller gets new objective and
        /// extra lists, not the stored ones.
        /// </summary>
        public bool GetChallengeData(Guid inChallengeId, out ChallengeProgressData outData)
        {
            if (m_Challenges.dict.ContainsKey(inChallengeId))
            {
                outData = new ChallengeProgressData(m_Challenges[inChallengeId]);
                return true;
            }

            outData = default;
            return false;
        }

        /// <summary>
        /// Merges a finished play into the stored challenge: a new challenge is stored as given,
        /// and an existing one goes through ChallengeProgressData.MaxProgress with the merged value
        /// written back under the same key.
        /// </summary>
        public void MaxChallengeProgress(Guid inChallengeId,
            IEnumerable<ObjectiveProgressData> inObjectives, IEnumerable<ExtraChallengeData> inExtras, int highScore)
        {
            if (!m_Challenges.dict.ContainsKey(inChallengeId))
            {
                // if this is the first playthrough, set all extras to high score
                if (inExtras != null)
                    inExtras = inExtras.Select((a) =>
                    {
                        // Select is lazy, so this runs when the constructor below copies the
                        // extras into its list; ExtraChallengeData is a class, so the caller's own
                        // objects get their highScore flag set too.
                        a.highScore = true;
                        return a;
                    });
                // A first entry starts with a previous score of 0.
                m_Challenges[inChallengeId] =
                    new ChallengeProgressData(inChallengeId, inObjectives, inExtras, highScore, 0);
                return;
            }

            ChallengeProgressData outChallengeProgress;
            // MaxProgress works on a copy read from the map and returns the result through its out
            // parameter; the assignment on the next line is what stores it.
            m_Challenges[inChallengeId].MaxProgress(inObjectives, inExtras, highScore, out outChallengeProgress);
            m_Challenges[inChallengeId] = outChallengeProgress;
        }

        public void SetChallenge(Guid inChallengeId, ChallengeProgressData data)
        {
            m_Challenges[inChallengeId] = data;
        }

        /// <summary>
        /// Records one objective's state, creating an empty challenge entry first if needed, then
        /// replacing or appending that objective by id through UpdateObjective.
        /// </summary>
        public void AssignChallengeProgress(Guid inChallengeId, ObjectiveProgressData inObjective)
        {
            if (!m_Challenges.dict.ContainsKey(inChallengeId))
            {
                m_Challenges[inChallengeId] = new ChallengeProgressData(inChallengeId);
            }

            ChallengeProgressData data;
            m_Challenges[inChallengeId].UpdateObjective(inObjective, out data);
            m_Challenges[inChallengeId] = data;
        }

        /// <summary>
        /// None means the challenge has no entry; Some(0) means it has one but no completed
        /// non-secret objectives.
        /// </summary>
        public Option<int> CompletedNonSecretObjectives(Guid inChallengeId)
        {
            if (m_Challenges.dict.ContainsKey(inChallengeId))
            {
                var numberOfNonSecrects = m_Challenges[inChallengeId].CompletedNonSecretObjectives();
                return new Option<int>(numberOfNonSecrects);
            }

            return Option<int>.None;
        }

        /// <summary>
        /// Does nothing for an unknown challenge. The stored struct is read as a copy, but the copy
        /// shares its objective List with the stored entry, so the list edit in
        /// ChallengeProgressData.CollectBit reaches the stored entry.
        /// </summary>
        public void CollectBit(Guid inChallengeId, RSEntityId inObjectiveId)
        {
            if (m_Challenges.dict.ContainsKey(inChallengeId))
            {
                m_Challenges[inChallengeId].CollectBit(inObjectiveId);
            }
        }
    }

    /// <summary>
    /// Progress for one challenge: the state of each objective, per-game-mode extras, the best
    /// score and a score snapshot; saved as version 6.
    /// </summary>
    [Serializable]
    public struct ChallengeProgressData : ISerializedObject, ISerializedVersion
    {
        [SerializeField] private Guid m_Id;

        [SerializeField] private List<ObjectiveProgressData> m_Objectives;

        [SerializeField] private List<ExtraChallengeData> m_Extras;
        [SerializeField] private int m_HighScore;
        /// <summary>
        /// Holds the high score as it was when UpdatePreviousHighScore last ran, exposed as
        /// prevScore.
        /// </summary>
        [SerializeField] private int m_PreviousHighScoreAtChallengeSelect;

        public Guid id
        {
            get { return m_Id; }
        }

        public IEnumerable<ObjectiveProgressData> objectives
        {
            get { return m_Objectives; }
        }

        public IEnumerable<ExtraChallengeData> extras
        {
            get { return m_Extras; }
        }

        ushort ISerializedVersion.Version => 6;
        public int highScore => m_HighScore;
        public int prevScore => m_PreviousHighScoreAtChallengeSelect;

        /// <summary>
        /// Fields added after the first saved form are read only when the stored object version is
        /// high enough: extras from version 4, high score from 5, previous score from 6; older
        /// saves leave those fields untouched.
        /// </summary>
        void ISerializedObject.Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("id", ref m_Id);
            ioSerializer.ObjectArray("objectives", ref m_Objectives);
            // A missing or null objectives array becomes an empty list, so later enumeration needs
            // no null check.
            if (m_Objectives == null)
                m_Objectives = new List<ObjectiveProgressData>();

            if (ioSerializer.ObjectVersion > 3)
            {
                ioSerializer.ObjectArray("extras", ref m_Extras);
            }

            // Also covers saves older than version 4, where extras were never read.
            if (m_Extras == null)
            {
                m_Extras = new List<ExtraChallengeData>();
            }

            if (ioSerializer.ObjectVersion > 4)
            {
                ioSerializer.Serialize("high_score", ref m_HighScore);
            }

            if (ioSerializer.ObjectVersion > 5)
            {
                ioSerializer.Serialize("prev_score", ref m_PreviousHighScoreAtChallengeSelect);
            }
        }

        /// <summary>
        /// Empty entry used when a challenge is first touched or cleared.
        /// </summary>
        public ChallengeProgressData(Guid inId)
        {
            m_Id = inId;
            m_Objectives = new List<ObjectiveProgressData>();
            m_Extras = new List<ExtraChallengeData>();
            m_HighScore = 0;
            m_PreviousHighScoreAtChallengeSelect = 0;
        }

        /// <summary>
        /// Gives the copy its own List instances holding the same elements; null lists in the
        /// source become empty ones.
        /// </summary>
        public ChallengeProgressData(ChallengeProgressData inOther)
        {
            m_Id = inOther.m_Id;
            if (inOther.m_Objectives != null)
            {
                m_Objectives = new List<ObjectiveProgressData>(inOther.m_Objectives);
            }
            else
            {
                m_Objectives = new List<ObjectiveProgressData>();
            }

            if (inOther.m_Extras != null)
                m_Extras = new List<ExtraChallengeData>(inOther.m_Extras);
            else
                m_Extras = new List<ExtraChallengeData>();
            m_HighScore = inOther.m_HighScore;
            m_PreviousHighScoreAtChallengeSelect = inOther.m_PreviousHighScoreAtChallengeSelect;
        }

        /// <summary>
        /// Snapshots the current high score; prevScore then stays fixed while later merges raise
        /// highScore. Being a struct method, it changes only the value it is called on.
        /// </summary>
        internal void UpdatePreviousHighScore()
        {
            m_PreviousHighScoreAtChallengeSelect = highScore;
        }

        /// <summary>
        /// Copies both sequences into fresh lists, so lazy Select queries passed in are enumerated
        /// here exactly once; null sequences become empty lists.
        /// </summary>
        public ChallengeProgressData(Guid inId, IEnumerable<ObjectiveProgressData> inObjectives,
            IEnumerable<ExtraChallengeData> inExtras, int highScore, int prevScore)
        {
            m_Id = inId;

            if (inObjectives != null)
            {
                m_Objectives = new List<ObjectiveProgressData>(inObjectives);
            }
            else
            {
                m_Objectives = new List<ObjectiveProgressData>();
            }

            if (inExtras != null)
                m_Extras = new List<ExtraChallengeData>(inExtras);
            else
                m_Extras = new List<ExtraChallengeData>();

            m_HighScore = highScore;
            m_PreviousHighScoreAtChallengeSelect = prevScore;
        }


        /// <summary>
        /// Builds a new challenge value instead of editing this one: the objective list is copied,
        /// the entry with the same id is replaced or else appended, and id, extras and scores are
        /// carried over. Example: objectives [A, B] with an update for B give [A, B'], and an
        /// update for C gives [A, B, C].
        /// </summary>
        public void UpdateObjective(ObjectiveProgressData inObjective, out ChallengeProgressData outChallenge)
        {
            var newObjectives = new List<ObjectiveProgressData>(m_Objectives);
            int index = newObjectives.FindIndex((obj) => obj.id == inObjective.id);
            if (index == -1)
            {
                newObjectives.Add(inObjective);
            }
            else
            {
                newObjectives[index] = inObjective;
            }

            outChallenge = new ChallengeProgressData(m_Id, newObjectives, m_Extras, m_HighScore,
                m_PreviousHighScoreAtChallengeSelect);
        }

        /// <summary>
        /// Merges a new set of objective results and extras with the stored ones, keeping the
        /// better of each, and returns the result through the out parameter.
        /// </summary>
        public void MaxProgress(IEnumerable<ObjectiveProgressData> inObjectives,
            IEnumerable<ExtraChallengeData> inExtras, int highScore,
            out ChallengeProgressData outChallengeProgress)
        {
            // Indexes the stored objectives by id; ToDictionary needs these ids to be distinct,
            // which UpdateObjective keeps by replacing matches.
            var oldObjectives = objectives.ToDictionary(obj => obj.id);
            foreach (var newObjective in inObjectives)
            {
                // An objective seen for the first time is copied with the copy constructor's
                // default, so its bitCollected starts false.
                if (!oldObjectives.ContainsKey(newObjective.id))
                {
                    oldObjectives[newObjective.id] = new ObjectiveProgressData(newObjective);
                }
                else
                {
                    // The stored entry is kept when the new rank is not higher and the new result
                    // adds no completion. It is replaced when the rank rises, or when the new
                    // result is complete and the stored one is not. Example: equal ranks, stored
                    // incomplete, new complete: replaced.
                    if (newObjective.rank <= oldObjectives[newObjective.id].rank)
                    {
                        if (!newObjective.IsComplete || oldObjectives[newObjective.id].IsComplete)
                        {
                            continue;
                        }
                    }

                    // The replacement keeps the stored bitCollected flag, so a collected bit is
                    // not lost to a better run.
                    oldObjectives[newObjective.id] = new ObjectiveProgressData(newObjective,
                        oldObjectives[newObjective.id].bitCollected);
                }
            }

            // Extras are matched by game mode key and edited in m_Extras itself. An incoming extra
            // replaces the stored one only when its Order() is strictly lower, and a winning or
            // new extra is marked as a high score; a stored extra that is not beaten keeps the
            // flag it had.
            foreach (var newExtra in inExtras)
            {
                var index = m_Extras.FindIndex((a) => a.key == newExtra.key);
                if (index != -1)
                {
                    if (newExtra.perModeData.Order() < m_Extras[index].perModeData.Order())
                    {
                        newExtra.highScore = true;
                        m_Extras[index] = newExtra;
                    }
                }
                else
                {
                    newExtra.highScore = true;
                    m_Extras.Add(newExtra);
                }
            }

            // The output lists objectives in the order and set of the input, each taken from the
            // merged map; stored objectives whose ids are not in the input are not carried over.
            inObjectives = inObjectives.Select((obj) => oldObjectives[obj.id]);
            // Example: stored 1200 and new 900 keep 1200; the previous-score snapshot passes
            // through unchanged.
            highScore = Mathf.Max(m_HighScore, highScore);
            outChallengeProgress = new ChallengeProgressData(id, inObjectives, m_Extras, highScore,
                m_PreviousHighScoreAtChallengeSelect);
        }

        /// <summary>
        /// Counts objectives that are both not secret and complete; an empty list gives 0.
        /// </summary>
        public int CompletedNonSecretObjectives()
        {
            return m_Objectives.Where((objective) => !objective.secret).Where((objective) => objective.IsComplete)
                .Count();
        }

        /// <summary>
        /// The objective must already be in the list: FindIndex gives -1 otherwise and the list
        /// indexer throws. The element is a struct, so it is read, changed and written back.
        /// </summary>
        public void CollectBit(RSEntityId inObjectiveId)
        {
            var index = m_Objectives.FindIndex(data => data.id == inObjectiveId);
            var data = m_Objectives[index];
            data.bitCollected = true;
            m_Objectives[index] = data;
        }

        /// <summary>
        /// Walks the challenge metadata in order: a Required objective sets MainComplete, secret
        /// objectives are skipped, the first other objective sets Sub1Complete and every later one
        /// sets Sub2Complete, so the last of them decides it. An objective with no stored progress
        /// reads as incomplete, since FirstOrDefault returns a default struct.
        /// </summary>
        public void ObjectiveStatus(ChallengeMetadata metadata, out bool MainComplete, out bool Sub1Complete,
            out bool Sub2Complete)
        {
            int ObjectiveCount = 0;
            MainComplete = false;
            Sub1Complete = false;
            Sub2Complete = false;
            foreach (var obj in metadata.objectives)
            {
                if (obj.info.Type == RSObjectiveType.Required)
                {
                    MainComplete = objectives.FirstOrDefault(a => a.id == obj.id).IsComplete;
                    continue;
                }

                if (obj.isSecret)
                    continue;

                // Post-increment: the comparison sees the count before it rises, so only the first
                // non-secret optional objective takes this branch.
                if (ObjectiveCount++ == 0)
                {
                    Sub1Complete = objectives.FirstOrDefault(a => a.id == obj.id).IsComplete;
                }
                else
                {
                    Sub2Complete = objectives.FirstOrDefault(a => a.id == obj.id).IsComplete;
                }
            }
        }
    }

    /// <summary>
    /// Per-game-mode result for a challenge, identified by the integer value of its GameModeKey.
    /// </summary>
    public class ExtraChallengeData : ISerializedObject, ISerializedVersion
    {
        public int key;
        public ICustomGameModeData perModeData;

        /// <summary>
        /// Set by the merge code when this result is new or beats the stored one; Serialize does
        /// not write it, so it is not part of the saved form.
        /// </summary>
        public bool highScore;

        public ExtraChallengeData()
        {
        }

        /// <summary>
        /// The key is stored as the enum's integer value; gameModeKey casts it back.
        /// </summary>
        public ExtraChallengeData(ICustomGameModeData perModeData, GameModeMetadata.GameModeKey key)
        {
            this.perModeData = perModeData;
            this.key = (int)key;
            highScore = false;
        }

        public GameModeMetadata.GameModeKey gameModeKey => ((GameModeMetadata.GameModeKey)key);

        ushort ISerializedVersion.Version => 0;

        void ISerializedObject.Serialize(Serializer ioSerializer)
        {
            ioSerializer.Serialize("key", ref key);
            ioSerializer.Object("per_mode_data", ref perModeData);
        }
    }


    /// <summary>
    /// State of one objective within a challenge: its rank, completion, collected-bit flag, secrecy
    /// and whether a sandbox reset set it back.
    /// </summary>
    [Serializable]
    public struct ObjectiveProgressData : ISerializedObject, ISerializedVersion
    {
        [SerializeField] private RSEntityId m_Id;
        [SerializeField] private RSObjectiveRankId m_Rank;
        [SerializeField] private bool m_BitCollected;
        [SerializeField] private bool m_Secret;
        [SerializeField] private bool m_IsComplete;
        [SerializeField] private bool m_WasReset;

        ushort ISerializedVersion.Version => 5;

        public bool secret
        {
            get { return m_Secret; }
            private set { m_Secret = value; }
        }

        public RSObjectiveRankId rank
        {
            get { return m_Rank; }
        }

        public RSEntityId id
        {
            get { return m_Id; }
        }

        public bool bitCollected
        {
            get { return m_BitCollected; }
            set { m_BitCollected = value; }
        }

        public bool IsComplete
        {
            get { return m_IsComplete; }
        }

        public bool WasReset => m_WasReset;

        /// <summary>
        /// Starts from metadata only: rank Incomplete, not complete, no bit collected.
        /// </summary>
        public ObjectiveProgressData(IChallengeObjectiveMetadata inObjective)
        {
            m_Id = inObjective.id;
            m_Rank = RSObjectiveRankId.Incomplete;
            m_Secret = inObjective.isSecret;
            m_BitCollected = false;
            m_IsComplete = false;
            m_WasReset = false;
        }

        /// <summary>
        /// Snapshots a live objective; it counts as complete only when the objective reports
        /// completion and is not blocked.
        /// </summary>
        public ObjectiveProgressData(RSObjective inObjective, bool inBitCollected = false)
        {
            m_Id = inObjective.Entity.Id;
            m_Rank = inObjective.CurrentRankId();
            m_Secret = inObjective.IsSecret();
            m_BitCollected = inBitCollected;
            m_IsComplete = inObjective.IsComplete() && !inObjective.blocked;
            m_WasReset = false;
        }

        /// <summary>
        /// Copies id, rank, secrecy and completion, but not the collected bit or reset flag:
        /// bitCollected comes from the argument, default false, and WasReset is always false.
        /// </summary>
        public ObjectiveProgressData(ObjectiveProgressData inObjectiveData, bool inBitCollected = false)
        {
            m_Id = inObjectiveData.id;
            m_Rank = inObjectiveData.m_Rank;
            m_Secret = inObjectiveData.m_Secret;
            m_BitCollected = inBitCollected;
            m_IsComplete = inObjectiveData.m_IsComplete;
            m_WasReset = false;
        }

        /// <summary>
        /// Returns a changed copy through outData and leaves this value as it is; rank, secrecy and
        /// the collected bit are kept.
        /// </summary>
        public void UpdateCompletion(bool completionStatus, out ObjectiveProgressData outData, bool inReset = false)
        {
            outData = this;
            outData.m_IsComplete = completionStatus;
            outData.m_WasReset = inReset;
        }

        /// <summary>
        /// The reset flag is read only from version 5 of this struct onward.
        /// </summary>
        void ISerializedObject.Serialize(Serializer ioSerializer)
        {
            ioSerializer.Object("id", ref m_Id);
            ioSerializer.Enum("rank", ref m_Rank);
            ioSerializer.Serialize("secret", ref m_Secret);
            ioSerializer.Serialize("bit_collected", ref m_BitCollected);
            ioSerializer.Serialize("completion", ref m_IsComplete);

            if (ioSerializer.ObjectVersion > 4)
            {
                ioSerializer.Serialize("reset", ref m_WasReset);
            }
        }
    }

    /// <summary>
    /// Root progress store: campaign progress by campaign Guid and sandbox challenge progress by
    /// challenge Guid.
    /// </summary>
    [Serializable]
    public class ProgressionData : ISerializedObject, ISerializedVersion
    {
        [SerializeField] SerializableDictionary<SerializableGuid, CampaignProgressData> m_Campaigns = new SerializableDictionary<GuidUtil.SerializableGuid, CampaignProgressData>();
        [SerializeField] SerializableDictionary<SerializableGuid, ChallengeProgressData> m_Sandboxes = new SerializableDictionary<GuidUtil.SerializableGuid, ChallengeProgressData>();
        
        ushort ISerializedVersion.Version => 1;

        void ISerializedObject.Serialize(Serializer ioSerializer)
        {
            ioSerializer.Object("campaigns", ref m_Campaigns);
            ioSerializer.Object("sandboxes", ref m_Sandboxes);
        }

        /// <summary>
        /// True only for challenges that already have a sandbox entry.
        /// </summary>
        public bool isSandboxChallenge(Guid inChallengeId)
        {
            return m_Sandboxes.dict.ContainsKey(inChallengeId);
        }

        /// <summary>
        /// Returns false with null data when either the campaign or the challenge has no entry.
        /// </summary>
        public bool GetObjectiveData(Guid inCampaignId, Guid inChallengeId,
            out IEnumerable<ObjectiveProgressData> outData)
        {
            if (m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                return m_Campaigns[inCampaignId].GetObjectiveData(inChallengeId, out outData);
            }

            outData = null;
            return false;
        }

        /// <summary>
        /// Empties a campaign challenge's entry; false if the campaign or challenge is unknown.
        /// </summary>
        public bool ClearObjectiveData(Guid inCampaignId, Guid inChallengeId)
        {
            if (m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                return m_Campaigns[inCampaignId].ClearChallengeData(inChallengeId);
            }

            return false;
        }

        public bool GetSandboxObjectiveData(Guid inChallengeID, out IEnumerable<ObjectiveProgressData> outData)
        {
            if (m_Sandboxes.dict.ContainsKey(inChallengeID))
            {
                outData = m_Sandboxes[inChallengeID].objectives;
                return true;
            }

            outData = null;
            return false;
        }

        /// <summary>
        /// None when either the campaign or the challenge is unknown.
        /// </summary>
        public Option<int> GetCompletedNonSecrectObjectives(Guid inCampaignId, Guid inChallengeID)
        {
            if (m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                return m_Campaigns[inCampaignId].CompletedNonSecretObjectives(inChallengeID);
            }

            return Option<int>.None;
        }

        public Option<int> GetSandboxCompletedNonSecrectObjectives(Guid inChallengeID)
        {
            if (m_Sandboxes.dict.ContainsKey(inChallengeID))
            {
                return Option<int>.Some(m_Sandboxes[inChallengeID].CompletedNonSecretObjectives());
            }

            return Option<int>.None;
        }

        /// <summary>
        /// Unlike GetChallenge, no copy is made: the returned struct shares its objective and extra
        /// lists with the stored entry.
        /// </summary>
        public bool GetSandboxChallenge(Guid inChallengeId, out ChallengeProgressData outdata)
        {
            if (m_Sandboxes.dict.ContainsKey(inChallengeId))
            {
                outdata = m_Sandboxes[inChallengeId];
                return true;
            }

            outdata = default;
            return false;
        }

        public bool GetChallenge(Guid inCampaignId, Guid inChallengeId, out ChallengeProgressData outData)
        {
            if (m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                return m_Campaigns[inCampaignId].GetChallengeData(inChallengeId, out outData);
            }

            outData = default;
            return false;
        }

        /// <summary>
        /// Overwrites or adds the challenge only in an existing campaign; an unknown campaign is
        /// not created and the call returns false.
        /// </summary>
        public bool SetChallenge(Guid inCampaignId, Guid inChallengeId, ChallengeProgressData data)
        {
            if (m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                m_Campaigns[inCampaignId].SetChallenge(inChallengeId, data);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges objective results into an existing sandbox entry only; with no entry nothing is
        /// created and false is returned. No extras and a score of 0 are passed, so the stored
        /// extras and high score stay as they were.
        /// </summary>
        public bool MaxSandboxChallengeState(Guid inChallengeId,
            IEnumerable<ObjectiveProgressData> inObjectives)
        {
            if (!m_Sandboxes.dict.ContainsKey(inChallengeId))
            {
                return false;
            }

            ChallengeProgressData progress;
            m_Sandboxes[inChallengeId].MaxProgress(inObjectives, new ExtraChallengeData[0], 0, out progress);
            m_Sandboxes[inChallengeId] = progress;
            return true;
        }

        /// <summary>
        /// Creates the campaign on first use, then merges; it always returns true.
        /// </summary>
        public bool MaxChallengeState(Guid inCampaignId, Guid inChallengeId,
            IEnumerable<ObjectiveProgressData> inObjectives, IEnumerable<ExtraChallengeData> inExtras, int highScore)
        {
            if (!m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                m_Campaigns[inCampaignId] = new CampaignProgressData(inCampaignId);
            }

            m_Campaigns[inCampaignId].MaxChallengeProgress(inChallengeId, inObjectives, inExtras, highScore);
            return true;
        }

        /// <summary>
        /// Creates an empty sandbox entry if needed, then replaces or appends the one objective; it
        /// always returns true.
        /// </summary>
        public bool UpdateSandboxChallengeState(Guid inChallengeId, ObjectiveProgressData inObjective)
        {
            if (!m_Sandboxes.dict.ContainsKey(inChallengeId))
            {
                m_Sandboxes.dict[inChallengeId] = new ChallengeProgressData(inChallengeId);
            }

            ChallengeProgressData challengeProgressData;
            m_Sandboxes[inChallengeId].UpdateObjective(inObjective, out challengeProgressData);
            m_Sandboxes[inChallengeId] = challengeProgressData;
            return true;
        }

        /// <summary>
        /// Same as the sandbox path but under a campaign, which is created when absent; the
        /// challenge entry is created inside AssignChallengeProgress.
        /// </summary>
        public bool UpdateChallengeState(Guid inCampaignId, Guid inChallengeId, ObjectiveProgressData inObjective)
        {
            if (!m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                m_Campaigns.dict[inCampaignId] = new CampaignProgressData(inCampaignId);
            }

            m_Campaigns[inCampaignId].AssignChallengeProgress(inChallengeId, inObjective);
            return true;
        }

        /// <summary>
        /// Ignored for unknown campaigns or challenges; the objective itself must exist in the
        /// challenge.
        /// </summary>
        public void CollectBit(Guid inCampaignId, Guid inChallengeId, RSEntityId inObjectiveId)
        {
            if (m_Campaigns.dict.ContainsKey(inCampaignId))
            {
                m_Campaigns[inCampaignId].CollectBit(inChallengeId, inObjectiveId);
            }
        }

        /// <summary>
        /// True when every Required objective in the metadata is complete in the stored progress,
        /// looked up under the campaign when one is given and in the sandboxes otherwise. A
        /// challenge with no Required objectives counts as complete, since All is true on an empty
        /// sequence.
        /// </summary>
        public bool ChallengeIsComplete(Option<Campaign> inCampaignId, ChallengeMetadata inChallenge)
        {
            return inChallenge.objectives.Where(a => a.info.Type == RSObjectiveType.Required)
                .All(obj => ObjectiveIsComplete(inCampaignId.Map(a => a.id), inChallenge.id, obj.id));
        }

        /// <summary>
        /// Some campaign id looks in that campaign and None looks in the sandboxes; an unknown
        /// challenge or objective reads as not complete.
        /// </summary>
        public bool ObjectiveIsComplete(Option<Guid> inCampaignId, Guid inChallengeId,
            RSEntityId inObjectiveId)
        {
            return inCampaignId.Match(
                campaingId => (GetObjectiveData(campaingId, inChallengeId, out var data) &&
                               data.FirstOrDefault(o => o.id == inObjectiveId)
                                   .IsComplete),
                _ => (GetSandboxObjectiveData(inChallengeId, out var sdata) &&
                      sdata.FirstOrDefault(o => o.id == inObjectiveId)
                          .IsComplete)
            );
        }

        /// <summary>
        /// Marks every objective of every sandbox challenge as incomplete and reset, keeping ranks
        /// and collected bits.
        /// </summary>
        public void ResetSandbox()
        {
            // Updates are gathered in a pooled list first so the sandbox dictionary is not changed
            // while its values are being enumerated; the using block disposes the list afterwards.
            using (var challengesToUpdate = PooledList<Tuple<Guid, ObjectiveProgressData>>.Create())
            {
                foreach (var challenge in m_Sandboxes.dict.Values)
                {
                    foreach (var objective in challenge.objectives)
                    {
                        ObjectiveProgressData newObjective;
                        objective.UpdateCompletion(completionStatus: false, out newObjective, inReset: true);
                        challengesToUpdate.Add(Tuple.Create(challenge.id, newObjective));
                    }
                }

                foreach (var challenge in challengesToUpdate)
                {
                    // Each update rebuilds that challenge's entry through UpdateObjective,
                    // replacing the objective with the same id.
                    UpdateSandboxChallengeState(challenge.Item1, challenge.Item2);
                }
            }
        }
    }
}
