/*
 * Bits 0 to 2 are the axes by index, so 1 << i is axis i and XYZ is 7; bits 3 and 4 mark modes
 * rather than axes and lie outside XYZ.
 */
using System;

namespace Lorbetor {
	/// <summary>
	/// Set of axes. Bit i is the axis of index i (x = 0, y = 1, z = 2).
	/// </summary>
	[Flags]
	public enum AxisMask {
		NONE = 0,
		X = 1 << 0,
		Y = 1 << 1,
		Z = 1 << 2,

		/// <summary>
		/// The two screen axes.
		/// </summary>
		Both = X | Y,

		XYZ = X | Y | Z,

		/// <summary>
		/// No axis locked yet: the first mouse move picks one.
		/// </summary>
		XyzStandardLock = 1 << 3,

		/// <summary>
		/// Rotation of a single part about the camera's view axis.
		/// </summary>
		IndividualPart = 1 << 4,
	}
}
