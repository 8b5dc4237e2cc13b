/*
 * Saves the robot built in the level from the results screen. Reset takes the build robot and its
 * name from RobotManager and makes the name editable again. A save click freezes all robots and
 * renders a 512×512 preview in a coroutine. Then OnSaveClickedImpl adds the challenge tag to the
 * info panel's tag list and either saves at once or, when a file with that name exists, asks
 * through the overwrite popup first. Saving locks the name field until the next Reset, and
 * AddObjectiveTags should run before saving so that m_ChallengeTag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Leaderboards;
using Leaderboards.Requests;
using LeaderboardUI;
using LumiosPolySonics;
using PixelCrushers;
using Player;
using BeauUtil;
using BeauRoutine;
using I2.Loc;
using Lorbetor.Preview;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BeauUtil.Debugger;
using BeauCast;

namespace Lorbetor
{
    /// <summary>
    /// UI responsible for managing the saving of the built robot.
    /// </summary>
    public class ResultsSaveUI : MonoBehaviour
    {
        [SerializeField]
        private KeyboardField m_NameField = null;
        [SerializeField]
        private Button m_SaveButton = null;
        [SerializeField]
        private Tooltip m_SaveButtonTooltip = null;
        [SerializeField]
        private GameObject m_EditIcon = null;
        [SerializeField]
        private TMP_Text m_NameFieldText = null;
        [SerializeField]
        private TMP_Text m_SaveText = null;
        [SerializeField]
        private OverwritePopup m_ConfirmPopup = null;
        [SerializeField]
        private LocalizedString m_SaveString = null;
        [SerializeField]
        private LocalizedString m_SavedString = null;

        [SerializeField]
        private ResultsRobotInfoUI m_RobotInfoUI = null;

        [SerializeField]
        private Color m_DisabledNameTextColor = Color.white;

        // UI State
        // Has the given robot been saved yet?
        private bool m_Saved = false;
        private Robot m_Robot = null;
        private Color m_DefaultNameTextColor;
        /// <summary>
        /// Set by AddObjectiveTags and added to the robot's tags on every save.
        /// </summary>
        private Guid m_ChallengeTag;

        public bool saved { get { return m_Saved; } }

        // Capture context
        private RenderTexture m_PreviewTarget;
        private Routine m_PreviewRoutine;

        private void Awake()
        {
            m_SaveButton.onClick.AddListener(OnSaveClicked);
            m_NameField.onTextChanged.AddListener((_) => ValidateSaveButton());
            m_DefaultNameTextColor = m_NameFieldText.color;

            // Square preview target with no depth buffer and 4x antialiasing. It is created once
            // here and destroyed in OnDestroy.
            m_PreviewTarget = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            m_PreviewTarget.antiAliasing = 4;
        }

        public void Reset(bool inResetName)
        {
            RobotManager robotManager = Singleton<RobotManager>.I;
            m_Robot = robotManager.buildRobot;
            if (inResetName)
            {
                // When inResetName is false, the name already typed is kept, as happens after the
                // overwrite prompt is cancelled.
                m_NameField.text = robotManager.buildRobotName;
            }
            m_NameFieldText.color = m_DefaultNameTextColor;
            m_EditIcon.SetActive(true);
            m_Saved = false;
            m_SaveText.text = m_SaveString;
            m_NameField.interactable = true;
            ValidateSaveButton();
        }

        private void OnSaveClicked()
        {
            OnSaveClicked(false);
        }

        /// <summary>
        /// Freezes every robot relative to the active build zone, or to null when there is none,
        /// then asks RobotManager to render into m_PreviewTarget. If that call returns true, the
        /// coroutine waits frame by frame until the pixel readback fills the buffer. If it returns
        /// false, OnRender is called at once with a null buffer. Robots are not unfrozen here.
        /// </summary>
        private IEnumerator RenderPreview<T>(T context, Action<T, byte[]> OnRender)
        {
            // Freeze all robots
            var controlZone = Playspace.activeBuildZone != null ? Playspace.activeBuildZone.transform : null;
            foreach (var robot in Singleton<RobotManager>.I.robots)
            {
                robot.SetFrozen(true, controlZone);
            }

            // Render a preview
            byte[] buffer = null;
            bool bufferFilled = false;
            if (Singleton<RobotManager>.I.RenderPreview(m_PreviewTarget, (_) =>
            {
                PreviewUtil.GetRenderTextureData(m_PreviewTarget, (inBuffer) =>
                {
                    buffer = inBuffer;
                    bufferFilled = true;
                });
            }))
            {
                while(!bufferFilled)
                    yield return null;
            }

            // Call the callback with the buffer
            OnRender(context, buffer);
        }

        public void OnSaveClicked(bool inShipIt)
        {
            // Replace stops any preview routine still running, so a second click restarts the
            // capture instead of saving twice.
            m_PreviewRoutine.Replace(this, RenderPreview(inShipIt, OnSaveClickedImpl));
        }
        
        private void OnSaveClickedImpl(bool inShipIt, byte[] inPreviewbuffer)
        {
            // Adds the challenge tag once, so repeated saves never duplicate it.
            if(!m_RobotInfoUI.selectedTags.Contains(m_ChallengeTag))
            {
                m_RobotInfoUI.selectedTags.Add(m_ChallengeTag);
            }
            // Save the robot
            string targetPath = IOUtil.GetRobotPath(m_NameField.text);
            // The popup receives the current tags, the preview and the challenge tag. On confirm,
            // it saves with the popup's OverwriteTags. On cancel, Reset(false) re-enables editing
            // and keeps the typed name.
            if (File.Exists(targetPath))
            {
                m_ConfirmPopup.Open(m_NameField.text, targetPath, (confirmed) =>
                {
                    if (confirmed)
                    {
                        Save(targetPath, m_ConfirmPopup.OverwriteTags, inPreviewbuffer);
                        // ShipIt is broadcast as soon as Save has started, not when the manager's
                        // save callback reports completion.
                        if (inShipIt)
                            Messenger.Root.Broadcast(ResultsUI.Message.ShipIt);
                    }
                    else {
                        Reset(false);
                    }
                }, m_RobotInfoUI.selectedTags, inPreviewbuffer, m_ChallengeTag);
            }
            else
            {
                Save(targetPath, m_RobotInfoUI.selectedTags, inPreviewbuffer);
                if (inShipIt)
                    Messenger.Root.Broadcast(ResultsUI.Message.ShipIt);
            }
        }

        /// <summary>
        /// Marks the robot as saved and locks the name field before the save call, so the button is
        /// disabled while the write is in progress. The "saved" label appears only in the manager's
        /// callback, whatever flags that callback reports.
        /// </summary>
        private void Save(string inPath, List<Guid> inTags, byte[] inPreview)
        {
            m_Saved = true;

            m_NameField.interactable = false;
            m_NameFieldText.color = m_DisabledNameTextColor;
            m_EditIcon.SetActive(false);

            ValidateSaveButton();

            m_Robot.manager.Save(inPath, m_NameField.text, inPreview, (saved, metaSaved) =>
            {
                m_SaveText.text = m_SavedString;
            }, inTags, m_RobotInfoUI.description);
        }

        private void ValidateSaveButton()
        {
            // For example, a name of only spaces disables the button. The tooltip is shown only
            // while the button is disabled.
            m_SaveButton.interactable = !m_Saved && !string.IsNullOrWhiteSpace(m_NameField.text);
            m_SaveButtonTooltip.enabled = !m_SaveButton.interactable;
        }

        public void AddObjectiveTags(ChallengeMetadata inChallenge, ObjectiveResults inResults)
        {
            // Campaign challenges reset m_ChallengeTag to a new Guid(). Any other challenge uses
            // its robot tag's id.
            if (inChallenge.challengeTag == ChallengeTag.Campaign)
            {
                m_ChallengeTag = new Guid();
                return;
            }
            else
            { 
                m_ChallengeTag = inChallenge.GetRobotTag().id;
            }
        }

        public string GetSaveName()
        {
            return m_NameField.text;
        }

        private void OnDestroy()
        {
            if (m_PreviewTarget)
                Destroy(m_PreviewTarget);
        }
    }
}
