/*
 * Desktop camera modes; None is zero, the value of an unset field.
 */
namespace Lorbetor
{
	/// <summary>
	/// How the desktop camera moves. The mode toggles are in this order, from Standard.
	/// </summary>
	public enum DesktopCameraMode
	{
		None = 0,
		Standard = 1,
		Builder = 2
	}
}
