/*
 * Serializable group of live rigidbodies, destructible joints, object pieces, a human hand and a
 * destructible detector, plus the m_IsSome and isMigrated flags, stored by Unity as one value.
 */
using System;
using System.Collections.Generic;
using Lorbetor;
using Lorbetor.Humans;
using UnityEngine;

namespace Algebraic
{
	[Serializable]
	public struct RigidBodyManagerOption
	{
		[SerializeField] public List<LiveRigidbody> liveRBs;
		[SerializeField] public List<DestructibleJoint> joints;
		[SerializeField] public DestructibleObjectPieces pieces;
		[SerializeField] public HumanHand humanHand;
		[SerializeField] public DestructibleObjectDetector destructibleObj;
		[SerializeField] public bool m_IsSome;
		[SerializeField] public bool isMigrated;
	}
}
