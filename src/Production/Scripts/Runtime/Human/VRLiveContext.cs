/*
 * Chooses tools during live play: the player-transform tool while the player is moving, a
 * transform tool for a hand that holds something, and a transmitter tool otherwise.
 */
using Lorbetor.Rendering;
using UnityEngine;

namespace Lorbetor
{
    public sealed class VRLiveContext : VRPlayerContext
    {
        protected override void UpdateTool(VRHandBase inHand)
        {
            if (m_Player.transformController.transformState != VRPlayerTransform.State.Idle)
            {
                inHand.UI.tool = CreatePlayerTransformTool();
                return;
            }

            inHand.UI.tool = inHand.isEmpty ? GetDefaultTool(inHand) : CreateTransformTool(false);
        }

        public override VRTool GetDefaultTool(VRHandBase inHand)
        {
            return new VRTransmitterTool();
        }
    }
}
