/*
 * Objective with only two outcomes, switched by script actions. While the state is Complete, the
 * rank lookups answer with the single complete rank set in the inspector; otherwise they defer to
 * the base objective.
 */
using BeauUtil;
using Lorbetor;
using RuleScript;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [AddComponentMenu("Scripting/Objectives/RS Bool Objective"), RSComponent("bool-objective")]
    public sealed class RSBoolObjective : RSObjective
    {
        #region Inspector

        [SerializeField, Header("Bool"), Tooltip("Completed rank information")]
        private RSObjectiveRankInfo m_CompleteRank = null;

        #endregion // Inspector

        protected override RSObjectiveRankInfo GetCurrentRank()
        {
            if (m_CurrentState == State.Complete)
            {
                return m_CompleteRank;
            }

            return base.GetCurrentRank();
        }

        protected override bool IsRankActive(RSObjectiveRankId inRankId)
        {
            if (m_CurrentState == State.Complete)
            {
                // With no rank config assigned, Id() reports Incomplete, so in that case only a
                // query for Incomplete matches here.
                return m_CompleteRank.Id() == inRankId;
            }

            return base.IsRankActive(inRankId);
        }

        #region Actions

        [RSAction("bool-objective:complete", Name = "Lorbetor/Objective/Bool/Complete", Description = "Sets the objective to a completed state")]
        public void Complete()
        {
            SetCompleted(true);
        }

        [RSAction("bool-objective:incomplete", Name = "Lorbetor/Objective/Bool/Incomplete", Description = "Sets the objective to an incompleted state")]
        public void Incomplete()
        {
            SetIncomplete(true);
        }

        #endregion // Actions
    }
}
