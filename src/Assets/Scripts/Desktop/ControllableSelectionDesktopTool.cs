/*
 * Disables interaction on every build-robot part that has no controllable component, and on the
 * robot itself, while this desktop tool is active, so only controllable parts stay pickable. Start
 * saves each previous enabled flag and End writes it back, so End relies on Start having run
 * first.
 */
using System.Collections.Generic;
using BeauUtil;
using BeauUtil.Tags;
using UnityEngine;

namespace Lorbetor
{
    public class ControllableSelectionDesktopTool : DesktopTool
    {
        private Dictionary<uint, bool> oldPartInteractibleStates = new Dictionary<uint, bool>();
        private bool oldRobotInteractibility;
        
        public override ToolType toolType
        {
            get { return ToolType.None; }
        }

        public override bool canEnd { get { return true; } }

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);

            var buildRobot = Singleton<RobotManager>.I.buildRobot;
            foreach (var part in buildRobot.parts)
            {
                if (part.controllable == null && part.interactable)
                {
                    // The key is the part's runtime id so that End can find the part again through
                    // partMap. Parts that are gone by then are skipped.
                    oldPartInteractibleStates[part.runtimeId] = part.interactable.enabled;
                    part.interactable.enabled = false;
                }
            }
            var robotInteractable = buildRobot.interactable;
            // The robot-level flag is saved on its own because it is not part of the per-part
            // dictionary.
            oldRobotInteractibility = robotInteractable.enabled;
            robotInteractable.enabled = false;
        }

        public override void End()
        {
            base.End();

            foreach (var part in oldPartInteractibleStates)
            {
                uint microControllerId = part.Key;
                bool oldState = part.Value;
                Part microController;
                // A part that is no longer in partMap, or has lost its interactable, keeps
                // whatever state it has now.
                if (Singleton<RobotManager>.I.buildRobot.partMap.TryGetValue(microControllerId, 
                    out microController) && microController.interactable != null)
                {
                    microController.interactable.enabled = oldState;
                }
            }
            
            Singleton<RobotManager>.I.buildRobot.interactable.enabled = oldRobotInteractibility;
        }
    }
}
