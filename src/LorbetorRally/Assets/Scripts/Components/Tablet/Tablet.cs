/*
 * Serves as the access point for the VR tablet's UI panels and reacts to the tablet being grabbed
 * or lost. Start records the starting pose, and the tablet snaps back to it when told it is out of
 * bounds. Picking it up broadcasts an attach message carrying the tablet through its messenger.
 * ShowPropertiesTab opens the properties panel and turns on the toggle for a given part, and the
 * nested Message class declares the message types involved.
 */
using BeauCast;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Component that represents the VR tablet.
    /// </summary>
    [RequireComponent(typeof(Grabbable))]
    public class Tablet : MonoBehaviour, IOutOfBoundsHandler, IPlayerUI {
        #region Inspector

        [SerializeField] private RectTransform m_ViewRect = null;
        [SerializeField] private VRToolBarUI m_ToolBar = null;
        [SerializeField] private ToggleTabGroup m_TabsToggleGroup = null; 
        [SerializeField] private UnlockUI m_UnlockUI = null;
        [SerializeField] private TutorialUI m_TutorialUI = null;
        [SerializeField] private PartsUI m_PartsUI = null;
        [SerializeField] private ConstructsUI m_ConstructsUI = null;
        [SerializeField] private PropertiesTabUI m_PropertiesTab = null;
        [SerializeField] private ControlsTabUI m_ControlsUI = null;
        [SerializeField] private ObjectivesUI m_ObjectivesUI = null;
        [SerializeField] private ResultsUI m_ResultsUI = null;
        [SerializeField] private PauseMenuUI m_PauseUI = null;
        [SerializeField] private BadgeNodeManager m_BadgeManager = null;

        /// <summary>
        /// OnValidate fills this in the editor from the same GameObject, so it is serialized rather
        /// than looked up at runtime, and RequireComponent keeps a Grabbable present.
        /// </summary>
        [HideInInspector, SerializeField] private Grabbable m_Grabbable = null;

        private Vector3 m_DefaultPos;
        private Quaternion m_DefaultRot;
        private Routine m_PulseRoutine;
        private Messenger m_Messenger;

        #endregion // Inspector

        #region Properties
        public VRToolBarUI toolBar { get { return m_ToolBar; } }
        public UnlockUI unlockUI { get { return m_UnlockUI; } }
        public TutorialUI tutorialUI { get { return m_TutorialUI; } }
        public PartsUI partsUI { get { return m_PartsUI; } }
        public ConstructsUI constructsUI { get { return m_ConstructsUI; } }
        public PropertiesTabUI propertiesUI { get { return m_PropertiesTab; } }
        public ControlsTabUI controlsUI { get { return m_ControlsUI; } }
        public ObjectivesUI objectivesUI { get { return m_ObjectivesUI; } }
        public ResultsUI resultsUI { get { return m_ResultsUI; } }
        public PauseMenuUI pauseUI { get { return m_PauseUI; } }
        public BadgeNodeManager badgeNodeManager { get { return m_BadgeManager; } }
        public Grabbable grabbable { get { return m_Grabbable; } }

        // Implementation lol
        RectTransform IPlayerUI.viewRect { get { return m_ViewRect; } }

        #endregion // Properties

        #region Unity Callbacks

        private void OnValidate() {
            var grabbable = GetComponent<Grabbable>();
            if (grabbable != m_Grabbable) {
                m_Grabbable = grabbable;
            }
        }

        /// <summary>
        /// m_Grabbable must already be set from the editor, because it is subscribed to without a
        /// null check.
        /// </summary>
        private void Awake() {
            m_Grabbable.onPickUp += OnPickUp;
            m_Messenger = Messenger.Require(this);
        }

        /// <summary>
        /// The pose is captured in Start, after every Awake has run, so placement done during other
        /// objects' Awake is included.
        /// </summary>
        private void Start() {
            m_DefaultPos = transform.position;
            m_DefaultRot = transform.rotation;
        }

        public void OnOutOfBounds() {
            Debug.Log("tablet was out of bounds");
            // The stored pose is in world space, so the reset ignores any parent that has moved
            // since Start.
            transform.SetPositionAndRotation(m_DefaultPos, m_DefaultRot);
        }

        #endregion // Unity Callbacks

        private void OnPickUp(Hand inHand) {
            // The hand argument is not used, and listeners receive only the tablet.
            m_Messenger.Broadcast(Message.Attach, this);
        }

        /// <summary>
        /// Does nothing unless the tab group exists and holds the properties tab's GameObject.
        /// inPart must have an item in the properties tab's part list, because the result of
        /// FindItem is used without a check.
        /// </summary>
        public void ShowPropertiesTab(Part inPart) {
            if (m_TabsToggleGroup != null) {
                if (m_TabsToggleGroup.FindToggle(m_PropertiesTab?.gameObject)  != null) {
                    m_PropertiesTab.SetVisible(true);
                    // Setting isOn here fires the toggle's usual listeners, just as a user click
                    // would.
                    m_PropertiesTab.partButtonHandler.FindItem(inPart).toggle.isOn = true;
                }
            }
        }

        #region Messages

        static public class Message {
            static public readonly MsgType<Tablet> Attach = MsgType.Declare<Tablet>("Tablet.Attach").Discard().Immediate();
            static public readonly MsgType<VRToolMode> ToolModeChanged = MsgType.Declare<VRToolMode>("Tablet.ToolModeChanged").Discard().Immediate();
        }

        #endregion // Messages

    }
}
