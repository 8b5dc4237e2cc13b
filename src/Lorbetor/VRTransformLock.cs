/*
 * None comes first and so is the default value; it locks the transform to no single kind of
 * change.
 */
namespace Lorbetor {
	/// <summary>
	/// The one kind of change a two-handed player transform is locked to, if any.
	/// </summary>
	public enum VRTransformLock {
		None,
		Translate,
		Rotate,
		Scale
	}
}
