// Replacement of Beaudio's AudioObject, written from how Lorbetor calls it: the component that events are posted on, with its realtime parameters.
using System.Collections.Generic;
using BeauRoutine;
using UnityEngine;

namespace Beaudio
{
	[DisallowMultipleComponent]
	public sealed class AudioObject : MonoBehaviour
	{
		[System.NonSerialized] private AudioParams m_Params;
		[System.NonSerialized] private readonly List<uint> m_Voices = new List<uint>();

		/// <summary>
		/// Realtime parameters set on this object.
		/// </summary>
		public AudioParams Params
		{
			get
			{
				if (m_Params == null)
					m_Params = new AudioParams();
				return m_Params;
			}
		}

		public AudioHandle PostEvent(int inEventId)
		{
			return AudioEngine.PostEvent(inEventId, this);
		}

		static public AudioObject Require(GameObject inGameObject)
		{
			AudioObject obj = inGameObject.GetComponent<AudioObject>();
			if (!obj)
				obj = inGameObject.AddComponent<AudioObject>();
			return obj;
		}

		static public AudioObject Require(Component inComponent)
		{
			return Require(inComponent.gameObject);
		}

		internal void Track(uint inVoiceId)
		{
			m_Voices.Add(inVoiceId);
		}

		internal void Untrack(uint inVoiceId)
		{
			m_Voices.Remove(inVoiceId);
		}

		private void OnDestroy()
		{
			// events posted on a destroyed object stop with it
			for (int i = m_Voices.Count - 1; i >= 0; i--)
				new AudioHandle(m_Voices[i]).Stop();
			m_Voices.Clear();
		}
	}

	/// <summary>
	/// Realtime parameter values of one audio object.
	/// </summary>
	public sealed class AudioParams
	{
		private readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();

		public void SetRealtime(int inParameterId, float inValue, float inTransitionTime = 0, Curve inTransitionCurve = Curve.Linear)
		{
			m_Values[inParameterId] = inValue;
		}

		public void SetRealtime(AudioParameterID inParameterId, float inValue, float inTransitionTime = 0, Curve inTransitionCurve = Curve.Linear)
		{
			SetRealtime((int) inParameterId, inValue, inTransitionTime, inTransitionCurve);
		}
	}
}
