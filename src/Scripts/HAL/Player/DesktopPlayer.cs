/*
 * The desktop implementation of the player. It owns one instance of each desktop tool plus a build
 * context and a live context, and switches between them when playspace messages arrive. Setting
 * the tool ends the old tool, starts the new one on the hand and broadcasts ToolChanged; tools
 * other than None, Place and Transmitter are also remembered so RestoreTool can bring them back.
 * ActivatePlayer registers for live-mode and pause messages, shows the object, restores the tool
 * and picks a context, and DeactivatePlayer undoes each step. Entering live mode drops the tool,
 * leaving it restores the cached tool, and pausing blocks the hand.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using BeauUtil;
using BeauRoutine;
using BeauUtil.Variants;
using BeauCast;
using BeauUtil.Debugger;

namespace Lorbetor
{
    public class DesktopPlayer : MonoBehaviour, IPlayer, IDesktopHandBlocker
    {
        public static class Message
        {
            /// <summary>
            /// Broadcast with no payload each time the tool property actually changes, including
            /// changes to null.
            /// </summary>
            static public readonly MsgType ToolChanged = MsgType.Declare("DesktopPlayer.ToolChanged")
                .Discard().Immediate();
        }

        [SerializeField] private DesktopHand m_Hand = null;
        [SerializeField] private DesktopCamera m_Camera = null;
        [SerializeField] private DesktopUI m_DesktopUI = null;

        #region Fields

        /// <summary>
        /// Both contexts are created once and reused; activeContext switches between them.
        /// </summary>
        private DesktopBuildContext m_BuildMode = new DesktopBuildContext();
        private DesktopLiveContext m_LiveMode = new DesktopLiveContext();
        
        /// <summary>
        /// One instance per tool type, reused each time SetToolByType selects that type, so each
        /// tool object lives as long as the player.
        /// </summary>
        private GrabTool m_GrabTool = new GrabTool();
        private DesktopGizmoTool m_TranslateTool = new DesktopGizmoTool(TransformGizmo.Mode.Translate);
        private RotateTool m_RotateTool = new RotateTool();
        private DesktopGizmoTool m_ResizeTool = new DesktopGizmoTool(TransformGizmo.Mode.Resize);
        private DesktopJointTool m_JointTool = new DesktopJointTool();
        private EraseTool m_EraseTool = new EraseTool();
        private PaintTool m_PaintTool = new PaintTool();
        private NilTool m_NilTool = new NilTool();

        private DesktopPlayerContext m_ActiveContext;

        /// <summary>
        /// A one-element list that wraps m_Hand, returned by hands.
        /// </summary>
        private ReadOnlyCollection<Hand> m_ActiveHandsRO;

        private DesktopTool m_Tool;
        private Messenger m_Messenger;
        /// <summary>
        /// The last tool set whose type is not None, Place or Transmitter. RestoreTool reapplies
        /// it, so tools of those three types are never restored.
        /// </summary>
        private DesktopTool m_CachedTool;
        #endregion // Fields

        #region IPlayer

        Transform IPlayer.transform
        {
            get { return transform; }
        }

        #endregion // IPlayer

        #region Properties

        public DesktopHand hand
        {
            get { return m_Hand; }
        }

        public DesktopCamera cameraController
        {
            get { return m_Camera; }
        }

        public DesktopUI UI
        {
            get { return m_DesktopUI; }
        }

        public IPlayerUI playerUI
        {
            get { return m_DesktopUI; }
        }

        public Transform cameraTransform
        {
            // Returns null when no camera is assigned.
            get { return m_Camera?.transform; }
        }

        public DesktopPlayerContext activeContext
        {
            get { return m_ActiveContext; }
            // Ends the old context before starting the new one, and does nothing when given the
            // current context, so StartContext and EndContext calls stay paired.
            private set
            {
                if (m_ActiveContext != value)
                {
                    if (m_ActiveContext != null)
                    {
                        m_ActiveContext.EndContext();
                    }
                    m_ActiveContext = value;
                    if (value != null)
                    {
                        value.StartContext(this);
                    }
                }
            }
        }

        public IReadOnlyList<Hand> hands
        {
            get
            {
                // Built on first access and cached after that.
                return m_ActiveHandsRO ?? (m_ActiveHandsRO = new ReadOnlyCollection<Hand>(new Hand[] { m_Hand }));
            }
        }

        public DesktopTool tool
        {
            get { return m_Tool; }
            // Order matters: end the old tool, store the new one, possibly cache it, start it on
            // the hand, then broadcast, so listeners see a tool that has already started. Setting
            // null ends the current tool and still broadcasts.
            set
            {
                if (m_Tool != value)
                {
                    if (m_Tool != null)
                    {
                        m_Tool.End();
                    }

                    m_Tool = value;

                    if (value != null)
                    {
                        // Example: Grab, then Place, then null, and RestoreTool brings back Grab,
                        // because Place was never cached and null leaves the cache as it was.
                        switch(value.toolType)
                        {
                            case DesktopTool.ToolType.None:
                            case DesktopTool.ToolType.Place:
                            case DesktopTool.ToolType.Transmitter:
                                {
                                    break;
                                }
                            default:
                                {
                                    m_CachedTool = value;
                                    break;
                                }
                        }
                    }

                    if (m_Tool != null)
                    {
                        m_Tool.Start(hand);
                    }

                    // The tool can be set before Awake runs, so the messenger is created on demand
                    // here as well.
                    if (!m_Messenger)
                    {
                        m_Messenger = Messenger.Require(this);
                    }
                    m_Messenger.Broadcast(Message.ToolChanged);
                }
            }
        }

        #endregion // Properties

        private void Awake()
        {
            if (!m_Messenger)
            {
                m_Messenger = Messenger.Require(this);
            }

            // This registration is never removed here, unlike the mode messages that
            // ActivatePlayer adds and DeactivatePlayer removes.
            m_Messenger.Register(SceneLoader.Message.WillLoad, OnSceneWillLoad);
        }

        #region Player

        public void ActivatePlayer()
        {
            // An already active object means the player is already activated, which keeps the
            // message registrations from being added twice.
            if (gameObject.activeSelf)
            {
                return;
            }
            
            if (!m_Messenger)
            {
                m_Messenger = Messenger.Require(this);
            }
            m_Messenger
                .Register<bool>(Playspace.Message.LiveModeWillChangePre, OnLiveModeWillChange)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                .Register<bool>(Playspace.Message.LiveModeChangedPost, OnLiveModeChangedPost)
                .Register<bool>(Playspace.Message.PausedChanged, OnPausedChanged);

            // The tool and context are started only after the object is active.
            gameObject.SetActive(true);

            // On the first activation with a UI present, there is no cached tool, so RestoreTool
            // falls back to the grab tool.
            RestoreTool();
            UpdateActiveContext();
        }

        public void DeactivatePlayer()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            
            gameObject.SetActive(false);
            if (m_Messenger)
            {
                m_Messenger
                    .Deregister<bool>(Playspace.Message.LiveModeWillChangePre, OnLiveModeWillChange)
                    .Deregister<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                    .Deregister<bool>(Playspace.Message.LiveModeChangedPost, OnLiveModeChangedPost)
                    .Deregister<bool>(Playspace.Message.PausedChanged, OnPausedChanged);
            }
            // Clearing the tool and the context ends both, so neither stays started while the
            // player is inactive.
            tool = null;
            activeContext = null;
        }

        /// <summary>
        /// With no UI there is no context; otherwise the playspace's live flag chooses the live or
        /// build context.
        /// </summary>
        private void UpdateActiveContext()
        {
            if (m_DesktopUI == null)
            {
                activeContext = null;
            }
            else if (Playspace.liveMode)
            {
                activeContext = m_LiveMode;
            }
            else
            {
                activeContext = m_BuildMode;
            }
        }

        #endregion // Player

        #region IPlayer

        /// <summary>
        /// Theater mode hides the desktop camera and UI. inTheatreMode is read from the camera's
        /// active state rather than stored.
        /// </summary>
        void IPlayer.StartTheaterMode(Camera inTheatreCamera)
        {
            m_Camera.gameObject.SetActive(false);
            m_DesktopUI.SetVisible(false, false);
        }

        void IPlayer.EndTheaterMode(Camera inTheatreCamera)
        {
            m_Camera.gameObject.SetActive(true);
            m_DesktopUI.SetVisible(true, false);
        }

        bool IPlayer.inTheatreMode
        {
            get { return !m_Camera.gameObject.activeSelf; }
        }

        #endregion // IPlayer

        #region Tools

        /// <summary>
        /// Does nothing when the current tool already has this type. With no tool, m_Tool?.toolType
        /// is null and never equal, so the switch always runs. None and any type without a case
        /// fall to default and clear the tool.
        /// </summary>
        public void SetToolByType(DesktopTool.ToolType inType)
        {
            if (m_Tool?.toolType != inType)
            {
                switch (inType)
                {
                    case DesktopTool.ToolType.Grab:
                        {
                            tool = m_GrabTool;
                            break;
                        }

                    case DesktopTool.ToolType.Translate:
                        {
                            tool = m_TranslateTool;
                            break;
                        }

                    case DesktopTool.ToolType.Rotate:
                        {
                            tool = m_RotateTool;
                            break;
                        }

                    case DesktopTool.ToolType.Resize:
                        {
                            tool = m_ResizeTool;
                            break;
                        }

                    case DesktopTool.ToolType.Joint:
                        {
                            tool = m_JointTool;
                            break;
                        }

                    case DesktopTool.ToolType.Erase:
                        {
                            tool = m_EraseTool;
                            break;
                        }

                    case DesktopTool.ToolType.Paint:
                        {
                            tool = m_PaintTool;
                            break;
                        }

                    case DesktopTool.ToolType.Nil:
                        {
                            tool = m_NilTool;
                            break;
                        }
                    default:
                        {
                            tool = null;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Falls back to the grab tool only when a UI is present; without a UI, an empty cache
        /// leaves the tool null.
        /// </summary>
        public void RestoreTool()
        {
            if (m_CachedTool == null && m_DesktopUI != null)
            {
                m_CachedTool = m_GrabTool;
            }
            tool = m_CachedTool;
        }

        #endregion // Tools

        #region Messages

        /// <summary>
        /// Before live mode starts on desktop, the tool is dropped and the part and joint
        /// selections are hidden.
        /// </summary>
        private void OnLiveModeWillChange(bool inLive)
        {
            if (inLive && Platform.mode == PlatformMode.Desktop)
            {
                tool = null;

                Singleton<RobotManager>.I.partSelection.isVisible = false;
                Singleton<RobotManager>.I.jointSelection.isVisible = false;
            }
        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (Platform.mode == PlatformMode.Desktop)
            {
                UpdateActiveContext();
            }
        }

        /// <summary>
        /// The tool is restored on the post message rather than on LiveModeChanged, which handles
        /// the context switch.
        /// </summary>
        private void OnLiveModeChangedPost(bool inLive)
        {
            if (!inLive && Platform.mode == PlatformMode.Desktop)
            {
                RestoreTool();
            }
        }

        /// <summary>
        /// The player passes itself as the blocker, so repeated pause messages add it only once,
        /// and one unpause re-enables the hand if nothing else blocks it.
        /// </summary>
        private void OnPausedChanged(bool inPaused)
        {
            if (inPaused)
            {
                m_Hand.AddBlocker(this);
            }
            else
            {
                m_Hand.RemoveBlocker(this);
            }
        }

        /// <summary>
        /// Clearing the context ends it before the scene loads.
        /// </summary>
        private void OnSceneWillLoad()
        {
            activeContext = null;
        }

        #endregion // Messages
    }
}
