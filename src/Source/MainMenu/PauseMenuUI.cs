/*
 * Runs a pause overlay that shows or hides a holder object and switches between a pause page and
 * an options page. While open, it pushes itself as the hot-key context with a Back listener and
 * can pause the playspace. Awake subscribes to scene-load, main-menu-options and scene-parameter
 * messages. OnEnable asks for the scene parameter until one arrives, and that reply points the
 * return button at challenge select or the main menu. m_IsOpen guards Open and Close, so
 * registration and pausing happen once per opening.
 */
using System;
using Algebraic;
using BeauCast;
using BeauUtil;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class PauseMenuUI : MonoBehaviour, IHotKeyContext {
        #region Inspector

        /// <summary>
        /// When true, Open pauses the playspace and Close unpauses it.
        /// </summary>
        [SerializeField] private bool m_PausePlayspace = true;
        [SerializeField] private GameObject m_Holder = null;
        [SerializeField] private CanvasGroup m_CanvasGroup = null;
        /// <summary>
        /// SetOptionsPanel hides these while the options page shows. OnCancel reads
        /// m_OptionsEnable[0].activeSelf to tell which page is up.
        /// </summary>
        [SerializeField] private GameObject[] m_OptionsDisable = null;
        [SerializeField] private GameObject[] m_OptionsEnable = null;

        [SerializeField] private TMP_Text m_ReturnToText = null;

        [SerializeField] private Button m_ReturnToButton = null;

        [SerializeField] private LocalizedString m_ReturnToMenuString = null;
        [SerializeField] private LocalizedString m_ReturnToChallengeString = null;

        #endregion // Inspector

        [NonSerialized] private Messenger m_Messenger;

        /// <summary>
        /// Set when the menu was opened only for options from the main menu, so leaving options
        /// closes everything instead of returning to the pause page. Close clears it.
        /// </summary>
        [NonSerialized] private bool m_FromMainMenu = false;

        [NonSerialized] private bool m_IsOpen = false;
        /// <summary>
        /// Once true, OnEnable stops broadcasting the scene-parameter request.
        /// </summary>
        [NonSerialized] private bool m_ReceivedSceneParam = false;

        private void Awake() {
            m_Messenger = Messenger.Require(this)
                .Register(SceneLoader.Message.WillLoad, OnWillLoadScene)
                .Register(global::MainMenuUI.Message.Options, OnMainMenuOptions)
                .Register<Sum<ChallengeSceneParameter, SandboxSceneParameter>>(ChallengeManager.Message.SceneParameter, OnSceneActivate);


            // Keeps the holder hidden at start unless Open has already run.
            if (!m_IsOpen) {
                m_Holder.SetActive(false);
            }
        }

        private void OnEnable() {
            if (!m_ReceivedSceneParam) {
                // Repeats on every enable until OnSceneActivate has run once, and sends this
                // messenger as the payload.
                m_Messenger.Broadcast(ChallengeManager.Message.Cmd_RequestSceneParameter, m_Messenger);
            }
        }

        private void OnDisable() {
            // Undoes Open's hot-key registration only if the menu is open and a HotKeyManager
            // still exists.
            if (m_IsOpen && Singleton<HotKeyManager>.Exists) {
                var hotKeys = Singleton<HotKeyManager>.I;
                hotKeys.RemoveContext(this);
                hotKeys.RemoveListener(HotKeyCode.Back, HotKeyEvent.Down, OnCancel, this);
            }
        }

        /// <summary>
        /// Match runs only the branch for whichever parameter the Sum holds. Each branch clears the
        /// button's listeners first so repeated parameters don't stack load handlers.
        /// </summary>
        private void OnSceneActivate(Sum<ChallengeSceneParameter, SandboxSceneParameter> param) {
            m_ReceivedSceneParam = true;
            
            param.Match(
                (challenge) => {
                    m_ReturnToText.text = m_ReturnToChallengeString;

                    m_ReturnToButton.onClick.RemoveAllListeners();
                    m_ReturnToButton.onClick.AddListener(LoadChallengeSelect);
                },
                (sandbox) => {
                    m_ReturnToText.text = m_ReturnToMenuString;

                    m_ReturnToButton.onClick.RemoveAllListeners();
                    m_ReturnToButton.onClick.AddListener(LoadMenu(sandbox.challengeMetadata));
                }
            );
        }

        private void LoadChallengeSelect() {
            Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_LoadMainMenu);
        }

        /// <summary>
        /// Captures the metadata in a closure, so a click loads the main menu with no campaign and
        /// that challenge's metadata.
        /// </summary>
        private UnityEngine.Events.UnityAction LoadMenu(ChallengeMetadata metadata) {
            return () => Singleton<SceneLoader>.I.LoadMainMenu(Option<Campaign>.None, metadata);
        }

        public void ToggleOpen() {
            if (m_IsOpen) {
                Close();
            } else {
                Open();
            }
        }

        /// <summary>
        /// Shows the holder, then pushes the context and adds the Back listener with this as owner,
        /// then pauses if configured.
        /// </summary>
        public void Open() {
            if (!m_IsOpen) {
                m_IsOpen = true;
                m_Holder.SetActive(true);
                var hotKeys = Singleton<HotKeyManager>.I;
                hotKeys.PushContext(this);
                hotKeys.AddListener(HotKeyCode.Back, HotKeyEvent.Down, OnCancel, this);
                if (m_PausePlayspace) {
                    Playspace.SetPaused(true, true);
                }
            }
        }

        /// <summary>
        /// Mirrors Open, and also resets to the non-options page so the next Open starts on the
        /// pause page.
        /// </summary>
        public void Close() {
            if (m_IsOpen) {
                m_IsOpen = false;
                m_Holder.SetActive(false);
                if (Singleton<HotKeyManager>.Exists) {
                    var hotKeys = Singleton<HotKeyManager>.I;
                    hotKeys.RemoveContext(this);
                    hotKeys.RemoveListener(HotKeyCode.Back, HotKeyEvent.Down, OnCancel, this);
                }
                m_FromMainMenu = false;
                SetOptionsPanel(false);
                if (m_PausePlayspace) {
                    Playspace.SetPaused(false, true);
                }
            }
        }

        /// <summary>
        /// Once a scene load is announced, the canvas group stops taking input, so no button can
        /// start a second load.
        /// </summary>
        private void OnWillLoadScene() {
            m_CanvasGroup.interactable = false;
        }

        /// <summary>
        /// The flag and options page are set before Open, so the menu appears directly on options.
        /// </summary>
        private void OnMainMenuOptions() {
            m_FromMainMenu = true;
            SetOptionsPanel(true);
            Open();
        }

        /// <summary>
        /// True shows m_OptionsEnable and hides m_OptionsDisable, and false does the reverse. The
        /// bool cast is Unity's null check, so unassigned or destroyed entries are skipped.
        /// </summary>
        public void SetOptionsPanel(bool inbOptions) {
            foreach (GameObject options in m_OptionsEnable) {
                if ((bool) options) {
                    options.SetActive(inbOptions);
                }
            }

            foreach (GameObject options in m_OptionsDisable) {
                if ((bool) options) {
                    options.SetActive(!inbOptions);
                }
            }
        }

        public void ReturnFromOptions() {
            SetOptionsPanel(false);

            // Opened only for options, there is no pause page to fall back to, so the whole menu
            // closes.
            if (m_FromMainMenu) {
                m_FromMainMenu = false;
                Close();
            }
        }

        /// <summary>
        /// Back steps out of options if they are showing and otherwise closes. For example, from
        /// main-menu options Back calls ReturnFromOptions, which closes because m_FromMainMenu is
        /// true.
        /// </summary>
        private void OnCancel() {
            if (m_OptionsEnable.Length > 0 && m_OptionsEnable[0].activeSelf) {
                ReturnFromOptions();
            } else {
                Close();
            }
        }
    }
}
