/*
 * Drives the tutorial panel in two modes. In guided mode a controller calls ShowTutorial,
 * SetInstructionRoutine and CompleteStepRoutine, next and previous are hidden, and skip sends the
 * skip command. In tips mode ToggleTips opens the live-mode or edit-mode list, next and previous
 * wrap through it, and each list remembers its last index. SetInstruction alone fills the title,
 * text, image, special buttons and progress bar, and it subscribes to description hot keys so a
 * rebind reformats the text. Visibility changes are broadcast as TipsMenuChanged, and live mode
 * changes arrive through this object's Messenger.
 */
using System;
using System.Collections;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using Lorbetor.Data;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.ObjectModel;
using I2.Loc;
using Beaudio;
using UnityEngine.Serialization;

namespace Lorbetor {
    public class TutorialUI : MonoBehaviour {
        [SerializeField] private TutorialInstructionList m_Tips = null;
        [SerializeField] private GameObject m_Holder = null;
        [SerializeField] private GameObject m_ModesHolder = null;
        [SerializeField] private Button m_NextButton = null;
        [SerializeField] private Button m_PrevButton = null;
        [SerializeField] private Button m_SkipButton = null;
        [SerializeField] private Toggle m_LiveModeTipsToggle = null;
        [SerializeField] private Toggle m_EditModeTipsToggle = null;
        [SerializeField] private TextMeshProUGUI m_SkipButtonText = null;
        [SerializeField] private TextMeshProUGUI m_FillText = null;
        [SerializeField] private RectTransform m_FillBar = null;
        [SerializeField] private TutorialImage m_Image = null;
        [SerializeField] private TextMeshProUGUI m_Text = null;
        [SerializeField] private TextMeshProUGUI m_Title = null;
        [SerializeField] private CanvasGroup m_TipGroup = null;
        [SerializeField] private LocalizedString m_SkipText = null;
        [SerializeField] private LocalizedString m_CloseText = null;
        [SerializeField] private BadgedToggleItem m_Toggle = null;
        [FormerlySerializedAs("bitParticles"), SerializeField] private BitExplosionParticles m_BitParticles = null;

        [SerializeField] private System.Collections.Generic.List<SpecialButton> m_SpecialButtons = null;

        /// <summary>
        /// Pairs a flag id with its button; SetInstruction shows the button only when the id shares
        /// a bit with the instruction's buttonType.
        /// </summary>
        [Serializable] public struct SpecialButton {
            public TutorialInstruction.SpecialButtonType id;
            public Button button;
        }

        public static class Message {
            public static readonly MsgType<bool> TipsMenuChanged = MsgType.Declare<bool>("TutorialUI.TipsMenuChanged").Force().Queue();
        }

        /// <summary>
        /// Starts empty, so Count is 0 before any list is chosen and SetTipIndex then shows the
        /// placeholder with "1 / 0".
        /// </summary>
        private ReadOnlyCollection<TutorialInstruction> m_ActiveTipInstructions = new ReadOnlyCollection<TutorialInstruction>(new TutorialInstruction[] { });
        /// <summary>
        /// Properties this panel is subscribed to for the current instruction; unsubscribed and
        /// cleared on every instruction change and on destroy.
        /// </summary>
        private readonly System.Collections.Generic.List<HotKeyProperty> m_HotKeyProperties = new System.Collections.Generic.List<HotKeyProperty>();

        private int m_TipIndex;
        /// <summary>
        /// Last tip index per list, restoring the place when switching lists or reopening; written
        /// only while the mode toggles are active.
        /// </summary>
        private int m_LiveModeCachedIndex, m_EditModeCachedIndex;

        /// <summary>
        /// Instruction on screen, read again when a description hot key is rebound.
        /// </summary>
        TutorialInstruction m_Metadata;
        AudioObject m_AudioObject;

        private bool m_Open = false;

        /// <summary>
        /// This object's messenger: it hears live mode changes and sends TipsMenuChanged.
        /// </summary>
        private Messenger m_Messenger;

