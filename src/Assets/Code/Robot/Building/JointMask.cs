/*
 * Groups joint relationships into mask bits that choose which joints are shown.
 */
using System;

namespace Lorbetor {
	/// <summary>
	/// Which joints are shown, by group of relationships.
	/// A joint is shown when the bit (1 &lt;&lt; (int) relationship) is set.
	/// </summary>
	[Flags]
	public enum JointMask {
		None = 0,

		/// <summary>
		/// Joints that hold parts still.
		/// </summary>
		Static = (1 << (int) JointRelationship.Static) | (1 << (int) JointRelationship.Free) | (1 << (int) JointRelationship.Side)
			| (1 << (int) JointRelationship.Parent) | (1 << (int) JointRelationship.Null),

		/// <summary>
		/// Joints that move: motors, wheels, sliders.
		/// </summary>
		Actuator = (1 << (int) JointRelationship.Actuator) | (1 << (int) JointRelationship.ActuatorToRod) | (1 << (int) JointRelationship.Perpendicular)
			| (1 << (int) JointRelationship.Parallel) | (1 << (int) JointRelationship.Wheel),

		/// <summary>
		/// Joints configured from their snap volumes.
		/// </summary>
		Autoconfigured = (1 << (int) JointRelationship.Autoconfigured),

		/// <summary>
		/// Joints of arms.
		/// </summary>
		Arm = (1 << (int) JointRelationship.Arm),

		/// <summary>
		/// All sets bits 0 to 11: Static is 115, Actuator 3212, Autoconfigured 256 and Arm 512,
		/// together 4095. The command relationships and Any are in no group.
		/// </summary>
		All = Static | Actuator | Autoconfigured | Arm,
	}
}
