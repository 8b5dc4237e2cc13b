/*
 * Shows a completion outline and plays a "Complete" animation when the required objectives become
 * complete. Either Done button, or the live-mode toggle key while the outline is visible, leads to
 * the results. That step pauses play, runs the "ShowResults" animation on unscaled time and
 * broadcasts the stored results. m_Results holds the last completed results, and
 * m_PenaltyMeterValue tracks the latest penalty message.
 */
using BeauCast;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ObjectivesCompleteUI : MonoBehaviour
    {
        #region Inspector

        [SerializeField] Animator m_Animator = null;
        [SerializeField] GameObject m_CompleteOutline = null;
        [SerializeField] Button m_DoneButton = null;
        [SerializeField] Button m_SecondaryDoneButton = null;
        [SerializeField] ResultsUI m_ResultsUI = null;

        [SerializeField] CanvasGroup m_CanvasGroup = null;

        #endregion // Inspector

        private ObjectiveResults m_Results;
        private Messenger m_Messenger;
        /// <summary>
        /// Updated on every penalty-meter message and copied into the results when Done is pressed.
        /// </summary>
        private float m_PenaltyMeterValue = 0f;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<ObjectiveResults>(ObjectivesManager.Message.RequiredStateChanged, OnRequiredObjectivesCompleteChanged)
                .Register(DesktopLiveContext.Message.LiveModeToggleKeyPressed, OnLiveModeToggleKeyPressed)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChange)
                .Register<float>(Penalty.PenaltyManager.Message.OnPenaltyMeterChanged, (x => m_PenaltyMeterValue = x));

            m_SecondaryDoneButton.onClick.AddListener(OnDoneClick);
            m_DoneButton.onClick.AddListener(OnDoneClick);

            // The animator stays off until objectives complete.
            m_Animator.enabled = false;
            m_CompleteOutline.SetActive(false);
            m_ResultsUI.gameObject.SetActive(false);
        }

        private void OnLiveModeChange(bool inLive)
        {
            if (!inLive)
            {
                // OnDoneClick sets ignoreParentGroups to true; leaving live mode clears it so
                // parent canvas groups apply again.
                m_CanvasGroup.ignoreParentGroups = false;
            }
        }

        private void OnRequiredObjectivesCompleteChanged(ObjectiveResults inArgs)
        {
            // New state
            bool newState = inArgs.IsCompleted();
            // Normal mode while playing; OnDoneClick switches to UnscaledTime so the results
            // animation does not depend on Time.timeScale.
            m_Animator.updateMode = AnimatorUpdateMode.Normal;
            m_CompleteOutline.SetActive(newState);
            m_Animator.enabled = newState;
            if (newState)
            {
                m_Animator.SetTrigger("Complete");
                m_Results = inArgs;
            }
            else
            {
                // A fresh value replaces results that are no longer complete, so a later Done
                // never reports them.
                m_Results = new ObjectiveResults();
            }
        }

        private void OnDoneClick()
        {
            m_CanvasGroup.ignoreParentGroups = true;
            Singleton<HotKeyManager>.I.SetContextActive(null, false);
            Playspace.SetPaused(true, true, 0);
            m_Animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            m_CompleteOutline.SetActive(false);
            m_Animator.SetTrigger("ShowResults");
            // The penalty value is copied in just before broadcasting, so the results carry the
            // latest meter reading.
            m_Results.penaltyMeterValue = m_PenaltyMeterValue;
            m_Messenger.Broadcast(ChallengeManager.Message.Cmd_ShowResults, m_Results);
        }

        private void OnLiveModeToggleKeyPressed() {
            // The key counts as Done only while the outline shows, that is, after completion and
            // before Done.
            if (m_CompleteOutline.activeSelf) {
                OnDoneClick();
            }
        }
    }
}
