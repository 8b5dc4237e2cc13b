/*
 * A MonoBehaviour that handles the workshop side of the robot browser through BeauCast messages
 * and direct calls. Awake registers handlers for checking, deleting and unsubscribing items, for
 * cancelling, and for the panel's upload confirmation. Subscribed robots are read from and deleted
 * in IOUtil.WorkshopDownloadDirectory, one folder per workshop id, and any change to that set
 * broadcasts ReloadFiles so listeners rebuild their file lists. Almost every path first checks
 * SteamManager.initialized and does nothing, or falls back, when Steam is not running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The player's robots on the Steam workshop: uploading, subscribed robots and their local copies.
    /// Without Steam running there is nothing on the workshop: only the local robots are listed.
    /// </summary>
    public class SteamWorkshop : MonoBehaviour
    {
        public static class Message
        {
            public static readonly MsgType<FileItem> CheckIfOnSteam = MsgType.Declare<FileItem>("SteamWorkshop.CheckIfOnSteam").Immediate();
            public static readonly MsgType<ulong> DeleteFromWorkshop = MsgType.Declare<ulong>("SteamWorkshop.DeleteFromWorkshop").Immediate();
            public static readonly MsgType<ulong> UnsubscribeItem = MsgType.Declare<ulong>("SteamWorkshop.UnsubscribeItem").Immediate();
            public static readonly MsgType<FileItem> UpdateCachedMetaData = MsgType.Declare<FileItem>("SteamWorkshop.UpdateCachedMetaData").Immediate();
            public static readonly MsgType ReloadFiles = MsgType.Declare("SteamWorkshop.ReloadFiles").Immediate();
            public static readonly MsgType TryToCancel = MsgType.Declare("SteamWorkshop.TryToCancel").Immediate();
        }

        /// <summary>
        /// Opened by GoToWorkshopPage, either in the Steam overlay or in the system browser.
        /// </summary>
        [SerializeField] private string m_WorkshopURL = "https://steamcommunity.com/app/0/workshop/";
        [SerializeField] private SteamWorkshopPanel m_Panel = null;

        private Messenger m_Messenger;
        /// <summary>
        /// Set by UploadClicked and cleared by OnTryToCancel. OnUploadConfirmed fails when it is
        /// null.
        /// </summary>
        private FileItem m_UploadItem;
        private bool m_Uploading;

        /// <summary>
        /// Folder of the scripts of a subscribed robot.
        /// </summary>
        static public string GetScriptsFolder(ulong inWorkshopID)
        {
            // For id 42, this gives the download directory followed by /42/Scripts.
            return IOUtil.WorkshopDownloadDirectory + "/" + inWorkshopID.ToString() + "/Scripts";
        }

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<FileItem>(Message.CheckIfOnSteam, CheckIfOnSteam)
                .Register<ulong>(Message.DeleteFromWorkshop, OnDeleteFromWorkshop)
                .Register<ulong>(Message.UnsubscribeItem, OnUnsubscribeItem)
                .Register(Message.TryToCancel, OnTryToCancel)
                .Register<bool>(SteamWorkshopPanel.Message.UploadClicked, OnUploadConfirmed);
        }

        #region Subscriptions

        /// <summary>
        /// Brings the subscribed robots up to date.
        /// </summary>
        public void UpdateSubscribedRobots()
        {
            if (!SteamManager.initialized)
                return;

            // Nothing is downloaded here. It only broadcasts ReloadFiles, and only when Steam is
            // running.
            m_Messenger.Broadcast(Message.ReloadFiles);
        }

        /// <summary>
        /// Adds the subscribed robots found on disk: one folder per workshop id, holding the robot's folder.
        /// </summary>
        public void GetWorkshopFiles(IList<FileBrowser.FileInfo> ioFiles)
        {
            if (!SteamManager.initialized)
                return;

            string root = IOUtil.WorkshopDownloadDirectory;
            if (!Directory.Exists(root))
                return;

            foreach (string itemDirectory in Directory.GetDirectories(root))
            {
                foreach (string robotDirectory in Directory.GetDirectories(itemDirectory))
                {
                    string name = Path.GetFileName(robotDirectory);
                    // For a folder root/42/Bot, the robot file is root/42/Bot/Bot with the robot
                    // extension. Backslashes are turned into forward slashes.
                    string path = (robotDirectory + "/" + name + "." + IOUtil.RobotExt).Replace('\\', '/');
                    // A robot is listed only when both its robot file and a metadata file of the
                    // same name exist. Other folders are skipped silently.
                    if (File.Exists(path) && File.Exists(Path.ChangeExtension(path, IOUtil.RobotMetaExt)))
                        ioFiles.Add(new FileBrowser.FileInfo(path, File.GetLastWriteTime(path), true, false, true));
                }
            }
        }

        /// <summary>
        /// Checks if the robot is still on the workshop; forgets its workshop id when it is not.
        /// </summary>
        public void CheckIfOnSteam(FileItem inItem)
        {
            if (inItem == null || inItem.workshopID == 0)
                return;

            // An item counts as on the workshop when its download folder exists. Without Steam, it
            // counts as not on Steam, which only hides the icon.
            bool onSteam = SteamManager.initialized && Directory.Exists(IOUtil.WorkshopDownloadDirectory + "/" + inItem.workshopID.ToString());
            if (inItem.m_SteamIcon)
                inItem.m_SteamIcon.gameObject.SetActive(onSteam);

            // The id is forgotten only while Steam is running, so a missing folder without Steam
            // keeps the id. Read-only items keep their id too.
            if (SteamManager.initialized && !onSteam && !inItem.readOnly)
            {
                inItem.workshopID = 0;
                m_Messenger.Broadcast(Message.UpdateCachedMetaData, inItem);
            }
        }

        /// <summary>
        /// Copies a subscribed robot's folder into the player's robots.
        /// </summary>
        public void AskMakeLocalCopy(string inDirectory)
        {
            if (string.IsNullOrEmpty(inDirectory) || !Directory.Exists(inDirectory))
                return;

            // Trailing slashes are trimmed so that GetFileName returns the folder's name rather
            // than an empty string.
            string name = Path.GetFileName(inDirectory.TrimEnd('/', '\\'));
            // A unique path keeps the copy from being merged into an existing local robot of the
            // same name.
            string destination = IOUtil.GetUniqueDirectoryPath(IOUtil.SteamRobotsDirectory + "/" + name);
            CopyDirectory(inDirectory, destination);
            m_Messenger.Broadcast(Message.ReloadFiles);
        }

        static private void CopyDirectory(string inSource, string inDestination)
        {
            Directory.CreateDirectory(inDestination);
            foreach (string file in Directory.GetFiles(inSource))
                File.Copy(file, Path.Combine(inDestination, Path.GetFileName(file)), true);
            foreach (string directory in Directory.GetDirectories(inSource))
                CopyDirectory(directory, Path.Combine(inDestination, Path.GetFileName(directory)));
        }

        private void OnDeleteFromWorkshop(ulong inWorkshopID)
        {
            if (!SteamManager.initialized || inWorkshopID == 0)
                return;

            string directory = IOUtil.WorkshopDownloadDirectory + "/" + inWorkshopID.ToString();
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        private void OnUnsubscribeItem(ulong inWorkshopID)
        {
            // Deletes the local download folder (only when Steam is running), then always
            // broadcasts ReloadFiles.
            OnDeleteFromWorkshop(inWorkshopID);
            m_Messenger.Broadcast(Message.ReloadFiles);
        }

        #endregion // Subscriptions

        #region Upload

        /// <summary>
        /// Opens the workshop panel for the robot; it is uploaded once the player confirms there.
        /// </summary>
        public void UploadClicked(FileItem inItem)
        {
            m_UploadItem = inItem;
            m_Panel.gameObject.SetActive(true);
            // The panel is told whether the item already has a workshop id. Both inItem and
            // m_Panel must be non-null here.
            m_Panel.OpenPanel(inItem.fileName, inItem.preview, inItem.workshopID != 0);
        }

        private void OnUploadConfirmed(bool inCheckConnection)
        {
            // With no item to upload or without Steam, the panel is told that the connection
            // failed.
            if (m_UploadItem == null || !SteamManager.initialized)
            {
                m_Uploading = false;
                m_Panel.InternetConnectionFailed();
                return;
            }
            m_Uploading = true;
        }

        private void OnTryToCancel()
        {
            m_Uploading = false;
            m_UploadItem = null;
        }

        /// <summary>
        /// Opens the game's workshop page.
        /// </summary>
        public void GoToWorkshopPage()
        {
            // With Steam running, the page opens in the Steam overlay; otherwise it opens in the
            // system browser.
            if (SteamManager.initialized)
                Steamworks.SteamFriends.ActivateGameOverlayToWebPage(m_WorkshopURL);
            else
                Application.OpenURL(m_WorkshopURL);
        }

        #endregion // Upload
    }
}
