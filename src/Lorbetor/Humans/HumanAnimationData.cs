/*
 * Inspector-editable starting setup for a human, grouping its path nodes, its initial and
 * favourite arm and leg keys, its face, its stare key and target, and a sleep flag.
 */
using System;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
	// ArmAnimationData, LegAnimationData and HeadAnimationData live in Lorbetor.Humans.HumanTypes (BodyAnimationData.cs).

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
		/// <summary>
		/// Only a static key is allowed here, matching the static starting face that
		/// HumanFaceController takes.
		/// </summary>
		public StaticFacialAnimationKey faceKey;
		public StareKey stareKey;
		public Transform defaultStareTransform;
		public bool startAsleep;
	}
}
