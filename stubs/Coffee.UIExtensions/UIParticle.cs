// Stand-in of Coffee's UIParticle (particles drawn in UI) for running Lorbetor off the engine: it keeps its material; nothing is drawn.
using UnityEngine;

namespace Coffee.UIExtensions
{
	/// <summary>
	/// A plain MonoBehaviour in this stub, unlike Coffee's UIParticle, which is a MaskableGraphic,
	/// so it has none of the Graphic members.
	/// </summary>
	public class UIParticle : MonoBehaviour
	{
		public Material material { get; set; }
	}
}
