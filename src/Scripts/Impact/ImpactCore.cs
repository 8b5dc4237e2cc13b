/*
 * Engine-neutral contracts for the Impact system: collisions expose indexed contact points, and
 * interaction data carries velocity, contact geometry, tags and the two objects involved.
 */
using UnityEngine;

namespace Impact
{
	/// <summary>
	/// Constraining T to IImpactContactPoint lets GetContact return a concrete struct type without
	/// boxing it.
	/// </summary>
	public interface IImpactCollisionWrapper<T> where T : IImpactContactPoint
	{
		int ContactCount { get; }
		PhysicsType PhysicsType { get; }
		T GetContact(int index);
	}

	public interface IImpactContactPoint
	{
		Vector3 Point { get; set; }
		Vector3 Normal { get; set; }
		GameObject ThisObject { get; set; }
		GameObject OtherObject { get; set; }
		PhysicsType PhysicsType { get; set; }
		int ThisPhysicsMaterialID { get; set; }
		int OtherPhysicsMaterialID { get; set; }
	}

	public interface IInteractionData
	{
		int InteractionType { get; set; }
		Vector3 Velocity { get; set; }
		Vector3 Point { get; set; }
		Vector3 Normal { get; set; }
		ImpactTagMask? TagMask { get; set; }
		float CompositionValue { get; set; }
		int? PriorityOverride { get; set; }
		GameObject ThisObject { get; set; }
		GameObject OtherObject { get; set; }
		IInteractionData Clone();
	}

	public enum PhysicsType
	{
		Physics3D = 0,
		Physics2D = 1,
		Unknown = 2
	}
}
