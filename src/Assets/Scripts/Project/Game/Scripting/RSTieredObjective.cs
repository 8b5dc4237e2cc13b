/*
 * An objective whose rank comes from a set of active tiers. While incomplete or completed, the
 * rank is the highest-priority active tier, or the incomplete rank when none is active. SetTier
 * adds or removes a tier id and compares the rank before and after. When the rank changes, the
 * objective moves to completed or incomplete depending on whether the new rank completes it;
 * otherwise only an update is dispatched. Resetting clears the set, and the set is saved and
 * restored through a small custom persist object.
 */
using System;
using System.Collections.Generic;
using BeauData;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting {
    [RSComponent("tiered-objective"), AddComponentMenu("Scripting/Objectives/RS Tiered Objective")]
    public sealed class RSTieredObjective : RSObjective, IRSCustomPersistDataProvider {
        /// <summary>
        /// May hold ids not found in m_Tiers, because the context-free overloads skip the tier
        /// lookup. Such ids never affect the rank.
        /// </summary>
        [NonSerialized] private HashSet<RSObjectiveRankId> m_ActiveTiers = new HashSet<RSObjectiveRankId>();

        #region Inspector

        [SerializeField, Header("Tiers"), Tooltip("All ranks")] private RSObjectiveRankInfo[] m_Tiers = null;

        #endregion // Inspector

        #region Objective

        protected override RSObjectiveRankInfo GetCurrentRank() {
            switch(m_CurrentState) {
                case State.Completed:
                case State.Incomplete: {
                        // Also used in the Completed state, so a completed objective with no
                        // active tiers still reports the incomplete rank.
                        return FindHighestTier(m_ActiveTiers) ?? m_IncompleteRank;
                    }
            }

            return base.GetCurrentRank();
        }

        private RSObjectiveRankInfo FindHighestTier(HashSet<RSObjectiveRankId> inActiveTiers) {
            int foundPriority = int.MinValue;
            RSObjectiveRankInfo foundTier = null;

            // Scans from the last tier with a strict comparison, so among active tiers of equal
            // priority the later one wins: with A and B both priority 1 and both active, B is
            // returned. Returns null when no configured tier is active.
            for (int i = m_Tiers.Length - 1; i >= 0; --i) {
                RSObjectiveRankInfo tier = m_Tiers[i];
                int priority = tier.Priority();
                if (priority > foundPriority && inActiveTiers.Contains(tier.Id())) {
                    foundTier = tier;
                    foundPriority = priority;
                }
            }

            return foundTier;
        }

        private RSObjectiveRankInfo FindTier(RSObjectiveRankId inTierId) {
            // With duplicate ids, the last matching entry is the one returned.
            for (int i = m_Tiers.Length - 1; i >= 0; --i) {
                if (m_Tiers[i].Id() == inTierId) {
                    return m_Tiers[i];
                }
            }

            return null;
        }

        protected override bool GetChangedFromDefault() {
            // Any active tier marks the objective as changed from its default, even if the base
            // state is unchanged.
            return m_ActiveTiers.Count > 0 || base.GetChangedFromDefault();
        }

        protected override bool IsRankActive(RSObjectiveRankId inRankId) {
            switch(inRankId) {
                case RSObjectiveRankId.Failed: {
                        return m_CurrentState == State.Failed;
                    }
                case RSObjectiveRankId.Incomplete: {
                        return m_CurrentState == State.Incomplete;
                    }
                default: {
                        // A tier not marked active still counts as active when its priority is at
                        // or below the highest active tier's. With Bronze 1, Silver 2 and Gold 3
                        // and only Gold active, Silver reports active. Ids with no configured tier
                        // report inactive.
                        if (m_ActiveTiers.Contains(inRankId)) {
                            return true;
                        }

                        RSObjectiveRankInfo rank = FindTier(inRankId);
                        if (rank == null) {
                            return false;
                        }

                        RSObjectiveRankInfo currentRank = FindHighestTier(m_ActiveTiers);
                        if (currentRank == null) {
                            return false;
                        }

                        return currentRank.Priority() >= rank.Priority();
                    }
            }
        }

        protected override bool ResetState(bool inbForce, bool inbDispatch = true) {
            bool tierDirty = false;
            if (m_ActiveTiers.Count > 0) {
                m_ActiveTiers.Clear();
                tierDirty = true;
            }

            // If the base reset changed nothing but tiers were cleared, an update is dispatched
            // here so listeners still see the change. The result is true when either part changed.
            bool stateDirty = base.ResetState(inbForce, inbDispatch);
            if (!stateDirty && tierDirty && inbDispatch) {
                DispatchUpdate(false);
            }

            return stateDirty || tierDirty;
        }

        #endregion // Objective

        #region Tiers

        /// <summary>
        /// Returns if the given tier is active.
        /// </summary>
        public bool IsTierActive(RSObjectiveRankId inTierId) {
            return IsTierActive(null, inTierId);
        }

        /// <summary>
        /// Returns if the given tier is active.
        /// </summary>
        [RSQuery("tiered-objective:is-tier-active", Name = "Lorbetor/Objective/Tiered/Is Tier Active")]
        public bool IsTierActive(IScriptContext inContext, [RSParameter("Tier Id")] RSObjectiveRankId inTierId) {
            // Validation and logging happen only with a context; context-free calls just test the
            // set.
            if (inContext != null && FindTier(inTierId) == null) {
                inContext.Logger?.Error("No tier with id {0} on entity {1}", inTierId, Entity.Id);
                return false;
            }

            return m_ActiveTiers.Contains(inTierId);
        }

        /// <summary>
        /// Activates the given tier.
        /// </summary>
        public void ActivateTier(RSObjectiveRankId inTierId) {
            ActivateTier(null, inTierId);
        }

        /// <summary>
        /// Activates the given tier.
        /// </summary>
        [RSAction("tiered-objective:activate-tier", Name = "Lorbetor/Objective/Tiered/Activate Tier")]
        public void ActivateTier(IScriptContext inContext, [RSParameter("Tier Id")] RSObjectiveRankId inTierId) {
            SetTier(inContext, inTierId, true);
        }

        /// <summary>
        /// Deactivates the given tier.
        /// </summary>
        public void DeactivateTier(RSObjectiveRankId inTierId) {
            DeactivateTier(null, inTierId);
        }

        /// <summary>
        /// Deactivates the given tier.
        /// </summary>
        [RSAction("tiered-objective:deactivate-tier", Name = "Lorbetor/Objective/Tiered/Deactivate Tier")]
        public void DeactivateTier(IScriptContext inContext, [RSParameter("Tier Id")] RSObjectiveRankId inTierId) {
            SetTier(inContext, inTierId, false);
        }

        /// <summary>
        /// Sets the activity of the given tier.
        /// </summary>
        public void SetTier(RSObjectiveRankId inTierId, bool inbActive) {
            SetTier(null, inTierId, inbActive);
        }

        /// <summary>
        /// Sets the activity of the given tier.
        /// </summary>
        [RSAction("tiered-objective:set-tier", Name = "Lorbetor/Objective/Tiered/Set Tier")]
        public void SetTier(IScriptContext inContext, [RSParameter("Tier Id")] RSObjectiveRankId inTierId, [RSParameter("Active")] bool inbActive) {
            if (inContext != null && FindTier(inTierId) == null) {
                inContext.Logger?.Error("No tier with id {0} on entity {1}", inTierId, Entity.Id);
                return;
            }

            // Already in the requested state: no rank check and no dispatch.
            if (m_ActiveTiers.Contains(inTierId) == inbActive) {
                return;
            }

            // The rank is read before changing the set so that a rank change can be detected by
            // the reference comparison below.
            RSObjectiveRankInfo oldRank = GetCurrentRank();
            
            if (inbActive) {
                m_ActiveTiers.Add(inTierId);
            } else {
                m_ActiveTiers.Remove(inTierId);
            }

            RSObjectiveRankInfo newRank = GetCurrentRank();
            bool statusChanged = false;
            bool bDispatch = false;

            // A changed rank decides the status: a completing rank calls SetCompleted, and any
            // other rank calls SetIncomplete. When the rank changed but the status setter reports
            // no change, DispatchUpdate(true) runs; an unchanged rank gives DispatchUpdate(false).
            if (oldRank != newRank) {
                bDispatch = true;
                if (newRank.CompletesObjective()) {
                    statusChanged = SetCompleted(true);
                } else {
                    statusChanged = SetIncomplete(true);
                }
            }

            if (!statusChanged) {
                DispatchUpdate(bDispatch);
            }
        }

        #endregion // Tiers

        #region Persist

        /// <summary>
        /// Holds a copy of the active tier set. Version 1 serializes it under the key activeTiers,
        /// and Clone and CopyFrom go through CloneUtils.
        /// </summary>
        private class CustomData : IRSCustomPersistData {
            public HashSet<RSObjectiveRankId> ActiveTiers;

            ushort ISerializedVersion.Version {
                get { return 1; }
            }

            void ISerializedObject.Serialize(Serializer ioSerializer) {
                ioSerializer.EnumSet("activeTiers", ref ActiveTiers);
            }

            IRSCustomPersistData ICopyCloneable<IRSCustomPersistData>.Clone() {
                CustomData data = new CustomData();
                data.ActiveTiers = CloneUtils.Clone(ActiveTiers);
                return data;
            }

            void ICopyCloneable<IRSCustomPersistData>.CopyFrom(IRSCustomPersistData inClone) {
                CustomData data = (CustomData) inClone;
                CloneUtils.CopyFrom(ref ActiveTiers, data.ActiveTiers);
            }
        }

        void IRSCustomPersistDataProvider.GetCustomPersistData(ref IRSCustomPersistData ioObject, int inFlags) {
            // The persist object is reused when one is passed in. The set is copied so later tier
            // changes don't alter the saved data.
            CustomData data = ScriptUtils.CacheObject<CustomData, IRSCustomPersistData>(ref ioObject);
            if (data.ActiveTiers == null) {
                data.ActiveTiers = new HashSet<RSObjectiveRankId>(m_ActiveTiers);
            } else {
                data.ActiveTiers.Clear();
                            foreach(var tier in m_ActiveTiers) {
                    data.ActiveTiers.Add(tier);
                }
            }
        }

        void IRSCustomPersistDataProvider.RestoreCustomPersistData(IRSCustomPersistData inObject, int inFlags, IScriptContext inContext) {
            CustomData data = (CustomData) inObject;
            // A null object leaves the current tiers untouched. The set is refilled in place, so
            // the field keeps referring to the same HashSet. No rank check or dispatch happens
            // here.
            if (data != null) {
                m_ActiveTiers.Clear();
                foreach (var tier in data.ActiveTiers) {
                    m_ActiveTiers.Add(tier);
                }
            }
        }

        #endregion // Persist
    }
}
