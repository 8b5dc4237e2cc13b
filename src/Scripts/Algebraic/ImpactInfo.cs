/*
 * Serializable bundle of an object's Impact rigidbody with its rigidbody children, collision
 * triggers and slide-and-roll triggers, so Unity stores the set together.
 */
using System;
using System.Collections.Generic;
using Impact.Objects;
using Impact.Triggers;
using UnityEngine;

namespace Algebraic
{
	[Serializable]
	public struct ImpactInfo
	{
		[SerializeField] public ImpactObjectRigidbody m_ImpactRB;
		[SerializeField] public List<ImpactObjectRigidbodyChild> m_ImpactRBChildren;
		[SerializeField] public List<ImpactCollisionTrigger3D> m_ImpactCollider;
		[SerializeField] public List<ImpactSlideAndRollTrigger3D> m_ImpactRollerSlider;
	}
}
