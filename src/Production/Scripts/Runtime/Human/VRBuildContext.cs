/*
 * Chooses the tool each hand shows while building, within the shared player-context flow that
 * calls RegisterHand, OnAttach and UpdateTool. A hand with nothing attached gets a default based
 * on the player's tool mode (erase, paint or select). A hand that holds something gets a transform
 * tool. An empty hand hovering an interactable lets that object offer a tool through
 * IHoverToolProvider. When CanResize accepts both hands, attaching turns them into a resize pair,
 * and UpdateTool keeps the pair in step by refreshing the partner whenever a resize tool is
 * involved. Any non-idle player-transform state overrides all of this.
 */
using Lorbetor.Rendering;
using UnityEngine;

namespace Lorbetor
{
    public sealed class VRBuildContext : VRPlayerContext
    {
        protected override void RegisterHand(VRHandBase inHand)
        {
            base.RegisterHand(inHand);

            // A hand without a UI is still registered but gets no tool.
            if (inHand?.UI != null)
            {
                inHand.UI.tool = CreateSelectTool();
            }
        }

        public static VRSelectTool CreateSelectTool()
        {
            return new VRSelectTool();
        }
        
        protected override void OnAttach(Hand inHand)
        {
            var hand = inHand as VRHandBase;
            var otherHand = hand?.otherHand;
            
            // When the pair can resize, the attaching hand becomes the resizer and its partner the
            // anchor, and the base attach handling is skipped.
            if (ResizeTool.CanResize(otherHand, hand))
            {
                hand.UI.tool = new ResizeTool();
                otherHand.UI.tool = new ResizeAnchorTool();                
                return;
            }
                
            base.OnAttach(inHand);
        }

        protected override void UpdateTool(VRHandBase inHand)
        {
            // A hand without a partner is never updated, because the later steps read and may
            // replace the partner's tool.
            if (inHand.otherHand == null)
                return;
            
            // Inactive hands are left alone. So is a resizing hand that holds the same object as
            // its partner, which keeps the resize pair in place while both hands grip it.
            if (!inHand.gameObject.activeSelf || (inHand.UI.tool.toolType == VRToolType.Resize && inHand.currentAttachedObject == inHand.otherHand.currentAttachedObject))
                return;
            
            // Moving the player takes priority over every other tool choice.
            if (m_Player.transformController.transformState != VRPlayerTransform.State.Idle)
            {
                inHand.UI.tool = CreatePlayerTransformTool();
                return;
            }

            // Kept from before this update; the checks at the end compare it with the newly chosen
            // tool.
            VRToolType toolType = inHand.UI.tool.toolType;
            
            // A resizing partner is refreshed first, so it can leave the pair before this hand
            // picks its own tool.
            if (inHand.otherHand.UI.tool.toolType == VRToolType.Resize)
            {
                UpdateTool(inHand.otherHand);
            }

            // Empty and hovering nothing gets the mode default. Holding something gets a transform
            // tool. Empty but hovering lets the hovered object choose.
            if (inHand.hoveringInteractable == null && inHand.isEmpty)
            {
                inHand.UI.tool = GetDefaultTool(inHand);
            }
            else if (!inHand.isEmpty)
            {
                VRToolType previousToolType = inHand.UI.tool.toolType;
                // Passes true only when the hand wasn't already using a transform tool.
                inHand.UI.tool = CreateTransformTool(previousToolType != VRToolType.Transform);
            }
            else if (inHand.hoveringInteractable != null)
            {
                var hoverProvider = inHand.hoveringInteractable.GetComponent<IHoverToolProvider>();
                inHand.UI.tool = GetBuildHoverTool(hoverProvider, inHand);
            }

            // A hand that was resizing before this update refreshes its partner, so the partner's
            // anchor tool is replaced as well.
            if (toolType == VRToolType.Resize)
            {
                UpdateTool(inHand.otherHand);
            }

            // Moving this hand from erase to paint resets the partner to select. With that,
            // GetDefaultTool's paint rule leaves only one painting hand.
            if (toolType == VRToolType.EraseTool && inHand.UI.tool.toolType == VRToolType.PaintTool)
            {
                inHand.otherHand.UI.tool = CreateSelectTool();
            }
        }
        
        public override VRTool GetDefaultTool(VRHandBase inHand)
        {
            if (m_Player.toolMode == VRToolMode.Erase)
            {
                return new VREraseTool();
            }
            if (m_Player.toolMode == VRToolMode.Paint)
            {
                // In paint mode only one hand paints. If the partner already paints, or has a
                // camera open after painting, this hand selects instead.
                if (inHand.otherHand.UI.tool.toolType == VRToolType.PaintTool || (inHand.otherHand.UI.tool.toolType == VRToolType.Camera && inHand.otherHand.UI.previousToolType == VRToolType.PaintTool))
                {
                    return CreateSelectTool();
                }
                else if (inHand.UI.tool.toolType == VRToolType.PaintTool)
                {
                    // Keeps the existing paint tool instance instead of creating a new one on
                    // every update.
                    return inHand.UI.tool;
                }

                return CreateVRPaintTool();
            }

            return CreateSelectTool();
        }

        private VRTool GetBuildHoverTool(IHoverToolProvider provider, VRHandBase inHand)
        {
            // Parts and empty space don't interrupt painting or erasing. Any other provider swaps
            // in its own hover tool, and no provider falls back to the mode default.
            if (provider is Part || provider == null)
            {
                if (inHand.UI.tool.toolType == VRToolType.PaintTool || inHand.UI.tool.toolType == VRToolType.EraseTool)
                {
                    return inHand.UI.tool;
                }
            }

            return provider == null ? GetDefaultTool(inHand) : provider.GetHoverTool();
        }
    }
}
