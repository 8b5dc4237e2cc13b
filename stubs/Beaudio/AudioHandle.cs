// Replacement of Beaudio's AudioHandle, written from how Lorbetor calls it: a handle to one posted event on the stand-in audio device.
using System;
using System.Collections;
using BeauRoutine;
using UnityEngine;

namespace Beaudio
{
	public struct AudioHandle : IEquatable<AudioHandle>, IDisposable
	{
		private readonly uint m_Id;

		internal AudioHandle(uint inId)
		{
			m_Id = inId;
		}

		static public readonly AudioHandle Null = default(AudioHandle);

		/// <summary>
		/// Returns if the event is still alive: posted, and neither stopped nor released.
		/// </summary>
		public bool Exists()
		{
			return AudioEngine.FindVoice(m_Id) != null;
		}

		public bool IsPlaying()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			return voice != null && !voice.Paused;
		}

		public bool IsPaused()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			return voice != null && voice.Paused;
		}

		public AudioHandle Play()
		{
			return Resume();
		}

		public AudioHandle Pause()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			if (voice != null)
				voice.Paused = true;
			return this;
		}

		public AudioHandle Resume()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			if (voice != null)
				voice.Paused = false;
			return this;
		}

		/// <summary>
		/// Stops the event, after fading out for the given number of seconds.
		/// </summary>
		public AudioHandle Stop(float inFadeDuration = 0, Curve inFadeCurve = Curve.Linear)
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			if (voice == null)
				return this;
			if (inFadeDuration <= 0)
			{
				AudioEngine.Remove(voice);
			}
			else
			{
				// inFadeCurve is ignored, and the volume does not drop during the fade as it would
				// in a real fade-out. The voice keeps its full OutputVolume until StopTime, and is
				// dropped only when a later lookup finds that time has passed.
				float stopTime = Time.unscaledTime + inFadeDuration;
				if (stopTime < voice.StopTime)
					voice.StopTime = stopTime;
			}
			return this;
		}

		/// <summary>
		/// Lets go of the event: the device forgets it.
		/// </summary>
		public void Release()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			if (voice != null)
				AudioEngine.Remove(voice);
		}

		public void Dispose()
		{
			Release();
		}

		/// <summary>
		/// Waits until the event has stopped.
		/// </summary>
		public IEnumerator Wait()
		{
			while (Exists())
				yield return null;
		}

		public AudioHandle OverridePosition(Vector3 inPosition)
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			if (voice != null)
			{
				voice.HasPosition = true;
				voice.Position = inPosition;
			}
			return this;
		}

		public AudioHandle SetVolume(float inVolume)
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			if (voice != null)
				voice.Volume = Mathf.Max(0, inVolume);
			return this;
		}

		public float GetVolume()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			return voice != null ? voice.Volume : 0;
		}

		/// <summary>
		/// The volume the stand-in device plays the event at: its own volume times its bus's (the music bus for a music event).
		/// </summary>
		public float GetOutputVolume()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			return voice != null ? voice.OutputVolume : 0;
		}

		public AudioHandle SetPitch(float inPitch)
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			if (voice != null)
				voice.Pitch = inPitch;
			return this;
		}

		public float GetPitch()
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			return voice != null ? voice.Pitch : 1;
		}

		public AudioHandle SetLowPass(float inLowPass, float inTransitionTime = 0, Curve inTransitionCurve = Curve.Linear)
		{
			AudioVoice voice = AudioEngine.FindVoice(m_Id);
			// The value applies at once. This stub ignores inTransitionTime and inTransitionCurve,
			// where a real device eases the filter over that time.
			if (voice != null)
				voice.LowPass = Mathf.Clamp01(inLowPass);
			return this;
		}

		#region Overrides

		public bool Equals(AudioHandle other)
		{
			return m_Id == other.m_Id;
		}

		public override bool Equals(object obj)
		{
			return obj is AudioHandle && Equals((AudioHandle) obj);
		}

		public override int GetHashCode()
		{
			return (int) m_Id;
		}

		public override string ToString()
		{
			return "AudioHandle " + m_Id;
		}

		static public bool operator ==(AudioHandle a, AudioHandle b)
		{
			return a.m_Id == b.m_Id;
		}

		static public bool operator !=(AudioHandle a, AudioHandle b)
		{
			return a.m_Id != b.m_Id;
		}

		static public implicit operator bool(AudioHandle inHandle)
		{
			return inHandle.Exists();
		}

		#endregion // Overrides
	}
}
