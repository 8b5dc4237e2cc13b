/*
 * Runs one pick of a controllable part for a microcontroller port. Enter saves and locks the given
 * canvas groups, takes over the VR hand's interactions or the desktop tool and hot keys, and
 * listens for an assign-port message. Update is an iterator stepped once per frame: it previews
 * the hovered part until a click, that message or a cancel ends the pick. OnPortSelected then
 * calls the success or failure callback, and RestoreState undoes what Enter did, once. Enter must
 * come first, because Update and RestoreState read the arguments it stores.
 */
using System;
using System.Collections;
using Algebraic;
using BeauCast;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// One pick of a controllable part for a microcontroller's port: while it runs, the rest of the UI is locked,
    /// the hovered controllable is previewed with a link, and a click (or the hand's trigger) picks it.
    /// </summary>
    public class PortAssignmentSession
    {
        /// <summary>
        /// Copied in by Enter and kept until the next Enter; a value in trackingHand selects the VR
        /// path, and otherwise the desktop path is used.
        /// </summary>
        public struct Agruments
        {
            public PortAssignmentManager manager;
            public Messenger messenger;
            public ControllableSelectionDesktopTool desktopSelectTool;
            public LinkRenderingSession linkRenderingSession;
            public Action<Part> success;
            public Action failure;
            public uint microControllerId;
            public QuickOption<VRHandBase> trackingHand;
            public CanvasGroup[] groupsToDisable;
            public CanvasGroup[] groupsToIgnoreParent;
            public Toggle headerToggle;
        }

        private Agruments m_Args;
        /// <summary>
        /// True from Enter until RestoreState; it stops RestoreState from running twice and makes
        /// OnAssignPort ignore messages outside a session.
        /// </summary>
        private bool m_Active;
        /// <summary>
        /// The pick, set by a click on a hovered part or by OnAssignPort; it stays null when the
        /// pick is cancelled.
        /// </summary>
        private Part m_Selected;
        /// <summary>
        /// The part currently shown with a preview link, so SetPreview can take that link down when
        /// the hover changes.
        /// </summary>
        private Part m_Previewed;
        private DesktopTool m_PreviousTool;
        /// <summary>
        /// Holds each group's interactable value from before Enter, at the same index as in
        /// groupsToDisable; slots for null groups stay false and are never read back.
        /// </summary>
        private bool[] m_GroupStates;
        private bool[] m_IgnoreParentStates;
        /// <summary>
        /// Returned by the hand's Increment in Enter and passed back to Decrement in RestoreState.
        /// </summary>
        private uint m_InteractionHandle;

        /// <summary>
        /// Ends any session still open, without picking anything: its port stops waiting.
        /// </summary>
        public void RefreshState()
        {
            // RestoreState clears m_Active, so the failure below runs at most once per session; an
            // inactive session calls nothing.
            if (m_Active)
            {
                RestoreState();
                m_Args.failure?.Invoke();
            }
            // Drops a pick that was made but not yet reported, so a later OnPortSelected reports
            // failure.
            m_Selected = null;
        }

        /// <summary>
        /// Starts picking.
        /// </summary>
        public void Enter(Agruments inArgs)
        {
            m_Args = inArgs;
            m_Active = true;
            m_Selected = null;
            m_Previewed = null;

            // Saving the old values first means that a group which was already non-interactable
            // stays that way after RestoreState.
            if (inArgs.groupsToDisable != null)
            {
                m_GroupStates = new bool[inArgs.groupsToDisable.Length];
                for (int i = 0; i < inArgs.groupsToDisable.Length; i++)
                {
                    CanvasGroup group = inArgs.groupsToDisable[i];
                    if (group == null)
                        continue;
                    m_GroupStates[i] = group.interactable;
                    group.interactable = false;
                }
            }

            if (inArgs.groupsToIgnoreParent != null)
            {
                m_IgnoreParentStates = new bool[inArgs.groupsToIgnoreParent.Length];
                for (int i = 0; i < inArgs.groupsToIgnoreParent.Length; i++)
                {
                    CanvasGroup group = inArgs.groupsToIgnoreParent[i];
                    if (group == null)
                        continue;
                    m_IgnoreParentStates[i] = group.ignoreParentGroups;
                    // Forcing ignoreParentGroups keeps these groups usable even when a parent
                    // group has just been made non-interactable.
                    group.ignoreParentGroups = true;
                }
            }

            // With a tracking hand, only the VR path is set up and the desktop tool and hot keys
            // stay untouched; RestoreState makes the same choice from the same field.
            if (inArgs.trackingHand.TryGetValue(out VRHandBase hand))
            {
                // the hand's trigger picks, and grabs nothing meanwhile
                hand.standardInteractionsDisabled.Increment(out m_InteractionHandle);
            }
            else if (PlayerManager.desktopPlayer != null)
            {
                // Escape (or a right click) ends the pick, and reaches no other hot key meanwhile
                Singleton<HotKeyManager>.I.PushContext(inArgs.manager);
                m_PreviousTool = PlayerManager.desktopPlayer.tool;
                PlayerManager.desktopPlayer.tool = inArgs.desktopSelectTool;
            }

            // The assign-port message lets other UI end the pick by naming a controllable
            // directly; OnAssignPort takes that controllable's part as the pick.
            inArgs.messenger.Register<ControllableBase>(PortAssignmentManager.Message.CMD_AssignPort, OnAssignPort);
            inArgs.messenger.Broadcast(PortAssignmentManager.Message.OnPortSelectionBegin);
        }

        /// <summary>
        /// Runs until a controllable is picked or the pick is cancelled.
        /// </summary>
        public IEnumerator Update()
        {
            // The hand is looked up once; it is used only when vr is true.
            bool vr = m_Args.trackingHand.TryGetValue(out VRHandBase hand);

            // let go of the click that started the pick
            while (vr ? hand.input != null && hand.input.GetTrigger() : Input.GetMouseButton(0))
                yield return null;

            // The loop ends when RestoreState clears m_Active, when OnAssignPort sets a pick, or
            // on a cancel or a click. The yield comes first, so each check sees a new frame.
            while (m_Active && m_Selected == null)
            {
                yield return null;

                // Only the desktop can cancel this way, and a cancel leaves m_Selected null. In VR
                // the loop ends only on a trigger release, an assign-port message or RestoreState.
                if (!vr && (Input.GetMouseButtonDown(1) || Singleton<HotKeyManager>.I.GetDown(HotKeyCode.Escape)))
                    break;

                // Found again every frame, so the preview follows the pointer; the result is null
                // when nothing pickable is under it.
                Part hovered = FindHoveredControllable(vr ? (Hand) hand : PlayerManager.desktopPlayer.hand);
                SetPreview(hovered);

                // a click on the screen's UI, not on its view, is left to it: the properties tab's list of parts picks too
                bool clicked = vr ? hand.input != null && hand.input.GetTriggerUp()
                    : Input.GetMouseButtonUp(0) && PlayerManager.desktopPlayer.hand.hoverState == DesktopHand.HoverState.Normal;
                // A click over nothing pickable still ends the pick, with m_Selected left null, so
                // OnPortSelected reports failure.
                if (clicked)
                {
                    if (hovered != null)
                        m_Selected = hovered;
                    break;
                }
            }

            // Clears the last preview link however the loop ended, before the result is reported.
            SetPreview(null);
        }

        /// <summary>
        /// Reports the pick (or that nothing was picked).
        /// </summary>
        public void OnPortSelected()
        {
            // Each call reports exactly one of the two outcomes; it does not unlock anything,
            // which is left to RestoreState.
            if (m_Selected != null)
                m_Args.success?.Invoke(m_Selected);
            else
                m_Args.failure?.Invoke();
        }

        /// <summary>
        /// Unlocks the UI and puts the previous tool back.
        /// </summary>
        public void RestoreState()
        {
            // Returns at once when no session is open, so a second call, or a call after
            // RefreshState, changes nothing.
            if (!m_Active)
                return;
            m_Active = false;

            // The preview is taken down while the messenger and the link session are still at hand
            // in m_Args.
            SetPreview(null);

            // Both arrays must exist: the saved states are filled only when Enter received groups.
            if (m_Args.groupsToDisable != null && m_GroupStates != null)
            {
                for (int i = 0; i < m_Args.groupsToDisable.Length; i++)
                {
                    if (m_Args.groupsToDisable[i] != null)
                        m_Args.groupsToDisable[i].interactable = m_GroupStates[i];
                }
            }

            if (m_Args.groupsToIgnoreParent != null && m_IgnoreParentStates != null)
            {
                for (int i = 0; i < m_Args.groupsToIgnoreParent.Length; i++)
                {
                    if (m_Args.groupsToIgnoreParent[i] != null)
                        m_Args.groupsToIgnoreParent[i].ignoreParentGroups = m_IgnoreParentStates[i];
                }
            }

            // The previous tool is put back only if the select tool is still in use, so a tool the
            // user picked meanwhile is kept; RestoreTool is used when no tool was saved.
            if (PlayerManager.desktopPlayer != null && PlayerManager.desktopPlayer.tool == m_Args.desktopSelectTool)
            {
                if (m_PreviousTool != null)
                    PlayerManager.desktopPlayer.tool = m_PreviousTool;
                else
                    PlayerManager.desktopPlayer.RestoreTool();
            }
            m_PreviousTool = null;
            // Mirrors the branch in Enter: the VR hand gets its interactions back through the
            // saved handle, and otherwise the hot key context is removed if the manager still
            // exists.
            if (m_Args.trackingHand.TryGetValue(out VRHandBase hand))
                hand.standardInteractionsDisabled.Decrement(m_InteractionHandle);
            else if (Singleton<HotKeyManager>.Exists)
                Singleton<HotKeyManager>.I.RemoveContext(m_Args.manager);

            // The header toggle is switched on whenever a session ends.
            if (m_Args.headerToggle != null)
                m_Args.headerToggle.isOn = true;

            if (m_Args.messenger)
            {
                // Deregistering before the end broadcast means that an assign-port message sent
                // during that broadcast no longer reaches this session.
                m_Args.messenger.Deregister<ControllableBase>(PortAssignmentManager.Message.CMD_AssignPort, OnAssignPort);
                m_Args.messenger.Broadcast(PortAssignmentManager.Message.OnPortSelectionEnd);
            }
        }

        /// <summary>
        /// Update sees the pick on its next step and stops. Unlike a click, this path skips the
        /// robot and controllable checks in FindHoveredControllable.
        /// </summary>
        private void OnAssignPort(ControllableBase inControllable)
        {
            if (m_Active && inControllable != null)
                m_Selected = inControllable.part;
        }

        private Part FindHoveredControllable(Hand inHand)
        {
            if (inHand == null || inHand.hoveringInteractable == null)
                return null;

            // Climbs from the hovered object to its Part, then swaps in part.multiPart when it is
            // set, so every piece of a multi-part yields that same part.
            Part part = inHand.hoveringInteractable.GetComponentInParent<Part>();
            if (part != null && part.multiPart != null)
                part = part.multiPart;
            // Rejects parts with no controllable and the microcontroller itself.
            if (part == null || part.controllable == null || part.runtimeId == m_Args.microControllerId)
                return null;

            // a part of the microcontroller's robot, none once the microcontroller is gone
            Part microcontroller = Singleton<RobotManager>.I.FindPart(m_Args.microControllerId, false);
            // Parts on any other robot are rejected.
            if (microcontroller == null || part.robot != microcontroller.robot)
                return null;

            return part;
        }

        private void SetPreview(Part inPart)
        {
            // If the part is unchanged, no message is sent, so a steady hover broadcasts once
            // rather than every frame.
            if (m_Previewed == inPart)
                return;

            // The old preview is removed before the new one is shown, so at most one part is
            // previewed at a time.
            if (m_Previewed != null)
            {
                m_Args.messenger?.Broadcast(PortAssignmentManager.Message.CMD_UnPreviewPortSelection, m_Previewed);
                m_Args.linkRenderingSession?.StopPreviewingAssignment();
            }

            m_Previewed = inPart;

            if (m_Previewed != null)
            {
                m_Args.messenger?.Broadcast(PortAssignmentManager.Message.CMD_PreviewPortSelection, m_Previewed);
                m_Args.linkRenderingSession?.PreviewAssignment(m_Previewed);
            }
        }
    }
}
