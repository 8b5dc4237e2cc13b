/*
 * Hands the shared unlock animation to the caller, so the caller decides when and in what order it
 * plays.
 */
using System.Collections;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A challenge's card on the challenge select screen, locked until the player has its group's bits.
    /// </summary>
    public class ChallengeUIItem_Anim : ChallengeUILockAnim
    {
        /// <summary>
        /// Unlocks the card with an animation; the routine ends with it.
        /// </summary>
        public IEnumerator AnimateUnlock()
        {
            // Nothing happens, not even the switch to the unlocked look, until the caller iterates
            // the routine.
            return UnlockRoutine();
        }
    }
}
