/*
 * Tool for a hovered robot part. Start runs laser, group, selection and player-transform handlers
 * on the hand's UI. It shows the trigger button only when ResizeTool.CanResize allows it for this
 * hand and the other hand. End stops every handler before base.End. FindHoveredConfigurablePart is
 * static and is also used by JointTool.
 */
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    public sealed class PartTool : VRTool
    {
        private Robot m_Robot;
        private Part m_Part;

        public override VRToolType toolType { get { return VRToolType.PartTool; } }

        private LaserActionHandler m_LaserHandler = new LaserActionHandler();
        private GroupActionHandler m_GroupHandler = new GroupActionHandler();
        private SelectPartActionHandler m_SelectHandler = new SelectPartActionHandler();
        private PlayerTransformActionHandler m_TransformHandler = new PlayerTransformActionHandler();

        public PartTool(Part inPart)
        {
            m_Part = inPart;
            // The robot is read once at construction, so the tool keeps the part's robot from that
            // moment.
            m_Robot = m_Part.robot;
        }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources) {
            return inResources.partUI;
        }

        public override void Start(VRHandBase inHand) {
            base.Start(inHand);
            
            m_LaserHandler.Start(m_UI, FindHoveredConfigurablePart(inHand));
            m_GroupHandler.Start(m_UI, m_Robot, m_Part);
            m_SelectHandler.Start(m_UI, RobotManager.I.partSelection, m_Part);
            m_TransformHandler.Start(m_UI);

            TryShowResizeButton(m_Hand);
        }

        public override void End() {
            m_LaserHandler.End();
            m_GroupHandler.End();
            m_SelectHandler.End();
            m_TransformHandler.End();

            base.End();
        }

        private void TryShowResizeButton(VRHandBase inHand) {
            bool show = ResizeTool.CanResize(inHand.otherHand, inHand);

            inHand.UI.triggerButton.SetVisible(show);
        }
        
        private void HideResizeButton(VRHandBase inHand) {
            inHand.UI.triggerButton.SetVisible(false);
        }

        /// <summary>
        /// Among the hover overlaps, this returns the part with non-null properties whose collider
        /// transform is nearest the hover sphere, or null if there is none. Comparing squared
        /// distances keeps the same order without a square root.
        /// </summary>
        static public Part FindHoveredConfigurablePart(Hand inHand) {
            int count;
            Collider[] cols = inHand.HoverOverlap(out count);
            float closest = float.MaxValue;
            Part part = null;
            for (int i = 0; i < count; ++i) {
                Part p = cols[i].GetComponentInParent<Part>();
                if (p?.properties != null) {
                    float dist = (cols[i].transform.position - inHand.hoverSphereTransform.position).sqrMagnitude;
                    if (dist < closest) {
                        part = p;
                        closest = dist;
                    }
                }
            }
            return part;
        }
    }
}
