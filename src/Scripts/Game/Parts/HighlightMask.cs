/*
 * Flags for what a robot lets the player point at; Hover and Selected are other names for the same
 * bits.
 */
using System;

namespace Lorbetor {
	/// <summary>
	/// What a robot lets the player point at: its parts and its build joints, and how they are outlined.
	/// </summary>
	[Flags]
	public enum HighlightMask {
		None = 0,

		/// <summary>
		/// Parts can be hovered and highlighted.
		/// </summary>
		Parts = 1 << 0,
		Hover = Parts,

		/// <summary>
		/// Build joints are shown and can be hovered and selected.
		/// </summary>
		Joints = 1 << 1,
		/// <summary>
		/// HoverOutline is 1 | 4 = 5 and DirectOutline is 1 | 2 | 8 = 11, so a test for Parts also
		/// matches both outline modes.
		/// </summary>
		Selected = Joints,

		/// <summary>
		/// Parts are outlined with their group when hovered.
		/// </summary>
		HoverOutline = Parts | (1 << 2),

		/// <summary>
		/// Only what is pointed at is outlined: the joint tool.
		/// </summary>
		DirectOutline = Parts | Joints | (1 << 3),
	}
}