        void Awake() {
            m_NextButton.onClick.AddListener(NextTip);
            m_PrevButton.onClick.AddListener(PrevTip);
            m_SkipButton.onClick.AddListener(OnSkipButton);
            m_AudioObject = AudioObject.Require(this);
            if(!m_Open) {
                m_Holder.SetActive(false);
            }
            m_Messenger = Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, SetTipsLiveMode);
        }

        /// <summary>
        /// Only the open flag resets; the holder's active state is left as it is.
        /// </summary>
        private void OnDisable() {
            m_Open = false;
        }
        
        /// <summary>
        /// Unsubscribing keeps hot key rebinds from calling into this destroyed panel.
        /// </summary>
        void OnDestroy()
        {
            for (var i = 0; i < m_HotKeyProperties.Count; i++)
                m_HotKeyProperties[i].OnValueChanged -= OnDescriptionHotKeyChanged;

            m_HotKeyProperties.Clear();
        }

        /// <summary>
        /// Returns the panel to the closed tips layout, with mode toggles, next and previous shown
        /// and the skip button labelled as close, ready for a later ToggleTips.
        /// </summary>
        public void HideTutorialInitTips() {
            
            if(m_Toggle != null) {
                m_Toggle.selectable.SetIsOnWithoutNotify(false);
            }
            m_Open = false;
            m_Holder.SetActive(false);
            m_ModesHolder.SetActive(true);
            m_NextButton.gameObject.SetActive(true);
            m_PrevButton.gameObject.SetActive(true);
            m_SkipButtonText.text = m_CloseText;
            m_Messenger.Broadcast(Message.TipsMenuChanged, false);
        }

        /// <summary>
        /// Assigning isOn directly runs the toggles' onValueChanged listeners; nothing happens
        /// while the mode toggles are hidden.
        /// </summary>
        private void SetTipsLiveMode(bool isLive)
        {
            if(m_ModesHolder.activeInHierarchy)
            {
                m_LiveModeTipsToggle.isOn = isLive;
                m_EditModeTipsToggle.isOn = !isLive;
            }
        }

        /// <summary>
        /// Only the toggle turning on acts, so the other toggle's off event can't switch the list
        /// back.
        /// </summary>
        public void SetAsEditModeTips(bool isOn) {
            if (isOn) {
                m_ActiveTipInstructions = m_Tips.editModeInstructions;
                SetTipIndex(m_EditModeCachedIndex);
            }
        }

        public void SetAsLiveModeTips(bool isOn) {
            if(isOn) {
                m_ActiveTipInstructions = m_Tips.liveModeInstructions;
                SetTipIndex(m_LiveModeCachedIndex);
            }
        }

        /// <summary>
        /// In tips mode this picks the list for the current Playspace.liveMode; in guided mode only
        /// visibility and the broadcast change.
        /// </summary>
        public void ToggleTips(bool inShow) {
            bool isLive = Playspace.liveMode;
            if (m_ModesHolder.activeSelf) {

                var previousInstructions = m_ActiveTipInstructions;
                m_ActiveTipInstructions = isLive ? m_Tips.liveModeInstructions : m_Tips.editModeInstructions;

                // The index is refreshed when showing or when the list changed; hiding with the
                // same list leaves the content as is.
                if (inShow || previousInstructions != m_ActiveTipInstructions) {
                    SetTipIndex(isLive ? m_LiveModeCachedIndex : m_EditModeCachedIndex);
                }

                // WithoutNotify keeps these updates from running the toggles' listeners.
                m_LiveModeTipsToggle.SetIsOnWithoutNotify(isLive);
                m_EditModeTipsToggle.SetIsOnWithoutNotify(!isLive);
            }

            if (m_Toggle != null) {
                m_Toggle.selectable.SetIsOnWithoutNotify(inShow);
            }
            m_Open = inShow;
            m_Holder.SetActive(inShow);
            m_Messenger.Broadcast(Message.TipsMenuChanged, inShow);
        }

