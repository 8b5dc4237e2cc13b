/*
 * Keys and settings for human animation, face, head particles, drag and voice audio; the keys name
 * an arm, facial or head animation or a head particle effect, and the [Serializable] structs are
 * edited in the inspector.
 */
using System;
using Beaudio;
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes
{
	public enum ArmAnimationKey
	{
		Idle = 0,
		Idle_Clipboard = 1,
		Idle_LeftUp = 2,
		Idle_Down = 3,
		Clipboarding = 4,
		Clapping = 5,
		Crawling = 6,
		Jumping = 7,
		Swinging = 8,
		Adjusting = 9,
		Sit = 10,
		Retreating = 11,
		TPose = 12,
		Dance = 13,
		Scared = 14,
		Outstretched = 15,
		RaisedHand = 16,
		Waving = 17,
		CoverEars = 18,
		Boogy1 = 19,
		Boogy2 = 20,
		Boogy3 = 21,
		Limp = 22
	}

	[Serializable]
	public struct DragValue
	{
		public float drag;
		public float angularDrag;
	}

	/// <summary>
	/// Drag and angular drag per body region: head, back, pelvis, and one shared value for all
	/// appendages.
	/// </summary>
	[Serializable]
	public struct DragValues
	{
		public DragValue head;
		public DragValue back;
		public DragValue appendages;
		public DragValue pelvis;
	}

	[Serializable]
	public struct EyeSprite
	{
		[UnityEngine.Tooltip("Top to bottom, starting at zero.")]
		public int row;
		[UnityEngine.Tooltip("Left to right, starting at zero.")]
		public int column;
	}

	/// <summary>
	/// Values start at 1, so the default value 0 matches no named key; Unity stores these by
	/// number, so renumbering changes saved data.
	/// </summary>
	[Serializable]
	public enum FacialAnimationKey
	{
		Happy = 1,
		Sad = 2,
		Concerned = 3,
		Recovering = 4,
		Angry = 5,
		Unconscious = 6,
		Intrigued = 7,
		RandomHappy = 8,
		SpeakHappy = 9,
		SpeakNeutral = 10,
		SpeakSad = 11,
		SpeakAngry = 12,
		Neutral = 13,
		SuperHappy = 14,
		RandomAwkward = 15,
		Sleeping = 16,
		Sigh = 17,
		RandomAnnoyed = 18,
		NervousSweat = 19,
		RandomShocked = 20,
		CurrentMood = 21,
		SportsCheer = 22,
		Hit = 23
	}

	public enum FootWeight
	{
		Heavy = 0,
		Light = 1
	}

	public enum HeadAnimationKey
	{
		Nod = 0,
		Shake = 1,
		Startle = 2,
		Talk = 3
	}

	public enum HeadParticleKey
	{
		Knockout = 0,
		Surprise = 1,
		Hearts = 2,
		Sleep = 3,
		Lines = 4,
		Sparkles = 5,
		Sweat = 6,
		Sigh = 7
	}

	[Serializable]
	public struct HeadParticleSystem
	{
		public HeadParticleKey headParticles;
		public ParticleSystem particleSystem;
		/// <summary>
		/// Chooses whether stopping only halts emission or also clears the live particles.
		/// </summary>
		public ParticleSystemStopBehavior stopBehavior;
	}

	[Serializable]
	public struct HumanAudibleMouthConfig
	{
		[UnityEngine.Tooltip("Chosen randomly")]
		public MouthSprite mouthSprite;
		[UnityEngine.Tooltip("At most one event per gender")]
		public HumanAudioData[] audio;
	}

	[Serializable]
	public struct HumanAudioData
	{
		public HumanGender gender;
		/// <summary>
		/// Pairs a gender with an audio event id.
		/// </summary>
		public AudioEventID audioID;
	}
}
