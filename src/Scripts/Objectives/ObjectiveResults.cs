/*
 * A value snapshot of a challenge's objectives, the required state and the penalty meter, which
 * DoCalculations turns into a ScoreCalculations using the point values in CampaignScoreData.
 * Objective points come from the snapshot's array. Game-mode points come from gameModes, which
 * asks the game-mode manager on every read rather than storing anything. Scoring an old snapshot
 * therefore mixes its objectives with the game modes as they are now.
 */
using System;
using System.Collections.Generic;
using Lorbetor.GameModes;
using Lorbetor.Scripting;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The state of a challenge's objectives: every objective, whether the required ones are complete or failed,
    /// the penalty meter and the game modes scoring the robot.
    /// </summary>
    public struct ObjectiveResults
    {
        public enum State
        {
            Incomplete,
            Complete,
            Failed
        }

        /// <summary>
        /// Every objective of the challenge.
        /// </summary>
        public RSObjective[] objectives;

        /// <summary>
        /// State of the required objectives.
        /// </summary>
        public State requiredState;

        /// <summary>
        /// Fill of the penalty meter, 0 to 1.
        /// </summary>
        public float penaltyMeterValue;

        /// <summary>
        /// Only the array reference is stored, so the objectives inside the array are the live
        /// objects and can change after the snapshot is taken.
        /// </summary>
        public ObjectiveResults(RSObjective[] inObjectives, State inRequiredState, float inPenaltyMeterValue)
        {
            objectives = inObjectives;
            requiredState = inRequiredState;
            penaltyMeterValue = inPenaltyMeterValue;
        }

        public bool IsCompleted()
        {
            return requiredState == State.Complete;
        }

        public bool IsFailed()
        {
            return requiredState == State.Failed;
        }

        /// <summary>
        /// The game modes scoring the robot in this challenge (time, budget), as they stand now.
        /// </summary>
        public IEnumerable<IGameModeData> gameModes
        {
            get
            {
                // If the callback never runs or leaves modes null, an empty array is returned, so
                // callers can always enumerate the result without a null check.
                IEnumerable<IGameModeData> modes = null;
                AbstractGameModeManager.Access((manager) => modes = manager.GetDisplayData());
                return modes ?? Array.Empty<IGameModeData>();
            }
        }

        /// <summary>
        /// Scores the results: points for each completed objective and game mode, less the penalty.
        /// </summary>
        public ScoreCalculations DoCalculations(CampaignScoreData inScoreData)
        {
            ScoreCalculations calc = new ScoreCalculations();

            // A null array scores no objective points. Null entries and incomplete objectives are
            // skipped, and objective types other than Required and Optional add nothing.
            if (objectives != null)
            {
                for (int i = 0; i < objectives.Length; ++i)
                {
                    RSObjective objective = objectives[i];
                    if (objective == null || !objective.IsComplete())
                        continue;

                    switch (objective.Info.Type)
                    {
                        case RSObjectiveType.Required:
                            calc.objectiveScore += inScoreData.MainObjectiveScoreValue;
                            break;
                        case RSObjectiveType.Optional:
                            calc.objectiveScore += inScoreData.SubObjectiveScoreValue;
                            break;
                    }
                }
            }

            foreach (IGameModeData mode in gameModes)
                calc.gameModeScore += mode.Score();

            // The meter is clamped first, so 1.4 counts as 1 and a negative value as 0. For
            // example, a meter of 0.37 with a maximum deduction of 200 gives RoundToInt(74.0) =
            // 74.
            calc.totalPenaltyDeduction = Mathf.RoundToInt(Mathf.Clamp01(penaltyMeterValue) * inScoreData.MaxPenaltyDeduction);
            // Clamped at zero. For example, 300 objective points plus 50 game-mode points less a
            // 400 deduction gives Max(0, -50) = 0.
            calc.totalScore = Mathf.Max(0, calc.objectiveScore + calc.gameModeScore - calc.totalPenaltyDeduction);
            return calc;
        }
    }

    /// <summary>
    /// The score of a challenge's results.
    /// </summary>
    public struct ScoreCalculations
    {
        /// <summary>
        /// Points from the completed objectives.
        /// </summary>
        public int objectiveScore;

        /// <summary>
        /// Points from the game modes.
        /// </summary>
        public int gameModeScore;

        /// <summary>
        /// Points taken off for the penalty meter.
        /// </summary>
        public int totalPenaltyDeduction;

        /// <summary>
        /// The score: objectives and game modes less the penalty, never below zero.
        /// </summary>
        public int totalScore;
    }
}
