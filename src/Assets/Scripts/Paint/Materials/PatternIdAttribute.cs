using UnityEngine;

namespace Lorbetor.Materials
{
    /// <summary>
    /// Marks a string field holding the id of a pattern of the MaterialDatabase.
    /// </summary>
    public sealed class PatternIdAttribute : PropertyAttribute
    {
    }
}
