/*
 * Collects the desktop player's UI parts behind read-only properties and shows or hides them
 * through one canvas group. SetVisible records the state and switches input on the group at once.
 * It then fades the alpha with a tween or sets it directly, while ToggleVisible flips the recorded
 * state with a fade. Only one fade runs at a time, since each new one replaces the last.
 */
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The desktop player's screen UI: the 3D viewport, the bars and the tabs around it.
    /// </summary>
    public class DesktopUI : MonoBehaviour, IPlayerUI
    {
        #region Inspector

        /// <summary>
        /// Without this group, SetVisible only records the state.
        /// </summary>
        [SerializeField] private CanvasGroup m_CanvasGroup = null;
        /// <summary>
        /// This is the fade length in seconds; zero or less makes every change instant.
        /// </summary>
        [SerializeField] private float m_FadeDuration = 0.2f;

        [Header("Viewport")]
        [SerializeField] private DesktopViewport m_Viewport = null;
        [SerializeField] private RectTransform m_SelectBox = null;

        [Header("Bars")]
        [SerializeField] private BottomBarUI m_BottomBar = null;
        [SerializeField] private TransmitterBarUI m_TransmitterBar = null;
        [SerializeField] private ToggleTabGroup m_TopToggleTabGroup = null;

        [Header("Tabs")]
        [SerializeField] private PartsUI m_PartsUI = null;
        [SerializeField] private ConstructsUI m_ConstructsUI = null;
        [SerializeField] private PropertiesTabUI m_PropertiesUI = null;
        [SerializeField] private ControlsTabUI m_ControlsUI = null;

        [Header("Panels")]
        [SerializeField] private ObjectivesUI m_ObjectivesUI = null;
        [SerializeField] private TutorialUI m_TutorialUI = null;
        [SerializeField] private UnlockUI m_UnlockUI = null;
        [SerializeField] private ResultsUI m_ResultsUI = null;
        [SerializeField] private PauseMenuUI m_PauseUI = null;
        [SerializeField] private BadgeNodeManager m_BadgeNodeManager = null;

        #endregion // Inspector

        /// <summary>
        /// Starts as shown; only SetVisible changes it.
        /// </summary>
        private bool m_Visible = true;
        private Routine m_FadeRoutine;

        #region Properties

        public DesktopViewport viewport { get { return m_Viewport; } }
        public RectTransform selectBox { get { return m_SelectBox; } }
        public BottomBarUI bottomBar { get { return m_BottomBar; } }
        public TransmitterBarUI transmitterBar { get { return m_TransmitterBar; } }
        public ToggleTabGroup topToggleTabGroup { get { return m_TopToggleTabGroup; } }

        public PartsUI partsUI { get { return m_PartsUI; } }
        public ConstructsUI constructsUI { get { return m_ConstructsUI; } }
        public PropertiesTabUI propertiesUI { get { return m_PropertiesUI; } }
        public ControlsTabUI controlsUI { get { return m_ControlsUI; } }
        public ObjectivesUI objectivesUI { get { return m_ObjectivesUI; } }
        public TutorialUI tutorialUI { get { return m_TutorialUI; } }
        public UnlockUI unlockUI { get { return m_UnlockUI; } }
        public ResultsUI resultsUI { get { return m_ResultsUI; } }
        public PauseMenuUI pauseUI { get { return m_PauseUI; } }
        public BadgeNodeManager badgeNodeManager { get { return m_BadgeNodeManager; } }

        /// <summary>
        /// Returns null when no viewport is assigned.
        /// </summary>
        public RectTransform viewRect { get { return m_Viewport != null ? m_Viewport.rectTransform : null; } }

        /// <summary>
        /// If the UI around the viewport is shown.
        /// </summary>
        public bool visible { get { return m_Visible; } }

        #endregion // Properties

        /// <summary>
        /// Shows or hides the UI around the viewport (the viewport itself keeps taking the mouse).
        /// </summary>
        public void SetVisible(bool inVisible, bool inAnimate)
        {
            // The state is stored before the null check, so visible and ToggleVisible keep track
            // even with no canvas group.
            m_Visible = inVisible;
            if (m_CanvasGroup == null)
                return;

            // Input changes at once, not when the fade ends, so a fading-out UI already lets
            // clicks through and a fading-in one already takes them.
            m_CanvasGroup.interactable = inVisible;
            m_CanvasGroup.blocksRaycasts = inVisible;

            float alpha = inVisible ? 1 : 0;
            if (inAnimate && m_FadeDuration > 0)
            {
                // The tween starts from the current alpha, so reversing mid-fade goes back from
                // there; going from 0.5 to 1 still takes the full duration.
                m_FadeRoutine.Replace(this, Tween.Float(m_CanvasGroup.alpha, alpha, (a) => m_CanvasGroup.alpha = a, m_FadeDuration));
            }
            else
            {
                // Stopping the tween first keeps it from overwriting the alpha set here.
                m_FadeRoutine.Stop();
                m_CanvasGroup.alpha = alpha;
            }
        }

        /// <summary>
        /// Hides the UI if shown, shows it if hidden.
        /// </summary>
        public void ToggleVisible()
        {
            SetVisible(!m_Visible, true);
        }
    }
}
