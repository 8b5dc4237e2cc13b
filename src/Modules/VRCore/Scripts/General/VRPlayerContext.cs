/*
 * Decides which tool each of the player's hands holds, and leaves the actual choice to subclasses
 * through UpdateTool and GetDefaultTool. StartContext stores the player, subscribes to
 * transform-state and tool-mode messages, and hooks every hand's hover and attach events.
 * Hover-begin and attach refresh the hand's tool at once. Hover-end, detach and the messages
 * schedule a deferred refresh through one routine per handedness. EndContext undoes all of this
 * for the same player, clears each hand's tool and drops the player reference, so it must follow a
 * StartContext.
 */
using System;
using System.Collections.Generic;
using BeauCast;
using BeauPools;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    public abstract class VRPlayerContext
    {
        /// <summary>
        /// One pending deferred update per side; any hand whose handedness is not Left shares the
        /// right slot.
        /// </summary>
        private Routine m_LeftRoutine;
        private Routine m_RightRoutine;

        protected VRPlayer m_Player;

        abstract protected void UpdateTool(VRHandBase inHand);
        abstract public VRTool GetDefaultTool(VRHandBase inHand);

        static public VRPlayerTransformTool CreatePlayerTransformTool()
        {
            return new VRPlayerTransformTool();
        }

        static public TransformTool CreateTransformTool(bool actionsOnStart)
        {
            return new TransformTool(actionsOnStart);
        }
        
        static public VRPaintTool CreateVRPaintTool()
        {
            return new VRPaintTool();
        }

        public virtual void StartContext(VRPlayer inPlayer) {
            m_Player = inPlayer;
            
            Messenger.Root.Register<VRPlayerTransform.State>(VRPlayer.Message.TransformStateChanged,
                OnPlayerTransformStateChanged);

            Messenger.Root.Register<VRToolMode>(VRPlayer.Message.ToolModeChanged, OnVRToolModeChanged);


            IReadOnlyList<VRHandBase> hands = m_Player.hands;
            for (int i = 0; i < hands.Count; ++i)
                RegisterHand(hands[i]);
        }

        public virtual void EndContext() {
            m_LeftRoutine.Stop();
            m_RightRoutine.Stop();
            
            Messenger.Root.Deregister<VRPlayerTransform.State>(VRPlayer.Message.TransformStateChanged,
                OnPlayerTransformStateChanged);
            
            Messenger.Root.Deregister<VRToolMode>(VRPlayer.Message.ToolModeChanged, OnVRToolModeChanged);
            
            IReadOnlyList<VRHandBase> hands = m_Player.hands;
            for (int i = 0; i < hands.Count; ++i)
                DeregisterHand(hands[i]);
            
            m_Player = null;
        }

        /// <summary>
        /// Paint and Remote modes trigger nothing. Erase refreshes every hand, and any other mode
        /// refreshes only hands currently holding a paint or erase tool.
        /// </summary>
        private void OnVRToolModeChanged(VRToolMode inMode) {
            if (inMode != VRToolMode.Paint && inMode != VRToolMode.Remote) {
                IReadOnlyList<VRHandBase> hands = m_Player.hands;
                for (int i = 0; i < hands.Count; ++i)
                    if (inMode == VRToolMode.Erase || hands[i].UI.tool?.toolType == VRToolType.PaintTool || hands[i].UI.tool?.toolType == VRToolType.EraseTool)
                        LateToolUpdate(hands[i]);
            }
        }
        
        
        /// <summary>
        /// Only the Inactive and Listening transform states refresh the hands' tools; all other
        /// states are ignored.
        /// </summary>
        private void OnPlayerTransformStateChanged(VRPlayerTransform.State inState) {
            if (inState == VRPlayerTransform.State.Inactive || inState == VRPlayerTransform.State.Listening) {
                IReadOnlyList<VRHandBase> hands = m_Player.hands;
                for (int i = 0; i < hands.Count; ++i)
                    LateToolUpdate(hands[i]);
            }
        }

        protected virtual void RegisterHand(VRHandBase inHand)
        {
            inHand.onHoverBegin += OnHoverStart;
            inHand.onHoverEnd += OnHoverEnd;
            inHand.onAttach += OnAttach;
            inHand.onDetach += OnDetach;
            // Registration ends with a deferred refresh so a newly registered hand gets a tool
            // without waiting for a hover or attach event.
            LateToolUpdate(inHand);
        }

        protected virtual void DeregisterHand(VRHandBase inHand)
        {
            inHand.onHoverBegin -= OnHoverStart;
            inHand.onHoverEnd -= OnHoverEnd;
            inHand.onAttach -= OnAttach;
            inHand.onDetach -= OnDetach;
            // The hand's tool is cleared so it keeps nothing from this context after
            // deregistration.
            inHand.UI.tool = null;
        }

        protected virtual void OnAttach(Hand inHand) {
            ImmediateToolUpdate((VRHandBase) inHand);
        }
        
        private void OnDetach(Hand inHand) {
            LateToolUpdate((VRHandBase) inHand);
        }

        private void OnHoverStart(Hand inHand) {
            ImmediateToolUpdate((VRHandBase) inHand);
        }

        private void OnHoverEnd(Hand inHand) {
            LateToolUpdate((VRHandBase) inHand);
        }
        
        /// <summary>
        /// Stopping the pending deferred update first keeps a stale scheduled call from overwriting
        /// the result computed here.
        /// </summary>
        private void ImmediateToolUpdate(VRHandBase inHand) {
            if (inHand.handedness == Handedness.Left)
                m_LeftRoutine.Stop();
            else
                m_RightRoutine.Stop();
            UpdateTool(inHand);
        }
        
        /// <summary>
        /// Replace cancels any earlier pending update for the same side, so several hover-end or
        /// detach events in a row collapse into a single UpdateTool call.
        /// </summary>
        protected void LateToolUpdate(VRHandBase inHand) {
            if (inHand.handedness == Handedness.Left)
                m_LeftRoutine.Replace(inHand, Routine.Call(UpdateTool, inHand));
            else
                m_RightRoutine.Replace(inHand, Routine.Call(UpdateTool, inHand));
        }
    }
}
