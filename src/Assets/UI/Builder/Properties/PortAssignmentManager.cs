/*
 * Coordinates port assignment for a microcontroller through messages. Editing a microcontroller
 * creates a LinkRenderingSession and subscribes to robot edit, pickup and drop messages. Its lines
 * are then rebuilt on each edit, and every frame while the robot is held, until editing stops and
 * the subscriptions are removed. A start-port-selection command runs a routine that gives a
 * PortAssignmentSession its arguments, waits on its Update, reports the selection and restores
 * state. A stop command aborts that routine and only refreshes the session.
 */
using System;
using BeauCast;
using System.Collections;
using BeauRoutine;
using Algebraic;
using BeauUtil;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    using UnityEngine;
    using UnityEngine.UI;
    
    public class PortAssignmentManager : MonoBehaviour, IHotKeyContext
    {
        #region Inspector

        /// <summary>
        /// These groups are passed to the session unchanged; this class does not use them itself.
        /// </summary>
        [SerializeField] private CanvasGroup[] m_CanvasGroupsToDisable = null;
        [SerializeField] private CanvasGroup[] m_CanvasGroupsToIgnoreParent = null;
        [SerializeField] private Toggle m_PropertiesTab = null;
        #endregion

        /// <summary>
        /// One tool instance is shared by every assignment session.
        /// </summary>
        private ControllableSelectionDesktopTool m_DesktopSelectTool = new ControllableSelectionDesktopTool();
        
        /// <summary>
        /// A single session object is reused, and RefreshState is called on it before every run.
        /// </summary>
        private PortAssignmentSession m_CurrentSession = new PortAssignmentSession();

        /// <summary>
        /// Null until the first editing command arrives. The robot handlers below use it without
        /// checking, and they are registered only after it is created.
        /// </summary>
        private LinkRenderingSession m_LinkRenderingSession;
        
        public static class Message
        {
            public static MsgType OnPortSelectionBegin = MsgType.Declare("PortAssignmentManager.OnPortSelectionBegin").Immediate();
            public static MsgType<ControllableBase> CMD_AssignPort = MsgType.Declare<ControllableBase>("PortAssignmentManager.CMD_AssignPort").Immediate();
            public static MsgType OnPortSelectionEnd = MsgType.Declare("PortAssignmentManager.OnPortSelectionEnd");
            public static MsgType<Part> CMD_StartEditingMicroController = MsgType.Declare<Part>("PortAssignmentManager.CMD_StartEditingMicroController").Immediate();
            public static MsgType CMD_StopEditingMicroController = MsgType.Declare("PortAssignmentManager.CMD_StopEditingMicroController").Immediate();
            public static MsgType<PortSelectionMessageData> CMD_StartPortSelection = MsgType.Declare<PortSelectionMessageData>("PortAssignmentManager.CMD_StartPortSelection").Immediate();
            public static MsgType<Part> CMD_PreviewPortSelection = MsgType.Declare<Part>("PortAssignmentManager.CMD_PreviewPortSelection").Immediate();
            public static MsgType<Part> CMD_UnPreviewPortSelection = MsgType.Declare<Part>("PortAssignmentManager.CMD_UnPreviewPortSelection").Immediate();
            public static MsgType CMD_StopAssigningPort = MsgType.Declare("PortAssignmentManager.CMD_StopAssigningPort").Immediate();
        }

        /// <summary>
        /// Payload for starting port selection: success receives the chosen part, and failure takes
        /// no arguments.
        /// </summary>
        public struct PortSelectionMessageData
        {
            public uint microControllerId;
            public QuickOption<VRHandBase> hand;
            public Action<Part> success;
            public Action failure;

            public PortSelectionMessageData(Action<Part> success, Action failure, uint microControllerId, QuickOption<VRHandBase> hand)
            {
                this.microControllerId = microControllerId;
                this.success = success;
                this.failure = failure;
                this.hand = hand;
            }
        }

        private Messenger m_Messenger;

        Routine m_AssignmentRoutine;

        Routine m_HeldRobotRoutine;

        void Awake()
        {
            // Robot change messages are not registered here. They are added only while the panel
            // is open.
            m_Messenger = Messenger.Require(this)
                .Register<PortSelectionMessageData>(Message.CMD_StartPortSelection, OnAssignmentStart)
                .Register<Part>(Message.CMD_StartEditingMicroController, OpenPortAssignmentPanel)
                .Register(Message.CMD_StopEditingMicroController, OnClosePortAssigmentPanel)
                .Register(Message.CMD_StopAssigningPort, OnCancelAssignment);
        }

        private void OpenPortAssignmentPanel(Part inMicroController)
        {
            // The previous session's lines go back to RobotManager before its reference is
            // replaced.
            if (m_LinkRenderingSession != null)
            {
                m_LinkRenderingSession.Stop();
                m_LinkRenderingSession.RecycleLinks();
            }
            m_LinkRenderingSession = new LinkRenderingSession(inMicroController.runtimeId);
            m_LinkRenderingSession.UpdateLinks();
            // These handlers stay registered until OnClosePortAssigmentPanel removes them.
            m_Messenger
                .Register(RobotManager.Message.RobotEdited, OnRobotChange)
                .Register(RobotManager.Message.RobotPickedUp, OnRobotPickup)
                .Register(RobotManager.Message.RobotDropped, OnRobotDrop);
        }

        private void OnClosePortAssigmentPanel()
        {
            // The session is stopped but kept, so the handlers could still reach it.
            if (m_LinkRenderingSession != null)
            {
                m_LinkRenderingSession.Stop();
                m_LinkRenderingSession.RecycleLinks(); 
            }
            m_Messenger
                .Deregister(RobotManager.Message.RobotEdited, OnRobotChange)
                .Deregister(RobotManager.Message.RobotPickedUp, OnRobotPickup)
                .Deregister(RobotManager.Message.RobotDropped, OnRobotDrop);
        }

        private void OnRobotChange()
        {
            m_LinkRenderingSession.UpdateLinks();
        }

        private void OnRobotPickup()
        {
            // Replace makes sure that repeated pickups run only one loop.
            m_HeldRobotRoutine.Replace(HeldRobotRoutine());
        }

        private void OnRobotDrop()
        {
            m_HeldRobotRoutine.Stop();
        }

        /// <summary>
        /// Rebuilds every frame because line endpoints are set from world positions only inside
        /// UpdateLinks, and the held robot moves.
        /// </summary>
        private IEnumerator HeldRobotRoutine()
        {
            while(true)
            {
                m_LinkRenderingSession.UpdateLinks();
                yield return null;
            }
        }

        private void OnAssignmentStart(PortSelectionMessageData msgData)
        {
            // The session is reset before the new routine starts. Replace stops any routine that
            // is already running.
            m_CurrentSession.RefreshState();
            
            m_AssignmentRoutine.Replace(AssignmentRoutine(
                msgData.success,
                msgData.failure,
                msgData.microControllerId,
                msgData.hand));
        }

        private void OnCancelAssignment()
        {
            // Stopping the routine skips OnPortSelected and RestoreState, so RefreshState is the
            // only cleanup here.
            m_AssignmentRoutine.Stop();
            m_CurrentSession.RefreshState();
        }

        private IEnumerator AssignmentRoutine(Action<Part> onFindPart, Action onSelectNothing, uint microControllerId, QuickOption<VRHandBase> trackingHand)
        {
            // Captures the link session that is current when this run starts.
            var sessionArgs = new PortAssignmentSession.Agruments()
            {
                manager = this,
                messenger = m_Messenger,
                desktopSelectTool = m_DesktopSelectTool,
                linkRenderingSession = m_LinkRenderingSession,
                success = onFindPart,
                failure = onSelectNothing,
                microControllerId = microControllerId,
                trackingHand = trackingHand,
                groupsToDisable = m_CanvasGroupsToDisable,
                groupsToIgnoreParent = m_CanvasGroupsToIgnoreParent,
                headerToggle = m_PropertiesTab,
            };
            
            m_CurrentSession.Enter(sessionArgs);
            
            // Waits until the session's Update enumerator finishes.
            yield return m_CurrentSession.Update();

            // The selection is reported before state is restored.
            m_CurrentSession.OnPortSelected();
            
            m_CurrentSession.RestoreState();
        }
    }
}
