/*
 * Runs the objectives panel. Preload subscribes to objective initialization, and its first message
 * fills the required, optional and secret lists and decides whether the panel starts shown; later
 * update messages show it again. Show and Hide switch the lists, penalty list, game-mode list and
 * panel toggle together, and Show only hides until initialization has happened. After each fill or
 * update, bit-animation status is recomputed across all items. Tutorial messages add or remove a
 * reset button whose visibility then follows live mode.
 */
using BeauCast;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using BeauPools;
using Lorbetor.GameModes;
using Lorbetor.Penalty;
using System.Linq;

namespace Lorbetor
{
    public class ObjectivesUI : MonoBehaviour, IPreloader
    {
        [SerializeField] protected ObjectiveListUI m_RequiredUI = null;
        [SerializeField] protected ObjectiveListUI m_OptionalUI = null;
        [SerializeField] protected ObjectiveListUI m_SecretsUI = null;
        [SerializeField] protected GameModeUIList m_GameModesUI = null;
        [SerializeField] private BadgedToggleItem m_Toggle = null;
        [SerializeField] private PenaltyListUI m_PenaltyListUI = null;
        [SerializeField] private Button m_ResetButton = null;
        
        private Messenger m_Messenger;
        private bool m_Initialized;

        private bool m_IsVisible;
        /// <summary>
        /// True between the tutorial's show and hide reset-button messages; only then do live-mode
        /// changes affect the button.
        /// </summary>
        private bool m_ResetEnabled;

        protected void Awake()
        {
            // Adds handlers for objective updates, the tutorial's reset-button messages and
            // live-mode changes, which carry a bool.
            m_Messenger.Register(ObjectivesManager.Message.Updated, OnObjectiveUpdated)
            .Register(TutorialController.Message.ShowResetButton, ShowResetButton)
            .Register(TutorialController.Message.HideResetButton, HideResetButton)
            .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void OnLiveModeChanged(bool inValue)
        {
            if (m_ResetEnabled) {
                // The reset button is offered only outside live mode.
                m_ResetButton.gameObject.SetActive(!inValue);
            }
        }

        #region Preloader Callbacks

        int IPreloader.preloadPriority
        {
            get { return 0; }
        }

        Future<bool> IPreloader.Preload(MonoBehaviour inHost)
        {
            // Completing the future at once means preloading never waits here; the lists are
            // filled later when the initialization message arrives.
            m_Messenger = Messenger.Require(this).Register<ObjectiveResults>(ObjectivesManager.Message.Initialized, OnObjectivesInitialized);

            var future = Future.Create<bool>();
            future.Complete(true);
            return future;
        }

        #endregion

        void OnObjectivesInitialized(ObjectiveResults inArgs)
        {
            // Only the first initialization message fills the lists; later ones are ignored.
            if (m_Initialized)
                return;

            m_Initialized = true;

            // The value PopulateObjectives returns decides whether the panel starts shown or
            // hidden.
            SetVisible(ObjectiveUIMethods.PopulateObjectives(inArgs, m_RequiredUI, m_OptionalUI, m_SecretsUI));

            //If any objectives are bit blocked, attach the bit anim to these objectives
            ObjectiveUIMethods.SetBitAnimStatus(m_RequiredUI.items, m_OptionalUI.items.Concat(m_SecretsUI.items));
        }

        void OnObjectiveUpdated()
        {
            Show();

            //If any objectives are bit blocked, attach the bit anim to these objectives
            ObjectiveUIMethods.SetBitAnimStatus(m_RequiredUI.items, m_OptionalUI.items.Concat(m_SecretsUI.items));
        }

        public void SetVisible(bool inVisible)
        {
            m_IsVisible = inVisible;
            if (inVisible) {
                Show();
            } else {
                Hide();
            }
        }

        void Show()
        {
            if (m_Initialized) {
                if (m_RequiredUI != null) {
                    // A list with no items stays hidden even when the panel is shown.
                    m_RequiredUI.gameObject.SetActive(m_RequiredUI.itemCount > 0);
                }

                if (m_OptionalUI != null) {
                    m_OptionalUI.gameObject.SetActive(m_OptionalUI.itemCount > 0);
                }

                if(m_PenaltyListUI != null) {
                    m_PenaltyListUI.Show();
                }

                if(m_GameModesUI != null) {
                    // Hidden first and shown only if the callback finds game-mode display data.
                    m_GameModesUI.gameObject.SetActive(false);
                    AbstractGameModeManager.Access((manager) => {
                        if (manager.GetDisplayData().Any()) {
                            m_GameModesUI.gameObject.SetActive(true);
                        }
                    });
                }

                if (m_SecretsUI != null) {
                    // Shown only if some secret item is active; each item deactivates itself when
                    // its objective should not display.
                    m_SecretsUI.gameObject.SetActive(m_SecretsUI.items.Any(a => a.gameObject.activeSelf));
                }

                if(m_Toggle != null) {
                    m_Toggle.selectable.isOn = true;
                }
            }
            else {
                Hide();
            }
        }

        void Hide()
        {
            if (m_RequiredUI != null) {
                m_RequiredUI.gameObject.SetActive(false);
            }
            if (m_OptionalUI != null) {
                m_OptionalUI.gameObject.SetActive(false);
            }
            if (m_SecretsUI != null) {
                m_SecretsUI.gameObject.SetActive(false);
            }
            if(m_GameModesUI != null) {
                m_GameModesUI.gameObject.SetActive(false);
            }
            if(m_PenaltyListUI != null) {
                m_PenaltyListUI.Hide();
            }
            if(m_Toggle != null) {
                m_Toggle.selectable.isOn = false;
            }
        }

        void OnResetClicked() {
            // Closes the panel toggle before broadcasting the reset command from the root
            // messenger.
            m_Toggle.selectable.isOn = false;
            Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_ResetRobot);
        }

        void ShowResetButton() {
            if(m_ResetButton != null) {
                m_Toggle.selectable.isOn = true;
                m_RequiredUI.gameObject.SetActive(true);
                // Follows the current live mode here, then OnLiveModeChanged keeps it in step
                // while m_ResetEnabled is set.
                m_ResetButton.gameObject.SetActive(!Playspace.liveMode);
                // The click handler is attached on each show; HideResetButton removes all
                // listeners again.
                m_ResetButton.onClick.AddListener(OnResetClicked);
                m_ResetEnabled = true;
            }
        }

        void HideResetButton() {
            if(m_ResetButton != null) {
                m_ResetButton.gameObject.SetActive(false);
                m_ResetButton.onClick.RemoveAllListeners();
                m_ResetEnabled = false;
            }
        }
    }
}
