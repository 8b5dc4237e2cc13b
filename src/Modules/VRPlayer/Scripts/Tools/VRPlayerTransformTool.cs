/*
 * Binds the player-moving action handler to a hand while this tool is the hand's tool. Start lets
 * the base store the hand and its UI before the handler starts on that UI. End stops the handler
 * before the base End runs.
 */
namespace Lorbetor
{
    /// <summary>
    /// Tool of a hand while the player is being moved with the grips.
    /// </summary>
    public sealed class VRPlayerTransformTool : VRTool
    {
        private PlayerTransformActionHandler m_TransformHandler = new PlayerTransformActionHandler();

        public override VRToolType toolType { get { return VRToolType.Transform; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.playerTransformToolUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);
            m_TransformHandler.Start(m_UI);
        }

        public override void End()
        {
            m_TransformHandler.End();
            base.End();
        }
    }
}
