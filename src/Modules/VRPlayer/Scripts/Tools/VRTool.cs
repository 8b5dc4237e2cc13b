/*
 * Base of a hand's tools. Start keeps the hand and its UI in protected fields; subclasses call it
 * first and then start their action handlers on m_UI. End does nothing here, so subclasses stop
 * their own handlers and then call it.
 */
namespace Lorbetor
{
    /// <summary>
    /// A tool held by a VR hand: while active it binds the hand's buttons to actions.
    /// </summary>
    public abstract class VRTool
    {
        protected VRHandBase m_Hand;
        protected HandUI m_UI;

        public abstract VRToolType toolType { get; }

        /// <summary>
        /// Returns which icons the hand's buttons show with this tool.
        /// </summary>
        public abstract VRToolUIConfig GetUIConfig(VRToolResources inResources);

        /// <summary>
        /// Called when the tool becomes the hand's tool.
        /// </summary>
        public virtual void Start(VRHandBase inHand)
        {
            m_Hand = inHand;
            m_UI = inHand.UI;
        }

        /// <summary>
        /// Called when the hand switches to another tool.
        /// </summary>
        public virtual void End()
        {
        }
    }
}
