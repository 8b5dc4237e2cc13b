/*
 * Shows a confirm dialog before a saved robot is overwritten, setting the stored robot's preview
 * and badges beside the new ones. Open disables both buttons and asks the metadata cache, through
 * a callback, for the stored preview and tags. It then decodes the new preview from image bytes,
 * copies the new tags, strips badges if the robot changed functionally and animates the popup in.
 * Confirm or Cancel, by click or hotkey, closes the popup with an animation and reports true or
 * false to the callback given to Open. While enabled, the popup pushes its own hotkey context and
 * listeners and removes them on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using BeauUtil.Debugger;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class OverwritePopup : MonoBehaviour, IHotKeyContext
    {
        [SerializeField] private TMP_Text[] m_NameText = null;
        [SerializeField] private RawImage m_CurrentImage = null;
        [SerializeField] private RawImage m_NewImage = null;
        [SerializeField] private Button m_ConfirmButton = null;
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private RectTransform m_CurrentLoadingIndicator = null;
        [SerializeField] private RectTransform m_NewLoadingIndicator = null;
        [SerializeField] private RobotTagLibrary m_TagLibrary = null;
        [SerializeField] private TagBadgeUI[] m_BadgesCurrent;
        [SerializeField] private TextMeshProUGUI m_MoreBadgesTextCurrent;
        [SerializeField] private TagBadgeUI[] m_BadgesNew;
        [SerializeField] private TextMeshProUGUI m_MoreBadgesTextNew;
        public RectTransform m_Popup;
        public RectTransform m_Background;

        /// <summary>
        /// Returns the same list that Open filled and CheckTagOverwrite pruned, so the caller reads
        /// which tags survive the overwrite.
        /// </summary>
        public List<Guid> OverwriteTags
        {
            get
            {
                return m_NewTags;
            }
        }

        private Routine m_Routine;

        private Action<bool> m_OnConfirm;

        /// <summary>
        /// Only the first creation uses this size; LoadImage then resizes the texture to match the
        /// decoded image.
        /// </summary>
        private const int PreviewSize = 512;
        private const int PreviewAntialiasing = 4;

        /// <summary>
        /// Created once and reused on every Open.
        /// </summary>
        private Texture2D m_newPreview;
        private List<Guid> m_CurrentTags = new List<Guid>();
        private List<Guid> m_NewTags = new List<Guid>();
        /// <summary>
        /// Badge id kept even when the robot changed. It is cleared on disable so the next Open
        /// starts without one.
        /// </summary>
        private Guid m_CurrentChallenge = default;

        private void Awake()
        {
            m_ConfirmButton.onClick.AddListener(OnConfirmClick);
            m_CancelButton.onClick.AddListener(OnCancelClick);
        }

        /// <summary>
        /// Both hotkeys go through the click handlers, so they obey the same interactable guard as
        /// the buttons.
        /// </summary>
        private void OnEnable()
        {

            {
                HotKeyManager hotKeyManager = Singleton<HotKeyManager>.I;
                hotKeyManager.PushContext(this);
                hotKeyManager.AddListener(HotKeyCode.EXIT_SAVE_SLOT, HotKeyEvent.Down, OnConfirmClick, this, 0);
                hotKeyManager.AddListener(HotKeyCode.CANCEL, HotKeyEvent.Down, OnCancelClick, this, 0);

            }
        }
        private void OnDisable()
        {
            HotKeyManager hotKeyManager = Singleton<HotKeyManager>.I;
            hotKeyManager.RemoveContext(this);
            hotKeyManager.RemoveListener(HotKeyCode.EXIT_SAVE_SLOT, HotKeyEvent.Down, OnConfirmClick, this);
            hotKeyManager.RemoveListener(HotKeyCode.CANCEL, HotKeyEvent.Down, OnCancelClick, this);

            m_CurrentChallenge = default;
        }

        /// <summary>
        /// The buttons stay disabled while the popup is filled and are re-enabled by OpenPopup at
        /// the end. The metadata callback hides the current-side indicator and fills m_CurrentTags
        /// with the stored robot's tags.
        /// </summary>
        public void Open(string inName, string inPath, Action<bool> onConfirm, List<Guid> inTags, Byte[] inCache, Guid inCurrentChallenge = default)
        {
            foreach (var nameText in m_NameText)
            {
                nameText.text = inName;
            }
            m_CancelButton.interactable = false;
            m_ConfirmButton.interactable = false;
            m_OnConfirm = onConfirm;
            m_NewLoadingIndicator.gameObject.SetActive(true);
            m_CurrentLoadingIndicator.gameObject.SetActive(true);
            Singleton<RobotManager>.I.metadataCache.Get(inPath, (RobotMetadata inData) =>
            {
                m_CurrentLoadingIndicator.gameObject.SetActive(false);
                m_CurrentImage.texture = inData.preview;
                inData.GetTags(m_CurrentTags);
            });
            // The new preview is decoded on the spot, so its loading indicator can be hidden
            // immediately.
            LoadPreviewToTexture2D(inCache);
            m_NewLoadingIndicator.gameObject.SetActive(false);
            m_NewImage.texture = m_newPreview;
            // Copying into the popup's own list keeps the caller's list unchanged by the badge
            // stripping below.
            m_NewTags.Clear();
            m_NewTags.AddRange(inTags);
            // Must be set before CheckTagOverwrite, which reads it.
            m_CurrentChallenge = inCurrentChallenge;
            CheckTagOverwrite(inPath);
            OpenPopup();
        }

        /// <summary>
        /// Hides the given slots, then fills them with the Badge-category tags sorted by badgeOrder
        /// and shows any overflow as "+N" on the counter's parent.
        /// </summary>
        private void UpdateTagBadges(TagBadgeUI[] inBadges, TextMeshProUGUI inMoreBadgesText, List<Guid> inTags)
        {
            foreach (var badge in inBadges)
            {
                badge.gameObject.SetActive(false);
            }
            using (var badges = PooledList<RobotTag>.Create())
            {
                RobotTag tag = new RobotTag();
                foreach (var tagType in inTags)
                {
                    if (m_TagLibrary.GetCatergory(tagType) == RobotTag.Category.Badge)
                    {
                        m_TagLibrary.GetTag(tagType, out tag);
                        badges.Add(tag);
                    }
                }
                if (badges.Count > 0)
                {
                    badges.Sort((a, b) => { return (int)a.badgeOrder - (int)b.badgeOrder; });
                    for (int i = 0; i < inBadges.Length && i < badges.Count; i++)
                    {
                        tag = badges[i];
                        inBadges[i].SetBadge(tag.tagBadge, tag.badgeColor, tag.tag);
                        inBadges[i].gameObject.SetActive(true);
                    }
                }
                if (badges.Count > inBadges.Length)
                {
                    inMoreBadgesText.text = "+" + (badges.Count - inBadges.Length);
                    inMoreBadgesText.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    inMoreBadgesText.transform.parent.gameObject.SetActive(false);
                }

            }
        }

        private void CheckTagOverwrite(string inPath)
        {
            // badges only carry over when the robot is functionally unchanged
            var buildZone = Playspace.activeBuildZone?.transform;
            // Serializes the robot currently being built relative to the active build zone's
            // transform, which is null when no zone is active.
            var robotData = Singleton<RobotManager>.I.buildRobot.GetData(buildZone);
            RobotData existingData = null;
            // Reads the stored robot file that sits beside inPath with the robot extension. If the
            // read fails, the new tags are kept as given.
            if (BeauData.Serializer.ReadFile<RobotData>(ref existingData, System.IO.Path.ChangeExtension(inPath, IOUtil.RobotExt)))
            {
                if (!robotData.IsFunctionallyEquivalent(existingData, Singleton<InventoryManager>.I.partsDatabase))
                {
                    using (var tags = PooledList<RobotTag>.Create())
                    {
                        m_TagLibrary.GetTags(RobotTag.Category.Badge, tags);
                        foreach (var tag in tags)
                        {
                            // Every badge except the current challenge is removed. For example,
                            // new tags {A, B, C}, where A and B are badges and A is the challenge,
                            // become {A, C}.
                            if (tag.id != m_CurrentChallenge)
                            {
                                m_NewTags.Remove(tag.id);
                            }
                        }
                    }
                }
            }
            // Both badge rows are refreshed only after the stripping, so the new side shows what
            // will actually be saved.
            UpdateTagBadges(m_BadgesCurrent, m_MoreBadgesTextCurrent, m_CurrentTags);
            UpdateTagBadges(m_BadgesNew, m_MoreBadgesTextNew, m_NewTags);
        }

        private void OpenPopup()
        {
            // Shrinking to zero before activation keeps the panel from appearing at full size for
            // a frame.
            m_Popup.transform.localScale = Vector3.zero;
            gameObject.SetActive(true);
            // Replace stops any running open or close routine, so reopening during a close cancels
            // the pending deactivation.
            m_Routine.Replace(this, OpenPanelAnim()).SetPhase(RoutinePhase.RealtimeUpdate);
            m_CancelButton.interactable = true;
            m_ConfirmButton.interactable = true;
        }

        private IEnumerator OpenPanelAnim()
        {
            m_Popup.transform.localScale = Vector3.zero;
            yield return m_Popup.transform.ScaleTo(Vector3.one, 0.3f, Axis.XYZ).Ease(Curve.BackOut);
        }

        private void ClosePopup()
        {
            m_CancelButton.interactable = false;
            m_ConfirmButton.interactable = false;
            m_Routine.Replace(this, ClosePanelAnim()).SetPhase(RoutinePhase.RealtimeUpdate);
        }

        private IEnumerator ClosePanelAnim()
        {
            // The object is deactivated only after the shrink finishes, which also triggers
            // OnDisable's hotkey cleanup.
            yield return (m_Popup.transform.ScaleTo(Vector3.zero, 0.3f, Axis.XYZ).Ease(Curve.BackIn));
            
            gameObject.SetActive(false);
        }

        private void Confirm(bool inConfirm)
        {
            // The popup closes before the callback runs; a null callback is simply skipped.
            ClosePopup();

            if (m_OnConfirm != null)
            {
                m_OnConfirm(inConfirm);
            }
        }

        private void OnConfirmClick()
        {
            // The buttons are non-interactable during setup and from the start of the close, so a
            // hotkey press then is ignored and the callback fires at most once per Open.
            if (m_ConfirmButton.IsInteractable())
            {
                Confirm(true);
            }
        }

        private void OnCancelClick()
        {
            if (m_CancelButton.IsInteractable())
            {
                Confirm(false);
            }
        }

        /// <summary>
        /// LoadImage replaces the texture's contents with the decoded bytes, and Apply(false)
        /// uploads them without recalculating mipmaps.
        /// </summary>
        private void LoadPreviewToTexture2D(byte[] inCache)
        {
            if (m_newPreview == null)
            {
                m_newPreview = new Texture2D(PreviewSize, PreviewSize, TextureFormat.RGBA32, false);
            }
            ImageConversion.LoadImage(m_newPreview, inCache);
            m_newPreview.Apply(false);
        }
    }
}
