/*
 * Holds one robot tag's authored data: its id as text, its category, its localized label and its
 * badge look. The id is turned into a Guid on first read and cached. That Guid is what saved
 * robots and RobotTagLibrary compare against.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A tag that describes a robot (what it does, how it is controlled, a badge it earned...).
    /// Saved robots keep the ids of their tags.
    /// </summary>
    [Serializable]
    public class RobotTag
    {
        public enum Category
        {
            /// <summary>
            /// Unity stores enum fields as numbers, so reordering these members changes the
            /// category of existing tags.
            /// </summary>
            Unknown = -1,

            /// <summary>What the robot does.</summary>
            Action,
            /// <summary>How the robot is controlled.</summary>
            Control,
            /// <summary>What the robot is like.</summary>
            Trait,
            /// <summary>Earned by completing a challenge's objective.</summary>
            ObjectiveTag,
            /// <summary>Given by the game, not chosen by the player.</summary>
            Authoritative,
            /// <summary>Shown as a badge on the robot's file.</summary>
            Badge
        }

        [SerializeField] private string m_Id = null;
        [SerializeField] private Category m_Category = Category.Action;
        [SerializeField] private LocalizedString m_Tag;
        [SerializeField] private Sprite m_TagBadge = null;
        [SerializeField] private Color m_BadgeColor = Color.white;
        [SerializeField] private int m_BadgeOrder = 0;

        [NonSerialized] private Guid m_Guid;

        public Guid id
        {
            get
            {
                // Parsed only once. An id that is not a valid Guid throws FormatException here,
                // and a tag without an id is never parsed.
                if (m_Guid == Guid.Empty && !string.IsNullOrEmpty(m_Id))
                    m_Guid = Guid.Parse(m_Id);
                return m_Guid;
            }
        }

        public Category category
        {
            get { return m_Category; }
        }

        public string tag
        {
            // LocalizedString converts to the text of the current language on each read.
            get { return m_Tag; }
        }

        public Sprite tagBadge
        {
            get { return m_TagBadge; }
        }

        public Color badgeColor
        {
            get { return m_BadgeColor; }
        }

        /// <summary>
        /// Order of the badge among a robot's badges.
        /// </summary>
        public int badgeOrder
        {
            get { return m_BadgeOrder; }
        }
    }
}
