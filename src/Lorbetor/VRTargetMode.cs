/*
 * Lists the ways the VR view can follow the robot.
 */
namespace Lorbetor
{
	/// <summary>
	/// How the VR player's view follows the robot in live mode: in steps when the robot gets too far, or smoothly.
	/// The mode toggles and icons are in this order.
	/// </summary>
	public enum VRTargetMode
	{
		Step = 0,
		Smooth = 1,
		/// <summary>
		/// Hybrid has the same value as Smooth, so the two compare equal.
		/// </summary>
		Hybrid = Smooth
	}
}
