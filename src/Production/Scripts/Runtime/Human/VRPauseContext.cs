/*
 * Sets up hands and physics for a paused state that lasts from StartContext to EndContext. Start
 * saves Physics.autoSyncTransforms, forces it on and fades to fadeColor. End restores the saved
 * setting and clears the fade. Each registered hand has its hover layer mask narrowed while
 * paused, and the original mask is kept per hand so deregistering can put it back. A hand gets a
 * tool only when it has none, and the default is the menu tool.
 */
using System.Collections.Generic;
using Lorbetor.Rendering;
using UnityEngine;

namespace Lorbetor
{
    public class VRPauseContext : VRPlayerContext
    {
        public Color fadeColor;
        private bool m_AutoSyncTransforms;
        private Dictionary<VRHandBase, LayerMask> m_HandMasks = new Dictionary<VRHandBase, LayerMask>();

        public override void StartContext(VRPlayer inPlayer)
        {
            m_AutoSyncTransforms = Physics.autoSyncTransforms;
            Physics.autoSyncTransforms = true;
            
            // Clears masks saved by an earlier pause, so only hands registered in this run are
            // restored.
            m_HandMasks.Clear();

            base.StartContext(inPlayer);
            
            RenderMaskedFadePass.Fade(fadeColor, 0);
        }

        public override void EndContext()
        {
            Physics.autoSyncTransforms = m_AutoSyncTransforms;
            
            RenderMaskedFadePass.Fade(Color.clear, 0);
            
            base.EndContext();
        }

        protected override void RegisterHand(VRHandBase inHand)
        {
            base.RegisterHand(inHand);

            LayerMask mask = inHand.hoverLayerMask;
            
            m_HandMasks[inHand] = mask;
            
            // Shifts bind tighter than the ORs. The result removes layer 0 plus the build-joint,
            // frozen and frozen-rod layers from what the hand can hover.
            inHand.hoverLayerMask = mask & ~(1 | 1 << Layers.buildJoint | 1 << Layers.frozen | 1 << Layers.frozenRod);
        }
        
        protected override void DeregisterHand(VRHandBase inHand)
        {
            base.DeregisterHand(inHand);

            // Only hands registered through this context have a saved mask to restore.
            if (m_HandMasks.TryGetValue(inHand, out var mask))
            {
                inHand.hoverLayerMask = mask;
            }
        }
        
        protected override void UpdateTool(VRHandBase inHand)
        {
            if (inHand.UI.tool == null)
            {
                inHand.UI.tool = GetDefaultTool(inHand);
            }
        }

        public override VRTool GetDefaultTool(VRHandBase inHand)
        {
            return new VRMenuTool();
        }
    }
}
