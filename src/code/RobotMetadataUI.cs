/*
 * A MonoBehaviour panel that fills text fields and indicator objects from a RobotMetadata and,
 * when given, the browser's FileItem for the same file. SetMetadata and SetWritable are
 * independent of each other. The first sets the texts, the tag list and the scripted indicator;
 * the second sets the read-only and prebuilt indicators and the two flags. Every inspector
 * reference may be left empty, because each write checks for null first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Robot browser panel describing the selected robot file:
    /// name, creator, description, part count, tags, and whether it is prebuilt, scripted or read-only.
    /// </summary>
    public class RobotMetadataUI : MonoBehaviour {

        #region Inspector

        [SerializeField] private GameObject         m_Content = null;
        [SerializeField] private TextMeshProUGUI    m_NameText = null;
        [SerializeField] private TextMeshProUGUI    m_CreatorText = null;
        [SerializeField] private TextMeshProUGUI    m_DescriptionText = null;
        [SerializeField] private TextMeshProUGUI    m_PartCountText = null;
        [SerializeField] private TextMeshProUGUI    m_TagsText = null;
        [SerializeField] private GameObject         m_PrebuiltIndicator = null;
        [SerializeField] private GameObject         m_ScriptedIndicator = null;
        [SerializeField] private GameObject         m_ReadOnlyIndicator = null;
        [SerializeField] private RobotTagLibrary    m_TagLibrary = null;

        #endregion // Inspector

        /// <summary>
        /// These lists are reused on each SetMetadata to collect tag ids and their display names
        /// without allocating new lists.
        /// </summary>
        private readonly List<Guid> m_Tags = new List<Guid>();
        private readonly List<string> m_TagNames = new List<string>();

        /// <summary>
        /// Metadata shown, null if none.
        /// </summary>
        public RobotMetadata metadata { get; private set; }

        /// <summary>
        /// If the selected file can be overwritten or deleted.
        /// </summary>
        public bool writable { get; private set; }

        /// <summary>
        /// If the selected file ships with the game.
        /// </summary>
        public bool prebuilt { get; private set; }

        /// <summary>
        /// Marks the selected file as writable or not, and as prebuilt or not.
        /// </summary>
        public void SetWritable(bool inWritable, bool inPrebuilt) {
            writable = inWritable;
            prebuilt = inPrebuilt;

            if (m_ReadOnlyIndicator != null)
                m_ReadOnlyIndicator.SetActive(!inWritable);
            if (m_PrebuiltIndicator != null)
                m_PrebuiltIndicator.SetActive(inPrebuilt);
        }

        /// <summary>
        /// Shows the metadata of the selected file (null hides the panel's content).
        /// The item, when given, supplies the file name and the description and tags edited in the browser.
        /// </summary>
        public void SetMetadata(RobotMetadata inData, FileItem inItem) {
            metadata = inData;

            // Clearing hides the content and blanks every text and the scripted indicator. It
            // leaves the read-only and prebuilt indicators as SetWritable last set them.
            if (inData == null) {
                if (m_Content != null)
                    m_Content.SetActive(false);
                SetText(m_NameText, string.Empty);
                SetText(m_CreatorText, string.Empty);
                SetText(m_DescriptionText, string.Empty);
                SetText(m_PartCountText, string.Empty);
                SetText(m_TagsText, string.Empty);
                if (m_ScriptedIndicator != null)
                    m_ScriptedIndicator.SetActive(false);
                return;
            }

            if (m_Content != null)
                m_Content.SetActive(true);

            // The item's file name takes precedence. A null or empty one falls back to the
            // metadata's name.
            string name = inItem != null ? inItem.fileName : inData.name;
            if (string.IsNullOrEmpty(name))
                name = inData.name;
            SetText(m_NameText, name ?? string.Empty);
            SetText(m_CreatorText, inData.creatorProfileName ?? string.Empty);

            // Any non-null item description, even an empty one, replaces the metadata's, so a
            // description cleared in the browser shows as empty.
            string description = inItem != null && inItem.description != null ? inItem.description : inData.description;
            SetText(m_DescriptionText, description ?? string.Empty);

            // The part count is the number of ids in partIds. With no list, the field is blank
            // rather than 0.
            SetText(m_PartCountText, inData.partIds != null ? inData.partIds.Count.ToString() : string.Empty);

            m_Tags.Clear();
            // Item tags are used only when there is at least one. An item with no tags shows the
            // metadata's tags instead.
            if (inItem != null && inItem.tags.Count > 0)
                m_Tags.AddRange(inItem.tags);
            else
                inData.GetTags(m_Tags);

            m_TagNames.Clear();
            if (m_TagLibrary != null)
                m_TagLibrary.GetStrings(m_Tags, m_TagNames);
            SetText(m_TagsText, string.Join(", ", m_TagNames));

            if (m_ScriptedIndicator != null)
                m_ScriptedIndicator.SetActive(inData.isScripted);
        }

        static private void SetText(TextMeshProUGUI inText, string inValue) {
            if (inText != null)
                inText.text = inValue;
        }
    }
}
