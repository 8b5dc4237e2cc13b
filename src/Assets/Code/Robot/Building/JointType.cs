/*
 * Lists the kinds of joint a build can create, with aliases for two of them.
 */
namespace Lorbetor {
	/// <summary>
	/// Kind of joint a BuildJoint creates between two parts.
	/// Nothing..Motor are contiguous: joint types are cycled through with ++ and --.
	/// </summary>
	public enum JointType {
		/// <summary>
		/// No joint: the parts come apart.
		/// </summary>
		Nothing = 0,
		/// <summary>
		/// Aliases share the value, so None and Nothing compare equal, as do Fixed and Weld.
		/// </summary>
		None = Nothing,

		/// <summary>
		/// Fixed joint: the parts are welded.
		/// </summary>
		Weld = 1,
		Fixed = Weld,

		/// <summary>
		/// Wheel, Slider, Hatch and Motor fill values 2 to 5, between Weld and the preset kinds.
		/// </summary>
		Wheel = 2,
		Slider = 3,
		Hatch = 4,
		Motor = 5,

		/// <summary>
		/// Joint configured by a preset.
		/// </summary>
		Unknown = 6,

		/// <summary>
		/// Joint configured by a multi-part's own joint.
		/// </summary>
		Custom = 7,

		/// <summary>
		/// Joint whose type is chosen from its snap volumes when loaded.
		/// </summary>
		AutoConfigured = 8,

		CommandPreview = 9,
		CommandSwitch = 10,
	}
}
