/*
 * Holds a campaign's data as a ScriptableObject asset: an id, a title, a logo, score data and a
 * tree of groups. Each group carries its unlock rules, its challenges and optional sub-groups.
 * Readers walk the tree depth-first in three ways: GetChildBranches collects the groups
 * themselves, FindLeafDataByDepth collects challenges down to a depth, and GetLeaves wraps every
 * challenge in order, optionally skipping unavailable groups. Only FindLeafDataByDepth clears the
 * output list, and only when asked, so callers can gather into one list across calls. Null
 * challenge slots are always skipped.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A campaign: groups of challenges, each group unlocked by a number of bits.
    /// A group may hold a sub-group (a robot repair group shown after it).
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Progression/Campaign", fileName = "Campaign")]
    public class Campaign : ScriptableObject
    {
        #region Inspector

        [SerializeField] private string m_Id = null;
        [SerializeField] private LocalizedString m_Title;
        [SerializeField] private Sprite m_Logo = null;
        [SerializeField] private CampaignScoreData m_ScoreData;
        [SerializeField] private CampaignGroupNode[] m_Groups = new CampaignGroupNode[0];

        #endregion // Inspector

        /// <summary>
        /// Cache of the parsed m_Id; not serialized, so it is rebuilt from the string after each
        /// load.
        /// </summary>
        [NonSerialized] private Guid m_Guid;

        public Guid id
        {
            get
            {
                // Parses on first read and keeps the result. An empty m_Id leaves the id as
                // Guid.Empty, and a string that is not a Guid makes Guid.Parse throw
                // FormatException.
                if (m_Guid == Guid.Empty && !string.IsNullOrEmpty(m_Id))
                    m_Guid = Guid.Parse(m_Id);
                return m_Guid;
            }
        }

        public string title
        {
            // The localized string is turned into text on every read, not stored.
            get { return m_Title; }
        }

        public Sprite logo
        {
            get { return m_Logo; }
        }

        public CampaignScoreData scoreData
        {
            get { return m_ScoreData; }
        }

        /// <summary>
        /// Adds the groups under the given group (the top groups if null); with inbRecursive, their sub-groups too.
        /// </summary>
        public void GetChildBranches(List<CampaignGroupNode> outBranches, bool inbRecursive, CampaignGroupNode inParent)
        {
            // A null parent means the campaign root, whose children are the top-level groups.
            CampaignGroupNode[] children = inParent == null ? m_Groups : inParent.children;
            // A node's children may be null, so the walk stops there.
            if (children == null)
                return;

            // Pre-order: each group is added before its sub-groups, so top groups A (with A1) and
            // B give A, A1, B when recursive.
            for (int i = 0; i < children.Length; ++i)
            {
                outBranches.Add(children[i]);
                if (inbRecursive)
                    GetChildBranches(outBranches, true, children[i]);
            }
        }

        /// <summary>
        /// Adds the challenges found inDepth levels below the group (1: the group's own challenges);
        /// with inbIncludeShallower, those found on the way down too. inbClear empties the list first.
        /// </summary>
        public void FindLeafDataByDepth(List<ChallengeMetadata> outData, CampaignGroupNode inNode, int inDepth, bool inbIncludeShallower, bool inbClear)
        {
            if (inbClear)
                outData.Clear();
            // A depth below 1 asks for nothing.
            if (inDepth < 1)
                return;

            // The root holds no challenges of its own, so depth 1 from the root finds nothing. A
            // deeper search starts one level lower in each top group; for example, depth 2 from
            // null gives the top groups' own challenges.
            if (inNode == null)
            {
                if (inDepth == 1)
                    return;
                for (int i = 0; i < m_Groups.Length; ++i)
                    FindLeafDataByDepth(outData, m_Groups[i], inDepth - 1, inbIncludeShallower, false);
                return;
            }

            // With inbIncludeShallower every level on the way down adds its challenges. For
            // example, depth 3 from a group adds its own, its children's and its grandchildren's
            // challenges; without the flag, only the grandchildren's.
            if (inDepth == 1 || inbIncludeShallower)
            {
                // The challenges getter never returns null, so the loop needs no check.
                ChallengeMetadata[] challenges = inNode.challenges;
                for (int i = 0; i < challenges.Length; ++i)
                {
                    if (challenges[i] != null)
                        outData.Add(challenges[i]);
                }
            }

            if (inDepth > 1 && inNode.children != null)
            {
                for (int i = 0; i < inNode.children.Length; ++i)
                    FindLeafDataByDepth(outData, inNode.children[i], inDepth - 1, inbIncludeShallower, false);
            }
        }

        /// <summary>
        /// Adds every challenge of the campaign, in order; unless inbIncludeUnavailable, leaves out the groups not yet available.
        /// </summary>
        public void GetLeaves(List<ChallengeMetadataNode> outLeaves, bool inbIncludeUnavailable = true)
        {
            // Does not clear outLeaves, and each call appends new wrapper objects.
            for (int i = 0; i < m_Groups.Length; ++i)
                AddLeaves(outLeaves, m_Groups[i], inbIncludeUnavailable);
        }

        private void AddLeaves(List<ChallengeMetadataNode> outLeaves, CampaignGroupNode inNode, bool inbIncludeUnavailable)
        {
            // An unavailable group is skipped together with all its sub-groups, even those marked
            // available.
            if (inNode == null || (!inbIncludeUnavailable && inNode.data.isUnavailable))
                return;

            ChallengeMetadata[] challenges = inNode.challenges;
            for (int i = 0; i < challenges.Length; ++i)
            {
                if (challenges[i] != null)
                    outLeaves.Add(new ChallengeMetadataNode(challenges[i]));
            }

            if (inNode.children != null)
            {
                for (int i = 0; i < inNode.children.Length; ++i)
                    AddLeaves(outLeaves, inNode.children[i], inbIncludeUnavailable);
            }
        }
    }

    /// <summary>
    /// A group of challenges in a campaign.
    /// </summary>
    [Serializable]
    public class CampaignGroupNode
    {
        /// <summary>
        /// Non-null by default; AddLeaves reads data.isUnavailable without a null check.
        /// </summary>
        [SerializeField] private CampaignGroup m_Data = new CampaignGroup();
        [SerializeField] private ChallengeMetadata[] m_Challenges = new ChallengeMetadata[0];
        /// <summary>
        /// Unlike challenges, this array is passed through as it is, so readers check it for null.
        /// </summary>
        [SerializeField] private CampaignGroupNode[] m_Children = new CampaignGroupNode[0];

        public CampaignGroup data
        {
            get { return m_Data; }
        }

        public ChallengeMetadata[] challenges
        {
            // Replaces a null array with an empty one on first read, so callers can loop without a
            // null check.
            get { return m_Challenges ?? (m_Challenges = new ChallengeMetadata[0]); }
        }

        public CampaignGroupNode[] children
        {
            get { return m_Children; }
        }
    }

    /// <summary>
    /// What a campaign group shows and needs.
    /// </summary>
    [Serializable]
    public class CampaignGroup
    {
        [SerializeField] private LocalizedString m_DisplayName;
        [SerializeField, Tooltip("Bits the player needs to unlock the group's challenges")] private uint m_RequiredBits = 0;
        [SerializeField, Tooltip("Shown as coming soon: its challenges can't be played")] private bool m_IsUnavailable = false;
        [SerializeField, Tooltip("Inventory unlocked with the group")] private InventoryGroup[] m_UnlockGroups = new InventoryGroup[0];

        public string displayName
        {
            get { return m_DisplayName; }
        }

        public uint requiredBits
        {
            get { return m_RequiredBits; }
        }

        public bool isUnavailable
        {
            get { return m_IsUnavailable; }
        }

        public InventoryGroup[] unlockGroups
        {
            get { return m_UnlockGroups; }
        }

        /// <summary>
        /// Takes the bits required by another group (a sub-group unlocks with its parent).
        /// </summary>
        public void SetRequiredBits(CampaignGroup inOther)
        {
            // Reads the other group's private field directly, so inOther must not be null. Only
            // the bits are copied, not the name, availability or unlocks.
            m_RequiredBits = inOther.m_RequiredBits;
        }
    }

    /// <summary>
    /// A challenge of a campaign.
    /// </summary>
    public class ChallengeMetadataNode
    {
        /// <summary>
        /// GetLeaves makes a new node for each challenge on every call.
        /// </summary>
        private readonly ChallengeMetadata m_Data;

        public ChallengeMetadataNode(ChallengeMetadata inData)
        {
            m_Data = inData;
        }

        public ChallengeMetadata data
        {
            get { return m_Data; }
        }
    }
}
