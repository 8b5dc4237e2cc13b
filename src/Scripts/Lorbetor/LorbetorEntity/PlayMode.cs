/*
 * Bit flags for edit and playing; an entity active in both has both set.
 */
using System;

namespace Lorbetor.Scripting {
	/// <summary>
	/// Game states in which an entity is active.
	/// </summary>
	[Flags]
	public enum PlayMode {
		Edit = 0x01,
		Playing = 0x02
	}
}
