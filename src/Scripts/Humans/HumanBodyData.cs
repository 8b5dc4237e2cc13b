/*
 * Inspector-assigned references for a human: colliders on seven body parts, and the mouth and eye
 * renderers with a mouth audio object.
 */
using System;
using Beaudio;
using UnityEngine;

namespace Lorbetor.Humans
{
	[Serializable]
	public struct HumanBodyColliders
	{
		public Collider headCol;
		public Collider backCol;
		public Collider pelvisCol;
		public Collider footLeftCol;
		public Collider footRightCol;
		public Collider handLeftCol;
		public Collider handRightCol;
	}

	[Serializable]
	public struct HumanFaceIO
	{
		public MeshRenderer mouthRenderer;
		public MeshRenderer eyesRenderer;
		public AudioObject mouthAudioObject;
	}
}
