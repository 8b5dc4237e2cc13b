// Replacement of the maker's PhysicsPreprocessing contract (pre-settling scene physics), written from how Lorbetor calls it.
using UnityEngine;

namespace PhysicsPreprocessing
{
	/// <summary>
	/// Hands one rigidbody to the preprocessor: whether it is simulated while settling, and whether it collides.
	/// </summary>
	public delegate void RegisterPreprocessableRigidbodyDelegate(Rigidbody inRigidbody, bool inbSimulate, bool inbDetectCollisions);

	/// <summary>
	/// A scene object whose rigidbodies take part in settling the scene's physics ahead of play.
	/// </summary>
	public interface IPhysicsPreprocessable
	{
		void RegisterRigidbodies(RegisterPreprocessableRigidbodyDelegate inRegisterDelegate, int inLayer);
		bool ShouldSimulate(int inLayer);
		void OnSimulate(float inDeltaTime, int inLayer);
	}
}
