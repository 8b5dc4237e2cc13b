/*
 * Drives one row of a file list. SetFile fills the row from a FileInfo and clears its preview, and
 * callers then assign preview, loading, workshopID, isScripted and tags. Every change funnels into
 * UpdatePreview, which switches the spinner, image, scripted and Steam icons and badge row, and
 * into UpdateDeleteButton, which shows delete or unsubscribe only while the row is hovered or
 * selected. MakeValid, MakeInvalid and MarkWaitingForValidation track validity and fire the
 * matching inspector events. Call SetFile before the setters, because it resets the preview and
 * colors they rely on.
 */
using System;
using System.Collections.Generic;
using Algebraic;
using BeauPools;
using static Lorbetor.FileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using EventSystems = UnityEngine.EventSystems;

namespace Lorbetor
{
    public class FileItem : MonoBehaviour, EventSystems.IPointerEnterHandler, EventSystems.IPointerExitHandler
    {
        [SerializeField, FormerlySerializedAs("m_Preview")] private RawImage m_PreviewImage = null;
        [SerializeField] private TextMeshProUGUI m_NameText = null;
        [SerializeField] private Button m_DeleteButton = null;
        [SerializeField] private Button m_UnsubscribeButton = null;
        [SerializeField] private Toggle m_Toggle = null;
        [SerializeField] public Image m_LoadingIcon = null;
        [SerializeField] public Image m_LorbetorPreBuiltIcon = null;
        [SerializeField] public Image m_ScriptedIcon = null;
        [SerializeField] public Image m_SteamIcon = null;

        /// <summary>
        /// Raised by the validity methods below. MakeValid fires only on a change from invalid,
        /// while the other three fire on every call.
        /// </summary>
        [SerializeField] private UnityEvent OnBecomeValid;
        [SerializeField] private UnityEvent OnBecomeInvalid;
        [SerializeField] private UnityEvent OnBecomeDeprecated;
        [SerializeField] private UnityEvent OnWaitingForValidation;
        /// <summary>
        /// SteamColors are used for read-only rows with a workshop ID and DevColors for other
        /// read-only rows. SetFile restores NormalColors.
        /// </summary>
        [SerializeField] private ColorBlock SteamColors;
        [SerializeField] private ColorBlock DevColors;
        [SerializeField] private ColorBlock NormalColors;

        [SerializeField] private TagBadgeUI[] m_Badges;
        [SerializeField] private TextMeshProUGUI m_MoreBadgesText;
        [SerializeField] private RobotTagLibrary m_TagLibrary;

        /// <summary>
        /// Starts true, so a MakeValid call on a fresh row fires no event.
        /// </summary>
        private bool m_IsValid = true;
        private string m_Path = null;
        private bool m_ReadOnly = false;
        private string m_CachedName = null;
        private bool m_IsDeprecated = false;
        public bool BlockUpload = false;

        private bool m_Loading = false;
        /// <summary>
        /// Counts pointer enters not yet matched by an exit. Exits clamp it at zero, and OnDisable
        /// resets it so a stale hover cannot keep the action buttons shown.
        /// </summary>
        private int m_PointerCount = 0;
        /// <summary>
        /// Starts empty, so the preview getter returns null and loading reads true until a texture
        /// is assigned.
        /// </summary>
        private Option<Texture> m_Preview = new Algebraic.Option<UnityEngine.Texture>(Unit.unit);

        public Button deleteButton { get { return m_DeleteButton; } }
        public Button unsubscribeButton { get { return m_UnsubscribeButton; } }
        public Toggle toggle { get { return m_Toggle; } }

        public string path { get { return m_Path; } }
        public bool readOnly { get { return m_ReadOnly; } }
        public string fileName { get { return m_NameText.text; } }
        public bool isScripted { get; set; } = false;
        public ulong workshopID { get; set; } = 0;
        public UInt64 creatorID { get; set; } = 0;
        public string description { get; set; } = null;
        public List<Guid> tags { get; private set; } = new List<Guid>();
        public bool loading
        {
            // True while no preview is stored or the flag is set. For example, with m_Loading
            // false and no texture yet, this still returns true and the action buttons stay
            // hidden.
            get { return preview == null || m_Loading; }
            set
            {
                m_Loading = value;
                UpdatePreview();
                UpdateDeleteButton();
            }
        }

        public Texture preview
        {
            get
            {
                return m_Preview.Match(
                    (t) => { return t; },
                    (_) => { return null; }
                );
            }
            set
            {
                m_Preview = new Algebraic.Option<UnityEngine.Texture>(value);
                // Assigns the texture only when it differs, then re-evaluates which icons and
                // badges to show.
                if (m_PreviewImage.texture != value)
                {
                    m_PreviewImage.texture = value;
                }
                UpdatePreview();
            }
        }

        private void UpdatePreview()
        {
            bool hasPreview = m_Preview.IsSome();
            // An empty preview counts as loading, so showImage below reduces to !isLoading.
            bool isLoading = m_Loading || !hasPreview;
            m_LoadingIcon.gameObject.SetActive(isLoading);
            bool showImage = !isLoading && hasPreview;
            m_PreviewImage.gameObject.SetActive(showImage);
            bool showScripted = !isLoading && isScripted;
            m_ScriptedIcon.gameObject.SetActive(showScripted);
            bool showSteam = !isLoading && workshopID != 0;
            m_SteamIcon.gameObject.SetActive(showSteam);
            // Colors change only for read-only rows; a writable row keeps the NormalColors set by
            // SetFile.
            if(showSteam && readOnly)
            {
                m_Toggle.colors = SteamColors;
            }
            else if(readOnly)
            {
                m_Toggle.colors = DevColors;
            }
            // Badges refresh only once loading ends, so tags assigned earlier appear together with
            // the preview.
            if (!isLoading)
            {
                UpdateTagBadges();
            }
        }

