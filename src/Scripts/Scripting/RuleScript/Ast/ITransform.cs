using BeauUtil;
using Lorbetor.Scripting.Geometry;
using UnityEngine;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Container object for refreshing program references.
    /// </summary>
    public interface ICacheRefs
    {
        /// <summary>
        /// Re-caches program references. Called after cooking is completed.
        /// </summary>
        void CacheRefs();
    }

    /// <summary>
    /// Script-facing interface for the Transform component.
    /// </summary>
    public interface ITransform
    {
        /// <summary>
        /// Position of the transform in world co-ordinates.
        /// </summary>
        Vector3 position { get; set; }

        /// <summary>
        /// Position of the transform relative to its parent.
        /// </summary>
        Vector3 localPosition { get; set; }

        /// <summary>
        /// Rotation of the transform in world co-ordinates.
        /// </summary>
        Vector3 eulerAngles { get; set; }

        /// <summary>
        /// Rotation of the transform relative to its parent.
        /// </summary>
        Vector3 localEulerAngles { get; set; }

        /// <summary>
        /// Scale of the transform relative to its parent.
        /// </summary>
        Vector3 localScale { get; set; }

        /// <summary>
        /// Returns the requested directional vector.
        /// </summary>
        Vector3 GetVector(TransformVector inVector);
    }

}