        /// <summary>
        /// Hidden next and previous buttons route OnSkipButton to the skip command. The first
        /// instruction shows as step 0, not complete, so the bar is empty and reads "1 / inCount".
        /// </summary>
        public void ShowTutorial(TutorialInstruction inFirstInstruction, int inCount) {
            m_NextButton.gameObject.SetActive(false);
            m_PrevButton.gameObject.SetActive(false);
            m_ModesHolder.SetActive(false);
            m_SkipButtonText.text = m_SkipText;
            SetInstruction(inFirstInstruction, 0, inCount, false);
            if (m_Toggle != null) {
                m_Toggle.selectable.SetIsOnWithoutNotify(true);
            }
            m_Open = true;
            m_Holder.SetActive(true);
        }

        /// <summary>
        /// Tips pass inComplete true and the bar marks position; guided steps pass false and it
        /// shows steps done. Example: step 2 of 5 gives 0.6 when complete, 0.4 otherwise, and text
        /// "3 / 5". A count of 0 gives width 0 instead of dividing.
        /// </summary>
        private void SetFillBar(int inStep, int inStepCount, bool inComplete) {
            float width = 0;
            if (inStepCount != 0) {
                width = (float)((inComplete) ? inStep + 1 : inStep) / (float)inStepCount;
            }
            m_FillBar.localScale = new Vector3(width, 1, 1);
            m_FillText.text = (inStep + 1).ToString() + " / " + inStepCount.ToString();
        }

        /// <summary>
        /// Wraps both ways: with 4 tips, index 4 becomes 0 and -1 becomes 3. With no tips the index
        /// is 0 and the placeholder is shown.
        /// </summary>
        private void SetTipIndex(int inIndex) {
            m_TipIndex = inIndex;
            if (m_TipIndex < 0) {
                m_TipIndex = m_ActiveTipInstructions.Count - 1;
            }
            if (m_TipIndex > m_ActiveTipInstructions.Count - 1) {
                m_TipIndex = 0;
            }
            var tipMetadata = (m_TipIndex >= 0 && m_TipIndex < m_ActiveTipInstructions.Count) ? m_ActiveTipInstructions[m_TipIndex] : null;
            SetInstruction(tipMetadata, m_TipIndex, m_ActiveTipInstructions.Count, true);

            if (m_ModesHolder.activeSelf) {
                // The list is identified by reference, so any list other than the live one is
                // cached as edit.
                if (m_ActiveTipInstructions == m_Tips.liveModeInstructions) {
                    m_LiveModeCachedIndex = m_TipIndex;
                } else {
                    m_EditModeCachedIndex = m_TipIndex;
                }
            }
        }

        /// <summary>
        /// Unsubscribing first means each hot key property holds at most one handler from this
        /// panel.
        /// </summary>
        private void SetInstruction(TutorialInstruction inMetadata, int inStep, int inCount, bool inComplete) {
            for (var i = 0; i < m_HotKeyProperties.Count; i++)
                m_HotKeyProperties[i].OnValueChanged -= OnDescriptionHotKeyChanged;

            m_HotKeyProperties.Clear();

            m_Metadata = inMetadata;

            if (inMetadata != null) {
                m_Title.text = inMetadata.title;
                m_Text.text = inMetadata.FormattedDescription();
                m_Image.gameObject.SetActive(true);
                m_Image.SetImage(inMetadata.imageLayout, inMetadata.sprite, inMetadata.imageHotKeys);
                foreach (SpecialButton specialButton in m_SpecialButtons) {
                    // Example: id 2 with buttonType 6 gives 2 & 6 = 2, so the button is shown;
                    // with buttonType 4 the result is 0 and it is hidden.
                    if((specialButton.id & inMetadata.buttonType) == 0) {
                        specialButton.button.gameObject.SetActive(false);
                    } else {
                        specialButton.button.gameObject.SetActive(true);
                        specialButton.button.interactable = true;
                    }
                }
                
                var hotKeys = inMetadata.descriptionHotKeys;
                // Each property is kept in the list so the next call or OnDestroy can undo the
                // subscription.
                if (hotKeys != null)
                {
                    var hotKeyManager = Singleton<HotKeyManager>.I;
                    for (int i = 0; i < hotKeys.Length; i++)
                    {
                        var hotKeyProp = hotKeyManager.GetProperty(hotKeys[i]);
                        hotKeyProp.OnValueChanged += OnDescriptionHotKeyChanged;
                        m_HotKeyProperties.Add(hotKeyProp);
                    }
                }
            } else {
                // For null, special buttons keep their previous state and no hot keys are
                // subscribed.
                m_Image.gameObject.SetActive(false);
                m_Text.text = "[Null]";
                m_Title.text = string.Empty;
            }

            SetFillBar(inStep, inCount, inComplete);
        }

