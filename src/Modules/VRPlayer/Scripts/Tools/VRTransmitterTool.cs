/*
 * Starts only the laser and player-moving handlers on the hand's UI, with no part selection. Start
 * runs the base first so m_UI is set. End stops both handlers, in the order they started, before
 * the base End.
 */
namespace Lorbetor
{
    /// <summary>
    /// Live-mode tool of an empty hand: the laser (to pick a transmitter on the tablet) and moving the player.
    /// A transmitter held in the hand reads the hand's input directly.
    /// </summary>
    public sealed class VRTransmitterTool : VRTool
    {
        private LaserActionHandler m_LaserHandler = new LaserActionHandler();
        private PlayerTransformActionHandler m_TransformHandler = new PlayerTransformActionHandler();

        public override VRToolType toolType { get { return VRToolType.Transmitter; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.transmitterToolUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);
            m_LaserHandler.Start(m_UI);
            m_TransformHandler.Start(m_UI);
        }

        public override void End()
        {
            m_LaserHandler.End();
            m_TransformHandler.End();
            base.End();
        }
    }
}
