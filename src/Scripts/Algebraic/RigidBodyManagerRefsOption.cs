/*
 * Serializable optional bundle of the joint, rigidbody, detector, hand and piece lists a prop
 * manages. The flag says whether the bundle is present; TryGetRefs always copies out the struct,
 * whose lists are still shared references, and returns that flag.
 */
using System;
using System.Collections.Generic;
using Lorbetor;
using Lorbetor.Humans;
using UnityEngine;

namespace Algebraic
{
	/// <summary>
	/// The rigidbodies, joints and breakable parts a prop manages, if it manages any.
	/// </summary>
	[Serializable]
	public class RigidBodyManagerRefsOption
	{
		[Serializable]
		public struct Refs
		{
			public List<DestructibleJoint> joints;
			public List<LiveRigidbody> liveRbs;
			public List<DestructibleObjectDetector> destructibleObjs;
			public List<HumanHand> humanHands;
			public List<DestructibleObjectPieces> pieces;
		}

		[SerializeField] private Refs m_Refs;
		[SerializeField] private bool m_IsSome;

		/// <summary>
		/// Leaves the flag false, so a new instance holds none.
		/// </summary>
		public RigidBodyManagerRefsOption() { }

		public RigidBodyManagerRefsOption(Refs inRefs, bool isSome)
		{
			m_Refs = inRefs;
			m_IsSome = isSome;
		}

		public bool TryGetRefs(out Refs outRefs)
		{
			outRefs = m_Refs;
			return m_IsSome;
		}
	}
}
