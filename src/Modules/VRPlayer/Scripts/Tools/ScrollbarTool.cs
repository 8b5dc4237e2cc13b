/*
 * Hooks the handler's Decrement and Increment to the left and right buttons for as long as the
 * tool runs.
 */
namespace Lorbetor
{
    /// <summary>
    /// Hover tool of a VR scrollbar: left and right step it.
    /// </summary>
    public sealed class ScrollbarTool : VRTool
    {
        private readonly IIncrementHandler m_Handler;

        public override VRToolType toolType { get { return VRToolType.UI; } }

        public ScrollbarTool(IIncrementHandler inHandler)
        {
            m_Handler = inHandler;
        }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.scrollbarUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);
            // Hooked after base.Start and unhooked before base.End. Because the handler is
            // readonly, -= removes exactly these delegates.
            m_UI.leftButton.onUp += m_Handler.Decrement;
            m_UI.rightButton.onUp += m_Handler.Increment;
        }

        public override void End()
        {
            m_UI.leftButton.onUp -= m_Handler.Decrement;
            m_UI.rightButton.onUp -= m_Handler.Increment;
            base.End();
        }
    }
}
