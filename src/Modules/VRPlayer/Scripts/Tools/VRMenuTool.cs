/*
 * Runs only the laser handler, started after base.Start and ended before base.End.
 */
namespace Lorbetor
{
    /// <summary>
    /// Tool of the hands while the game is paused: the laser points at the menus.
    /// </summary>
    public sealed class VRMenuTool : VRTool
    {
        private LaserActionHandler m_LaserHandler = new LaserActionHandler();

        public override VRToolType toolType { get { return VRToolType.Menu; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.menuUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);
            m_LaserHandler.Start(m_UI);
        }

        public override void End()
        {
            m_LaserHandler.End();
            base.End();
        }
    }
}
