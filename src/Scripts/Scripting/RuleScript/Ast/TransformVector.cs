/*
 * Names six directions on a transform, stored as a byte, for use by ITransform.GetVector.
 */
namespace Lorbetor.Scripting {

    /// <summary>
    /// Identifier for a directional vector
    /// on a transform.
    /// </summary>
    public enum TransformVector : byte {
        Forward,
        Back,
        Up,
        Down,
        Left,
        Right
    }
}
