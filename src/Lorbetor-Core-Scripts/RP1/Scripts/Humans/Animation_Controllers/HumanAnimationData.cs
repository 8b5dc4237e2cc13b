using System;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
	/// <summary>
	/// An arm animation: the animator triggers that play it.
	/// </summary>
	[Serializable]
	public struct ArmAnimationData
	{
		public ArmAnimationKey key;
		public string[] animatorTriggers;
	}

	/// <summary>
	/// A leg animation: the animator bools that are on while it plays, and whether the feet are let loose.
	/// </summary>
	[Serializable]
	public struct LegAnimationData
	{
		public LegAnimationKey key;
		public string[] animatorBools;
		public bool disableFootTargets;
	}

	/// <summary>
	/// A head animation: torque impulses on the head, alternating in direction.
	/// </summary>
	[Serializable]
	public struct HeadAnimationData
	{
		public HeadAnimationKey key;
		[Tooltip("Torque impulse in the head's space")]
		public Vector3 torque;
		public int repetitions;
		public float interval;
	}

	/// <summary>
	/// How a human starts: its path, poses, favourite states, face and gaze.
	/// </summary>
	[Serializable]
	public struct HumanInitialAnimationKeys
	{
		public Transform[] startingPathNodes;
		public ArmAnimationKey armInitialPose;
		public LegAnimationKey legInitialPose;
		public ArmAnimationKey favoriteArmState;
		public LegAnimationKey favoriteLegState;
		public StaticFacialAnimationKey faceKey;
		public StareKey stareKey;
		public Transform defaultStareTransform;
		public bool startAsleep;
	}
}
