using System;

namespace Lorbetor
{
    /// <summary>
    /// Marks a scene singleton that may be created on its own, on a new GameObject, the first time it is asked for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class LoadableSoloPrefabAttribute : Attribute
    {
    }
}