        private void NextTip() {
            SetTipIndex(m_TipIndex + 1);
        }

        private void PrevTip() {
            SetTipIndex(m_TipIndex - 1);
        }

        /// <summary>
        /// An active next button means tips mode, where this closes the panel; in guided mode it
        /// requests a skip.
        /// </summary>
        private void OnSkipButton() {
            if (m_NextButton.gameObject.activeSelf) {
                if(m_Toggle != null) {
                    // Assigning isOn, not SetIsOnWithoutNotify, lets the toggle's listeners run.
                    m_Toggle.selectable.isOn = false;
                }
                m_Holder.SetActive(false);
                m_Open = false;
            } else {
                SkipTutorial();
            }
        }

        private void SkipTutorial() {
            Messenger.Root.Broadcast(TutorialController.Message.Cmd_Skip);
        }

        /// <summary>
        /// m_Metadata is not null here, since subscriptions are only made for a non-null
        /// instruction.
        /// </summary>
        private void OnDescriptionHotKeyChanged(HotKey inHotKey)
        {
            m_Text.text = m_Metadata.FormattedDescription();
        }

        #region Routines

        /// <summary>
        /// The audio parameter takes the step number. The counter text updates at once, and after a
        /// 0.5 wait the bar grows over 0.25 with a quad-in ease. Example: step 1 of 4 shows "2 / 4"
        /// and grows the bar to 0.5.
        /// </summary>
        public IEnumerator CompleteStepRoutine(int inStep, int inCount) {
            m_AudioObject.Params.SetRealtime(-47104896, inStep);
            AudioEngine.PostEvent(-1084065591, m_AudioObject);
            m_BitParticles.Explode();
            m_FillText.text = (inStep + 1).ToString() + " / " + inCount.ToString();
            yield return 0.5f;
            float width = (float)(inStep + 1) / (float)inCount;
            yield return m_FillBar.ScaleTo(width, 0.25f, Axis.X).Ease(Curve.QuadIn);
        }

        /// <summary>
        /// The content is swapped while the tip group is fully faded out, between two 0.25 fades.
        /// </summary>
        public IEnumerator SetInstructionRoutine(TutorialInstruction inMetadata, int inStep, int inCount) {
            yield return m_TipGroup.FadeTo(0, 0.25f);
            SetInstruction(inMetadata, inStep, inCount, false);
            yield return m_TipGroup.FadeTo(1, 0.25f);
        }
        #endregion

        #region Deprecated
        /// <summary>
        /// Forces the tips layout and always restarts at index 0 of the current mode's list, unlike
        /// ToggleTips, which restores the cached index.
        /// </summary>
        [Obsolete("ShowTips is deprecated - dev note: it remains because it may be used in the inspector in non-obvious ui flows, but should be substitued with ToggleTips instead")]
        public void ShowTips(bool inShow) {
            m_NextButton.gameObject.SetActive(true);
            m_PrevButton.gameObject.SetActive(true);
            m_SkipButtonText.text = m_CloseText;

            m_ActiveTipInstructions = Playspace.liveMode ? m_Tips.liveModeInstructions : m_Tips.editModeInstructions;
            SetTipIndex(0);
            if (m_Toggle != null) {
                m_Toggle.selectable.SetIsOnWithoutNotify(inShow);
            }
            m_Open = inShow;
            m_Holder.SetActive(inShow);
            m_Messenger.Broadcast(Message.TipsMenuChanged, inShow);
        }

        [Obsolete("ResumeTips is deprecated")]
        public void ResumeTips(bool inShow) { ToggleTips(inShow); }
        #endregion
    }
}
