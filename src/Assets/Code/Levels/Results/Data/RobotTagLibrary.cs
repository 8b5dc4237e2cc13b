/*
 * Looks up robot tags in one authored array. Every query is a linear scan of m_Tags that skips
 * null entries and compares each tag's parsed Guid. GetTag is the base of the id lookups:
 * GetCatergory and GetString turn a miss into Unknown or an empty string. The list methods fill a
 * list the caller provides.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Every robot tag, found by id or by category.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Robot/Robot Tag Library", fileName = "RobotTagLibrary")]
    public class RobotTagLibrary : ScriptableObject
    {
        [SerializeField] private RobotTag[] m_Tags = new RobotTag[0];
        [SerializeField] private LocalizedString m_ActionLabel = "Actions";
        [SerializeField] private LocalizedString m_ControlsLabel = "Controls";
        [SerializeField] private LocalizedString m_TraitLabel = "Traits";

        public string actionLabel { get { return m_ActionLabel; } }
        public string controlsLabel { get { return m_ControlsLabel; } }
        public string traitLabel { get { return m_TraitLabel; } }

        /// <summary>
        /// Finds the tag with the given id.
        /// </summary>
        public bool GetTag(Guid inId, out RobotTag outTag)
        {
            // The first matching tag wins, so a duplicated id hides its later entries.
            for (int i = 0; i < m_Tags.Length; ++i)
            {
                if (m_Tags[i] != null && m_Tags[i].id == inId)
                {
                    outTag = m_Tags[i];
                    return true;
                }
            }

            outTag = null;
            return false;
        }

        /// <summary>
        /// Category of the tag with the given id; Unknown if there is none.
        /// </summary>
        public RobotTag.Category GetCatergory(Guid inId)
        {
            RobotTag tag;
            return GetTag(inId, out tag) ? tag.category : RobotTag.Category.Unknown;
        }

        /// <summary>
        /// Fills the list with the tags of a category.
        /// </summary>
        public void GetTags(RobotTag.Category inCategory, List<RobotTag> outTags)
        {
            // Clears the list first, so it holds only this category's tags, in array order.
            outTags.Clear();
            for (int i = 0; i < m_Tags.Length; ++i)
            {
                if (m_Tags[i] != null && m_Tags[i].category == inCategory)
                    outTags.Add(m_Tags[i]);
            }
        }

        /// <summary>
        /// Text of the tag with the given id; empty if there is none.
        /// </summary>
        public string GetString(Guid inId)
        {
            RobotTag tag;
            return GetTag(inId, out tag) ? tag.tag : string.Empty;
        }

        /// <summary>
        /// Adds the text of each known tag to the list.
        /// </summary>
        public void GetStrings(IEnumerable<Guid> inIds, List<string> outStrings)
        {
            // Unlike GetTags, this appends without clearing. Unknown ids are skipped, so three ids
            // with one unknown add two strings.
            foreach (Guid id in inIds)
            {
                RobotTag tag;
                if (GetTag(id, out tag))
                    outStrings.Add(tag.tag);
            }
        }
    }
}
