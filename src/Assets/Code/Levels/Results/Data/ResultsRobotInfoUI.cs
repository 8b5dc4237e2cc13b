/*
 * Edits the tags and description shown for a robot on the results screen. Awake builds one toggle
 * per action, control and trait tag, and SetInfo loads the metadata of the file named in the name
 * field through the metadata cache, or clears the panel when there is no such file. While the tag
 * window is open, the change-tags button syncs the toggles from the displayed tag text, and
 * applying (button or X key) rebuilds m_SelectedTags and that text, then closes the window.
 * Objective and authoritative tags are never shown or toggleable, but are carried over from loaded
 * metadata. ResultsSaveUI reads selectedTags and description when it writes the robot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BeauUtil;
using BeauPools;
using UnityEngine.Events;
using Leaderboards;
using Player;
using BeauCast;
using Lorbetor.Preview;
using BeauUtil.Debugger;

namespace Lorbetor
{
    public class ResultsRobotInfoUI : MonoBehaviour, IHotKeyContext
    {
        [SerializeField]
        private Button m_SaveChangesButton = null;
        [SerializeField]
        private Button m_ChangeTagsButton = null;
        [SerializeField]
        private TextMeshProUGUI m_TagText = null;
        [SerializeField]
        private KeyboardField m_FileNameText = null;
        [SerializeField]
        private KeyboardField m_Description = null;
        [SerializeField]
        private RobotTagLibrary m_TagLibrary = null;
        [SerializeField]
        private WorkshopTag m_TagToggle = null;
        [SerializeField]
        private TextMeshProUGUI m_TagCategory = null;
        [SerializeField]
        private GameObject m_TagWindow = null;

        private RobotMetadataCache m_MetadataCache = null;
        private RobotMetadata m_Metadata = null;

        private List<WorkshopTag> m_TagList = new List<WorkshopTag>();

        /// <summary>
        /// Tag IDs to be written with the robot. The selectedTags property returns this same list,
        /// so ResultsSaveUI adding its challenge tag changes it directly. SetMetadata fills it,
        /// OnSetChanges replaces its contents, and OnDisable clears it.
        /// </summary>
        private List<Guid> m_SelectedTags = new List<Guid>();

        private void Awake()
        {
            // RobotManager's singleton must already exist when this Awake runs.
            m_MetadataCache = Singleton<RobotManager>.I.metadataCache;

            InitTagList();

            if (m_SaveChangesButton != null)
            {
                m_SaveChangesButton.onClick.AddListener(() =>
                {
                    OnSetChanges();
                });
            }

            if (m_ChangeTagsButton != null)
            {
                m_ChangeTagsButton.onClick.AddListener(() =>
                {
                    UpdateSelectedTags();
                });
            }
        }

        public List<Guid> selectedTags { get => m_SelectedTags; }
        public string description { get => m_Description.text; }

        /// <summary>
        /// Toggles are matched to the displayed tag text by substring of each tag's label, not by
        /// ID. For example, the text "Walk, Grab" turns on the toggles labelled "Walk" and "Grab".
        /// SetIsOnWithoutNotify keeps toggle callbacks from firing, and empty text turns every
        /// toggle off.
        /// </summary>
        private void UpdateSelectedTags()
        {
            foreach (WorkshopTag t in m_TagList)
            {
                if (m_TagText.text != null && m_TagText.text != "")
                    t.m_toggle.SetIsOnWithoutNotify(m_TagText.text.Contains(t.m_Text.text));
                else
                    t.m_toggle.SetIsOnWithoutNotify(false);
            }
        }

        /// <summary>
        /// Builds the new tag list as hidden tags kept from m_Metadata first, followed by every
        /// toggled tag. Only the toggled labels go into the displayed text, joined by ", ". With no
        /// metadata loaded, only the toggled tags remain. Nothing is written to disk here.
        /// </summary>
        private void OnSetChanges()
        {
            using (var set = PooledList<string>.Create())
            using (var preservedTags = PooledList<Guid>.Create())
            {
                if (m_Metadata != null)
                {
                    using (var metaData = PooledList<Guid>.Create())
                    {
                        m_Metadata.GetTags(metaData);
                        foreach (var _ID in metaData)
                        {
                            // Objective and authoritative tags have no toggle, so without this
                            // step applying changes would drop them from the robot.
                            if (m_TagLibrary.GetCatergory(_ID) == RobotTag.Category.ObjectiveTag || m_TagLibrary.GetCatergory(_ID) == RobotTag.Category.Authoritative)
                            {
                                preservedTags.Add(_ID);
                            }
                        }
                    }
                }
                foreach (WorkshopTag t in m_TagList)
                {
                    if (t.m_toggle.isOn)
                    {
                        preservedTags.Add(t.ID);
                        set.Add(t.m_Text.text);
                    }
                }
                m_SelectedTags.Clear();
                m_SelectedTags.AddRange(preservedTags);
                m_TagText.text = String.Join(", ", set);
            }
            CloseTagWindow();
        }

        /// <summary>
        /// The cache answers through a callback, so the panel updates when that callback runs. A
        /// blank name or a missing file clears the panel instead.
        /// </summary>
        public void SetInfo()
        {
            string targetPath = IOUtil.GetRobotPath(m_FileNameText.text);
            if (!string.IsNullOrWhiteSpace(m_FileNameText.text) && File.Exists(targetPath))
            {
                m_MetadataCache.Get(targetPath, (inData) =>
                {
                    SetMetadata(inData);
                });
            }
            else
            {
                SetMetadata(null);
            }
        }

        /// <summary>
        /// The m_TagToggle template is cloned under its own parent for each tag. The m_TagCategory
        /// label serves as the first heading and is cloned for the control and trait headings.
        /// Clones are added to m_TagList in action, control, trait order and activated, while the
        /// template itself is left as it is.
        /// </summary>
        private void InitTagList()
        {
            Transform overarch = m_TagToggle.transform.parent;
            m_TagCategory.text = m_TagLibrary.actionLabel;
            using (var actionTags = PooledList<RobotTag>.Create())
            {
                // One pooled list is reused for all three categories.
                m_TagLibrary.GetTags(RobotTag.Category.Action, actionTags);
                foreach (RobotTag t in actionTags)
                {
                    WorkshopTag newTag = GameObject.Instantiate(m_TagToggle, overarch);
                    newTag.m_Text.text = t.tag;
                    newTag.ID = t.id;
                    m_TagList.Add(newTag);
                    newTag.gameObject.SetActive(true);
                }
                // Add controls
                TextMeshProUGUI newLabel = GameObject.Instantiate(m_TagCategory, overarch);
                newLabel.text = m_TagLibrary.controlsLabel;
                m_TagLibrary.GetTags(RobotTag.Category.Control, actionTags);
                foreach (RobotTag t in actionTags)
                {
                    WorkshopTag newTag = GameObject.Instantiate(m_TagToggle, overarch);
                    newTag.m_Text.text = t.tag;
                    newTag.ID = t.id;
                    m_TagList.Add(newTag);
                    newTag.gameObject.SetActive(true);
                }
                // Add traits
                newLabel = GameObject.Instantiate(m_TagCategory, overarch);
                newLabel.text = m_TagLibrary.traitLabel;
                m_TagLibrary.GetTags(RobotTag.Category.Trait, actionTags);
                foreach (RobotTag t in actionTags)
                {
                    WorkshopTag newTag = GameObject.Instantiate(m_TagToggle, overarch);
                    newTag.m_Text.text = t.tag;
                    newTag.ID = t.id;
                    m_TagList.Add(newTag);
                    newTag.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Does nothing when the same metadata instance is passed again, so the description and tag
        /// text are refreshed only when the instance changes. A null argument clears the
        /// description, tag text and selected tags.
        /// </summary>
        private void SetMetadata(RobotMetadata inMetadata)
        {
            if (m_Metadata != inMetadata)
            {
                m_Metadata = inMetadata;
                if (m_Metadata != null)
                {
                    if (m_Metadata.description != null)
                    {
                        m_Description.text = m_Metadata.description;
                    }
                    else
                    {
                        m_Description.text = "";
                    }
                    // Every tag ID goes into m_SelectedTags, including hidden ones, but only
                    // visible categories are added to the text below.
                    m_Metadata.GetTags(m_SelectedTags);
                    using (var set = PooledList<string>.Create())
                    {
                        foreach (Guid _ID in m_SelectedTags)
                        {
                            // If this is an objective tag or an authoritative tag, do not display it.
                            if (m_TagLibrary.GetCatergory(_ID) != RobotTag.Category.ObjectiveTag && m_TagLibrary.GetCatergory(_ID) != RobotTag.Category.Authoritative)
                            {
                                set.Add(m_TagLibrary.GetString(_ID));
                            }
                        }
                        m_TagText.text = String.Join(", ", set);
                    }
                }
                else
                {
                    m_Description.text = "";
                    m_TagText.text = "";
                    m_SelectedTags.Clear();
                }
            }
        }

        /// <summary>
        /// When opening, pushes this object as the hotkey context, so Escape closes the window and
        /// X applies the changes. When closing, removes both. The broadcast sends false while the
        /// window is open and true once it closes, telling the results screen to switch its own
        /// context.
        /// </summary>
        private void SetListenersOnEscapeKey(bool inValue)
        {
            HotKeyManager hotKeyMgr = Singleton<HotKeyManager>.I;
            if (inValue)
            {
                hotKeyMgr.PushContext(this);
                hotKeyMgr.AddListener(HotKeyCode.Escape, HotKeyEvent.Down, CloseTagWindow, this, 0);
                hotKeyMgr.AddListener(HotKeyCode.X, HotKeyEvent.Down, OnSetChanges, this, 0);
            }
            else
            {
                hotKeyMgr.RemoveContext(this);
                hotKeyMgr.RemoveListener(HotKeyCode.Escape, HotKeyEvent.Down, CloseTagWindow, this);
                hotKeyMgr.RemoveListener(HotKeyCode.X, HotKeyEvent.Down, OnSetChanges, this);
            }
            Messenger.Root.Broadcast(ResultsUI.Message.SetContext, !inValue);
        }
        /// <summary>
        /// Clears the selected tags and both text fields each time the panel is disabled.
        /// </summary>
        private void OnDisable()
        {
            m_SelectedTags.Clear();
            m_Description.text = "";
            m_TagText.text = "";
        }
        private void OnEnable()
        {
            if(m_Description)
                m_Description.gameObject.SetActive(true);
        }

        /// <summary>
        /// Registers the hotkeys before showing the window.
        /// </summary>
        public void OpenTagWindow()
        {
            SetListenersOnEscapeKey(true);
            m_TagWindow.gameObject.SetActive(true);
        }
        /// <summary>
        /// Also called at the end of OnSetChanges, so applying the changes always closes the window
        /// and removes the hotkeys.
        /// </summary>
        public void CloseTagWindow()
        {
            SetListenersOnEscapeKey(false);
            m_TagWindow.gameObject.SetActive(false);
        }
    }
}
