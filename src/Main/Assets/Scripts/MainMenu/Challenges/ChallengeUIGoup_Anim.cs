/*
 * Adds a way to start the shared unlock animation as a coroutine on this object.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// An inventory group unlocked with a challenge group.
    /// </summary>
    public class ChallengeUIGoup_Anim : ChallengeUILockAnim
    {
        private Coroutine m_Unlock;

        /// <summary>
        /// Starts the unlock animation.
        /// </summary>
        public void AnimateUnlock()
        {
            // Stops an animation still running so two never change the scale at once. An inactive
            // object can't start a coroutine, so it jumps straight to the unlocked look.
            if (m_Unlock != null)
                StopCoroutine(m_Unlock);
            m_Unlock = isActiveAndEnabled ? StartCoroutine(UnlockRoutine()) : null;
            if (m_Unlock == null)
                SetUnlocked();
        }
    }
}
