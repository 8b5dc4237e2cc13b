/*
 * Gives a hand three action handlers at once: laser, part selection and player moving. All three
 * start on the hand's UI, which the base Start stores, so base.Start must come first.
 */
namespace Lorbetor
{
    /// <summary>
    /// Default build tool of an empty hand: laser, box select and moving the player.
    /// </summary>
    public sealed class VRSelectTool : VRTool
    {
        private LaserActionHandler m_LaserHandler = new LaserActionHandler();
        private SelectPartActionHandler m_SelectHandler = new SelectPartActionHandler();
        private PlayerTransformActionHandler m_TransformHandler = new PlayerTransformActionHandler();

        public override VRToolType toolType { get { return VRToolType.Select; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.selectToolUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);

            m_LaserHandler.Start(m_UI);
            // The selection handler is given the robot manager's part selection; the third
            // argument is left null.
            m_SelectHandler.Start(m_UI, RobotManager.I.partSelection, null);
            m_TransformHandler.Start(m_UI);
        }

        public override void End()
        {
            // Handlers are stopped in the order they were started, and all of them before the base
            // End.
            m_LaserHandler.End();
            m_SelectHandler.End();
            m_TransformHandler.End();

            base.End();
        }
    }
}
