/*
 * Static store shared across the repair menu: LorbetorRepairSelectionGroup writes the group and
 * header-bit tuples here before broadcasting them, so the values outlive the sending object.
 */
using System;
using System.Collections.Generic;

namespace Lorbetor
{
    /// <summary>
    /// Holds the selected repair group's data so the LorbetorRepairPopUpUI can load
    /// in sync with the matching LorbetorRepairGroup.
    /// </summary>
    public static class LorbetorRepairPopUpInfo
    {
        public static Tuple<int, List<int>> m_HeaderBitInfo;
        public static Tuple<Campaign, List<ChallengeMetadata>> m_GroupInfo;
        public static uint m_NextRequiredAmount;
        public static int m_LastCurrentAmount;
    }
}
