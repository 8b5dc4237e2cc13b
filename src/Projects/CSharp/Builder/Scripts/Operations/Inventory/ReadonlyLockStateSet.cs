/*
 * Wraps a set of locked asset hash ids for lookup only; a default value has no set, reports
 * isNull, and treats every id as unlocked.
 */
using System.Collections.Generic;

namespace Lorbetor
{
    /// <summary>
    /// The assets that were locked when the set was taken.
    /// </summary>
    public struct ReadonlyLockStateSet
    {
        private readonly HashSet<int> m_Locked;

        public ReadonlyLockStateSet(HashSet<int> inLocked)
        {
            // Keeps the caller's set itself, so later changes to that set show through here.
            m_Locked = inLocked;
        }

        /// <summary>
        /// If the set was never taken.
        /// </summary>
        public bool isNull { get { return m_Locked == null; } }

        public bool IsLocked(int inHashId)
        {
            // The null check lets a default struct answer false instead of throwing.
            return m_Locked != null && m_Locked.Contains(inHashId);
        }
    }
}
