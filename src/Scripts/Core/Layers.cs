/*
 * Looks up each named layer once, when the class is first used, and keeps the layer index.
 */
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// The project's physics and rendering layers, by name.
	/// </summary>
	static public class Layers
	{
		/// <summary>
		/// NameToLayer returns -1 for a name the project does not define.
		/// </summary>
		static public readonly int environment = LayerMask.NameToLayer("Environment");
		static public readonly int desktopUI = LayerMask.NameToLayer("DesktopUI");
		static public readonly int vrUI = LayerMask.NameToLayer("VRUI");
		static public readonly int highlight = LayerMask.NameToLayer("Highlight");
		static public readonly int frozen = LayerMask.NameToLayer("Frozen");
		static public readonly int frozenRod = LayerMask.NameToLayer("FrozenRod");
		static public readonly int faceSnap = LayerMask.NameToLayer("FaceSnap");
		static public readonly int buildJoint = LayerMask.NameToLayer("BuildJoint");
		/// <summary>
		/// rodSnap must stay above rodSnapLayerMask, because static fields are set in textual order
		/// and the mask reads this value; if RodSnap were layer 12, the mask would be 4096.
		/// </summary>
		static public readonly int rodSnap = LayerMask.NameToLayer("RodSnap");

		/// <summary>
		/// Layers that a rod's snap volumes snap to.
		/// </summary>
		static public readonly int rodSnapLayerMask = 1 << rodSnap;
	}
}
