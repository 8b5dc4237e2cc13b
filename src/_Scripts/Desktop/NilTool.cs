/*
 * Declares the Nil tool type, lets the tool end at any time, and adds no input handling of its
 * own.
 */
namespace Lorbetor
{
    /// <summary>
    /// A tool that does nothing: the mouse neither selects nor moves anything.
    /// </summary>
    public class NilTool : DesktopTool
    {
        public override ToolType toolType { get { return ToolType.Nil; } }

        public override bool canEnd { get { return true; } }
    }
}
