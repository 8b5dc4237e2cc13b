/*
 * Pooled per-collider state: an identifier, one FilterSignal per continuous filter, and whether
 * the collider currently passes. Update drives each signal through a caller-supplied delegate and
 * passes only when every signal is active. UpdateMinimal passes whenever the collider is still
 * trackable. OnFree resets everything so a reused tracker starts clean, keeping the signal array
 * whose length was fixed at construction.
 */
using System;
using BeauPools;
using BeauUtil;
using Lorbetor.Scripting.Filters;
using RuntimeUndo;
using UnityEngine;

namespace Lorbetor.Scripting.Tracking
{
    /// <summary>
    /// Tracks a singular collider, and its associated data.
    /// </summary>
    public sealed class ColliderTracker : IPooledObject<ColliderTracker>
    {
        private TrackedColliderId m_ObjectId;
        private FilterSignal[] m_Signals = null;
        private bool m_Pass = false;

        #region Lifecycle

        public ColliderTracker(int inFilterCount)
        {
            // Resizing a null array creates a new array of inFilterCount default signals, all at 0
            // and inactive.
            Array.Resize(ref m_Signals, inFilterCount);
        }

        #endregion // Lifecycle

        #region Track

        /// <summary>
        /// Begins tracking a collider.
        /// </summary>
        public void Track(TrackedColliderId inObjectId)
        {
            m_ObjectId = inObjectId;
        }

        /// <summary>
        /// Evaluates a filter state.
        /// </summary>
        public bool Update(EvaluateContinuousFilterDelegate inDelegate, float inDeltaTime)
        {
            // A collider that can no longer be tracked stops passing and reports false, so the
            // owner can drop this tracker.
            if (!m_ObjectId.ShouldTrack())
            {
                m_Pass = false;
                return false;
            }

            bool bResult = true;
            // Every filter is evaluated even after one fails, so each signal keeps ramping toward
            // its own state. With zero filters, the tracker always passes.
            for(int i = 0; i < m_Signals.Length; ++i)
            {
                inDelegate(m_ObjectId, i, ref m_Signals[i], inDeltaTime);
                bResult &= m_Signals[i].IsActive();
            }

            m_Pass = bResult;

            return true;
        }

        public bool UpdateMinimal()
        {
            if (!m_ObjectId.ShouldTrack())
            {
                m_Pass = false;
                return false;
            }

            m_Pass = true;
            return true;
        }

        /// <summary>
        /// Returns if this tracker is tracking the given object.
        /// </summary>
        public bool IsTracking(int inZoneIndex, Collider inCollider)
        {
            // Matches on zone and the exact collider instance, so the same collider in two zones
            // has two trackers.
            return m_ObjectId.ZoneId == inZoneIndex && ReferenceEquals(m_ObjectId.Collider, inCollider);
        }

        /// <summary>
        /// Entity corresponding to this object.
        /// </summary>
        public RSEntity Entity()
        {
            return m_ObjectId.Entity;
        }

        /// <summary>
        /// Returns if this object has passed.
        /// </summary>
        public bool Passes()
        {
            return m_Pass;
        }

        #endregion // Track

        #region IPooledObject

        void IPooledObject<ColliderTracker>.OnAlloc()
        {
        }

        void IPooledObject<ColliderTracker>.OnConstruct(IPool<ColliderTracker> inPool)
        {
        }

        void IPooledObject<ColliderTracker>.OnDestruct()
        {
        }

        void IPooledObject<ColliderTracker>.OnFree()
        {
            // Signals go back to 0 and inactive, so a reused tracker does not inherit ramp
            // progress.
            m_ObjectId = default(TrackedColliderId);
            if (m_Signals != null)
            {
                for(int i = 0; i < m_Signals.Length; ++i)
                {
                    m_Signals[i].Reset();
                }
            }
            m_Pass = false;
        }

        #endregion // IPooledObject
    
        #region Debug

        public DebugInfo GetDebugInfo() {
            return new DebugInfo(m_ObjectId, m_Signals);
        }

        public struct DebugInfo {
            public readonly TrackedColliderId ColliderId;
            public readonly FilterSignal[] Signals;

            public DebugInfo(TrackedColliderId inCollider, FilterSignal[] inSignals) {
                ColliderId = inCollider;
                // Cloning copies the signal structs, so the snapshot does not change as the
                // tracker keeps updating.
                Signals = (FilterSignal[]) inSignals.Clone();
            }
        }

        #endregion // Debug
    }
}
