/*
 * Tool of type ResizeAnchor with no UI, since GetUIConfig returns null.
 */
using UnityEngine;

namespace Lorbetor
{
	public class ResizeAnchorTool : VRTool {
		public override VRToolType toolType { get { return VRToolType.ResizeAnchor; } }

		public override VRToolUIConfig GetUIConfig(VRToolResources inResources) {
			return null;
		}
	}
}
