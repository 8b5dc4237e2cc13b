/*
 * Pause context whose hands always default to the intro tool instead of the menu tool.
 */
using Lorbetor.Rendering;
using UnityEngine;

namespace Lorbetor
{
    public sealed class VRIntroContext : VRPauseContext
    {
        public override VRTool GetDefaultTool(VRHandBase inHand)
        {
            return new VRIntroTool();
        }
    }
}
