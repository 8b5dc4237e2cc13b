/*
 * Enumerates kinds of prop; only None, valued zero, is defined.
 */
namespace Lorbetor
{
    /// <summary>
    /// Kind of prop.
    /// </summary>
    public enum PropType
    {
        None = 0
    }
}
