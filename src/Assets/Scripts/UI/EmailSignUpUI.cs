/*
 * Collects an end-of-session email and subscribe choice, then saves the session's screenshots and
 * robot data under the user's Documents folder before the app resets. Show hands in the robot and
 * the textures and turns the panel on. OnEnable resets the form and pushes a hotkey context, so
 * the Submit and Cancel keys reach the same handlers as the buttons. Send validates the email,
 * appends a CSV row and writes files under a Send folder named after the email. Cancel skips the
 * CSV and writes under a DoNotSend folder with a placeholder name. Both then destroy the textures
 * and reset the app, in that order.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using BeauData;
using BeauUtil;
using BeauRoutine;

namespace Lorbetor
{
    /// <summary>
    /// Used to collect emails (as well as checkbox data) from users at the end of their game session.
    /// </summary>
    public class EmailSignUpUI : MonoBehaviour, IHotKeyContext
    {
        #region Types

        /// <summary>
        /// Chooses which child folder of the root GetWriteDirectoryPath appends; each value maps to
        /// one of the directory constants below.
        /// </summary>
        private enum WriteDirectory
        {
            DoNotSend,
            Send,
            Robots
        }

        #endregion // Types
        
        #region Inspector

        [SerializeField] private KeyboardField m_EmailField = null;
        [SerializeField] private Toggle m_SubscribeToggle = null;
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private Button m_SendButton = null;
        [SerializeField] private GameObject m_Fader = null;
        [SerializeField] private GameObject m_InvalidEmailText = null;
        [SerializeField] private CanvasGroup m_Group = null;

        #endregion // Inspector

        #region Members

        /// <summary>
        /// The \A and \Z anchors make the whole field match, not just part of it. Callers always
        /// match with RegexOptions.IgnoreCase, so upper-case letters pass the lower-case classes.
        /// </summary>
        private static readonly string k_EmailRegEx = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
        private static readonly string k_RootDirectory = "LorbetorCo Sign Ups";
        private static readonly string k_SendDirectory = "Send";
        private static readonly string k_DontSendDirectory = "DoNotSend";
        private static readonly string k_RobotsDirectory = "Robots";
        private static readonly string k_SignUpsFile = "SignUps.csv";

        /// <summary>
        /// Show sets these and CleanUpScreenshotTextures destroys and nulls them, so they must be
        /// written out before cleanup runs.
        /// </summary>
        private IList<Texture2D> m_LevelScreenshots;
        private Texture2D m_ResultsScreenshot;
        private Robot m_Robot;

        #endregion // Members

        #region Unity Callbacks

        private void Awake() {
            m_SendButton.onClick.AddListener(OnSendClick);
            m_CancelButton.onClick.AddListener(OnCancelClick);
            m_EmailField.onTextChanged.AddListener(OnEmailFieldChanged);
        }

        /// <summary>
        /// Clears the form on every activation. The warning is hidden after the text is cleared, so
        /// a fresh panel opens without it. Hotkey listeners are tied to this context so OnDisable
        /// can remove them again.
        /// </summary>
        private void OnEnable() {
            m_SubscribeToggle.isOn = true;
            m_EmailField.text = string.Empty;
            m_InvalidEmailText.SetActive(false);

            HotKeyManager hkManager = Singleton<HotKeyManager>.I;
            hkManager.PushContext(this);
            hkManager.AddListener(HotKeyCode.Submit, HotKeyEvent.Down, OnSendClick, this);
            hkManager.AddListener(HotKeyCode.Cancel, HotKeyEvent.Down, OnCancelClick, this);

            // Opens the on-screen keyboard 0.05 seconds later through a routine rather than at
            // once.
            Routine.StartCall(RegisterUpdateAndActiveEmailField)
                .DelayBy(0.05f)
                .SetPhase(RoutinePhase.Manual);
        }

        private void RegisterUpdateAndActiveEmailField() {
            m_EmailField.OpenKeyboard();
        }

        private void OnDisable() {
            // Skips unregistering when the HotKeyManager singleton no longer exists.
            if (Singleton<HotKeyManager>.Exists) {
                HotKeyManager hkManager = Singleton<HotKeyManager>.I;
                hkManager.RemoveContext(this);
                hkManager.RemoveListener(HotKeyCode.Submit, HotKeyEvent.Down, OnSendClick, this);
                hkManager.RemoveListener(HotKeyCode.Cancel, HotKeyEvent.Down, OnCancelClick, this);
            }
        }

        #endregion // Unity Callbacks

        #region Map Display

        /// <summary>
        /// Must be called before Send or Cancel so the files have data; any argument may be null,
        /// and WritePlayerFiles skips null ones.
        /// </summary>
        public void Show(Robot inRobot, IList<Texture2D> inLevelScreenshots, Texture2D inResultScreenshot) {
            gameObject.SetActive(true);
            m_Fader.SetActive(true);
            m_LevelScreenshots = inLevelScreenshots;
            m_ResultsScreenshot = inResultScreenshot;
            m_Robot = inRobot;
        }

        #endregion // Map Display

        #region Email Field

        /// <summary>
        /// Handles what occurs when the text within the email field has changed.
        /// </summary>
        private void OnEmailFieldChanged(KeyboardField field) {
            // Rechecks on every edit, so the warning shows while the text is empty or not yet a
            // complete address.
            bool validEmail = Regex.IsMatch(field.text, k_EmailRegEx, RegexOptions.IgnoreCase);

            m_InvalidEmailText.SetActive(!validEmail);
        }

        #endregion // Email Field

        #region Actions

        private void OnCancelClick() {
            if (m_CancelButton.IsInteractable()) {
                // Cancel still stores screenshots and robot data, under the fixed placeholder name
                // in the DoNotSend folder, but writes no CSV row.
                WritePlayerFiles("Unknown Player", false);
                CleanUpScreenshotTextures();
                ResetApp();
            }
        }

        private void OnSendClick() {
            if (m_SendButton.IsInteractable()) {
                // The live check only toggles the warning and never disables the button, so the
                // address is validated again before anything is written.
                bool validEmail = Regex.IsMatch(m_EmailField.text, k_EmailRegEx, RegexOptions.IgnoreCase);

                if (!validEmail) {
                    m_InvalidEmailText.SetActive(true);
                } else {
                    m_InvalidEmailText.SetActive(false);

                    WriteSignUpRecord();
                    WritePlayerFiles(m_EmailField.text, true);

                    // Cleanup must come after WritePlayerFiles, which encodes the same textures
                    // that cleanup destroys.
                    CleanUpScreenshotTextures();
                    ResetApp();
                }
            }
        }

        private void WriteSignUpRecord() {
            SignUpRecord signUpRecord = new SignUpRecord() {
                email = m_EmailField.text,
                subscribe = m_SubscribeToggle.isOn
            };

            string rootPath = GetRootPath();
            if (!Directory.Exists(rootPath)) {
                Directory.CreateDirectory(rootPath);
            }

            string filePath = GetSignUpsPath();
            bool isNewFile = !File.Exists(filePath);
           
            using (FileStream file = File.Open(filePath, FileMode.Append))
            using (StreamWriter writer = new StreamWriter(file)) {
                if (isNewFile) {
                    SignUpRecord.WriteHeader(writer);
                }

                writer.Write('\n');

                signUpRecord.WriteTo(writer);
            }
        }

        /// <summary>
        /// inName becomes a folder name in both the screenshot path and the robot path. Level files
        /// keep their list index, so a list of [tex, null, tex] gives Level0.png and Level2.png.
        /// </summary>
        private void WritePlayerFiles(string inName, bool inSend) {
            string dirPath = GetScreenshotDirectoryPath(inName, inSend);
            if (!Directory.Exists(dirPath)) {
                Directory.CreateDirectory(dirPath);
            }

            if (m_ResultsScreenshot != null) {
                WriteScreenshot(m_ResultsScreenshot, dirPath + Path.DirectorySeparatorChar + "Results.png");
            }

            if (m_LevelScreenshots != null) {
                for (int i = 0; i < m_LevelScreenshots.Count; ++i) {
                    if (m_LevelScreenshots[i]) {
                        WriteScreenshot(m_LevelScreenshots[i], dirPath + Path.DirectorySeparatorChar + "Level" + i + ".png");
                    }
                }
            }

            if (m_Robot != null) {
                // With no active build zone, the null-conditional passes null to GetData.
                RobotData data = m_Robot.GetData(Playspace.activeBuildZone?.transform);
                IOUtil.SaveData(data, GetRobotFilePath(inName), Serializer.Format.XML);
            }
        }

        private void WriteScreenshot(Texture2D inScreenshot, string path) {
            //Get the data within the texture and save it to PNG format.
            byte[] pngData = inScreenshot.EncodeToPNG();

            //Set the path and write the file.
            File.WriteAllBytes(path, pngData);
        }

        /// <summary>
        /// Turning off interaction on the group makes the IsInteractable checks in both click
        /// handlers fail for buttons under this group. A second click or hotkey during the reload
        /// then does nothing.
        /// </summary>
        private void ResetApp() {
            m_Group.interactable = false;
            m_InvalidEmailText.SetActive(false);
            SceneLoader.ResetApp();
        }

        /// <summary>
        /// Textures are destroyed explicitly because dropping references does not free a Texture2D.
        /// Null entries are skipped, and the fields are nulled so a repeated call does nothing.
        /// </summary>
        private void CleanUpScreenshotTextures() {
            if (m_ResultsScreenshot) {
                Destroy(m_ResultsScreenshot);
                m_ResultsScreenshot = null;
            }

            if (m_LevelScreenshots != null) {
                for (int i = 0; i < m_LevelScreenshots.Count; ++i) {
                    if (m_LevelScreenshots[i]) {
                        Destroy(m_LevelScreenshots[i]);
                    }
                }
                m_LevelScreenshots = null;
            }
        }

        #endregion // Actions

        #region File System

        /// <summary>
        /// Gets the Path for the root folder
        /// </summary>
        private static string GetRootPath()
        {
            return $"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}{Path.DirectorySeparatorChar}{k_RootDirectory}";
        }

        /// <summary>
        /// Gets the Path for the Sign Ups File.
        /// </summary>
        private static string GetSignUpsPath()
        {
            return $"{GetRootPath()}{Path.DirectorySeparatorChar}{k_SignUpsFile}";
        }

        /// <summary>
        /// Gets the Path for the Send, DoNotSend or Robots folder.
        /// The folders are a child of the root folder.
        /// </summary>
        private static string GetWriteDirectoryPath(string inName, WriteDirectory inDir)
        {
            // An enum value that matches no case returns just the root path with a trailing
            // separator.
            string path = $"{GetRootPath()}{Path.DirectorySeparatorChar}";

            switch (inDir)
            {
                case WriteDirectory.DoNotSend:
                    path += k_DontSendDirectory;
                    break;

                case WriteDirectory.Send:
                    path += k_SendDirectory;
                    break;

                case WriteDirectory.Robots:
                    path += k_RobotsDirectory;
                    break;
            }

            return path;
        }

        private static string GetScreenshotDirectoryPath(string inName, bool inSend)
        {
            string path = GetWriteDirectoryPath(inName, inSend ? WriteDirectory.Send : WriteDirectory.DoNotSend);
            path += $"{Path.DirectorySeparatorChar}{inName}{Path.DirectorySeparatorChar}Bistro 1";
            path = IOUtil.GetUniqueDirectoryPath(path);

            return path;
        }

        private static string GetRobotFilePath(string inName)
        {
            string path = GetWriteDirectoryPath(inName, WriteDirectory.Robots);
            // Robot data always goes under the Robots folder, whatever the send choice, in a
            // per-name folder; the path goes through IOUtil.GetUniqueFilePath.
            path += $"{Path.DirectorySeparatorChar}{inName}{Path.DirectorySeparatorChar}Bistro 1.lorbetor";
            path = IOUtil.GetUniqueFilePath(path);

            return path;
        }

        #endregion // File System
    }
}
