/*
 * Base for script-driven objectives. It holds a persisted state (Incomplete, Complete or Failed)
 * and a persisted label override, and maps the state to a rank whose score, name and visibility
 * drive the UI and results screens. State changes only through SetCompleted, SetIncomplete and
 * SetFailed. Each reports whether it changed anything and, when asked to dispatch, notifies update
 * listeners and fires the matching RuleScript trigger while executing. Subclasses override
 * GetCurrentRank, IsRankActive, GetCurrentScore, GetChangedFromDefault and ResetState.
 * OnPreInitialize resets when there is no persisted data, StopExecuting resets silently and then
 * sends one reset notification, and OnPostRestore sends a reset notification after data is loaded.
 */
using System;
using System.Collections.Generic;
using Algebraic;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;
using UnityEngine.Scripting;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Abstract objective class. Defines the core logic of any objective, regardless of how it's tracked.
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class RSObjective : RSComponent, IRSPersistListener
    {
        #region Inspector
        
        /// <summary>
        /// Filled in by CacheRefs. ShouldResetState treats an absent component the same as one with
        /// no saved data.
        /// </summary>
        [SerializeField, HideInInspector]
        protected RSPersist m_Persist = null;

        /// <summary>
        /// The UI and results methods read this without a null check, so it must be assigned.
        /// </summary>
        [SerializeField, Tooltip("Type and display information for the objective")]
        protected RSObjectiveInfo m_Info = null;

        /// <summary>
        /// The base GetCurrentRank returns the incomplete rank in Incomplete and the failed rank in
        /// Failed. IsSecret also reads the incomplete rank's UI visibility.
        /// </summary>
        [Header("Default Ranks")]
        [SerializeField, Tooltip("Default incomplete rank information")]
        protected RSObjectiveRankInfo m_IncompleteRank = null;
        
        [SerializeField, Tooltip("Failed rank information")]
        protected RSObjectiveRankInfo m_FailedRank = null;

        #endregion // Inspector

        /// <summary>
        /// Starts as Incomplete; the value is carried by the persist path, not by Unity
        /// serialization.
        /// </summary>
        [NonSerialized, RSPersistField]
        protected State m_CurrentState = State.Incomplete;

        /// <summary>
        /// When null or empty, CurrentLabel falls back to the current rank's name.
        /// </summary>
        [NonSerialized, RSPersistField]
        protected string m_LabelOverride = null;

        #region Events

        /// <summary>
        /// The flag is true from the state setters and false from updates that only change the
        /// label or the count.
        /// </summary>
        public delegate void ObjectiveUpdateDelegate(RSObjective inObjective, bool inbChangedRank);
        public delegate void ObjectiveDelegate(RSObjective inObjective);

        /// <summary>
        /// Multicast delegates, invoked only when IsInvalid reports false.
        /// </summary>
        [NonSerialized]
        protected ObjectiveUpdateDelegate m_OnUpdateCallback;

        [NonSerialized]
        protected ObjectiveDelegate m_OnResetCallback;

        public void RegisterUpdateListener(ObjectiveUpdateDelegate inListener)
        {
            m_OnUpdateCallback += inListener;
        }

        public void DeregisterUpdateListener(ObjectiveUpdateDelegate inListener)
        {
            m_OnUpdateCallback -= inListener;
        }

        public void RegisterResetListener(ObjectiveDelegate inListener)
        {
            m_OnResetCallback += inListener;
        }

        public void DeregisterResetListener(ObjectiveDelegate inListener)
        {
            m_OnResetCallback -= inListener;
        }

        #endregion // Events

        #region Properties

        /// <summary>
        /// Type and display information for the objective.
        /// </summary>
        public RSObjectiveInfo Info { get { return m_Info; } }

        /// <summary>
        /// Default rank information.
        /// </summary>
        public RSObjectiveRankInfo IncompleteRank { get { return m_IncompleteRank; } }

        /// <summary>
        /// Failure rank information.
        /// </summary>
        public RSObjectiveRankInfo FailedRank { get { return m_FailedRank; } }

        /// <summary>
        /// Current rank information.
        /// </summary>
        public RSObjectiveRankInfo CurrentRank { get { return GetCurrentRank(); } }

        #endregion // Properties

        #region Rank Comparison

        /// <summary>
        /// Read only by ShouldDisplayInUI, where it lets a secret objective stay visible after it
        /// has been completed.
        /// </summary>
        public bool recordedAsComplete { get; set; }

        public bool blocked { get; set; }

        #endregion // Rank Comparison

        #region Display

        /// <summary>
        /// Value, Max and Percentage are filled only by subclasses that return this branch; Label
        /// and the rank fields are shared by every display type.
        /// </summary>
        public struct DisplayInfo
        {
            public DisplayType Type;

            // Custom data
            public float Value;
            public float Max;
            public float Percentage;
            
            // Common data
            public string Label;

            public IReadOnlyList<RSObjectiveRankInfo> AdditionalRanks;

            public RankDisplayType rankDisplayType;
            public bool hideRanksOnComplete;
        }

        public enum RankDisplayType
        {
            None,
            ShowAllExceptMax,
            FillMarkerAndIcon
        }

        public enum DisplayType
        {
            /// <summary>
            /// Show as a boolean checkbox or related flow.
            /// </summary>
            Default,

            /// <summary>
            /// Show as a simple counter.
            /// </summary>
            Counter,

            /// <summary>
            /// Show as a counter with a max value.
            /// </summary>
            CounterWithMax,

            /// <summary>
            /// Show only the percentage.
            /// </summary>
            Percentage,

            /// <summary>
            /// Shows as a base-60 timer.
            /// </summary>
            Timer
        }

        /// <summary>
        /// Returns if this objective should be populated in the UI.
        /// </summary>
        public bool ShouldPopulateInUI()
        {
            // Only the Hidden flag matters here; unlike ShouldDisplayInUI, progress and rank
            // visibility are ignored.
            return !m_Info.Hidden;
        }

        /// <summary>
        /// Returns if this objective should be shown in the UI.
        /// </summary>
        public bool ShouldDisplayInUI()
        {
            // The checks run in priority order: Hidden hides everything; a secret objective shows
            // only once complete, now or as recorded; Mandatory always shows; anything else
            // follows the current rank's UI visibility. The remaining visibility value falls back
            // to HasProgress.
            if (m_Info.Hidden)
                return false;
            
            if (IsSecret())
                return IsComplete() || recordedAsComplete;

            switch(m_Info.Type)
            {
                // Mandatory objectives always show
                case RSObjectiveType.Mandatory:
                {
                    return true;
                }
                
                // Non-mandatory objectives depend on their rank visiblity
                default:
                {
                    switch(CurrentRank.UIVisibility())
                    {
                        // Always shows
                        case RSObjectiveVisibility.AlwaysShow: return true;
                        
                        // Never shows
                        case RSObjectiveVisibility.AlwaysHide: return false;

                        // Shows if the objective has progress
                        default: return HasProgress();
                    }
                }
            }
        }

        /// <summary>
        /// Returns if this objective should be shown on the results UI.
        /// </summary>
        public bool ShouldPopulateOnResults()
        {
            // Follows the same pattern as ShouldDisplayInUI but uses ResultsVisibility and has no
            // Hidden or secret check.
            RSObjectiveRankInfo rank = this.CurrentRank;

            switch(m_Info.Type)
            {
                // Mandatory objectives always populate
                case RSObjectiveType.Mandatory:
                {
                    return true;
                }

                // Other objectives depend on their rank visibility
                default:
                {
                    switch(rank.ResultsVisibility())
                    {
                        // Always shows
                        case RSObjectiveVisibility.AlwaysShow: return true;
                        
                        // Never shows
                        case RSObjectiveVisibility.AlwaysHide: return false;
                        
                        // Shows if the objective has progress
                        default: return HasProgress();
                    }
                }
            }
        }

        /// <summary>
        /// Returns if this objective is secret.
        /// </summary>
        public bool IsSecret()
        {
            // An objective is secret when it is Optional and its incomplete rank is always hidden
            // in the UI.
            return this.m_Info.Type == RSObjectiveType.Optional && this.IncompleteRank.UIVisibility() == RSObjectiveVisibility.AlwaysHide;
        }

        /// <summary>
        /// Tries to get custom counter data for this objective.
        /// </summary>
        public virtual Sum<DisplayInfo, string> TryGetDisplayInfo()
        {
            // The base provides only the label, in the right branch; subclasses with numeric
            // progress return a DisplayInfo instead.
            return Sum<DisplayInfo, string>.Inr(CurrentLabel());
        }

        #endregion // Display

        #region Escalation

        /// <summary>
        /// Completed is an alias with the same value as Complete, so the two compare equal and
        /// cannot both be case labels in one switch.
        /// </summary>
        protected enum State
        {
            Incomplete,
            Complete,
            Failed,
            Completed = Complete
        }

        #endregion // Escalation

        #region Ranks and Labels

        /// <summary>
        /// Gets the current rank info.
        /// </summary>
        protected virtual RSObjectiveRankInfo GetCurrentRank()
        {
            // Complete yields null in the base; subclasses that define completed ranks override
            // this. GetCurrentScore, CurrentRankId and CurrentRankName each handle the null.
            switch(m_CurrentState)
            {
                case State.Incomplete:
                {
                    return m_IncompleteRank;
                }
                case State.Failed:
                {
                    return m_FailedRank;
                }
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns if the rank or higher has been earned.
        /// </summary>
        protected virtual bool IsRankActive(RSObjectiveRankId inRankId)
        {
            // In the base, no rank is active while Complete.
            switch(m_CurrentState)
            {
                case State.Incomplete:
                {
                    return inRankId == RSObjectiveRankId.Incomplete;
                }
                case State.Failed:
                {
                    return inRankId == RSObjectiveRankId.Failed;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the current numerical results score.
        /// </summary>
        protected virtual int GetCurrentScore()
        {
            // A null rank, such as the base Complete state, scores 0.
            RSObjectiveRankInfo rank = GetCurrentRank();
            return rank == null ? 0 : rank.Score();
        }

        /// <summary>
        /// Returns if this objective is in a different state
        /// than its default state.
        /// </summary>
        protected virtual bool GetChangedFromDefault()
        {
            // Incomplete is the default state, so it alone reports no change.
            switch(m_CurrentState)
            {
                case State.Complete:
                case State.Failed:
                {
                    return true;
                }
            }

            return false;
        }
        
        #endregion // Ranks and Labels

        #region State Changes

        /// <summary>
        /// Dispatches an objective reset.
        /// </summary>
        protected void DispatchReset()
        {
            // Returns without notifying when IsInvalid reports true.
            if (IsInvalid())
                return;

            if (m_OnResetCallback != null)
            {
                m_OnResetCallback(this);
            }
        }

        /// <summary>
        /// Dispatches an objective update.
        /// </summary>
        protected void DispatchUpdate(bool inbChangedRank)
        {
            // Listeners are called whether or not the objective is executing; the OnUpdate trigger
            // fires only while executing, and after the listeners.
            if (IsInvalid())
                return;

            if (m_OnUpdateCallback != null)
            {
                m_OnUpdateCallback(this, inbChangedRank);
            }

            if (m_IsExecuting)
                Entity.Trigger(Triggers.OnUpdate);
        }

        /// <summary>
        /// Marks this objective as being complete.
        /// </summary>
        protected bool SetCompleted(bool inbDispatch = true)
        {
            // Only Incomplete can move to Complete, so a Failed objective must first go through a
            // forced ResetState. Listeners hear the update first, and then OnComplete fires.
            if (m_CurrentState == State.Incomplete)
            {
                m_CurrentState = State.Complete;
                if (inbDispatch)
                {
                    DispatchUpdate(true);
                    if (m_IsExecuting)
                        Entity.Trigger(Triggers.OnComplete);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks this objective as being incomplete.
        /// </summary>
        protected bool SetIncomplete(bool inbDispatch = true)
        {
            // Leaves either Complete or Failed; returns false when already Incomplete.
            if (m_CurrentState != State.Incomplete)
            {
                m_CurrentState = State.Incomplete;
                if (inbDispatch)
                {
                    DispatchUpdate(true);
                    if (m_IsExecuting)
                        Entity.Trigger(Triggers.OnIncomplete);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks this objective as being failed.
        /// </summary>
        protected bool SetFailed(bool inbDispatch = true)
        {
            // Fails from any other state and returns false when already Failed.
            if (m_CurrentState != State.Failed)
            {
                m_CurrentState = State.Failed;
                if (inbDispatch)
                {
                    DispatchUpdate(true);
                    if (m_IsExecuting)
                        Entity.Trigger(Triggers.OnFail);
                }
                return true;
            }

            return false;
        }

        protected bool SetLabelOverride(string inLabelOverride, bool inbDispatch = true)
        {
            // Strings compare by value, so setting the same text again returns false without
            // dispatching. Null and empty are different values here, but both make CurrentLabel
            // use the rank name.
            if (m_LabelOverride != inLabelOverride)
            {
                m_LabelOverride = inLabelOverride;
                
                if (inbDispatch)
                {
                    DispatchUpdate(false);
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns if this objective is complete.
        /// </summary>
        [RSQuery("objective:is-complete", Name = "Lorbetor/Objective/Is Complete", Description="Returns if the objective is in a complete state")]
        public bool IsComplete()
        {
            return m_CurrentState == State.Complete;
        }

        /// <summary>
        /// Returns if this objective is incomplete.
        /// </summary>
        [RSQuery("objective:is-incomplete", Name = "Lorbetor/Objective/Is Incomplete", Description="Returns if the objective is in an incomplete, unfailed state")]
        public bool IsIncomplete()
        {
            return m_CurrentState == State.Incomplete;
        }

        /// <summary>
        /// Returns if progress has been made on this objective.
        /// </summary>
        [RSQuery("objective:has-progress", Name = "Lorbetor/Objective/Has Progress", Description="Returns if the objective is in a different state from its default")]
        public bool HasProgress()
        {
            return GetChangedFromDefault();
        }

        /// <summary>
        /// Returns if this objective is failed.
        /// </summary>
        [RSQuery("objective:is-failed", Name = "Lorbetor/Objective/Is Failed", Description="Returns if the objective is in a failed state")]
        public bool IsFailed()
        {
            return m_CurrentState == State.Failed;
        }

        /// <summary>
        /// Returns the id of the current rank.
        /// </summary>
        [RSQuery("objective:current-rank-id", Name = "Lorbetor/Objective/Current Rank Id", Description="Returns the id of the objective's current rank")]
        public RSObjectiveRankId CurrentRankId()
        {
            RSObjectiveRankInfo r = GetCurrentRank();
            // With no rank, for example the base Complete state, this reports the Incomplete id.
            return r == null ? RSObjectiveRankId.Incomplete : r.Id();
        }

        /// <summary>
        /// Returns the name of the current rank.
        /// </summary>
        [RSQuery("objective:current-rank-name", Name = "Lorbetor/Objective/Current Rank Name", Description="Returns the name of the objective's current rank")]
        public string CurrentRankName()
        {
            return GetCurrentRank()?.RankName();
        }

        /// <summary>
        /// Returns the numerical score of the current rank.
        /// </summary>
        [RSQuery("objective:current-score", Name = "Lorbetor/Objective/Current Score", Description="Returns the score of the objective's current rank")]
        public int CurrentScore()
        {
            return GetCurrentScore();
        }

        /// <summary>
        /// Checks if the given rank or higher is in good standing
        /// with the current state of the objective.
        /// </summary>
        [RSQuery("objective:has-rank", Name = "Lorbetor/Objective/Has Rank Or Better", Description="Returns if the objective is completed at this rank or better")]
        public bool HasRank(RSObjectiveRankId inRankId)
        {
            return IsRankActive(inRankId);
        }

        /// <summary>
        /// Returns the current label name.
        /// </summary>
        [RSQuery("objective:current-label", Name = "Lorbetor/Objective/Current Label", Description="Returns the name of the objective's current label (either from rank or from override)")]
        public string CurrentLabel()
        {
            // A non-empty override always wins over the rank name.
            return !string.IsNullOrEmpty(m_LabelOverride) ? m_LabelOverride : CurrentRankName();
        }
        
        /// <summary>
        /// Resets the objective, if not failed.
        /// </summary>
        [RSAction("objective:reset", Name = "Lorbetor/Objective/Reset", Description="Resets the objective to an incomplete state, if not failed")]
        public void ResetObjective()
        {
            // Not forced, so a Failed objective stays Failed; subclass ResetState may still clear
            // its own data.
            ResetState(false, true);
        }

        /// <summary>
        /// Fails the objective
        /// </summary>
        [RSAction("objective:fail", Name = "Lorbetor/Objective/Fail", Description="Fails the objective")]
        public void FailObjective()
        {
            SetFailed(true);
        }

        /// <summary>
        /// Sets the label override to relevant text.
        /// </summary>
        [RSAction("objective:set-label-override", Name = "Lorbetor/Objective/Set Label Override", Description="Overrides the objective's rank label")]
        public void SetRankLabel([RSParameter("Label Override")] string inLabelOverride)
        {
            SetLabelOverride(inLabelOverride, true);
        }

        /// <summary>
        /// Clears the label override.
        /// </summary>
        [RSAction("objective:clear-label-override", Name = "Lorbetor/Objective/Clear Label Override", Description="Clear's the objective's rank label override")]
        public void ClearRankLabel()
        {
            SetLabelOverride(null, true);
        }

        #endregion // State Changes

        #region Triggers

        /// <summary>
        /// Fixed trigger ids fired through Entity.Trigger. A state change fires OnUpdate from
        /// DispatchUpdate first, then the state-specific trigger.
        /// </summary>
        static public class Triggers
        {
            /// <summary>
            /// Fired when this objective is marked as complete.
            /// </summary>
            [RSTrigger("objective:on-complete", Name = "Lorbetor/Objective/On Complete", Description="Triggers when the objective is marked as complete")]
            static public readonly RSTriggerId OnComplete = RSTriggerId.CreateFromGuid("{6d134367-d9d6-4ef6-955d-3a549cde3243}");

            /// <summary>
            /// Fired when this objective is marked as incomplete.
            /// </summary>
            [RSTrigger("objective:on-incomplete", Name = "Lorbetor/Objective/On Incomplete", Description="Triggers when an objective is marked as incomplete from either a complete or failed state")]
            static public readonly RSTriggerId OnIncomplete = RSTriggerId.CreateFromGuid("{2034b5cd-8aca-43a7-ae0d-b894ba8cdf93}");

            /// <summary>
            /// Fired when this objective is marked as failed.
            /// </summary>
            [RSTrigger("objective:on-fail", Name = "Lorbetor/Objective/On Fail", Description="Triggers when an objective is marked as failed")]
            static public readonly RSTriggerId OnFail = RSTriggerId.CreateFromGuid("{dce32965-57b1-4aec-8b0a-160ba5a416f4}");

            /// <summary>
            /// Fired when the objective is updated.
            /// </summary>
            [RSTrigger("objective:on-update", Name = "Lorbetor/Objective/On Update", Description="Triggers when the objective's state is changed")]
            static public readonly RSTriggerId OnUpdate = RSTriggerId.CreateFromGuid("{ecc63e71-eda5-448d-9063-5809b1e13e36}");
        }

        #endregion // Triggers

        #region Lifecycle

        protected bool ShouldResetState()
        {
            // Unity's bool conversion treats a null or destroyed component as false, so state
            // resets when there is no persist component or it holds no data.
            return !m_Persist || !m_Persist.HasData();
        }
        
        public override void OnPreInitialize()
        {
            base.OnPreInitialize();

            // If we have no data to restore, reset state.
            if (ShouldResetState())
            {
                // The label is cleared silently, while the reset below may dispatch if its state
                // or data differ from the defaults.
                SetLabelOverride(null, false);
                ResetState(true, true);
            }
        }

        public override void OnInitialized()
        {
            base.OnInitialized();
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
        }

        public override void StopExecuting()
        {
            base.StopExecuting();

            // Various garbage cleanup
            SetLabelOverride(null, false);
            // Forced, so even Failed returns to Incomplete. Dispatch is suppressed so that
            // listeners get one reset notification instead of updates.
            ResetState(true, false);
            DispatchReset();
        }

        /// <summary>
        /// A forced reset always tries SetIncomplete. An unforced one leaves Failed untouched and
        /// returns false. The result reports whether the state changed.
        /// </summary>
        protected virtual bool ResetState(bool inbForce, bool inbDispatch = true)
        {
            if (inbForce)
            {
                return SetIncomplete(inbDispatch);
            }
            else
            {
                return !IsFailed() && SetIncomplete(inbDispatch);
            }
        }

        #endregion // Lifecycle

        #region Unity Events

        protected override void CacheRefs()
        {
            base.CacheRefs();

            // Must run before ShouldResetState is consulted, since that reads m_Persist.
            RSUtils.CacheComponentRef(this, ref m_Persist);
        }

        #endregion // Unity Events

        #region IRSPersistListener

        /// <summary>
        /// Empty hooks that subclasses may override.
        /// </summary>
        public virtual void OnPrePersist() { }
        public virtual void OnPostPersist() { }

        public virtual void OnPreRestore(IScriptContext inContext) { }
        /// <summary>
        /// After persisted state is loaded, a reset notification prompts listeners to re-read the
        /// restored objective.
        /// </summary>
        public virtual void OnPostRestore(IScriptContext inContext)
        {
            DispatchReset();
        }

        #endregion // IRSPersistListener
    }
}
