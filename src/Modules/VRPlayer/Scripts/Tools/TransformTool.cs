/*
 * Combines four action handlers on one hand. Start finds the robot and part the hand holds and
 * passes them to the clone, freeze and group handlers, while the laser handler needs only the UI.
 * End stops all four before base.End, and SetPadButtonsVisible hides or shows the three pad
 * actions together.
 */
namespace Lorbetor
{
    /// <summary>
    /// Tool of a hand holding part of a robot: clone (left), freeze/thaw (up), group (right), laser summon (button 1).
    /// </summary>
    public sealed class TransformTool : VRTool
    {
        /// <summary>
        /// Passed only to the clone handler.
        /// </summary>
        private readonly bool m_ActionsOnStart;

        private CloneActionHandler m_CloneHandler = new CloneActionHandler();
        private FreezeActionHandler m_FreezeHandler = new FreezeActionHandler();
        private GroupActionHandler m_GroupHandler = new GroupActionHandler();
        private LaserActionHandler m_LaserHandler = new LaserActionHandler();

        public override VRToolType toolType { get { return VRToolType.Transform; } }

        /// <param name="inActionsOnStart">If a button already held when the tool starts acts at once (a clone on grab).</param>
        public TransformTool(bool inActionsOnStart)
        {
            m_ActionsOnStart = inActionsOnStart;
        }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.transformUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);

            RobotUtil.GetHeldRobotAndPart(inHand, out Robot robot, out Part part);

            m_CloneHandler.Start(m_UI, robot, part, m_ActionsOnStart);
            m_FreezeHandler.Start(m_UI, robot, part);
            m_GroupHandler.Start(m_UI, robot, part);
            m_LaserHandler.Start(m_UI);
        }

        public override void End()
        {
            m_CloneHandler.End();
            m_FreezeHandler.End();
            m_GroupHandler.End();
            m_LaserHandler.End();

            base.End();
        }

        /// <summary>
        /// Shows or hides the actions on the pad (hidden while the pad scrolls the laser).
        /// </summary>
        public void SetPadButtonsVisible(bool inVisible)
        {
            // The laser handler is left as it is.
            m_CloneHandler.SetForceHidden(!inVisible);
            m_FreezeHandler.SetForceHidden(!inVisible);
            m_GroupHandler.SetForceHidden(!inVisible);
        }
    }
}