        /// <summary>
        /// Hides every slot, collects the tags the library puts in the Badge category, sorts them
        /// by badgeOrder and fills the slots in that order, showing any overflow as "+N". For
        /// example, five badge tags with three slots show the first three and "+2".
        /// </summary>
        private void UpdateTagBadges()
        {
            foreach(var badge in m_Badges)
            {
                badge.gameObject.SetActive(false);
            }
            using(var badges = PooledList<RobotTag>.Create())
            {
                RobotTag tag = new RobotTag();
                foreach(var tagType in tags)
                {
                    if(m_TagLibrary.GetCatergory(tagType) == RobotTag.Category.Badge)
                    {
                        m_TagLibrary.GetTag(tagType, out tag);
                        badges.Add(tag);
                    }
                }
                if(badges.Count > 0)
                {
                    // Subtracting the two orders gives an ascending sort, so lower badgeOrder
                    // values take the first slots.
                    badges.Sort((a, b) => { return (int)a.badgeOrder - (int)b.badgeOrder; });
                    for(int i = 0; i < m_Badges.Length && i < badges.Count; i++)
                    {
                        tag = badges[i];
                        m_Badges[i].SetBadge(tag.tagBadge, tag.badgeColor, tag.tag);
                        m_Badges[i].gameObject.SetActive(true);
                    }
                }
                if(badges.Count > m_Badges.Length)
                {
                    m_MoreBadgesText.text = "+" + (badges.Count - m_Badges.Length);
                    // The text's parent is toggled so that the whole counter container shows or
                    // hides.
                    m_MoreBadgesText.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    m_MoreBadgesText.transform.parent.gameObject.SetActive(false);
                }

            }
        }

        /// <summary>
        /// Clears the stored preview and hides the image, so loading reads true until a new preview
        /// is set. BlockUpload is cleared and NormalColors are restored. workshopID, isScripted,
        /// description and tags are left untouched for the caller to reassign.
        /// </summary>
        public void SetFile(FileInfo inInfo)
        {
            m_Path = inInfo.path;
            m_ReadOnly = inInfo.readOnly;
            m_NameText.text = inInfo.name;
            BlockUpload = false;
            m_PreviewImage.texture = null;
            m_PreviewImage.gameObject.SetActive(false);
            m_Preview = new Algebraic.Option<UnityEngine.Texture>(Unit.unit);
            m_Toggle.colors = NormalColors;
            UpdateDeleteButton();
        }

        public bool isSelected
        {
            get { return m_Toggle.isOn; }
            set { m_Toggle.isOn = value; }
        }

        /// <summary>
        /// Both action buttons start hidden. The toggle listener makes selecting a row show its
        /// button just as hovering does.
        /// </summary>
        protected void Awake()
        {
            m_DeleteButton.gameObject.SetActive(false);
            m_UnsubscribeButton.gameObject.SetActive(false);
            m_Toggle.onValueChanged.AddListener(OnToggleChanged);
        }

        protected void OnDisable()
        {
            m_PointerCount = 0;
            UpdateDeleteButton();
        }
        public void MakeValid()
        {
            if (!m_IsValid)
            {
                m_IsValid = true;
                m_IsDeprecated = false;
                OnBecomeValid.Invoke();
            }
        }
        /// <summary>
        /// Always clears validity. isDeprecated chooses between the deprecated and invalid events.
        /// </summary>
        public void MakeInvalid(bool isDeprecated = false)
        {
            m_IsValid = false;
            m_IsDeprecated = isDeprecated;
            if (isDeprecated)
            {
                OnBecomeDeprecated.Invoke();
            }
            else
            {
                OnBecomeInvalid.Invoke();
            }
        }
        /// <summary>
        /// Setting loading hides the preview and action buttons until a caller clears loading or
        /// assigns a preview.
        /// </summary>
        public void MarkWaitingForValidation()
        {
            m_IsValid = false;
            loading = true;
            OnWaitingForValidation.Invoke();
        }

        void EventSystems.IPointerEnterHandler.OnPointerEnter(EventSystems.PointerEventData eventData)
        {
            ++m_PointerCount;
            UpdateDeleteButton();
        }

        void EventSystems.IPointerExitHandler.OnPointerExit(EventSystems.PointerEventData eventData)
        {
            m_PointerCount = Mathf.Max(m_PointerCount - 1, 0);
            UpdateDeleteButton();
        }

        /// <summary>
        /// Read-only rows with a workshop ID get the unsubscribe button, and that branch leaves the
        /// delete button as it was. Other rows may get delete only if they are writable. Both
        /// buttons need the row to be past loading and hovered or selected.
        /// </summary>
        private void UpdateDeleteButton()
        {
            if(m_DeleteButton != null)
            {
                if(m_ReadOnly && workshopID != 0)
                {
                    m_UnsubscribeButton.gameObject.SetActive(!loading && (m_PointerCount > 0 || m_Toggle.isOn));
                }
                else
                {
                    m_DeleteButton.gameObject.SetActive(!m_ReadOnly && !loading && (m_PointerCount > 0 || m_Toggle.isOn));
                    m_UnsubscribeButton.gameObject.SetActive(false);
                }
            }
        }

        private void OnToggleChanged(bool inValue)
        {
            UpdateDeleteButton();
        }

        /// <summary>
        /// Re-runs both refreshes so that values changed by an upload, such as workshopID, show up
        /// in icons, colors and buttons.
        /// </summary>
        public void UpdateAfterUpload()
        {
            UpdatePreview();
            UpdateDeleteButton();
        }
    }
}
