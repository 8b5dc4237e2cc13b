/*
 * Tracks the objectives in its own scene and reports them through Messenger broadcasts.
 * Initialize, run directly or through Cmd_Initialize, gathers the RSObjective components, sorts
 * them and subscribes to their update and reset callbacks. Each callback re-evaluates the required
 * state and broadcasts RequiredStateChanged only when that state differs from the last one.
 * PenaltyManager messages store the meter value for the snapshots and force the state to Failed
 * once the limit is reached; that lasts until a LiveModeChanged message reports live mode off.
 * Every broadcast snapshot is a copy built by CurrentResults.
 */
using System.Collections.Generic;
using BeauCast;
using Lorbetor.Penalty;
using Lorbetor.Scripting;
using RuleScript;
using RuleScript.Data;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Keeps the challenge scene's objectives: collects them when the challenge begins,
    /// and tells the game when they change and when the required ones are complete or failed.
    /// The penalty meter reaching its limit fails the required objectives until live mode ends.
    /// </summary>
    public class ObjectivesManager : MonoBehaviour
    {
        static public class Message
        {
            static public readonly MsgType Cmd_Initialize = MsgType.Declare("ObjectivesManager.Cmd_Initialize").Immediate();
            static public readonly MsgType<ObjectiveResults> Initialized = MsgType.Declare<ObjectiveResults>("ObjectivesManager.Initialized").Immediate().Force();
            static public readonly MsgType Updated = MsgType.Declare("ObjectivesManager.Updated").Immediate();
            static public readonly MsgType<ObjectiveResults> RequiredStateChanged = MsgType.Declare<ObjectiveResults>("ObjectivesManager.RequiredStateChanged").Immediate();
            static public readonly MsgType<RSObjective> ObjectiveRankChanged = MsgType.Declare<RSObjective>("ObjectivesManager.ObjectiveRankChanged").Immediate();
        }

        static public class Triggers
        {
            [RSTrigger("objectives:updated", Name = "Lorbetor/Objectives/Updated", Global = true, Description = "Broadcasts when any objective changes")]
            static public readonly RSTriggerId Updated;

            [RSTrigger("objectives:required-complete", Name = "Lorbetor/Objectives/Required Complete", Global = true, Description = "Broadcasts when every required objective is complete")]
            static public readonly RSTriggerId RequiredComplete;

            [RSTrigger("objectives:required-failed", Name = "Lorbetor/Objectives/Required Failed", Global = true, Description = "Broadcasts when the required objectives are failed")]
            static public readonly RSTriggerId RequiredFailed;

            [RSTrigger("objectives:required-incomplete", Name = "Lorbetor/Objectives/Required Incomplete", Global = true, Description = "Broadcasts when the required objectives are no longer complete or failed")]
            static public readonly RSTriggerId RequiredIncomplete;
        }

        /// <summary>
        /// Kept sorted by display priority. These are also exactly the objectives holding this
        /// manager's listeners, so ReleaseObjectives must run before the list is cleared or
        /// rebuilt.
        /// </summary>
        private readonly List<RSObjective> m_Objectives = new List<RSObjective>();
        /// <summary>
        /// The last state broadcast. UpdateRequiredState compares against it so unchanged states
        /// are not broadcast again.
        /// </summary>
        private ObjectiveResults.State m_RequiredState = ObjectiveResults.State.Incomplete;
        private bool m_PenaltyLimitReached;
        /// <summary>
        /// The latest value from PenaltyManager. It is only copied into snapshots and never affects
        /// the required state.
        /// </summary>
        private float m_PenaltyMeterValue;
        private Messenger m_Messenger;

        /// <summary>
        /// The challenge's objectives.
        /// </summary>
        public IReadOnlyList<RSObjective> objectives
        {
            get { return m_Objectives; }
        }

        #region Unity Events

        private void Awake()
        {
            // Registering in Awake lets penalty and live-mode messages arrive before Initialize
            // runs, so a meter value sent early is already stored.
            m_Messenger = Messenger.Require(this)
                .Register(Message.Cmd_Initialize, Initialize)
                .Register<float>(PenaltyManager.Message.OnPenaltyMeterChanged, OnPenaltyMeterChanged)
                .Register(PenaltyManager.Message.PenaltyLimitReached, OnPenaltyLimitReached)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void OnDestroy()
        {
            // Removes this manager's listeners from objectives that may outlive it.
            ReleaseObjectives();
        }

        #endregion // Unity Events

        /// <summary>
        /// Collects the scene's objectives and reports their state.
        /// </summary>
        public void Initialize()
        {
            // Releasing first keeps a second Initialize from registering the same listeners twice.
            ReleaseObjectives();

            // FindObjectsOfType returns only active objects. Objectives from other loaded scenes
            // are skipped by the scene check below.
            RSObjective[] found = FindObjectsOfType<RSObjective>();
            for (int i = 0; i < found.Length; ++i)
            {
                if (found[i].gameObject.scene != gameObject.scene)
                    continue;
                m_Objectives.Add(found[i]);
                found[i].RegisterUpdateListener(OnObjectiveUpdated);
                found[i].RegisterResetListener(OnObjectiveReset);
            }
            // Ascending DisplayPriority. List.Sort is not stable, so objectives with equal
            // priority may end up in any order.
            m_Objectives.Sort((a, b) => a.Info.DisplayPriority.CompareTo(b.Info.DisplayPriority));

            // A new run starts without the penalty failure. Initialized is always broadcast here,
            // even when the state is unchanged.
            m_PenaltyLimitReached = false;
            m_RequiredState = EvaluateRequiredState();
            m_Messenger.Broadcast(Message.Initialized, CurrentResults());
        }

        private void ReleaseObjectives()
        {
            for (int i = 0; i < m_Objectives.Count; ++i)
            {
                // Objectives that Unity has already destroyed are not deregistered, but Clear
                // still drops them.
                if (m_Objectives[i])
                {
                    m_Objectives[i].DeregisterUpdateListener(OnObjectiveUpdated);
                    m_Objectives[i].DeregisterResetListener(OnObjectiveReset);
                }
            }
            m_Objectives.Clear();
        }

        #region Handlers

        /// <summary>
        /// Every change sends Updated. A rank change also sends the objective itself before the
        /// required state is re-evaluated.
        /// </summary>
        private void OnObjectiveUpdated(RSObjective inObjective, bool inbChangedRank)
        {
            m_Messenger.Broadcast(Message.Updated);
            if (inbChangedRank)
                m_Messenger.Broadcast(Message.ObjectiveRankChanged, inObjective);
            UpdateRequiredState();
        }

        private void OnObjectiveReset(RSObjective inObjective)
        {
            m_Messenger.Broadcast(Message.Updated);
            UpdateRequiredState();
        }

        /// <summary>
        /// Only stores the value, with no re-evaluation or broadcast; it appears in the next
        /// snapshot.
        /// </summary>
        private void OnPenaltyMeterChanged(float inValue)
        {
            m_PenaltyMeterValue = inValue;
        }

        private void OnPenaltyLimitReached()
        {
            m_PenaltyLimitReached = true;
            UpdateRequiredState();
        }

        private void OnLiveModeChanged(bool inbLive)
        {
            // Leaving live mode clears the penalty failure and lets the objectives decide the
            // state again. Entering live mode changes nothing here.
            if (!inbLive && m_PenaltyLimitReached)
            {
                m_PenaltyLimitReached = false;
                UpdateRequiredState();
            }
        }

        #endregion // Handlers

        /// <summary>
        /// Broadcasts on change only. For example, two updates that both leave the state Incomplete
        /// send no RequiredStateChanged.
        /// </summary>
        private void UpdateRequiredState()
        {
            ObjectiveResults.State state = EvaluateRequiredState();
            if (state != m_RequiredState)
            {
                m_RequiredState = state;
                m_Messenger.Broadcast(Message.RequiredStateChanged, CurrentResults());
            }
        }

        private ObjectiveResults CurrentResults()
        {
            // ToArray copies the list, so later sorting or clearing does not change a snapshot
            // already sent.
            return new ObjectiveResults(m_Objectives.ToArray(), m_RequiredState, m_PenaltyMeterValue);
        }

        private ObjectiveResults.State EvaluateRequiredState()
        {
            // A reached penalty limit overrides every objective, even ones that are complete.
            if (m_PenaltyLimitReached)
                return ObjectiveResults.State.Failed;

            int requiredCount = 0;
            bool allComplete = true;
            for (int i = 0; i < m_Objectives.Count; ++i)
            {
                RSObjective objective = m_Objectives[i];
                // Destroyed objectives and objectives that are not Required are ignored.
                if (!objective || objective.Info.Type != RSObjectiveType.Required)
                    continue;

                ++requiredCount;
                // A single failed required objective fails the whole set, and the loop stops at
                // the first one.
                if (objective.IsFailed())
                    return ObjectiveResults.State.Failed;
                if (!objective.IsComplete())
                    allComplete = false;
            }

            // With no required objectives the result is Incomplete, never Complete. For example,
            // with required A complete and B incomplete the result is Incomplete; once both are
            // complete it is Complete.
            return requiredCount > 0 && allComplete ? ObjectiveResults.State.Complete : ObjectiveResults.State.Incomplete;
        }
    }
}
