/*
 * A bottom bar that switches between the edit and live layouts and controls the play and stop
 * buttons. It reacts to messages. Live-mode changes swap the holders and the stop button,
 * objective results hide stop, a desktop key leaves live mode through stop, and in VR the
 * save/load UI disables the bar. Play and stop both validate through ValidateItem, which returns
 * the shared m_Interactable flag, so SetInteractable must re-run their validation after changing
 * it. EnableModeSwitchButton turns the two buttons' selectables on or off separately from that
 * flag.
 */
using BeauCast;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class BottomBarUI : MonoBehaviour
    {
        [SerializeField] private PlatformMode m_Platform = PlatformMode.VR;

        #region Inspector

        [SerializeField] private GameObject m_EditHolder;
        [SerializeField] private GameObject m_LiveHolder;
        [SerializeField] private GameObject m_RaycastBlocker;
        [SerializeField] private BadgedButtonItem m_PlayButton;
        [SerializeField] private BadgedButtonItem m_StopButton;
        [SerializeField] private AbstractToolBarUI m_Toolbar;
        [SerializeField] private UndoButtonControl m_UndoButtons;
        [SerializeField] private ScriptCancelationButton m_ScriptCancelationButton;

        #endregion // Inspector

        [NonSerialized] private bool m_Interactable = true;

        private Messenger m_Messenger;

        public BadgedButtonItem playButton => m_PlayButton;
        public BadgedButtonItem stopButton => m_StopButton;

        public AbstractToolBarUI toolbar => this.m_Toolbar;

        public ScriptCancelationButton ScriptCancelationButton => m_ScriptCancelationButton;

        public static class Message
        {
            /// <summary>
            /// Broadcast with a bool to turn the play and stop selectables on or off.
            /// </summary>
            public static readonly MsgType<bool> EnableModeSwitchButton = MsgType.Declare<bool>("BottomBarUI.EnableModeSwitchButton").Immediate().Discard();
        }

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                .Register<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, OnObjectivesCompleteChanged)
                .Register(DesktopLiveContext.Message.LiveModeToggleKeyPressed, OnLiveModeToggleKeyPressed)
                .Register<bool>(RobotSaveLoadUI.Message.EnabledChanged, OnSaveLoadUIEnableChanged)
                .Register<bool>(Playspace.Message.LiveModeWillChangePre, OnLiveModeWillChange)
                .Register<bool>(Message.EnableModeSwitchButton, EnableModeSwitchButton);

            // The live holder starts hidden. The edit holder stays as placed in the scene until
            // the first live-mode change.
            m_LiveHolder.SetActive(false);

            m_PlayButton.validate += ValidateItem;
            m_StopButton.validate += ValidateItem;
        }

        private void EnableModeSwitchButton(bool inValue)
        {
            m_PlayButton.selectable.interactable = inValue;
            m_StopButton.selectable.interactable = inValue;
        }

        private void OnLiveModeWillChange(bool inLive)
        {
            // The cancel button is shown just before a live-mode switch, and OnLiveModeChanged
            // hides it again once the switch completes.
            m_ScriptCancelationButton.gameObject.SetActive(true);
        }

        private void OnLiveModeChanged(bool inLive)
        {
            m_ScriptCancelationButton.gameObject.SetActive(false);
            
            m_EditHolder.SetActive(!inLive);
            m_LiveHolder.SetActive(inLive);
            
            // Stop shows in live mode. OnObjectivesCompleteChanged may hide it again.
            m_StopButton.gameObject.SetActive(inLive);
        }

        private void OnObjectivesCompleteChanged(ObjectiveResults inArgs)
        {
            // Stop is visible only in live mode while required objectives are incomplete. For
            // example, completed objectives in live mode hide it, and incomplete objectives in
            // edit mode also hide it.
            m_StopButton.gameObject.SetActive(!inArgs.IsCompleted() && Playspace.liveMode);
        }

        private void OnLiveModeToggleKeyPressed()
        {
            // The key acts only when stop is visible and interactable, so it follows the same
            // rules as clicking stop.
            if (m_StopButton.gameObject.activeSelf && m_StopButton.interactable)
            {
                Playspace.SetLiveMode(false, false);
            }
        }

        private void OnSaveLoadUIEnableChanged(bool inEnabled)
        {
            // Only the VR bar locks. On other platforms the save/load UI leaves the bar usable.
            if (m_Platform == PlatformMode.VR)
            {
                SetInteractable(!inEnabled);
            }
        }

        private void SetInteractable(bool inInteractable)
        {
            m_Interactable = inInteractable;
            m_PlayButton.ValidateItem();
            m_StopButton.ValidateItem();
            m_Toolbar.SetInteractable(m_Interactable);
            m_UndoButtons.SetInteractable(m_Interactable);
            // The raycast blocker is on exactly when the bar is not interactable.
            m_RaycastBlocker.SetActive(!m_Interactable);
        }

        private bool ValidateItem(IBadgedItem inItem)
        {
            return m_Interactable;
        }
    }
}
