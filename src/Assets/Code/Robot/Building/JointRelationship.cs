/*
 * Lists the relationships a joint can have between its two parts.
 */
namespace Lorbetor {
	/// <summary>
	/// How the two parts of a joint are related.
	/// The value is the bit index of the relationship in a JointMask.
	/// </summary>
	public enum JointRelationship {
		/// <summary>
		/// Two faces: no joint, weld or wheel.
		/// </summary>
		Free = 0,

		/// <summary>
		/// A face against a side: any type but a motor.
		/// </summary>
		Side = 1,

		/// <summary>
		/// Against a motor's axis: the motor drives the joint.
		/// </summary>
		Perpendicular = 2,

		/// <summary>
		/// Along a motor's axis.
		/// </summary>
		Parallel = 3,

		/// <summary>
		/// A rod held by its parent.
		/// </summary>
		Parent = 4,

		/// <summary>
		/// No relationship.
		/// </summary>
		Null = 5,

		/// <summary>
		/// Renumbering a member moves its bit and changes which JointMask groups include it.
		/// </summary>
		Static = 6,
		Actuator = 7,
		Autoconfigured = 8,
		Arm = 9,
		Wheel = 10,
		ActuatorToRod = 11,

		/// <summary>
		/// The two command relationships belong to no JointMask group, so no named mask shows them.
		/// </summary>
		PreviewCommand = 12,
		SwitchCommand = 13,

		/// <summary>
		/// Any relationship.
		/// </summary>
		Any = 14,
	}
}
