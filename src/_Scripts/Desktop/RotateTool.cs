namespace Lorbetor
{
    /// <summary>
    /// Rotates the selection with the rotation gizmo.
    /// </summary>
    public class RotateTool : DesktopGizmoTool
    {
        public RotateTool() : base(TransformGizmo.Mode.Rotate)
        {
        }
    }
}
