using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// A float kept in an asset, shared by the objects that point at it (a scroll position kept across scene loads).
	/// </summary>
	[CreateAssetMenu(menuName = "Lorbetor/Variables/Float Ref", fileName = "FloatRef")]
	public class FloatRef : ScriptableObject {
		public float val;
	}
}
