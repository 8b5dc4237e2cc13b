/*
 * Holds a human's left and right hands and appends both, left then right, to a caller's list
 * without clearing it or skipping unassigned hands.
 */
using System;
using System.Collections.Generic;

namespace Lorbetor.Humans
{
    /// <summary>
    /// A human's two hands
    /// </summary>
    [Serializable]
    public class HumanHands
    {
        public HumanHand left;
        public HumanHand right;

        /// <summary>
        /// Adds both hands to the list, left first
        /// </summary>
        public void GetHands(List<HumanHand> outList)
        {
            outList.Add(left);
            outList.Add(right);
        }
    }
}
