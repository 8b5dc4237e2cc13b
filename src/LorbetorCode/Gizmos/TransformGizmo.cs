/*
 * Switches between the translate, rotate and resize controls, keeping only the control for the
 * current mode active, and exposes one static instance for other code to reach it. In VR the mode
 * comes from the VR tool; it is cleared on the way to desktop. Setting the mode activates the
 * matching child. Selection, robot and select-box messages refresh the active control's gizmo
 * unless it is being dragged.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Singleton class that handles transform gizmos.
    /// </summary>
    public class TransformGizmo : MonoBehaviour
    {
        private static TransformGizmo s_Instance;

        public enum Mode
        {
            None,
            Translate,
            Rotate,
            Resize,
        }

        [Header("Controls")]
        [SerializeField] private TranslateGizmoControl m_TranslateControl = null;
        [SerializeField] private RotateGizmoControl m_RotateControl = null;
        [SerializeField] private ResizeGizmoControl m_ResizeControl = null;
        /// <summary>
        /// Exposed to the controls through identityScaleDistance; this class does not read it.
        /// </summary>
        [SerializeField] private float m_IdentityScaleDistance = 3f;

        private Messenger m_Messenger;
        private Mode m_Mode = Mode.None;

        /// <summary>
        /// Each tool value maps one to one onto Mode, and anything else maps to None, which hides
        /// every control.
        /// </summary>
        static public Mode GetModeForVRTool(VRToolMode inVRMode)
        {
            switch (inVRMode)
            {
                case VRToolMode.Translate: return Mode.Translate;
                case VRToolMode.Rotate: return Mode.Rotate;
                case VRToolMode.Resize: return Mode.Resize;
                default: return Mode.None;
            }
        }

        static public Mode GetModeForDesktopTool(DesktopTool.ToolType inToolType)
        {
            switch (inToolType)
            {
                case DesktopTool.ToolType.Translate: return Mode.Translate;
                case DesktopTool.ToolType.Rotate: return Mode.Rotate;
                case DesktopTool.ToolType.Resize: return Mode.Resize;
                default: return Mode.None;
            }
        }

        static public TransformGizmo I
        {
            get { return s_Instance; }
        }

        static public bool instanceExists
        {
            get { return s_Instance != null; }
        }

        public float identityScaleDistance
        {
            get { return m_IdentityScaleDistance; }
        }

        public Mode mode
        {
            get { return m_Mode; }
            set
            {
                // Setting the same mode again skips the refresh.
                if (value != m_Mode)
                {
                    m_Mode = value;
                    UpdateActiveHolders();
                }
            }
        }

        private void Awake()
        {
            // Only the first instance becomes s_Instance; a later one still registers its messages
            // but cannot be reached through I.
            if (s_Instance == null)
            {
                s_Instance = this;
            }

            m_Messenger = Messenger.Require(this)
                .Register(SelectionBase<Part>.Message.SelectionChanged, OnSelectionChanged)
                .Register(RobotManager.Message.RobotEdited, OnSelectionChanged)
                .Register(RobotManager.Message.RobotPickedUp, OnSelectionChanged)
                .Register(RobotManager.Message.RobotDropped, OnSelectionChanged)
                .Register(VRSelectBox.Message.Started, OnSelectionChanged)
                .Register(VRSelectBox.Message.Ended, OnSelectionChanged)
                .Register<PlatformMode>(Platform.Message.ModeWillChange, OnPlatformModeWillChange)
                .Register<PlatformMode>(Platform.Message.ModeChanged, OnPlatformModeChanged)
                .Register<VRToolMode>(VRPlayer.Message.ToolModeChanged, OnVRToolChanged);
            // Brings the controls in line with the starting None mode, so all three begin hidden.
            UpdateActiveHolders();
        }

        private void OnDestroy()
        {
            // Destroying a second instance leaves the first one in place.
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        /// <summary>
        /// Returns null for None; OnSelectionChanged checks for that before use.
        /// </summary>
        public GizmoControl activeControl
        {
            get
            {
                switch (m_Mode)
                {
                    case Mode.Translate: return m_TranslateControl;
                    case Mode.Rotate: return m_RotateControl;
                    case Mode.Resize: return m_ResizeControl;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Each case turns the other controls off before turning its own on.
        /// </summary>
        private void UpdateActiveHolders()
        {
            switch (m_Mode)
            {
                case Mode.None:
                    m_TranslateControl.gameObject.SetActive(false);
                    m_RotateControl.gameObject.SetActive(false);
                    m_ResizeControl.gameObject.SetActive(false);
                    break;

                case Mode.Translate:
                    m_RotateControl.gameObject.SetActive(false);
                    m_ResizeControl.gameObject.SetActive(false);
                    m_TranslateControl.gameObject.SetActive(true);
                    break;

                case Mode.Rotate:
                    m_TranslateControl.gameObject.SetActive(false);
                    m_ResizeControl.gameObject.SetActive(false);
                    m_RotateControl.gameObject.SetActive(true);
                    break;

                case Mode.Resize:
                    m_TranslateControl.gameObject.SetActive(false);
                    m_RotateControl.gameObject.SetActive(false);
                    m_ResizeControl.gameObject.SetActive(true);
                    break;
            }
        }

        #region Events

        private void OnSelectionChanged()
        {
            // Using activeControl as a bool is Unity's object check, which also fails for a
            // destroyed control. Skipping while dragging keeps the gizmo from being repositioned
            // under the hand mid-drag.
            if (m_Mode != Mode.None && activeControl && !activeControl.isDragging)
            {
                activeControl.UpdateGizmo();
            }
        }

        /// <summary>
        /// Leaving for desktop hides all controls before the switch; this class does not pick a
        /// desktop mode.
        /// </summary>
        private void OnPlatformModeWillChange(PlatformMode inMode)
        {
            if (inMode == PlatformMode.Desktop)
            {
                mode = Mode.None;
            }
        }

        private void OnPlatformModeChanged(PlatformMode inMode)
        {
            // On arrival in VR, the mode is restored from the VR player's current tool.
            if (inMode == PlatformMode.VR)
            {
                mode = GetModeForVRTool(PlayerManager.vrPlayer.toolMode);
            }
        }

        private void OnVRToolChanged(VRToolMode inToolMode)
        {
            mode = GetModeForVRTool(inToolMode);
        }

        #endregion // Events
    }
}
