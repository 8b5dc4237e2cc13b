/*
 * An asset holding one float, so every object that references the same asset shares a single
 * value.
 */
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// A float kept in an asset, shared by the objects that point at it.
	/// </summary>
	[CreateAssetMenu(menuName = "Lorbetor/Float Ref", fileName = "FloatRef")]
	public class FloatRef : ScriptableObject {
		public float val;
	}
}
