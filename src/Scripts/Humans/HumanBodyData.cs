using System;
using Beaudio;
using UnityEngine;

namespace Lorbetor.Humans
{
	[Serializable]
	public class HumanBodyColliders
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
	public class HumanFaceIO
	{
		public MeshRenderer mouthRenderer;
		public MeshRenderer eyesRenderer;
		public AudioObject mouthAudioObject;
	}
}
