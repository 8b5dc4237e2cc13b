/*
 * Declares the abstract base for mouse-selection desktop tools and the two messages it defines for
 * the end of a right click: one carrying the ISelectable clicked, one with no payload, both built
 * with Immediate and Discard.
 */
using BeauCast;

namespace Lorbetor
{
    /// <summary>
    /// Base of the desktop tools that select objects with the mouse.
    /// </summary>
    public abstract class SelectTool : DesktopTool
    {
        /// <summary>
        /// Messages sent on the hand when a right click ends.
        /// </summary>
        static public class SelectMessage
        {
            static public readonly MsgType<ISelectable> OnRightClickFinishSelectable = MsgType.Declare<ISelectable>("SelectTool.OnRightClickFinishSelectable").Immediate().Discard();
            static public readonly MsgType OnRightClickFinishVoid = MsgType.Declare("SelectTool.OnRightClickFinishVoid").Immediate().Discard();
        }
    }
}
