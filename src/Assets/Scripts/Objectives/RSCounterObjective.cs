/*
 * Keeps a persisted integer count and derives the objective's rank from it: the rank is the one
 * with the highest threshold the count has reached. The script actions (Increment, Decrement,
 * SetCount, SetMaxValue and the threshold setters) all change state the same way. Each reads
 * GetCurrentRank before the change, applies the change, then calls EvaluateRankChange. That method
 * compares the old and new ranks and either flips the base state through
 * SetCompleted/SetIncomplete or dispatches a plain update. ResetState zeroes the count alongside
 * the base reset, and TryGetDisplayInfo packages the count, the displayed maximum and the rank
 * markers for the UI.
 */
using System;
using System.Collections.Generic;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;
using UnityEngine.Scripting;
using BeauUtil;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Objective that tracks a counter value - how many times an entity has interacted with a target.
    /// </summary>
    [RSComponent("counter-objective")]
    [AddComponentMenu("Scripting/Objectives/RS Counter Objective")]
    public sealed class RSCounterObjective : RSObjective
    {
        #region Inspector

        /// <summary>
        /// The display fields only shape what TryGetDisplayInfo and DisplayedMax report; they never
        /// clamp the count itself.
        /// </summary>
        [Header("Display")]

        [SerializeField, Tooltip("The displayed maximum value. If set to a positive value, the UI will display this as the maximum")]
        private int m_DisplayedMaxValue = 0;

        /// <summary>
        /// This field and the two rank-marker fields below appear in the inspector only while
        /// m_DisplayedMaxValue is set.
        /// </summary>
        [SerializeField, ShowIfField("m_DisplayedMaxValue"), Tooltip("If set, the UI will display progress as a percentage rather than a counter")]
        private bool m_DisplayAsPercentage = false;

        [SerializeField, ShowIfField("m_DisplayedMaxValue"), Tooltip("Customize how ranks are displayed with markers on the Fillbar")]
        private RankDisplayType m_RankDisplayType = RankDisplayType.None;

        [SerializeField, ShowIfField("m_DisplayedMaxValue"), Tooltip("If set, the UI will hide rank markers on objective completion")]
        private bool m_HideRankMarkersOnComplete = false;

        /// <summary>
        /// The counter fields are enforced in SetCount, where values above m_MaxValue are clamped
        /// when m_HasMaxValue is on; CacheRefs raises a negative m_MaxValue to zero.
        /// </summary>
        [Header("Counter")]

        [SerializeField, Tooltip("If set, the counter will not exceed this value")]
        private bool m_HasMaxValue = false;

        /// <summary>
        /// This value is also the base that SetThresholdAsPercentage scales.
        /// </summary>
        [SerializeField, ShowIfField("m_HasMaxValue"), Tooltip("The maximum allowed value for the counter")]
        private int m_MaxValue = 0;

        /// <summary>
        /// Array order does not decide the highest rank, because FindHighestRank compares
        /// thresholds. When ids or thresholds repeat, though, the later entry wins in both FindRank
        /// and FindHighestRank.
        /// </summary>
        [Space]
        [SerializeField, Tooltip("All ranks and the counter thresholds that activate them")]
        private RSCounterObjectiveRankInfo[] m_Ranks = null;

        [Space]
        [Header("o")][Header("o")]
        [Header("o")]
        [Header("o")]
        [Header("o")]
        [Header("o")]
        [Header("o")]
        [Header("o")]
        [Header("o")]
        [SerializeField]
        private string dummy = null;

        #endregion // Inspector

        /// <summary>
        /// Not saved by Unity serialization; it is marked for the RSPersist path instead and is
        /// zeroed by ResetState when there is no saved data.
        /// </summary>
        [NonSerialized, RSPersistField]
        private int m_CurrentCount = 0;

        public IReadOnlyList<RSCounterObjectiveRankInfo> Ranks { get { return m_Ranks; } }
        
        /// <summary>
        /// Always returns the DisplayInfo branch, unlike the base, which returns only a label. For
        /// example, with count 3 and displayed max 10, Percentage is 0.3 and Type is
        /// CounterWithMax, or Percentage when m_DisplayAsPercentage is set. With a displayed max of
        /// 0 only a bare Counter is sent.
        /// </summary>
        public override Algebraic.Sum<DisplayInfo, string> TryGetDisplayInfo()
        {
            DisplayInfo info = new DisplayInfo();
            info.AdditionalRanks = m_Ranks;
            info.Label = CurrentLabel();
            info.rankDisplayType = m_RankDisplayType;
            info.hideRanksOnComplete = m_HideRankMarkersOnComplete;
            if (m_DisplayedMaxValue > 0)
            {
                info.Value = m_CurrentCount;
                info.Max = m_DisplayedMaxValue;
                info.Percentage = m_DisplayedMaxValue != 0 ? (float) m_CurrentCount / m_DisplayedMaxValue : 0;

                if (m_DisplayAsPercentage)
                {
                    info.Type = DisplayType.Percentage;
                }
                else
                {
                    info.Type = DisplayType.CounterWithMax;
                }
            }
            else
            {
                info.Type = DisplayType.Counter;
                info.Value = m_CurrentCount;
            }
            return Algebraic.SumUtil.Inl<DisplayInfo, string>(info);
        }

        /// <summary>
        /// While the objective is Complete or Incomplete, the score comes from the count-derived
        /// rank, so an incomplete objective that has reached a non-completing threshold still
        /// scores that rank. Failed always scores m_FailedRank.
        /// </summary>
        protected override int GetCurrentScore()
        {
            switch(m_CurrentState)
            {
                case State.Complete:
                case State.Incomplete:
                {
                    return GetCurrentRank().Score();
                }
                case State.Failed:
                {
                    return m_FailedRank.Score();
                }
                default:
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Complete and Incomplete both resolve the rank from the count, and Failed defers to the
        /// base, which returns m_FailedRank. Example: with thresholds 5 and 10, a count of 3 yields
        /// m_IncompleteRank, 7 yields the threshold-5 rank, and 12 yields the threshold-10 rank.
        /// </summary>
        protected override RSObjectiveRankInfo GetCurrentRank()
        {
            switch(m_CurrentState)
            {
                case State.Complete:
                case State.Incomplete:
                {
                    return FindHighestRank(m_CurrentCount) ?? (RSObjectiveRankInfo) m_IncompleteRank;
                }
                default:
                {
                    return base.GetCurrentRank();
                }
            }
        }

        /// <summary>
        /// Scans from the end and keeps a rank only if its threshold is strictly greater than the
        /// best found so far. For thresholds [5,10,10] and count 12, index 2 is taken first and
        /// index 1 cannot displace it. Returns null when every threshold exceeds the count.
        /// </summary>
        private RSCounterObjectiveRankInfo FindHighestRank(int inCurrentCount)
        {
            int bestThreshold = int.MinValue;
            RSCounterObjectiveRankInfo rankInfo = null;
            for(int i = m_Ranks.Length - 1; i >= 0; --i)
            {
                RSCounterObjectiveRankInfo info = m_Ranks[i];
                int threshold = info.CounterThreshold;

                if (inCurrentCount >= threshold && threshold > bestThreshold)
                {
                    bestThreshold = threshold;
                    rankInfo = info;
                }
            }

            return rankInfo;
        }

        /// <summary>
        /// A linear backward scan by id, so duplicate ids resolve to the last array entry; returns
        /// null when no rank has the id.
        /// </summary>
        private RSCounterObjectiveRankInfo FindRank(RSObjectiveRankId inId)
        {
            for(int i = m_Ranks.Length - 1; i >= 0; --i)
            {
                RSCounterObjectiveRankInfo info = m_Ranks[i];
                if (info.Id() == inId)
                    return info;
            }

            return null;
        }

        /// <summary>
        /// Any positive count counts as progress even while the state is still Incomplete.
        /// </summary>
        protected override bool GetChangedFromDefault()
        {
            return m_CurrentCount > 0 || base.GetChangedFromDefault();
        }

        /// <summary>
        /// Ranks are compared by reference. When the rank changes, the new rank's
        /// CompletesObjective picks the target state. The setters dispatch their own update only
        /// when the state actually changes. If they report no change (for example, moving between
        /// two completing ranks while already Complete), a rank-changed update is sent here
        /// instead, so listeners hear about the change exactly once. While Failed, the rank stays
        /// m_FailedRank, so count changes only send a plain update.
        /// </summary>
        private void EvaluateRankChange(RSObjectiveRankInfo oldRank)
        {
            RSObjectiveRankInfo newRank = GetCurrentRank();

            bool bStateUpdated = false;
            bool bRankChanged = false;
            if (oldRank != newRank)
            {
                bRankChanged = true;

                if (newRank.CompletesObjective())
                {
                    bStateUpdated = SetCompleted(true);
                }
                else
                {
                    bStateUpdated = SetIncomplete(true);
                }
            }

            if (!bStateUpdated)
            {
                DispatchUpdate(bRankChanged);
            }
        }

        /// <summary>
        /// In Complete or Incomplete, the Incomplete id is always active and a counter rank is
        /// active once the count meets its threshold. Ids not found in m_Ranks fall through to the
        /// base, which reports false for them.
        /// </summary>
        protected override bool IsRankActive(RSObjectiveRankId inRankId)
        {
            switch(m_CurrentState)
            {
                case State.Complete:
                case State.Incomplete:
                {
                    if (inRankId == RSObjectiveRankId.Incomplete)
                        return true;

                    RSCounterObjectiveRankInfo rankInfo = FindRank(inRankId);
                    if (rankInfo != null)
                        return m_CurrentCount >= rankInfo.CounterThreshold;
                    
                    break;
                }

                case State.Failed:
                {
                    return inRankId == RSObjectiveRankId.Failed;
                }
            }

            return base.IsRankActive(inRankId);
        }

        /// <summary>
        /// The count is zeroed even when an unforced reset leaves a Failed state alone. If the base
        /// reports no state change but the count moved, an update is dispatched here so listeners
        /// still see the zero. The result is true if either the count or the state changed.
        /// </summary>
        protected override bool ResetState(bool inbForce, bool inbDispatch = true)
        {
            bool bCountChanged = false;

            if (m_CurrentCount != 0)
            {
                m_CurrentCount = 0;
                bCountChanged = true;
            }

            bool bStateChanged = base.ResetState(inbForce, inbDispatch);
            if (!bStateChanged && bCountChanged && inbDispatch)
            {
                DispatchUpdate(false);
            }
            return bStateChanged || bCountChanged;
        }
        
        #region Handlers

        [RSQuery("counter-objective:current-count", Name="Lorbetor/Objective/Counter/Current Count")]
        public int CurrentCount()
        {
            return m_CurrentCount;
        }

        [RSQuery("counter-objective:current-percent", Name="Lorbetor/Objective/Counter/Current Percent")]
        public float CurrentPercent()
        {
            // With a max this is a fraction, for example 3 of 12 gives 0.25; without a max it
            // returns the raw count, not a fraction.
            if (m_HasMaxValue)
                return (float) m_CurrentCount / m_MaxValue;

            return m_CurrentCount;
        }

        [RSQuery("counter-objective:max-value", Name="Lorbetor/Objective/Max Value")]
        public int MaxValue()
        {
            // Returns -1 when there is no max.
            return m_HasMaxValue ? m_MaxValue : -1;
        }

        [RSQuery("counter-objective:displayed-max", Name="Lorbetor/Objective/Displayed Max Value")]
        public int DisplayedMax()
        {
            return m_DisplayedMaxValue;
        }

        [RSAction("counter-objective:increment", Name="Lorbetor/Objective/Counter/Increment")]
        public void Increment([RSParameter("Increment")] int inIncrement = 1)
        {
            // A negative increment acts as a decrement; SetCount clamps the result either way.
            SetCount(m_CurrentCount + inIncrement);
        }

        [RSAction("counter-objective:decrement", Name="Lorbetor/Objective/Counter/Decrement")]
        public void Decrement([RSParameter("Decrement")] int inDecrement = 1)
        {
            SetCount(m_CurrentCount - inDecrement);
        }

        [RSAction("counter-objective:set-count", Name="Lorbetor/Objective/Counter/Set Count")]
        public void SetCount([RSParameter("Value")] int inValue)
        {
            // Count cannot go negative
            if (inValue < 0)
                inValue = 0;

            // If the counter has a max value, count cannot go above it
            if (m_HasMaxValue && inValue > m_MaxValue)
                inValue = m_MaxValue;
            
            // If no change in count, exit early
            if (inValue == m_CurrentCount)
                return;
            
            // Evaluate rank change
            RSObjectiveRankInfo oldRank = GetCurrentRank();
            // The old rank has to be read before the assignment, otherwise EvaluateRankChange
            // would compare the new rank with itself and never change state.
            m_CurrentCount = inValue;
            EvaluateRankChange(oldRank);
        }

        /// <summary>
        /// Turns the max on even if it was off. Example: with count 15 and a new max of 10, the
        /// count is clamped to 10 and the rank is re-evaluated; otherwise only a plain update is
        /// dispatched.
        /// </summary>
        [RSAction("counter-objective:set-max-value", Name="Lorbetor/Objective/Counter/Set Max Value")]
        public void SetMaxValue([RSParameter("Threshold")] int inMaxValue, [RSParameter("Sync Displayed Max")] bool inbSyncDisplay)
        {
            // If no change, exit early
            if (!m_HasMaxValue || m_MaxValue != inMaxValue)
            {
                m_HasMaxValue = true;
                m_MaxValue = inMaxValue;

                if (inbSyncDisplay)
                {
                    // Syncing the displayed max lets TryGetDisplayInfo switch from Counter to
                    // CounterWithMax or Percentage once the value is positive.
                    m_DisplayedMaxValue = m_MaxValue;
                }

                if (m_CurrentCount > m_MaxValue)
                {
                    RSObjectiveRankInfo oldRank = GetCurrentRank();
                    m_CurrentCount = m_MaxValue;
                    EvaluateRankChange(oldRank);
                }
                else
                {
                    DispatchUpdate(false);
                }
            }
        }

        [RSAction("counter-objective:set-displayed-max", Name="Lorbetor/Objective/Counter/Set Displayed Max")]
        public void SetDisplayedMax([RSParameter("Displayed Max")] int inMaxValue)
        {
            if (m_DisplayedMaxValue != inMaxValue)
            {
                m_DisplayedMaxValue = inMaxValue;
                DispatchUpdate(false);
            }
        }

        /// <summary>
        /// Sets the threshold on the rank object itself, so Ranks and the AdditionalRanks handed to
        /// the UI see the new value. The current state is then re-checked against it.
        /// </summary>
        [RSAction("counter-objective:set-threshold", Name="Lorbetor/Objective/Counter/Set Threshold")]
        public void SetThreshold(IScriptContext inContext, [RSParameter("Rank Id")] RSObjectiveRankId inRank, [RSParameter("Threshold")] int inThreshold)
        {
            RSCounterObjectiveRankInfo info = FindRank(inRank);
            if (info == null)
            {
                inContext?.Logger?.Error("No rank with id {0} on counter objective", inRank);
                return;
            }

            RSObjectiveRankInfo oldRank = GetCurrentRank();
            info.CounterThreshold = inThreshold;
            EvaluateRankChange(oldRank);
        }

        [RSAction("counter-objective:set-threshold-as-percentage", Name="Lorbetor/Objective/Counter/Set Threshold As Percentage")]
        public void SetThresholdAsPercentage(IScriptContext inContext, [RSParameter("Rank Id")] RSObjectiveRankId inRank, [RSParameter("Threshold Percentage")] float inThresholdPercentage)
        {
            if (!m_HasMaxValue)
            {
                inContext?.Logger?.Error("Cannot set rank as percentage with no max value");
                return;
            }

            RSCounterObjectiveRankInfo info = FindRank(inRank);
            if (info == null)
            {
                inContext?.Logger?.Error("No rank with id {0} on counter objective", inRank);
                return;
            }

            RSObjectiveRankInfo oldRank = GetCurrentRank();
            // The cast truncates toward zero. Example: max 20 and 0.75 give 15, while 20 × 0.33 =
            // 6.6 gives 6.
            info.CounterThreshold = (int) (m_MaxValue * inThresholdPercentage);
            EvaluateRankChange(oldRank);
        }

        #endregion // Handlers

        #region Unity Events

        /// <summary>
        /// Runs the base caching first, then raises any negative inspector values to zero.
        /// </summary>
        protected override void CacheRefs()
        {
            base.CacheRefs();

            if (m_MaxValue < 0)
                m_MaxValue = 0;
            
            if (m_DisplayedMaxValue < 0)
                m_DisplayedMaxValue = 0;
        }

        #endregion // Unity Events
    }
}
