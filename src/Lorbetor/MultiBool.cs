/*
 * Three-state value for a flag shared by several objects at once.
 */
namespace Lorbetor
{
    /// <summary>
    /// A boolean over several objects: all false, all true, or mixed.
    /// </summary>
    public enum MultiBool
    {
        False,
        True,
        Mixed
    }
}
