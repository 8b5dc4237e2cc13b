/*
 * Drives the dialog for uploading a robot to the Steam Workshop. Button clicks and the Confirm and
 * Cancel hot keys move the panel through its states. When ready, Upload and Cancel show; while
 * uploading, a spinner and Cancel show; after HideCancelBtn the panel is confirming. When
 * finished, success shows Close and Open, and failure shows Close, Retry and an error message. The
 * upload is requested by broadcasting UploadClicked, and outside code reports back through
 * FinishedUpload or InternetConnectionFailed. Enabling or disabling the panel resets every element
 * and pushes or removes its hot key context.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BeauRoutine;
using UnityEngine.SceneManagement;
using System.Security.Policy;
using UnityEngine.Video;
using UnityEngine.Serialization;
using BeauCast;
using BeauUtil.Debugger;
using Steamworks;
using Cooking;
using BeauUtil;
using BeauData;
using I2.Loc;

namespace Lorbetor
{
    /// <summary>
    /// Serialisable wrapper around one unsigned stamp value, written under the key "stamp" at
    /// version 0.
    /// </summary>
    public struct UGCTimeStamp : ISerializedObject, ISerializedVersion
    {
        public uint stamp;

        public UGCTimeStamp(uint stamp)
            {
                this.stamp = stamp;
            }

        public ushort Version
            {
                get { return 0; }
            }

        public void Serialize(Serializer ioSerializer)
            {
                ioSerializer.Serialize("stamp", ref stamp);
            }
    }
    
    public class SteamWorkshopPanel :  MonoBehaviour, IHotKeyContext
    {
        public static class Message {
            /// <summary>
            /// Broadcast on the root messenger when an upload is requested; the bool carries the
            /// caller's inCheckConnection flag.
            /// </summary>
            public static readonly MsgType<bool> UploadClicked = MsgType.Declare<bool>("SteamWorkshopPanel.UploadClicked").Immediate().Discard();
        }
        
        [SerializeField] private Button m_CloseButton = null;
        [SerializeField] private Button m_RetryButton = null;
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private Button m_UploadButton = null;
        [SerializeField] private Button m_OpenButton = null;
        [SerializeField] private GameObject m_UploadingIcon = null;
        [SerializeField] private TextMeshProUGUI m_ErrorText = null;
        [SerializeField] private TextMeshProUGUI m_ErrorLabel = null;
        [SerializeField] private TextMeshProUGUI m_UploadText = null;
        [SerializeField] private TextMeshProUGUI m_UploadLabel = null;
        [SerializeField] private TextMeshProUGUI m_UploadSuccess = null;
        [SerializeField] private TextMeshProUGUI m_LabelConfirming = null;
        [SerializeField] private TextMeshProUGUI m_LabelUploading = null;
        [SerializeField] private LocalizedString m_UploadString = null;
        [SerializeField] private LocalizedString m_ReuploadString = null;
        [SerializeField] private SteamResultMessageConfig m_SteamResultMessageConfig = null;
        /// <summary>
        /// FormerlySerializedAs keeps references saved under the earlier field name.
        /// </summary>
        [FormerlySerializedAs("m_Preview"), SerializeField] private RawImage m_PreviewImage = null;

        /// <summary>
        /// Found under the upload button in Awake; SetReuploadText writes the button label through
        /// it.
        /// </summary>
        private TextMeshProUGUI m_UploadButtonText;
        /// <summary>
        /// True from an upload request until FinishedUpload or a reset. It decides whether Cancel
        /// asks the upload to stop and whether a result is accepted.
        /// </summary>
        private bool isUploading = false;
        /// <summary>
        /// Workshop item id from a successful upload, opened by GoToItemPage; 0 until then.
        /// </summary>
        private ulong m_pageToOpen = 0;

        private void Awake()
            {
                if (m_CancelButton != null)
                {
                    m_CancelButton.onClick.AddListener(() => OnCancelClicked());
                }

                if (m_UploadButton != null)
                {
                    m_UploadButtonText = m_UploadButton.GetComponentInChildren<TextMeshProUGUI>();
                    // Clicks always pass true, so a click-started upload asks for the connection
                    // check.
                    m_UploadButton.onClick.AddListener(() => OnUploadClicked(true));
                }   

                if (m_RetryButton != null)
                {
                    m_RetryButton.onClick.AddListener(() => OnRetryClicked());
                }

                if (m_CloseButton != null)
                {
                    m_CloseButton.onClick.AddListener(() => OnCloseClicked());
                }

                if (m_OpenButton != null)
                {
                    m_OpenButton.onClick.AddListener(() => OnOpenClicked());
                }
            }

        private void OnEnable()
            {
                // Resets on both enable and disable, so a reopened panel never shows a stale
                // result, error or spinner from an earlier upload.
                ResetUI();
                SetKeyListeners(true);
            }

        private void OnDisable()
            {
                ResetUI();
                SetKeyListeners(false);
            }

        private void ResetUI()
            {
                m_UploadButton.gameObject.SetActive(true);
                m_CancelButton.gameObject.SetActive(true);
                m_CloseButton.gameObject.SetActive(false);
                m_RetryButton.gameObject.SetActive(false);
                m_OpenButton.gameObject.SetActive(false);
                m_UploadingIcon.SetActive(false);
                // Clearing this means a result that arrives after the panel closed is ignored by
                // FinishedUpload.
                isUploading = false;
                m_ErrorText.gameObject.SetActive(false);
                m_ErrorLabel.gameObject.SetActive(false);
                m_UploadLabel.gameObject.SetActive(true);
                m_UploadText.gameObject.SetActive(true);
                m_LabelConfirming.gameObject.SetActive(false);
                m_LabelUploading.gameObject.SetActive(true);
                m_pageToOpen = 0;
                m_UploadSuccess.gameObject.SetActive(false);
            }

        private void SetKeyListeners(bool inValue)
            {
                // Without a hot key manager, the method returns before touching listeners or the
                // escape broadcast.
                if (!Singleton<HotKeyManager>.Exists)
                {
                    return;
                }
                
                HotKeyManager manager = Singleton<HotKeyManager>.I;

                if (inValue)
                {
                    manager.PushContext(this);
                    manager.AddListener(HotKeyCode.Cancel, HotKeyEvent.Down, EscPressed, this);
                    manager.AddListener(HotKeyCode.Confirm, HotKeyEvent.Down, EnterPressed, this);
                }
                else
                {
                    manager.RemoveContext(this);
                    manager.RemoveListener(HotKeyCode.Cancel, HotKeyEvent.Down, EscPressed, this);
                    manager.RemoveListener(HotKeyCode.Confirm, HotKeyEvent.Down, EnterPressed, this);
                }
                
                // The save and load UI is told to stop handling escape while this panel listens,
                // and to resume when it stops.
                if(Messenger.Root)
                    Messenger.Root.Broadcast(RobotSaveLoadUI.Message.SetListenToEscapeKey, !inValue);
            }

        private void OnOpenClicked()
            {
                GoToItemPage();
            }

        private void OnCloseClicked()
            {
                gameObject.SetActive(false);
            }

        private void OnRetryClicked()
            {
                m_ErrorLabel.gameObject.SetActive(false);
                m_ErrorText.gameObject.SetActive(false);
                m_CloseButton.gameObject.SetActive(false);
                m_CancelButton.gameObject.SetActive(true);
                OnUploadClicked(true);
            }

        private void OnUploadClicked(bool inCheckConnection)
            {
                isUploading = true;
                Messenger.Root.Broadcast(Message.UploadClicked, inCheckConnection);
                m_UploadText.gameObject.SetActive(false);
                m_UploadingIcon.SetActive(true);
                m_UploadButton.gameObject.SetActive(false);
                m_RetryButton.gameObject.SetActive(false);
            }

        private void OnCancelClicked()
            {
                // Before an upload starts, Cancel only closes. During an upload it first
                // broadcasts TryToCancel, then closes without waiting for the result.
                if (!isUploading)
                {
                    OnCloseClicked();
                    return;
                }

                Messenger.Root.Broadcast(SteamWorkshop.Message.TryToCancel);
                OnCloseClicked();
            }

        private void EscPressed()
            {
                // Escape follows whichever of Cancel or Close is showing; both paths end in
                // OnCancelClicked, which closes the panel.
                if (m_CancelButton.gameObject.activeSelf)
                {
                    OnCancelClicked();
                    return;
                }

                if (m_CloseButton.gameObject.activeSelf)
                {
                    OnCancelClicked();    
                }
            }

        private void EnterPressed()
            {
                // Enter triggers the first visible action in the order Upload, Retry, Open,
                // matching the buttons each state shows.
                if (m_UploadButton.gameObject.activeSelf)
                {
                    OnUploadClicked(true);
                    return;
                }

                if (m_RetryButton.gameObject.activeSelf)
                {
                    OnRetryClicked();
                    return;
                }

                if (m_OpenButton.gameObject.activeSelf)
                {
                    OnOpenClicked();
                }
            }

        public void InternetConnectionFailed()
            {
                // Reported as a no-connection result so that message is shown, but only while an
                // upload is in progress.
                FinishedUpload(EResult.k_EResultNoConnection, 0);
            }

        public void HideCancelBtn()
            {
                // Once confirmation starts, Cancel disappears and the label switches from
                // uploading to confirming.
                m_CancelButton.gameObject.SetActive(false);
                m_LabelConfirming.gameObject.SetActive(true);
                m_LabelUploading.gameObject.SetActive(false);
            }

        public void SetReuploadText(bool inValue)
            {
                if (inValue)
                {
                    m_UploadButtonText.text = m_ReuploadString;
                }
                else
                {
                    m_UploadButtonText.text = m_UploadString;
                }
            }

        /// <summary>
        /// Fills in the button label, robot name and preview; it does not activate the panel
        /// itself.
        /// </summary>
        public void OpenPanel(string inRobotName, Texture inPreview, bool isReupload)
            {
                SetReuploadText(isReupload);
                m_UploadLabel.text = inRobotName;
                m_PreviewImage.texture = inPreview;
            }

        public void FinishedUpload(EResult inResult, ulong inWorkshopID)
            {
                // Results with no upload in progress are dropped, such as one arriving after
                // Cancel closed and reset the panel.
                if (!isUploading)
                {
                    return;
                }

                isUploading = false;
                m_UploadingIcon.SetActive(false);
                
                m_CancelButton.gameObject.SetActive(false);
                m_CloseButton.gameObject.SetActive(true);
                
                // On success, the upload label and text stay as they are and Open becomes
                // available for this item.
                if (inResult == EResult.k_EResultOK)
                {
                    m_OpenButton.gameObject.SetActive(true);
                    m_pageToOpen = inWorkshopID;
                    m_UploadSuccess.gameObject.SetActive(true);
                    return;
                }

                // On failure, the upload details are hidden, Retry replaces Upload, and the error
                // text explains the result.
                m_UploadLabel.gameObject.SetActive(false);
                m_UploadText.gameObject.SetActive(false);
                m_UploadButton.gameObject.SetActive(false);
                m_RetryButton.gameObject.SetActive(true);
                m_ErrorLabel.gameObject.SetActive(true);
                m_ErrorText.gameObject.SetActive(true);
                m_ErrorText.text = GetMessageFromResult(inResult);
            }

        public void GoToItemPage()
            {
                // Uses the Steam overlay to open the workshop page of the item from the last
                // successful upload.
                SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/" + m_pageToOpen.ToString());
            }

        private string GetMessageFromResult(EResult inResult)
            {
                switch (inResult)
                {
                    case EResult.k_EResultFileNotFound:
                        return m_SteamResultMessageConfig.FileNotFound;
                    case EResult.k_EResultAccessDenied:
                        return m_SteamResultMessageConfig.AccessDenied;
                    case EResult.k_EResultNoConnection:
                        return m_SteamResultMessageConfig.NoConnection;
                    case EResult.k_EResultParentalControlRestricted:
                        return m_SteamResultMessageConfig.ParentalControlRestricted;
                    case EResult.k_EResultTimeout:
                        return m_SteamResultMessageConfig.Timeout;
                    case EResult.k_EResultRegionLocked:
                        return m_SteamResultMessageConfig.RegionLocked;
                    case EResult.k_EResultGSOwnerDenied:
                        return m_SteamResultMessageConfig.GSOwnerDenied;
                    case EResult.k_EResultIPBanned:
                        return m_SteamResultMessageConfig.IPBanned;
                    case EResult.k_EResultServiceUnavailable:
                        return m_SteamResultMessageConfig.ServiceUnavailable;
                    case EResult.k_EResultLimitExceeded:
                        return m_SteamResultMessageConfig.LimitExceeded;
                    case EResult.k_EResultPending:
                        return m_SteamResultMessageConfig.Pending;
                    case EResult.k_EResultFail:
                        return m_SteamResultMessageConfig.Fail;
                    default:
                        // Results without a configured message fall back to the name of the
                        // EResult member.
                        return inResult.ToString();
                }
            }
    }
}
