/*
 * Gives each axis separate negative and positive bits, with the negative one lower, so X_POS is 2,
 * Z_POS is 32 and ALL is 63.
 */
using System;

namespace Lorbetor {
	/// <summary>
	/// Set of axis directions: the resize handles a part allows.
	/// </summary>
	[Flags]
	public enum AxisDirectionMask {
		NONE = 0,
		X_NEG = 1 << 0,
		X_POS = 1 << 1,
		Y_NEG = 1 << 2,
		Y_POS = 1 << 3,
		Z_NEG = 1 << 4,
		Z_POS = 1 << 5,
		ALL = X_NEG | X_POS | Y_NEG | Y_POS | Z_NEG | Z_POS,
	}
}
